/*
 * A DataGrid column that picks its cell control from the runtime type of the bound property's
 * current value. A double, int or long gets a UnitControl, a string gets a TextBox, and a bool
 * gets a CheckBox; any other type or a null value gets no control. Each control writes its value
 * back to the source explicitly. A UnitControl does so on ValueChanged, a TextBox on LostFocus,
 * and either of them on Enter; a CheckBox does so on Click. Focusing a control selects its row,
 * and a change in cell selection recolors the control's text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Bim = Welvidex.Bim;

namespace AlveRo.Gui;

public class BimPropertyDataGridColumn : DataGridBoundColumn
{
	/// <summary>
	/// No new editor is built; the control made by GenerateElement is reused. The cast gives null
	/// when the cell's content is not of the type the property needs.
	/// </summary>
	protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
	{
		Type type = GetPropertyType(dataItem);
		if (null == type) return null;

		if (type == typeof(double) || type == typeof(int) || type == typeof(long)) return cell.Content as UnitControl;
		else if (type == typeof(string)) return cell.Content as TextBox;
		else if (type == typeof(bool)) return cell.Content as CheckBox;
		else return null;
	}

	protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
	{
		FrameworkElement control = null;
		Type type = GetPropertyType(dataItem);
		if (null == type) return null;

		if (type == typeof(double) || type == typeof(int) || type == typeof(long))
		{
			UnitControl unitControl = new UnitControl();
			// Example: a double property gets DistanceOrDimension with a binding on
			// SIValueProperty, while an int or a long gets Integer with a binding on
			// IntValueProperty.
			unitControl.Type = type == typeof(double) ? Bim.Tools.Managed.VisualUnitTypeCs.DistanceOrDimension : Bim.Tools.Managed.VisualUnitTypeCs.Integer;
			if (type == typeof(double)) unitControl.SetBinding(UnitControl.SIValueProperty, this.Binding);
			else unitControl.SetBinding(UnitControl.IntValueProperty, this.Binding);
			unitControl.GotKeyboardFocus += ControlGotKeyboardFocus;
			unitControl.KeyUp += OnControlKeyUp;
			// ValueChanged is subscribed after Update(), so any ValueChanged raised by this first
			// update does not reach the handler.
			unitControl.Update();
			unitControl.ValueChanged += UnitControlValueChanged;
			control = unitControl;
		}
		else if (type == typeof(string))
		{
			TextBox textBox = new TextBox();
			textBox.SetBinding(TextBox.TextProperty, this.Binding);
			textBox.GotKeyboardFocus += ControlGotKeyboardFocus;
			textBox.KeyUp += OnControlKeyUp;
			textBox.LostFocus += TextBoxValueChanged;
			control = textBox;
		}
		else if (type == typeof(bool))
		{
			CheckBox checkBox = new CheckBox();
			checkBox.SetBinding(ToggleButton.IsCheckedProperty, this.Binding);
			checkBox.Click += CheckBoxClick;
			control = checkBox;
		}

		// The control is made borderless, takes the cell's colors, and stretches across the cell.
		if (control != null && control is Control)
		{
			Control cellControl = control as Control;
			cellControl.BorderThickness = new Thickness(0.0);
			cellControl.Background = cell.Background;
			cellControl.Foreground = cell.Foreground;
			cellControl.HorizontalAlignment = HorizontalAlignment.Stretch;
			cellControl.HorizontalContentAlignment = HorizontalAlignment.Stretch;
			cellControl.VerticalAlignment = VerticalAlignment.Center;
		}

		// The cell itself cannot take focus, and its Selected and Unselected events drive
		// CellSelectedChanged.
		cell.Focusable = false;
		cell.BorderThickness = new Thickness(0.0);
		cell.Selected += CellSelectedChanged;
		cell.Unselected += CellSelectedChanged;
		return control;
	}

	protected Type GetPropertyType(object sourceItem)
	{
		if (sourceItem == null) return null;

		// The Binding's Path is used as one property name on the item's type. A dotted path finds
		// no property, so it gives no type and no control, and so does a property whose value is
		// currently null.
		var pathorFullName = (this.Binding as System.Windows.Data.Binding)?.Path?.Path;

		System.Reflection.PropertyInfo propInfo = pathorFullName != null ? sourceItem.GetType().GetProperty(pathorFullName) : null;
		var objValueBinded = propInfo != null ? propInfo.GetValue(sourceItem, null) : null;
		return objValueBinded != null ? objValueBinded.GetType() : null;
	}

	protected void CellSelectedChanged(object sender, RoutedEventArgs e)
	{
		DataGridCell cell = sender as DataGridCell;
		if (cell == null) return;
		Control c = cell.Content as Control;
		if (c != null)
			c.Foreground = cell.IsSelected ? System.Windows.Media.Brushes.SteelBlue : System.Windows.Media.Brushes.Black;
	}

	protected virtual void UnitControlValueChanged(object sender, RoutedEventArgs e)
	{
		UnitControl unitControl = sender as UnitControl;
		if (unitControl == null) return;
		// The control commits and validates its value first. The source is then updated on the
		// property that matches Type: Integer goes to IntValue, and any other type falls through
		// to SIValue.
		unitControl.TriggerBinding();
		unitControl.GetAndValidateSIValue();

		switch (unitControl.Type)
		{
			case Bim.Tools.Managed.VisualUnitTypeCs.Integer:
				if (unitControl.GetBindingExpression(UnitControl.IntValueProperty) != null)
					unitControl.GetBindingExpression(UnitControl.IntValueProperty).UpdateSource();
				break;
			case Bim.Tools.Managed.VisualUnitTypeCs.DistanceOrDimension:
			default:
				if (unitControl.GetBindingExpression(UnitControl.SIValueProperty) != null)
					unitControl.GetBindingExpression(UnitControl.SIValueProperty).UpdateSource();
				break;
		}
	}

	protected virtual void TextBoxValueChanged(object sender, RoutedEventArgs e)
	{
		TextBox tbox = sender as TextBox;
		if (tbox == null) return;
		if (tbox.GetBindingExpression(TextBox.TextProperty) != null)
			tbox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
	}

	private void OnControlKeyUp(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Enter)
		{
			// Enter calls the same handlers as the change events and passes null args, which they
			// never read.
			if (sender is UnitControl) UnitControlValueChanged(sender, null);
			else if (sender is TextBox) TextBoxValueChanged(sender, null);
		}
	}

	protected virtual void ControlGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
	{
		// Moving focus into a cell control selects the nearest DataGridRow above it.
		DataGridRow parent = (sender as DependencyObject).TryFindParent<DataGridRow>();
		if (parent != null) parent.IsSelected = true;
	}

	private void CheckBoxClick(object sender, RoutedEventArgs e)
	{
		CheckBox cbox = sender as CheckBox;
		if (cbox == null) return;
		if (cbox.GetBindingExpression(ToggleButton.IsCheckedProperty) != null)
			cbox.GetBindingExpression(ToggleButton.IsCheckedProperty).UpdateSource();
	}
}
