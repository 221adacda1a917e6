/*
 * Drives the main mapping window. The user picks a source spec and a target spec, and each is read
 * into rows of part families. Catalogs referenced by those rows are then found and loaded, and
 * source families are mapped to target or catalog components, either automatically or through a
 * catalog interaction dialog. Each mapping pair is held in a MappingXmlFile, which is saved as XML
 * and can be loaded again to rebuild the session. Before each long load the collections are
 * cloned: a cancel puts them back through the progress cancel event, while the caller's cancel
 * branch puts back the paths.
 */
using Autodesk.ProcessPower.PartsRepository;
using Autodesk.ProcessPower.PartsRepository.Specification;
using Microsoft.Win32;
using PP4P3D_Business_Logic.Controls.ProgressBar;
using SpecAPI;
using SpecAPI.MappingUtils;
using SpecAPI.Utils;
using SpecMap.Commands;
using SpecMap.Controls.CatalogInteraction;
using SpecMap.Dialogs.CatalogInteraction;
using SpecMap.Dialogs.CatalogManager;
using SpecMap.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Utility;

namespace SpecMap.Dialogs.MainDialog
{
    /// <summary>
    /// View model bound to MainDialogView. It holds the live session state (paths, row lists,
    /// loaded catalogs, mapping file) and one backup copy of the collections, taken before a
    /// reload.
    /// </summary>
    public class MainDialogViewModel : DataContextBase
    {
        #region [--- Properties ---]
        public MyICommand BtnSave { get; set; }
        public MyICommand BtnSaveAs { get; set; }
        public MyICommand BtnOkClick { get; set; }
        public MyICommand BtnAboutClick { get; set; }
        public MyICommand BtnCancelClick { get; set; }
        public MyICommand BtnOpenMapping { get; set; }
        public MyICommand BtnSetTargetSpec { get; set; }
        public MyICommand BtnNewMappingFile { get; set; }
        public MyICommand BtnPickSourceSpec { get; set; }
        public MyICommand BtnAddCatalogClick { get; set; }
        public MyICommand BtnNewTemplateMapping { get; set; }
        public MyICommand MapSelectedItemsClick { get; set; }
        /// <summary>
        /// Bound to a grid row double click. The click argument is not used; the handler maps the
        /// selected row's currently selected pairs.
        /// </summary>
        public MyICommand<DevExpress.Mvvm.Xpf.RowClickArgs> IndividualRowDoubleClick { get; set; }

        private string _sourceStatus = string.Empty;
        private string _targetStatus = string.Empty;
        private MainDialogView _view;
        private SpecsFamilyModel _selectedRow;
        private MappingXmlFile _mappingXmlFile;

        /// <summary>
        /// Counts of principal rows per status icon. RefreshStatusCounts recomputes them in full
        /// each time instead of adjusting them.
        /// </summary>
        private int _warningCount;
        private int _resolvedCount;
        private int _notFoundCount;
        private int _unchangedCount;

        /// <summary>
        /// Full paths of the session. An empty string means nothing is chosen, and the display
        /// properties turn it into "N/A".
        /// </summary>
        private string _fullSourcePath = string.Empty;
        private string _fullTargetPath = string.Empty;
        private string _fullSourceDirPath = string.Empty;
        private string _fullTargetDirPath = string.Empty;
        private string _fullMappingFilePath = string.Empty;

        /// <summary>
        /// Both are replaced on every PerformMapping call, so each mapping opens a fresh dialog.
        /// </summary>
        private CatalogInteractionDialogView _catalogInteractionDlgView;
        private CatalogInteractionDialogViewModel _catalogInteractionDlgDC;
        private List<CatalogModel> _loadedCatalogs;
        /// <summary>
        /// Rows read from the target spec, from loaded catalogs and from the source spec; the last
        /// are the principal rows the user maps from.
        /// </summary>
        private List<SpecsFamilyModel> _targetTableRows;
        private List<SpecsFamilyModel> _catalogTableRows;
        private List<SpecsFamilyModel> _principalTableRows;

        /// <summary>
        /// Snapshot filled by CreateDataBackups and swapped in by RecoverDataBackups. It is null
        /// when no backup is pending, which the error handler of LoadMappingXmlFile checks.
        /// </summary>
        private MappingXmlFile _oldMappingXmlFile;
        private List<CatalogModel> _oldLoadedCatalogs;
        private List<SpecsFamilyModel> _oldTargetTableRows;
        private List<SpecsFamilyModel> _oldCatalogTableRows;
        private List<SpecsFamilyModel> _oldPrincipalTableRows;

        private SpecMapLogger _logger = SpecMapLogger.GetInstance();

        #endregion

        /// <summary>
        /// Creates empty collections so later methods can Clear and Add without null checks. It
        /// then wires every button command and subscribes to the progress cancel event.
        /// </summary>
        public MainDialogViewModel(MainDialogView view)
        {
            _view = view;
            _mappingXmlFile = new MappingXmlFile();
            _loadedCatalogs = new List<CatalogModel>();
            _targetTableRows = new List<SpecsFamilyModel>();
            _catalogTableRows = new List<SpecsFamilyModel>();
            _principalTableRows = new List<SpecsFamilyModel>();

            BtnSave = new MyICommand(OnBtnSaveClick);
            BtnOkClick = new MyICommand(OnBtnOkClick);
            BtnSaveAs = new MyICommand(OnBtnSaveAsClick);
            BtnAboutClick = new MyICommand(OnBtnAboutClick);
            BtnCancelClick = new MyICommand(OnBtnCancelClick);
            BtnSetTargetSpec = new MyICommand(OnBtnSetTargetSpecClick);
            BtnAddCatalogClick = new MyICommand(OnBtnAddCatalogReferenceClick);
            BtnOpenMapping = new MyICommand(OnBtnOpenMappingClick);
            BtnPickSourceSpec = new MyICommand(OnBtnPickSourceSpecClick);
            BtnNewMappingFile = new MyICommand(OnBtnNewMappingFileClick);
            BtnNewTemplateMapping = new MyICommand(OnBtnNewMappingFromTemplateClick);
            // Map Selected is enabled only while CanMapSelectedItems returns true. Rows ask for
            // this check again through the handler added in InitializeMainRowsActions.
            MapSelectedItemsClick = new MyICommand(OnMapSelectedItems, CanMapSelectedItems);
            IndividualRowDoubleClick = new MyICommand<DevExpress.Mvvm.Xpf.RowClickArgs>(OnIndividualRowDoubleClick, null);

            # region Temporary_Fix
            // Looks up the nominal diameter map path and stores it in a static FileHelper field,
            // which the size mapping file properties read.
            Utility.Plant3DPathsHelper.GetNDMap(out string nominalDiameterPath);
            SpecMap.Utils.FileHelper.nominalDiameterMapPath = nominalDiameterPath;
            #endregion

            // Any cancel in the progress window restores the collections backed up before the
            // current load.
            ProgressBarController.OnProgressCancelled += OnBtnProgressCancelClick;
            // The size mapping path does not change after this point, so its display properties
            // are announced once here.
            FirePropertiesChanged(nameof(IsSaveMappingOn), nameof(SizeMappingFileName), nameof(FullSizeMappingFilePath));
        }

