namespace Welvidex.AIAssistant.Loader;

/// <summary>
/// Provides methods to get the entry point for the AIAssistant WPF module.
/// </summary>
public static class AIAssistantLoader
{
    private const string WpfAssemblyName = "Welvidex.AIAssistant.WPF";
    private const string FactoryTypeName = "Welvidex.AIAssistant.WPF.AIAssistantFactory";
}
