/*
 * Holds the settings and the tool and agent lists that an assistant factory receives through
 * IAIAssistantConfig. Tools and agents can only be added through AddTool and AddAgent. Both reject
 * null, and both throw InvalidOperationException once Lock has been called. Lock cannot be undone.
 * The plain settings properties stay writable after locking.
 */
using System;
using System.Collections.Generic;

namespace Welvidex.AIAssistant.Contracts.DTOs;

public sealed class AIAssistantConfig : IAIAssistantConfig
{
    private bool _isLocked;

    /// <summary>
    /// Tools and Agents return AsReadOnly wrappers over these lists rather than copies, so callers
    /// see later additions but cannot add items themselves.
    /// </summary>
    private readonly List<IAgentToolDescriptor> _tools = new List<IAgentToolDescriptor>();
    private readonly List<IAgentDescriptor> _agents = new List<IAgentDescriptor>();

    /// <summary>
    /// Gets or sets the application type.  
    /// </summary>
    public ApplicationType ApplicationType { get; set; }

    public LanguageCodes LanguageCode { get; set; } = LanguageCodes.ENG_INT;

    public string SkillsPath { get; set; } = string.Empty;

    public bool ToolsVerbose { get; set; } = false;
    public bool Logging { get; set; } = false;
    public bool CostsDebug { get; set; } = false;

    /// <summary>
    /// These have no initializer, so they stay null until assigned.
    /// </summary>
    public string LicenseApplicationName { get; set; }
    public string FeatureName { get; set; }

    public IReadOnlyList<IAgentToolDescriptor> Tools => _tools.AsReadOnly();
    public IReadOnlyList<IAgentDescriptor> Agents => _agents.AsReadOnly();

    public void AddTool(IAgentToolDescriptor tool)
    {
        EnsureNotLocked();
        _tools.Add(tool ?? throw new ArgumentNullException(nameof(tool)));
    }

    public void AddAgent(IAgentDescriptor agent)
    {
        EnsureNotLocked();
        _agents.Add(agent ?? throw new ArgumentNullException(nameof(agent)));
    }

    public void Lock() => _isLocked = true;

    private void EnsureNotLocked()
    {
        if (_isLocked)
        {
            throw new InvalidOperationException("The configuration is locked and cannot be modified.");
        }
    }
}