        /// <summary>
        /// Command attached to each principal row's catalog interaction button. It maps the whole
        /// row, not only the selected pairs.
        /// </summary>
        private void OnBtnMapClick()
        {
            PerformMapping();
        }

        /// <summary>
        /// Command attached to each principal row. It takes the row's pairs out of the mapping
        /// file, then resets the row to an unmapped, unchanged state and recounts the statuses.
        /// </summary>
        private void OnBtnClearMappingClick()
        {
            // remove current pair mappings from dictionary first
            ClearCurrentMapping();

            // second remove all pair mappings
            _selectedRow.ClearAllMappedSpecs();
            _selectedRow.ClearAllMappedSizeGroups();
            _selectedRow.SetInitialMappedComponentsStatus();
            _selectedRow.Icon = MappingStatus.kSpecUnchangedIcon;
            _selectedRow.FirePropertyChanged(nameof(_selectedRow.MappedSpecs));
            _selectedRow.FirePropertyChanged(nameof(_selectedRow.MappedSizeGroups));
            ChangeInfoPanelVisibility();
            RefreshStatusCounts();
        }

        /// <summary>
        /// Stores the current spec paths in the mapping file, stamps version 2.1 (the value
        /// LoadMappingXmlFile checks) and writes the XML. Save passes false to GenerateXml and Save
        /// As passes true. Both read the written path back through GetLastXMLPath, so the header
        /// shows the file actually used.
        /// </summary>
        private void OnBtnSaveClick()
        {
            // Save Current Progress
            _mappingXmlFile.SetSpecsPaths(_fullSourcePath, _fullTargetPath);
            _mappingXmlFile.Version = "2.1";
            _mappingXmlFile.GenerateXml(false);
            _fullMappingFilePath = _mappingXmlFile.GetLastXMLPath();
            FirePropertiesChanged(nameof(MappingFileName), nameof(FullMappingFilePath));
        }

        private void OnBtnSaveAsClick()
        {
            _mappingXmlFile.SetSpecsPaths(_fullSourcePath, _fullTargetPath);
            _mappingXmlFile.Version = "2.1";
            _mappingXmlFile.GenerateXml(true);
            _fullMappingFilePath = _mappingXmlFile.GetLastXMLPath();
            FirePropertiesChanged(nameof(MappingFileName), nameof(FullMappingFilePath));
        }

        /// <summary>
        /// Completes the session. Every mapping pair whose target comes from a catalog, and whose
        /// SizeRecordId matches no part in the source spec, is collected and written into the
        /// target spec file; the mapping XML is then saved. Each SizeRecordId must be a valid GUID
        /// string, because new Guid throws otherwise.
        /// </summary>
        private void OnBtnOkClick()
        {
            // set spec path properties
            _mappingXmlFile.SetSpecsPaths(_fullSourcePath, _fullTargetPath);

            var source = PipePartSpecification.OpenSpecification(_fullSourcePath);
            var toAddSpecs = new List<SpecComponent>();
            foreach (var item in _mappingXmlFile.Components.Items)
            {
                if (item.Target.IsFromCatalog() && source.FindPart(new Guid(item.Target.SizeRecordId)) == null)
                {
                    // Add new catalog parts
                    toAddSpecs.Add(item.Target);
                }
            }

            FileHelper.WritePspcFile(_fullTargetPath, toAddSpecs);
            // The source spec is closed and disposed only after every FindPart lookup has run.
            source.Close();
            source.Dispose();

            // Save Current Progress
            _mappingXmlFile.GenerateXml(false);
            _fullMappingFilePath = _mappingXmlFile.GetLastXMLPath();
            FirePropertiesChanged(nameof(MappingFileName), nameof(FullMappingFilePath));
        }

        private void OnBtnAboutClick()
        {
            Utility.AboutDialog.Run();
        }

        /// <summary>
        /// Empties the row lists and closes the view; no save prompt is shown from here.
        /// </summary>
        private void OnBtnCancelClick()
        {
            _principalTableRows.Clear();
            _targetTableRows.Clear();
            _view.Close();
        }

        /// <summary>
        /// Lets the user pick an XML file and loads it as the session. The previous selection is
        /// reset afterwards, and the Save button state is re-announced.
        /// </summary>
        private void OnBtnOpenMappingClick()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "XML Files (*.xml)|*.xml",
                DefaultExt = ".xml",
                Title = "Open XML Mapping File",
            };

