using Microsoft.Extensions.AI;
using Welvidex.AIAssistant.Core.Resources;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welvidex.AIAssistant.Core.Agents;

/// <summary>
/// Extracts cross-session memories from recent conversation messages.
/// </summary>
public class MemoryExtractionService
{
    private readonly IChatClient _chatClient;

    // ── Prompts ──────────────────────────────────────────────────────

    private const string ExtractionUserPromptTemplate = """
        ## Existing memories
        {0}

        ## Recent conversation
        {1}

        Produce the updated memory list now.
        """;

    /// <summary>
    /// Initializes a new instance of the <see cref="MemoryExtractionService"/> class.
    /// </summary>
    /// <param name="chatClient">The chat client used for LLM calls.</param>
    public MemoryExtractionService(IChatClient chatClient)
    {
        _chatClient = chatClient ?? throw new ArgumentNullException(nameof(chatClient));
    }

    /// <summary>
    /// Gets the chat client used by this service.
    /// </summary>
    public IChatClient ChatClient => _chatClient;

    /// <summary>
    /// Analyzes recent messages and extracts new cross-session memories.
    /// </summary>
    /// <param name="recentMessages">The recent conversation messages.</param>
    /// <param name="existingMemoryText">The current memory store.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The updated memory store as raw text, or the existing text unchanged when nothing new is extracted.</returns>
    public async Task<string> ExtractMemoriesAsync(
        IEnumerable<ChatMessage> recentMessages,
        string existingMemoryText,
        CancellationToken cancellationToken = default)
    {
        string conversationText = FormatConversation(recentMessages);
        if (string.IsNullOrEmpty(conversationText))
        {
            // No conversation to analyze — return existing memories unchanged
            return existingMemoryText;
        }

        string preparedExistingMemoryText = string.IsNullOrEmpty(existingMemoryText)
            ? "(none yet)"
            : existingMemoryText;

        string userPrompt = string.Format(
            ExtractionUserPromptTemplate,
            preparedExistingMemoryText,
            conversationText);

        List<ChatMessage> messages =
        [
            new ChatMessage(ChatRole.System, Instructions.ExtractionSystemPrompt),
            new ChatMessage(ChatRole.User, userPrompt)
        ];

        ChatResponse? response = await _chatClient.GetResponseAsync(
            messages,
            options: null,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // The model returns the complete updated list — use it directly
        string? extractedResults = response?.Text?.Trim();

        if (string.IsNullOrEmpty(extractedResults)
            || extractedResults.Equals("NONE", StringComparison.OrdinalIgnoreCase)
            || extractedResults.Equals("(no memories)", StringComparison.OrdinalIgnoreCase))
        {
            // No changes extracted — keep existing memories unchanged
            return existingMemoryText;
        }

        return extractedResults;
    }

    // ── Helpers ──────────────────────────────────────────────────────

    private static string FormatConversation(IEnumerable<ChatMessage> messages)
    {
        List<string> entries = [];
        foreach (ChatMessage msg in messages)
        {
            if (msg.Role != ChatRole.User)
            {
                continue;
            }

            string? text = msg.Text;
            if (string.IsNullOrEmpty(text))
            {
                continue;
            }

            entries.Add($"User: {text}");
        }

        return string.Join(Environment.NewLine, entries);
    }
}
