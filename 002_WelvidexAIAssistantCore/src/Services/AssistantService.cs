using Azure;
using Azure.AI.OpenAI;
using WelvidexAiAssistantManagerNet;
using Microsoft.Agents.AI;
using Microsoft.Agents.AI.Workflows;
using Microsoft.Extensions.AI;
using OpenAI;
using OpenAI.Audio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.Core.Observability;
using WelvidexAiAssistantManagerNet.Services.Base;
using Welvidex.AIAssistant.Contracts;
using ChatMessage = Welvidex.AIAssistant.Core.Models.ChatMessage;

namespace Welvidex.AIAssistant.Core.Services;

/// <summary>
/// - use constructor with AIAgent if you want to use a single agent without magentic workflows (orchestration workflows)
/// - use constructor with Workflow if you want to use a magentic workflow (orchestration workflow)
/// - use with Workflow for magentic flow architecture of agents (a manager agent will call subsequent user defined agents)
/// - use SendMessageAsync to send a message.
///
/// </summary>
public partial class AssistantService
{
   private readonly AIAgent _agent;
   private readonly List<ChatMessage> _conversationHistory;
   private readonly Workflow _orchestrationWorkflow;
   private AgentSession? _session;
   private AudioClient? _audioClient;
   private int _messageIdCounter = 0;
   private bool _quotaExceeded = false;

   private bool _isTrackingCosts = false;
   private string _quotaLimitStr = "Token quota exceeded.";
   private readonly TokenConsumptionService? _consumptionService;
   private readonly string _consumptionFeatureName;

   /// <summary>
   /// Invoked with the attachments before a message is sent to the agent,
   /// and with null once the response turn has finished.
   /// </summary>
   public Action<IList<AttachedFile>> OnAttachmentsChanged { get; set; }

   /// <summary>
   /// Fires when a new message has been added to the conversation history.
   /// Consumers of the API subscribe to this event.
   /// </summary>
   public event EventHandler<ChatMessage>? MessageReceived;

   /// <summary>
   /// Fires on each streamed message received (for streaming mode). consumers of the API need to hook in to this event.
   /// </summary>
   public event EventHandler<string>? StreamingUpdate;

   /// <summary>
   /// Fires when a tool call begins execution.
   /// </summary>
   public event EventHandler<ToolCallStartedEventArgs>? ToolCallStarted;

   /// <summary>
   /// Fires when a tool call completes execution.
   /// </summary>
   public event EventHandler<ToolCallCompletedEventArgs>? ToolCallCompleted;

   /// <summary>
   /// Fires when the per-message token cost has been calculated.
   /// </summary>
   public event EventHandler<MessageCostEventArgs>? MessageCostReported;

   /// <summary>
   /// Fires when a speech-to-text cost has been calculated.
   /// Carries per-call token counts and the audio duration.
   /// </summary>
   public event EventHandler<SttCostEventArgs>? SttCostReported;

   /// <summary>
   /// Fires when the token quota is exceeded or could not be checked.
   /// </summary>
   public event EventHandler<ConsumptionResult>? QuotaExceeded;

   /// <summary>
   /// Read-only view of the conversation history
   /// </summary>
   public IReadOnlyList<ChatMessage> ConversationHistory => _conversationHistory.AsReadOnly();

   /// <summary>
   /// Gets the currently configured AI agent instance
   /// </summary>
   public AIAgent Agent => _agent;

   /// <summary>
   /// Gets the currently configured audio client
   /// </summary>
   public AudioClient? AudioClient => _audioClient;

   /// <summary>
   /// Constructor using AIAgent (single agent or magentic architecture (workflow))
   /// </summary>
   /// <param name="agent">The agent to use for orchestration</param>
   /// <param name="audioClient">The audio client to use for speech-to-text</param>
   /// <param name="isTrackingCosts">Whether to track costs</param>
   public AssistantService(AIAgent agent, AudioClient? audioClient = null, bool isTrackingCosts = true)
   {
      if (audioClient != null)
         _audioClient = audioClient;

      _agent = agent ?? throw new ArgumentNullException(nameof(agent));
      _conversationHistory = new List<ChatMessage>();
      _consumptionFeatureName = ConsumptionFeatureNameFromRuntime.Resolve(SoftwareUtils.GetActiveSoftware());
      _consumptionService = string.IsNullOrWhiteSpace(_consumptionFeatureName) ? null : new TokenConsumptionService();
      _isTrackingCosts = isTrackingCosts;
      ResolveQuotaLimitAsync($"{_consumptionFeatureName}.token", CancellationToken.None, 10_000);
   }

