using Welvidex.AIAssistant.Core.Services;

namespace Welvidex.AIAssistant.Core.Utils;

/// <summary>The assistant's version, as the About page shows it when the host gives none.</summary>
public static class Version
{
    public static string CurrentVersion => typeof(Version).Assembly.GetName().Version?.ToString() ?? "0.0.0.0";
}

/// <summary>The folders and names the assistant's logs and caches are kept under.</summary>
public static class Logging
{
    /// <summary>The assistant's own data folder (PathConfiguration.UserDataFolder).</summary>
    public static string GetCommonFolder() => PathConfiguration.UserDataFolder;

    /// <summary>The host application's name.</summary>
    public static string GetApplicationType(ApplicationType applicationType)
        => ApplicationTypeExtensions.GetApplicationTypeName(applicationType);
}
