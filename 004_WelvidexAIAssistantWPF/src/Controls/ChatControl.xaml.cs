/*
 * Shows a chat with the assistant and joins it to the agent services. The constructor starts
 * building the assistant without waiting and keeps the task in _ready. Every action that needs the
 * service awaits _ready first. Service and sub-agent events arrive on any thread and are
 * marshalled through OnUi. Each user message creates a question bubble and an _answer bubble, and
 * streamed text, tool steps and costs then update _answer. After each send the service history is
 * copied into a StoredConversation and saved, and the history panel is rebuilt as groups by local
 * day.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Agents.AI;
using Microsoft.Win32;
using Welvidex.AIAssistant.Core.Agents;
using Welvidex.AIAssistant.Core.API;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.Core.Services;
using Welvidex.AIAssistant.Core.Tools;
using Welvidex.AIAssistant.Core.Utilities;
using Welvidex.AIAssistant.Translations;
using Welvidex.AIAssistant.WPF.ViewModels;
using WelvidexAiAssistantManagerNet;
using ChatMessage = Welvidex.AIAssistant.Core.Models.ChatMessage;

namespace Welvidex.AIAssistant.WPF.Controls;

/// <summary>
/// The assistant's chat, the element the host places in its window. It creates the agent factory, the agent and
/// the AssistantService from WelvidexAIConfig (filled by ConfigAdapter), keeps the conversations in
/// ConversationStorageService, and joins the view models and dialogs to them: messages with their tool steps,
/// costs and charts, attachments, dictation, the history list, search and settings.
/// </summary>
public partial class ChatControl : UserControl, INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Every label lookup in TranslateStrings uses this translator id.
    /// </summary>
    private const long TranslatorCore = (long)TranslatorId.eUpdaterCore;

    private readonly ObservableCollection<MessageViewModel> _messages = [];
    private readonly ObservableCollection<AttachmentViewModel> _attachments = [];
    private readonly ObservableCollection<ConversationGroupViewModel> _history = [];
    private readonly ConversationStorageService _storage = new();
    private readonly TokenManagementService _tokenManagement = new(new UserStorageConnectionStore());
    private readonly TextExtractionService _textExtraction = new();
    private readonly string _userId = B2CAzureUserIdHelper.GetAzureUserId();
    private IAgentFactory? _agentFactory;
    private AssistantService? _assistantService;
    private SummarizingChatHistoryProvider? _historyProvider;
    /// <summary>
    /// Starts completed and is replaced each time the assistant is rebuilt. A click made during
    /// creation therefore waits for it instead of finding no service.
    /// </summary>
    private Task _ready = Task.CompletedTask;
    /// <summary>
    /// Null until the first save of a new chat or until a stored conversation is opened.
    /// SaveConversation creates it on demand.
    /// </summary>
    private StoredConversation? _conversation;
    /// <summary>
    /// The assistant bubble that streaming, tool and cost events write into. Events that arrive
    /// while it is null are dropped.
    /// </summary>
    private MessageViewModel? _answer;
    /// <summary>
    /// Captured at send time and attached to the user bubble when the service echoes the user
    /// message back.
    /// </summary>
    private List<BitmapImage> _questionImages = [];
    /// <summary>
    /// Non-null only while a send is running. It drives SendText and SendGlyph and blocks Enter and
    /// conversation switching.
    /// </summary>
    private CancellationTokenSource? _sending;
    private MicrophoneRecorder? _recorder;
    private bool _disposed;

    private string _newChatText = "New chat";
    private string _historyText = "Chat history";
    private string _searchText = "Search chats";
    private string _settingsText = "Settings";
    private string _attachText = "Attach files";
    private string _microphoneText = "Dictate";
    private string _sendText = "Send";
    private string _stopText = "Stop";
    private string _placeholderText = "Ask Hesiod...";
    private string _quotaLimitText = "Limit reached";

    public string NewChatText => _newChatText;
    public string HistoryText => _historyText;
    public string SearchText => _searchText;
    public string SettingsText => _settingsText;
    public string AttachText => _attachText;
    public string MicrophoneText => _microphoneText;
    /// <summary>
    /// The same button means Stop while sending, so SendAsync raises PropertyChanged for this and
    /// SendGlyph each time _sending changes.
    /// </summary>
    public string SendText => _sending == null ? _sendText : _stopText;
    public string SendGlyph => _sending == null ? "\uE724" : "\uE71A";
    public string PlaceholderText => _placeholderText;

    public event PropertyChangedEventHandler? PropertyChanged;

    public ChatControl()
    {
        InitializeComponent();
        Root.DataContext = this;
        MessagesItemsControl.ItemsSource = _messages;
        AttachmentsItemsControl.ItemsSource = _attachments;
        HistoryItemsControl.ItemsSource = _history;
        // Scrolls on every add and on Clear, so the newest bubble stays in view.
        _messages.CollectionChanged += (_, _) => MessagesScrollViewer.ScrollToEnd();

        TranslateStrings();
        Translator.OnLanguageChanged += OnLanguageChanged;
        // Re-read after the settings dialog, which can switch the assistant on or off.
        InputPanel.IsEnabled = new AssistantEnabledStore().IsEnabled();
        RefreshHistory();
        _tokenManagement.Start(_userId);
        // Not awaited, so the constructor returns before any agent exists.
        _ready = CreateAssistantAsync();
    }

    /// <summary>Switches the assistant's display language (a Windows language id); false when the id names no language.</summary>
    public bool RefreshLanguage(int languageCode) => Dispatcher.Invoke(() => Translator.SetLanguage(languageCode));

    public void Dispose()
    {
        // Repeated calls do nothing.
        if (_disposed) return;
        _disposed = true;
        // Cancelling lets the running SendAsync finish through its finally block, which disposes
        // the token source.
        _sending?.Cancel();
        _recorder?.Dispose();
        _tokenManagement.Stop();
        // Translator's event would otherwise keep a reference to this control.
        Translator.OnLanguageChanged -= OnLanguageChanged;
        ReleaseAssistant();
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        TranslateStrings();
        RefreshHistory();
    }

    private void TranslateStrings()
    {
        Translator.TranslateString("chat.newChat", "New chat", TranslatorCore, ref _newChatText);
        Translator.TranslateString("chat.history", "Chat history", TranslatorCore, ref _historyText);
        Translator.TranslateString("search.title", "Search chats", TranslatorCore, ref _searchText);
        Translator.TranslateString(nameof(Strings_en_GB.settingsSettings), Strings_en_GB.settingsSettings, TranslatorCore, ref _settingsText);
        Translator.TranslateString("chat.attach", "Attach files", TranslatorCore, ref _attachText);
        Translator.TranslateString("chat.microphone", "Dictate", TranslatorCore, ref _microphoneText);
        Translator.TranslateString("chat.send", "Send", TranslatorCore, ref _sendText);
        Translator.TranslateString("chat.stop", "Stop", TranslatorCore, ref _stopText);
        Translator.TranslateString("chat.placeholder", "Ask Hesiod...", TranslatorCore, ref _placeholderText);
        Translator.TranslateString(nameof(Strings_en_GB.settingsın_limit), Strings_en_GB.settingsın_limit, TranslatorCore, ref _quotaLimitText);
        // An empty property name tells WPF bindings that every property changed, so all label
        // bindings refresh at once.
        OnPropertyChanged(string.Empty);
    }

    // ---- The assistant ----

    /// <summary>
    /// Creates the agent factory (Azure OpenAI when AZURE_OPENAI_ENDPOINT and AZURE_OPENAI_API_KEY are set, else the
    /// proxy), its main agent with the host's tools, agents and skills, and the service, and joins their events.
    /// The open conversation is handed to the new service.
    /// </summary>
    private async Task CreateAssistantAsync()
    {
        try
        {
            // The proxy is chosen unless both the endpoint and the API key are non-empty.
            var agentType = string.IsNullOrEmpty(EnvironmentVariables.GetEndpoint()) || string.IsNullOrEmpty(EnvironmentVariables.GetAPIKey())
                ? AgentTypes.Proxy
                : AgentTypes.AzureOpenAI;
            var factory = AgentFactoryProvider.CreateFactory(agentType);
            var agent = await factory.CreateKnowledgeAgentAsync();
            var service = new AssistantService(agent, factory.GetAudioClient());

            // The old assistant is released only after the new one has been built. A failure above
            // therefore leaves the previous assistant working.
            ReleaseAssistant();
            _agentFactory = factory;
            _assistantService = service;
            // Null when the agent is not a ChatClientAgent or uses another history provider.
            // OpenConversationAsync then skips the memory step, and the settings dialog receives
            // null.
            _historyProvider = (agent as ChatClientAgent)?.ChatHistoryProvider as SummarizingChatHistoryProvider;
            JoinAssistant(true);
            // Dictation is hidden when the factory offers no audio client.
            MicrophoneButton.Visibility = service.AudioClient is null ? Visibility.Collapsed : Visibility.Visible;

            // On a rebuild, the open conversation is replayed so the new service continues it.
            if (_conversation?.Messages.Count > 0)
                await service.RestoreHistoryAsync(_conversation.Messages);
        }
        catch (Exception ex)
        {
            // Errors become a chat message, so _ready completes instead of faulting, and awaiting
            // it never throws a creation error.
            AddSystemMessage(ex.Message);
        }
    }

    private void ReleaseAssistant()
    {
        // Must run before the fields are cleared, since JoinAssistant reads _assistantService and
        // _agentFactory.
        JoinAssistant(false);
        _assistantService?.Dispose();
        _assistantService = null;
        _agentFactory = null;
        _historyProvider = null;
    }

    /// <summary>Subscribes to (or leaves) the events of the service and of the factory's sub-agents.</summary>
    private void JoinAssistant(bool join)
    {
        if (_assistantService is { } service)
        {
            if (join)
            {
                service.MessageReceived += OnMessageReceived;
                service.StreamingUpdate += OnStreamingUpdate;
                service.ToolCallStarted += OnToolCallStarted;
                service.ToolCallCompleted += OnToolCallCompleted;
                service.MessageCostReported += OnMessageCostReported;
                service.SttCostReported += OnSttCostReported;
                service.QuotaExceeded += OnQuotaExceeded;
            }
            else
            {
                service.MessageReceived -= OnMessageReceived;
                service.StreamingUpdate -= OnStreamingUpdate;
                service.ToolCallStarted -= OnToolCallStarted;
                service.ToolCallCompleted -= OnToolCallCompleted;
                service.MessageCostReported -= OnMessageCostReported;
                service.SttCostReported -= OnSttCostReported;
                service.QuotaExceeded -= OnQuotaExceeded;
            }
        }

        // The orchestrating factories report their sub-agents' tool calls and take each turn's attachments.
        switch (_agentFactory)
        {
            // The "when join" cases come before the plain type cases, so joining matches them, and
            // leaving falls through to the next case of the same type.
            case ProxyAgentFactory proxy when join:
                proxy.SubAgentToolCallStarted += OnToolCallStarted;
                proxy.SubAgentToolCallCompleted += OnToolCallCompleted;
                // JoinAssistant(true) is called only right after _assistantService has been
                // assigned.
                _assistantService!.OnAttachmentsChanged = proxy.SetCurrentAttachments;
                break;
            case ProxyAgentFactory proxy:
                proxy.SubAgentToolCallStarted -= OnToolCallStarted;
                proxy.SubAgentToolCallCompleted -= OnToolCallCompleted;
                break;
            case AzureOpenAIAgentFactory azure when join:
                azure.SubAgentToolCallStarted += OnToolCallStarted;
                azure.SubAgentToolCallCompleted += OnToolCallCompleted;
                _assistantService!.OnAttachmentsChanged = azure.SetCurrentAttachments;
                break;
            case AzureOpenAIAgentFactory azure:
                azure.SubAgentToolCallStarted -= OnToolCallStarted;
                azure.SubAgentToolCallCompleted -= OnToolCallCompleted;
                break;
        }
    }

    /// <summary>Runs on the control's thread: tools and sub-agents report from the thread pool.</summary>
    private void OnUi(Action action)
    {
        // Queued actions run in the order they were posted, so streamed chunks keep their order.
        if (Dispatcher.CheckAccess()) action();
        else Dispatcher.BeginInvoke(action);
    }

    private void OnMessageReceived(object? sender, ChatMessage message) => OnUi(() =>
    {
        // A user message creates two bubbles with the same Id: the question, and a waiting answer
        // that later events fill.
        if (message.IsUser)
        {
            var question = new MessageViewModel { Id = message.Id, Content = message.Content, IsUser = true, Alignment = HorizontalAlignment.Right };
            foreach (var image in _questionImages) question.ImageSources.Add(image);
            _messages.Add(question);
            _answer = new MessageViewModel { Id = message.Id, IsWaiting = true, Alignment = HorizontalAlignment.Left };
            _answer.StartRotatingStatus();
            _messages.Add(_answer);
        }
        else if (_answer != null)
        {
            // The complete message replaces any text that streaming has already built up.
            _answer.IsWaiting = false;
            _answer.Content = message.Content;
        }
    });

    private void OnStreamingUpdate(object? sender, string text) => OnUi(() =>
    {
        if (_answer == null) return;
        _answer.IsWaiting = false;
        // Chunks are appended, and the scroll is repeated because growing content does not change
        // the collection.
        _answer.Content += text;
        MessagesScrollViewer.ScrollToEnd();
    });

    private void OnToolCallStarted(object? sender, ToolCallStartedEventArgs e) => OnUi(() =>
    {
        if (_answer == null) return;
        var verbose = WelvidexAIConfig.Instance.ToolsVerbose;
        // The verbose setting is read at each call, so a change in settings applies to the next
        // tool step.
        _answer.ToolSteps.Add(new ToolStepViewModel(e.CallId, e.ToolName, e.InputSummary, isVerbose: verbose));
        _answer.HasToolSteps = true;
        _answer.IsToolContainerVerbose = verbose;
        _answer.IsToolContainerExpanded = true;
    });

    private void OnToolCallCompleted(object? sender, ToolCallCompletedEventArgs e) => OnUi(() =>
    {
        // Steps are matched by CallId on the current answer only. Completions for unknown calls
        // are ignored.
        var step = _answer?.ToolSteps.LastOrDefault(s => s.CallId == e.CallId);
        if (step == null) return;
        step.OutputSummary = e.OutputSummary;
        step.ErrorMessage = e.ErrorMessage;
        // Measured on the UI thread, so the duration includes any delay in dispatching the events.
        step.Duration = DateTime.Now - step.StartTime;
        step.State = e.IsSuccess ? ToolStepState.Success : ToolStepState.Failed;
    });

    private void OnMessageCostReported(object? sender, MessageCostEventArgs e) => OnUi(() =>
    {
        // Costs are shown only when the CostsDebug setting is on.
        if (_answer != null && WelvidexAIConfig.Instance.CostsDebug)
            _answer.CostInfoText = e.CostDisplayText;
    });

    private void OnSttCostReported(object? sender, SttCostEventArgs e) => OnUi(() =>
    {
        if (WelvidexAIConfig.Instance.CostsDebug)
            AddSystemMessage(e.CostDisplayText);
    });

    private void OnQuotaExceeded(object? sender, ConsumptionResult e) => OnUi(() => AddSystemMessage(_quotaLimitText));

    /// <summary>
    /// Goes through OnUi, so background callbacks and catch blocks can call it directly.
    /// </summary>
    private void AddSystemMessage(string text)
        => OnUi(() => _messages.Add(new MessageViewModel { Content = text, IsSystemMessage = true, Alignment = HorizontalAlignment.Center }));

    // ---- Sending ----

    private async void SendButton_Click(object sender, RoutedEventArgs e)
    {
        // While sending, the button cancels instead. SendAsync sees the cancellation as
        // OperationCanceledException.
        if (_sending != null) _sending.Cancel();
        else await SendAsync();
    }

    private async void InputTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Enter sends, while Shift+Enter is passed on and inserts a new line. During a send, Enter
        // is swallowed and does nothing.
        if (e.Key != Key.Enter || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) return;
        e.Handled = true;
        if (_sending == null) await SendAsync();
    }

    private void InputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        => PlaceholderBlock.Visibility = InputTextBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Sends the typed text and the attachments, streams the answer in, and saves the conversation.</summary>
    private async Task SendAsync()
    {
        // A message with only attachments and no text is still sent.
        var text = InputTextBox.Text.Trim();
        var files = _attachments.Select(a => a.AttachedFile).ToList();
        if (text.Length == 0 && files.Count == 0) return;
        // If assistant creation failed, the service is null and the typed text and attachments
        // stay in place.
        await _ready;
        if (_assistantService is not { } service) return;

        // Images are taken before the attachment list is cleared. Only loaded BitmapImage previews
        // are kept.
        _questionImages = _attachments.Where(a => a.IsImage).Select(a => a.ImageFull).OfType<BitmapImage>().ToList();
        InputTextBox.Clear();
        _attachments.Clear();
        _sending = new CancellationTokenSource();
        OnPropertyChanged(nameof(SendText));
        OnPropertyChanged(nameof(SendGlyph));
        try
        {
            await service.SendMessageAsync(text, files, enableStreaming: true, _sending.Token);
        }
        catch (OperationCanceledException)
        {
            // Stopped by the user: the partial answer stays.
        }
        catch (Exception ex)
        {
            AddSystemMessage(ex.Message);
        }
        finally
        {
            // Runs after success, error or cancel, so the bubble always stops spinning and
            // collapses its tool list.
            if (_answer != null)
            {
                _answer.IsWaiting = false;
                _answer.StopRotatingStatus();
                _answer.IsToolContainerExpanded = false;
            }
            _sending.Dispose();
            _sending = null;
            OnPropertyChanged(nameof(SendText));
            OnPropertyChanged(nameof(SendGlyph));
            // Saved even after a cancel, so a partial answer is kept in the stored conversation.
            SaveConversation(service);
        }
    }

    private void SaveConversation(AssistantService service)
    {
        // Nothing is written when the service holds no history.
        if (service.ConversationHistory.Count == 0) return;
        if (_conversation == null)
        {
            var question = service.ConversationHistory.FirstOrDefault(m => m.IsUser)?.Content ?? string.Empty;
            // The title is the first line of the first user message. A line of 75 characters
            // becomes its first 60 characters plus "...". With no user message the title is empty.
            var title = question.Split('\n')[0].Trim();
            _conversation = new StoredConversation
            {
                Id = Guid.NewGuid().ToString("N"),
                Title = title.Length > 60 ? title[..60] + "..." : title,
                CreatedAt = DateTime.UtcNow
            };
        }
        // Every save replaces the stored messages with the whole service history.
        _conversation.Messages = service.ConversationHistory.ToList();
        _conversation.LastMessageAt = DateTime.UtcNow;
        _storage.Save(_conversation);
        RefreshHistory();
    }

    private void Feedback_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not ToggleButton { DataContext: MessageViewModel message } button) return;
        // The toggle has already flipped its own state. A Like click clears the dislike and any
        // other click clears the like, so the two never stay on together.
        if (Equals(button.Tag, "Like")) message.IsDisliked = false;
        else message.IsLiked = false;
        message.IsFeedbackSubmitted = message.IsLiked || message.IsDisliked;

        // The question and the answer share an Id, so the !IsUser filter finds the answer.
        var stored = _conversation?.Messages.LastOrDefault(m => !m.IsUser && m.Id == message.Id);
        if (stored == null) return;
        stored.IsLiked = message.IsLiked;
        stored.IsDisliked = message.IsDisliked;
        stored.IsFeedbackSubmitted = message.IsFeedbackSubmitted;
        _storage.Save(_conversation!);
    }

    // ---- Attachments and dictation ----

    private void AttachButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog { Multiselect = true };
        if (dialog.ShowDialog(Window.GetWindow(this)) != true) return;
        foreach (var path in dialog.FileNames)
        {
            try
            {
                // Each file is read separately. A failing file is reported, and the remaining
                // files are still attached.
                _attachments.Add(new AttachmentViewModel { FileName = Path.GetFileName(path), AttachedFile = ReadAttachment(path) });
            }
            catch (Exception ex)
            {
                AddSystemMessage($"{Path.GetFileName(path)}: {ex.Message}");
            }
        }
    }

    private AttachedFile ReadAttachment(string path)
    {
        var data = File.ReadAllBytes(path);
        var extension = Path.GetExtension(path).ToLowerInvariant();
        // Images are recognised by extension only. Every other file goes to text extraction.
        var imageType = extension switch
        {
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".gif" => "image/gif",
            ".bmp" => "image/bmp",
            ".webp" => "image/webp",
            _ => null
        };
        var text = imageType == null ? _textExtraction.ExtractText(data, extension) : null;
        return new AttachedFile
        {
            FileName = Path.GetFileName(path),
            SourcePath = path,
            MediaType = imageType ?? (extension == ".pdf" ? "application/pdf" : text != null ? "text/plain" : "application/octet-stream"),
            Data = data,
            ExtractedText = text
        };
    }

    private void RemoveAttachment_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: AttachmentViewModel attachment })
            _attachments.Remove(attachment);
    }

    /// <summary>The first click starts recording the microphone, the second transcribes it into the input box.</summary>
    private async void MicrophoneButton_Click(object sender, RoutedEventArgs e)
    {
        // A null _recorder means no recording is running, so this click starts one.
        if (_recorder == null)
        {
            try
            {
                _recorder = new MicrophoneRecorder();
                _recorder.Start();
            }
            catch (Exception ex)
            {
                // A recorder that failed to start is disposed, and the toggle is unchecked so the
                // next click tries again.
                _recorder?.Dispose();
                _recorder = null;
                MicrophoneButton.IsChecked = false;
                AddSystemMessage(ex.Message);
            }
            return;
        }

        // The recorder is moved into a local and the field cleared before any await. The button is
        // also disabled until transcription ends.
        using var recorder = _recorder;
        _recorder = null;
        MicrophoneButton.IsChecked = false;
        MicrophoneButton.IsEnabled = false;
        try
        {
            using var audio = recorder.Stop();
            await _ready;
            var text = _assistantService == null ? string.Empty : await _assistantService.TranscribeAudioAsync(audio);
            // Dictated text is appended after a space to anything already typed.
            if (text.Length > 0)
                InputTextBox.Text = InputTextBox.Text.Length == 0 ? text : $"{InputTextBox.Text} {text}";
        }
        catch (Exception ex)
        {
            AddSystemMessage(ex.Message);
        }
        finally
        {
            MicrophoneButton.IsEnabled = true;
        }
    }

    // ---- Conversations: history, search, new chat ----

    private void RefreshHistory()
    {
        _history.Clear();
        // Summaries are grouped by their local calendar date. GroupBy keeps the order in which
        // GetAllSummaries returns them.
        foreach (var day in _storage.GetAllSummaries().GroupBy(s => s.LastMessageAt.ToLocalTime().Date))
        {
            // The group header is the long date in the UI culture.
            var group = new ConversationGroupViewModel { GroupName = day.Key.ToString("D", CultureInfo.CurrentUICulture) };
            foreach (var summary in day)
            {
                group.Conversations.Add(new ConversationItemViewModel
                {
                    Id = summary.Id,
                    Title = summary.Title,
                    LastMessageAt = summary.LastMessageAt.ToLocalTime(),
                    IsActive = summary.Id == _conversation?.Id
                });
            }
            _history.Add(group);
        }
    }

    private void HistoryButton_Click(object sender, RoutedEventArgs e)
        => HistoryPanel.Visibility = HistoryButton.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;

    private async void NewChatButton_Click(object sender, RoutedEventArgs e) => await OpenConversationAsync(null);

    private async void ConversationItem_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: ConversationItemViewModel item })
            await OpenConversationAsync(item.Id);
    }

    /// <summary>
    /// Opens a stored conversation (null: a new one). The conversation that is left goes into the user's memory;
    /// the opened one is shown and handed to the assistant as its history.
    /// </summary>
    private async Task OpenConversationAsync(string? conversationId)
    {
        // Switching is refused while a send is running.
        if (_sending != null) return;
        try
        {
            await _ready;
            // Loading happens before any state changes, so a load failure leaves the current chat
            // shown.
            var conversation = conversationId == null ? null : _storage.Load(conversationId);
            if (_historyProvider != null)
                _ = _historyProvider.RunCheckpointOnSnapshotAsync(_historyProvider.SnapshotAndClearForNewChat());

            _conversation = conversation;
            _answer = null;
            _messages.Clear();
            if (_assistantService != null)
            {
                // A conversation with messages is replayed into the service. A new or empty one
                // clears the service history.
                if (conversation?.Messages.Count > 0) await _assistantService.RestoreHistoryAsync(conversation.Messages);
                else await _assistantService.ClearHistoryAsync();
            }
            // Rebuilt bubbles carry only text and feedback: no images, tool steps or cost lines.
            foreach (var message in conversation?.Messages ?? [])
            {
                _messages.Add(new MessageViewModel
                {
                    Id = message.Id,
                    Content = message.Content,
                    IsUser = message.IsUser,
                    Alignment = message.IsUser ? HorizontalAlignment.Right : HorizontalAlignment.Left,
                    IsLiked = message.IsLiked,
                    IsDisliked = message.IsDisliked,
                    IsFeedbackSubmitted = message.IsFeedbackSubmitted
                });
            }
            RefreshHistory();
        }
        catch (Exception ex)
        {
            AddSystemMessage(ex.Message);
        }
    }

    private async void SearchButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new SearchChatsDialog(_storage) { Owner = Window.GetWindow(this) };
        if (dialog.ShowDialog() == true && dialog.SelectedConversationId is { } conversationId)
            await OpenConversationAsync(conversationId);
    }

    /// <summary>Opens the settings; skills or storage connections that changed rebuild the assistant, which reads them.</summary>
    private async void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        // OnHistoryDeleted is passed to the dialog, which uses it as its callback.
        var dialog = new SettingsDialog(_storage, _historyProvider, _assistantService, _userId, OnHistoryDeleted) { Owner = Window.GetWindow(this) };
        dialog.ShowDialog();

        if (dialog.AssistantEnabledChanged)
            InputPanel.IsEnabled = new AssistantEnabledStore().IsEnabled();
        if (dialog.SkillsChanged || dialog.ConnectionsChanged)
        {
            // The previous creation is awaited first, so two creations never run at once.
            await _ready;
            _ready = CreateAssistantAsync();
        }
    }

    private void OnHistoryDeleted()
    {
        // Forgetting the open conversation makes the next save create a new one with a new Id.
        _conversation = null;
        _answer = null;
        _messages.Clear();
        RefreshHistory();
    }
}

/// <summary>
/// Shows a message's text, with the charts that it links (![title](chart://{ChartData as JSON})) drawn by ChartControl.
/// </summary>
internal sealed class MessageContentConverter : IValueConverter
{
    /// <summary>
    /// Matches ![title](prefix{json}suffix). The lazy .*? stops at the first "}" followed by the
    /// suffix and ")", and Singleline lets the JSON span lines.
    /// </summary>
    private static readonly Regex ChartLink = new(
        @"!\[[^\]]*\]\(" + Regex.Escape(ChartUrlScheme.Prefix) + @"(\{.*?\})" + Regex.Escape(ChartUrlScheme.Suffix) + @"\)",
        RegexOptions.Singleline);

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var text = value as string ?? string.Empty;
        var panel = new StackPanel();
        var position = 0;
        foreach (Match link in ChartLink.Matches(text))
        {
            ChartData? chart;
            try { chart = JsonSerializer.Deserialize<ChartData>(link.Groups[1].Value); }
            catch (JsonException) { continue; }
            // A link whose JSON fails or lacks Labels or Values is skipped. Position is not
            // advanced, so the link stays in the following text segment.
            if (chart?.Labels == null || chart.Values == null) continue;

            AddText(panel, text[position..link.Index]);
            panel.Children.Add(new ChartControl(chart));
            // Text resumes after the link, so the raw link text is never shown for a drawn chart.
            position = link.Index + link.Length;
        }
        // The text after the last drawn chart, or all of the text when there is no chart.
        AddText(panel, text[position..]);
        return panel;
    }

    private static void AddText(Panel panel, string text)
    {
        // Whitespace-only segments, such as the gap between two charts, are dropped.
        if (string.IsNullOrWhiteSpace(text)) return;
        // A read-only borderless TextBox is used so the user can select and copy the text.
        panel.Children.Add(new TextBox
        {
            Text = text.Trim(),
            IsReadOnly = true,
            TextWrapping = TextWrapping.Wrap,
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent
        });
    }

    /// <summary>
    /// One-way only: edits are never converted back.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}
