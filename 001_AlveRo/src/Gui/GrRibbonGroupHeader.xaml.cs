using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;

namespace AlveRo.Gui
{
    /// <summary>
    /// Control used to show a <see cref="RibbonGroup"/> header in raibbon block buttons list
    /// </summary>
    public partial class GrRibbonGroupHeader : UserControl
    {
        /// <summary>
        /// Descriptor for TextBlock.Text, used to watch the header text for changes.
        /// </summary>
        private System.ComponentModel.DependencyPropertyDescriptor dp = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));
        public GrRibbonGroupHeader(string headerText, Action textUpdatedCallback)
        {
            this.InitializeComponent();
            hText.Text = headerText;
            // The callback runs on every change to hText.Text; the handler is never removed, so it
            // lives as long as hText does.
            dp.AddValueChanged(hText, (a, b) => textUpdatedCallback());
        }
        /// <summary>
        /// Copy parent <see cref="RibbonGroup"/> automation properties.
        /// Note - dynamically changed Ribbon Group automation related properties (ItemType, AutomationId) will NOT be copied.
        /// In order to get those changes applied - call this method after all desired changes.
        /// </summary>
        /// <param name="rg">Parent Ribbon Group</param>
        public void CopyProperties(RibbonGroup rg)
        {
            // A null group leaves the current automation values untouched.
            if (rg == null)
                return;

            var id = System.Windows.Automation.AutomationProperties.GetAutomationId(rg);
            var type = System.Windows.Automation.AutomationProperties.GetItemType(rg);

            // Set on the text block, not on this control, so UI automation finds the group's id
            // there.
            System.Windows.Automation.AutomationProperties.SetAutomationId(hText, id);
            System.Windows.Automation.AutomationProperties.SetItemType(hText, type);
        }

        /// <summary>
        /// Set button related properties - visibility and name
        /// </summary>
        /// <param name="buttonName">Button name - to be used for automation</param>
        /// <param name="buttonClickEvent">Button click event</param>
        public void SetButtonProperties(string buttonName, System.Windows.RoutedEventHandler buttonClickEvent)
        {
            var button = GetButton();

            // Nothing happens when the template holds no Button.
            if (button == null)
                return;

            // The button is shown only when a click handler is given; each call adds one more
            // handler.
            if (buttonClickEvent != null)
            {
                button.Click += buttonClickEvent;
                button.Visibility = Visibility.Visible;
            }
            if (!string.IsNullOrEmpty(buttonName))
                button.Name = buttonName;
        }

        private Button GetButton()
        {
            foreach (var child in hStack.Children)
            {
                // Exact type check, so a subclass of Button would not be found.
                if (child.GetType() == typeof(Button))
                    return (Button)child;
            }
            return null;
        }

        public bool ButtonVisible()
        {
            var button = GetButton();
            if (button == null)
                return false;
            return button.Visibility == Visibility.Visible;
        }
    }
}
