using System.Collections.Generic;
using System.Linq;

namespace SpecAPI
{
    /// <summary>
    /// One part size read from a spec or catalog, with its ports. XmlSerializer writes it into the
    /// mapping file; whether it came from a catalog is kept only in memory.
    /// </summary>
    public class SpecComponent
    {
        private bool _isFromCatalog;

        public SpecComponent() { }

        public SpecComponent(bool fromCatalog)
        {
            _isFromCatalog = fromCatalog;
        }

        public string PnPID { get; set; }
        public string ClassName { get; set; }
        public string ItemCode { get; set; }
        public string SizeRecordId { get; set; }
        public string PartFamilyId { get; set; }
        public string Material { get; set; }
        public string MaterialCode { get; set; }
        public string Manufacturer { get; set; }
        public string PartFamilyLongDesc { get; set; }
        public string PartSizeLongDesc { get; set; }
        public string ShortDesc { get; set; }
        public string ConnectionPortCount { get; set; }
        public string PortName { get; set; }
        public string NominalUnit { get; set; }
        public double NominalDiameter { get; set; }
        public string MatchingPipeOd { get; set; }
        public string EndType { get; set; }
        public string Facing { get; set; }
        public string PressureClass { get; set; }
        public string EngagementLength { get; set; }
        public string LengthUnit { get; set; }
        public string PartCategory { get; set; }
        public string ContentDomain { get; set; }
        public string ContentGeometryParamDefinition { get; set; }
        public string ContentIsoSymbolDefinition { get; set; }
        public string ContentGeometryTemplate { get; set; }
        public string CatalogId { get; set; }
        public string CatalogPartFamilyId { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public List<PortStructure> Ports { get; set; } = new List<PortStructure>();

        public bool IsFromCatalog() => _isFromCatalog;

        public SpecComponent Clone()
        {
            var clone = (SpecComponent)MemberwiseClone();
            clone.Ports = new List<PortStructure>(Ports);
            return clone;
        }

        /// <summary>True when every port has the first port's size and unit.</summary>
        public bool PortsAreEqual() => Ports.All(port => port.NominalValue == Ports[0].NominalValue && port.Units == Ports[0].Units);

        /// <summary>The SKEY of the ISO symbol definition, e.g. "ELBW" in "SKEY=ELBW,TYPE=ELBOW".</summary>
        public string GetIsoKey() => GetDefinitionValue(ContentIsoSymbolDefinition, "SKEY");

        public string GetIsoType() => GetDefinitionValue(ContentIsoSymbolDefinition, "TYPE");

        /// <summary>The first two letters of the SKEY, which name the part; the last two name its ends.</summary>
        public string GetIsoKeyPrefix() => GetIsoKey().Length > 2 ? GetIsoKey().Substring(0, 2) : GetIsoKey();

        /// <summary>A value of the geometry parameters, e.g. "90" for "A" in "A=90,L=152.4"; empty when absent.</summary>
        public string GetGeomAdditionalProp(string name) => GetDefinitionValue(ContentGeometryParamDefinition, name);

        private static string GetDefinitionValue(string definition, string name)
        {
            return (definition ?? string.Empty).Split(',')
                .Select(pair => pair.Split('='))
                .Where(pair => pair.Length == 2 && pair[0].Trim() == name)
                .Select(pair => pair[1].Trim())
                .FirstOrDefault() ?? string.Empty;
        }
    }
}
