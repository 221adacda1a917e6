namespace SpecMap.Utils
{
    /// <summary>
    /// Comparison operator symbols kept as strings.
    /// </summary>
    public static class Sign
    {
        public const string kLower = "<";
        public const string kEqual = "==";
        public const string kGreater = ">";
    } // static class Sign
} // namespace SpecMap.Utils
