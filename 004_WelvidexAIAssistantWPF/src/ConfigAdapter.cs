/*
 * Transfers a host's IAIAssistantConfig into the process-wide WelvidexAIConfig singleton: plain
 * settings by cast, then tools and sub-agents built from descriptors. Only the AIAssistantConfig
 * DTO carries tools and agents; any other implementation supplies settings alone. ToKnownLanguage
 * also maps unknown language codes to English.
 */
using System.Reflection;
using Welvidex.AIAssistant.Core.API;
using Welvidex.AIAssistant.Contracts;

namespace Welvidex.AIAssistant.WPF;

internal static class ConfigAdapter
{
    public static void Apply(IAIAssistantConfig config)
    {
        var coreConfig = WelvidexAIConfig.Instance;

        // Copy the host's settings; the contract's enums have the same numbers as Core's.
        coreConfig.ApplicationType = (Core.ApplicationType)config.ApplicationType;
        coreConfig.LanguageCode = (Core.LanguageCodes)config.LanguageCode;
        coreConfig.ToolsVerbose = config.ToolsVerbose;
        coreConfig.Logging = config.Logging;
        coreConfig.CostsDebug = config.CostsDebug;
        coreConfig.SkillsPath = config.SkillsPath;
        coreConfig.LicenseApplicationName = config.LicenseApplicationName;
        coreConfig.FeatureName = config.FeatureName;

        // Register tools
        var tools = ConfigAdapter.GetTools(config);
        // An InvalidOperationException from AddTool stops the loop, so that tool and every one
        // after it are skipped while earlier ones stay registered.
        foreach (var toolDescriptor in tools)
        {
            try
            {
                coreConfig.AddTool(new WelvidexAITool(toolDescriptor.Method, toolDescriptor.Name, toolDescriptor.Description));
            }
            catch (InvalidOperationException)
            {
                break;
            }
        }

        // Register sub-agents — use reflection on the private AddAgent since it's not public
        var agents = ConfigAdapter.GetAgents(config);
        foreach (var agentDescriptor in agents)
        {
            try
            {
                var agentTools = agentDescriptor.Tools
                    .Select(t => new WelvidexAITool(t.Method, t.Name, t.Description))
                    .ToList();
                var agent = new WelvidexAgent(agentDescriptor.Name, agentDescriptor.Instructions, agentTools);

                // Use reflection to call the private AddAgent
                var registerMethod = typeof(WelvidexAIConfig).GetMethod("AddAgent",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                if (registerMethod == null)
                {
                    continue;
                }

                // DoNotWrapExceptions lets an InvalidOperationException thrown inside AddAgent
                // reach the catch below directly instead of arriving wrapped in a
                // TargetInvocationException.
                registerMethod.Invoke(coreConfig, BindingFlags.DoNotWrapExceptions, null, [agent], null);
            }
            catch (InvalidOperationException)
            {
                break;
            }
        }
    }

    /// <summary>The language code itself when LanguageCodes names it, else English (ChatControlWrapper.SetLanguage).</summary>
    internal static int ToKnownLanguage(int langCode)
    {
        // Validate langCode against known LanguageCodes
        int safeCode = langCode;
        // A code that LanguageCodes does not name yields ENG_INT; a named code passes through
        // unchanged.
        if (!Enum.IsDefined(typeof(LanguageCodes), safeCode))
        {
            safeCode = (int)LanguageCodes.ENG_INT;
        }
        return safeCode;
    }

    private static IReadOnlyList<IAgentToolDescriptor> GetTools(IAIAssistantConfig config)
    {
        // AIAssistantConfig is a DTO, not the real interface
        if (config is Contracts.DTOs.AIAssistantConfig dto)
            return dto.Tools;

        return [];
    }

    private static IReadOnlyList<IAgentDescriptor> GetAgents(IAIAssistantConfig config)
    {
        if (config is Contracts.DTOs.AIAssistantConfig dto)
            return dto.Agents;

        return [];
    }
}
