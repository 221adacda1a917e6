/*
 * Picks an item template by where the item is shown: DropDownTemplate when a ComboBoxItem is among
 * the container's visual ancestors, otherwise SelectedTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AlveRo.Gui {

    public class ComboBoxItemTemplateSelector : DataTemplateSelector {
        public DataTemplate SelectedTemplate { get; set; }
        public DataTemplate DropDownTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            DependencyObject parent = container;
            // The walk starts at the container's parent, so the container itself is never tested.
            do {
                parent = VisualTreeHelper.GetParent(parent);
                if (parent is ComboBoxItem) return DropDownTemplate;
            } while (parent != null);
            return SelectedTemplate;
        }
    }
}
