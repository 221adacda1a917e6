using System.Reflection;

namespace Welvidex.AIAssistant.Core.Utilities;

public static class StoragePathHelper
{
    /// <summary>
    /// Gets the AIAssistant base storage path under LocalApplicationData
    /// </summary>
    public static string GetAIAssistantBasePath()
    {
        string appName = Assembly.GetExecutingAssembly().GetName().Name;
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Welvidex", appName, "AIAssistant");

    }
}
