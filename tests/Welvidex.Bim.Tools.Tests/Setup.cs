/*
 * A module initializer sets invariant culture for the current thread and for threads without a
 * culture of their own, so numbers in expected strings hold. It also puts the XDG config and data
 * folders under a temporary Home, which UnitTests uses to find the saved units file.
 */
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Welvidex.Bim.Tools.Tests;

internal static class Setup
{
    public static readonly string Home = Directory.CreateTempSubdirectory("welvidex-home").FullName;

    /// <summary>Invariant numbers, and the application data folders under a temporary home.</summary>
    [ModuleInitializer]
    internal static void Init()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Home, "config")).FullName);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Home, "data")).FullName);
    }
}
