namespace Welvidex.AIAssistant.Core.Models;

/// <summary>
/// Represents a text chunk with metadata for document indexing and search.
/// </summary>
public class TextChunk
{
    /// <summary>
    /// Reference to the original source file with URL, title, and metadata.
    /// </summary>
    public FileReference? Source { get; set; }

    /// <summary>
    /// The actual text content of this chunk.
    /// </summary>
    public string? Text { get; set; }

    /// <summary>
    /// Index of this chunk within the source document (0, 1, 2, ...).
    /// Used for chunk ordering and context reconstruction.
    /// </summary>
    public int ChunkIndex { get; set; }

    /// <summary>
    /// Embedding vector for semantic search.
    /// </summary>
    public float[]? Embedding { get; set; }

    /// <summary>
    /// Relevance score from search, populated after retrieval.
    /// </summary>
    public double Score { get; set; }
}
