/*
 * Shows the target spec picker modally after passing it the source spec path, then reads the
 * chosen target path back from the same view model.
 */
using SpecMap.Dialogs.TargetSpec;
using System.Windows;

namespace SpecMap.Utils
{
    public static class DialogHelper
    {
        public static bool? OpenTargetSpecPicker(string srcSpecFile, out string targetSpecFilePath)
        {
            TargetSpecDialogView dialog = new TargetSpecDialogView();
            TargetSpecDialogViewModel viewModel = dialog.DataContext as TargetSpecDialogViewModel;
            viewModel.SetSourceSpecPath(srcSpecFile);
            // ShowDialog blocks until the dialog closes. The path is read afterwards whatever the
            // result, which is returned unchanged.
            bool? result = dialog.ShowDialog();

            // Get the target spec path from the ViewModel
            targetSpecFilePath = viewModel.GetTargetSpecPath();
            return result;
        }
    }
}
