namespace Welvidex.AIAssistant.Core.Models;

/// <summary>
/// Represents a discovered resource that can be indexed (Confluence space, SharePoint site, local folder, etc.).
/// </summary>
public class DiscoveredResource
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? Type { get; set; }
    public long? SizeBytes { get; set; }
    public int? FileCount { get; set; }
    public bool SelectedForIndexing { get; set; } = true;
}
