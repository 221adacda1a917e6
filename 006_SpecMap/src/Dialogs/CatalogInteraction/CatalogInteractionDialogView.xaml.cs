/*
 * Code-behind for the catalog interaction window: it loads the markup and binds a new
 * CatalogInteractionDialogViewModel, given this window so it can set the result and close it.
 */
using System.Windows;
using SpecMap.Controls.CatalogInteraction;
using SpecMap.Utils;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using SpecMap.Dialogs.MainDialog;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using SpecMap.Controls;
using SpecAPI;

namespace SpecMap.Dialogs.CatalogInteraction
{
    public partial class CatalogInteractionDialogView : Window
    {
        public CatalogInteractionDialogView()
        {
            InitializeComponent();
            this.DataContext = new CatalogInteractionDialogViewModel(this);
        }
    }
}
