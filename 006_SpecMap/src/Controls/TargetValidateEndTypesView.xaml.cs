/*
 * Code-behind for a user control whose constructor does nothing but load its XAML.
 */
using System.Windows.Controls;


namespace SpecMap.Controls
{
    public partial class TargetValidateEndTypesView : UserControl
    {
        public TargetValidateEndTypesView()
        {
            InitializeComponent();
        }
    }
} // namespace SpecMap.Controls
