using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.ProcessPower.PartsRepository;
using DevExpress.Mvvm.Native;
using SpecAPI;
using SpecAPI.MappingUtils;
using SpecMap.Dialogs.MainDialog;

namespace SpecMap.Utils
{
    /// <summary>
    /// Stateless helpers that pair source spec families and components with target ones and record
    /// each pairing in the mapping file.
    /// </summary>
    public static class MappingHelper
    {
        /// <summary>
        /// A tolerance in millimetres, about one eighth of an inch. Nothing shown in this class
        /// reads it.
        /// </summary>
        public const double kTolerance = 3.17; //(1/8")

        /// <summary>
        /// Finds the closest matching families between source and target. 
        /// If no close matches are found, identifies families with the same PnPClassName.
        /// </summary>
        /// <param name="sourceTableRow">Source family used as reference for comparison.</param>
        /// <param name="targetTableRows">List of target rows to compare against.</param>
        /// <returns>A tuple containing:
        /// 1. List of families that are closest matches.
        /// 2. List of families with the same PnPClassName.
        /// </returns>
        public static Tuple<List<SpecsFamilyModel>, List<SpecsFamilyModel>> FamilyMappingAdventure(
            SpecsFamilyModel sourceTableRow,
            List<SpecsFamilyModel> targetTableRows)
        {
            var closestMatchingFamilies = new List<SpecsFamilyModel>();
            var matchingPnPClassNames = new List<SpecsFamilyModel>();

            foreach (var targetDataRow in targetTableRows)
            {
                // A row that is a closest match is not also put in the class-name list, so the two
                // lists never share a row.
                if (CheckFamilyClosestMatch(sourceTableRow, targetDataRow))
                    closestMatchingFamilies.Add(targetDataRow);
                else if (sourceTableRow.PnPClassName == targetDataRow.PnPClassName || 
                  ((sourceTableRow.PnPClassName == "Tee" || sourceTableRow.PnPClassName == "Lateral") && (targetDataRow.PnPClassName == "Tee" || targetDataRow.PnPClassName == "Lateral")) || 
                  ((sourceTableRow.PnPClassName == "Valve" || sourceTableRow.PnPClassName == "ValveBody") && (targetDataRow.PnPClassName == "Valve" || targetDataRow.PnPClassName == "ValveBody")))
                    matchingPnPClassNames.Add(targetDataRow);
            }

            // The second pass drops the ISO key prefix and compares only ISO type. It runs only
            // when the strict pass found nothing, so strict matches are never mixed with looser
            // ones.
            if (closestMatchingFamilies.Count == 0)
            {
                foreach (var targetDataRow in targetTableRows)
                {
                    if (CheckFamilyClosestMatch(sourceTableRow, targetDataRow, checkAgain: true))
                        closestMatchingFamilies.Add(targetDataRow);
                }
            }

            return new Tuple<List<SpecsFamilyModel>, List<SpecsFamilyModel>>(closestMatchingFamilies, matchingPnPClassNames);
        }

        /// <summary>
        /// Finds the closest matching component between source and target to assigned SpecComponent target property.
        /// </summary>
        /// <param name="srcSpecComp">Source specification component.</param>
        /// <param name="targetFamily">List of target specification components.</param>
        /// <param name="foundTargetSpec">Output parameter containing the matched target component.</param>
        /// <param name="mappingFileXml">XML mapping file for storing mapping data.</param>
        /// <param name="targetPath">Target file path.</param>
        public static void MappingAdventure(
            SpecComponent srcSpecComp, 
            List<SpecComponent> targetFamily,
            out SpecComponent foundTargetSpec, 
            MappingXmlFile mappingFileXml,
            string targetPath)
        {
            // The first target in list order that passes wins, so the order of the target family
            // decides between several equal candidates. A null result leaves the mapping file
            // untouched.
            foundTargetSpec = targetFamily.FirstOrDefault(x => CheckComponentClosestMatch(srcSpecComp, x));

            if (foundTargetSpec == null) return;

            AddMappingElement(srcSpecComp, foundTargetSpec, mappingFileXml);
        }

