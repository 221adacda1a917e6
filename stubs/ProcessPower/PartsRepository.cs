// STAND-IN: replaces the CAD program's parts repository (namespaces Autodesk.ProcessPower.PartsRepository,
// .Catalog and .Specification). It is not the real engine: a part is one EngineeringItems row of a SQLite
// spec (.pspc beside the .pspx) or catalog (.pcat); its first port is described on that row (the port's
// id is the item's PnPID) and its other ports are the Port rows whose PartPnPID is the item's PnPID.
// Nominal diameter maps are text files, one "inch millimetre" pair a line, '#' starting a comment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.ProcessPower.DataObjects;

namespace Autodesk.ProcessPower.PartsRepository
{
    public class Part
    {
        internal Part(Dictionary<string, object> values, List<Port> ports)
        {
            Values = values;
            Ports = ports;
        }

        internal Dictionary<string, object> Values { get; }
        public List<Port> Ports { get; }

        public object this[string property]
        {
            get => Values.TryGetValue(property, out var value) && value != null ? value : DBNull.Value;
            set => Values[property] = value;
        }

        public string PartFamilyID => this["PartFamilyId"].ToString();
    }

    public class Port
    {
        public string Name { get; internal set; }
        public int PortId { get; internal set; }
        public string EndCondition { get; internal set; }
        public bool IsPrincipalPort { get; internal set; }
        public NominalDiameter NominalDiameter { get; internal set; }
        internal string SizeRecordId { get; set; }
    }

    public class PartQueryResults
    {
        private readonly Queue<Part> _parts;

        internal PartQueryResults(IEnumerable<Part> parts) => _parts = new Queue<Part>(parts);

        /// <summary>Null once every part has been handed out.</summary>
        public Part NextPart() => _parts.Count > 0 ? _parts.Dequeue() : null;
    }

    public class NominalDiameter
    {
        public NominalDiameter(string units, double value)
        {
            Units = units;
            Value = value;
        }

        public string Units { get; }
        public double Value { get; }

        /// <summary>The same size in the other unit of the map; NaN when the map does not list it.</summary>
        public NominalDiameter GetAlternativeND(NominalDiameterMap map)
        {
            bool isInch = string.Equals(Units, "in", StringComparison.OrdinalIgnoreCase);
            var pair = map.Pairs.FirstOrDefault(p => (isInch ? p.Inch : p.Millimetre) == Value);
            return new NominalDiameter(isInch ? "mm" : "in", pair == default ? double.NaN : isInch ? pair.Millimetre : pair.Inch);
        }
    }

    public class NominalDiameterMap
    {
        /// <summary>A missing file gives an empty map.</summary>
        public NominalDiameterMap(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] values = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length == 2)
                    Pairs.Add((double.Parse(values[0], CultureInfo.InvariantCulture), double.Parse(values[1], CultureInfo.InvariantCulture)));
            }
        }

        internal List<(double Inch, double Millimetre)> Pairs { get; } = new();
    }

    /// <summary>What a spec and a catalog share: the database and the part query.</summary>
    public abstract class PipePartRepository : IDisposable
    {
        protected PipePartRepository(string databasePath) => Database = new PnPDatabase(databasePath);

        public PnPDatabase Database { get; }

        /// <summary>The parts of one class that match the filter SQL.</summary>
        public PartQueryResults SelectParts(string className, string filter)
        {
            var rows = Database.Query("SELECT * FROM EngineeringItems WHERE PnPClassName = $class" +
                                      (string.IsNullOrWhiteSpace(filter) ? "" : $" AND ({filter})"),
                                      new Dictionary<string, object> { ["$class"] = className });
            return new PartQueryResults(rows.Select(LoadPart).ToList());
        }

        internal Part LoadPart(Dictionary<string, object> row)
        {
            var ports = new List<Port> { NewPort(row, Convert.ToInt32(row["PnPID"]), true) };
            ports.AddRange(Database.Query("SELECT * FROM Port WHERE PartPnPID = $id ORDER BY PnPID",
                                          new Dictionary<string, object> { ["$id"] = row["PnPID"] })
                                   .Select(port => NewPort(port, Convert.ToInt32(port["PnPID"]), false)));
            return NewPart(row, ports);
        }

        protected virtual Part NewPart(Dictionary<string, object> values, List<Port> ports) => new Part(values, ports);

        private static Port NewPort(Dictionary<string, object> row, int id, bool isPrincipal) => new Port
        {
            Name = row["PortName"].ToString(),
            PortId = id,
            EndCondition = row["EndType"].ToString(),
            IsPrincipalPort = isPrincipal,
            SizeRecordId = row["SizeRecordId"].ToString(),
            NominalDiameter = new NominalDiameter(row["NominalUnit"].ToString(),
                                                  row["NominalDiameter"] is DBNull ? 0 : Convert.ToDouble(row["NominalDiameter"]))
        };

        public void Close() => Database.Dispose();

        public void Dispose() => Close();
    }
}

