using System.Collections.Generic;
namespace Welvidex.AIAssistant.Contracts;

/// <summary>
/// Describes an AI agent with its instructions and available tools.
/// </summary>
public interface IAgentDescriptor
{
    /// <summary>
    /// Gets the name of the agent.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the instructions for the agent.
    /// </summary>
    string Instructions { get; }

    /// <summary>
    /// Gets the tools available to the agent.
    /// </summary>
    IReadOnlyList<IAgentToolDescriptor> Tools { get; }
}
