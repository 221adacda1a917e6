using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.AI;

namespace Welvidex.AIAssistant.Core.Tools;

/// <summary>
/// Limits how many model calls one user makes per bucket (a use of the model, such as "assistant"
/// or "summarizer") in a sliding window: a call past the limit waits until the oldest call of the
/// window leaves it. The windows are shared by every client of the process.
/// </summary>
public sealed class PerUserRateLimitChatClient : DelegatingChatClient
{
    internal static int RequestsPerWindow { get; set; } = 30;
    internal static TimeSpan Window { get; set; } = TimeSpan.FromMinutes(1);

    private static readonly ConcurrentDictionary<string, Queue<DateTime>> s_windows = new();
    private readonly string _key;

    public PerUserRateLimitChatClient(IChatClient innerClient, string userId, string bucket)
        : base(innerClient)
    {
        _key = $"{userId}\n{bucket}";
    }

    public override async Task<ChatResponse> GetResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
    {
        await WaitForSlotAsync(cancellationToken).ConfigureAwait(false);
        return await base.GetResponseAsync(messages, options, cancellationToken).ConfigureAwait(false);
    }

    public override async IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await WaitForSlotAsync(cancellationToken).ConfigureAwait(false);
        await foreach (var update in base.GetStreamingResponseAsync(messages, options, cancellationToken).ConfigureAwait(false))
            yield return update;
    }

    private async Task WaitForSlotAsync(CancellationToken cancellationToken)
    {
        var calls = s_windows.GetOrAdd(_key, _ => new Queue<DateTime>());
        while (true)
        {
            TimeSpan wait;
            lock (calls)
            {
                var now = DateTime.UtcNow;
                while (calls.Count > 0 && now - calls.Peek() >= Window)
                    calls.Dequeue();
                if (calls.Count < RequestsPerWindow)
                {
                    calls.Enqueue(now);
                    return;
                }
                wait = calls.Peek() + Window - now;
            }
            await Task.Delay(wait, cancellationToken).ConfigureAwait(false);
        }
    }
}
