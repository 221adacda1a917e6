/*
 * Loads piping specification and catalog files into lists of SpecComponent records, and writes a
 * record back into a table. ReadSpecFile and ReadCatalogFile call GetFileSpecComponents, which
 * opens the file and passes it to ExtractSpecComponentsFromTable. That method walks the
 * EngineeringItems rows, maps each one through RowToSpecComponent, drops rows whose class is not
 * on the allow-list, and collects port records from the matching part and the Port table. Every
 * stage checks the static ProgressBarController cancellation flag and returns null once
 * cancellation is requested. AddToDB maps a record's fields back into a new table row.
 */
using PP4P3D_Business_Logic.Controls.ProgressBar;
using SpecAPI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.PartsRepository;
using Autodesk.ProcessPower.PartsRepository.Catalog;
using Autodesk.ProcessPower.PartsRepository.Specification;

namespace SpecMap
{
    public static class TallavanExtensions
    {
        /// <summary>
        /// Builds a new record from one engineering-item row, keeping the catalog flag of the given
        /// component and its path fields; null row gives null. The name is read back from it for
        /// catalog records.
        /// </summary>
        private static SpecComponent RowToSpecComponent(this SpecComponent specComponent, PnPRow? row)
        {
            if (row is null)
            {
                return null;
            }

            var component = new SpecComponent(specComponent.IsFromCatalog())
            {
                FilePath = specComponent.FilePath,
                FileName = specComponent.FileName,
                PnPID = row["PnPID"].ToString(),
                ClassName = row["PnPClassName"].ToString(),
                ItemCode = row["ItemCode"].ToString(),                
                SizeRecordId = row["SizeRecordId"].ToString(),
                PartFamilyId = row["PartFamilyId"].ToString(),
                Material = row["Material"].ToString(),
                MaterialCode = row["MaterialCode"].ToString(),
                Manufacturer = row["Manufacturer"].ToString(),
                PartFamilyLongDesc = row["PartFamilyLongDesc"].ToString(),
                PartSizeLongDesc = row["PartSizeLongDesc"].ToString(),
                ShortDesc = row["ShortDescription"].ToString(),
                ConnectionPortCount = row["ConnectionPortCount"].ToString(),
                PortName = row["PortName"].ToString(),
                NominalUnit = row["NominalUnit"].ToString(),
                MatchingPipeOd = row["MatchingPipeOd"].ToString(),
                EndType = row["EndType"].ToString(),
                Facing = row["Facing"].ToString(),
                PressureClass = row["PressureClass"].ToString(),
                EngagementLength = row["EngagementLength"].ToString(),
                LengthUnit = row["LengthUnit"].ToString(),
                PartCategory = row["PartCategory"].ToString(),
                ContentDomain = row["ContentDomain"].ToString(),
                ContentGeometryParamDefinition = row["ContentGeometryParamDefinition"].ToString(),
                ContentIsoSymbolDefinition = row["ContentIsoSymbolDefinition"].ToString(),
                ContentGeometryTemplate = row["ContentGeometryTemplate"].ToString(),
            };
            // An empty NominalDiameter leaves the property at its initial value. A non-empty value
            // that is not numeric makes Double.Parse throw, so the whole load fails.
            if(!String.IsNullOrEmpty(row["NominalDiameter"].ToString()))
            {
                component.NominalDiameter = Double.Parse(row["NominalDiameter"].ToString());
            }

            // Spec records carry a link to their source catalog in two columns. Catalog records
            // have no such columns, so their CatalogId comes from the file name instead.
            if (specComponent.IsFromCatalog())
            {
                component.CatalogId = specComponent.FileName;
            }
            else
            {
                component.CatalogId = row["CatalogId"].ToString();
                component.CatalogPartFamilyId = row["CatalogPartFamilyId"].ToString();
            }

            return component;
        }

        /// <summary>
        /// The match is exact and case-sensitive, so "pipe" or "Pipe " is rejected. Rows of any
        /// other class are skipped during extraction.
        /// </summary>
        private static readonly List<string> _allowedClassNames = new List<string>
        {
            "Pipe", "Elbow", "Tee", "Olet", "Lateral", "Wye", "Flange",
            "Reducer", "Swage", "Nipple", "Valve", "ValveBody", "Plug",
            "Strainer", "BlindFlange", "Cap", "Coupling", "Support"
        };

        /// <summary>
        /// A null class name returns false, because the list holds no null entry.
        /// </summary>
        public static bool IsValidClassName(this string className)
        {
            return _allowedClassNames.Contains(className);
        }


