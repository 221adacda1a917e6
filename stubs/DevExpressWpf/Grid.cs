// STAND-IN: replaces the DevExpress WPF grid (GridControl with its TableView) for 006_SpecMap. It is not
// the real control: the TableView is a WPF DataGrid shown inside the GridControl; the grid adds what the
// views use: CustomColumnSort, a bindable SelectedItems list, a row double-click command, hit-testing and
// GetRow by row handle (the row's index).
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm.Xpf;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// A WPF DataGrid stands in for the DevExpress TableView inside a GridControl; setting View
    /// links the two, and the view's sorting, selection and double-click call back into the grid's
    /// sort handlers, SelectedItems binding and RowDoubleClickCommand.
    /// </summary>
    public class GridColumn
    {
        public string FieldName { get; init; }
    }

    public class CustomColumnSortEventArgs : EventArgs
    {
        public GridColumn Column { get; init; }
        public object Value1 { get; init; }
        public object Value2 { get; init; }
        public int Result { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);

    public class GridControl : ContentControl
    {
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            nameof(SelectedItems), typeof(IList), typeof(GridControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty RowDoubleClickCommandProperty = DependencyProperty.Register(
            nameof(RowDoubleClickCommand), typeof(ICommand), typeof(GridControl));

        public event CustomColumnSortEventHandler CustomColumnSort;

        /// <summary>The list of the selected rows; a new list of the bound list's type is set on each change.</summary>
        public IList SelectedItems
        {
            get => (IList)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        public ICommand RowDoubleClickCommand
        {
            get => (ICommand)GetValue(RowDoubleClickCommandProperty);
            set => SetValue(RowDoubleClickCommandProperty, value);
        }

        public TableView View
        {
            get => Content as TableView;
            set
            {
                value.Grid = this;
                Content = value;
            }
        }

        /// <summary>
        /// Here a row handle is the row's index among the view's displayed items, unlike
        /// DevExpress, whose row handles are its own numbering (negative for group rows).
        /// </summary>
        public object GetRow(int rowHandle) => rowHandle >= 0 && rowHandle < View.Items.Count ? View.Items[rowHandle] : null;

        internal bool HasCustomSort => CustomColumnSort != null;

        /// <summary>Asks the handlers first; unhandled values compare by their default order.</summary>
        internal int Compare(string fieldName, object x, object y)
        {
            object value1 = x?.GetType().GetProperty(fieldName)?.GetValue(x);
            object value2 = y?.GetType().GetProperty(fieldName)?.GetValue(y);
            var args = new CustomColumnSortEventArgs { Column = new GridColumn { FieldName = fieldName }, Value1 = value1, Value2 = value2 };
            CustomColumnSort?.Invoke(this, args);
            return args.Handled ? args.Result : Comparer.Default.Compare(value1, value2);
        }
    }

    public class TableViewHitInfo
    {
        public bool InRow { get; init; }
        public int RowHandle { get; init; } = -1;
    }

    public class TableView : DataGrid
    {
        public TableView()
        {
            AutoGenerateColumns = false;
            IsReadOnly = true;
        }

        public GridControl Grid { get; internal set; }

        public TableViewHitInfo CalcHitInfo(DependencyObject element)
        {
            while (element != null && element is not DataGridRow)
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            return element is DataGridRow row
                ? new TableViewHitInfo { InRow = true, RowHandle = ItemContainerGenerator.IndexFromContainer(row) }
                : new TableViewHitInfo();
        }

        protected override void OnSorting(DataGridSortingEventArgs e)
        {
            // Any attached CustomColumnSort handler takes over every column's sort here, unlike
            // DevExpress, which raises the event only for columns whose SortMode is Custom.
            if (Grid?.HasCustomSort != true || CollectionViewSource.GetDefaultView(ItemsSource) is not ListCollectionView view)
            {
                base.OnSorting(e);
                return;
            }

            e.Handled = true;
            var direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            foreach (var column in Columns)
                column.SortDirection = null;
            e.Column.SortDirection = direction;
            int sign = direction == ListSortDirection.Ascending ? 1 : -1;
            string fieldName = e.Column.SortMemberPath;
            view.CustomSort = System.Collections.Generic.Comparer<object>.Create((x, y) => sign * Grid.Compare(fieldName, x, y));
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (Grid == null || BindingOperations.GetBindingExpression(Grid, GridControl.SelectedItemsProperty) == null)
                return;
            var list = (IList)Activator.CreateInstance(Grid.SelectedItems?.GetType() ?? typeof(ArrayList));
            foreach (var item in base.SelectedItems)
                list.Add(item);
            Grid.SetCurrentValue(GridControl.SelectedItemsProperty, list);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            var hit = CalcHitInfo(e.OriginalSource as DependencyObject);
            var args = hit.InRow ? new RowClickArgs(Grid?.GetRow(hit.RowHandle)) : null;
            if (args != null && Grid?.RowDoubleClickCommand?.CanExecute(args) == true)
                Grid.RowDoubleClickCommand.Execute(args);
        }
    }
}
