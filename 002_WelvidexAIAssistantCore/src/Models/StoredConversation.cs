namespace Welvidex.AIAssistant.Core.Models;

/// <summary>
/// Represents a complete conversation stored on disk.
/// </summary>
public class StoredConversation
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime LastMessageAt { get; set; }
    public List<ChatMessage> Messages { get; set; } = new();
}
