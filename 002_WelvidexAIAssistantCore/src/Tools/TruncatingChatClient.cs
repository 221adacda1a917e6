using System.Runtime.CompilerServices;
using Microsoft.Extensions.AI;

namespace Welvidex.AIAssistant.Core.Tools;

/// <summary>
/// Keeps a request within the model's context: a text or tool result longer than
/// <see cref="MaxCharacters"/> is cut to that length and marked, in a copy of the messages sent.
/// </summary>
public sealed class TruncatingChatClient : DelegatingChatClient
{
    /// <summary>
    /// The limit counts string characters (UTF-16 code units), not model tokens, and applies to
    /// each text or tool result on its own, not to the whole request.
    /// </summary>
    internal const int MaxCharacters = 20_000;

    public TruncatingChatClient(IChatClient innerClient)
        : base(innerClient)
    {
    }

    public override Task<ChatResponse> GetResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
        => base.GetResponseAsync(Truncate(messages), options, cancellationToken);

    public override async IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var update in base.GetStreamingResponseAsync(Truncate(messages), options, cancellationToken).ConfigureAwait(false))
            yield return update;
    }

    internal static List<ChatMessage> Truncate(IEnumerable<ChatMessage> messages)
    {
        var result = new List<ChatMessage>();
        foreach (var message in messages)
        {
            // A message with nothing too long goes on as the same object. Only messages that need
            // a cut are copied, and the copy gets a new contents list, so the original message
            // keeps its own.
            if (!message.Contents.Any(IsTooLong))
            {
                result.Add(message);
                continue;
            }
            var copy = message.Clone();
            // A cut tool result keeps its call id, so the model can still pair it with its call,
            // but its result becomes a string.
            copy.Contents = message.Contents.Select(content => content switch
            {
                TextContent text when IsTooLong(text) => new TextContent(Cut(text.Text)),
                FunctionResultContent tool when IsTooLong(tool) => new FunctionResultContent(tool.CallId, Cut(tool.Result?.ToString() ?? string.Empty)),
                _ => content
            }).ToList();
            result.Add(copy);
        }
        return result;
    }

    private static bool IsTooLong(AIContent content) => content switch
    {
        TextContent text => text.Text?.Length > MaxCharacters,
        FunctionResultContent tool => tool.Result?.ToString()?.Length > MaxCharacters,
        _ => false
    };

    /// <summary>
    /// For example, 25,000 characters become the first 20,000 plus "[… 5000 more characters cut]".
    /// The marker itself goes past the limit.
    /// </summary>
    private static string Cut(string text)
        => text[..MaxCharacters] + $"\n[… {text.Length - MaxCharacters} more characters cut]";
}
