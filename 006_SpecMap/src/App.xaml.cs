/*
 * Reads `--key=value` start arguments and opens the main mapping dialog in one of three ways. A
 * mapping XML file wins if it is given. Otherwise a source and target spec pair is read, and the
 * view model's two tables are filled from them. With neither, the dialog opens empty. Startup
 * builds the assembly resolver and logger before the dialog, and feeds the resolved source and
 * target paths to both the logger and the view model.
 */
using DevExpress.Xpf.Core;
using SpecAPI;
using SpecAPI.MappingUtils;
using SpecMap.Dialogs.MainDialog;
using SpecMap.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Utility;

namespace SpecMap
{
    /// <summary>
    /// The start arguments, kept apart from App so they can be read without WPF.
    /// </summary>
    public static class AppArguments
    {
        /// <summary>
        /// Keeps only arguments that start with `--` and hold exactly one `=`. For example,
        /// `--targetSpec=D:\b.mdb` gives key `targetSpec` and value `D:\b.mdb`, while `--a=b=c`
        /// splits into three parts and is dropped. A repeated key keeps its last value, and keys
        /// are matched case-sensitively.
        /// </summary>
        public static Dictionary<string, string> ParseArguments(string[] args)
        {
            Dictionary<string, string> argsDict = new Dictionary<string, string>();
            foreach (string arg in args)
            {
                if (arg.StartsWith("--") && arg.Contains('='))
                {
                    string[] parts = arg.Substring(2).Split('=');
                    if (parts.Length == 2)
                    {
                        argsDict[parts[0]] = parts[1];
                    }
                }
            }
            return argsDict;
        }
    }

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private SpecMapLogger _logger;
        private AssemblyResolver _resolver;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var args = AppArguments.ParseArguments(e.Args);
            // This is set before the `AssemblyResolver` below is built, because that constructor
            // asks `Plant3DPathsHelper` for the install directory.
            if (args.TryGetValue("acadVersion", out var acadVersion))
                Plant3DPathsHelper.AcadVersion = acadVersion;

            /*
             External call can pass:
             --mappingFile=<Full path to a .xml file> OR
             --sourceSpec=<Full path to a .mdb file> --targetSpec=<Full path to a .mdb file>
             */

            this._resolver = new AssemblyResolver();
            // The logger is a shared instance, and the handler registered next disposes it when
            // the process exits.
            this._logger = SpecMapLogger.GetInstance();
            // Add process exit handler for clean up
            AppDomain.CurrentDomain.ProcessExit += (_, __) => { _logger?.Dispose(); };
            // Get Application Protection instance
            var protection = Protection.GetInstance();

            MainDialogView dialog = new MainDialogView();
            // The view model comes from the dialog's own `DataContext`, so every branch below
            // fills the same object the window binds to.
            MainDialogViewModel viewModel = dialog.DataContext as MainDialogViewModel;

            DevExpress.Xpf.Core.ApplicationThemeHelper.ApplicationThemeName = DevExpress.Xpf.Core.Theme.Office2019Black.Name;

            string source = string.Empty;
            string target = string.Empty;

            // `mappingFile` takes precedence when both forms are passed. A `sourceSpec` without a
            // `targetSpec` fails this test and just shows the empty dialog.
            if (args.ContainsKey("mappingFile") || (args.ContainsKey("sourceSpec") && args.ContainsKey("targetSpec")))
            {
                if (args.TryGetValue("mappingFile", out var mappingFile))
                {
                    MappingXmlFile xml = null;
                    try
                    {
                        using FileStream fs = new FileStream(mappingFile, FileMode.Open, FileAccess.Read);
                        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(
                            typeof(MappingXmlFile)
                        );
                        xml = (MappingXmlFile)serializer.Deserialize(fs);
                        fs.Close();
                        fs.Dispose();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(
                            MessageHelper.kFailedLoadingFileMsg + ex.Message,
                            "Error",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error
                        );
                    }

                    // A mapping file that fails to open or deserialize has already shown its error
                    // here; the application ends, as the main window stays hidden.
                    if (xml == null)
                    {
                        Current.Shutdown();
                        return;
                    }
                    // The logger and the checks below use the paths stored inside the mapping
                    // file, not the mapping file's own path.
                    source = xml.SourceSpecProps.FullPath;
                    target = xml.TargetSpecProps.FullPath;

                    _logger?.SetSourceFile(source);
                    _logger?.SetTargetFile(target);

                    // A missing source ends the application, while a missing target is recovered
                    // by asking the user to pick one; cancelling the pick ends it too.
                    if (string.IsNullOrEmpty(source) || !File.Exists(source))
                    {
                        MessageBox.Show("Source Spec is missing from the disk.");
                        Current.Shutdown();
                        return;
                    }
                    else if (string.IsNullOrEmpty(target) || !File.Exists(target))
                    {
                        var targetResult = DialogHelper.OpenTargetSpecPicker(source, out target);
                        if (targetResult == false)
                        {
                            Current.Shutdown();
                            return;
                        }
                        else
                        {
                            _logger?.SetTargetFile(target);
                            // The re-picked target is written into the deserialized object, which
                            // is loaded from memory so the new path replaces the stale one.
                            // `SetLastXMLPath` keeps the mapping file's location on that object.
                            xml.SetLastXMLPath(mappingFile);
                            xml.TargetSpecProps.FileName = Path.GetFileName(target);
                            xml.TargetSpecProps.FullPath = target;
                            viewModel.LoadMappingXml(xml);
                            dialog.Show();
                            return;
                        }
                    }
                    else
                    {
                        // Both paths exist on disk here, so the mapping file is loaded again by
                        // its path.
                        viewModel.LoadMappingXmlFile(mappingFile);
                        dialog.Show();
                        return;
                    }
                }
                else
                {
                    // The test at the branch above guarantees both keys in this branch, so this
                    // condition always holds.
                    if (args.TryGetValue("sourceSpec", out var sourceSpec) && args.TryGetValue("targetSpec", out var targetSpec))
                    {
                        source = sourceSpec;
                        target = targetSpec;

                        _logger?.SetSourceFile(source);
                        _logger?.SetTargetFile(target);
                    }

                    Spec sourceSpecModel = new Spec();
                    Spec targetSpecModel = new Spec();

                    // The target spec is read from the passed path without the existence check
                    // used in the mapping-file branch.
                    sourceSpecModel.ReadSpecFile(source);
                    targetSpecModel.ReadSpecFile(target);

                    // The principal rows and target rows are taken from the view model and filled
                    // in place below.
                    var sourceRows = viewModel.GetPrincipalTableRows();
                    var targetRows = viewModel.TargetTableRows;

                    viewModel.SetFullSourcePath(source);
                    viewModel.SetFullTargetPath(target);

                    // The target table is filled before the source table. The source rows' mapped
                    // status is set only after both tables hold data.
                    MappingHelper.FillTableRowsWithData(targetRows, targetSpecModel.Components, "", true, false);
                    MappingHelper.FillTableRowsWithData(sourceRows, sourceSpecModel.Components);
                    sourceRows.ForEach(row => row.SetInitialMappedComponentsStatus());
                    // Because the principal rows were filled in place rather than replaced, this
                    // notification is what makes the bindings show them.
                    viewModel.FirePropertyChanged("PrincipalTableRows");
                    viewModel.InitializeMainRowsActions(false);
                    viewModel.LoadSpecsCatalogs(false);
                }
            }
            // This is reached after the spec-pair branch or when no recognised arguments were
            // given. Every mapping-file path returns or shuts down before this point.
            dialog.Show();
        }
    }
}
