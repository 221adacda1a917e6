using Microsoft.Win32;

namespace SpecAPI.Utils
{
    /// <summary>Remembers the last folder of each kind of file in the user's registry (Windows only).</summary>
    public static class FolderRegistryHelper
    {
        private const string kKeyPath = @"Software\SpecMap";

        /// <summary>Empty when no folder was saved under the name.</summary>
        public static string LoadLastFolder(string name)
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey(kKeyPath);
            return key?.GetValue(name) as string ?? string.Empty;
        }

        public static void SaveLastFolder(string name, string folder)
        {
            using RegistryKey key = Registry.CurrentUser.CreateSubKey(kKeyPath);
            key.SetValue(name, folder ?? string.Empty);
        }
    }
}