   /// <summary>
   /// Constructor using an orchestration workflow
   /// </summary>
   /// <param name="orchestrationWorkflow">The orchestration workflow to use</param>
   public AssistantService(Workflow orchestrationWorkflow)
   {
      _messageIdCounter = 0;
      _quotaExceeded = false;
      _isTrackingCosts = false;
      _quotaLimitStr = string.Empty;
      _orchestrationWorkflow = orchestrationWorkflow ?? throw new ArgumentNullException(nameof(orchestrationWorkflow));
      _agent = _orchestrationWorkflow.AsAIAgent("MagenticOneAgent", "Orchestration Agent", null, null, false, false);
      _conversationHistory = new List<ChatMessage>();

      _consumptionFeatureName = ConsumptionFeatureNameFromRuntime.Resolve(SoftwareUtils.GetActiveSoftware());
      _consumptionService = string.IsNullOrWhiteSpace(_consumptionFeatureName) ? null : new TokenConsumptionService();
   }

   /// <summary>
   /// Initializes the agent session.
   /// Called automatically by SendMessageAsync when no session exists.
   /// </summary>
   public async Task InitializeAsync()
   {
      _session = await _agent.CreateSessionAsync();

      // Check if quota is exceeded
      if (_isTrackingCosts)
      {
         var result = InspectQuota();
         if (result != null && !result.IsAllowed)
         {
            _quotaExceeded = true;
            QuotaExceeded?.Invoke(this, result);
         }
         else if (result == null || string.IsNullOrWhiteSpace(_consumptionFeatureName))
         {
            _quotaExceeded = true;
            QuotaExceeded?.Invoke(this, new ConsumptionResult(1.0, 1.0, -1));
         }
      }
   }

   /// <summary>
   /// Restores conversation history from the chat session and injects it into the live LLM context.
   /// </summary>
   public async Task RestoreHistoryAsync(IList<ChatMessage> messages)
   {
      if (messages == null || messages.Count == 0) return;

      _conversationHistory.Clear();
      _messageIdCounter = 0;
      _session = await _agent.CreateSessionAsync();

      foreach (var message in messages)
      {
         _conversationHistory.Add(message);
         if (message.Id >= _messageIdCounter)
            _messageIdCounter = message.Id + 1;
      }

      // Inject into live LLM session context
      InjectMessagesIntoSession(messages);
   }

   /// <summary>
   /// Injects deserialized chat history into the agent's chat history for the live session.
   /// </summary>
   private void InjectMessagesIntoSession(IList<ChatMessage> messages)
   {
      var provider = (_agent as ChatClientAgent)?.ChatHistoryProvider;

      if (provider is Agents.SummarizingChatHistoryProvider summarizing)
      {
         summarizing.RestoreConversationHistory(messages);
         return;
      }
      if (provider is not InMemoryChatHistoryProvider inMemory) return;

      var history = new List<Microsoft.Extensions.AI.ChatMessage>();
      foreach (var msg in messages)
      {
         var role = msg.IsUser ? Microsoft.Extensions.AI.ChatRole.User : Microsoft.Extensions.AI.ChatRole.Assistant;
         history.Add(new Microsoft.Extensions.AI.ChatMessage(role, msg.Content));
      }
      inMemory.SetMessages(_session!, history);
   }

   /// <summary>
   /// Sends a message to the AI assistant and captures the response
   /// </summary>
   /// <param name="userMessage">The user's message</param>
   /// <param name="cancellationToken">Optional cancellation token to stop the agent from thinking</param>
   public async Task SendMessageAsync(string userMessage, CancellationToken cancellationToken = default)
   {
      await SendMessageAsync(userMessage, enableStreaming: false, cancellationToken);
   }

