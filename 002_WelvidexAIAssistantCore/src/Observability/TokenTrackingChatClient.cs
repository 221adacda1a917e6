/*
 * Decorates an IChatClient so each call and its output pass through unchanged while token counts
 * feed TokenConsumptionMetrics and the static TokenUsageReported event. The non-streaming path
 * reads the response's aggregated Usage after the inner call returns. The streaming path sums
 * UsageContent across updates as it yields them and records once after the stream ends. Both paths
 * record per user and model, then repeat the same totals once per distinct function name the model
 * called. GetService and Dispose forward to the wrapped client.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.AI;

namespace Welvidex.AIAssistant.Core.Observability;

/// <summary>
/// Wraps any <see cref="IChatClient"/> and records token usage metrics from its responses.
/// </summary>
internal sealed class TokenTrackingChatClient : IChatClient
{
    private readonly IChatClient _inner;
    private readonly string _userId;
    private readonly string _deploymentName;

    private static readonly Regex GptVersionRegex = new(
        @"(?:^|[_\-./])gpt[-]?(\d+(?:\.\d+)?(?:-[a-zA-Z][a-zA-Z0-9]*)?)(?:[^a-zA-Z]|$)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>Fires after token usage is recorded.</summary>
    public static event EventHandler<TokenUsageReportedEventArgs>? TokenUsageReported;

    /// <summary>
    /// Null userId or deploymentName become empty strings so metric tags are never null;
    /// deploymentName is the model tag whenever the response reports no model id.
    /// </summary>
    public TokenTrackingChatClient(IChatClient innerClient, string userId, string deploymentName)
    {
        _inner = innerClient ?? throw new ArgumentNullException(nameof(innerClient));
        _userId = userId ?? string.Empty;
        _deploymentName = deploymentName ?? string.Empty;
    }

    public async Task<ChatResponse> GetResponseAsync(
        IEnumerable<ChatMessage> chatMessages,
        ChatOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        // Recording follows a successful inner call; if it throws, nothing is recorded and the
        // exception propagates.
        var response = await _inner.GetResponseAsync(chatMessages, options, cancellationToken).ConfigureAwait(false);
        RecordResponse(response);
        return response;
    }

    public async IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(
        IEnumerable<ChatMessage> chatMessages,
        ChatOptions? options = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Every UsageContent seen is added in, so two updates reporting 100 and 20 input tokens
        // record 120.
        long inputTokens = 0;
        long outputTokens = 0;
        long cachedInputTokens = 0;
        string? observedModel = null;
        // Ordinal set, so a tool called several times in one stream is tagged once, while names
        // differing only in case stay separate.
        var seenFunctions = new HashSet<string>(StringComparer.Ordinal);

        await foreach (var update in _inner.GetStreamingResponseAsync(chatMessages, options, cancellationToken).ConfigureAwait(false))
        {
            // The last non-empty ModelId seen wins.
            if (!string.IsNullOrEmpty(update.ModelId))
                observedModel = update.ModelId;

            if (update.Contents is not null)
            {
                foreach (var content in update.Contents)
                {
                    if (content is FunctionCallContent functionCall
                        && !string.IsNullOrEmpty(functionCall.Name))
                    {
                        seenFunctions.Add(functionCall.Name);
                    }

                    if (content is UsageContent usage && usage.Details is not null)
                    {
                        inputTokens += usage.Details.InputTokenCount ?? 0;
                        outputTokens += usage.Details.OutputTokenCount ?? 0;
                        cachedInputTokens += usage.Details.CachedInputTokenCount ?? 0;
                    }
                }
            }

            // Each update reaches the caller before any recording; the code after the loop runs
            // only if the caller enumerates to the end, so breaking out early or cancelling skips
            // all metrics and the event.
            yield return update;
        }

        var model = observedModel ?? _deploymentName;
        // A stream with no usage content, or only zero counts, records nothing and raises no
        // event.
        var hasUsage = inputTokens > 0 || outputTokens > 0;

        if (hasUsage)
        {
            TokenConsumptionMetrics.RecordUsage(inputTokens, outputTokens, _userId, model);
            TokenConsumptionMetrics.RecordCachedInput(cachedInputTokens, _userId, model);

            // Share of input served from cache, e.g. 1000 input with 250 cached gives 0.25; falls
            // back to 0.0 when only output tokens were reported.
            var efficiency = inputTokens > 0
                ? (double)cachedInputTokens / inputTokens
                : 0.0;
            TokenConsumptionMetrics.RecordCacheHitRatio(efficiency, _userId, model);

            // Per-function dimension — fires only when the agent invoked at least one tool.
            foreach (var fn in seenFunctions)
            {
                // Each function is tagged with the whole response's totals, not a share, so a
                // response calling two tools adds its tokens to both function series.
                TokenConsumptionMetrics.RecordUsage(inputTokens, outputTokens, _userId, model, fn);
                TokenConsumptionMetrics.RecordCachedInput(cachedInputTokens, _userId, model, fn);
                TokenConsumptionMetrics.RecordCacheHitRatio(efficiency, _userId, model, fn);
            }

            // Handlers run synchronously on the consumer's thread at the end of enumeration, with
            // this wrapper as sender.
            TokenUsageReported?.Invoke(this, new TokenUsageReportedEventArgs(
                inputTokens, cachedInputTokens, outputTokens));
        }
    }

    public object? GetService(Type serviceType, object? serviceKey = null) => _inner.GetService(serviceType, serviceKey);

    /// <summary>
    /// Disposing the wrapper disposes the wrapped client too, so the wrapper owns it.
    /// </summary>
    public void Dispose() => _inner.Dispose();

    private void RecordResponse(ChatResponse response)
    {
        // Returns early when the response or its Messages is null, before any usage is read.
        if (response?.Messages is not { } _) return;
        var model = response.ModelId ?? _deploymentName;

        long inputTokens = response.Usage?.InputTokenCount ?? 0;
        long outputTokens = response.Usage?.OutputTokenCount ?? 0;
        long cachedInputTokens = response.Usage?.CachedInputTokenCount ?? 0;

        // Same rule as streaming: no usage or both counts zero means no metrics and no event.
        if (inputTokens <= 0 && outputTokens <= 0) return;

        TokenConsumptionMetrics.RecordUsage(inputTokens, outputTokens, _userId, model);
        TokenConsumptionMetrics.RecordCachedInput(cachedInputTokens, _userId, model);

        var efficiency = inputTokens > 0
            ? (double)cachedInputTokens / inputTokens
            : 0.0;
        TokenConsumptionMetrics.RecordCacheHitRatio(efficiency, _userId, model);

        // Per-function dimension on the non-streaming path: tag each unique function the response invoked.
        var functionNames = response.Messages?
            .SelectMany(m => (IEnumerable<AIContent>?)m.Contents ?? System.Linq.Enumerable.Empty<AIContent>())
            .OfType<FunctionCallContent>()
            .Where(fc => !string.IsNullOrEmpty(fc.Name))
            .Select(fc => fc.Name!)
            .Distinct(StringComparer.Ordinal);

        if (functionNames is not null)
        {
            // Distinct with Ordinal comparison, so names differing only in case are tagged
            // separately.
            foreach (var fn in functionNames)
            {
                TokenConsumptionMetrics.RecordUsage(inputTokens, outputTokens, _userId, model, fn);
                TokenConsumptionMetrics.RecordCachedInput(cachedInputTokens, _userId, model, fn);
                TokenConsumptionMetrics.RecordCacheHitRatio(efficiency, _userId, model, fn);
            }
        }

        TokenUsageReported?.Invoke(this, new TokenUsageReportedEventArgs(
            inputTokens, cachedInputTokens, outputTokens));
    }

}

/// <summary>Carries the three token counts from a completed agent response to metric subscribers.</summary>
internal sealed class TokenUsageReportedEventArgs : EventArgs
{
    public long InputTokens { get; }
    public long CachedInputTokens { get; }
    public long OutputTokens { get; }

    public TokenUsageReportedEventArgs(long inputTokens, long cachedInputTokens, long outputTokens)
    {
        InputTokens = inputTokens;
        CachedInputTokens = cachedInputTokens;
        OutputTokens = outputTokens;
    }
}
