/*
 * Writes the spec and catalog files the tests use and reads them back as components and family
 * rows. It also builds view models without their constructors. A module initializer runs before
 * any test and fixes the culture, the content folder and the size-map path. Items become
 * EngineeringItems rows, with Port rows for any extra ports, in one committed transaction per
 * file. Private members are reached by name through reflection.
 */
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.PartsRepository.Catalog;
using Autodesk.ProcessPower.PartsRepository.Specification;
using SpecAPI;
using SpecAPI.MappingUtils;
using SpecMap.Dialogs.CatalogManager;
using SpecMap.Dialogs.MainDialog;
using SpecMap.Utils;

namespace SpecMap.Tests;

/// <summary>A part to write: its class, family, ISO key and type, unit and port sizes (the first is its size).</summary>
internal record Item(string Class, string Family, string SKey, string Type, string Unit, params double[] Ports)
{
    /// <summary>
    /// When left empty, it is written as "A=" in the geometry definition.
    /// </summary>
    public string Angle { get; init; } = "";
    public string CatalogId { get; init; } = "";
}

internal static class Setup
{
    /// <summary>
    /// One temporary folder per run holds every spec and catalog, and it is also the content folder
    /// set below.
    /// </summary>
    public static readonly string Folder = Directory.CreateTempSubdirectory("specmap").FullName;

    /// <summary>Invariant numbers; catalogs are searched in the test folder; the size map ships with SpecMap.</summary>
    [ModuleInitializer]
    internal static void Init()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        // The invariant culture is set both as the default for new threads and for the current
        // one, so numbers such as 2.5 read and format the same everywhere.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Environment.SetEnvironmentVariable("SPECMAP_CONTENT_DIR", Folder);
        // The nominal-diameter map path is written straight into FileHelper's static field.
        Utility.Plant3DPathsHelper.GetNDMap(out FileHelper.nominalDiameterMapPath);
    }

    /// <summary>A spec (.pspx with its .pspc) written through the parts-repository stand-in.</summary>
    public static string Spec(string name, params Item[] items)
    {
        string pspx = Path.Combine(Folder, name + ".pspx");
        File.WriteAllText(pspx, "");
        // Both files are created empty before the spec is opened on them.
        File.WriteAllText(Path.ChangeExtension(pspx, ".pspc"), "");
        // Disposing the spec at the end of the method closes it after the rows are committed.
        using var spec = PipePartSpecification.OpenSpecification(pspx);
        Write(spec.Database, items);
        return pspx;
    }

    public static string Catalog(string name, params Item[] items)
    {
        string pcat = Path.Combine(Folder, name + ".pcat");
        File.WriteAllText(pcat, "");
        using var catalog = PipePartCatalog.OpenCatalog(pcat);
        Write(catalog.Database, items);
        return pcat;
    }

    private static void Write(PnPDatabase database, Item[] items)
    {
        foreach (var item in items)
        {
            var row = database.Tables["EngineeringItems"].NewRow();
            row["PnPClassName"] = item.Class;
            row["PartFamilyId"] = item.Family;
            row["PartFamilyLongDesc"] = item.Family + " " + item.SKey;
            row["SizeRecordId"] = Guid.NewGuid().ToString();
            // The first port is the item row itself, with port name S1, size Ports[0] and the
            // row's own SizeRecordId.
            row["NominalDiameter"] = item.Ports[0];
            row["NominalUnit"] = item.Unit;
            row["PortName"] = "S1";
            // The end type is the key from its third letter on, so ELBW gives BW and FLWN gives
            // WN.
            row["EndType"] = item.SKey[2..];
            row["ContentIsoSymbolDefinition"] = $"SKEY={item.SKey},TYPE={item.Type}";
            row["ContentGeometryParamDefinition"] = $"A={item.Angle}";
            row["CatalogId"] = item.CatalogId;
            database.Tables["EngineeringItems"].Rows.Add(row);
            // Extra ports get names S2, S3 and so on, each with its own GUID. An item with one
            // size adds no Port rows.
            for (int i = 1; i < item.Ports.Length; i++)
            {
                var port = database.Tables["Port"].NewRow();
                // PnPID is read only after the item row is added to its table.
                port["PartPnPID"] = row["PnPID"];
                port["PortName"] = "S" + (i + 1);
                port["NominalDiameter"] = item.Ports[i];
                port["NominalUnit"] = item.Unit;
                port["EndType"] = item.SKey[2..];
                port["SizeRecordId"] = Guid.NewGuid().ToString();
                database.Tables["Port"].Rows.Add(port);
            }
        }
        // A single commit covers all items.
        database.CommitTransaction();
    }

    public static List<SpecComponent> Read(string pspx)
    {
        var spec = new Spec();
        spec.ReadSpecFile(pspx);
        return spec.Components;
    }

    /// <summary>Family rows of a spec, filled as App fills them at start.</summary>
    public static List<SpecsFamilyModel> Rows(string pspx, bool isFromTarget = false)
    {
        var rows = new List<SpecsFamilyModel>();
        // The empty string and the flag are passed as the two further arguments. Every row's
        // mapped status is then set as at start.
        MappingHelper.FillTableRowsWithData(rows, Read(pspx), "", isFromTarget);
        rows.ForEach(row => row.SetInitialMappedComponentsStatus());
        return rows;
    }

    /// <summary>
    /// Single throws unless exactly one row has the given family id.
    /// </summary>
    public static SpecsFamilyModel Row(this List<SpecsFamilyModel> rows, string family) => rows.Single(row => row.PartFamilyId == family);

    /// <summary>
    /// The main view model with its lists, without its constructor, whose logger needs Windows Forms:
    /// only the members that stay clear of WPF are called on it.
    /// </summary>
    public static MainDialogViewModel MainViewModel(List<SpecsFamilyModel> sourceRows, List<SpecsFamilyModel> targetRows, MappingXmlFile mapping)
    {
        var vm = New<MainDialogViewModel>();
        Set(vm, "_mappingXmlFile", mapping);
        Set(vm, "_loadedCatalogs", new List<CatalogModel>());
        Set(vm, "_catalogTableRows", new List<SpecsFamilyModel>());
        Set(vm, "_principalTableRows", sourceRows);
        // The private fields are filled by name, and every other field stays at its default
        // because no constructor or field initializer ran.
        Set(vm, "_targetTableRows", targetRows);
        return vm;
    }

    /// <summary>A view model whose constructor takes its WPF view, made without that constructor.</summary>
    public static T New<T>() => (T)RuntimeHelpers.GetUninitializedObject(typeof(T));

    /// <summary>
    /// Only non-public instance members are looked up. A wrong name fails with a null dereference
    /// rather than a clear message.
    /// </summary>
    public static void Call(object target, string method) =>
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(target, null);

    public static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(target)!;

    private static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(target, value);
}
