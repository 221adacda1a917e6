using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Welvidex.AIAssistant.Contracts;

namespace Welvidex.AIAssistant.Loader;

/// <summary>
/// Provides methods to get the entry point for the AIAssistant WPF module.
/// </summary>
public static class AIAssistantLoader
{
    private const string WpfAssemblyName = "Welvidex.AIAssistant.WPF";
    private const string FactoryTypeName = "Welvidex.AIAssistant.WPF.AIAssistantFactory";

    // One load context per plug-in folder: a second load gives the same assemblies.
    private static readonly Dictionary<string, AIAssistantLoadContext> Contexts = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets the assistant's factory from the plug-in folder beside this assembly.
    /// </summary>
    public static IAIAssistantFactory GetFactory()
        => GetFactory(Path.GetDirectoryName(typeof(AIAssistantLoader).Assembly.Location)!);

    /// <summary>
    /// Loads Welvidex.AIAssistant.WPF and its dependencies from <paramref name="pluginDirectory"/> into the
    /// assistant's own load context and creates its factory. The contracts stay shared with the host.
    /// </summary>
    public static IAIAssistantFactory GetFactory(string pluginDirectory)
    {
        var directory = Path.TrimEndingDirectorySeparator(Path.GetFullPath(pluginDirectory));
        AIAssistantLoadContext context;
        lock (Contexts)
        {
            if (!Contexts.TryGetValue(directory, out context!))
                Contexts[directory] = context = new AIAssistantLoadContext(directory);
        }

        var assembly = context.LoadFromAssemblyName(new AssemblyName(WpfAssemblyName));
        var factoryType = assembly.GetType(FactoryTypeName, throwOnError: true)!;
        return (IAIAssistantFactory)Activator.CreateInstance(factoryType)!;
    }
}