        /// <summary>
        /// Does nothing if either argument is null. NewRow gives a row that follows the table's
        /// schema. PnPID and PnPClassName are not written here, so the table supplies its own
        /// values for them.
        /// </summary>
        public static void AddToDB(this SpecComponent specComponent, ref PnPTable table)
        {
            if(specComponent is null || table is null)
            {
                return;
            }

            var row = table.NewRow();
            row["ItemCode"] = specComponent.ItemCode;
            row["SizeRecordId"] = specComponent.SizeRecordId;
            row["PartFamilyId"] = specComponent.PartFamilyId;
            row["Material"] = specComponent.Material;
            row["MaterialCode"] = specComponent.MaterialCode;
            row["Manufacturer"] = specComponent.Manufacturer;
            row["PartFamilyLongDesc"] = specComponent.PartFamilyLongDesc;
            row["PartSizeLongDesc"] = specComponent.PartSizeLongDesc;
            row["ShortDescription"] = specComponent.ShortDesc;
            row["ConnectionPortCount"] = specComponent.ConnectionPortCount;
            row["PortName"] = specComponent.PortName;
            row["NominalUnit"] = specComponent.NominalUnit;
            row["MatchingPipeOd"] = specComponent.MatchingPipeOd;
            row["EndType"] = specComponent.EndType;
            row["Facing"] = specComponent.Facing;
            row["PressureClass"] = specComponent.PressureClass;
            row["EngagementLength"] = specComponent.EngagementLength;
            row["LengthUnit"] = specComponent.LengthUnit;
            row["PartCategory"] = specComponent.PartCategory;
            row["ContentDomain"] = specComponent.ContentDomain;
            row["ContentGeometryParamDefinition"] = specComponent.ContentGeometryParamDefinition;
            row["ContentIsoSymbolDefinition"] = specComponent.ContentIsoSymbolDefinition;
            row["ContentGeometryTemplate"] = specComponent.ContentGeometryTemplate;
            
            
            // Written unconditionally, so a record that had no diameter in its source row still
            // stores whatever value the property holds.
            row["NominalDiameter"] = specComponent.NominalDiameter;
            
            // The catalog link columns are written only for spec records, mirroring how
            // RowToSpecComponent reads them.
            if (!specComponent.IsFromCatalog())
            {
                row["CatalogId"] = specComponent.CatalogId;
                row["CatalogPartFamilyId"] = specComponent.CatalogPartFamilyId;
            }
            
            table.Rows.Add(row);
        }

        /// <summary>
        /// The opened catalog or specification is disposed when this method returns, so extraction
        /// must finish reading parts while the file is still open. Returns null on cancellation or
        /// if the file cannot be opened.
        /// </summary>
        private static List<SpecComponent> GetFileSpecComponents(string file, bool bIsCatalogSpec = false, string filter = "")
        {
            if (ProgressBarController.IsCancellationRequested)
            {
                return null;
            }

            if(bIsCatalogSpec)
            {
                using var catalog = PipePartCatalog.OpenCatalog(file);
                if (catalog is null)
                {
                    return null;
                }
                return ExtractSpecComponentsFromTable(bIsCatalogSpec: bIsCatalogSpec, file: file, filter: filter, pipeCatalog: catalog);
            }


            using var spec = PipePartSpecification.OpenSpecification(file);

            if (spec is null)
            {
                return null;
            }
            return ExtractSpecComponentsFromTable(bIsCatalogSpec: bIsCatalogSpec, file: file, filter: filter, pipeSpec: spec);
        }

