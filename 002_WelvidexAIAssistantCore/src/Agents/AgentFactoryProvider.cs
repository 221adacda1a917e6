/*
 * Maps an agent type, or an endpoint and API key read from the environment, to a new agent
 * factory.
 */
namespace Welvidex.AIAssistant.Core.Agents;

using System;
using Welvidex.AIAssistant.Core;
using Microsoft.Extensions.AI;

public static class AgentFactoryProvider
{
    public static IAgentFactory CreateFactory(AgentTypes agentType)
    {
        // Each call builds a new factory; any value without a matching arm, including an undefined
        // cast integer, throws ArgumentException.
        return agentType switch
        {
            AgentTypes.OpenAI => new AgentFactory(),
            AgentTypes.AzureOpenAI => new AzureOpenAIAgentFactory(),
            AgentTypes.Proxy => new ProxyAgentFactory(),
            _ => throw new ArgumentException($"Unsupported agent type: {agentType}", nameof(agentType))
        };
    }

    public static IAgentFactory CreateFactoryFromEnvironment()
    {
        var endpoint = EnvironmentVariables.GetEndpoint();
        var apiKey = EnvironmentVariables.GetAPIKey();

        // Both values must be non-empty; if either is null or empty, this throws instead of using
        // another factory.
        return !string.IsNullOrEmpty(endpoint) && !string.IsNullOrEmpty(apiKey)
            ? new AzureOpenAIAgentFactory(endpoint, apiKey)
            : throw new InvalidOperationException("No valid LLM configuration found. Please set either OpenAI or Azure OpenAI environment variables.");
    }
}