            if (openFileDialog.ShowDialog() == true)
            {
                string filePath = openFileDialog.FileName;
                LoadMappingXmlFile(filePath);
                ResetSelectedRow();
                FirePropertyChanged(nameof(IsSaveMappingOn));
            }
        }

        private void OnIndividualRowDoubleClick(DevExpress.Mvvm.Xpf.RowClickArgs args)
        {
            PerformMapping(true);
        }

        /// <summary>
        /// Same path as the row double click: only the selected pairs of the selected row are
        /// mapped.
        /// </summary>
        private void OnMapSelectedItems()
        {
            PerformMapping(true);
        }

        /// <summary>
        /// Loads a new source spec. If the chosen file is already the target, a warning is shown
        /// and the method calls itself to reopen the browser, until another file is chosen or the
        /// browse is dismissed. An empty choice returns before any state changes.
        /// </summary>
        private void OnBtnPickSourceSpecClick()
        {
            _fullSourceDirPath = FolderRegistryHelper.LoadLastFolder("FullSourceFolderPath");
            string filePath = FileHelper.BrowseFile("Source Spec", _fullSourceDirPath, false, "*", _view);
            var previousSourcePath = _fullSourcePath;

            if (string.IsNullOrWhiteSpace(filePath)) return;

            if (filePath == _fullTargetPath)
            {
                MessageBox.Show(MessageHelper.kSameSpecFileMsg, "Source same as Target", MessageBoxButton.OK, MessageBoxImage.Warning);
                OnBtnPickSourceSpecClick();
                return;
            }

            // From here on the session is modified, so the backup is taken first; a cancel can
            // then put the previous collections back.
            CreateDataBackups();
            _mappingXmlFile?.Clear();
            _mappingXmlFile?.SetLoadingStatus(false);
            var previousMappingPath = _fullMappingFilePath;
            _fullMappingFilePath = string.Empty;
            FirePropertiesChanged(nameof(MappingFileName), nameof(FullMappingFilePath));
            // Mapped pairs on the old rows are dropped; LoadSpecData then replaces the rows
            // themselves.
            _principalTableRows?.ForEach(row => row.ClearAllMappedSpecs());

            ProgressBarController.Start(true);
            ProgressBarController.SetTitle("Loading Specs");
            ProgressBarController.SetMaxStages(1);
            LoadSpecData(filePath);

            // On cancel the collections are restored by the cancel event handler. This branch
            // restores the paths, which the backup does not hold, and rewires the commands on the
            // rows now in the principal list.
            if (ProgressBarController.IsCancellationRequested)
            {
                _selectedRow = null;
                _fullSourcePath = previousSourcePath;
                _fullMappingFilePath = previousMappingPath;
                _fullSourceDirPath = !string.IsNullOrWhiteSpace(_fullSourcePath) ? Path.GetDirectoryName(_fullSourcePath) : string.Empty;
                InitializeMainRowsActions();
                FirePropertiesChanged(nameof(SelectedRow), nameof(FullSourcePath), nameof(SourceFileName), nameof(MappingFileName), nameof(FullMappingFilePath), nameof(PrincipalTableRows));
                return;
            }

            ResetSelectedRow();
            ProgressBarController.Stop(false);
            DestroyDataBackups();

            // When no target is set yet, the user is asked for one at once, and that call runs the
            // auto mapping. When a target is already loaded, each source family is auto-mapped
            // here against the existing target rows.
            if (string.IsNullOrWhiteSpace(_fullTargetPath) && !string.IsNullOrWhiteSpace(_fullSourcePath))
            {
                OnBtnSetTargetSpecClick();
                FirePropertyChanged(nameof(IsAddReferenceCatalogEnabled));
            }
            else
            {
                foreach (var sourceRow in _principalTableRows)
                {
                    MappingHelper.FamilyAutoMappingAdventure(sourceRow, _targetTableRows, _mappingXmlFile);
                }
            }

            RefreshStatusCounts();
            FirePropertyChanged(nameof(IsSaveMappingOn));
        }

        /// <summary>
        /// Prompts only when the mapping has unsaved changes, because AskToSaveMappingChanges
        /// returns No otherwise. Cancel keeps the session as it is. Otherwise the paths and the
        /// logger's file names are cleared and a new source is picked.
        /// </summary>
        private void OnBtnNewMappingFileClick()
        {
            var dialogResult = AskToSaveMappingChanges(MessageHelper.kNewMappingFileMsg);

            if (dialogResult == MessageBoxResult.Cancel)
                return;

            if (dialogResult == MessageBoxResult.Yes)
                SaveMappingChanges();

            // Clear all current session mapping actions
            _fullSourcePath = string.Empty;
            _fullTargetPath = string.Empty;
            _fullMappingFilePath = string.Empty;
            _logger?.SetSourceFile(string.Empty);
            _logger?.SetTargetFile(string.Empty);
            _logger?.SetCatalogFile(string.Empty);

            OnBtnPickSourceSpecClick();
            return;
        }

        /// <summary>
        /// Needs a source spec first. It loads the chosen target, clears the mapping file and
        /// reruns the auto mapping of every source row against the new target rows.
        /// </summary>
        private void OnBtnSetTargetSpecClick()
        {
            if (string.IsNullOrWhiteSpace(_fullSourcePath))
            {
                MessageBox.Show(MessageHelper.kInexistentSourceMsg, "Unselected Source Spec", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            _fullTargetDirPath = FolderRegistryHelper.LoadLastFolder("FullTargetFolderPath");
            string filePath = FileHelper.BrowseTargetFile(_fullSourcePath, _fullTargetDirPath, "*", _view);
            var previousTargetPath = _fullTargetPath;

            if (string.IsNullOrWhiteSpace(filePath)) return;

            CreateDataBackups();

            _mappingXmlFile?.Clear();
            _mappingXmlFile?.SetLoadingStatus(false);
            var previousMappingPath = _fullMappingFilePath;
            _fullMappingFilePath = string.Empty;
            FirePropertiesChanged(nameof(MappingFileName), nameof(FullMappingFilePath));
            _principalTableRows?.ForEach(row => row.ClearAllMappedSpecs());

            ProgressBarController.Start(true);
            ProgressBarController.SetTitle("Loading Specs");
            ProgressBarController.SetMaxStages(1);
            // Passing true makes this a target-side load: the target rows are replaced and the
            // principal rows are kept.
            LoadSpecData(filePath, true);

            if (ProgressBarController.IsCancellationRequested)
            {
                _selectedRow = null;
                _fullTargetPath = previousTargetPath;
                _fullMappingFilePath = previousMappingPath;
                _fullTargetDirPath = !string.IsNullOrWhiteSpace(_fullTargetPath) ? Path.GetDirectoryName(_fullTargetPath) : string.Empty;
                InitializeMainRowsActions();
                FirePropertiesChanged(nameof(SelectedRow), nameof(FullTargetPath), nameof(TargetFileName), nameof(MappingFileName), nameof(FullMappingFilePath), nameof(PrincipalTableRows));
                return;
            }

            ResetSelectedRow();
            ProgressBarController.Stop(false);
            DestroyDataBackups();

            foreach (var sourceRow in _principalTableRows)
            {
                MappingHelper.FamilyAutoMappingAdventure(sourceRow, _targetTableRows, _mappingXmlFile);
            }

            RefreshStatusCounts();
            FirePropertyChanged(nameof(IsSaveMappingOn));
        }

        /// <summary>
        /// Builds a new mapping from a template. The template XML is copied to a path the user
        /// chooses, overwriting any file already there, and the copy is loaded, so later saves go
        /// to the copy.
        /// </summary>
        private void OnBtnNewMappingFromTemplateClick()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "XML Files (*.xml)|*.xml",
                DefaultExt = ".xml",
                Title = "Select Template XML File",
            };

            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                string templateFilePath = openFileDialog.FileName;
                // Save As Dialog To Let The User Know Where File Will Be Saved
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "XML Files (*.xml)|*.xml",
                    DefaultExt = ".xml",
                    Title = "Save New Mapping File",
                    FileName = "NewMappingFile.xml",
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    string newMappingFilePath = saveFileDialog.FileName;
                    // Copy Mapping File
                    File.Copy(templateFilePath, newMappingFilePath, true);
                    LoadMappingXmlFile(newMappingFilePath);
                    FirePropertyChanged(nameof(IsSaveMappingOn));
                }
            }
        }

        /// <summary>
        /// Adds a catalog chosen by the user and refuses a path that is already loaded. It is
        /// loaded with isFromTarget false and isNewCatalog true. Later LoadSpecData calls remove
        /// only catalogs not marked new, so this one stays.
        /// </summary>
        private void OnBtnAddCatalogReferenceClick()
        {
            string filePath = FileHelper.BrowseFile("Target Catalog", "", true, "*", _view);
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return;

            if (IsCatalogLoaded(filePath))
            {
                MessageBox.Show(MessageHelper.kExistingCatalogMsg, "Existing Catalog", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            CreateDataBackups();

            ProgressBarController.Start(true);
            ProgressBarController.SetTitle("Add catalog reference");
            ProgressBarController.SetMaxStages(1);
            ProgressBarController.SetStageName("Add a new catalog reference");
            ProgressBarController.SetMessage("Read catalog specs");
            ProgressBarController.IncrementProgress(50.0);

            LoadCatalog(filePath, false, true);

            // On cancel, restoring is left to the cancel event handler; this method changes no
            // paths.
            if (ProgressBarController.IsCancellationRequested)
            {
                return;
            }

            ProgressBarController.Stop(false);
            DestroyDataBackups();
        }

        private void OnBtnProgressCancelClick()
        {
            // restore the backed-up data
            RecoverDataBackups();
        }

        /// <summary>
        /// With no selected row or no pair list, the lifted comparison null &gt; 0 is false, so the
        /// command is disabled.
        /// </summary>
        private bool CanMapSelectedItems()
        {
            return _selectedRow?.SelectedMappingPairs?.Count > 0;
        }
        #region Handler Auxiliar Methods
        /// <summary>
        /// Attaches the map and clear commands, and the Map Selected re-check, to every principal
        /// row. The Where ignores the row and tests only the flag, so passing true filters out
        /// every row and leaves the handlers of the principal rows untouched.
        /// </summary>
        public void InitializeMainRowsActions(bool bIsFromTarget = false)
        {
            _principalTableRows?.Where(_ => !bIsFromTarget)?.ToList()?.ForEach(row =>
            {
                row.OpenCatalogInteraction = new MyICommand(OnBtnMapClick);
                row.DeleteCurrentMapping = new MyICommand(OnBtnClearMappingClick);
                // A change of the row's selected pairs re-enables or disables Map Selected.
                row.PropertyChanged += (_, _) => MapSelectedItemsClick?.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// Recounts from the icons of all principal rows; icons outside the four known values are
        /// not counted. For example, icons Warning, Resolved, Resolved and NotFound give warnings
        /// 1, resolved 2, notFound 1 and unchanged 0.
        /// </summary>
        private void RefreshStatusCounts()
        {
            if (_principalTableRows == null) return;

            int warnings = 0, resolved = 0, notFound = 0, unchanged = 0;
            foreach (var row in _principalTableRows)
            {
                switch (row.Icon)
                {
                    case MappingStatus.kWarningIcon:
                        warnings++;
                        break;
                    case MappingStatus.kResolvedIcon:
                        resolved++;
                        break;
                    case MappingStatus.kNotFoundIcon:
                        notFound++;
                        break;
                    case MappingStatus.kSpecUnchangedIcon:
                        unchanged++;
                        break;
                }
            }

            _warningCount = warnings;
            _resolvedCount = resolved;
            _notFoundCount = notFound;
            _unchangedCount = unchanged;
            FirePropertiesChanged(nameof(WarningCount), nameof(ResolvedCount), nameof(NotFoundCount), nameof(UnchangedCount));
        }

        /// <summary>
        /// Ignores a catalog whose path is already loaded. Otherwise it records the catalog and
        /// turns its components into catalog table rows labelled with the catalog name.
        /// </summary>
        public void AddCatalog(CatalogModel catalog)
        {
            if (IsCatalogLoaded(catalog.CatalogPath)) return; // safety check

            _loadedCatalogs.Add(catalog);
            MappingHelper.FillTableRowsWithData(_catalogTableRows, catalog.Components, catalog.CatalogName, false, true, catalog.IsNewCatalog);
        }

        /// <summary>
        /// Uses an exact, case-sensitive string comparison of the stored catalog paths.
        /// </summary>
        private bool IsCatalogLoaded(string catalogPath)
        {
            return _loadedCatalogs.Any(cat => cat.CatalogPath == catalogPath);
        }

        /// <summary>
        /// Reads one spec file into either the target rows or the principal rows and saves its
        /// folder for the next browse. It then loads the catalogs the rows name and, during an XML
        /// load, restores the saved mappings. A blank or missing path, or a pending cancel, returns
        /// with nothing changed.
        /// </summary>
        private void LoadSpecData(string specPath, bool isFromTargetSpec = false, bool isXmlLoading = false)
        {
            if (string.IsNullOrWhiteSpace(specPath) || !File.Exists(specPath) || ProgressBarController.IsCancellationRequested)
                return;

            if (isFromTargetSpec)
            {
                _fullTargetPath = specPath;
                _targetTableRows.Clear();

                // Save To Share The Folder
                _fullTargetDirPath = Path.GetDirectoryName(specPath);
                FolderRegistryHelper.SaveLastFolder("FullTargetFolderPath", _fullTargetDirPath);
                ProgressBarController.SetStageName("Load target file specs");

                _logger?.SetTargetFile(specPath);

                FirePropertiesChanged(nameof(FullTargetPath), nameof(TargetFileName));
            }
            else
            {
                _fullSourcePath = specPath;
                _principalTableRows.Clear();

                // Save To Share The Folder
                _fullSourceDirPath = Path.GetDirectoryName(specPath);
                FolderRegistryHelper.SaveLastFolder("FullSourceFolderPath", _fullSourceDirPath);
                ProgressBarController.SetStageName("Load source file specs");

                _logger?.SetSourceFile(specPath);

                FirePropertiesChanged(nameof(FullSourcePath), nameof(SourceFileName));
            }

            Spec spec = new SpecAPI.Spec();
            spec.ReadSpecFile(specPath, "");
            // Drops this side's catalogs, and this side's catalog rows whose IsFromCatalog and
            // IsFromNewCatalog are both false, so the new spec can load its own. Catalogs added by
            // the user (IsNewCatalog) are kept.
            _loadedCatalogs.RemoveAll(cat => cat.IsFromTarget == isFromTargetSpec && !cat.IsNewCatalog);
            _catalogTableRows.RemoveAll(row => row.IsFromTarget == isFromTargetSpec && !row.IsFromCatalog && !row.IsFromNewCatalog);
            MappingHelper.FillTableRowsWithData(isFromTargetSpec ? _targetTableRows : _principalTableRows, spec.Components, "", isFromTargetSpec);
            // Must run after the rows are filled, since it reads CatalogId from them.
            LoadSpecsCatalogs(isXmlLoading);

            // Saved mappings are restored only during an XML load of a mapping with at least one
            // pair. RecoverSpecs runs first and takes the mapping, spec, side flag and catalog
            // rows by ref, so it may replace them before RecoverMappedSpecs reads the mapping.
            if (_mappingXmlFile?.Components?.Items.Count > 0 && isXmlLoading)
            {
                XmlManager.RecoverSpecs(ref _mappingXmlFile, ref spec, ref isFromTargetSpec, ref _catalogTableRows);
                XmlManager.RecoverMappedSpecs(_mappingXmlFile, _principalTableRows, isFromTargetSpec);
            }

            if (ProgressBarController.IsCancellationRequested)
                return;

            // Every principal row recomputes its mapped status. After a target load, MappedSpecs
            // is also re-announced for each row.
            InitializeMainRowsActions(isFromTargetSpec);
            _principalTableRows.ForEach(row =>
            {
                row.SetInitialMappedComponentsStatus();
                if (isFromTargetSpec)
                    row.FirePropertyChanged(nameof(row.MappedSpecs));
            });

            FirePropertyChanged(nameof(PrincipalTableRows));
        }

        /// <summary>
        /// Loads a session from a MappingXmlFile object that is already built. Unlike
        /// LoadMappingXmlFile, it runs no version check and sets no loading status, and on an
        /// exception it only shows the message.
        /// </summary>
        public void LoadMappingXml(MappingXmlFile mapping)
        {
            // Try to Load XML File

            #region [--- Load Xml File ---]
            if (mapping == null)
                return;

            try
            {
                CreateDataBackups();

                var backupMapperPath = _fullMappingFilePath;
                var sourcePath = mapping.SourceSpecProps.FullPath;
                var targetPath = mapping.TargetSpecProps.FullPath;

                // check and force fix path
                if (!FileHelper.IsCompletePairFiles(sourcePath) || !FileHelper.IsCompletePairFiles(targetPath))
                {
                    var response = MessageBox.Show("The source path or the target path are not existing on your disk. " +
                        "Please select the specs (they will be saved in the mapping file) to continue. Do you want to proceed?", "Outdated Mapping File Paths", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                    if (response == MessageBoxResult.No)
                    {
                        RecoverDataBackups();
                        return;
                    }

                    sourcePath = FileHelper.BrowseFile("New Source Path", _fullSourceDirPath, false, Path.GetFileNameWithoutExtension(sourcePath), _view);
                    targetPath = FileHelper.BrowseTargetFile(sourcePath, _fullTargetDirPath, Path.GetFileNameWithoutExtension(targetPath), _view);
                }

                ClearAll();
                _mappingXmlFile = mapping;

                ProgressBarController.Start(true);
                ProgressBarController.SetTitle("Loading mapping specs");
                ProgressBarController.SetMaxStages(2);

                var backupSourcePath = _fullSourcePath;
                var backupTargetPath = _fullTargetPath;

                _fullMappingFilePath = _mappingXmlFile.FilePath;
                FirePropertiesChanged(nameof(MappingFileName), nameof(FullMappingFilePath));
                // The source is loaded before the target, over two progress stages. Both pass
                // isXmlLoading, so each call spreads 25.0 of catalog progress over its rows.
                LoadSpecData(sourcePath, isXmlLoading: true);
                ProgressBarController.IncrementStage("", 1);
                LoadSpecData(targetPath, true, true);

                if (ProgressBarController.IsCancellationRequested)
                {
                    _selectedRow = null;
                    _fullSourcePath = backupSourcePath;
                    _fullTargetPath = backupTargetPath;
                    _fullMappingFilePath = backupMapperPath;
                    _fullSourceDirPath = !string.IsNullOrWhiteSpace(_fullSourcePath) ? Path.GetDirectoryName(_fullSourcePath) : string.Empty;
                    _fullTargetDirPath = !string.IsNullOrWhiteSpace(_fullTargetPath) ? Path.GetDirectoryName(_fullTargetPath) : string.Empty;
                    InitializeMainRowsActions();
                    FirePropertiesChanged(nameof(SelectedRow), nameof(FullSourcePath), nameof(SourceFileName), nameof(FullTargetPath), nameof(TargetFileName), nameof(MappingFileName), nameof(FullMappingFilePath), nameof(PrincipalTableRows), nameof(IsAddReferenceCatalogEnabled));
                    return;
                }

                ProgressBarController.Stop(false);
                DestroyDataBackups();

                ProcessMappingItems();
                RefreshStatusCounts();
                FirePropertyChanged(nameof(IsAddReferenceCatalogEnabled));
            }
            catch (Exception ex)
            {
                MessageBox.Show(MessageHelper.kFailedLoadingFileMsg + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            #endregion
        }

        /// <summary>
        /// Deserializes the XML with XmlSerializer into a MappingXmlFile. It marks the mapping as
        /// loaded and records its path for later saves, then reloads both specs and flags families
        /// whose target can no longer be found.
        /// </summary>
        public void LoadMappingXmlFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                return;
            }

            // The session's paths, put back when the load is cancelled or fails.
            var backupMapperPath = _fullMappingFilePath;
            var backupSourcePath = _fullSourcePath;
            var backupTargetPath = _fullTargetPath;

            try
            {
                // Try To Find A Mapping File
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(MappingXmlFile));
                    MappingXmlFile mapping = (MappingXmlFile)xmlSerializer.Deserialize(fs);

                    if (mapping == null) return;

                    CreateDataBackups();

                    // Try to Load XML File
                    _mappingXmlFile = mapping;
                    _mappingXmlFile.SetLoadingStatus(true);
                    _mappingXmlFile.SetLastXMLPath(filePath);

                    // A version other than 2.1 only shows a warning; loading goes on.
                    if (_mappingXmlFile.Version != "2.1")
                    {
                        MessageBox.Show(string.Format(MessageHelper.kDifferentVersionMsg, _mappingXmlFile.Version, "2.1")
                            , "Other Version", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    var sourcePath = _mappingXmlFile.SourceSpecProps.FullPath;
                    var targetPath = _mappingXmlFile.TargetSpecProps.FullPath;

                    // check and force fix path
                    if (!FileHelper.IsCompletePairFiles(sourcePath) || !FileHelper.IsCompletePairFiles(targetPath))
                    {
                        var response = MessageBox.Show("The source path or the target path are not existing on your disk. " +
                            "Please select the specs (they will be saved in the mapping file after you press save) to continue. Do you want to proceed?", "Outdated Mapping File Paths", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                        if (response == MessageBoxResult.No)
                        {
                            RecoverDataBackups();
                            return;
                        }

                        sourcePath = FileHelper.BrowseFile("New Source Path", _fullSourceDirPath, false, Path.GetFileNameWithoutExtension(sourcePath), _view);
                        targetPath = FileHelper.BrowseTargetFile(sourcePath, _fullTargetDirPath, Path.GetFileNameWithoutExtension(targetPath), _view);
                    }

                    // The mapping path is set before ClearAll, so the header shows the new file
                    // while loading. On cancel or failure it is reset to the previous value.
                    _fullMappingFilePath = filePath;
                    FirePropertiesChanged(nameof(MappingFileName), nameof(FullMappingFilePath));
                    ClearAll();

                    ProgressBarController.Start(true);
                    ProgressBarController.SetTitle("Loading mapping specs");
                    ProgressBarController.SetMaxStages(2);

                    LoadSpecData(sourcePath, isXmlLoading: true);
                    ProgressBarController.IncrementStage("", 1);
                    LoadSpecData(targetPath, true, true);

                    if (ProgressBarController.IsCancellationRequested)
                    {
                        _selectedRow = null;
                        _fullSourcePath = backupSourcePath;
                        _fullTargetPath = backupTargetPath;
                        _fullMappingFilePath = backupMapperPath;
                        _fullSourceDirPath = !string.IsNullOrWhiteSpace(_fullSourcePath) ? Path.GetDirectoryName(_fullSourcePath) : string.Empty;
                        _fullTargetDirPath = !string.IsNullOrWhiteSpace(_fullTargetPath) ? Path.GetDirectoryName(_fullTargetPath) : string.Empty;
                        InitializeMainRowsActions();
                        FirePropertiesChanged(nameof(SelectedRow), nameof(FullSourcePath), nameof(SourceFileName), nameof(FullTargetPath), nameof(TargetFileName), nameof(MappingFileName), nameof(FullMappingFilePath), nameof(PrincipalTableRows), nameof(IsAddReferenceCatalogEnabled));
                        return;
                    }

                    ProgressBarController.Stop(false);
                    DestroyDataBackups();

                    // Runs after both specs and their catalogs are loaded, because it looks
                    // families up in all three row lists.
                    ProcessMappingItems();
                    RefreshStatusCounts();
                    FirePropertyChanged(nameof(IsAddReferenceCatalogEnabled));
                }
            }
            catch (Exception ex)
            {
                // A failed load closes the progress window and, once the session was backed up,
                // puts it back as a cancel does.
                ProgressBarController.Stop(false);
                // _oldMappingXmlFile is non-null only between CreateDataBackups and a destroy or
                // recover call. A failure after a finished load therefore keeps the loaded state
                // and only shows the message.
                if (_oldMappingXmlFile != null)
                {
                    RecoverDataBackups();
                    _selectedRow = null;
                    _fullSourcePath = backupSourcePath;
                    _fullTargetPath = backupTargetPath;
                    _fullMappingFilePath = backupMapperPath;
                    _fullSourceDirPath = !string.IsNullOrWhiteSpace(_fullSourcePath) ? Path.GetDirectoryName(_fullSourcePath) : string.Empty;
                    _fullTargetDirPath = !string.IsNullOrWhiteSpace(_fullTargetPath) ? Path.GetDirectoryName(_fullTargetPath) : string.Empty;
                    InitializeMainRowsActions();
                    FirePropertiesChanged(nameof(SelectedRow), nameof(FullSourcePath), nameof(SourceFileName), nameof(FullTargetPath), nameof(TargetFileName), nameof(MappingFileName), nameof(FullMappingFilePath), nameof(PrincipalTableRows), nameof(IsAddReferenceCatalogEnabled));
                }
                MessageBox.Show(MessageHelper.kFailedLoadingFileMsg + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Marks a source row NotFound when the target family of one of its pairs is in neither the
        /// target rows nor the catalog rows. Pairs whose source family is not among the principal
        /// rows are skipped.
        /// </summary>
        private void ProcessMappingItems()
        {
            foreach (var mappingItem in _mappingXmlFile.Components.Items)
            {
                var row = _principalTableRows?.FirstOrDefault(row => row.PartFamilyId == mappingItem.Source.PartFamilyId);

                if (row != null && _targetTableRows?.FirstOrDefault(row => row.PartFamilyId == mappingItem.Target.PartFamilyId) == null &&
                    _catalogTableRows?.FirstOrDefault(row => row.PartFamilyId == mappingItem.Target.PartFamilyId) == null)
                {
                    // Set Image To Not Found
                    row.Icon = MappingStatus.kNotFoundIcon;
                }
            }
        }

        /// <summary>
        /// Applies the choice made in the dialog to the selected row. It returns false and leaves
        /// the row as it was when the dialog has no selected target or there are no source
        /// components.
        /// </summary>
        private bool TryMapComponents(bool isIndividualMapping)
        {
            var selTarget = _catalogInteractionDlgDC.GetTargetSelectedRow()?.GetSpecComponents();
            if (selTarget == null) return false;

            // In individual mode only the source components of the selected pairs are mapped,
            // skipping null ones; otherwise every component of the row is mapped.
            var components = isIndividualMapping ? _selectedRow.SelectedMappingPairs.Select(p => p.GetSourceSpecComponent()).Where(c => c != null).ToList() : _selectedRow.GetSpecComponents();

            if (components == null || components.Count == 0) return false;

            // The old pairs are removed before new ones are added, so re-mapping replaces them
            // instead of adding beside them.
            if (isIndividualMapping)
                _selectedRow.RemoveSelectedMappingPairs();
            else
                _selectedRow.ClearAllMappedSpecs();
            foreach (var item in components)
            {
                // MappingAdventure is given each source component, the selected target components,
                // the mapping file and the target path; the target component it returns is paired
                // with the source on the row.
                MappingHelper.MappingAdventure(item, selTarget, out SpecComponent selectedTargetComponent, _mappingXmlFile, _fullTargetPath);
                _selectedRow.AddMappedSpecsPair(new MappedSpecsModel(item, selectedTargetComponent));
            }

            return true;
        }

        /// <summary>
        /// Opens the catalog interaction dialog for the selected row and, once the user confirms,
        /// maps its components and updates the row's icon. Individual mode needs at least one
        /// selected pair; otherwise nothing opens.
        /// </summary>
        public void PerformMapping(bool isIndividualMapping = false)
        {
            if (_selectedRow == null || _targetTableRows == null || _catalogTableRows == null || (isIndividualMapping && (_selectedRow.SelectedMappingPairs == null || _selectedRow.SelectedMappingPairs.Count == 0)))
                return;

            _catalogInteractionDlgView = new CatalogInteractionDialogView();
            _catalogInteractionDlgDC = _catalogInteractionDlgView.DataContext as CatalogInteractionDialogViewModel;

            // Each FamilyMappingAdventure result is a pair of lists: Item1 fills the closest
            // matches and Item2 the manual search, for target and catalog families alike.
            var targetFam = MappingHelper.FamilyMappingAdventure(_selectedRow, _targetTableRows);
            var catalogFam = MappingHelper.FamilyMappingAdventure(_selectedRow, _catalogTableRows);
            _catalogInteractionDlgDC.SetClosestMatchList(targetFam.Item1);
            _catalogInteractionDlgDC.SetManualSearchList(targetFam.Item2);

            var dataContext = _catalogInteractionDlgDC.GetDataContext();
            dataContext.SetCatalogLists(catalogFam.Item1, catalogFam.Item2);
            dataContext.SourceSelectedRow = _selectedRow.ExtractDetails(isIndividualMapping);

            var paths = new Tuple<string, string, List<string>>(_fullSourcePath, _fullTargetPath, _loadedCatalogs.Select(x => x.CatalogPath).ToList());
            _catalogInteractionDlgDC.GetDataContext().SetPaths(paths);

            // ShowDialog returns bool?. Only false stops here; a null result still goes on to
            // TryMapComponents.
            var catalogInteractionViewResult = _catalogInteractionDlgView.ShowDialog();

            if (catalogInteractionViewResult == false || !TryMapComponents(isIndividualMapping)) return;

            // Statuses are checked in order: all sources mapped gives Resolved, all unmapped gives
            // Unchanged, and some unmapped gives Warning. When none of these holds, the icon is
            // left as it was.
            if (_selectedRow.HasAllSourcesMapped())
            {
                _selectedRow.Icon = MappingStatus.kResolvedIcon;
                ChangeInfoPanelVisibility();
            }
            else if (_selectedRow.HasAllSourcesUnmapped())
            {
                _selectedRow.Icon = MappingStatus.kSpecUnchangedIcon;
                ChangeInfoPanelVisibility();
            }
            else if (_selectedRow.HasUnmappedSources())
            {
                _selectedRow.Icon = MappingStatus.kWarningIcon;
                ChangeInfoPanelVisibility();
            }

            // The modified flag, which AskToSaveMappingChanges reads, is set only when the mapping
            // holds at least one pair.
            if (_mappingXmlFile.Components.Items.Any())
            {
                _mappingXmlFile.SetModifiedStatus(true);
            }

            RefreshStatusCounts();
            _selectedRow.FirePropertyChanged(nameof(_selectedRow.MappedSpecs));
        }

        #region C# Accessors

        /// <summary>
        /// Reads a catalog file and adds it unless its path is already loaded; a null read adds
        /// nothing. The logger's catalog file is set before the read, even when the read fails.
        /// </summary>
        public void LoadCatalog(string catalogPath, bool isFromTarget = false, bool isNewCatalog = false)
        {
            _logger?.SetCatalogFile(catalogPath);
            Catalog catalog = new Catalog();
            catalog = catalog.ReadCatalogFile(catalogPath, "");

            if (catalog == null)
                return;

            CatalogModel catalogModel = new CatalogModel(catalog) { IsFromTarget = isFromTarget, IsNewCatalog = isNewCatalog };

            AddCatalog(catalogModel);
        }

        /// <summary>
        /// Loads the catalogs named by CatalogId on the source and target rows. It searches the
        /// AutoCAD folder and all its subfolders for "&lt;CatalogId&gt;.pcat" and takes the first
        /// match. Each row advances the progress bar once, whether its catalog is loaded, skipped
        /// or already present.
        /// </summary>
        public void LoadSpecsCatalogs(bool isXmlLoading = false)
        {
            if (ProgressBarController.IsCancellationRequested)
                return;

            var rows = new List<SpecsFamilyModel>();
            ProgressBarController.SetMessage("Loading catalogs spec components");
            rows.AddRange(_principalTableRows);
            rows.AddRange(_targetTableRows);

            // Spreads 50.0 of progress over the rows, or 25.0 during an XML load, where this runs
            // once per spec. With 20 rows that is 2.5 or 1.25 per row. With no rows the division
            // yields infinity, but the loop never uses it.
            var percentage = !isXmlLoading ? 50.0 / rows.Count : 25.0 / rows.Count;
            Utility.Plant3DPathsHelper.GetAutoCadFolder(out string autocadPath);
            foreach (var row in rows)
            {
                if (ProgressBarController.IsCancellationRequested)
                {
                    return;
                }

                // A row without a catalog id has nothing to load.
                if (string.IsNullOrWhiteSpace(row.CatalogId))
                {
                    ProgressBarController.IncrementProgress(percentage);
                    continue;
                }

                var catalogFilename = row.CatalogId + ".pcat";
                var catalogPath = Directory.EnumerateFiles(autocadPath, catalogFilename, SearchOption.AllDirectories).FirstOrDefault();

                if (string.IsNullOrWhiteSpace(catalogPath) || !File.Exists(catalogPath) || IsCatalogLoaded(catalogPath))
                {
                    ProgressBarController.IncrementProgress(percentage);
                    continue;
                }

                // The catalog is tagged with the row's side, so LoadSpecData removes it when that
                // side's spec is replaced.
                LoadCatalog(catalogPath, row.IsFromTarget);

                ProgressBarController.IncrementProgress(percentage);
            }
        }
        /// <summary>
        /// Orders two strings by the number formed from their digits and dots. For example, "DN80"
        /// sorts before "DN100" because 80 &lt; 100. Strings with no number that parses count as 0.
        /// </summary>
        public int GetSortingOrder(string first, string second)
        {
            double firstNumericValue = ExtractNumericValue(first);
            double secondNumericValue = ExtractNumericValue(second);

            return firstNumericValue.CompareTo(secondNumericValue);
        }

        /// <summary>
        /// Returns No without asking when the mapping is unmodified, so callers treat nothing to
        /// save like a declined save.
        /// </summary>
        public MessageBoxResult AskToSaveMappingChanges(string message = MessageHelper.kClosingAppMsg)
        {
            return _mappingXmlFile.IsModified() ?
                MessageBox.Show(message, "Save Mapping Changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) :
                MessageBoxResult.No;
        }

        /// <summary>
        /// Same save as the Save button, including the version stamp and the header refresh.
        /// </summary>
        public void SaveMappingChanges()
        {
            OnBtnSaveClick();
        }

        #endregion

        /// <summary>
        /// Sets the path without loading anything; only the display properties are refreshed.
        /// </summary>
        public void SetFullSourcePath(string path)
        {
            _fullSourcePath = path;
            FirePropertiesChanged(nameof(FullSourcePath), nameof(SourceFileName));
        }

        public void SetFullTargetPath(string path)
        {
            _fullTargetPath = path;
            FirePropertiesChanged(nameof(FullTargetPath), nameof(TargetFileName));
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by the caller affect the session.
        /// </summary>
        public List<SpecsFamilyModel> GetPrincipalTableRows()
        {
            return _principalTableRows;
        }

        #endregion

        #region Backup Methods

        /// <summary>
        /// Snapshots the session before a reload by cloning the mapping file and every row and
        /// catalog; null lists become empty backups. Paths are not included, so callers keep them
        /// in locals. _mappingXmlFile must not be null, because Clone is called on it directly.
        /// </summary>
        private void CreateDataBackups()
        {
            _oldMappingXmlFile = _mappingXmlFile.Clone();
            _oldTargetTableRows = _targetTableRows?.Select(row => row.Clone())?.ToList() ?? new List<SpecsFamilyModel>();
            _oldCatalogTableRows = _catalogTableRows?.Select(row => row.Clone())?.ToList() ?? new List<SpecsFamilyModel>();
            _oldLoadedCatalogs = _loadedCatalogs?.Select(catalog => catalog.Clone())?.ToList() ?? new List<CatalogModel>();
            _oldPrincipalTableRows = _principalTableRows?.Select(row => row.Clone())?.ToList() ?? new List<SpecsFamilyModel>();
        }

        /// <summary>
        /// The backup objects themselves become the live objects, not copies of them. The backup
        /// fields are then cleared.
        /// </summary>
        private void RecoverDataBackups()
        {
            _mappingXmlFile = _oldMappingXmlFile;
            _loadedCatalogs = _oldLoadedCatalogs;
            _targetTableRows = _oldTargetTableRows;
            _catalogTableRows = _oldCatalogTableRows;
            _principalTableRows = _oldPrincipalTableRows;
            DestroyDataBackups();
        }

        private void DestroyDataBackups()
        {
            _oldMappingXmlFile = null;
            _oldLoadedCatalogs = null;
            _oldTargetTableRows = null;
            _oldCatalogTableRows = null;
            _oldPrincipalTableRows = null;
        }

        #endregion

        /// <summary>
        /// Empties the four collections in place and keeps the same list objects, so callers of
        /// GetPrincipalTableRows see the emptied list.
        /// </summary>
        private void ClearAll()
        {
            _loadedCatalogs.Clear();
            _targetTableRows.Clear();
            _catalogTableRows.Clear();
            _principalTableRows.Clear();
        }

        /// <summary>
        /// Keeps only digits and '.' and parses what remains as a double. "2.5 in" gives 2.5, "abc"
        /// gives an empty string and so 0, and "1.2.3" does not parse and gives 0.
        /// </summary>
        private double ExtractNumericValue(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return 0;

            string numericPart = new string([.. input.Where(c => char.IsDigit(c) || c == '.')]);

            return double.TryParse(numericPart, out double result) ? result : 0;
        }

        /// <summary>
        /// Removes every mapping pair whose source is one of the selected row's components; pairs
        /// of other rows stay in the file.
        /// </summary>
        private void ClearCurrentMapping()
        {
            // Get the source components of the selected row
            HashSet<SpecComponent> srcComponents = [.. _selectedRow.GetSpecComponents()];

            _mappingXmlFile.Components.Items.RemoveAll(pair => srcComponents.Contains(pair.Source));
        }

        /// <summary>
        /// Refreshes the row's size groups, then shows the info panel for Warning or Resolved rows
        /// and hides it otherwise. InfoPanelVisibility is announced only when it changes. The other
        /// three visibilities are always re-announced, because they also depend on the row.
        /// </summary>
        private void ChangeInfoPanelVisibility()
        {
            if (_selectedRow == null)
                return;

            _selectedRow.RefreshMappedSizeGroups();

            string visibility = _selectedRow.Icon == MappingStatus.kWarningIcon || _selectedRow.Icon == MappingStatus.kResolvedIcon ? StatusVisibility.kVisible : StatusVisibility.kCollapsed;
            if (_infoPanelVisibility != visibility)
            {
                _infoPanelVisibility = visibility;
                FirePropertyChanged(nameof(InfoPanelVisibility));
            }
            FirePropertiesChanged(nameof(WarningVisibility), nameof(SeparatorVisibility), nameof(GroupingVisibility));
        }

        /// <summary>
        /// Sets the selected row's icon back to Unchanged, drops the selection and hides the info
        /// panel. With no selection, nothing happens.
        /// </summary>
        private void ResetSelectedRow()
        {
            if (_selectedRow != null)
            {
                _infoPanelVisibility = StatusVisibility.kCollapsed;
                _selectedRow.Icon = MappingStatus.kSpecUnchangedIcon;
                _selectedRow = null;
                FirePropertiesChanged(nameof(SelectedRow), nameof(InfoPanelVisibility));
            }
        }

        #region Properties

        public int WarningCount => _warningCount;
        public int ResolvedCount => _resolvedCount;
        public int NotFoundCount => _notFoundCount;
        public int UnchangedCount => _unchangedCount;

        /// <summary>
        /// Shows "N/A" for an empty path, unless a mapping is loaded and the file is missing. In
        /// that case the stored path is returned as it is, even when empty.
        /// </summary>
        public string FullSourcePath => File.Exists(_fullSourcePath) || !_mappingXmlFile.IsLoaded() ? !string.IsNullOrWhiteSpace(_fullSourcePath) ? _fullSourcePath : "N/A" : _fullSourcePath;
        public string SourceFileName
        {
            get
            {
                // Reading this property also sets SourceStatus to the not-found or loaded icon.
                // Every refresh of the file name therefore refreshes the status icon too.
                if (!File.Exists(_fullSourcePath) && _mappingXmlFile.IsLoaded())
                {
                    SourceStatus = FileStatus.kNotFoundIcon;
                    return "Missing File";
                }

                SourceStatus = FileStatus.kLoadedIcon;
                return !string.IsNullOrWhiteSpace(_fullSourcePath) ? Path.GetFileName(_fullSourcePath) : "N/A";
            }
        }

        /// <summary>
        /// Same rule as FullSourcePath, applied to the target path.
        /// </summary>
        public string FullTargetPath => File.Exists(_fullTargetPath) || !_mappingXmlFile.IsLoaded() ? !string.IsNullOrWhiteSpace(_fullTargetPath) ? _fullTargetPath : "N/A" : _fullTargetPath;
        public string TargetFileName
        {
            get
            {
                // As with SourceFileName, reading the name also updates TargetStatus.
                if (!File.Exists(_fullTargetPath) && _mappingXmlFile.IsLoaded())
                {
                    TargetStatus = FileStatus.kNotFoundIcon;
                    return "Missing File";
                }

                TargetStatus = FileStatus.kLoadedIcon;
                return !string.IsNullOrWhiteSpace(_fullTargetPath) ? Path.GetFileName(_fullTargetPath) : "N/A";
            }
        }

        public string FullMappingFilePath => !string.IsNullOrWhiteSpace(_fullMappingFilePath) ? _fullMappingFilePath : "N/A";
        public string MappingFileName => !string.IsNullOrWhiteSpace(_fullMappingFilePath) ? Path.GetFileName(_fullMappingFilePath) : "N/A";

        /// <summary>
        /// Both read the static path stored in the constructor.
        /// </summary>
        public string FullSizeMappingFilePath => !string.IsNullOrWhiteSpace(FileHelper.nominalDiameterMapPath) ? FileHelper.nominalDiameterMapPath : "N/A";
        public string SizeMappingFileName => !string.IsNullOrWhiteSpace(FileHelper.nominalDiameterMapPath) ? Path.GetFileName(FileHelper.nominalDiameterMapPath) : "N/A";

        private string _infoPanelVisibility = StatusVisibility.kCollapsed;
        public string InfoPanelVisibility => _infoPanelVisibility;

        public string WarningVisibility => _selectedRow?.Icon == MappingStatus.kWarningIcon ? StatusVisibility.kVisible : StatusVisibility.kCollapsed;
        public string SeparatorVisibility => _selectedRow?.Icon == MappingStatus.kWarningIcon && (_selectedRow?.MappedSizeGroups?.Any() == true) ? StatusVisibility.kVisible : StatusVisibility.kCollapsed;

        //Grouping Box Visibility
        public string GroupingVisibility => _selectedRow?.Icon == MappingStatus.kResolvedIcon || _selectedRow?.Icon == MappingStatus.kWarningIcon ? StatusVisibility.kVisible : StatusVisibility.kCollapsed;

        /// <summary>
        /// Saving needs both spec files present on disk, while adding a catalog only needs both
        /// paths to be set.
        /// </summary>
        public bool IsSaveMappingOn => !string.IsNullOrWhiteSpace(_fullSourcePath) && !string.IsNullOrWhiteSpace(_fullTargetPath) && File.Exists(_fullSourcePath) && File.Exists(_fullTargetPath);
        public bool IsAddReferenceCatalogEnabled => !string.IsNullOrWhiteSpace(_fullSourcePath) && !string.IsNullOrWhiteSpace(_fullTargetPath);

        /// <summary>
        /// The setter raises a change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public string SourceStatus
        {
            get
            {
                return _sourceStatus;
            }
            set
            {
                _sourceStatus = value;
                FirePropertyChanged(nameof(SourceStatus));
            }
        }

        public string TargetStatus
        {
            get
            {
                return _targetStatus;
            }
            set
            {
                _targetStatus = value;
                FirePropertyChanged(nameof(TargetStatus));
            }
        }

        /// <summary>
        /// Setting the selection from the grid also updates the info panel and the related
        /// visibilities for the new row.
        /// </summary>
        public SpecsFamilyModel SelectedRow
        {
            get => _selectedRow;
            set
            {
                _selectedRow = value;
                ChangeInfoPanelVisibility();
                FirePropertyChanged("SelectedRow");
            }
        }

        /// <summary>
        /// The setter replaces the list without raising a change notification.
        /// </summary>
        public List<SpecsFamilyModel> TargetTableRows
        {
            get => _targetTableRows;
            set => _targetTableRows = value;
        }

        /// <summary>
        /// Builds a new collection copied from the list on every read. The grid therefore sees
        /// changes to the list only after PrincipalTableRows is announced.
        /// </summary>
        public ObservableCollection<SpecsFamilyModel> PrincipalTableRows => new ObservableCollection<SpecsFamilyModel>(_principalTableRows);
        #endregion
    }
}