        /// <summary>
        /// Automatically maps a source row to the closest matching target row and updates the mapping status.
        /// </summary>
        /// <param name="srcRow">Source row to be mapped.</param>
        /// <param name="targetRows">List of target rows to compare against.</param>
        /// <param name="mappingXmlFile">Mapping XML file for storing mapping data.</param>
        public static void FamilyAutoMappingAdventure(SpecsFamilyModel srcRow, List<SpecsFamilyModel> targetRows, MappingXmlFile mappingXmlFile)
        {
            // Find target rows that are perfect matches for the source row
            var perfectMatchingFamilies = targetRows.Where(targetRow => CheckFamilyPerfectMatch(srcRow, targetRow)).ToList();

            // If not exactly one target row is a perfect match, skip mapping to avoid ambiguity
            if (perfectMatchingFamilies.Count != 1)
            {
                // Zero perfect matches and two or more both end here. The existing mapped specs
                // are left as they were, because clearing happens only after this check.
                srcRow.Icon = MappingStatus.kSpecUnchangedIcon;
                return;
            }

            // Retrieve the matched target row (singular)
            var targetRow = perfectMatchingFamilies.First();

            // Clear all current mapping of source spec components and its target found
            srcRow.ClearAllMappedSpecs();

            // Map each source specification component to the closest matching target component
            foreach (var srcSpecComp in srcRow.GetSpecComponents())
            {
                // Each call can add or update a mapping-file entry for a matched component. A
                // source with no match is still paired, with a null target, so it counts as
                // unmapped.
                AutoMappingAdventure(srcSpecComp, targetRow.GetSpecComponents(), out var foundTargetSpec, mappingXmlFile);
                srcRow.AddMappedSpecsPair(new MappedSpecsModel(srcSpecComp, foundTargetSpec));
            }

            // Update the icon based on the mapping status of all sources
            if (srcRow.HasAllSourcesMapped())
                srcRow.Icon = MappingStatus.kResolvedIcon;
            else if (srcRow.HasAllSourcesUnmapped())
                srcRow.Icon = MappingStatus.kSpecUnchangedIcon;
            else if (srcRow.HasUnmappedSources())
                srcRow.Icon = MappingStatus.kWarningIcon;

            // If any mappings were added, mark the XML file as modified
            if (mappingXmlFile.Components.Items.Any())
                mappingXmlFile.SetModifiedStatus(true);

            // Notify the UI that the MappedSpecs property has changed
            srcRow.FirePropertyChanged(nameof(srcRow.MappedSpecs));
        }

        /// <summary>
        /// Automatically maps a source specification component to the closest matching target component.
        /// </summary>
        /// <param name="srcSpecComp">Source specification component.</param>
        /// <param name="targetFamily">List of target specification components.</param>
        /// <param name="targetComponent">Output parameter containing the matched target component.</param>
        /// <param name="mappingXmlFile">Mapping xml file for storing mapping data.</param>
        public static void AutoMappingAdventure(
            SpecComponent srcSpecComp,
            List<SpecComponent> targetFamily,
            out SpecComponent targetComponent,
            MappingXmlFile mappingXmlFile)
        {
            // Only the nominal diameter is compared, with unit conversion. Port count, ISO key and
            // angle are not checked, because the family was already found as a perfect match.
            var foundTargetSpec = targetFamily.FirstOrDefault(x => CheckComponentPerfectMatch(srcSpecComp, x));
            if (foundTargetSpec is not null)
                AddMappingElement(srcSpecComp, foundTargetSpec, mappingXmlFile);

            targetComponent = foundTargetSpec;
        }

