namespace Welvidex.AIAssistant.Core.Models;

/// <summary>
/// Lightweight summary for listing conversations in the sidebar (avoids loading full message history).
/// </summary>
public class ConversationSummary
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime LastMessageAt { get; set; }
}
