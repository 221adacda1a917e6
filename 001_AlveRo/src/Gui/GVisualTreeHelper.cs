/*
 * Depth-first search of the visual tree for the first descendant of type T, optionally also
 * matching a FrameworkElement Name. Children are scanned in index order, and each child's subtree
 * is searched fully before its next sibling; the parent itself is never tested.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AlveRo.Gui {
    public static class GVisualTreeHelper {
        public static T FindChild<T>(DependencyObject parent, string childName = null) where T : DependencyObject {
            if (parent == null) return null;
            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childrenCount; i++) {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T childType = child as T;
                if (childType == null) {
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null) break;
                } else if (!string.IsNullOrEmpty(childName)) {
                    FrameworkElement frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName) {
                        foundChild = (T)child;
                        break;
                    }
                    // A T with another name may still hold the named element inside it.
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null) break;
                } else {
                    // Without a name, null or empty alike, the first T met wins.
                    foundChild = (T)child;
                    break;
                }
            }
            // Null when parent is null or nothing matches.
            return foundChild;
        }
    }
}