        /// <summary>
        /// Checks if a source and target row are a closest match based on various properties. 
        /// Optionally checks again with alternative criteria.
        /// </summary>
        /// <param name="sourceTableRow">The source row to compare.</param>
        /// <param name="targetDataRow">The target row to compare against.</param>
        /// <param name="checkAgain">If true, checks again without ISO key prefix criteria.</param>
        /// <returns>True if the rows are closest matches; otherwise false.</returns>
        private static bool CheckFamilyClosestMatch(SpecsFamilyModel sourceTableRow, SpecsFamilyModel targetDataRow, bool checkAgain = false)
        {
            // With checkAgain the ISO key prefix is ignored and only ISO type has to be equal.
            // This is the looser fallback pass.
            bool typeMatch = checkAgain ?
                sourceTableRow.IsoType == targetDataRow.IsoType :
                sourceTableRow.IsoKeyPrefix == targetDataRow.IsoKeyPrefix && sourceTableRow.IsoType == targetDataRow.IsoType;

            // Tee and Lateral count as one class, and so do Valve and ValveBody, so a source of
            // either name can match a target of either name.
            bool classMatch = (sourceTableRow.PnPClassName == targetDataRow.PnPClassName) ||
                              ((sourceTableRow.PnPClassName == "Tee" || sourceTableRow.PnPClassName == "Lateral") &&
                               (targetDataRow.PnPClassName == "Tee" || targetDataRow.PnPClassName == "Lateral")) ||
                              ((sourceTableRow.PnPClassName == "Valve" || sourceTableRow.PnPClassName == "ValveBody") &&
                               (targetDataRow.PnPClassName == "Valve" || targetDataRow.PnPClassName == "ValveBody"));

            // The angle is compared only when the source symbol is an elbow. For other symbols the
            // angle is ignored even if it differs.
            if (sourceTableRow.IsoSymbol.Contains("TYPE=ELBOW"))
            {
                bool angleMatch = sourceTableRow.Angle.Equals(targetDataRow.Angle);
                return typeMatch && classMatch && angleMatch;
            }

            return typeMatch && classMatch;
        }

        /// <summary>
        /// Determines if a target specification component is the closest match to a source specification component based on multiple criteria.
        /// </summary>
        /// <param name="source">Source specification component</param>
        /// <param name="target">Target specification component</param>
        /// <returns>True if it's the closest match; otherwise, false.</returns>
        private static bool CheckComponentClosestMatch(SpecComponent source, SpecComponent target)
        {
            double nominalDiameter;
            // The map is built again on every call, so each candidate comparison reads the map
            // from its path.
            var nominalDiameterMap = new NominalDiameterMap(FileHelper.nominalDiameterMapPath);
            bool nominalDiameterMatch;
            bool portCountMatch;
            bool portMatch;
            bool isoMatch;

            // Check Nominal Diameter, accounting for units conversion if needed
            if (source.NominalUnit != target.NominalUnit)
            {
                // When the units differ, the source diameter is converted to the other unit
                // through the map before comparing. For example, an inch size is paired with its
                // listed metric size.
                var nominalDiameterObj = new NominalDiameter(source.NominalUnit, source.NominalDiameter);
                NominalDiameter nominalDiameterAlt = nominalDiameterObj.GetAlternativeND(nominalDiameterMap);
                nominalDiameter = nominalDiameterAlt.Value;
            }
            else
                nominalDiameter = source.NominalDiameter;

            // This is exact equality on doubles, so the map has to give exactly the target's
            // stored value. kTolerance is not used here.
            nominalDiameterMatch = nominalDiameter == target.NominalDiameter;

            // Check if number of ports match
            portCountMatch = source.Ports.Count == target.Ports.Count;

            // If port equality status is different between source and target objects the ports can not match
            if (source.PortsAreEqual() != target.PortsAreEqual())
                nominalDiameterMatch = false;

            // If the ports are not all equal, check each port for match using Nominal Diameter logic
            if (!source.PortsAreEqual() && source.Ports.Count == target.Ports.Count && nominalDiameterMatch)
            {
                // Compare nominal diameters of source and target ports
                for (int i = 0; i < source.Ports.Count; i++)
                {
                    // The port values are parsed with the current culture. Text that is not
                    // numeric throws instead of giving a false result.
                    double nominalDiameterSrc = double.Parse(source.Ports[i].NominalValue);
                    double nominalDiameterTarget = double.Parse(target.Ports[i].NominalValue);

                    // Matching runs by index, so port i of the source is paired with port i of the
                    // target. Port order therefore has to agree between the two specs.
                    if (source.Ports[i].Units == target.Ports[i].Units)
                    {
                        if (nominalDiameterSrc == nominalDiameterTarget)
                            continue;
                        else
                        {
                            nominalDiameterMatch = false;
                            break;
                        }
                    }
                    else
                    {
                        var nominalDiameterObj = new NominalDiameter(source.Ports[i].Units, nominalDiameterSrc);
                        NominalDiameter nominalDiameterAlt = nominalDiameterObj.GetAlternativeND(nominalDiameterMap);
                        if (nominalDiameterAlt.Value != nominalDiameterTarget)
                        {
                            nominalDiameterMatch = false;
                            break;
                        }
                    }
                }
            }

            // Check ISO Key match
            isoMatch = source.GetIsoKeyPrefix() == target.GetIsoKeyPrefix() && source.GetIsoType() == target.GetIsoType();

            // Check angle match for elbows
            if (source.ContentIsoSymbolDefinition.Contains("TYPE=ELBOW"))
            {
                bool isAngleMatch = source.GetGeomAdditionalProp("A").Equals(target.GetGeomAdditionalProp("A"));
                // For elbows the port count is not required to match. Angle is checked instead.
                return nominalDiameterMatch && isoMatch && isAngleMatch;
            }

            // Final check: ISO Key and Port count match
            return nominalDiameterMatch && isoMatch && portCountMatch;
        }

