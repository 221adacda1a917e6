using System;
using System.Windows;
using System.Windows.Controls;

namespace AlveRo.Gui {
    /// <summary>
    /// Called for each element that DependencyObjectParser walks.
    /// </summary>
    public delegate void DependencyObjectProcesser(DependencyObject dependencyObject);

    public partial class DependencyObjectParser {

        /// <summary>
        /// Walks the logical tree from depObj and calls process on every element, its element
        /// tooltip and the parts an ItemsControl holds outside its Items. An element for which
        /// shouldParse returns false is skipped with everything beneath it.
        /// </summary>
        public static void Parse(DependencyObject depObj, DependencyObjectProcesser process, Func<DependencyObject, bool> shouldParse) {
            if (depObj == null || process == null) return;
            if (shouldParse != null && !shouldParse(depObj)) return;

            process(depObj);
            ParseToolTip(depObj, process);
            if (depObj is ItemsControl) ParseItemsControlAuxiliaries((ItemsControl)depObj, process);

            foreach (object child in LogicalTreeHelper.GetChildren(depObj)) {
                if (child is DependencyObject) Parse((DependencyObject)child, process, shouldParse);
            }
        }
    }
}
