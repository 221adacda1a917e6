// STAND-IN: replaces the native licence and feature-protection object that the host hands to
// 003_Welvidex (Module1.SetProtectionInfo). The real one asks the licence service; this one is not
// a licence and refuses every query, so no feature gate ever opens through it.
namespace Welvidex.Protection.Native
{
    public unsafe struct WelvidexInfo
    {
        private int state;

        public bool IsFeatureEnabled(char* featureName) => false;

        public bool QueryProtectionState() => false;

        public bool QueryProtectionStateSecondary() => false;
    }
}
