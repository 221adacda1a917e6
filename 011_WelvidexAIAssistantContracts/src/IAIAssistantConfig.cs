/*
 * Contract for the assistant configuration: language, application type, diagnostic flags, paths
 * and licence names, plus tool and agent registration and a Lock that AIAssistantConfig uses to
 * block further additions.
 */
namespace Welvidex.AIAssistant.Contracts;

public interface IAIAssistantConfig
{
    ApplicationType ApplicationType { get; set; }

    LanguageCodes LanguageCode { get; set; }

    bool ToolsVerbose { get; set; }
    bool Logging { get; set; }
    bool CostsDebug { get; set; }

    void AddTool(IAgentToolDescriptor tool);
    void AddAgent(IAgentDescriptor agent);

    string SkillsPath { get; set; }
    string LicenseApplicationName { get; set; }
    string FeatureName { get; set; }

    void Lock();
}
