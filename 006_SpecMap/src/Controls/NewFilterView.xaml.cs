/*
 * Code-behind for a user control that only loads its XAML markup.
 */
using System.Windows.Controls;


namespace SpecMap.Controls
{
    public partial class NewFilterView : UserControl
    {
        public NewFilterView()
        {
            InitializeComponent();
        }
    }
} // namespace SpecMap.Controls
