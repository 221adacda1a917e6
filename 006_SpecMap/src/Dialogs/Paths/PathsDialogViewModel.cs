/*
 * Backs the paths dialog. SetPaths turns a source path, a target path and a list of catalog paths
 * into PathModel objects. It gives each of them a copy command bound to one shared handler, then
 * raises change notifications so bindings pick the new objects up. Until SetPaths runs, all three
 * properties return null.
 */
using DevExpress.Mvvm.Native;
using SpecMap.Commands;
using SpecMap.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Utility;

namespace SpecMap.Dialogs.Paths
{
    public class PathsDialogViewModel : DataContextBase
    {
        #region Fields

        private PathsDialogView _view;
        private PathModel _sourceSpecPathModel;
        private PathModel _targetSpecPathModel;
        private ObservableCollection<PathModel> _loadedCatalogsPathsModels;

        #endregion

        #region Constructor & Methods

        public PathsDialogViewModel(PathsDialogView view)
        {
            _view = view;            
        }

        public PathModel SourceSpecPathModel { get { return _sourceSpecPathModel; } }

        public PathModel TargetSpecPathModel { get { return _targetSpecPathModel; } }

        public ObservableCollection<PathModel> LoadedCatalogsPathsModels { get { return _loadedCatalogsPathsModels; } }

        /// <summary>
        /// Item1 is the source spec path, Item2 the target path and Item3 the loaded catalog paths;
        /// a null tuple or a null Item3 throws. Each call builds fresh models, so earlier models
        /// and their commands are dropped.
        /// </summary>
        public void SetPaths(Tuple<string, string, List<string>> paths)
        {
            _sourceSpecPathModel = new PathModel(paths.Item1);
            _targetSpecPathModel = new PathModel(paths.Item2);            
            // A new collection replaces the old one; its change is raised below.
            _loadedCatalogsPathsModels = new ObservableCollection<PathModel>(paths.Item3.Select((path) => new PathModel(path)));

            _sourceSpecPathModel.CopyPath = new MyICommand<string>(OnBtnCopyPathClick, null);
            _targetSpecPathModel.CopyPath = new MyICommand<string>(OnBtnCopyPathClick, null);
            _loadedCatalogsPathsModels.ForEach((element) =>
            {
                element.CopyPath = new MyICommand<string>(OnBtnCopyPathClick, null);
            });
            // Notifications are raised only after every CopyPath is assigned, so bound views never
            // see a model without its command.
            FirePropertyChanged(nameof(SourceSpecPathModel));
            FirePropertyChanged(nameof(TargetSpecPathModel));
            FirePropertyChanged(nameof(LoadedCatalogsPathsModels));
        }

        #endregion

        #region Command Methods

        /// <summary>
        /// The command parameter is the path to copy; a null or empty path does nothing and the
        /// clipboard keeps its content.
        /// </summary>
        private void OnBtnCopyPathClick(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                Clipboard.SetText(path);
            }
        }
        #endregion
    }
}
