/*
 * Code-behind for a user control that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace SpecMap.Controls
{
    public partial class AdvancedCatalogInteractionView : UserControl
    {
        public AdvancedCatalogInteractionView()
        {
            InitializeComponent();
        }
    }
}
