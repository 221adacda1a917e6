using Welvidex.AIAssistant.Core.Models;
using Microsoft.Agents.AI;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Logging;
using Microsoft.ML.Tokenizers;
using ChatMessage = Microsoft.Extensions.AI.ChatMessage;

namespace Welvidex.AIAssistant.Core.Agents;

/// <summary>
/// A <see cref="ChatHistoryProvider"/> that implements smart summarizing with conversation history compression.
/// 
/// When the history token count exceeded maxHistoryTokens, older messages are summarized 
/// into a compact summary, preserving context while staying within token limits.
/// 
/// Features:
/// - Token-based compression trigger (not message count)
/// - Conversation summary preservation to prevent "forgetting"
/// - Periodic memory extraction checkpoints
/// - 10-message recent window always kept raw
/// </summary>
public class SummarizingChatHistoryProvider : ChatHistoryProvider
{
    /// <summary>
    /// Template for summary update prompt. Format args: {0} = existing summary, {1} = new messages.
    /// </summary>
    const string SummaryUpdatePromptTemplate = """
            ## Previous summary
            {0}
            
            ## New messages
            {1}
            
            Update the summary.
            """;

    private const int DefaultCheckpointInterval = 10;
    private const int DefaultMaxHistoryTokens = 5000;
    private const int RecentWindowSize = 10;

    private static readonly Lazy<TiktokenTokenizer> _tokenizer = new(() => TiktokenTokenizer.CreateForEncoding("cl100k_base"));

    // Configuration
    private readonly int _checkpointInterval;
    private readonly int _maxHistoryTokens;

    // Memory management
    private readonly UserMemoryStore _memoryStore;
    private readonly MemoryExtractionService? _extractionService;
    private readonly IChatClient? _summarizationClient;

    // Conversation history management
    private readonly List<ChatMessage> _messageBuffer = [];
    private readonly List<ChatMessage> _conversationHistory = [];
    private readonly object _bufferLock = new();
    private volatile bool _checkpointInProgress;
    private string? _conversationSummary;

    // Event for memory updates (for UI refresh)
    public event EventHandler<string>? MemoryUpdated;

    // Gets the current user's memory JSON
    public string? CurrentMemoryText => _memoryStore.Load();

    public SummarizingChatHistoryProvider(
        IChatClient? chatClient = null,
        IChatClient? summarizationClient = null,
        string? userName = null,
        int checkpointInterval = DefaultCheckpointInterval,
        int maxHistoryTokens = DefaultMaxHistoryTokens)
        : base(provideOutputMessageFilter: null, storeInputRequestMessageFilter: null, storeInputResponseMessageFilter: null)
    {
        _checkpointInterval = checkpointInterval > 0 ? checkpointInterval : DefaultCheckpointInterval;
        _maxHistoryTokens = maxHistoryTokens > 0 ? maxHistoryTokens : DefaultMaxHistoryTokens;

        _memoryStore = new UserMemoryStore(userName);

        // Use same client for extraction if available
        _extractionService = chatClient != null ? new MemoryExtractionService(chatClient) : null;
        _summarizationClient = summarizationClient ?? chatClient;
    }

    /// <summary>
    /// Injects memory context (profile + recent messages with summary) into the agent's context.
    /// </summary>
    protected override ValueTask<IEnumerable<ChatMessage>> ProvideChatHistoryAsync(
        InvokingContext context,
        CancellationToken cancellationToken = default)
    {
        var outputMessages = new List<ChatMessage>();

        // 1. Inject user memory (attributed profile with [User Memory] tag)
        var memText = _memoryStore.Load();
        if (!string.IsNullOrEmpty(memText))
        {
            outputMessages.Add(new ChatMessage(ChatRole.System, $"[User Memory]\n{memText}"));
        }

        // 2. Inject conversation history (summary + recent messages)
        lock (_bufferLock)
        {
            // Add summary if present (preserves context beyond recent window)
            if (!string.IsNullOrEmpty(_conversationSummary))
            {
                outputMessages.Add(new ChatMessage(ChatRole.System,
                    $"[CONVERSATION SUMMARY]\n{_conversationSummary}"));
            }

            // Add recent messages in full detail
            outputMessages.AddRange(_conversationHistory);
        }

        return new ValueTask<IEnumerable<ChatMessage>>(outputMessages);
    }

