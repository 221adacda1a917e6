// STAND-IN: replaces the licence protection class (Utility.Protection) that SpecMap fetches at start.
// It is not a licence: it holds no key and grants nothing, so no check can pass through it.
namespace Utility
{
    public sealed class Protection
    {
        private static readonly Protection _instance = new Protection();

        private Protection() { }

        public static Protection GetInstance() => _instance;
    }
}
