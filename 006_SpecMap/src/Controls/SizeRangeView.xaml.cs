/*
 * Code-behind for a user control; it only loads its XAML markup.
 */
using System.Windows.Controls;


namespace SpecMap.Controls
{
    public partial class SizeRangeView : UserControl
    {
        public SizeRangeView()
        {
            InitializeComponent();
        }
    }
} // namespace SpecMap.Controls
