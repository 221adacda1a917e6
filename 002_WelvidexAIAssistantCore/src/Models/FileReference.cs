namespace Welvidex.AIAssistant.Core.Models;

/// <summary>
/// Metadata for a discovered file with original URL/path.
/// </summary>
public class FileReference
{
    /// <summary>
    /// Unique document identifier in the source system (e.g., Confluence page ID, SharePoint driveItem ID, file path hash).
    /// </summary>
    public string? FileId { get; set; }

    /// <summary>
    /// Type of source system: "Confluence", "SharePoint", "LocalFolder".
    /// </summary>
    public string? SourceType { get; set; }

    /// <summary>
    /// Original title/filename (e.g., "Project Setup Guide", "manual.pdf").
    /// </summary>
    public string? Title { get; set; }

    /// <summary>
    /// Original URL or local path where the file is accessible.
    /// Examples: a Confluence page URL, a SharePoint document URL, C:\Documents\file.pdf
    /// </summary>
    public string? OriginalUrl { get; set; }

    /// <summary>
    /// MIME type of the file (e.g., "application/pdf", "text/markdown", "text/html").
    /// </summary>
    public string? MimeType { get; set; }

    /// <summary>
    /// Size in bytes.
    /// </summary>
    public long SizeBytes { get; set; }

    /// <summary>
    /// Last modification timestamp from source system.
    /// </summary>
    public DateTime LastModified { get; set; }

    /// <summary>
    /// Relevance score from semantic search.
    /// </summary>
    public double RelevanceScore { get; set; }
}
