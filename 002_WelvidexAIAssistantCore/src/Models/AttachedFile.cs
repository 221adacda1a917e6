/*
 * Holds one chat attachment: raw bytes, media type and name, plus optional extracted text and
 * rendered image, with flags derived from them.
 */
namespace Welvidex.AIAssistant.Core.Models;

public class AttachedFile
{
    public string FileName { get; set; } = string.Empty;
    public string SourcePath { get; set; } = string.Empty;
    public string MediaType { get; set; } = string.Empty;
    public byte[] Data { get; set; } = Array.Empty<byte>();
    public string? ExtractedText { get; set; }

    public byte[]? RenderedImageData { get; set; }

    /// <summary>
    /// True only for a non-null array holding at least one byte, so an empty array counts as no
    /// image.
    /// </summary>
    public bool HasRenderedImage => RenderedImageData is { Length: > 0 };

    public bool IsImage => MediaType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);

    public bool HasExtractedText => !string.IsNullOrWhiteSpace(ExtractedText);

    /// <summary>A document the model reads as it is (PDF), sent as data rather than text.</summary>
    public bool IsDataContent => MediaType.Equals("application/pdf", StringComparison.OrdinalIgnoreCase);
}
