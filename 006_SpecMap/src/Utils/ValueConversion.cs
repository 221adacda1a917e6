namespace SpecMap.Utils
{
    public static class ValueConversion
    {
        /// <summary>
        /// Exact: one inch is 25.4 mm, so 2 in gives 50.8 mm.
        /// </summary>
        public const double kInchToMM = 25.4;
    } // static class ValueConversion
} // namespace SpecMap.Utils
