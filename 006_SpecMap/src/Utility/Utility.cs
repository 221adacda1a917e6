/*
 * Holds small program-wide helpers: the release string read from the assembly version, a resolver
 * that loads DevExpress assemblies, and the About box that shows that release.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Utility
{
    public static class GeneralStrings
    {
        /// <summary>The program's release, e.g. "1.0".</summary>
        public static readonly string ApplicationVersion = typeof(GeneralStrings).Assembly.GetName().Version.ToString(2);
    }

    public static class DevExpressBootstrapper
    {
        /// <summary>
        /// Lets DevExpress assemblies load from the program's folder or from the CAD program's install
        /// folder, which ships them. Runs before any DevExpress type is touched.
        /// </summary>
        public static void Register(string programAssemblyPath)
        {
            // The result is ignored; a missing install folder simply fails the File.Exists check
            // below.
            Plant3DPathsHelper.GetAcadInstallDir(out string installDir);
            string[] folders = { Path.GetDirectoryName(programAssemblyPath), installDir };
            // AssemblyResolve is raised only for assemblies the runtime could not find by itself.
            AppDomain.CurrentDomain.AssemblyResolve += (_, args) =>
            {
                string name = new AssemblyName(args.Name).Name;
                // Returning null leaves all other assemblies to the default failure or to other
                // handlers.
                if (!name.StartsWith("DevExpress", StringComparison.OrdinalIgnoreCase))
                    return null;
                // For "DevExpress.Data, Version=…" the file tried is DevExpress.Data.dll, first
                // beside the program and then in the install folder, so the program's own copy
                // wins.
                string file = folders.Select(folder => Path.Combine(folder ?? string.Empty, name + ".dll")).FirstOrDefault(File.Exists);
                return file == null ? null : Assembly.LoadFrom(file);
            };
        }
    }

    public static class AboutDialog
    {
        public static void Run()
        {
            MessageBox.Show($"SpecMap {GeneralStrings.ApplicationVersion}{Environment.NewLine}" +
                            "Maps the part families of a source piping spec to a target spec.",
                            "About SpecMap", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
