using System.Reflection;
using Welvidex.AIAssistant.Core.API;
using Welvidex.AIAssistant.Contracts;

namespace Welvidex.AIAssistant.WPF;

internal static class ConfigAdapter
{
    public static void Apply(IAIAssistantConfig config)
    {
        var coreConfig = WelvidexAIConfig.Instance;

        coreConfig.LogLevel = config.LogLevel;
        coreConfig.PrimaryAggregateAgentDefinition = config.PrimaryAggregateAgentDefinition;
        coreConfig.PrimaryAggregateAgentDescription = config.PrimaryAggregateAgentDescription;
        if (!string.IsNullOrEmpty(config.PrimaryCollectionName))
            coreConfig.PrimaryCollectionName = config.PrimaryCollectionName;
        if (!string.IsNullOrEmpty(config.MemoryCollectionName))
            coreConfig.MemoryCollectionName = config.MemoryCollectionName;
        coreConfig.MultiAgentMaxDepth = config.MultiAgentMaxDepth;
        coreConfig.MultiAgentMaxTotalSeconds = config.MultiAgentMaxTotalSeconds;
        coreConfig.MultiAgentMaxTotalRequests = config.MultiAgentMaxTotalRequests;
        coreConfig.MultiAgentConfidenceThreshold = config.MultiAgentConfidenceThreshold;

        // Register tools
        var tools = ConfigAdapter.GetTools(config);
        foreach (var toolDescriptor in tools)
        {
            try
            {
                coreConfig.AddWelvidexTool(toolDescriptor.ToolName, toolDescriptor.ToolDefinition, toolDescriptor.ToolDescription);
            }
            catch (InvalidOperationException)
            {
                break;
            }
        }

        // Register sub-agents — use reflection on internal RegisterAgent since it's not public
        var agents = ConfigAdapter.GetAgents(config);
        foreach (var agentDescriptor in agents)
        {
            try
            {
                var agentTools = agentDescriptor.Tools
                    .Select(t => new WelvidexAITool(t.ToolName, t.ToolDefinition, t.ToolDescription))
                    .ToList();
                var agent = new WelvidexAgent(agentDescriptor.Description, agentDescriptor.Definition, agentTools);

                // Use reflection to call internal RegisterAgent
                var registerMethod = typeof(WelvidexAIConfig).GetMethod("RegisterAgent",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                if (registerMethod == null)
                {
                    continue;
                }

                registerMethod.Invoke(coreConfig, [agent]);
            }
            catch (InvalidOperationException)
            {
                break;
            }
        }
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