   /// <summary>
   /// Sends a message to the AI assistant and captures the response
   /// </summary>
   /// <param name="userMessage">The user's message</param>
   /// <param name="enableStreaming">Whether to enable streaming responses</param>
   /// <param name="cancellationToken">Optional cancellation token to stop the agent from thinking</param>
   public async Task SendMessageAsync(string userMessage, bool enableStreaming, CancellationToken cancellationToken = default)
   {
      await SendMessageAsync(userMessage, attachments: null, enableStreaming, cancellationToken);
   }

   /// <summary>
   /// Sends a message with optional attachments to the AI assistant.
   /// If attachments are present, a multimodal ChatMessage is sent to the agent;
   /// otherwise, a plain text message is sent.
   /// </summary>
   public async Task SendMessageAsync(string userMessage, IList<AttachedFile>? attachments, bool enableStreaming, CancellationToken cancellationToken = default)
   {
      if ((userMessage == null || userMessage == string.Empty) && (attachments == null || attachments.Count == 0))
      {
         return;
      }

      if (_session == null)
      {
         await InitializeAsync();
      }

      // Normalize null content
      userMessage = userMessage ?? string.Empty;

      // If attachments exist, list their file names after the user message
      // in the conversation history.
      var attachmentSection = new StringBuilder(userMessage);
      if (attachments != null && attachments.Count > 0)
      {
         if (attachmentSection.Length > 0)
            attachmentSection.AppendLine();

         foreach (var file in attachments)
         {
            attachmentSection.Append($"\n--- Attachment: {file.FileName}");
         }
      }

      var pairedId = _messageIdCounter;

      // Track conversation history BEFORE starting the LLM session.
      var userMsg = new ChatMessage
      {
         Id = _messageIdCounter++,
         Content = attachmentSection.ToString().Trim(),
         IsUser = true,
         Timestamp = DateTime.UtcNow
      };
      _conversationHistory.Add(userMsg);
      OnMessageReceived(userMsg);

      if (string.IsNullOrWhiteSpace(_consumptionFeatureName))
      {
         var noFeatureMsg = new ChatMessage
         {
            Id = pairedId,
            Content = "Token consumption is not available for this application.",
            IsUser = false,
            Timestamp = DateTime.UtcNow
         };
         _conversationHistory.Add(noFeatureMsg);
         if (enableStreaming)
            OnStreamingUpdate("Token consumption is not available for this application.");
         else
            OnMessageReceived(noFeatureMsg);
      }
      else if (_quotaExceeded && _isTrackingCosts && (InspectQuota() is not { IsAllowed: true }))
      {
         var quotaMsg = new ChatMessage
         {
            Id = pairedId,
            Content = _quotaLimitStr,
            IsUser = false,
            Timestamp = DateTime.UtcNow
         };
         _conversationHistory.Add(quotaMsg);
         if (enableStreaming)
            OnStreamingUpdate(_quotaLimitStr);
         else
            OnMessageReceived(quotaMsg);
      }
      else if (enableStreaming)
      {
         OnAttachmentsChanged?.Invoke(attachments);
         try
         {
            await SendMessageStreamingAsync(userMessage ?? string.Empty, attachments, pairedId, cancellationToken);
         }
         finally
         {
            OnAttachmentsChanged?.Invoke(null);
         }
      }
      else
      {
         OnAttachmentsChanged?.Invoke(attachments);
         try
         {
            await SendMessageNonStreamingAsync(userMessage ?? string.Empty, attachments, pairedId, cancellationToken);
         }
         finally
         {
            OnAttachmentsChanged?.Invoke(null);
         }
      }
   }

   private async Task SendMessageNonStreamingAsync(string userMessage, IList<AttachedFile>? attachments, int pairedId, CancellationToken cancellationToken)
   {

      // Build the message — multimodal (with attachments) or plain text
      AgentResponse? response;
      if (attachments != null && attachments.Count > 0)
      {
         var multimodalMessage = BuildMultimodalMessage(userMessage, attachments);
         response = await _agent.RunAsync(multimodalMessage, _session, cancellationToken: cancellationToken);
      }
      else
      {
         response = await _agent.RunAsync(userMessage, _session, cancellationToken: cancellationToken);
      }
      var responseText = response?.ToString() ?? string.Empty;

      var assistantMsg = new ChatMessage
      {
         Id = pairedId,
         Content = responseText,
         IsUser = false,
         Timestamp = DateTime.UtcNow
      };
      _conversationHistory.Add(assistantMsg);
      OnMessageReceived(assistantMsg);
   }

