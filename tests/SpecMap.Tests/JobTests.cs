/*
 * Runs the application's main jobs on the files from Data. The jobs are reading specs, automatic
 * and manual family mapping, clearing a mapping, and saving and reloading the mapping XML. They
 * also include writing catalog parts into a copy of the shipped empty template, loading reference
 * catalogs, sorting sizes, updating the paths dialog and resolving assemblies. View models are
 * built without their constructors and reached through Setup's reflection helpers.
 */
using System.Reflection;
using System.Windows.Input;
using Autodesk.ProcessPower.PartsRepository.Specification;
using System.Xml.Serialization;
using SpecAPI;
using SpecAPI.MappingUtils;
using SpecMap.Controls.CatalogInteraction;
using SpecMap.Dialogs.MainDialog;
using SpecMap.Dialogs.Paths;
using SpecMap.Utils;
using Xunit;

namespace SpecMap.Tests;

public class JobTests
{
    /// <summary>
    /// Each call builds fresh Source and Target rows and auto-maps every Source row into one new
    /// MappingXmlFile, so no test sees another's changes.
    /// </summary>
    private static (List<SpecsFamilyModel> Source, List<SpecsFamilyModel> Target, MappingXmlFile Mapping) AutoMapped()
    {
        var source = Setup.Rows(Data.Source);
        var target = Setup.Rows(Data.Target, true);
        var mapping = new MappingXmlFile();
        source.ForEach(row => MappingHelper.FamilyAutoMappingAdventure(row, target, mapping));
        return (source, target, mapping);
    }

    [Fact]
    public void StartArguments_KeepNameValuePairs()
    {
        // The later --sourceSpec replaces the earlier one, so c.pspx wins over a.pspx. The
        // expected dictionary has no entry for --acadVersion=a=b, which holds a second '=', nor
        // for plain or the single-dash -x=1.
        var args = AppArguments.ParseArguments(["--mappingFile=m.xml", "--sourceSpec=a.pspx", "--targetSpec=b.pspx",
                                                "--sourceSpec=c.pspx", "--acadVersion=a=b", "plain", "-x=1"]);

        Assert.Equal(new Dictionary<string, string> { ["mappingFile"] = "m.xml", ["sourceSpec"] = "c.pspx", ["targetSpec"] = "b.pspx" }, args);
    }

    [Fact]
    public void ReadSpec_FillsComponentsWithPortsAndSizes()
    {
        // Five items are written to Source but four components are expected; the gasket G1 is not
        // among them.
        var components = Setup.Read(Data.Source);

        Assert.Equal(["Elbow", "Elbow", "Tee", "Flange"], components.Select(c => c.ClassName));
        var tee = components[2];
        Assert.Equal(["4", "4", "2"], tee.Ports.Select(p => p.NominalValue));
        // The tee's first port is its own EngineeringItems row and shares the component's
        // SizeRecordId. The two Port rows Setup adds each get a new GUID, giving three distinct
        // ids.
        Assert.Equal(tee.SizeRecordId, tee.Ports[0].SizeRecordId);
        Assert.Equal(3, tee.Ports.Select(p => p.SizeRecordId).Distinct().Count());
        Assert.Equal((Data.Source, "Source"), (tee.FilePath, tee.FileName));
        // The expected values trace to Setup's SKEY=TEBW,TYPE=TEE: the whole key, its first two
        // letters, and the type.
        Assert.Equal(("TEBW", "TE", "TEE"), (tee.GetIsoKey(), tee.GetIsoKeyPrefix(), tee.GetIsoType()));
    }

    [Fact]
    public void AutoMap_MapsMatchingFamiliesAndLeavesTheRest()
    {
        var (source, _, mapping) = AutoMapped();

        Assert.Equal("/Resources/Images/SVG/resolved_dark.svg", source.Row("E1").Icon);
        // E1's 2 and 4 in sizes at 90° both exist in E9, so both pairs resolve to E9.
        Assert.Equal(["E9", "E9"], source.Row("E1").MappedSpecs.Select(p => p.GetTargetSpecComponent().PartFamilyId));
        Assert.Equal("/Resources/Images/SVG/resolved_dark.svg", source.Row("R1").Icon);
        // With no flange in Target, F1 stays unchanged and every one of its pairs lacks a target.
        Assert.Equal("/Resources/Images/SVG/unchanged_dark.svg", source.Row("F1").Icon);
        Assert.All(source.Row("F1").MappedSpecs, pair => Assert.Null(pair.GetTargetSpecComponent()));
        // There are three items: E1's two sizes and R1's tee. The flange adds none.
        Assert.Equal(3, mapping.Components.Items.Count);
        Assert.True(mapping.IsModified());
        var tee = mapping.Components.Items.Single(item => item.Source.PartFamilyId == "R1");
        Assert.Equal(tee.Target.Ports.Select(p => p.PortId), tee.SizeMappings.Select(s => s.PortIdPair));
        // There is one size mapping per port, in the target's port order, each SizePair joining
        // value and unit with no space.
        Assert.Equal(["4in", "4in", "2in"], tee.SizeMappings.Select(s => s.SizePair));
    }

