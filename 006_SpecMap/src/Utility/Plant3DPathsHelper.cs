using System;
using System.IO;

namespace Utility
{
    /// <summary>
    /// The folders of the CAD program that SpecMap works with, from settings (environment variables)
    /// and the --acadVersion argument: SPECMAP_ACAD_DIR is the install folder ("{0}" in it stands for
    /// AcadVersion), SPECMAP_CONTENT_DIR the folder searched for catalogs (default: the program's
    /// folder), SPECMAP_ND_MAP the nominal diameter map (default: Resources\NominalDiameterMap.txt
    /// beside the program). Each getter tells whether its path exists.
    /// </summary>
    public static class Plant3DPathsHelper
    {
        public static string AcadVersion { get; set; } = string.Empty;

        public static bool GetAcadInstallDir(out string installDir)
        {
            installDir = string.Format(Setting("SPECMAP_ACAD_DIR", string.Empty), AcadVersion);
            return Directory.Exists(installDir);
        }

        public static bool GetAutoCadFolder(out string contentDir)
        {
            contentDir = Setting("SPECMAP_CONTENT_DIR", AppContext.BaseDirectory);
            return Directory.Exists(contentDir);
        }

        public static bool GetNDMap(out string ndMapPath)
        {
            ndMapPath = Setting("SPECMAP_ND_MAP", Path.Combine(AppContext.BaseDirectory, "Resources", "NominalDiameterMap.txt"));
            return File.Exists(ndMapPath);
        }

        private static string Setting(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
        }
    }
}
