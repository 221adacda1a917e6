/*
 * Resource paths of the SVG icons shown for a loaded file and for a file not found.
 */
namespace SpecMap.Utils
{
    public static class FileStatus
    {
        public const string kLoadedIcon = "/Resources/Images/SVG/info_dark.svg";
        public const string kNotFoundIcon = "/Resources/Images/SVG/not_found_dark.svg";
    } // static class FileStatus
} // namespace SpecMap.Utils
