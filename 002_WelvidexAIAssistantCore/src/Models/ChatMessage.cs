namespace Welvidex.AIAssistant.Core.Models;

/// <summary>
/// Represents a single message in a chat conversation, with its feedback state.
/// </summary>
public class ChatMessage
{
    public int Id { get; set; }
    public bool IsUser { get; set; }
    public string Content { get; set; } = string.Empty;
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    public bool IsLiked { get; set; } = false;
    public bool IsDisliked { get; set; } = false;
    public bool IsFeedbackSubmitted { get; set; } = false;
}
