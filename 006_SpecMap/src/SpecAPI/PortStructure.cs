namespace SpecAPI
{
    /// <summary>One port of a component; a value type, so each added copy keeps its own size record.</summary>
    public struct PortStructure
    {
        public string Name { get; set; }
        public int PortId { get; set; }
        public string EndType { get; set; }
        public bool IsPrincipalPort { get; set; }
        public string NominalValue { get; set; }
        public string Units { get; set; }
        public string SizeRecordId { get; set; }
    }
}
