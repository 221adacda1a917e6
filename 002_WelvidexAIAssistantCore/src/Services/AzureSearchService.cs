/*
 * Runs a query against a search index and reduces the hits to a compact JSON array of title and
 * source-URL pairs. AzureSearchService holds one SearchClient built from the endpoint, index name
 * and key. SearchAsync sets the page size, semantic ranking and an optional content-type filter,
 * then parses the raw response body again into AzureSearchResponse and SearchResultItem, whose
 * attributes map the index's JSON field names. Callers always get a string back: either the result
 * array or an error object.
 */
using System.Text.Json.Serialization;

namespace Welvidex.AIAssistant.Core.Services;

public class AzureSearchResponse
{
	[JsonPropertyName("@odata.count")]
	public int ODataCount { get; set; }

	[JsonPropertyName("value")]
	public List<SearchResultItem> Value { get; set; } = [];
}

public class SearchResultItem
{
	[JsonPropertyName("@search.score")]
	public double SearchScore { get; set; }

	[JsonPropertyName("id")]
	public string Id { get; set; } = string.Empty;

	[JsonPropertyName("parent_id")]
	public string ParentId { get; set; } = string.Empty;

	[JsonPropertyName("metadata_spo_item_name")]
	public string MetadataSpoItemName { get; set; } = string.Empty;

	[JsonPropertyName("metadata_spo_item_weburi")]
	public string MetadataSpoItemWebUri { get; set; } = string.Empty;

	[JsonPropertyName("metadata_spo_item_size")]
	public long MetadataSpoItemSize { get; set; }

	[JsonPropertyName("metadata_spo_item_content_type")]
	public string MetadataSpoItemContentType { get; set; } = string.Empty;

	[JsonPropertyName("metadata_spo_item_last_modified")]
	public string MetadataSpoItemLastModified { get; set; } = string.Empty;

	[JsonPropertyName("content")]
	public string Content { get; set; } = string.Empty;
}

public class AzureSearchService(string searchServiceEndpoint, string indexName, string apiKey)
{
	/// <summary>
	/// Built once per instance; an endpoint that is not a valid absolute URI makes construction
	/// throw.
	/// </summary>
	private readonly Azure.Search.Documents.SearchClient _searchClient = new(
		new Uri(searchServiceEndpoint),
		indexName,
		new Azure.AzureKeyCredential(apiKey));

	/// <summary>
	/// topResults becomes the page size; a non-empty productFilter keeps only hits whose content
	/// type equals it exactly.
	/// </summary>
	public async Task<string> SearchAsync(string query, int topResults = 3, string? productFilter = null)
	{
		try
		{
			var semanticSearchOptions = new Azure.Search.Documents.Models.SemanticSearchOptions
			{
				SemanticConfigurationName = "semanticConfiguration",
			};

			var vectorQuery = new Azure.Search.Documents.Models.VectorSearchOptions
			{
			};
			
			var options = new Azure.Search.Documents.SearchOptions
			{
				Size = topResults,
				IncludeTotalCount = true,
				SemanticSearch = semanticSearchOptions,
				VectorSearch = vectorQuery,
			};

			if (!string.IsNullOrEmpty(productFilter))
			{
				// Doubling single quotes keeps the value a valid OData string literal, so O'Neil
				// becomes 'O''Neil'.
				var escapedFilter = productFilter.Replace("'", "''");
				options.Filter = $"metadata_spo_item_content_type eq '{escapedFilter}'";
			}

			var response = await _searchClient.SearchAsync<AzureSearchResponse>(query, options);
			
			// The typed result is not used; the raw body is parsed again after the literal text
			// sequences \\r\\n and \\r are removed.
			var responseString = response.GetRawResponse().Content.ToString();
			responseString = responseString.Replace("\\\\r\\\\n", "")
										   .Replace("\\\\r", "");
			
			var searchResponse = System.Text.Json.JsonSerializer.Deserialize<AzureSearchResponse>(responseString);

			var extractedResults = searchResponse?.Value?.Select(item =>
			{
				// For example, type Manual and name Guide.pdf give "Manual: Guide.pdf". With no
				// name the title is just the type. With neither it stays null and is left out of
				// the output.
				string? title = null;
				if (!string.IsNullOrEmpty(item.MetadataSpoItemName))
				{
					title = $"{item.MetadataSpoItemContentType}: {item.MetadataSpoItemName}";
				}
				else if (!string.IsNullOrEmpty(item.MetadataSpoItemContentType))
					title = item.MetadataSpoItemContentType;
				return new
				{
					title,
					url_source = item.MetadataSpoItemWebUri
				};
			});

			return System.Text.Json.JsonSerializer.Serialize(extractedResults ?? Enumerable.Empty<object>(), new System.Text.Json.JsonSerializerOptions { WriteIndented = false, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull });
		}
		catch (Exception ex)
		{
			// Any failure, such as a network or parse error, is returned as {"error": message}
			// instead of being thrown.
			var errorResponse = new { error = ex.Message };
			return System.Text.Json.JsonSerializer.Serialize(errorResponse);
		}
	}
}
