/*
 * Window code-behind that creates its view model with itself as argument and routes grid and
 * window events to it. The SourceSize column's sort order comes from the view model's
 * GetSortingOrder. Closing is blocked while the progress bar runs, then the view model asks about
 * saving. A double-click on a data row makes that row the selection and starts mapping, and
 * closing the window shuts the application down.
 */
using SpecMap.Commands;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using PP4P3D_Business_Logic.Controls.ProgressBar;
using SpecMap.Utils;

namespace SpecMap.Dialogs.MainDialog
{
    public partial class MainDialogView : Window
    {
        #region Fields

        /// <summary>
        /// Started on a single row click and stopped either by its own first tick after 250 ms or
        /// by the second click of a double-click.
        /// </summary>
        private readonly DispatcherTimer _clickTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(250)
        };

        #endregion

        #region Constructor & Methods

        public MainDialogView()
        {
            #region Component Initialization

            InitializeComponent();

            #endregion

            // Every handler below reaches this view model by casting DataContext back to
            // MainDialogViewModel.
            DataContext = new MainDialogViewModel(this);


            _clickTimer.Tick += ClickTimer_Tick;
        }

        private void OnCustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            // Only SourceSize gets custom ordering; other columns keep the grid's default sort
            // because Handled stays false for them.
            if(e.Column.FieldName == "SourceSize")
            {
                // Both cell values are passed as strings, with a null value staying null, and the
                // view model's comparison value becomes the sort result.
                e.Result = (DataContext as MainDialogViewModel).GetSortingOrder(e.Value1?.ToString(),
                    e.Value2?.ToString());
                e.Handled = true;
            }
        }
        #endregion

        #region Command Methods

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // While the progress bar runs, closing is refused outright without asking about
            // unsaved changes.
            if(ProgressBarController.IsRunning)
            {
                e.Cancel = true;
                return;
            }

            MainDialogViewModel vm = DataContext as MainDialogViewModel;

            MessageBoxResult result = vm.AskToSaveMappingChanges(MessageHelper.kClosingAppMsg);

            // Cancel keeps the window open, Yes saves and then closes, and any other answer closes
            // without saving.
            if (result == MessageBoxResult.Cancel)
            {
                e.Cancel = true;
                return;
            }

            if (result == MessageBoxResult.Yes)
                vm?.SaveMappingChanges();
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // Closing this window ends the whole application.
            Application.Current.Shutdown();
        }
        #endregion

        #region Helper Methods
        private void OnWindowStateChanged(object sender, EventArgs e)
        {
            // Only a return to Normal state recenters the window; maximizing or minimizing leaves
            // the position alone.
            if (this.WindowState == WindowState.Normal)
            {
                CenterWindow();
            }
        }
        private void CenterWindow()
        {
            // Size is raised to the minimums before centering so the offsets use the final size;
            // for example, a 1920-wide work area with Width 1000 gives Left 460.
            if (Width < MinWidth)
                Width = MinWidth;

            if (Height < MinHeight)
                Height = MinHeight;

            double screenWidth = SystemParameters.WorkArea.Width;
            double screenHeight = SystemParameters.WorkArea.Height;
            Left = (screenWidth - Width) / 2;
            Top = (screenHeight - Height) / 2;
        }

        private void ClickTimer_Tick(object sender, EventArgs e)
        {
            _clickTimer.Stop();
        }

        private void TableView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var tableView = sender as TableView;

            var hit = tableView?.CalcHitInfo(e.OriginalSource as DependencyObject);

            // Clicks outside a data row, or on a negative row handle, which is not a data row, are
            // ignored.
            if (hit == null || !hit.InRow || hit.RowHandle < 0)
                return;

            var model = tableView.Grid.GetRow(hit.RowHandle) as SpecsFamilyModel;

            if (model == null)
                return;

            // The first click only starts the timer, and a ClickCount of 2 or more falls through
            // to mapping.
            if (e.ClickCount == 1)
            {
                _clickTimer.Start();
                return;
            }

            _clickTimer.Stop();

            var vm = DataContext as MainDialogViewModel;

            if (vm != null)
            {
                // The selection is set first, then mapping runs with false as its argument.
                vm.SelectedRow = model;
                vm.PerformMapping(false);
            }
        }
        #endregion
    }

    
}
