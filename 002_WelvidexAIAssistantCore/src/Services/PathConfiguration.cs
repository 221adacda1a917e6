using Welvidex.AIAssistant.Core.Configuration;

namespace Welvidex.AIAssistant.Core.Services;

/// <summary>The folder of the assistant's user data (logs): the assistant's application data folder.</summary>
public static class PathConfiguration
{
    public static string UserDataFolder => GlobalConfiguration.GetBaseAppData();

    public static bool IsInitialized => Directory.Exists(UserDataFolder);
}

/// <summary>The user's Welvidex profile folder, under the roaming application data folder.</summary>
public static class ProfileDataProvider
{
    public static string GetProfilePath() => Path.GetDirectoryName(GlobalConfiguration.GetBaseAppData())!;
}
