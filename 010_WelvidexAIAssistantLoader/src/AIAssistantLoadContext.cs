using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Welvidex.AIAssistant.Loader;

/// <summary>
/// Custom AssemblyLoadContext that selectively resolves only AI Assistant–specific
/// assemblies from the plugin's private directory (e.g. Welvidex.AIAssistant.WPF.dll,
/// Microsoft.Agents.AI.dll). Shared framework and Acad* assemblies are left to the
/// default (host) context.
/// </summary>
internal sealed class AIAssistantLoadContext : AssemblyLoadContext
{
    private readonly AssemblyDependencyResolver _resolver;

    /// <summary>
    /// Assemblies that must always be loaded from the default context to avoid
    /// MEF identity mismatches and type-identity crashes in the host. An entry is a
    /// file name, in which '*' stands for any text.
    /// </summary>
    private static readonly HashSet<string> SharedAssemblyNames = new(new[]
    {
        "Welvidex.AIAssistant.Contracts.dll",
        "Acad*",
        "Autodesk*",
        "Welvidex.AutoCADPluginHelpers.dll",
        "Welvidex.AutoCADPlugin.dll",
        "Welvidex.Services.Platform.Helpers.dll",
        "Welvidex.CloudAnalytics.SQLReporting.HelperLibrary.dll",
        "Welvidex.CloudAnalytics.Tracker.dll",
        "Welvidex.Services.Platform.Models.dll",
        "Welvidex.WPF.Controls.dll",
        "System*.dll"
    }, StringComparer.OrdinalIgnoreCase);

    public AIAssistantLoadContext(string assemblyDirectory)
        : base("Welvidex.AIAssistant.Loader.AIAssistantContext", isCollectible: false)
    {
        if (string.IsNullOrEmpty(assemblyDirectory))
        {
            throw new ArgumentException("Assembly directory must not be empty");
        }

        // AssemblyDependencyResolver parses the plugin's .deps.json to locate
        // every managed dependency and its exact DLL path — no heuristics needed.
        var markerAssemblyPath = Path.Combine(assemblyDirectory, "Welvidex.AIAssistant.WPF.dll");
        _resolver = new AssemblyDependencyResolver(markerAssemblyPath);

        // A shared assembly the host does not have is loaded from the plug-in's folder.
        Resolving += (context, name) =>
            _resolver.ResolveAssemblyToPath(name) is { } path ? context.LoadFromAssemblyPath(path) : null;
    }

    protected override Assembly? Load(AssemblyName assemblyName)
    {
        // Keep shared assemblies in the default (host) context.
        if (assemblyName.Name is not null && IsShared(assemblyName.Name))
        {
            return null;
        }

        // Use the pre-computed resolver to locate the exact file on disk.
        var assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
        return assemblyPath is not null ? LoadFromAssemblyPath(assemblyPath) : null;
    }

    private static bool IsShared(string name)
    {
        var fileName = name + ".dll";
        foreach (var entry in SharedAssemblyNames)
        {
            var star = entry.IndexOf('*');
            var matches = star < 0
                ? fileName.Equals(entry, StringComparison.OrdinalIgnoreCase)
                : fileName.Length >= entry.Length - 1
                  && fileName.StartsWith(entry[..star], StringComparison.OrdinalIgnoreCase)
                  && fileName.EndsWith(entry[(star + 1)..], StringComparison.OrdinalIgnoreCase);
            if (matches)
                return true;
        }
        return false;
    }

    protected override nint LoadUnmanagedDll(string unmanagedDllName)
    {
        // Resolve native/unmanaged DLLs from the same directory as managed assemblies.
        var libraryPath = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
        return libraryPath is not null ? LoadUnmanagedDllFromPath(libraryPath) : nint.Zero;
    }
}
