/*
 * Resource paths of SVG icons for mapping states: warning, resolved, not found and unchanged spec;
 * the not-found path is the same one FileStatus uses.
 */
namespace SpecMap.Utils
{
    public static class MappingStatus
    {
        public const string kWarningIcon = "/Resources/Images/SVG/warning_dark.svg";
        public const string kResolvedIcon = "/Resources/Images/SVG/resolved_dark.svg";
        public const string kNotFoundIcon = "/Resources/Images/SVG/not_found_dark.svg";
        public const string kSpecUnchangedIcon = "/Resources/Images/SVG/unchanged_dark.svg";
    } // static class MappingStatus
} // namespace SpecMap.Utils
