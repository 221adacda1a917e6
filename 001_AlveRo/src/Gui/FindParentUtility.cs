/*
 * Extension methods that walk up a WPF tree. GetParentObject handles content elements first, then
 * a FrameworkElement's logical Parent, and otherwise the visual parent. TryFindParent keeps
 * calling it to find the nearest ancestor of a given type.
 */
using System.Windows;
using System.Windows.Media;

namespace AlveRo.Gui
{
    public static class FindParentUtility
    {
        public static DependencyObject GetParentObject(this DependencyObject child)
        {
            if (child == null) return null;

            ContentElement contentElement = child as ContentElement;
            if (contentElement != null)
            {
                // The content parent is tried first, and FrameworkContentElement.Parent is the
                // fallback.
                DependencyObject dependencyObject = ContentOperations.GetParent(contentElement);
                if (dependencyObject != null) return dependencyObject;

                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            FrameworkElement frameworkElement = child as FrameworkElement;
            if (frameworkElement != null)
            {
                DependencyObject dependencyObject = frameworkElement.Parent;
                // A null logical parent falls through to the visual parent.
                if (dependencyObject != null) return dependencyObject;
            }

            return VisualTreeHelper.GetParent(child);
        }

        /// <summary>
        /// The child itself is never returned, only its ancestors. The result is null when the top
        /// of the tree is reached without a match.
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = GetParentObject(child);

            if (parentObject == null) return null;

            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }

            return TryFindParent<T>(parentObject);
        }
    }
}
