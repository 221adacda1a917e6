/*
 * Lets the user add and remove catalogs in a working copy of the caller's list, then commits them
 * back on OK. The constructor keeps the caller's list and copies it into _temporaryCatalogs. Add
 * and Remove edit only the copy, then publish a fresh list through LoadedCatalogs for the bound
 * view. OnOkClick writes the copy into the caller's list only when at least one add or remove has
 * happened, so closing without any edit leaves the caller's list as it was. Catalogs are
 * identified by their file path throughout.
 */
using SpecAPI;
using SpecMap.Commands;
using SpecMap.Utils;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace SpecMap.Dialogs.CatalogManager
{
    public class CatalogManagerDialogViewModel : DataContextBase
    {
        /// <summary>
        /// Tracks whether any edit happened; the field starts as kINITIAL, the enum's default
        /// value, and moves to kADD or kREMOVE on each successful edit.
        /// </summary>
        public enum ActionState
        {
            kINITIAL,
            kADD,
            kREMOVE
        } 
        public MyICommand BtnOkClick { get; set; }
        public MyICommand BtnAddClick { get; set; }
        public MyICommand BtnRemoveClick { get; set; }
        private CatalogModel _selectedCatalog = null;
        private CatalogManagerDialogView _view;
        private List<CatalogModel> _loadedCatalogs;
        private List<CatalogModel> _temporaryCatalogs;
        private ActionState _currentState;

        public CatalogManagerDialogViewModel(CatalogManagerDialogView view, ref List<CatalogModel> catalogs)
        {
            _view = view;
            // Kept by reference so OK can rewrite the caller's own list; the copy below takes
            // every edit until then.
            _loadedCatalogs = catalogs;
            _temporaryCatalogs = new List<CatalogModel>(catalogs);

            BtnOkClick = new MyICommand(OnOkClick);
            BtnAddClick = new MyICommand(OnBtnAddClick);
            BtnRemoveClick = new MyICommand(OnBtnRemoveClick);

        }

        public List<CatalogModel> LoadedCatalogs
        {
            get { return _temporaryCatalogs; }
            set
            {
                _temporaryCatalogs = value;
                FirePropertyChanged("LoadedCatalogs");
            }
        }

        public CatalogModel SelectedCatalog
        {
            get { return _selectedCatalog; }
            set
            {
                _selectedCatalog = value;
                FirePropertyChanged("SelectedCatalog");
            }
        }

        public void AddCatalog(CatalogModel catalog)
        {
            // A catalog whose path is already listed is ignored, leaving the state and the view
            // untouched.
            if (!_temporaryCatalogs.Any(cat => cat.CatalogPath == catalog.CatalogPath))
            {
                _temporaryCatalogs.Add(catalog);
                _currentState = ActionState.kADD;
                RefreshCatalogs();
            }
        }

        public void RemoveCatalog(string catalogName)
        {
            // Catalogs are unique by path, so the one with exactly this path is removed.
            CatalogModel catalogToRemove = _temporaryCatalogs.FirstOrDefault(cat => cat.CatalogPath == catalogName);
            if (catalogToRemove != null)
            {
                _temporaryCatalogs.Remove(catalogToRemove);
                _currentState = ActionState.kREMOVE;
                RefreshCatalogs();
            }
        }

        private void OnOkClick()
        {
            if (_currentState.Equals(ActionState.kADD) || 
                _currentState.Equals(ActionState.kREMOVE))
            {
                // The caller's list takes the edited catalogs.
                _loadedCatalogs.Clear();
                _loadedCatalogs.AddRange(_temporaryCatalogs);
            }

            _view.Close();
        }

        private void OnBtnAddClick()
        {
            string stdPath = FileHelper.BrowseFile("Target Catalog", "", true);
            // An empty path, or one that points to a missing file, ends the add with no change.
            if (string.IsNullOrEmpty(stdPath) || !File.Exists(stdPath))
            {
                return;
            }

            SpecMapLogger.GetInstance()?.SetCatalogFile(stdPath);

            CatalogModel catalog = new CatalogModel(new Catalog().ReadCatalogFile(stdPath));
            AddCatalog(catalog);
        }

        private void OnBtnRemoveClick()
        {
            if (_selectedCatalog != null)
            {
                RemoveCatalog(_selectedCatalog.CatalogPath);
            }
        }

        /// <summary>
        /// List&lt;T&gt; raises no change events, so a new list instance plus the property-changed
        /// event is how the view sees the edit; _temporaryCatalogs is replaced by this copy as
        /// well.
        /// </summary>
        private void RefreshCatalogs()
        {
            LoadedCatalogs = new List<CatalogModel>(_temporaryCatalogs);
        }
    }
}
