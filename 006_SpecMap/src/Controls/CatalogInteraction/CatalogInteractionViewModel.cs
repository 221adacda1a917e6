/*
 * Backs a catalog panel with two tables, closest matches and manual search results, plus a second
 * pair of lists kept out of view. SetCatalogLists stores that hidden pair. The spec and catalog
 * buttons both call SwitchLists, which exchanges the displayed and hidden lists and raises the
 * table changes, and then they flip two enabled flags. The source row setter also updates the
 * family description text, and the paths button opens a modal dialog with the tuple given to
 * SetPaths.
 */
using System;
using System.Collections.Generic;

using SpecMap.Commands;
using SpecMap.Utils;
using SpecMap.Dialogs.MainDialog;
using SpecMap.Dialogs.Paths;


namespace SpecMap.Controls.CatalogInteraction
{
    public class CatalogInteractionViewModel : DataContextBase
    {
        private CatalogInteractionView _view;

        private SpecsFamilyModel _selectedRow;
        private ComponentDetails _srcSelectedRow;

        private string _sourceFamilyContent = string.Empty;

        private List<SpecsFamilyModel> _closestMatchTableRows;
        private List<SpecsFamilyModel> _manualSearchTableRows;

        /// <summary>
        /// The pair of lists not currently shown; SwitchLists exchanges them with the displayed
        /// pair.
        /// </summary>
        private List<SpecsFamilyModel> _oldClosestMatchTableRows;
        private List<SpecsFamilyModel> _oldManualSearchTableRows;

        private Tuple<string, string, List<string>> _paths;


        public MyICommand BtnSpecClick { get; set; }
        public MyICommand BtnPathsClick { get; set; }
        public MyICommand BtnCatalogClick { get; set; }
        public MyICommand<DevExpress.Mvvm.Xpf.RowClickArgs> RowDoubleClick { get; set; }


        public bool IsSpecButtonEnabled { get; private set; }
        /// <summary>
        /// The flags start with catalog enabled and spec disabled, and each button handler sets one
        /// and clears the other, so exactly one is true after any click.
        /// </summary>
        public bool IsCatalogButtonEnabled { get; private set; } = true;

        /// <summary>
        /// The setter stores the row without raising a change; GetTargetSelectedRow returns this
        /// same field.
        /// </summary>
        public SpecsFamilyModel SelectedRow { get => _selectedRow; set => _selectedRow = value; }

        /// <summary>
        /// Builds a new one-item list on each read; before any source row is set, that single item
        /// is null.
        /// </summary>
        public List<ComponentDetails> SourceSelectedRows => [SourceSelectedRow];

        public ComponentDetails SourceSelectedRow 
        {
            get => _srcSelectedRow;
            set
            {
                _srcSelectedRow = value;
                FirePropertyChanged("SourceSelectedRow");
                FirePropertyChanged("SourceSelectedRows");
                // Needs a non-null value: the family text is read from it after both notifications
                // have been raised.
                SourceFamilyContent = _srcSelectedRow.PartFamilyLongDesc;
            }
        }

        public string SourceFamilyContent 
        {
            get => _sourceFamilyContent;
            set
            {
                _sourceFamilyContent = value;
                FirePropertyChanged("SourceFamilyContent");
            }
        }

        /// <summary>
        /// Setters raise the change, so the bound tables show a list as soon as it is set.
        /// </summary>
        public List<SpecsFamilyModel> ClosestMatchTableRows
        {
            get => _closestMatchTableRows;
            set { _closestMatchTableRows = value; FirePropertyChanged("ClosestMatchTableRows"); }
        }
        public List<SpecsFamilyModel> ManualSearchTableRows
        {
            get => _manualSearchTableRows;
            set { _manualSearchTableRows = value; FirePropertyChanged("ManualSearchTableRows"); }
        }


        public CatalogInteractionViewModel(CatalogInteractionView view)
        {
            _view = view;

            BtnSpecClick = new MyICommand(OnBtnSpecClick);
            BtnCatalogClick = new MyICommand(OnBtnCatalogClick);
            BtnPathsClick = new MyICommand(OnBtnPathsClick);
        }


        public SpecsFamilyModel GetTargetSelectedRow()
        {
            return _selectedRow;
        }

        public void SetCatalogLists(List<SpecsFamilyModel> closestMatch, List<SpecsFamilyModel> manualSearch)
        {
            // Fills only the hidden pair; the tables change only when a later switch exchanges
            // these lists with the shown ones.
            _oldClosestMatchTableRows = closestMatch;
            _oldManualSearchTableRows = manualSearch;
        }

        public void SetPaths(Tuple<string, string, List<string>> paths)
        {
            _paths = paths;
        }

        private void OnBtnSpecClick()
        {
            SwitchLists();

            IsSpecButtonEnabled = false;
            IsCatalogButtonEnabled = true;

            FirePropertyChanged("IsSpecButtonEnabled");
            FirePropertyChanged("IsCatalogButtonEnabled");
        }

        private void OnBtnCatalogClick()
        {
            SwitchLists();

            IsSpecButtonEnabled = true;
            IsCatalogButtonEnabled = false;

            FirePropertyChanged("IsSpecButtonEnabled");
            FirePropertyChanged("IsCatalogButtonEnabled");
        }

        private void OnBtnPathsClick()
        {
            // The dialog's view model receives the stored tuple, which stays null until SetPaths
            // has been called.
            PathsDialogView pathsDialogView = new();
            (pathsDialogView.DataContext as PathsDialogViewModel).SetPaths(_paths);
            pathsDialogView.ShowDialog();
        }

        private void SwitchLists()
        {
            // Swapping by reference exchanges the fields themselves, so two switches restore the
            // first display; the property setters are bypassed, which is why the changes are
            // raised explicitly below.
            SwapLists(ref _closestMatchTableRows, ref _oldClosestMatchTableRows);
            SwapLists(ref _manualSearchTableRows, ref _oldManualSearchTableRows);

            FirePropertyChanged("ClosestMatchTableRows");
            FirePropertyChanged("ManualSearchTableRows");
        }

        private void SwapLists(ref List<SpecsFamilyModel> firstList, ref List<SpecsFamilyModel> secondList)
        {
            (firstList, secondList) = (secondList, firstList);
        }
    }
}