   private async Task SendMessageStreamingAsync(string userMessage, IList<AttachedFile>? attachments, int pairedId, CancellationToken cancellationToken)
   {
      string accumulated = string.Empty;

      // Accumulate token counts and cost across all tool-call iterations
      long totalInput = 0;
      long totalCached = 0;
      long totalOutput = 0;

      var trackConsumption = string.Equals(ConfigurationManagerClass.ReadConfiguration(Constants.TrackConsumptionConfigurationKey),
                            "true",
                            StringComparison.OrdinalIgnoreCase);

      var usageHandler = new EventHandler<TokenUsageReportedEventArgs>((_, e) =>
      {
         Interlocked.Add(ref totalInput, e.InputTokens);
         Interlocked.Add(ref totalCached, e.CachedInputTokens);
         Interlocked.Add(ref totalOutput, e.OutputTokens);
      });
      TokenTrackingChatClient.TokenUsageReported += usageHandler;

      try
      {
         System.Collections.Generic.IAsyncEnumerable<AgentResponseUpdate> stream;
         if (attachments != null && attachments.Count > 0)
         {
            var multimodalMessage = BuildMultimodalMessage(userMessage, attachments);
            stream = _agent.RunStreamingAsync(multimodalMessage, _session, cancellationToken: cancellationToken);
         }
         else
         {
            stream = _agent.RunStreamingAsync(userMessage, _session, cancellationToken: cancellationToken);
         }

         await foreach (var current in stream)
         {
            if (current?.Contents != null)
            {
               // Emit tool call events as the LLM invokes functions during the turn.
               foreach (var content in current.Contents)
               {
                  if (content is Microsoft.Extensions.AI.FunctionCallContent call)
                  {
                     var inputSummary = SummarizeArguments(call.Arguments, _isTrackingCosts);
                     OnToolCallStarted(call.CallId ?? string.Empty, call.Name ?? string.Empty, inputSummary);
                  }
                  else if (content is Microsoft.Extensions.AI.FunctionResultContent result)
                  {
                     string? outputSummary = null;
                     bool isSuccess;
                     string? errorMessage;

                     if (result.Exception != null)
                     {
                        isSuccess = false;
                        errorMessage = result.Exception.Message;
                     }
                     else if (result.Result is Welvidex.AIAssistant.Core.Models.ToolResult typed)
                     {
                        isSuccess = string.Equals(typed.Status, ToolStatus.Ok, StringComparison.Ordinal);
                        outputSummary = isSuccess ? null : typed.Error;
                        errorMessage = isSuccess ? null : typed.Error;
                     }
                     else
                     {
                        isSuccess = true;
                        outputSummary = SummarizeOutput(result.Result?.ToString(), _isTrackingCosts);
                        errorMessage = null;
                     }

                     OnToolCallCompleted(result.CallId ?? string.Empty, outputSummary, isSuccess, errorMessage);
                  }
               }
            }

            var responseText = current?.ToString();
            if (!string.IsNullOrEmpty(responseText))
            {
               accumulated += responseText;
               OnStreamingUpdate(responseText);
            }
         }
      }
      catch (System.OperationCanceledException) when (cancellationToken.IsCancellationRequested)
      {
         // Save partial content as an assistant message before re-throwing.
         if (!string.IsNullOrEmpty(accumulated))
         {
            var partialMsg = new ChatMessage
            {
               Id = pairedId,
               Content = accumulated,
               IsUser = false,
               Timestamp = DateTime.UtcNow
            };
            _conversationHistory.Add(partialMsg);
         }
         throw;
      }
      finally
      {
         TokenTrackingChatClient.TokenUsageReported -= usageHandler;
      }

      // Save complete message
      var assistantMsg = new ChatMessage
      {
         Id = pairedId,
         Content = accumulated,
         IsUser = false,
         Timestamp = DateTime.UtcNow
      };
      _conversationHistory.Add(assistantMsg);

      if (trackConsumption && (totalInput > 0 || totalOutput > 0))
      {
         MessageCostReported?.Invoke(this, new MessageCostEventArgs(totalInput, totalCached, totalOutput));
      }

      if (totalInput > 0 || totalOutput > 0)
      {
         TrackTokenConsumption(totalInput, totalOutput, totalCached);
      }
   }

