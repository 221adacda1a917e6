/*
 * Turns text into float vectors through an Azure OpenAI embedding client, one text at a time or
 * many in one request. The constructor checks the endpoint and key and binds a single deployment
 * client, which both generate methods share. Each input longer than 16000 characters is cut to
 * that length before it is sent.
 */
namespace Welvidex.AIAssistant.Core.Services;

using System;
using System.ClientModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.AI.OpenAI;
using OpenAI.Embeddings;
using LogMessage = Welvidex.AIAssistant.Contracts.LogBase;

/// <summary>
/// Generates vector embeddings using Azure OpenAI text-embedding-3-small.
/// </summary>
public class EmbeddingService
{
	private readonly EmbeddingClient _embeddingClient;

	public EmbeddingService(string endpoint, string apiKey, string deploymentName)
	{
		if (string.IsNullOrWhiteSpace(endpoint))
			throw new ArgumentException(LogMessage.AzureOpenAiEmbeddingEndpointMustBeConfigured());
		if (string.IsNullOrWhiteSpace(apiKey))
			throw new ArgumentException("Azure OpenAI embedding key must be configured.");
		ApiKeyCredential credential = new(apiKey);
		AzureOpenAIClient client = new(new Uri(endpoint), credential);
		// A null deployment name falls back to "text-embedding-3-small", but an empty one is
		// passed on as it is.
		_embeddingClient = client.GetEmbeddingClient(deploymentName ?? "text-embedding-3-small");
	}

	/// <summary>Generates a 1536-dimensional embedding for <paramref name="text" /> (max 8192 tokens).</summary>
	public async Task<float[]> GenerateEmbeddingAsync(string text, CancellationToken ct = default)
	{
		// Empty or null text returns a zero vector of length 1536 without calling the service.
		if (string.IsNullOrEmpty(text)) return new float[1536];
		if (text.Length > 16000) text = text[..16000];
		ClientResult<OpenAIEmbedding> response = await _embeddingClient.GenerateEmbeddingAsync(text, cancellationToken: ct).ConfigureAwait(false);
		return response.Value.ToFloats().ToArray();
	}

	/// <summary>Batch-generates embeddings for several texts in one API call.</summary>
	public async Task<List<float[]>> GenerateEmbeddingsBatchAsync(IList<string> texts, CancellationToken ct = default)
	{
		if (texts == null || texts.Count == 0) return [];
		// Empty or null entries become a single space, so each input keeps its position and count
		// matches texts.
		List<string> inputs = texts.Select(t => string.IsNullOrEmpty(t) ? " " : (t.Length > 16000 ? t[..16000] : t)).ToList();
		ClientResult<OpenAIEmbeddingCollection> response = await _embeddingClient.GenerateEmbeddingsAsync(inputs, cancellationToken: ct).ConfigureAwait(false);
		// Results are sorted by Index so the returned list lines up with the order of texts.
		return [.. response.Value.OrderBy(e => e.Index).Select(e => e.ToFloats().ToArray())];
	}
}