namespace Autodesk.ProcessPower.PartsRepository.Catalog
{
    public class CatalogPart : Part
    {
        internal CatalogPart(Dictionary<string, object> values, List<Port> ports, string catalogName) : base(values, ports)
            => CatalogName = catalogName;

        internal string CatalogName { get; }
    }

    public class PipePartCatalog : PipePartRepository
    {
        private readonly string _name;

        private PipePartCatalog(string path) : base(path) => _name = Path.GetFileNameWithoutExtension(path);

        /// <summary>Null when the .pcat file does not exist.</summary>
        public static PipePartCatalog OpenCatalog(string path) =>
            !string.IsNullOrWhiteSpace(path) && File.Exists(path) ? new PipePartCatalog(path) : null;

        protected override Part NewPart(Dictionary<string, object> values, List<Port> ports) => new CatalogPart(values, ports, _name);
    }
}

namespace Autodesk.ProcessPower.PartsRepository.Specification
{
    using Autodesk.ProcessPower.PartsRepository.Catalog;

    public class PipePartSpecification : PipePartRepository
    {
        private PipePartSpecification(string pspcPath) : base(pspcPath) { }

        /// <summary>Opens the .pspc that holds the parts of the given .pspx; null when either file is missing.</summary>
        public static PipePartSpecification OpenSpecification(string pspxPath)
        {
            if (string.IsNullOrWhiteSpace(pspxPath) || !File.Exists(pspxPath))
                return null;
            string pspcPath = Path.ChangeExtension(pspxPath, ".pspc");
            return File.Exists(pspcPath) ? new PipePartSpecification(pspcPath) : null;
        }

        /// <summary>A spec part with the catalog part's properties and ports, naming the catalog it came from.</summary>
        public Part NewPartFromCatalogPart(CatalogPart catalogPart)
        {
            var values = new Dictionary<string, object>(catalogPart.Values, StringComparer.OrdinalIgnoreCase);
            values.Remove("PnPID");
            values["CatalogId"] = catalogPart.CatalogName;
            return new Part(values, catalogPart.Ports.ToList());
        }

        /// <summary>Writes the part and its other ports with new ids, inside the open transaction.</summary>
        public void AddPart(Part part)
        {
            var values = new Dictionary<string, object>(part.Values, StringComparer.OrdinalIgnoreCase);
            values.Remove("PnPID");
            Database.Insert("EngineeringItems", values);
            foreach (var port in part.Ports.Where(p => !p.IsPrincipalPort))
            {
                Database.Insert("Port", new Dictionary<string, object>
                {
                    ["PartPnPID"] = values["PnPID"],
                    ["PortName"] = port.Name,
                    ["NominalDiameter"] = port.NominalDiameter.Value,
                    ["NominalUnit"] = port.NominalDiameter.Units,
                    ["EndType"] = port.EndCondition,
                    ["SizeRecordId"] = port.SizeRecordId
                });
            }
        }

        /// <summary>The part whose size record is the given one, or null.</summary>
        public Part FindPart(Guid sizeRecordId)
        {
            var rows = Database.Query("SELECT * FROM EngineeringItems WHERE lower(SizeRecordId) = $id",
                                      new Dictionary<string, object> { ["$id"] = sizeRecordId.ToString("D") });
            return rows.Count == 0 ? null : LoadPart(rows[0]);
        }
    }
}