   /// <summary>
   /// Builds a multimodal user message from the text and the attachments.
   /// Images and data files are added as binary content, other files as
   /// labelled text.
   /// </summary>
   private static Microsoft.Extensions.AI.ChatMessage BuildMultimodalMessage(string userMessage, IList<AttachedFile> attachments)
   {
      var contents = new List<AIContent>();

      if (!string.IsNullOrEmpty(userMessage))
      {
         contents.Add(new TextContent(userMessage));
      }

      foreach (var att in attachments)
      {
         var attachmentLabel = string.IsNullOrWhiteSpace(att.SourcePath)
            ? $"\n--- Attachment: {att.FileName} (MIME: {att.MediaType}) ---\nContent:\n{att.ExtractedText}\n----------------------\n"
            : $"\n--- Attachment: {att.FileName} (MIME: {att.MediaType}) ---\nPath: {att.SourcePath}\n----------------------\n";

         if (att.IsImage)
         {
            contents.Add(new TextContent(attachmentLabel));
            contents.Add(new DataContent(att.Data!, att.MediaType!));
            if (att.HasExtractedText)
            {
               contents.Add(new TextContent($"Extracted text:\n{att.ExtractedText}\n"));
            }
         }
         else if (att.HasExtractedText)
         {
            contents.Add(new TextContent(attachmentLabel + $"Content:\n{att.ExtractedText}\n"));
         }
         else if (att.IsDataContent && att.Data != null && att.Data.Length > 0)
         {
            contents.Add(new TextContent(attachmentLabel));
            contents.Add(new DataContent(att.Data, att.MediaType ?? "application/octet-stream"));
         }
         else if (att.Data != null && att.Data.Length > 0)
         {
            contents.Add(new TextContent(attachmentLabel + $"(Extracted text unavailable for this type; BinaryContent: {att.Data.Length} bytes)\n"));
         }
      }
      return new Microsoft.Extensions.AI.ChatMessage(ChatRole.User, contents);
   }

   /// <summary>
   /// Clears the conversation history and restarts the session.
   /// </summary>
   public async Task ClearHistoryAsync()
   {
      _conversationHistory.Clear();
      _messageIdCounter = 0;
      _session = await _agent.CreateSessionAsync();
   }

   protected virtual void OnMessageReceived(ChatMessage message)
   {
      MessageReceived?.Invoke(this, message);
   }

   protected virtual void OnStreamingUpdate(string content)
   {
      StreamingUpdate?.Invoke(this, content);
   }

   protected virtual void OnToolCallStarted(string callId, string toolName, string inputSummary)
   {
      ToolCallStarted?.Invoke(this, new ToolCallStartedEventArgs(callId, toolName, inputSummary));
   }

   protected virtual void OnToolCallCompleted(string callId, string? outputSummary, bool isSuccess, string? errorMessage = null)
   {
      ToolCallCompleted?.Invoke(this, new ToolCallCompletedEventArgs(callId, outputSummary, isSuccess, errorMessage));
   }

   private static string SummarizeArguments(IDictionary<string, object?>? arguments, bool verbose = false)
   {
      if (arguments == null || arguments.Count == 0) return "(no arguments)";

      var parts = arguments.Select(kvp =>
      {
         var value = kvp.Value switch
         {
            null => "null",
            string s => verbose ? Sanitize(s) : SanitizeAndTruncate(s, 80),
            _ => verbose ? Sanitize(kvp.Value?.ToString() ?? string.Empty) : SanitizeAndTruncate(kvp.Value?.ToString() ?? string.Empty, 80)
         };
         return $"{kvp.Key}={value}";
      });

      var result = string.Join(", ", parts);
      if (!verbose && result.Length > 200)
         result = result[..200] + "…";
      return result;
   }

   private static string SummarizeOutput(string? output, bool verbose = false)
   {
      if (string.IsNullOrWhiteSpace(output)) return "(no output)";
      output = verbose ? Sanitize(output) : SanitizeAndTruncate(output, 300);
      return output;
   }

   private static string Sanitize(string value)
   {
      return value.Replace("ø", "o");
   }

   private static string SanitizeAndTruncate(string value, int maxLength)
   {
      value = value.Replace("ø", "o");
      return value.Length > maxLength ? value[..maxLength] + "…" : value;
   }

