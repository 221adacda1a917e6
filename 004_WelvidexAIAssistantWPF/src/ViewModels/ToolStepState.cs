namespace Welvidex.AIAssistant.WPF.ViewModels;

/// <summary>
/// Represents the state of a tool execution step in the chat UI.
/// </summary>
public enum ToolStepState
{
    /// <summary>
    /// Default value, so a step with no state set shows as loading.
    /// </summary>
    Loading,
    Success,
    Failed,
}