        /// <summary>
        /// Checks if a source and target family are a perfect match based on specific properties and size range.
        /// </summary>
        /// <param name="srcTableRow">The source family to compare.</param>
        /// <param name="targetDataRow">The target family to compare against.</param>
        /// <returns>True if the families are a perfect match; otherwise false.</returns>
        private static bool CheckFamilyPerfectMatch(SpecsFamilyModel srcTableRow, SpecsFamilyModel targetDataRow)
        {
            bool isSameFamily = srcTableRow.IsoKey == targetDataRow.IsoKey &&
                                srcTableRow.IsoType == targetDataRow.IsoType &&
                                (srcTableRow.PnPClassName == targetDataRow.PnPClassName ||
                                 (srcTableRow.PnPClassName == "Tee" || srcTableRow.PnPClassName == "Lateral") &&
                                 (targetDataRow.PnPClassName == "Tee" || targetDataRow.PnPClassName == "Lateral") ||
                                 (srcTableRow.PnPClassName == "Valve" || srcTableRow.PnPClassName == "ValveBody") &&
                                 (targetDataRow.PnPClassName == "Valve" || targetDataRow.PnPClassName == "ValveBody"));

            // Both ends of the size range have to be equal. A target with a wider or narrower
            // range is not a perfect match, even if every size overlaps.
            bool isSameSizeRange = srcTableRow.SizeRange.Item1 == targetDataRow.SizeRange.Item1 &&
                                   srcTableRow.SizeRange.Item2 == targetDataRow.SizeRange.Item2;

            return isSameFamily && isSameSizeRange;
        }

        /// <summary>
        /// Determines if a target specification component is a perfect match to a source specification component based on multiple criteria.
        /// </summary>
        /// <param name="source">Source specification component</param>
        /// <param name="target">Target specification component</param>
        /// <returns>true if it's a perfect match; otherwise, false.</returns>
        private static bool CheckComponentPerfectMatch(SpecComponent source, SpecComponent target)
        {
            // When the units are the same, the diameter values are compared directly with no map
            // lookup.
            if (source.NominalUnit == target.NominalUnit)
                return source.NominalDiameter == target.NominalDiameter;

            var nominalDiameterMap = new NominalDiameterMap(FileHelper.nominalDiameterMapPath);
            var nominalDiameterObj = new NominalDiameter(source.NominalUnit, source.NominalDiameter);
            NominalDiameter nominalDiameterAlt = nominalDiameterObj.GetAlternativeND(nominalDiameterMap);

            return nominalDiameterAlt.Value == target.NominalDiameter;
        }

        /// <summary>
        /// Convert spec unit (inch) to mm if necessary.
        /// </summary>
        public static void ToMillimeters(SpecComponent srcSpecComponent, ref double result)
        {
            if (srcSpecComponent.NominalUnit.Equals("in", StringComparison.CurrentCultureIgnoreCase))
            {
                // 25.4 mm per inch, so a value of 2 becomes 50.8. Any unit other than "in" is left
                // unchanged.
                result = result * ValueConversion.kInchToMM;
            }
        }

