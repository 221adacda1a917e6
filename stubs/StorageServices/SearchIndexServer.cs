// STAND-IN: replaces the outside search index service (Azure AI Search's document search route) that
// 002_WelvidexAIAssistantCore's AzureSearchService queries through the Azure.Search.Documents SearchClient.
// It is not the real service: a small HTTP server on 127.0.0.1 that checks the api-key header, keeps
// each index's documents in memory, applies "field eq 'value'" filters, and ranks the documents by how
// often the query words occur in their text fields (semantic ranking and vector queries are not done).
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StorageServices;

public sealed partial class SearchIndexServer : StandInServer
{
    private readonly ConcurrentDictionary<string, ConcurrentQueue<JsonObject>> _indexes = new();

    public string ApiKey { get; }

    private SearchIndexServer(string apiKey) => ApiKey = apiKey;

    /// <summary>Starts the server; port 0 takes a free port. Its BaseUrl (https, as the SearchClient
    /// demands) is the search endpoint.</summary>
    public static async Task<SearchIndexServer> StartAsync(string apiKey, int port = 0)
    {
        var server = new SearchIndexServer(apiKey);
        await server.StartOnAsync(port, https: true);
        return server;
    }

    /// <summary>Adds a document (any object whose JSON form holds the index's fields) to an index, creating it.</summary>
    public void AddDocument(string indexName, object document)
        => _indexes.GetOrAdd(indexName, _ => new()).Enqueue(JsonSerializer.SerializeToNode(document)!.AsObject());

    protected override void Map(WebApplication app)
    {
        app.MapPost("/indexes('{index}')/docs/search.post.search", async (HttpContext ctx, string index) =>
        {
            if (ctx.Request.Headers["api-key"] != ApiKey) return Error(403, "The api-key is missing or wrong.");
            if (!_indexes.TryGetValue(index, out var documents)) return Error(404, $"The index '{index}' was not found.");
            var body = await JsonNode.ParseAsync(ctx.Request.Body) ?? new JsonObject();
            string search = (string?)body["search"] ?? "*";
            bool all = (string?)body["searchMode"] == "all";
            var terms = Words(search).Distinct().ToList();
            string filter = (string?)body["filter"] ?? string.Empty;
            var parsed = FilterPattern().Match(filter);
            if (filter.Trim().Length > 0 && !parsed.Success)
                return Error(400, $"Invalid expression: only field eq 'value' filters joined by and are served here: {filter}");
            var filters = parsed.Groups[1].Captures.Zip(parsed.Groups[2].Captures, (f, v) => (Field: f.Value, Value: v.Value.Replace("''", "'"))).ToList();
            var matches = documents
                .Where(d => filters.All(f => d[f.Field] is JsonValue v && v.ToString() == f.Value))
                .Select(d => (Doc: d, Score: terms.Count == 0 ? 1.0 : Score(d, terms, all)))
                .Where(m => m.Score > 0)
                .OrderByDescending(m => m.Score)
                .ToList();
            int skip = (int?)body["skip"] ?? 0, top = (int?)body["top"] ?? 50;
            var result = new JsonObject();
            if ((bool?)body["count"] == true) result["@odata.count"] = matches.Count;
            result["value"] = new JsonArray(matches.Skip(skip).Take(top).Select(m =>
            {
                var hit = new JsonObject { ["@search.score"] = m.Score };
                foreach (var (name, value) in m.Doc) hit[name] = value?.DeepClone();
                return (JsonNode)hit;
            }).ToArray());
            return Results.Json(result);
        });
    }

    /// <summary>Occurrences of the query words in the document's text fields; with searchMode all, every word must occur.</summary>
    private static double Score(JsonObject doc, List<string> terms, bool all)
    {
        var words = doc.Select(p => p.Value).OfType<JsonValue>()
            .Where(v => v.GetValueKind() == JsonValueKind.String)
            .SelectMany(v => Words(v.ToString())).ToList();
        var counts = terms.Select(t => words.Count(w => w == t)).ToList();
        return all && counts.Any(c => c == 0) ? 0 : counts.Sum();
    }

    private static IResult Error(int status, string message)
        => Results.Json(new { error = new { code = "", message } }, statusCode: status);

    [GeneratedRegex(@"^\s*(?:(\w+)\s+eq\s+'((?:[^']|'')*)'(?:\s+and\s+(?=\w)|\s*$))+$")]
    private static partial Regex FilterPattern();
}