    /// <summary>
    /// Buffers messages and triggers compression/checkpoint logic.
    /// </summary>
    protected override async ValueTask StoreChatHistoryAsync(
        InvokedContext context,
        CancellationToken cancellationToken = default)
    {
        // Extract proper user/assistant messages
        var userMessage = context.RequestMessages.LastOrDefault(m =>
            m.Role == ChatRole.User &&
            !string.IsNullOrEmpty(m.Text) &&
            !m.Text.Contains("[SYSTEM CONTEXT]"));

        var assistantMessages = context.ResponseMessages?.Where(m =>
                m.Role == ChatRole.Assistant &&
                !m.Contents.OfType<FunctionCallContent>().Any())
            .ToList();

        bool needsCompression;
        int bufferCount;

        lock (_bufferLock)
        {
            // Add user message to history
            if (userMessage != null)
                _conversationHistory.Add(userMessage);

            // Add assistant messages to history
            if (assistantMessages != null)
            {
                foreach (var msg in assistantMessages)
                    _conversationHistory.Add(msg);
            }

            // Add user message to checkpoint buffer (for extraction)
            if (userMessage != null)
                _messageBuffer.Add(userMessage);

            bufferCount = _messageBuffer.Count;

            // Check if compression needed
            // If we just go over token limit, compress recent history to summary
            var historyTokens = CountTokens(_conversationHistory);
            needsCompression = historyTokens > _maxHistoryTokens;
        }

        // 1. Compress conversation history if exceeded token limit
        if (needsCompression && _summarizationClient != null)
        {
            await CompressHistoryAsync(cancellationToken).ConfigureAwait(false);
        }

        // 2. Trigger LLM memory extraction if checkpoint reached
        if (bufferCount >= _checkpointInterval && _extractionService != null)
        {
            await RunCheckpointInternalAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Manually trigger a memory update from the buffered messages.
    /// </summary>
    public async Task CreateCheckpointAsync(CancellationToken cancellationToken = default)
    {
        if (_extractionService == null)
            return;

        lock (_bufferLock)
        {
            if (_messageBuffer.Count == 0)
                return;
        }

        await RunCheckpointInternalAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Clears the stored user memory.
    /// </summary>
    public void ClearMemories()
    {
        _memoryStore.Clear();
    }

    /// <summary>
    /// Clears in-memory buffered messages (used to discard context before a reset).
    /// </summary>
    public void ClearBuffer()
    {
        lock (_bufferLock)
        {
            _messageBuffer.Clear();
        }
    }

    public void ClearConversationHistory()
    {
        lock (_bufferLock)
        {
            _conversationHistory.Clear();
            _conversationSummary = null;
        }
    }

    /// <summary>
    /// Atomically captures the current message buffer for checkpoint, then clears it.
    /// Returns the captured snapshot. Used to avoid race conditions during chat reset.
    /// </summary>
    public List<ChatMessage> SnapshotAndClearForNewChat()
    {
        lock (_bufferLock)
        {
            var snapshot = _messageBuffer.ToList();
            _messageBuffer.Clear();
            _conversationHistory.Clear();
            _conversationSummary = null;
            return snapshot;
        }
    }

    /// <summary>
    /// Runs a checkpoint (memory extraction) on an already-captured snapshot.
    /// This is fire-and-forget safe because the snapshot was captured separately.
    /// </summary>
    public async Task RunCheckpointOnSnapshotAsync(List<ChatMessage>? snapshot, CancellationToken cancellationToken = default)
    {
        if (_extractionService == null || snapshot == null || snapshot.Count == 0)
            return;

        try
        {
            var currentMemoryJson = _memoryStore.Load();
            var profile = await _extractionService.ExtractMemoriesAsync(snapshot, currentMemoryJson, cancellationToken).ConfigureAwait(false);

            _memoryStore.Save(profile);
            MemoryUpdated?.Invoke(this, profile);
        }
        catch (Exception)
        {
            // Extraction failures are ignored
        }
    }

    /// <summary>
    /// Load conversation history from saved JSON (for session restore).
    /// </summary>
    public void RestoreConversationHistory(IEnumerable<Welvidex.AIAssistant.Core.Models.ChatMessage> messages)
    {
        lock (_bufferLock)
        {
            _conversationHistory.Clear();
            _conversationSummary = null;

            foreach (var msg in messages)
            {
                var role = msg.IsUser ? ChatRole.User : ChatRole.Assistant;
                _conversationHistory.Add(new ChatMessage(role, msg.Content));
            }
        }
    }

    /// <summary>
    /// Compresses conversation history that exceeds RecentWindowSize.
    /// Summarizes older messages while keeping recent ones (RecentWindowSize) raw.
    /// </summary>
    private async Task CompressHistoryAsync(CancellationToken cancellationToken)
    {
        List<ChatMessage>? toSummarize;
        string? existingSummary;

        lock (_bufferLock)
        {
            if (_conversationHistory.Count <= RecentWindowSize)
                return; // Don't compress if within recent window

            // Split: older messages (to summarize) + recent window (keep raw)
            var recentWindowStart = _conversationHistory.Count - RecentWindowSize;
            toSummarize = _conversationHistory[0..recentWindowStart];
            existingSummary = _conversationSummary;
        }

        try
        {
            var newSummary = await SummarizeConversationAsync(toSummarize, existingSummary, cancellationToken).ConfigureAwait(false);

            lock (_bufferLock)
            {
                // Only the summarized messages go, and only while they still lead the history
                // (a new chat or a restore may have replaced it during the request).
                if (_conversationHistory.Take(toSummarize.Count).SequenceEqual(toSummarize))
                {
                    _conversationHistory.RemoveRange(0, toSummarize.Count);
                    _conversationSummary = newSummary;
                }
            }
        }
        catch (Exception)
        {
            // Compression failures leave the history unchanged
        }
    }

    /// <summary>
    /// Generates or updates conversation summary using LLM.
    /// </summary>
    private async Task<string> SummarizeConversationAsync(
        List<ChatMessage> messages,
        string? existingSummary,
        CancellationToken cancellationToken)
    {
        var conversation = string.Join("\n\n", messages.Select(m => $"[{m.Role}]: {m.Text}"));

        var summaryText = string.IsNullOrEmpty(existingSummary)
            ? "No previous summary."
            : existingSummary;

        var prompt = string.Format($"""
            You are summarizing a conversation between a user and an assistant.
            
            ## Task
            Create a concise summary that preserves:
            - Key topics discussed
            - Important facts and decisions
            - Context needed to continue the conversation
            
            ## Format
            - Keep under 200 words
            - Use bullet points for key topics
            - Preserve specific facts, numbers, entity IDs
            - Remove tool call details, focus on meaning
            
            """ + SummaryUpdatePromptTemplate, summaryText, conversation);

        var chatMessage = new List<ChatMessage> { new(ChatRole.User, prompt) };

        var response = await _summarizationClient!.GetResponseAsync(chatMessage, cancellationToken: cancellationToken).ConfigureAwait(false);
        var extractedContent = response?.Text?.Trim();
        
        return string.IsNullOrEmpty(extractedContent) ? existingSummary : extractedContent;
    }

    /// <summary>
    /// Count total tokens in messages using TiktokenTokenizer (cl100k_base encoding).
    /// </summary>
    private static int CountTokens(List<ChatMessage> messages)
    {
        var tokenizer = _tokenizer.Value;
        var totalTokens = 0;

        foreach (var message in messages)
        {
            if (!string.IsNullOrEmpty(message.Text))
                totalTokens += tokenizer.CountTokens(message.Text);
        }

        return totalTokens;
    }

    /// <summary>
    /// Internal method to run checkpoint on current buffer.
    /// </summary>
    private async Task RunCheckpointInternalAsync(CancellationToken cancellationToken)
    {
        if (_checkpointInProgress)
            return;

        _checkpointInProgress = true;

        List<ChatMessage>? snapshot;
        lock (_bufferLock)
        {
            snapshot = _messageBuffer.ToList();
            _messageBuffer.Clear();
        }

        if (snapshot.Count == 0)
        {
            _checkpointInProgress = false;
            return;
        }

        try
        {
            var currentMemoryJson = _memoryStore.Load();
            var profile = await _extractionService!.ExtractMemoriesAsync(snapshot, currentMemoryJson, cancellationToken).ConfigureAwait(false);

            _memoryStore.Save(profile);
            MemoryUpdated?.Invoke(this, profile);
        }
        catch (Exception)
        {
            lock (_bufferLock)
            {
                _messageBuffer.InsertRange(0, snapshot);
            }
        }
        finally
        {
            _checkpointInProgress = false;
        }
    }
}
