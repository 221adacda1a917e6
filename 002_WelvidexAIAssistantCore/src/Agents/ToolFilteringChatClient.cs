/*
 * Narrows the tools sent to the inner chat client on each request to those whose name or
 * description shares words with the most recent user message. Both response methods put the
 * filtered list into the options, call the inner client, then put the caller's own Tools list back
 * if the caller passed options. Selection tokenizes the query and every candidate tool, scores
 * exact and prefix matches, ranks the tools, and takes a top window. Based on score strength, it
 * then keeps that window, widens it, or falls back to the whole candidate set. Fields are set only
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.AI;

namespace Welvidex.AIAssistant.Core.Agents
{
    /// <summary>
    /// <see cref="DelegatingChatClient"/> that limits the tools exposed to the LLM on each iteration so the
    /// model does not have to evaluate the full catalog. The latest user message is tokenized and every tool's
    /// name / description is scored against those tokens. Only the best matches are forwarded through
    /// <see cref="ChatOptions.Tools"/>. If no tool has any overlap, no tools are sent at all.
    /// </summary>
    internal sealed class ToolFilteringChatClient : DelegatingChatClient
    {
        /// <summary>
        /// Fallback catalog, used whenever a request's options carry no tools or an empty tool
        /// list.
        /// </summary>
        private readonly List<AITool> _allTools;
        private readonly int _maxSelectedTools;
        /// <summary>
        /// Second, larger window size. For example, a max of 6 gives Max(8, 12) = 12, and a max of
        /// 1 gives Max(3, 2) = 3.
        /// </summary>
        private readonly int _widenedSelectedTools;

        // No core tools are currently defined.
        private static readonly string[] s_coreToolNames = Array.Empty<string>();

        /// <summary>
        /// A token is a run of letters, digits or underscores, so a name like get_invoice stays one
        /// token.
        /// </summary>
        private static readonly Regex s_tokenizer = new(@"[\p{L}\p{N}_]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public ToolFilteringChatClient(IChatClient innerClient, IEnumerable<AITool>? allTools, int maxSelectedTools = 6)
            : base(innerClient)
        {
            _allTools = allTools?.ToList() ?? [];
            // Values below 1 are raised to 1, so the first window always has room for a tool.
            _maxSelectedTools = Math.Max(1, maxSelectedTools);
            _widenedSelectedTools = Math.Max(_maxSelectedTools + 2, _maxSelectedTools * 2);
        }

        public override async Task<ChatResponse> GetResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
        {
            // When options is null, a fresh instance is used, and the finally block skips
            // restoring it because the caller never sees it.
            var effectiveOptions = options ?? new ChatOptions();
            var toolsSelectionBefore = effectiveOptions.Tools;

            effectiveOptions.Tools = SelectTools(messages, effectiveOptions.Tools);
            try
            {
                return await base.GetResponseAsync(messages, effectiveOptions, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // Restoring inside finally returns the caller's options to their own tool list
                // even when the inner call throws. During the call, those options hold the
                // filtered list.
                if (options is not null)
                    effectiveOptions.Tools = toolsSelectionBefore;
            }
        }

        public override async IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var effectiveOptions = options ?? new ChatOptions();
            var toolsSelectionBefore = effectiveOptions.Tools;

            effectiveOptions.Tools = SelectTools(messages, effectiveOptions.Tools);
            try
            {
                // In an async iterator, the finally block runs only when enumeration ends or the
                // enumerator is disposed. Until then, the caller's options keep the filtered list.
                await foreach (var update in base.GetStreamingResponseAsync(messages, effectiveOptions, cancellationToken).ConfigureAwait(false))
                    yield return update;
            }
            finally
            {
                if (options is not null)
                    effectiveOptions.Tools = toolsSelectionBefore;
            }
        }

        private IList<AITool> SelectTools(IEnumerable<ChatMessage>? messages, IList<AITool>? candidateTools)
        {
            // The copy keeps the returned selection separate from the caller's list, which the
            // finally blocks put back later.
            var source = candidateTools is null || candidateTools.Count <= 0
                ? _allTools
                : [.. candidateTools];

            // Small sets are passed through as they are, with no scoring.
            if (source.Count <= _maxSelectedTools)
                return source;

            // Only the last message with role "user" is scored; earlier turns and other roles are
            // ignored.
            var queryText = messages?
                .Where(static m => string.Equals(m.Role.Value, "user", StringComparison.OrdinalIgnoreCase))
                .LastOrDefault()?
                .Text;

            // With no user text to match, no tools are sent at all, not the full set.
            if (string.IsNullOrEmpty(queryText))
                return System.Array.Empty<AITool>();

            var queryTokens = Tokenize(queryText).ToHashSet(StringComparer.OrdinalIgnoreCase);
            if (queryTokens.Count == 0)
                return System.Array.Empty<AITool>();

            // Tools with no overlap are dropped. Equal scores are ordered by name, ignoring case,
            // so repeated calls give the same order.
            var ranked = source
                .Select(t => new RankedTool(t, ScoreTool(t, queryTokens)))
                .Where(x => x.Score > 0)
                .OrderByDescending(x => x.Score)
                .ThenBy(x => x.Tool?.Name ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .ToList();

            if (ranked.Count == 0)
                return System.Array.Empty<AITool>();

            // Try to keep the original top-N window first.
            var selected = BuildSelection(source, ranked, _maxSelectedTools);
            if (IsConfident(ranked, selected))
                return selected;

            // Widen only when we have weak/sparse evidence, then trust the widened ranking.
            var widened = BuildSelection(source, ranked, Math.Min(source.Count, _widenedSelectedTools));
            // A widened window that is not confident is kept only if it is full. For example, with
            // a max of 6, 20 tools and three tools scoring 2 each, there is no confidence and the
            // window holds 3 of 12, so all 20 tools are returned.
            if (IsConfident(ranked, widened) || widened.Count >= Math.Min(source.Count, _widenedSelectedTools))
                return widened;

            // If even widened is still weak, stop filtering and send the full set to preserve recall.
            return source;
        }

        private static IList<AITool> BuildSelection(IList<AITool> source, IList<RankedTool> ranked, int maxCount)
        {
            // Tools named in s_coreToolNames would come first, in that array's order. The array is
            // empty, so only ranked tools are picked.
            var coreTools = source.Where(t => s_coreToolNames.Contains(t?.Name ?? string.Empty, StringComparer.OrdinalIgnoreCase))
                .OrderBy(t => Array.IndexOf(s_coreToolNames, t?.Name ?? string.Empty))
                .ToList();

            // Tools sharing a name, ignoring case, collapse to their first occurrence before the
            // window is cut.
            var selected = coreTools
                .Concat(ranked.Select(x => x.Tool))
                .Where(t => t is not null)
                .GroupBy(t => t!.Name, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .Take(Math.Max(1, maxCount))
                .ToList();

            return selected.Count > 0 ? selected : source;
        }

        private static bool IsConfident(IList<RankedTool> ranked, IList<AITool> selected)
        {
            if (ranked is not { Count: > 0 } || selected is null || selected.Count == 0)
                return false;

            // A top score of 6 or more indicates a strong explicit match.
            if (ranked[0].Score >= 6)
                return true;

            // A score of 3 or more needs one exact match or two prefix matches. Only emptiness of
            // the selection is checked, not its contents.
            var evidenceCount = ranked.Count(x => x.Score >= 3);
            return evidenceCount >= 2;
        }

        /// <summary>
        /// Each distinct query token adds 4 for an exact match, otherwise 2 for a prefix match. For
        /// example, query "list invoices" against a tool described as "invoice lookup" scores 2,
        /// because "invoices" starts with "invoice".
        /// </summary>
        private static int ScoreTool(AITool tool, HashSet<string> queryTokens)
        {
            var name = tool?.Name ?? string.Empty;
            var description = tool?.Description ?? string.Empty;

            var toolTokens = Tokenize($"{name} {description}").ToHashSet(StringComparer.OrdinalIgnoreCase);
            if (toolTokens.Count == 0)
                return 0;

            var score = 0;
            foreach (var queryToken in queryTokens)
            {
                if (toolTokens.Contains(queryToken))
                {
                    score += 4;
                    continue;
                }

                if (ContainsByStem(toolTokens, queryToken))
                {
                    score += 2;
                }
            }

            return score;
        }

        private static bool ContainsByStem(HashSet<string> toolTokens, string queryToken)
        {
            // Query tokens shorter than 4 characters count only on an exact match.
            if (string.IsNullOrEmpty(queryToken) || queryToken.Length < 4)
                return false;

            foreach (var toolToken in toolTokens)
            {
                if (toolToken.StartsWith(queryToken, StringComparison.OrdinalIgnoreCase) ||
                    queryToken.StartsWith(toolToken, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        private static IEnumerable<string> Tokenize(string input)
        {
            foreach (Match match in s_tokenizer.Matches(input))
            {
                var value = match.Value;

                // Tokens shorter than 3 characters are discarded, on both the query side and the
                // tool side.
                if (value.Length >= 3)
                {
                    yield return value;
                }
            }
        }

        private readonly struct RankedTool(AITool tool, int score)
        {
            public AITool Tool { get; } = tool;
            public int Score { get; } = score;
        }
    }
}
