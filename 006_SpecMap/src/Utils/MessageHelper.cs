/*
 * Fixed user-facing texts for save prompts, for invalid source or catalog choices, and for
 * failures while loading a file.
 */
namespace SpecMap.Utils
{
    public static class MessageHelper
    {
        public const string kClosingAppMsg = "Do you want to save your mapping changes before closing the app?";
        public const string kNewMappingFileMsg = "Do you want to save your mapping changes?";

        public const string kInexistentSourceMsg = "Inexistent source spec. Please select a source spec before continue.";
        public const string kSameSpecFileMsg = "The selected source spec can't be the same as the target one. Please choose another spec file before continue.";
        public const string kExistingCatalogMsg = "This catalog was loaded before! Please select other catalog.";

        /// <summary>
        /// Ends with a colon and a space, so the error details can be appended directly.
        /// </summary>
        public const string kFailedLoadingFileMsg = "An error occurred while loading the file: ";
        /// <summary>
        /// A composite format string with two placeholders: the file's version goes in {0} and the
        /// current mapping file version in {1}.
        /// </summary>
        public const string kDifferentVersionMsg = "The mapping file version is {0}, the current version for mapping files is {1}, if you save your progress during this session the file version will be overwritten with the current one.";
    } // static class MessageHelper
} // namespace SpecMap.Utils
