/*
 * Helps the process find the product's assemblies and native libraries. The constructor builds an
 * ordered list of folders and then calls Initialize, which puts those folders in front of the
 * process PATH and hooks AppDomain.AssemblyResolve. When normal binding fails, the handler probes
 * the same list in order. AddPath extends the list later, and Dispose unhooks the handler.
 */
using System.IO;
using System.Reflection;

namespace Welvidex.AIAssistant.WPF;

public sealed class AssemblyResolver: IDisposable
{
    /// <summary>
    /// Search folders in probe order, shared by the PATH string and ResolveEventHandler, so earlier
    /// entries win.
    /// </summary>
    private List<string> paths;
    public AssemblyResolver()
    {
        bool x64 = false;
        bool Serverx64 = false;

        var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        var welvidexProgramFilesPath = Path.Combine(programFiles, "WELVIDEX");
        var welvidexCtoolsPath = Path.Combine(welvidexProgramFilesPath, "welvidex-ctools");

        paths = new List<string>();
        if (x64)
        {
            paths.Add(welvidexCtoolsPath);
        }

        // The folder holding this assembly, so DLLs deployed beside it resolve; it is skipped when
        // Location yields no directory.
        var assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if (assemblyDirectory != null)
        {
            paths.Add(assemblyDirectory);
        }

        var commonProgramFiles = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);

        if (Serverx64) 
        {
            paths.Add(Path.Combine(commonProgramFiles, "WELVIDEX", "WelvidexCAD", "Welvidex.OpenAccess.PreSales.net"));
            paths.Add(Path.Combine(commonProgramFiles, "WELVIDEX", "Welvidex.OpenAccess.PreSales.net"));
        }
        else
        {
            paths.Add(Path.Combine(commonProgramFiles, "WELVIDEX", "WelvidexCAD", "Welvidex.OpenAccess.PreSales"));
            paths.Add(Path.Combine(commonProgramFiles, "WELVIDEX", "Welvidex.OpenAccess.PreSales"));
        }

        // The common WELVIDEX folder goes last, so the more specific PreSales folders are probed
        // before it.
        paths.Add(Path.Combine(commonProgramFiles, "WELVIDEX"));

        Initialize();
    }

    public void Initialize()
    {
        var currentPath = Environment.GetEnvironmentVariable("PATH");
        var pathsToAdd = string.Empty;
        foreach (var path in paths)
        {
            // Each entry is followed by ';', so paths A and B with an existing PATH of C give
            // "A;B;C", which puts these folders ahead of the existing entries for native library
            // lookup.
            pathsToAdd = pathsToAdd + path + ';';
        }
        pathsToAdd = pathsToAdd + currentPath;

        AppDomain.CurrentDomain.AssemblyResolve += ResolveEventHandler;

        Environment.SetEnvironmentVariable("PATH", pathsToAdd);
    }

    public void Dispose()
    {
        // Only unhooks the handler; PATH keeps the prepended folders.
        AppDomain.CurrentDomain.AssemblyResolve -= ResolveEventHandler;
    }

    private Assembly? ResolveEventHandler(object? sender, ResolveEventArgs args)
    {
        if (args == null || string.IsNullOrEmpty(args.Name))
            return null;

        var assemblyInfo = args.Name.Split([','], StringSplitOptions.RemoveEmptyEntries);

        if (assemblyInfo.Length <= 2)
            return null;

        var assemblyName = assemblyInfo[0].Trim();

        foreach (var path in paths)
        {
            var assemblyPath = Path.Combine(path, assemblyName + ".dll");

            if (!File.Exists(assemblyPath))
                continue;

            // An assembly already loaded from a file with that name is returned as is, with no
            // version check, so the same file is not loaded a second time.
            var loadedAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x != null && x.Location != null && x.Location.EndsWith(assemblyName + ".dll"));
            if (loadedAssembly != null)
                return loadedAssembly;

            loadedAssembly = Assembly.LoadFrom(assemblyPath);
            if (loadedAssembly == null)
                continue;

            var foundAssemblyName = loadedAssembly.GetName();
            var foundAssemblyVersion = foundAssemblyName?.Version?.ToString() ?? string.Empty;

            var eventAssemblyVersion = assemblyInfo[1]
                .Substring(assemblyInfo[1].IndexOf('=') + 1);

            // On a version mismatch the next folder is tried, except that any version of
            // Newtonsoft.Json or Newtonsoft.Json.Internal is accepted. The mismatched assembly
            // stays loaded after LoadFrom.
            if (!foundAssemblyVersion.Equals(eventAssemblyVersion)
                && assemblyName != "Newtonsoft.Json"
                && assemblyName != "Newtonsoft.Json.Internal")
            {
                continue;
            }

            return loadedAssembly;
        }
        return null;
    }

    /// <summary>
    /// Accepts a file or a folder and stores the folder, e.g. C:\Lib\a.dll stores C:\Lib. The new
    /// folder is probed by ResolveEventHandler but reaches PATH only if Initialize runs again.
    /// </summary>
    public void AddPath(string assemblyPath)
    {
        if (string.IsNullOrEmpty(assemblyPath))
            return;

        try
        {
            string pathToStore = "";
            // GetAttributes throws for a missing path; the catch below writes that to the console
            // and nothing is stored.
            var attrs = File.GetAttributes(assemblyPath);
            if ((attrs & FileAttributes.Directory) == FileAttributes.Directory)
            {
                pathToStore = assemblyPath;
            }
            else
            {
                var directoryPath = Path.GetDirectoryName(assemblyPath);
                if (!string.IsNullOrEmpty(directoryPath))
                    pathToStore = directoryPath;
            }

            if (string.IsNullOrEmpty(pathToStore))
                return;

            // Avoid duplicates
            var exists = false;
            foreach (var p in paths)
            {
                // The comparison ignores case and trailing backslashes, so C:\Lib\ and c:\lib
                // count as the same folder.
                if (p is not null && string.Equals(p.TrimEnd('\\'), pathToStore.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                {
                    exists = true;
                    break;
                }
            }

            if (!exists)
                paths.Add(pathToStore);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
    }
}
