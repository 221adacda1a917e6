using System;

namespace Welvidex.AIAssistant.Contracts.DTOs;

/// <summary>
/// Describes a tool that can be used by an AI agent.
/// </summary>
public sealed class AgentToolDescriptor : IAgentToolDescriptor
{
    /// <summary>
    /// Gets the name of the method.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the description of the method.
    /// </summary>
    public string Description { get; }

    /// <summary>
    /// Gets the method to be invoked by the agent.
    /// </summary>
    public Delegate Method { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AgentToolDescriptor"/> class.
    /// </summary>
    /// <param name="method">The method to be invoked.</param>
    /// <param name="name">The name of the method.</param>
    /// <param name="description">The description of the method.</param>
    public AgentToolDescriptor(Delegate method, string name, string description)
    {
        Method = method ?? throw new ArgumentNullException(nameof(method));
        Name = name ?? throw new ArgumentNullException(nameof(name));
        Description = description ?? throw new ArgumentNullException(nameof(description));
    }
}
