/*
 * Code-behind that loads the XAML, then creates its view model with itself and makes it the data
 * context.
 */
using System.Windows.Controls;


namespace SpecMap.Controls
{
    public partial class CatalogInteractionView : UserControl
    {
        public CatalogInteractionView()
        {
            InitializeComponent();
            DataContext = new CatalogInteraction.CatalogInteractionViewModel(this);
        }
    }
} // namespace SpecMap.Controls
