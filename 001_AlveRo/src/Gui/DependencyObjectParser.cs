/*
 * Helpers of the parser that reach objects a plain walk would miss: a headered items control's
 * header, a DataGrid's columns, a Ribbon's help pane content, quick access toolbar and application
 * menu, and a framework element's tooltip. Each is passed to Parse with the same process and null
 * as the third argument, and both helpers return at once when either input is null.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlveRo.Gui {
    public partial class DependencyObjectParser {

        private static void ParseItemsControlAuxiliaries(ItemsControl itemsControl, DependencyObjectProcesser process) {
            // Null objects checking.
            if (itemsControl == null || process == null) return;

            // Specialized itemsControl
            if (itemsControl is HeaderedItemsControl) {
                object header = ((HeaderedItemsControl)itemsControl).Header;
                // Headers that are plain data, such as a string, are skipped, since only
                // DependencyObject values are passed on.
                if (header != null && header is DependencyObject) Parse((DependencyObject)header, process, null);
            }
            // This runs whether or not the header step above ran, so a headered DataGrid has both
            // its header and its columns visited.
            if (itemsControl is DataGrid) {
                // DataGridColumn is not a visual element, so the columns are reached through the
                // Columns collection.
                foreach (DataGridColumn aColumnsparsed in ((DataGrid)itemsControl).Columns) Parse(aColumnsparsed, process, null);
            } else if (itemsControl is System.Windows.Controls.Ribbon.Ribbon) {
                System.Windows.Controls.Ribbon.Ribbon aRibbonParsed = (System.Windows.Controls.Ribbon.Ribbon)itemsControl;
                if (aRibbonParsed.HelpPaneContent != null && aRibbonParsed.HelpPaneContent is DependencyObject) Parse(aRibbonParsed.HelpPaneContent as DependencyObject, process, null);
                Parse(aRibbonParsed.QuickAccessToolBar, process, null);
                Parse(aRibbonParsed.ApplicationMenu, process, null);
            }
        }

        private static void ParseToolTip(DependencyObject depObj, DependencyObjectProcesser process) {
            if (depObj == null || process == null || !(depObj is FrameworkElement)) return;
            FrameworkElement aFrameworkElement = (FrameworkElement)depObj;
            // Only tooltips that are DependencyObjects, such as a ToolTip control, are parsed;
            // string tooltips are skipped.
            if (aFrameworkElement.ToolTip != null && aFrameworkElement.ToolTip is DependencyObject) Parse(aFrameworkElement.ToolTip as DependencyObject, process, null);
        }
    }
}
