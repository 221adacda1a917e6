/*
 * Drives a modal picker that lets the user choose one SpecsFamilyModel from two tables held by an
 * embedded CatalogInteractionView: a closest-match list and a manual-search list. The caller fills
 * the tables through SetClosestMatchList and SetManualSearchList, shows the window, and reads the
 * choice with GetTargetSelectedRow after a true dialog result. OK, Cancel and a row double-click
 * all end the dialog, and each empties both tables before closing. Only OK records the selection,
 * so after Cancel the stored row stays null.
 */
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using DevExpress.Mvvm.Xpf;
using SpecMap.Commands;
using SpecMap.Controls;
using SpecMap.Controls.CatalogInteraction;
using SpecMap.Dialogs.MainDialog;
using SpecMap.Utils;

namespace SpecMap.Dialogs.CatalogInteraction
{
    public class CatalogInteractionDialogViewModel : DataContextBase
    {
        public MyICommand BtnOkClick { get; set; }
        public MyICommand BtnCancelClick { get; set; }
        private SpecsFamilyModel _targetSelectedRow = null;
        private CatalogInteractionDialogView _view;

        /// <summary>
        /// Child control and its view model; the child's DataContext must be a
        /// CatalogInteractionViewModel, since the constructor casts it and every method here goes
        /// through the cast result.
        /// </summary>
        private CatalogInteractionView _catalogInteractionUC;
        private CatalogInteractionViewModel _catalogInteractionUcDc;

        public CatalogInteractionView CatalogInteractionUC
        {
            get { return _catalogInteractionUC; }
            set { _catalogInteractionUC = value; }
        }

        /// <summary>
        /// Double-clicking a row in the child grid confirms the same way as OK; the click arguments
        /// are not used.
        /// </summary>
        private void OnRowDoubleClick(RowClickArgs args)
        {
            // Call the OK button click method
            OnBtnOkClick();
        }

        public CatalogInteractionDialogViewModel(CatalogInteractionDialogView view)
        {
            _view = view;
            CatalogInteractionUC = new CatalogInteractionView();
            _catalogInteractionUcDc = CatalogInteractionUC.DataContext as CatalogInteractionViewModel;

            BtnOkClick = new MyICommand(OnBtnOkClick);
            BtnCancelClick = new MyICommand(OnBtnCancelClick);

            // Handing the child this command is what routes its row double-clicks back to this
            // dialog.
            _catalogInteractionUcDc.RowDoubleClick = new MyICommand<RowClickArgs>(OnRowDoubleClick);
        }
        

        private void OnBtnOkClick()
        {
            // The selection is captured first, while the tables still hold their rows.
            _targetSelectedRow = _catalogInteractionUcDc.GetTargetSelectedRow();
            _catalogInteractionUcDc.ClosestMatchTableRows.Clear();
            _catalogInteractionUcDc.ManualSearchTableRows.Clear();
            _view.DialogResult = true;
            _view.Close();
        }

        private void OnBtnCancelClick()
        {
            _catalogInteractionUcDc.ClosestMatchTableRows.Clear();
            _catalogInteractionUcDc.ManualSearchTableRows.Clear();
            _view.DialogResult = false;
            _view.Close();
        }

        public SpecsFamilyModel GetTargetSelectedRow()
        {
            return _targetSelectedRow;
        }

        public CatalogInteractionViewModel GetDataContext()
        {
            return _catalogInteractionUcDc;
        }
        public void SetClosestMatchList(List<SpecsFamilyModel> closestMatchList)
        {
            _catalogInteractionUcDc.ClosestMatchTableRows = closestMatchList;
        }
        public void SetManualSearchList(List<SpecsFamilyModel> manualSearchList)
        {
            _catalogInteractionUcDc.ManualSearchTableRows = manualSearchList;
        }
    }
}
