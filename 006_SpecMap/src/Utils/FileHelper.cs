/*
 * Wraps the file dialogs and spec writes of the mapping tool, where a spec is a pair of same-named
 * .pspx and .pspc files. Spec browsing re-prompts until a .pspx with its .pspc sibling is picked,
 * and target browsing also re-prompts while the pick equals the source. A new target is made by
 * copying a template pair to a saved name. Parts are written by querying each component's catalog
 * by PnPID and adding every match to a PipePartSpecification, either opened per call or kept open
 * by the caller.
 */
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.PartsRepository;
using Autodesk.ProcessPower.PartsRepository.Catalog;
using Autodesk.ProcessPower.PartsRepository.Specification;
using Microsoft.Win32;
using SpecAPI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace SpecMap.Utils
{
    public static class FileHelper
    {
        public static string nominalDiameterMapPath;

        /// <summary>
        /// Returns the chosen path, or null on cancel. For specs, filter is a name pattern placed
        /// before .pspx, so "*" lists every spec; catalogs ignore it.
        /// </summary>
        public static string BrowseFile(string title, string defaultFolder = "", bool isCatalog = false, string filter = "*", Window owner = null)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = title,
                Multiselect = false,
                InitialDirectory = defaultFolder,
            };

            if (isCatalog)
            {
                openFileDialog.Filter = $"Catalog files (*.pcat) | *.pcat";
                openFileDialog.DefaultExt = ".pcat";
            }
            else
            {
                // Example: filter "CS*" gives the dialog filter "Spec files (CS*.pspx) |
                // CS*.pspx".
                openFileDialog.Filter = $"Spec files ({filter}.pspx) | {filter}.pspx";
                openFileDialog.DefaultExt = ".pspx";
            }

            // Only an explicit false from the dialog counts as a cancel here.
            if (openFileDialog.ShowDialog(owner) == false)
            {
                return null;
            }

            // The pair check runs for every pick, but only spec picks are rejected when it fails,
            // since a .pcat has no .pspc beside it.
            if (!IsCompletePairFiles(openFileDialog.FileNames[0]) && !isCatalog)
            {
                MessageBox.Show("The selected spec component doesn't have the .pspc file, please select other .pspx file instead.",
                                "Incomplete pair files",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);

                // Re-prompts recursively with the folder and filter reset. The loop ends on a
                // complete pick, or on a cancel whose null passes back up through the calls.
                return BrowseFile(title, "", false, "*", owner);
            }

            return openFileDialog.FileNames[0];
        }

        /// <summary>
        /// Re-prompts with the folder and filter reset while the pick equals the source path,
        /// ignoring case. A cancel yields null, which is returned because it differs from a
        /// non-null source.
        /// </summary>
        public static string BrowseTargetFile(string sourceSpecFilePath, string defaultFolder = "", string filter = "*", Window owner = null)
        {
            string targetSpecFilePath = BrowseFile("Target Spec", defaultFolder, false, filter, owner);
            if (IsSameSpecFile(sourceSpecFilePath, targetSpecFilePath))
            {
                MessageBox.Show(MessageHelper.kSameSpecFileMsg,
                                "Same Spec file",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);

                return BrowseTargetFile(sourceSpecFilePath, "", "*", owner);
            }

            return targetSpecFilePath;
        }

        /// <summary>
        /// Opens a file dialog to select a location for saving a file.
        /// </summary>
        /// <param name="title">The title of the file dialog.</param>
        /// <returns>The selected file path if a file is selected, otherwise an empty string.</returns>
        public static string SaveFileDialog(string title)
        {
            // AddExtension appends .pspc to a typed name without an extension, so the returned
            // path is the .pspc half of a pair.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Title = title,
                Filter = $"Spec Files (*.pspc) | *.pspc",
                DefaultExt = ".pspc",
                AddExtension = true
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                return saveFileDialog.FileName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Takes the template's .pspx path and a save location, and copies both halves so they
        /// share the saved name. It returns the new .pspx path and sets the flag to true. On
        /// cancel, on a missing template .pspc or on a copy error, it returns an empty string and
        /// leaves the flag as it was.
        /// </summary>
        public static string CreateTargetSpecFromTemplate(string templateSpecPath, ref bool  isNewTargetSpec)
        {
            string targetSpecPath = SaveFileDialog("Save New Spec As");
            string templatePspcPath = Path.ChangeExtension(templateSpecPath, ".pspc");
            // Example: saving C:\Specs\New.pspc from template C:\T\Base.pspx copies Base.pspx to
            // C:\Specs\New.pspx and Base.pspc to C:\Specs\New.pspc.
            string targetPspxPath = Path.ChangeExtension(targetSpecPath, ".pspx");
            if (string.IsNullOrEmpty(targetSpecPath) || !File.Exists(templatePspcPath))
                return string.Empty;

            try
            {
                // Both copies overwrite existing files at the destination.
                File.Copy(templateSpecPath, targetPspxPath, true);
                File.Copy(templatePspcPath, targetSpecPath, true);

                // Ensure the destination files is not read-only
                FileInfo pcfFileInfo = new FileInfo(targetSpecPath);
                // Only the .pspc copy is made writable, since the copy can carry over the
                // template's read-only attribute.
                pcfFileInfo.IsReadOnly = false;

                isNewTargetSpec = true;
                return targetPspxPath;
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while creating the template: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return string.Empty;
            }
        }

        /// <summary>
        /// Opens the spec at targetPath, adds every catalog part that matches each component's
        /// class and PnPID, and commits once at the end. Returns false for a null list, a spec that
        /// fails to open, any component with an invalid class name, or when nothing matched.
        /// </summary>
        public static bool WritePspcFile(string targetPath, List<SpecComponent> specComponents)
        {
            if (specComponents == null)
                return false;

            // Ensure the file is not read-only
            FileInfo fileInfo = new FileInfo(targetPath);
            // Clearing read-only first lets the opened spec be written.
            if (fileInfo.IsReadOnly)
                fileInfo.IsReadOnly = false;

            using (var newSpec = PipePartSpecification.OpenSpecification(targetPath))
            {
                bool isWriteReady = false;
                if (newSpec == null)
                    return false;

                foreach (var specComponent in specComponents)
                {
                    // This validation only prevent the app from writing Pipe or Elbow components, when a command tries to add both type of components
                    // as the first step of a multi-selection actrion. (It's like a fallback for safety)
                    if (!specComponent.ClassName.IsValidClassName())
                        return false;

                    // Example: PnPID "42" is parsed to 42 and rendered by ToSQLLiteral into the
                    // query. A non-numeric PnPID makes int.Parse throw out of this method.
                    string filter = string.Format("PnPID={0}", PnPDatabase.ToSQLLiteral(int.Parse(specComponent.PnPID)));
                    // Each component opens its own catalog from its FilePath, and the catalog is
                    // disposed at the end of that loop pass.
                    using var catalog = (PipePartCatalog)PipePartCatalog.OpenCatalog(specComponent.FilePath);
                    PartQueryResults query = catalog.SelectParts(specComponent.ClassName, filter);

                    CatalogPart catalogPart;
                    // Reads matches until NextPart gives null. A result that is not a CatalogPart
                    // also ends the loop.
                    while ((catalogPart = query.NextPart() as CatalogPart) != null)
                    {
                        var specPart = newSpec.NewPartFromCatalogPart(catalogPart);
                        specPart["CatalogPartFamilyId"] = specPart.PartFamilyID;

                        newSpec.AddPart(specPart);
                        // Records that at least one part was added.
                        isWriteReady = true;
                    }
                }

                // When no component matched any catalog part, returns false without committing.
                if (!isWriteReady)
                    return false;

                newSpec.Database.CommitTransaction();
                newSpec.Database.AcceptChanges();
            }

            return true;
        }

        /// <summary>
        /// This method is necessary to open the PipePartSpecification just once and write the components to the SpecFile more than once.
        /// This method is intended for massive SpecComponent writter.
        /// </summary>
        /// <param name="targetSpec">Already Opened Target Spec.</param>
        /// <param name="specComponent">A specific PnP component (V12 SP1 autospec).</param>
        /// <returns>Boolean responce.</returns>
        public static bool WritePspcFile(PipePartSpecification targetSpec, SpecComponent specComponent)
        {
            if (specComponent == null || targetSpec == null)
                return false;

            // Only Elbow and Pipe components are written here; any other class returns false.
            if (specComponent.ClassName != "Elbow" &&
                specComponent.ClassName != "Pipe")
                return false;

            string filter = string.Format("PnPID={0}", PnPDatabase.ToSQLLiteral(int.Parse(specComponent.PnPID)));
            using var catalog = (PipePartCatalog)PipePartCatalog.OpenCatalog(specComponent.FilePath);
            PartQueryResults query = catalog.SelectParts(specComponent.ClassName, filter);

            CatalogPart catalogPart;
            while ((catalogPart = query.NextPart() as CatalogPart) != null)
            {
                var specPart = targetSpec.NewPartFromCatalogPart(catalogPart);
                specPart["CatalogPartFamilyId"] = specPart.PartFamilyID;

                targetSpec.AddPart(specPart);
            }

            // This overload commits after every component and returns true even when no part
            // matched. The spec is neither opened nor disposed here, so the caller keeps it open
            // across calls.
            targetSpec.Database.CommitTransaction();
            targetSpec.Database.AcceptChanges();
            
            return true;
        }

        /// <summary>
        /// True only when the .pspx exists and a .pspc with the same folder and name sits beside
        /// it, e.g. C:\S\A.pspx needs C:\S\A.pspc. Null, empty or missing paths give false.
        /// </summary>
        public static bool IsCompletePairFiles(string pspxPath)
        {
            if (string.IsNullOrEmpty(pspxPath) || !File.Exists(pspxPath))
                return false;

            string pspcPath = Path.ChangeExtension(pspxPath, ".pspc");
            return File.Exists(pspcPath);
        }

        private static bool IsSameSpecFile(string sourceSpecFilePath, string targetSpecFilePath)
        {
            // Compares the raw path strings ignoring case, so C:\S\A.pspx matches c:\s\a.PSPX.
            // Paths are not normalized first.
            return sourceSpecFilePath.Equals(targetSpecFilePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
