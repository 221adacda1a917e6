using System.Linq;
using Microsoft.Agents.AI;
using Microsoft.Extensions.AI;
using Welvidex.AIAssistant.Core.Resources;
using Welvidex.AIAssistant.Core.Configuration;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.Core.Services;

namespace Welvidex.AIAssistant.Core.Agents
{
    /// <summary>
    /// Context provider that injects relevant chunks from the user's shared OnDemand pool
    /// into each agent call as additional instructions. Uses LLM-based keyword extraction
    /// for fast, precise search of the user's OnDemand pool.
    /// </summary>
    internal sealed class UserStorageContextProvider : AIContextProvider
    {
        private readonly OnDemandRagService _ragService;
        private readonly UserStorageConnectionStore _connectionStore;
        private readonly IChatClient _keywordClient;
        private readonly string _userId;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserStorageContextProvider"/> class.
        /// </summary>
        public UserStorageContextProvider(
            OnDemandRagService ragService,
            UserStorageConnectionStore connectionStore,
            IChatClient keywordClient,
            string userId) : base()
        {
            _ragService = ragService ?? throw new ArgumentNullException(nameof(ragService));
            _connectionStore = connectionStore ?? throw new ArgumentNullException(nameof(connectionStore));
            _keywordClient = keywordClient ?? throw new ArgumentNullException(nameof(keywordClient));
            _userId = userId ?? throw new ArgumentNullException(nameof(userId));
        }

        /// <summary>
        /// Called before each agent invocation. Extracts keywords from the user's latest message
        /// via LLM, searches their OnDemand pool, and injects relevant context.
        /// </summary>
        protected override async ValueTask<AIContext> ProvideAIContextAsync(
            InvokingContext context,
            CancellationToken cancellationToken = default)
        {
            // Skip if user has no active connections
            var connections = _connectionStore.GetAll(_userId);
            if (connections == null || !connections.Any(c => c.Status == ConnectionStatus.Active))
            {
                return new AIContext();
            }

            // Extract the last user message for keyword extraction context
            var lastUserMessageObj = context.AIContext?.Messages?
                .Where(m => m.Role == ChatRole.User)
                .LastOrDefault();

            var lastUserMessage = lastUserMessageObj?.Text;
            if (string.IsNullOrEmpty(lastUserMessage))
            {
                return new AIContext();
            }

            try
            {
                // Extract focused keywords via LLM
                var searchQuery = await ExtractKeywordsAsync(lastUserMessage, cancellationToken)
                    .ConfigureAwait(false);

                if (string.IsNullOrEmpty(searchQuery) || searchQuery.Equals(Constant.NONE, StringComparison.OrdinalIgnoreCase))
                {
                    return new AIContext();
                }

                // Search within the user's OnDemand pool scope
                var contextText = await _ragService.QueryAsync(
                    _userId,
                    searchQuery,
                    ct: cancellationToken).ConfigureAwait(false);

                if (string.IsNullOrEmpty(contextText) ||
                    contextText.Contains(Constant.NO_DOCUMENTS_FOUND) ||
                    contextText.Contains(Constant.NO_RELEVANT_INFO) ||
                    contextText.Contains(Constant.NO_DOCUMENTS) ||
                    contextText.Contains(Constant.ERROR_SEARCHING))
                {
                    return new AIContext();
                }

                var aiContext = new AIContext();
                aiContext.Instructions = string.Concat(Constant.USER_CONTEXT_PREFIX, contextText);

                return aiContext;
            }
            catch (Exception)
            {
                return new AIContext();
            }
        }

        /// <summary>
        /// Uses an LLM to extract precise search keywords from the user's message.
        /// </summary>
        private async Task<string?> ExtractKeywordsAsync(string message, CancellationToken ct)
        {
            try
            {
                var keywordMessages = new List<Microsoft.Extensions.AI.ChatMessage>
                {
                    new(ChatRole.User, message)
                };

                var response = await _keywordClient.GetResponseAsync(keywordMessages, cancellationToken: ct).ConfigureAwait(false);
                var extracted = response?.Text?.Trim();

                return string.IsNullOrEmpty(extracted) ? null : extracted;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
