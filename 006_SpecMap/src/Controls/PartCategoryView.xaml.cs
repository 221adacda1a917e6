/*
 * Code-behind for a user control; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace SpecMap.Controls
{
    public partial class PartCategoryView : UserControl
    {
        public PartCategoryView()
        {
            InitializeComponent();
        }
    }
} // namespace SpecMap.Controls