        /// <summary>
        /// Store the component mapping if exist on PART_FAMILY_MAP or SIZE_MAP. If doesn't exist create mapping element.
        /// </summary>
        public static void AddMappingElement(SpecComponent srcSpecComp, SpecComponent targetSpecComp, MappingXmlFile mappingFileXml)
        {
            List<SizeMapping> sizes = new List<SizeMapping>();

            // Check if a mapping already exists for the source component
            var mappingItem = mappingFileXml.Components.Items
                .FirstOrDefault(item => item.Source.PnPID.Equals(srcSpecComp.PnPID));

            // If a mapping already exists, modify the existing one
            if (mappingItem is not null)
            {
                mappingItem.Target = targetSpecComp;

                // This loop goes over the source's ports, as the existing SizeMappings were built
                // from them, and expects the target to have at least as many ports.
                for (int index = 0; index < srcSpecComp.Ports.Count; ++index)
                {
                    // The pair size carries the target's unit suffix.
                    mappingItem.SizeMappings[index].SizePair = targetSpecComp.Ports[index].NominalValue + targetSpecComp.Ports[index].Units;
                    mappingItem.SizeMappings[index].PortIdPair = targetSpecComp.Ports[index].PortId;
                    mappingItem.SizeMappings[index].SizeRecordIdPair = targetSpecComp.Ports[index].SizeRecordId;
                }
            }
            else
            {
                // This loop goes over the source's port count and expects the target to have at
                // least as many ports.
                for (int index = 0; index < srcSpecComp.Ports.Count; ++index)
                {
                    var sizeMapping = new SizeMapping()
                    {
                        PortId = srcSpecComp.Ports[index].PortId,
                        PortName = srcSpecComp.Ports[index].Name,
                        Size = srcSpecComp.Ports[index].NominalValue + srcSpecComp.Ports[index].Units,
                        SizeRecordId = srcSpecComp.Ports[index].SizeRecordId,
                        PortIdPair = targetSpecComp.Ports[index].PortId,
                        SizeRecordIdPair = targetSpecComp.Ports[index].SizeRecordId,
                        SizePair = targetSpecComp.Ports[index].NominalValue + targetSpecComp.Ports[index].Units
                    };

                    sizes.Add(sizeMapping);
                }

                mappingFileXml.Components.Items.Add(new MappingItem()
                {
                    Source = srcSpecComp,
                    Target = targetSpecComp,
                    SizeMappings = sizes
                });
            }
        }

        /// <summary>
        /// Groups components into family rows keyed by part family id and the "A" geometry value,
        /// so elbows of one family at different angles get separate rows.
        /// </summary>
        public static void FillTableRowsWithData(
                List<SpecsFamilyModel> tableRows,
                List<SpecComponent> components,
                string catalogName = "",
                bool isFromTarget = false,
                bool isFromCatalog = false,
                bool isFromNewCatalog = false)
        {
            if (components == null || components.Count == 0) 
                return;

            foreach (var component in components)
            {
                // Components with a zero or negative nominal diameter are skipped and never appear
                // in any row.
                if (component.NominalDiameter <= 0)
                    continue;

                var existingRow = tableRows
                    .FirstOrDefault(row => row.PartFamilyId == component.PartFamilyId && 
                                           row.Angle == component.GetGeomAdditionalProp("A"));

                if (existingRow != null)
                {
                    existingRow.AddSpecComponent(component);
                }
                else
                {
                    var newSpecRow = new SpecsFamilyModel()
                    {
                        IsFromTarget = isFromTarget,
                        IsFromCatalog = isFromCatalog,
                        IsFromNewCatalog = isFromNewCatalog,
                        PartFamilyId = component.PartFamilyId,
                        Angle = component.GetGeomAdditionalProp("A")
                    };

                    // The catalog name is applied only to rows that come from a catalog, and only
                    // when a new row is created.
                    if(isFromCatalog || isFromNewCatalog)
                        newSpecRow.SetCatalogName(catalogName);

                    newSpecRow.AddSpecComponent(component);
                    tableRows.Add(newSpecRow);
                }
            }
        }
    }
}
