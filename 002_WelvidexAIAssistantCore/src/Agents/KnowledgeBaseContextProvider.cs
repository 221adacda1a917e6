using Microsoft.Agents.AI;
using Microsoft.Extensions.AI;

using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

using Welvidex.AIAssistant.Core.Services;
using Welvidex.AIAssistant.Translations;

namespace Welvidex.AIAssistant.Core.Agents;

/// <summary>
/// Provides knowledge base context by searching the Azure AI Search index
/// before each agent invocation. Searches for documents matching the user's question
/// and injects the results as additional instructions so the LLM has source material
/// to ground its answers in.
/// </summary>
internal sealed class KnowledgeBaseContextProvider : AIContextProvider
{
    private readonly AzureSearchService _searchService;
    private readonly int _topResults;

    /// <summary>
    /// Initializes a new instance of the <see cref="KnowledgeBaseContextProvider"/> class.
    /// </summary>
    /// <param name="searchService">The Azure Search service to query.</param>
    /// <param name="topResults">Maximum number of search results to return. Default is 3.</param>
    public KnowledgeBaseContextProvider(AzureSearchService searchService, int topResults = 3)
    {
        _searchService = searchService ?? throw new ArgumentNullException(nameof(searchService));
        _topResults = topResults;
    }

    /// <inheritdoc/>
    protected override async ValueTask<AIContext> ProvideAIContextAsync(
        AIContextProvider.InvokingContext context,
        CancellationToken cancellationToken)
    {
        // Extract the last user message from the accumulated messages
        var lastMessage = context.AIContext?.Messages?
            .Where(m => m.Role == ChatRole.User)
            .LastOrDefault();
        string? query = lastMessage?.Text;

        if (string.IsNullOrEmpty(query))
        {
            return new AIContext();
        }

        try
        {
            string results = await _searchService.SearchAsync(query, _topResults);
            AIContext ragContext = new AIContext();
            ragContext.Instructions = $"{Translator.t("UseSourceWithAnswer")}:\n\n{results}";
            return ragContext;
        }
        catch (Exception ex)
        {
            LoggingService.Instance.Log("KnowledgeBase", "Search failed, answering without sources: " + ex.Message);
            return new AIContext();
        }
    }
}
