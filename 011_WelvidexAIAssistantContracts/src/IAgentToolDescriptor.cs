using System;

namespace Welvidex.AIAssistant.Contracts;

/// <summary>
/// Describes a tool that can be used by an AI agent.
/// </summary>
public interface IAgentToolDescriptor
{
    /// <summary>
    /// Gets the name of the method.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the description of the method.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Gets the method to be invoked by the agent.
    /// </summary>
    Delegate Method { get; }
}