    [Fact]
    public void MapByHand_ChoosesAFamilyThenMapsSelectedSizes()
    {
        var source = Setup.Rows(Data.Source);
        var target = Setup.Rows(Data.Target, true);
        var mapping = new MappingXmlFile();
        var row = source.Row("E1");
        // Item1 holds the closest families and Item2 those left for manual search.
        var families = MappingHelper.FamilyMappingAdventure(row, target);
        var dialog = Setup.New<CatalogInteractionViewModel>();
        dialog.ClosestMatchTableRows = families.Item1;
        dialog.ManualSearchTableRows = families.Item2;
        // Both catalog lists are empty. The catalog button below is then expected to leave the
        // closest-match table empty, and the spec button to bring back the spec families.
        dialog.SetCatalogLists([], []);
        dialog.SourceSelectedRow = row.ExtractDetails(false);

        // All three closest matches are 90° elbows, whatever their unit (M9) or ISO key (S9). E45,
        // at 45°, appears only under manual search.
        Assert.Equal(["E9", "M9", "S9"], dialog.ClosestMatchTableRows.Select(r => r.PartFamilyId));
        Assert.Equal(["E45"], dialog.ManualSearchTableRows.Select(r => r.PartFamilyId));
        // The range spans E1's sizes 2 and 4. The content line is the PartFamilyLongDesc Setup
        // writes, which is family plus ISO key.
        Assert.Equal(("2 to 4", "E1 ELBW"), (dialog.SourceSelectedRow.SizeRange, dialog.SourceFamilyContent));
        Setup.Call(dialog, "OnBtnCatalogClick");
        Assert.Empty(dialog.ClosestMatchTableRows);
        Setup.Call(dialog, "OnBtnSpecClick");
        // After the spec button, index 1 is M9, the metric elbow.
        dialog.SelectedRow = dialog.ClosestMatchTableRows[1];

        // Old pairs are cleared, then one pair per source component is added against M9's
        // components.
        row.ClearAllMappedSpecs();
        foreach (var component in row.GetSpecComponents())
        {
            MappingHelper.MappingAdventure(component, dialog.GetTargetSelectedRow().GetSpecComponents(), out var found, mapping, Data.Target);
            row.AddMappedSpecsPair(new MappedSpecsModel(component, found));
        }
        // The size map turns 2 in into 50 mm and 4 in into 100 mm.
        Assert.Equal(["50 mm", "100 mm"], row.MappedSpecs.Select(p => p.TargetSize));

        row.SelectedMappingPairs = [row.MappedSpecs[1]];
        // With only the 4 in pair selected, the range is that single size.
        Assert.Equal("4", row.ExtractDetails(true).SizeRange);
        row.RemoveSelectedMappingPairs();
        var selected = row.GetSpecComponents()[1];
        // Remapping the 4 in source to E45 finds nothing, since E45 has only 2 and 6 in sizes at
        // 45°.
        MappingHelper.MappingAdventure(selected, target.Row("E45").GetSpecComponents(), out var angled, mapping, Data.Target);
        row.AddMappedSpecsPair(new MappedSpecsModel(selected, angled));

        Assert.Null(angled);
        // The re-added 4 in pair has no target while the 2 in pair keeps one, and the pair count
        // is back to two.
        Assert.True(row.HasUnmappedSources() && !row.HasAllSourcesUnmapped());
        Assert.Equal(2, row.MappedSpecs.Count);
    }

    [Fact]
    public void ClearMapping_DropsTheFamilysItemsAndPairs()
    {
        var (source, target, mapping) = AutoMapped();
        var vm = Setup.MainViewModel(source, target, mapping);
        // InitializeMainRowsActions is called to give the rows their commands; E1 is made the
        // selected row before its delete command runs.
        vm.InitializeMainRowsActions();
        vm.SelectedRow = source.Row("E1");

        ((ICommand)source.Row("E1").DeleteCurrentMapping).Execute(null);

        Assert.Equal(["R1"], mapping.Components.Items.Select(item => item.Source.PartFamilyId));
        Assert.All(source.Row("E1").MappedSpecs, pair => Assert.Null(pair.GetTargetSpecComponent()));
        // Only R1's item is left. The counts expect R1 resolved, and E1 and F1 unchanged, since
        // the gasket has no row.
        Assert.Equal(("/Resources/Images/SVG/unchanged_dark.svg", 1, 2), (source.Row("E1").Icon, vm.ResolvedCount, vm.UnchangedCount));
    }

