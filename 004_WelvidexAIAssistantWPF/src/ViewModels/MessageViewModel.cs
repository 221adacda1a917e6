using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;
using Welvidex.AIAssistant.Translations;

namespace Welvidex.AIAssistant.WPF.ViewModels;

/// <summary>
/// Represents a message in the conversation
/// </summary>
public class MessageViewModel : INotifyPropertyChanged
{
    private int _id;
    private string _content = string.Empty;
    private bool _isUser;
    private bool _isWaiting;
    private HorizontalAlignment _alignment;
    private bool _isLiked;
    private bool _isDisliked;
    private bool _isFeedbackSubmitted;
    private bool _isSystemMessage;

    private readonly ObservableCollection<ToolStepViewModel> _toolSteps = [];
    private bool _hasToolSteps;
    private bool _isToolContainerExpanded;
    private bool _isToolContainerVerbose;
    private bool _allToolsCompleted;

    /// <summary>
    /// Gets the ID of the message in the conversation.
    /// </summary>
    public int Id
    {
        get => _id;

        set
        {
            _id = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the message content
    /// </summary>
    public string Content
    {
        get => _content;
        set
        {
            _content = value ?? string.Empty;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets whether this message is from the user
    /// </summary>
    public bool IsUser
    {
        get => _isUser;
        set
        {
            _isUser = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets whether this message is waiting for a response
    /// </summary>
    public bool IsWaiting
    {
        get => _isWaiting;
        set
        {
            _isWaiting = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets the collection of images attached to this message
    /// </summary>
    public ObservableCollection<BitmapImage> ImageSources { get; } = [];

    /// <summary>
    /// Gets or sets the alignment for UI display.
    /// </summary>
    public HorizontalAlignment Alignment
    {
        get => _alignment;
        set
        {
            _alignment = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets whether the message has been liked.
    /// </summary>
    public bool IsLiked
    {
        get => _isLiked;
        set
        {
            _isLiked = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets whether the message has been disliked.
    /// </summary>
    public bool IsDisliked
    {
        get => _isDisliked;
        set
        {
            _isDisliked = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets whether the user already sent a feedback for this conversation.
    /// </summary>
    public bool IsFeedbackSubmitted
    {
        get => _isFeedbackSubmitted;
        set
        {
            _isFeedbackSubmitted = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets the collection of tool steps for this message's tool execution.
    /// </summary>
    public ObservableCollection<ToolStepViewModel> ToolSteps => _toolSteps;

    /// <summary>
    /// Gets or sets whether this message has tool execution steps.
    /// </summary>
    public bool HasToolSteps
    {
        get => _hasToolSteps;
        set
        {
            _hasToolSteps = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets whether the tool container is expanded.
    /// </summary>
    public bool IsToolContainerExpanded
    {
        get => _isToolContainerExpanded;
        set
        {
            _isToolContainerExpanded = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets whether the tool container shows verbose details (arguments + results).
    /// </summary>
    public bool IsToolContainerVerbose
    {
        get => _isToolContainerVerbose;
        set
        {
            _isToolContainerVerbose = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets a value indicating whether the task has finished.
    /// </summary>
    public bool AllToolsCompleted
    {
        get => _allToolsCompleted;

        private set
        {
            _allToolsCompleted = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(ToolsSummaryText));
        }
    }

    /// <summary>
    /// Gets the tool summary text — "Used N tools" or "Used N tools, M failed" in non-verbose mode.
    /// </summary>
    public string ToolsSummaryText
    {
        get
        {
            int totalCount = _toolSteps.Count;
            int successCount = _toolSteps.Count(s => s.State == ToolStepState.Success);
            int failCount = _toolSteps.Count(s => s.State == ToolStepState.Failed);

            return failCount > 0
                ? $"Used {totalCount} tools, {failCount} failed"
                : totalCount == 1 ? "Used 1 tool" : $"Used {totalCount} tools";
        }
    }

    /// <summary>
    /// Gets or sets the cost/model info line shown below the message footer.
    /// </summary>
    public string? CostInfoText
    {
        get => _costInfoText;
        set
        {
            _costInfoText = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasCostInfo));
        }
    }
    private string? _costInfoText;

    /// <summary>
    /// Gets a value indicating whether cost info text is available.
    /// </summary>
    public bool HasCostInfo => !string.IsNullOrEmpty(_costInfoText);

    /// <summary>
    /// Gets or sets whether this message is a system feedback.
    /// </summary>
    public bool IsSystemMessage
    {
        get => _isSystemMessage;
        set
        {
            _isSystemMessage = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts the rotating status; does nothing.
    /// </summary>
    public void StartRotatingStatus() { }

    /// <summary>Stops the rotating status and marks all tools as completed.</summary>
    public void StopRotatingStatus()
    {
        AllToolsCompleted = true;
    }

    /// <inheritdoc />
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event.
    /// </summary>
    /// <param name="propertyName">The name of the property that changed.</param>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
