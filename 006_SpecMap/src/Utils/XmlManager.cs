using Autodesk.ProcessPower.PartsRepository;
using DevExpress.Mvvm.Native;
using PP4P3D_Business_Logic.Controls.ProgressBar;
using SpecAPI;
using SpecAPI.MappingUtils;
using SpecMap.Dialogs.MainDialog;
using System.Collections.Generic;
using System.Linq;

namespace SpecMap.Utils
{
    /// <summary>
    /// Rebuilds references in the mapping file against the specs loaded now, and drives the shared
    /// progress bar while doing so.
    /// </summary>
    public static class XmlManager
    {
        /// <summary>
        /// Recovers and maps source or target specification components from the provided catalog or specification.
        /// </summary>
        /// <param name="mappingXmlFile">Mapping file</param>
        /// <param name="spec">Source or target specification</param>
        /// <param name="isFromTarget">Flag indicating whether the spec comes from the target</param>
        /// <param name="catalogSpecs">Collection of catalog specifications</param>
        public static void RecoverSpecs(ref MappingXmlFile mappingXmlFile, ref Spec spec, ref bool isFromTarget, ref List<SpecsFamilyModel> catalogSpecs)
        {
            // A missing file, missing components or an empty item list all leave the mapping
            // untouched. The check also stops a division by zero below.
            if (ProgressBarController.IsCancellationRequested || (mappingXmlFile?.Components?.Items?.Count ?? 0) == 0)
                return;

            ProgressBarController.SetMessage("Recover mapping specs");
            // This step is worth 10 progress units in total, split evenly across items. For
            // example, 4 items give 2.5 each. Skipped items still add their share.
            double percent = 10d / mappingXmlFile.Components.Items.Count;

            foreach (var item in mappingXmlFile.Components.Items)
            {
                if (ProgressBarController.IsCancellationRequested)
                    return;

                SpecComponent component = null;

                if (!isFromTarget)
                {
                    // Saved entries are matched by part family id and size record id, not by
                    // PnPID. The stored component is then replaced by the live instance.
                    component = spec.Components.FirstOrDefault(specComp => specComp.PartFamilyId == item.Source.PartFamilyId && specComp.SizeRecordId == item.Source.SizeRecordId);

                    if (component is null)
                    {
                        ProgressBarController.IncrementProgress(percent);
                        continue;
                    }

                    item.Source = component;
                    ProgressBarController.IncrementProgress(percent);
                }
                else
                {
                    component = spec.Components.FirstOrDefault(specComp => specComp.PartFamilyId == item.Target.PartFamilyId && specComp.SizeRecordId == item.Target.SizeRecordId);

                    if (component is null)
                    {
                        // A target not found in the spec is looked for in the loaded catalog
                        // families as well. If it is missing from both, the entry keeps its stored
                        // target.
                        component = catalogSpecs.SelectMany(family => family.GetSpecComponents()).FirstOrDefault(specComp => specComp.PartFamilyId == item.Target.PartFamilyId && specComp.SizeRecordId == item.Target.SizeRecordId);

                        if (component is null)
                        {
                            ProgressBarController.IncrementProgress(percent);
                            continue;
                        }
                    }

                    item.Target = component;
                    ProgressBarController.IncrementProgress(percent);
                }

                // Size mappings are rebuilt only on the target pass, so both Source and Target
                // have been replaced by this point.
                if (isFromTarget && (item.SizeMappings is null || item.SizeMappings.Count == 0))
                    RecoverSizeMappings(item);

            }
        }

