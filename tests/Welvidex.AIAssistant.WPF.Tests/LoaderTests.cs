/*
 * Tests for loading the WPF assistant plug-in in isolation and for AssemblyResolver. The plug-in
 * folder comes from an AssemblyMetadata entry keyed "PluginDirectory" on the test assembly.
 * GetFactory loads the factory from that folder into a named AssemblyLoadContext, where the
 * plug-in's own dependencies load while the contracts and System assemblies resolve to the default
 * context. The resolver test writes a small assembly to disk and checks that Assembly.Load finds
 * it in a folder added to the resolver.
 */
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Loader;
using Welvidex.AIAssistant.Contracts;
using Welvidex.AIAssistant.Loader;
using Xunit;

namespace Welvidex.AIAssistant.WPF.Tests;

public class LoaderTests
{
    /// <summary>
    /// Single throws if the metadata entry is missing or repeated, and GetFullPath normalises the
    /// folder so the path comparisons below match.
    /// </summary>
    private static readonly string PluginDirectory = Path.GetFullPath(typeof(LoaderTests).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "PluginDirectory").Value!);

    [Fact]
    public void LoadsTheFactoryFromThePluginFolderIntoItsOwnContext()
    {
        IAIAssistantFactory factory = AIAssistantLoader.GetFactory(PluginDirectory);

        var plugin = factory.GetType().Assembly;
        var context = AssemblyLoadContext.GetLoadContext(plugin)!;
        Assert.Equal("Welvidex.AIAssistant.WPF.AIAssistantFactory", factory.GetType().FullName);
        Assert.Equal(Path.Combine(PluginDirectory, "Welvidex.AIAssistant.WPF.dll"), plugin.Location);
        Assert.Equal("Welvidex.AIAssistant.Loader.AIAssistantContext", context.Name);

        // The plug-in's own dependencies load in its context; the contracts and System* assemblies stay the host's.
        Assert.Same(context, AssemblyLoadContext.GetLoadContext(context.LoadFromAssemblyName(new AssemblyName("Welvidex.AIAssistant.Core"))));
        // The contracts come from the default context, so the host and the plug-in share one
        // IAIAssistantFactory type and the returned factory can be cast to it.
        Assert.Same(AssemblyLoadContext.Default, AssemblyLoadContext.GetLoadContext(context.LoadFromAssemblyName(new AssemblyName("Welvidex.AIAssistant.Contracts"))));
        Assert.Same(AssemblyLoadContext.Default, AssemblyLoadContext.GetLoadContext(context.LoadFromAssemblyName(new AssemblyName("System.ClientModel"))));

        // A second call reuses the context, with or without a trailing separator.
        Assert.Same(plugin, AIAssistantLoader.GetFactory(PluginDirectory).GetType().Assembly);
        // Both spellings of the folder give the same assembly object, so no second load took
        // place.
        Assert.Same(plugin, AIAssistantLoader.GetFactory(PluginDirectory + Path.DirectorySeparatorChar).GetType().Assembly);
    }

    [Fact]
    public void TheResolverLoadsTheRequestedVersionFromAnAddedFolder()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // The version is set so that loading by full name asks for exactly 1.2.3.4.
        var name = new AssemblyName("Welvidex.ResolverProbe") { Version = new Version(1, 2, 3, 4) };
        // The builder holds a single empty module, and Save writes it as a real file in the
        // temporary folder.
        var builder = new PersistedAssemblyBuilder(name, typeof(object).Assembly);
        builder.DefineDynamicModule(name.Name!);
        builder.Save(Path.Combine(folder, "Welvidex.ResolverProbe.dll"));
        // PATH is saved before the resolver is used and put back after it is disposed, so a change
        // made while adding the folder does not reach other tests.
        var path = Environment.GetEnvironmentVariable("PATH");
        using (var resolver = new AssemblyResolver())
        {
            resolver.AddPath(folder);
            // The probe assembly exists only in the added folder, so its location shows the
            // resolver supplied it.
            Assert.Equal(Path.Combine(folder, "Welvidex.ResolverProbe.dll"), Assembly.Load(name.FullName).Location);
        }
        Environment.SetEnvironmentVariable("PATH", path);
    }
}