    [Fact]
    public void SaveAndReload_RebuildsSpecsAndMappedRows()
    {
        var (_, _, mapping) = AutoMapped();
        string file = Path.Combine(Setup.Folder, "mapping.xml");
        mapping.SetSpecsPaths(Data.Source, Data.Target);
        mapping.Version = "2.1";
        // GenerateXml writes to the last XML path set here, and writing clears the modified flag
        // that auto-mapping set.
        mapping.SetLastXMLPath(file);
        mapping.GenerateXml(false);
        Assert.False(mapping.IsModified());

        // The file is read back with a plain XmlSerializer, outside the application's own loading.
        var serializer = new XmlSerializer(typeof(MappingXmlFile));
        MappingXmlFile loaded;
        using (var stream = File.OpenRead(file))
            loaded = (MappingXmlFile)serializer.Deserialize(stream)!;
        Assert.Equal(("2.1", Data.Target, 3), (loaded.Version, loaded.TargetSpecProps.FullPath, loaded.Components.Items.Count));

        var sourceSpec = new Spec { Components = Setup.Read(Data.Source) };
        var targetSpec = new Spec { Components = Setup.Read(Data.Target) };
        var rows = new List<SpecsFamilyModel>();
        MappingHelper.FillTableRowsWithData(rows, sourceSpec.Components);
        bool isFromTarget = false;
        var catalogRows = new List<SpecsFamilyModel>();
        // RecoverSpecs runs once per spec, with its flag false for Source and true for Target.
        // Afterwards each item's Source and Target must be found in that spec's components.
        XmlManager.RecoverSpecs(ref loaded, ref sourceSpec, ref isFromTarget, ref catalogRows);
        isFromTarget = true;
        XmlManager.RecoverSpecs(ref loaded, ref targetSpec, ref isFromTarget, ref catalogRows);
        // RecoverMappedSpecs then rebuilds E1's pairs on rows freshly filled from the Source spec.
        XmlManager.RecoverMappedSpecs(loaded, rows, true);

        Assert.All(loaded.Components.Items, item => Assert.Contains(item.Source, sourceSpec.Components));
        Assert.All(loaded.Components.Items, item => Assert.Contains(item.Target, targetSpec.Components));
        Assert.Equal("/Resources/Images/SVG/resolved_dark.svg", rows.Row("E1").Icon);
        Assert.Equal(["E9", "E9"], rows.Row("E1").MappedSpecs.Select(p => p.GetTargetSpecComponent().PartFamilyId));

        // After the version is rewritten to 1.0 in the file, a new deserialization must not report
        // 2.1.
        File.WriteAllText(file, File.ReadAllText(file).Replace("<Version>2.1</Version>", "<Version>1.0</Version>"));
        using (var stream = File.OpenRead(file))
            Assert.NotEqual("2.1", ((MappingXmlFile)serializer.Deserialize(stream)!).Version);
    }

    [Fact]
    public void Apply_WritesCatalogTargetsIntoACopyOfTheTemplate()
    {
        string template = Path.Combine(AppContext.BaseDirectory, "Resources", "SpecTemplates", "EmptySpecTemplate.pspx");
        string target = Path.Combine(Setup.Folder, "NewTarget.pspx");
        File.Copy(template, target, true);
        File.Copy(Path.ChangeExtension(template, ".pspc"), Path.ChangeExtension(target, ".pspc"), true);
        // The copied template pair (.pspx and .pspc) is the target, and reading it yields null
        // before anything is written.
        Assert.Null(Setup.Read(target));

        var parts = new Catalog().ReadCatalogFile(Data.RefCatalog).GetComponents();
        Assert.True(FileHelper.WritePspcFile(target, parts));

        var written = Setup.Read(target);
        // The written parts keep the catalog's sizes, catalog id, family and size record ids, in
        // the same order.
        Assert.Equal([2.0, 4.0], written.Select(c => c.NominalDiameter));
        Assert.All(written, c => Assert.Equal(("RefCat", "CF", "CF"), (c.CatalogId, c.PartFamilyId, c.CatalogPartFamilyId)));
        Assert.Equal(parts.Select(p => p.SizeRecordId), written.Select(c => c.SizeRecordId));
    }

