using System.Text.Json;
using Welvidex.AIAssistant.Core.Connectors;
using Welvidex.AIAssistant.Core.Models;

namespace Welvidex.AIAssistant.Core.Services;

/// <summary>
/// Real-time RAG service: fetches files on demand from connected storage
/// sources (OneDrive, Drive, etc.), extracts text, chunks, scores, and
/// returns the most relevant content. No pre-indexing required.
/// </summary>
public class OnDemandRagService
{
    private readonly IStorageConnector[] _connectors;
    private readonly UserStorageConnectionStore _connectionStore;
    private readonly TextExtractionService _textExtraction;
    private readonly ChunkingService _chunking;
    private readonly int _maxFilesToFetch;
    private readonly int _maxChunksToReturn;

    public OnDemandRagService(
        IEnumerable<IStorageConnector> connectors,
        UserStorageConnectionStore connectionStore,
        TextExtractionService textExtraction,
        ChunkingService chunking,
        int maxFilesToFetch = 5,
        int maxChunksToReturn = 5)
    {
        _connectors = connectors?.ToArray() ?? throw new ArgumentNullException(nameof(connectors));
        _connectionStore = connectionStore ?? throw new ArgumentNullException(nameof(connectionStore));
        _textExtraction = textExtraction ?? throw new ArgumentNullException(nameof(textExtraction));
        _chunking = chunking ?? throw new ArgumentNullException(nameof(chunking));
        _maxFilesToFetch = maxFilesToFetch;
        _maxChunksToReturn = maxChunksToReturn;
    }

    /// <summary>
    /// Full on-demand RAG pipeline:
    /// 1. Search files in all active storage connectors
    /// 2. Download the best-scored files
    /// 3. Extract text
    /// 4. Chunk into paragraphs
    /// 5. Score chunks by their file's score and position
    /// 6. Return chunks as structured JSON
    /// </summary>
    public async Task<string> QueryAsync(
        string userId,
        string query,
        string? sourceType = null,
        int topResults = 10,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(userId))
            throw new ArgumentException("User identifier is required.", nameof(userId));
        if (string.IsNullOrEmpty(query))
            return "{\"message\": \"Query is empty.\"}";

        // 1. Determine active connectors
        var activeConnectors = GetActiveConnectors(userId, sourceType);
        if (activeConnectors.Count == 0)
            return "{\"message\": \"No active storage connections. Please connect OneDrive, Google Drive, or another source first.\"}";

        // 2. Search all connectors in parallel (with error resilience)
        var searchTasks = activeConnectors.Select(
            c => SafeCoarseSearchAsync(c, userId, query, _maxFilesToFetch, ct));
        var allFileRefs = await Task.WhenAll(searchTasks).ConfigureAwait(false);

        // Merge and keep the best-scored files
        var fileRefs = allFileRefs
            .SelectMany(r => r)
            .OrderByDescending(r => r.RelevanceScore)
            .Take(_maxFilesToFetch)
            .ToList();

        if (fileRefs.Count == 0)
            return "{\"message\": \"No files found across connected storage sources for this query.\"}";

        // 3. Fetch and extract text from each file (with error resilience)
        var fetchTasks = fileRefs.Select(r => SafeFetchAndExtractAsync(userId, r, ct));
        var fetchedFiles = await Task.WhenAll(fetchTasks).ConfigureAwait(false);

        // 4. Chunk all texts and score
        var allChunks = new List<TextChunk>();

        foreach (var (fileRef, text) in fetchedFiles)
        {
            if (string.IsNullOrEmpty(text)) continue;

            var chunks = _chunking.ChunkText(text, fileRef);

            // Score each chunk from its file's score, earlier chunks ranked higher
            foreach (var chunk in chunks)
            {
                chunk.Score = fileRef.RelevanceScore - chunk.ChunkIndex * 0.0001;
            }

            allChunks.AddRange(chunks);
        }

        if (allChunks.Count == 0)
            return "{\"message\": \"Files found but no text content could be extracted.\"}";

        // 5. Return the best chunks, sorted by score
        var topChunks = allChunks
            .OrderByDescending(c => c.Score)
            .Take(Math.Min(_maxChunksToReturn, topResults))
            .ToList();

        return FormatResults(topChunks);
    }

    /// <summary>
    /// Safe wrapper — returns empty list on any connector failure.
    /// </summary>
    private static async Task<IReadOnlyList<FileReference>> SafeCoarseSearchAsync(
        IStorageConnector connector,
        string userId,
        string query,
        int maxResults,
        CancellationToken ct)
    {
        try
        {
            return await connector.CoarseSearchAsync(userId, query, maxResults, ct).ConfigureAwait(false);
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// Get active connectors filtered by source type.
    /// </summary>
    private List<IStorageConnector> GetActiveConnectors(string userId, string? sourceType)
    {
        var connections = _connectionStore.GetAll(userId);
        var activeTypes = connections
            .Where(c => c.Status == ConnectionStatus.Active)
            .Select(c => c.SourceType)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        if (!string.IsNullOrWhiteSpace(sourceType))
        {
            if (!activeTypes.Contains(sourceType))
                return new List<IStorageConnector>();

            return _connectors
                .Where(c => string.Equals(c.SourceType, sourceType, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        return _connectors.Where(c => activeTypes.Contains(c.SourceType)).ToList();
    }

    /// <summary>
    /// Safe wrapper — returns file reference + null text on any failure,
    /// so one broken file doesn't break the entire query.
    /// </summary>
    private async Task<(FileReference fileRef, string? text)> SafeFetchAndExtractAsync(
        string userId, FileReference fileRef, CancellationToken ct)
    {
        try
        {
            var connector = _connectors.FirstOrDefault(c => string.Equals(c.SourceType, fileRef.SourceType, StringComparison.OrdinalIgnoreCase));
            if (connector == null)
                return (fileRef, null);

            using var fileStream = await connector.FetchContentAsync(userId, fileRef.FileId, ct).ConfigureAwait(false);
            using var ms = new MemoryStream();
            await fileStream.CopyToAsync(ms).ConfigureAwait(false);
            var fileBytes = ms.ToArray();
            var extension = Path.GetExtension(fileRef.Title ?? string.Empty);
            var text = _textExtraction.ExtractText(fileBytes, extension);
            return (fileRef, text);
        }
        catch
        {
            return (fileRef, null);
        }
    }

    /// <summary>
    /// Format chunks into a JSON string for the agent.
    /// </summary>
    private static string FormatResults(List<TextChunk> chunks)
    {
        var results = chunks.Select(c => new
        {
            file = c.Source?.Title ?? "unknown",
            folder = c.Source?.OriginalUrl ?? "/",
            excerpt = c.Text ?? string.Empty,
            connector = c.Source?.SourceType ?? string.Empty
        }).ToList();

        return JsonSerializer.Serialize(results, new JsonSerializerOptions
        {
            WriteIndented = true
        });
    }
}
