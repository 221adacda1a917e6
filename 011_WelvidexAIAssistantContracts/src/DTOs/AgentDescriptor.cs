using System;
using System.Collections.Generic;

namespace Welvidex.AIAssistant.Contracts.DTOs;

/// <summary>
/// Describes an AI agent with its instructions and available tools.
/// </summary>
public sealed class AgentDescriptor : IAgentDescriptor
{
    private readonly List<IAgentToolDescriptor> _tools;

    /// <summary>
    /// Gets the name of the agent.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the instructions for the agent.
    /// </summary>
    public string Instructions { get; }

    /// <summary>
    /// Gets the tools available to the agent.
    /// </summary>
    public IReadOnlyList<IAgentToolDescriptor> Tools => _tools.AsReadOnly();

    /// <summary>
    /// Initializes a new instance of the <see cref="AgentDescriptor"/> class.
    /// </summary>
    /// <param name="name">The name of the agent.</param>
    /// <param name="instructions">Instructions for the agent.</param>
    public AgentDescriptor(string name, string instructions)
    {
        Name = name ?? throw new ArgumentNullException(nameof(name));
        Instructions = instructions ?? throw new ArgumentNullException(nameof(instructions));
        _tools = new List<IAgentToolDescriptor>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AgentDescriptor"/> class with a collection of tools.
    /// </summary>
    /// <param name="name">The name of the agent.</param>
    /// <param name="instructions">Instructions for the agent.</param>
    /// <param name="tools">Tools available to the agent.</param>
    public AgentDescriptor(string name, string instructions, IEnumerable<IAgentToolDescriptor> tools)
        : this(name, instructions)
    {
        _tools.AddRange(tools ?? throw new ArgumentNullException(nameof(tools)));
    }

    /// <summary>
    /// Adds a tool to the agent.
    /// </summary>
    public void AddTool(IAgentToolDescriptor tool)
    {
        if (tool == null)
        {
            throw new ArgumentNullException(nameof(tool));
        }
        _tools.Add(tool);
    }
}