    [Fact]
    public void ReferenceCatalogs_AreLoadedOnceAndOfferedAsTargets()
    {
        var source = Setup.Rows(Data.Source);
        var vm = Setup.MainViewModel(source, Setup.Rows(Data.Target, true), new MappingXmlFile());

        // LoadSpecsCatalogs adds SpecCat, which F1 names in its CatalogId. Loading RefCat twice
        // must still leave a single entry for it.
        vm.LoadSpecsCatalogs();
        vm.LoadCatalog(Data.RefCatalog, false, true);
        vm.LoadCatalog(Data.RefCatalog, false, true);

        var catalogs = Setup.Get<List<SpecMap.Dialogs.CatalogManager.CatalogModel>>(vm, "_loadedCatalogs");
        Assert.Equal([Data.SpecCatalog, Data.RefCatalog], catalogs.Select(c => c.CatalogPath));
        // F1 is matched against the catalog rows. SF comes from the spec's own catalog, and CF is
        // marked as coming from a newly loaded catalog.
        var offered = MappingHelper.FamilyMappingAdventure(source.Row("F1"), Setup.Get<List<SpecsFamilyModel>>(vm, "_catalogTableRows")).Item1;
        Assert.Equal([("SF", "SpecCat", false), ("CF", "RefCat", true)], offered.Select(r => (r.PartFamilyId, r.CatalogId, r.IsFromNewCatalog)));
        Assert.True(offered[1].GetSpecComponents()[0].IsFromCatalog());
    }

    [Fact]
    public void SourceSizesSortByNumberAndPathsListCatalogs()
    {
        var vm = Setup.MainViewModel([], [], new MappingXmlFile());
        string[] sizes = ["10 in", "(4x2) in", "2.5 in", "", "6 in"];

        // The empty size sorts first, then sizes go by number (2.5, 6, 10), and the bracketed
        // multi-size goes last.
        Assert.Equal(["", "2.5 in", "6 in", "10 in", "(4x2) in"], sizes.Order(Comparer<string>.Create(vm.GetSortingOrder)));

        var paths = Setup.New<PathsDialogViewModel>();
        var raised = new List<string>();
        paths.PropertyChanged += (_, e) => raised.Add(e.PropertyName!);
        // SetPaths takes source, target and catalog paths. The raised list records the order of
        // the change notifications.
        paths.SetPaths(Tuple.Create(Data.Source, Data.Target, new List<string> { Data.RefCatalog }));
        Assert.Equal([Data.RefCatalog], paths.LoadedCatalogsPathsModels.Select(p => p.EffectivePath));
        Assert.All(paths.LoadedCatalogsPathsModels.Append(paths.SourceSpecPathModel), p => Assert.NotNull(p.CopyPath));
        Assert.Equal(["SourceSpecPathModel", "TargetSpecPathModel", "LoadedCatalogsPathsModels"], raised);
    }

    /// <summary>How many of this process's open files are the given one (Linux).</summary>
    private static int OpenHandles(string file) => Directory.GetFiles("/proc/self/fd").Count(fd =>
    {
        // Each /proc/self/fd entry links to a file this process has open. An entry that fails to
        // resolve counts as no match.
        try { return new FileInfo(fd).LinkTarget == file; }
        catch (IOException) { return false; }
    });

    [Fact]
    public void Apply_ClosesEveryCatalogItReads()
    {
        // The catalog is used only by this test, so any open handle on it comes from the calls
        // below.
        string catalog = Setup.Catalog("ElbowCat", new Item("Elbow", "CE", "ELBW", "ELBOW", "in", 2, 2) { Angle = "90" });
        string template = Path.Combine(AppContext.BaseDirectory, "Resources", "SpecTemplates", "EmptySpecTemplate.pspx");
        string target = Path.Combine(Setup.Folder, "ElbowTarget.pspx");
        File.Copy(template, target, true);
        File.Copy(Path.ChangeExtension(template, ".pspc"), Path.ChangeExtension(target, ".pspc"), true);
        var parts = new Catalog().ReadCatalogFile(catalog).GetComponents();

        Assert.True(FileHelper.WritePspcFile(target, parts));
        // WritePspcFile is checked both by path and on an already open spec, and neither call may
        // leave the catalog open.
        Assert.Equal(0, OpenHandles(catalog));
        using (var spec = PipePartSpecification.OpenSpecification(target))
            Assert.True(FileHelper.WritePspcFile(spec, parts[0]));
        Assert.Equal(0, OpenHandles(catalog));
    }

    [Fact]
    public void Resolver_RefusesAFileOlderInItsMajorPart()
    {
        // The request names the xunit assembly with a major version one above the loaded one, and
        // the handler must return null for it.
        var found = typeof(FactAttribute).Assembly.GetName();
        // PATH is saved here and put back in finally, whatever the resolver does to it.
        string path = Environment.GetEnvironmentVariable("PATH")!;
        try
        {
            using var resolver = new AssemblyResolver();
            // ResolveEventHandler is private, so it is found and invoked by reflection with a null
            // sender.
            var handler = typeof(AssemblyResolver).GetMethod("ResolveEventHandler", BindingFlags.NonPublic | BindingFlags.Instance)!;
            var request = new ResolveEventArgs($"{found.Name}, Version={found.Version!.Major + 1}.0.0.0, Culture=neutral, PublicKeyToken=null");
            Assert.Null(handler.Invoke(resolver, [null, request]));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }
}
