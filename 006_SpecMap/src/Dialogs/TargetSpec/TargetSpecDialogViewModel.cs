/*
 * Drives the target spec choice through three commands: create a spec from the bundled blank
 * template, pick an existing file, or create one from a user-chosen template. Each command stores
 * the resulting path. Only when that path is non-empty does it set DialogResult to true and close
 * the view; otherwise the dialog stays open. SetSourceSpecPath supplies the path handed to the
 * existing-file browse, so it belongs before that command runs. GetTargetSpecPath reads the result
 * after closing.
 */
using SpecMap.Commands;
using SpecMap.Utils;
using System;
using System.IO;
using System.Windows;
namespace SpecMap.Dialogs.TargetSpec
{
    public class TargetSpecDialogViewModel : DataContextBase
    {
        #region Fields

        private TargetSpecDialogView _view;
        private string _sourceSpecPath = string.Empty;
        private string _targetSpecPath = string.Empty;
        /// <summary>
        /// Passed by ref to CreateTargetSpecFromTemplate, which can change it.
        /// </summary>
        private bool _isNewTargetSpec;

        #endregion

        #region Commands

        public MyICommand BtnBlankSpecClick { get; set; }
        public MyICommand BtnExistingSpecClick { get; set; }
        public MyICommand BtnTemplateSpecClick { get; set; }

        #endregion Commands

        #region Constructor & Methods

        public TargetSpecDialogViewModel(TargetSpecDialogView view)
        {
            _view = view;

            BtnBlankSpecClick = new MyICommand(OnBtnBlankSpecClick);
            BtnExistingSpecClick = new MyICommand(OnBtnExistingSpecClick);
            BtnTemplateSpecClick = new MyICommand(OnBtnTemplateSpecClick);
        }

        public string GetTargetSpecPath() => _targetSpecPath;

        public void SetSourceSpecPath(string srcSpecPath)
        {
            _sourceSpecPath = srcSpecPath;
        }

        private void OnBtnBlankSpecClick()
        {
            // BaseDirectory normally ends with a separator, so the concatenation yields a doubled
            // backslash that GetFullPath then normalizes.
            string blankSpec = AppDomain.CurrentDomain.BaseDirectory + @"\Resources\SpecTemplates\EmptySpecTemplate.pspx";
            blankSpec = Path.GetFullPath(blankSpec);

            // A missing bundled template is reported and the dialog stays open.
            if(string.IsNullOrEmpty(blankSpec)|| !File.Exists(blankSpec))
            {
                MessageBox.Show("Template file not found.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            _targetSpecPath = FileHelper.CreateTargetSpecFromTemplate(blankSpec, ref _isNewTargetSpec);

            // An empty result from the helper leaves the dialog open without any message.
            if (string.IsNullOrEmpty(_targetSpecPath))
                return;

            // DialogResult can only be set on a view shown with ShowDialog; true tells the caller
            // a target path is ready.
            _view.DialogResult = true;
            _view.Close();
        }

        private void OnBtnExistingSpecClick()
        {
            // The source spec path goes to the browse helper, and an empty return keeps the dialog
            // open.
            _targetSpecPath = FileHelper.BrowseTargetFile(_sourceSpecPath, "", "*", null);

            if (string.IsNullOrEmpty(_targetSpecPath))
                return;

            _view.DialogResult = true;
            _view.Close();
        }

        private void OnBtnTemplateSpecClick()
        {
            string templateSpec = FileHelper.BrowseFile("Select Template Spec", "", false, "*", null);

            // A cancelled selection, or one naming a file that doesn't exist, returns silently.
            if (string.IsNullOrEmpty(templateSpec) || !File.Exists(templateSpec))
                return;

            _targetSpecPath = FileHelper.CreateTargetSpecFromTemplate(templateSpec, ref _isNewTargetSpec);

            if (string.IsNullOrEmpty(_targetSpecPath))
                return;

            _view.DialogResult = true;
            _view.Close();
        }

        #endregion
    }
}
