/*
 * Provides a combo box that holds physical values, keeping each one in SI units and showing it as
 * text in the display unit chosen by Type. Editable, the list starts with a UnitControl editor at
 * index 0 and a collapsed mirror item at index 1, followed by list entries whose Tag holds their
 * exact SI value. SetSIValue, OnSelectionChanged and the editor's own change event all end by
 * selecting the mirror item with the selection handler detached, then raise ValueChanged.
 * ValueChanged calls TriggerBinding, which writes GetSIValue into the SIValue dependency property
 * so bindings see it. A shared, lazily created UnitManagerCs turns text into SI values and back.
 */
using Welvidex.Bim.Tools.Managed;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;

namespace AlveRo.Gui
{
    /// <summary>
    /// While Editable is true, the code depends on Items[0] being the UnitControl and Items[1]
    /// being the mirror ComboBoxItem. SetSIValue, ClearItems and OnSelectionChanged all index these
    /// two slots directly.
    /// </summary>
    [Description("Combo Unit Control")]
    public class ComboUnitControl : ComboBox
    {
        #region Event handling

        /// <summary>
        /// A bubbling routed event. It fires on load, after the user picks or types a value, and
        /// whenever OnSelectionChanged finishes processing a new choice.
        /// </summary>
        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Raises the ValueChanged event.
        /// </summary>
        private void RaiseValueChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ComboUnitControl.ValueChangedEvent);
            RaiseEvent(newEventArgs);
        }

        #endregion


        #region Properties
        /// <summary>
        /// Created on first access and stored in a static field, so every instance shares one unit
        /// manager.
        /// </summary>
        protected static UnitManagerCs UnitManager
        {
            get
            {
                if (unitManager == null)
                    unitManager = UnitManagerCs.GetGuiUnitManager();
                return unitManager;
            }
        }

        /// <summary>
        /// This wrapper does not read the dependency property's stored value. The getter reads the
        /// current selection, and the setter goes through SetSIValue, so a code assignment reaches
        /// bindings only once TriggerBinding copies the value back.
        /// </summary>
        public double SIValue
        {
            get => GetSIValue();
            set => SetSIValue(value);
        }

        public double EditableMinValue
        {
            get => (double)GetValue(EditableMinValueProperty);
            set => SetValue(EditableMinValueProperty, value);
        }

        public double EditableMaxValue
        {
            get => (double)GetValue(EditableMaxValueProperty);
            set => SetValue(EditableMaxValueProperty, value);
        }

        public bool AllowTextSIValue
        {
            get => (bool)GetValue(AllowTextSIValueProperty);
            set => SetValue(AllowTextSIValueProperty, value);
        }

        /// <summary>
        /// The editor is kept in this field even after Editable=false removes it from Items.
        /// OnGotFocus, HasChanged and the SI conversions still use it.
        /// </summary>
        private UnitControl unitControl = null;
        /// <summary>
        /// Written and read only inside OnSelectionChanged.
        /// </summary>
        private bool alreadyChanged = false;
        /// <summary>
        /// Holds the Content text of the item most recently selected by SetSIValue or
        /// OnSelectionChanged. OnSelectionChanged compares against it to spot a repeated choice.
        /// </summary>
        private string previousSelected = null;

        /// <summary>
        /// Registered under the name "Type", with Length as the default unit type. The change
        /// callback sends new values through the Type setter.
        /// </summary>
        public static readonly DependencyProperty VisualUnitTypeCsProperty =
            DependencyProperty.Register("Type", typeof(VisualUnitTypeCs), typeof(ComboUnitControl), new FrameworkPropertyMetadata(VisualUnitTypeCs.Length, OnComboControlTypeChanged));

        public static readonly DependencyProperty EditableProperty =
            DependencyProperty.Register("Editable", typeof(bool), typeof(ComboUnitControl), new FrameworkPropertyMetadata(true, OnComboControlEditableChanged));

        /// <summary>
        /// The default is PositiveInfinity, so assigning any finite value counts as a change and
        /// runs SetSIValue through the callback.
        /// </summary>
        public static readonly DependencyProperty SIValueProperty =
            DependencyProperty.Register("SIValue", typeof(double), typeof(ComboUnitControl), new FrameworkPropertyMetadata(double.PositiveInfinity, OnComboControlSIValueChanged));

        public static readonly DependencyProperty AllowTextSIValueProperty =
            DependencyProperty.Register("AllowTextSIValue", typeof(bool), typeof(ComboUnitControl), new FrameworkPropertyMetadata(false, OnComboControlAllowTextSIValueChanged));

        public static readonly DependencyProperty EditableMinValueProperty =
            DependencyProperty.Register("EditableMinValue", typeof(double), typeof(ComboUnitControl), new FrameworkPropertyMetadata(double.MinValue, OnEditableMinValueChanged));

        public static readonly DependencyProperty EditableMaxValueProperty =
            DependencyProperty.Register("EditableMaxValue", typeof(double), typeof(ComboUnitControl), new FrameworkPropertyMetadata(double.MaxValue, OnEditableMaxValueChanged));

        public static readonly RoutedEvent ValueChangedEvent =
                EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComboUnitControl));

        protected static UnitManagerCs unitManager = null;
        #endregion

        #region Properties
        /// <summary>
        /// The editor must exist before the items are added, because the mirror item copies its
        /// initial Text. The mirror is collapsed, so it never shows in the drop-down list but can
        /// still be the SelectedItem shown in the closed box. Type, Min and Max are set from the
        /// registered defaults here, and the change callbacks update them later.
        /// </summary>
        public ComboUnitControl()
        {
            unitControl = new UnitControl();
            unitControl.Type = Type;
            unitControl.Min = EditableMinValue;
            unitControl.Max = EditableMaxValue;
            Items.Add(unitControl);
            var comboBoxItem = new ComboBoxItem();
            comboBoxItem.Visibility = Visibility.Collapsed;
            comboBoxItem.Content = unitControl.Text;
            Items.Add(comboBoxItem);
            unitControl.ValueChanged += OnUnitControlValueChanged;
            SelectionChanged += OnSelectionChanged;
            GotFocus += OnGotFocus;
            Loaded += OnLoaded;
            KeyUp += OnKeyUp;
            ValueChanged += OnValueChanged;
        }

        /// <summary>
        /// The editable mode of the combo
        /// </summary>
        [Bindable(true)]
        public bool Editable
        {
            get { return (bool)GetValue(EditableProperty); }
            set { SetValue(EditableProperty, value); }
        }

        /// <summary>
        /// Catch the changes of the editable property
        /// </summary>
        private static void OnComboControlEditableChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var comboUnitControl = dependencyObject as ComboUnitControl;

            // Turning editing off removes the editor and the mirror item (items 0 and 1). The
            // callback runs only when the value really changes, whether set from code or XAML, so
            // they are removed once.
            if (!(bool)eventArgs.NewValue)
            {
                comboUnitControl.Items.Remove(comboUnitControl.Items.GetItemAt(0));
                comboUnitControl.Items.Remove(comboUnitControl.Items.GetItemAt(0));
            }
        }

        private static void OnComboControlSIValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var comboUnitControl = dependencyObject as ComboUnitControl;
            comboUnitControl.SetSIValue((double)eventArgs.NewValue);
        }

        private static void OnComboControlAllowTextSIValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var comboUnitControl = dependencyObject as ComboUnitControl;
            comboUnitControl.SetValue(AllowTextSIValueProperty, (bool)eventArgs.NewValue);
        }

        private static void OnEditableMinValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var comboUnitControl = dependencyObject as ComboUnitControl;
            // When Editable is false the editor has left Items, so there is nothing to update. The
            // loop stops at the first UnitControl.
            if (comboUnitControl.Editable)
            {
                foreach (var item in comboUnitControl.Items)
                {
                    if (item is UnitControl)
                    {
                        (item as UnitControl).Min = comboUnitControl.EditableMinValue;
                        break;
                    }
                }
            }
        }

        private static void OnEditableMaxValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var comboUnitControl = dependencyObject as ComboUnitControl;
            if (comboUnitControl.Editable)
            {
                foreach (var item in comboUnitControl.Items)
                {
                    if (item is UnitControl)
                    {
                        (item as UnitControl).Max = comboUnitControl.EditableMaxValue;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Type of the unit
        /// </summary>
        [Bindable(true)]
        public VisualUnitTypeCs Type
        {
            // Bindings and XAML set the dependency property directly and skip this setter.
            // OnComboControlTypeChanged routes those changes back through the setter so the
            // editor's Type stays in sync.
            get { return (VisualUnitTypeCs)GetValue(VisualUnitTypeCsProperty); }
            set
            {
                // Setting the same value again inside the change callback does not fire the
                // callback a second time, because the value has not changed.
                SetValue(VisualUnitTypeCsProperty, value);
                if (Editable)
                    unitControl.Type = value;
            }
        }

        /// <summary>
        /// Catch the changes of the type property
        /// </summary>
        private static void OnComboControlTypeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var comboUnitControl = dependencyObject as ComboUnitControl;

            // Calls the CLR setter so that changes made by bindings or XAML also reach the
            // editor's Type.
            comboUnitControl.Type = (VisualUnitTypeCs)eventArgs.NewValue;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Get the SI value
        /// </summary>
        public double GetSIValue()
        {
            return GetSIValueFromItem(SelectedItem);
        }
        /// <summary>
        /// Get the SI value from a received item
        /// </summary>
        /// <param name="item">Item</param>
        /// <returns>Value in SI</returns>
        public double GetSIValueFromItem(object item)
        {
            // Returns NaN only when there is no item and no selection. A null item with a
            // selection still falls through to the final return of 0.
            if (item == null && SelectedIndex == -1)
                return double.NaN;
            if (item is UnitControl)
                return unitControl.GetAndValidateSIValue();
            if (item != null && Items.Contains(item) && item is ComboBoxItem && (item as ComboBoxItem).Content != null)
            {
                double siValue = 0;
                VisualUnitCs visualUnit = UnitManager.GetVisualUnit(Type);
                ComboBoxItem cmbItem = item as ComboBoxItem;

                // A double Tag is the exact SI value stored by AddItem, SetSIValue or
                // OnSelectionChanged, so the code uses it instead of re-parsing rounded display
                // text. When parsing fails, siValue stays 0. For example, Content "*" with no Tag
                // returns 0.
                if (cmbItem.Tag != null && cmbItem.Tag is double)
                    siValue = (double)cmbItem.Tag;
                else
                    visualUnit.GetSIFromString(cmbItem.Content.ToString(), ref siValue);
                return siValue;
            }
            return 0;
        }

        /// <summary>
        /// Set the SI value
        /// </summary>
        public void SetSIValue(double newSIValue)
        {
            VisualUnitCs visualUnit = UnitManager.GetVisualUnit(Type);
            ComboBoxItem comboBoxItem;

            if (!Editable)
            {
                // Non-editable lists have no mirror item, so only an existing entry can be
                // selected. Parsed values count as equal within 1e-9. If nothing matches, the
                // selection stays as it is.
                foreach (var item in Items)
                {
                    double valueInSI = 0;
                    if (!(item is ComboBoxItem))
                        continue;
                    visualUnit.GetSIFromString((item as ComboBoxItem).Content as string, ref valueInSI);
                    if (Math.Abs(valueInSI - newSIValue) < 0.000000001)
                    {
                        // The handler is detached so that choosing a value from code raises no
                        // ValueChanged.
                        SelectionChanged -= OnSelectionChanged;
                        SelectedItem = item;
                        SelectionChanged += OnSelectionChanged;
                        return;
                    }
                }
            }
            else
            {
                foreach (var item in Items)
                {
                    double valueInSI = 0;
                    if (!(item is ComboBoxItem) || ((item as ComboBoxItem).Content == null))
                        continue;

                    // A failed parse leaves valueInSI at 0. Without this skip, a "*" entry would
                    // match a request for 0.
                    if (!visualUnit.GetSIFromString((item as ComboBoxItem).Content as string, ref valueInSI) && ((item as ComboBoxItem).Content as string).Contains("*") && newSIValue == 0)
                    {
                        continue;
                    }
                    else if ((item as ComboBoxItem).Content != null && valueInSI == newSIValue)
                    {
                        SelectionChanged -= OnSelectionChanged;
                        SelectedItem = item;
                        previousSelected = (item as ComboBoxItem).Content as string;
                        unitControl.SetSIValue(newSIValue);
                        SelectionChanged += OnSelectionChanged;
                        return;
                    }
                }
                // No list entry matched, so the value is written into the mirror item and that
                // item is selected. This needs Editable, because only then is Items[1] the mirror.
                comboBoxItem = Items[1] as ComboBoxItem;
                comboBoxItem.Content = visualUnit.GetStringFromSI(newSIValue);
                // NaN is shown as the editor's variance text, and a Rebar value of int.MinValue is
                // shown as "*". The Tag keeps the raw number either way, so GetSIValueFromItem
                // reads it back unchanged.
                if (double.IsNaN(newSIValue))
                {
                    string sPrefix = string.Empty;
                    visualUnit.GetScaleName(ref sPrefix);
                    comboBoxItem.Content = unitControl.GenerateVarianceText(sPrefix, visualUnit.GetPrecision());
                }
                else if (Type == VisualUnitTypeCs.Rebar && newSIValue == int.MinValue)
                    comboBoxItem.Content = "*";
                comboBoxItem.Tag = newSIValue;
                unitControl.SetSIValue(newSIValue);
                SelectionChanged -= OnSelectionChanged;
                SelectedItem = comboBoxItem;
                SelectionChanged += OnSelectionChanged;
            }
        }

        /// <summary>
        /// Update the control
        /// </summary>
        public void Update()
        {
            // In the designer the unit manager is not used, so the item texts are left unchanged.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            List<ComboBoxItem> toBeRemoved = new List<ComboBoxItem>();

            foreach (var item in Items)
            {
                if (item is UnitControl)
                    unitControl.Update();
                else
                {
                    string szItem = null;
                    // The display unit for Type is used first. The unit from GetVisualUnit() with
                    // no arguments is a second way to read text that the typed unit rejects.
                    VisualUnitCs visualUnit = UnitManager.GetVisualUnit(Type);
                    double siValue = 0;
                    VisualUnitCs visualUnitGeneric = UnitManager.GetVisualUnit();
                    // An item without a Tag has only its text. The code parses that text once and
                    // stores the SI value in the Tag, so later passes take the Tag branch.
                    if ((item as ComboBoxItem).Tag == null)
                    {
                        szItem = (item as ComboBoxItem).Content as string;
                        if (szItem == null)
                        {
                            continue;
                        }
                        // Text the typed unit cannot parse is tried with the second unit and shown
                        // in the typed unit if that works. Text that neither unit accepts is
                        // removed, or kept as text when AllowTextSIValue is set. Empty text skips
                        // all of this and gets a Tag of 0.
                        if (visualUnit.GetSIFromString(szItem, ref siValue) == false && szItem != "")
                        {
                            if (visualUnitGeneric.GetSIFromString(szItem, ref siValue))
                                (item as ComboBoxItem).Content = visualUnit.GetStringFromSI(siValue);
                            else
                            {
                                // Removal is collected into a list because changing Items inside
                                // the foreach over Items would break the enumeration.
                                if (!AllowTextSIValue)
                                    toBeRemoved.Add(item as ComboBoxItem);
                                else
                                {
                                    (item as ComboBoxItem).Content = szItem;
                                    (item as ComboBoxItem).Tag = szItem;
                                }

                                continue;
                            }
                        }
                        (item as ComboBoxItem).Tag = siValue;
                    }
                    else
                    {
                        // The display text is rebuilt from the Tag each time, so it follows
                        // whatever the visual unit currently formats. A string Tag, kept for free
                        // text, makes the cast throw, and the text is then restored from the Tag.
                        try
                        {
                            double value = (double)(item as ComboBoxItem).Tag;
                            if (double.IsNaN(value))
                            {
                                string sPrefix = string.Empty;
                                visualUnit.GetScaleName(ref sPrefix);
                                (item as ComboBoxItem).Content = unitControl.GenerateVarianceText(sPrefix, visualUnit.GetPrecision());
                            }
                            else if (value == int.MinValue && Type == VisualUnitTypeCs.Rebar)
                                (item as ComboBoxItem).Content = "*";
                            else
                                (item as ComboBoxItem).Content = visualUnit.GetStringFromSI(value);
                        }
                        catch (InvalidCastException)
                        {
                            (item as ComboBoxItem).Content = (item as ComboBoxItem).Tag;
                        }
                    }

                }
            }

            // Removes the collected items now that the enumeration has finished.
            foreach (ComboBoxItem item in toBeRemoved)
                Items.Remove(item);
        }

        /// <summary>
        /// Add an item (controls must know what unit is their value)
        /// </summary>
        /// <param name="SI">SI value</param>
        public void AddItem(double SI)
        {
            // The Tag holds the exact SI value, so reading it back does not depend on how the unit
            // rounds the display text.
            ComboBoxItem cbi = new ComboBoxItem();
            cbi.Content = UnitManager.GetVisualUnit(this.Type).GetStringFromSI(SI);
            cbi.Tag = SI;
            Items.Add(cbi);
        }

        /// <summary>
        /// Remove the item using the value in the items
        /// </summary>
        /// <param name="value">Item value</param>
        public void RemoveItem(double value)
        {
            // Entries are matched by formatted text, so any two SI values that format to the same
            // string are treated as equal here.
            string valueText = UnitManager.GetVisualUnit(this.Type).GetStringFromSI(value);

            // A fresh item that is not in the list. If nothing matches, Remove receives this item.
            ComboBoxItem removeItem = new ComboBoxItem();
            foreach (var item in Items)
            {
                if (!(item is ComboBoxItem))
                    continue;
                var cbxItem = item as ComboBoxItem;
                // Entries whose text equals the editor's current text are skipped, which usually
                // includes the mirror item. The loop has no break, so the last match is the one
                // removed.
                if (cbxItem.Content != null && cbxItem.Content as string != unitControl.Text && cbxItem.Content.Equals(valueText))
                {
                    // When the entry being removed is selected, the selection first moves to the
                    // editor.
                    if (SelectedItem is ComboBoxItem selectedItem && Equals(selectedItem.Content, valueText))
                    {
                        SelectedItem = this.unitControl;
                        removeItem = cbxItem;
                    }
                    else
                    {
                        removeItem = cbxItem;
                    }
                }
            }
            Items.Remove(removeItem);
        }

        /// <summary>
        /// Remove all the items
        /// </summary>
        public void ClearItems()
        {
            SelectionChanged -= OnSelectionChanged;
            // In editable mode the first two slots hold the editor and mirror item and are kept.
            // The loop keeps removing at that index until the count falls to it. For example, 5
            // items become 2 after three removals at index 2.
            int itemIndexBegin = Editable ? 2 : 0;
            for (int i = itemIndexBegin; i < Items.Count; i = itemIndexBegin)
                Items.Remove(Items[i]);
            // Done with the handler detached, so clearing raises no ValueChanged. In editable mode
            // this selects the editor.
            SelectedIndex = 0;
            SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Check if the selected item has been changed from the current state
        /// </summary>
        /// <returns></returns>
        public bool HasChanged()
        {
            return unitControl.HasChanged();
        }

        public void TriggerBinding()
        {
            // Copies the value read from the selection into the dependency property so bindings
            // see it. If it differs, OnComboControlSIValueChanged runs SetSIValue, which reselects
            // with the handler detached and does not raise ValueChanged again.
            double value = GetSIValue();
            SetValue(SIValueProperty, value);
        }
        #endregion

        #region Event handler
        /// <summary>
        /// Event launched when the value of the unit control has changed
        /// </summary>
        private void OnUnitControlValueChanged(object sender, RoutedEventArgs e)
        {
            // Selects the editor so GetSIValue reads the typed value before the event goes out.
            // Moving the selection runs OnSelectionChanged, which raises the event itself, so it
            // is raised here only when the editor was already selected.
            if (SelectedIndex == 0)
                RaiseValueChangedEvent();
            else
                SelectedIndex = 0;
        }

        /// <summary>
        /// The control listens to its own ValueChanged, so every raise also pushes the value to
        /// bindings.
        /// </summary>
        private void OnValueChanged(object sender, RoutedEventArgs e)
        {
            TriggerBinding();
        }
        /// <summary>
        /// Event launched when the control is loaded
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            // Rebuilds the item texts once the control is loaded. The following raise passes the
            // starting value to listeners and, through OnValueChanged, to the binding.
            Update();
            RaiseValueChangedEvent();
        }

        /// <summary>
        /// Method used to handle the selection of another item and the expansion of the editable part according to the selected item
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Non-editable lists have no editor or mirror item, so a pick there returns here and
            // raises no ValueChanged.
            if (SelectedIndex == -1) return;
            if (!Editable)
                return;
            string str = null;
            if(SelectedItem.GetType() == typeof(ComboBoxItem))
                str = (SelectedItem as ComboBoxItem).Content as string;
            // If the newly selected text equals the text recorded last time, the choice is treated
            // as a repeat. The selection goes back to the mirror and no event is raised.
            // ClearPreviouslySelected resets this check.
            alreadyChanged = (string.Compare(str, previousSelected) == 0 && (str != null || previousSelected != null));
            if (alreadyChanged)
            {
                SelectionChanged -= OnSelectionChanged;
                SelectedItem = Items[1];
                SelectionChanged += OnSelectionChanged;
                return;
            }

            // When the editor itself is selected, a temporary item carries the editor's text so
            // the same conversion code can read it.
            ComboBoxItem item = new ComboBoxItem();
            if (SelectedIndex == 0)
                item.Content = unitControl.Text;
            else
                item = Items.GetItemAt(SelectedIndex) as ComboBoxItem;

            if (item == null)
                return;

            if (item.Content == null)
                item.Content = unitControl.Text;
            double valueInSI = 0;
            // A double Tag gives the exact SI value. Otherwise the text is parsed, and a failed
            // parse leaves valueInSI at 0.
            if (item.Tag != null && item.Tag is double)
            {
                valueInSI = (double)item.Tag;                
                unitControl.SetSIValue(valueInSI);
            }
            else if (UnitManager.GetVisualUnit(Type).GetSIFromString(item.Content.ToString(), ref valueInSI))
                unitControl.SetSIValue(valueInSI);

            // The mirror item takes the chosen value's display and its SI Tag. For example,
            // picking an entry tagged 2.5 sets the editor to 2.5 and copies the editor's text into
            // the mirror with Tag 2.5, so GetSIValue returns 2.5.
            var comboBoxItem = Items[1] as ComboBoxItem;
            VisualUnitCs visualUnit = UnitManager.GetVisualUnit(Type);
            if (double.IsNaN(valueInSI))
            {
                string sPrefix = string.Empty;
                visualUnit.GetScaleName(ref sPrefix);
                comboBoxItem.Content = unitControl.GenerateVarianceText(sPrefix, visualUnit.GetPrecision());
            }
            else if (valueInSI == int.MinValue && Type == VisualUnitTypeCs.Rebar)
                comboBoxItem.Content = "*";
            else
                comboBoxItem.Content = unitControl.Text;
            comboBoxItem.Tag = valueInSI;

            // The handler is detached so that selecting the mirror does not re-enter this method.
            SelectionChanged -= OnSelectionChanged;
            SelectedItem = comboBoxItem;
            SelectionChanged += OnSelectionChanged;
            previousSelected = (SelectedItem as ComboBoxItem).Content as string;
            RaiseValueChangedEvent();
        }
        public void ClearPreviouslySelected()
        {
            // Clears the recorded text, so the next pick of the same value is processed and raises
            // ValueChanged.
            previousSelected = null;
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Focus is handed to the editor so typing goes straight into it.
            unitControl.Focus();
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Marking Escape as handled keeps the key release from reaching the KeyUp handlers of
            // parent elements.
            if (e.Key == Key.Escape)
                e.Handled = true;
        }
        #endregion
    }

}