        /// <summary>
        /// Recovers the mapped specifications for source/target specifications and updates the mapping data accordingly.
        /// </summary>
        /// <param name="mappingXmlFile">Mapping file used to recover mapped specs</param>
        /// <param name="principalRows">List of source/target spec family rows</param>
        /// <param name="isFromTarget">Flag indicating whether the spec comes from the target</param>
        public static void RecoverMappedSpecs(MappingXmlFile mappingXmlFile, List<SpecsFamilyModel> principalRows, bool isFromTarget)
        {
            // Early exit if not from target, no rows are available or cancellation was requested
            if (!isFromTarget || principalRows.Count == 0 || ProgressBarController.IsCancellationRequested)
                return;

            ProgressBarController.SetMessage("Recover mapped specs");
            // This step is worth 12.5 progress units, split per row. Each pair inside a row adds a
            // full row share, so the total can go past 12.5.
            double percent = 12.5 / principalRows.Count;

            // Iterate through all rows in the 'principalRows'
            principalRows.ForEach(row =>
            {
                // This return leaves only the current lambda, so each later row still runs this
                // check before stopping.
                if (ProgressBarController.IsCancellationRequested)
                    return;

                // Clear existing mapped specifications in the row
                row.ClearAllMappedSpecs();

                // Populates the 'MappedSpecs' collection of a 'SpecsFamilyModel' row with initial 'MappedSpecsModel'instances
                row.SetInitialMappedComponentsStatus();

                // Iterate through each 'MappedSpecsModel' pair in the 'MappedSpecs' collection
                row.MappedSpecs.ForEach(pair =>
                {
                    if (ProgressBarController.IsCancellationRequested)
                        return;

                    // Retrieve the source 'SpecComponent'
                    SpecComponent sourceComponent = pair.GetSourceSpecComponent();

                    // Find a mapping in the XML file that matches the source component of the current pair
                    var foundMapping = mappingXmlFile.Components.Items
                        .FirstOrDefault(xmlComponent => xmlComponent.Source.PartFamilyId == sourceComponent.PartFamilyId
                                                     && xmlComponent.Source.SizeRecordId == sourceComponent.SizeRecordId);

                    if (foundMapping is null)
                    {
                        ProgressBarController.IncrementProgress(percent);
                        return;
                    }

                    pair.SetTargetSpecComponent(foundMapping.Target);

                    ProgressBarController.IncrementProgress(percent);
                });

                // Check if any 'MappedSpecs' instances were mapped to target
                if (row.MappedSpecs.Any(pair => pair.GetTargetSpecComponent() is not null))
                {
                    // Iterate through all unmapped sources in 'MappedSpecs' and update their status to 'NotFound'
                    row.MappedSpecs.ForEach(pair =>
                    {
                        // Unmapped pairs are marked not found only when the row has at least one
                        // mapped pair. A row with no mapped pairs keeps its initial status.
                        if (pair.GetTargetSpecComponent() is null)
                            pair.SetNotFoundStatus();
                    });
                }

                // Update the icon based on the mapping status of all sources
                if (row.HasAllSourcesMapped())
                    row.Icon = MappingStatus.kResolvedIcon;
                else if (row.HasAllSourcesUnmapped())
                    row.Icon = MappingStatus.kSpecUnchangedIcon;
                else if (row.HasUnmappedSources())
                    row.Icon = MappingStatus.kWarningIcon;
            });
        }

        /// <summary>
        /// Recovers size mappings for a given mapping item.
        /// </summary>
        /// <param name="item">The mapping item for which to recover size mappings.</param>
        public static void RecoverSizeMappings(MappingItem item)
        {
            // A null item, a null source, or no ports all leave the item unchanged.
            if ((item?.Source?.Ports?.Count ?? 0) == 0)
                return;

            // 2.5 progress units are spread over the ports of this one item. The total grows with
            // every item that gets recovered.
            double percent = 2.5 / item.Source.Ports.Count;
            List<SizeMapping> sizes = new List<SizeMapping>();

            // Ports are paired by index, so a source port with no target port at its index gets
            // no size mapping.
            for (int index = 0; index < item.Source.Ports.Count && index < item.Target.Ports.Count; ++index)
            {
                // On cancel, any sizes built so far are discarded and SizeMappings is left as it
                // was.
                if (ProgressBarController.IsCancellationRequested)
                    return;

                var sizeMapping = new SizeMapping()
                {
                    PortId = item.Source.Ports[index].PortId,
                    PortName = item.Source.Ports[index].Name,
                    Size = item.Source.Ports[index].NominalValue,
                    SizeRecordId = item.Source.Ports[index].SizeRecordId,
                    PortIdPair = item.Target.Ports[index].PortId,
                    SizeRecordIdPair = item.Target.Ports[index].SizeRecordId,
                    SizePair = item.Target.Ports[index].NominalValue
                };

                sizes.Add(sizeMapping);
                ProgressBarController.IncrementProgress(percent);
            }

            item.SizeMappings = sizes;
        }
    }
}