   /// <summary>
   /// Releases resources used by the service.
   /// </summary>
   public void Dispose()
   {
      // Nothing to dispose with LLM library yet.
      _session = null;
   }

   public ConsumptionResult? InspectQuota()
   {
      if (string.IsNullOrWhiteSpace(_consumptionFeatureName))
         return null;
      return _consumptionService?.InspectQuota(_consumptionFeatureName, "token");
   }

   /// <summary>
   /// Records a single message's token usage and fires a <see cref="QuotaExceeded"/>
   /// event when the quota is exceeded or the consumption could not be recorded.
   /// </summary>
   private void TrackTokenConsumption(long inputTokens, long outputTokens, long cachedTokens)
   {
      if (_consumptionService is null)
         return;
      if (string.IsNullOrWhiteSpace(_consumptionFeatureName))
         return;

      var result = _consumptionService.TokenConsumption(
         _consumptionFeatureName,
         inputTokens,
         outputTokens,
         cachedTokens);

      if (result is null)
      {
         _quotaExceeded = true;
         QuotaExceeded?.Invoke(this, new ConsumptionResult(1.0, 1.0, -1));
      }
      else if (!result.IsAllowed)
      {
         _quotaExceeded = true;
         QuotaExceeded?.Invoke(this, result);
      }
      else
      {
         _quotaExceeded = false;
      }
   }

   private const int AudioTokensPerSecond = 100;

   /// <summary>
   /// Transcribes audio to text using the configured OpenAI AudioClient.
   /// </summary>
   /// <param name="audioStream">A stream containing 16kHz 16-bit mono PCM audio (WAV format with header).</param>
   /// <param name="fileName">The file name to report for transcription hints (default: "audio.wav").</param>
   /// <returns>The transcribed text, or empty string if no client is configured.</returns>
   public async Task<string> TranscribeAudioAsync(Stream audioStream, string fileName = "audio.wav")
   {
      if (_audioClient == null || audioStream == null)
         return string.Empty;

      // Estimate audio duration from stream size (16kHz 16-bit mono PCM, 44-byte WAV header)
      var audioDurationSeconds = Math.Max(0L, audioStream.Length - 44L) / 32_000.0;

      var result = await _audioClient.TranscribeAudioAsync(audioStream, fileName);
      var transcribedText = result.Value.Text ?? string.Empty;

      // Calculate and report STT cost from the OpenAI TokenUsage section.
      if (string.Equals(ConfigurationManagerClass.ReadConfiguration(Constants.TrackConsumptionConfigurationKey),
         "true", StringComparison.OrdinalIgnoreCase) && audioDurationSeconds > 0)
      {
         long rawInputTokens  = 0L;
         long rawOutputTokens = 0L;
         long cachedTokens    = 0L;

         try
         {
            var response = result.GetRawResponse();
            using var doc = JsonDocument.Parse(response.Content.ToString(), default);
            var root = doc.RootElement;

            if (root.TryGetProperty("usage", out var usage))
            {
               if (usage.TryGetProperty("prompt_tokens", out var promptTokens))
                  rawInputTokens = promptTokens.GetInt64();

               if (usage.TryGetProperty("prompt_tokens_details", out var promptDetails))
               {
                  if (promptDetails.TryGetProperty("audio_tokens", out var audioTokens))
                     rawInputTokens = audioTokens.GetInt64();
                  if (promptDetails.TryGetProperty("cached_tokens", out var cached))
                     cachedTokens = cached.GetInt64();
               }

               if (usage.TryGetProperty("completion_tokens", out var completionTokens))
                  rawOutputTokens = completionTokens.GetInt64();
            }
         }
         catch
         {
            rawInputTokens  = (long)(audioDurationSeconds * AudioTokensPerSecond);
            rawOutputTokens = (long)(transcribedText.Length * 0.75);
         }

         TokenConsumptionMetrics.RecordSttUsage(audioDurationSeconds, Guid.NewGuid().ToString(), "speech-to-text");

         SttCostReported?.Invoke(this, new Core.Models.SttCostEventArgs(cachedTokens, rawInputTokens, rawOutputTokens, audioDurationSeconds));
      }

      return transcribedText;
   }
}
