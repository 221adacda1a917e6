namespace Welvidex.AIAssistant.Core.Models;

/// <summary>
/// Dynamic result of a discovery operation (lists available resources to index).
/// </summary>
public class DiscoveryResult
{
    public string? SourceType { get; set; }
    public List<DiscoveredResource> Resources { get; set; } = new();
}
