using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SpecMap
{
    public class AssemblyResolver : IDisposable
    {
        private readonly List<string> paths;

        // if an assembly with these shortnames is requested, we want to grab the verion
        // from our edition's own plant3d (which should be sitting next to this repo's dll)
        private readonly List<string> dllsToVerify = new()
        {
            "PnPDataObjects.dll",
            "PnP3dPartsRepository.dll",
            "PnPCommonMgd.dll",
            "PnPSQLiteEngine.dll",
            "System.Data.SQLite.DLL",
        };

        public AssemblyResolver()
        {
            Utility.Plant3DPathsHelper.GetAcadInstallDir(out var autocadDir);
            // Search order matters: this executable's folder first, then the design suite's
            // install folder, then the shared common-files folder. A match in an earlier folder
            // wins.
            this.paths = new List<string>
            {
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                autocadDir,
                // Plant3D internal assemblies are in the common program files folder
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
                    "Welvidex"
                ),
            };
            this.Initialize();
        }

        /// <summary>
        /// The search folders are also placed at the front of PATH, so native libraries loaded by
        /// these assemblies resolve from the same folders. AddPath later extends only the managed
        /// search, not PATH.
        /// </summary>
        public void Initialize()
        {
            string subPath = string.Empty;
            string environmentPath = Environment.GetEnvironmentVariable("PATH");

            foreach (string path in this.paths)
            {
                subPath += path + ";";
            }

            subPath += environmentPath;
            
            AppDomain.CurrentDomain.AssemblyResolve += ResolveEventHandler;
            Environment.SetEnvironmentVariable("PATH", subPath);
        }

        public void Dispose()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= ResolveEventHandler;
        }

        private Assembly ResolveEventHandler(object sender, ResolveEventArgs args)
        {
            // eg. PnPCommonMgd, Version=..., Culture=..., PublicKeyToken=...
            if (args == null || string.IsNullOrWhiteSpace(args.Name))
                return null;

            string[] sections = args.Name.Split(
                new char[] { ',' },
                StringSplitOptions.RemoveEmptyEntries
            );
            // A name without at least a version part after the short name is ignored; the code
            // expects sections[1] to be " Version=x.y.z.w".
            if (sections.Length <= 2)
                return null;

            string assemblyName = sections[0].Trim();

            // Check all paths added to memory to find an assembly whose version matching what was requested.
            foreach (string path in this.paths)
            {
                string fullPath = Path.Combine(path, $"{assemblyName}.dll");
                if (File.Exists(fullPath) == false)
                    continue;

                // LoadFrom loads the file before its version is checked, so a file that is
                // rejected here stays loaded in the domain.
                Assembly assembly = Assembly.LoadFrom(fullPath);
                if (assembly == null)
                    continue;
                string recVersion = sections[1].Remove(0, 9);
                string assemblyVersion = assembly.GetName().Version.ToString();
                string productVersion = FileVersionInfo.GetVersionInfo(fullPath).ProductVersion;
                string fileVersion = FileVersionInfo.GetVersionInfo(fullPath).FileVersion;

                // match (sometimes there are weird issues with the requested version).
                if (dllsToVerify.FirstOrDefault(x => x.Equals($"{assemblyName}.dll", StringComparison.OrdinalIgnoreCase)) == null)
                {
                    var receivedVer = recVersion.Split('.');
                    var version = assemblyVersion.Split('.');
                    for (int i = 0; i < receivedVer.Length; i++)
                    {
                        // Parts that fail to parse count as zero. A found version with fewer parts
                        // than the request would throw here.
                        int.TryParse(version[i], out var verScore);
                        int.TryParse(receivedVer[i], out var recScore);
                        if (verScore > recScore)
                            return assembly;
                        // A smaller leading part makes the found file older, whatever follows.
                        if (verScore < recScore)
                            break;
                    }
                }

                // Otherwise only an exact version string match is accepted; an older or unequal
                // file falls through to the next folder.
                if (assemblyVersion == recVersion)
                    return assembly;
            }
            // Assembly not found.
            return null;
        }

        /// <summary>
        /// A file path adds its containing folder. Folders are compared case-insensitively to avoid
        /// duplicates. A path that does not exist makes GetAttributes throw, and the error is
        /// swallowed, so nothing is added.
        /// </summary>
        public void AddPath(string assemblyPath)
        {
            if (string.IsNullOrWhiteSpace(assemblyPath))
                return;
            try
            {
                string pathToAdd = null;
                //Ensure we get an absolute path for the directory.
                //Will return 0x10 for directory, 0x20 for file
                var fileAttributes = File.GetAttributes(assemblyPath);
                //Try to get absolute path for directory first
                if ((fileAttributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    pathToAdd = assemblyPath;
                }
                else
                {
                    string directoryName = Path.GetDirectoryName(assemblyPath);
                    if (string.IsNullOrWhiteSpace(directoryName) == false)
                    {
                        pathToAdd = directoryName;
                    }
                }

                if (string.IsNullOrWhiteSpace(pathToAdd))
                    return;

                // avoid duplicates:
                bool anyMatch = false;
                foreach (string path in this.paths)
                {
                    if (string.Equals(path.ToLower(), pathToAdd.ToLower()))
                    {
                        anyMatch = true;
                        break;
                    }
                }

                if (!anyMatch)
                {
                    this.paths.Add(pathToAdd);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }
    }
}
