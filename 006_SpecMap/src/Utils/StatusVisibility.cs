/*
 * Text forms of the three WPF Visibility value names: hidden, visible and collapsed.
 */
namespace SpecMap.Utils
{
    public static class StatusVisibility
    {
        public const string kHidden = "Hidden";
        public const string kVisible = "Visible";
        public const string kCollapsed = "Collapsed";
    } // static class StatusVisibility
} // namespace SpecMap.Utils