        /// <summary>
        /// Exactly one source is expected. If both are passed, the specification wins, because of
        /// the ?? below.
        /// </summary>
        private static List<SpecComponent>? ExtractSpecComponentsFromTable(bool bIsCatalogSpec, string file, string filter, PipePartSpecification pipeSpec = null, PipePartCatalog pipeCatalog = null)
        {
            if ((pipeSpec is null && pipeCatalog is null) || ProgressBarController.IsCancellationRequested)
            {
                return null;
            }

            // Treated as dynamic so the same code can call Database and SelectParts on either
            // type; the members are bound at run time.
            dynamic specOrCatalog = (object)pipeSpec ?? pipeCatalog;

            if (specOrCatalog is null)
                return null;

            PnPTable engineeringTable = specOrCatalog.Database.Tables["EngineeringItems"];

            if (engineeringTable is null)
            {
                return null;
            }

            var rows = engineeringTable.Select(filter);

            var specComponents = new List<SpecComponent>();

            PnPTable portsTable = specOrCatalog.Database.Tables["Port"];

            // A missing Port table or no selected rows gives null rather than an empty list.
            // Callers therefore see "nothing found" and "failed" the same way.
            if (portsTable is null || rows.Length == 0)
                return null;

            // All the rows together add 50 progress units. For example, 200 rows give 0.25 each.
            // Skipped rows increment too, so a full pass always adds 50.
            double progressInterval = 50.0 / rows.Length;

            foreach (var row in rows)
            {
                if (ProgressBarController.IsCancellationRequested)
                {
                    return null;
                }

                var component = new SpecComponent(bIsCatalogSpec)
                {
                    FilePath = file,
                    FileName = Path.GetFileNameWithoutExtension(file)
                };

                // The record returned here takes over FilePath and FileName.
                component = component.RowToSpecComponent(row);

                if (!IsValidClassName(component.ClassName))
                {
                    ProgressBarController.IncrementProgress(progressInterval);
                    continue;
                }
                
                // PnPID must parse as an int. A non-numeric value throws and ends the load.
                string sqlExpression = $"PnPID={PnPDatabase.ToSQLLiteral(int.Parse(component.PnPID))}";

                // The part is looked up in its own class table by PnPID. Only the first result is
                // used, and a null result leaves the component with no ports.
                PartQueryResults queryResults = specOrCatalog.SelectParts(component.ClassName, sqlExpression);
                Part part = queryResults?.NextPart();

                // Each port of the first matching part becomes a port record; a port whose id
                // equals the item's own PnPID uses the item's size record. No matching part gives
                // no ports.
                foreach (Port port in part?.Ports ?? Enumerable.Empty<Port>())
                {
                    if (ProgressBarController.IsCancellationRequested)
                    {
                        return null;
                    }

                    PortStructure portStruct = new PortStructure();

                    // Queried for every port, but the rows are used only in the else branch below.
                    var portRows = portsTable.Select($"PnPID={port.PortId}");

                    portStruct.Name = port.Name;
                    portStruct.PortId = port.PortId;
                    portStruct.EndType = port.EndCondition;
                    portStruct.IsPrincipalPort = port.IsPrincipalPort;
                    // The nominal diameter is stored as text, formatted by the default
                    // double-to-string conversion.
                    portStruct.NominalValue = port.NominalDiameter.Value.ToString();
                    portStruct.Units = port.NominalDiameter.Units;

                    // Compared as strings, because PnPID was kept as the row's text.
                    if (port.PortId.ToString() == component.PnPID)
                    {
                        portStruct.SizeRecordId = component.SizeRecordId;
                        component.Ports.Add(portStruct);
                    }
                    else
                    {
                        // Otherwise the port record is added once per matching row in the Port
                        // table; it is a value type, so each added entry keeps its row's
                        // SizeRecordId.
                        foreach (var portRow in portRows)
                        {
                            if (ProgressBarController.IsCancellationRequested)
                            {
                                return null;
                            }

                            portStruct.SizeRecordId = portRow["SizeRecordId"].ToString();
                            component.Ports.Add(portStruct);
                        }
                    }
                }

                // Added even when no ports were found, as long as the class name passed the
                // filter.
                specComponents.Add(component);
                ProgressBarController.IncrementProgress(progressInterval);
            }

            return specComponents;
        }

        /// <summary>
        /// Cancellation or a blank path leaves spec.Components unchanged. Otherwise it is replaced
        /// by the result, which is null if the file could not be opened, if no rows matched, or if
        /// the load was cancelled.
        /// </summary>
        public static void ReadSpecFile(this Spec spec, string specFile, string filter = "")
        {
            if (ProgressBarController.IsCancellationRequested)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(specFile))
            {
                return;
            }

            ProgressBarController.SetMessage("Load spec components");
            var specComponents = GetFileSpecComponents(specFile, filter: filter);
            spec.Components = specComponents;
        }

        /// <summary>
        /// The catalog this is called on is not modified. The result is a new Catalog built from
        /// the file, or null on cancellation, a blank path, a failed open or zero components.
        /// </summary>
        public static Catalog ReadCatalogFile(this Catalog catalog, string catalogPath, string filter = "")
        {
            if (ProgressBarController.IsCancellationRequested)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(catalogPath))
            {
                return null;
            }

            var catalogComponents = GetFileSpecComponents(catalogPath, bIsCatalogSpec: true, filter: filter);

            if (catalogComponents is null || catalogComponents.Count == 0)
            {
                return null;
            }

            return new Catalog(catalogComponents, catalogPath);
        }


    }
}
