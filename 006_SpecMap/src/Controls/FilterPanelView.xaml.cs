/*
 * Code-behind for a user control; it only loads its XAML markup.
 */
using System.Windows.Controls;


namespace SpecMap.Controls
{
    public partial class FilterPanelView : UserControl
    {
        public FilterPanelView()
        {
            InitializeComponent();
        }
    }
} // namespace SpecMap.Controls
