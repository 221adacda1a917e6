/*
 * Code-behind for the catalog manager window: it loads the markup and binds a
 * CatalogManagerDialogViewModel, given this window and the caller's catalog list, which that view
 * model rewrites in place on OK.
 */
using DevExpress.Xpf.Grid;
using SpecMap.Controls.CatalogInteraction;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;
using SpecAPI;
using SpecMap.Commands;
using SpecMap.Utils;

namespace SpecMap.Dialogs.CatalogManager
{
    public partial class CatalogManagerDialogView : Window
    {
        public CatalogManagerDialogView(ref List<CatalogModel> catalogs)
        {
            InitializeComponent();
            DataContext = new CatalogManagerDialogViewModel(this, ref catalogs);
        }
    }
}
