using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Welvidex.AIAssistant.WPF.ViewModels;

/// <summary>
/// Represents a conversation search result for display in the sidebar.
/// </summary>
public class SearchResultViewModel : INotifyPropertyChanged
{
    private string _conversationId = string.Empty;
    private string _conversationTitle = string.Empty;
    private string _snippetBefore = string.Empty;
    private string _snippetMatch = string.Empty;
    private string _snippetAfter = string.Empty;
    private bool _isTitleMatch;

    /// <summary>
    /// Gets or sets the conversation ID.
    /// </summary>
    public string ConversationId
    {
        get => _conversationId;
        set
        {
            _conversationId = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the conversation title.
    /// </summary>
    public string ConversationTitle
    {
        get => _conversationTitle;
        set
        {
            _conversationTitle = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the snippet text before the match.
    /// </summary>
    public string SnippetBefore
    {
        get => _snippetBefore;
        set
        {
            _snippetBefore = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the snippet text that matched the search.
    /// </summary>
    public string SnippetMatch
    {
        get => _snippetMatch;
        set
        {
            _snippetMatch = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the snippet text after the match.
    /// </summary>
    public string SnippetAfter
    {
        get => _snippetAfter;
        set
        {
            _snippetAfter = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets whether this result is from a title match vs message content match.
    /// </summary>
    public bool IsTitleMatch
    {
        get => _isTitleMatch;
        set
        {
            _isTitleMatch = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Splits a title around the first match of the query (no match: the whole title before).</summary>
    public static void BuildTitleSnippet(SearchResultViewModel vm, string title, string query)
    {
        var idx = title.IndexOf(query, StringComparison.OrdinalIgnoreCase);
        if (idx < 0)
        {
            vm.SnippetBefore = title;
            vm.SnippetMatch = string.Empty;
            vm.SnippetAfter = string.Empty;
        }
        else
        {
            vm.SnippetBefore = title.Substring(0, idx);
            vm.SnippetMatch = title.Substring(idx, query.Length);
            vm.SnippetAfter = title.Substring(idx + query.Length);
        }
    }

    /// <summary>Cuts a message around a match: up to 50 characters either side, "..." where text was cut.</summary>
    public static void BuildContentSnippet(SearchResultViewModel vm, string content, int matchIndex, int matchLength)
    {
        var start = Math.Max(0, matchIndex - 50);
        var end = Math.Min(content.Length, matchIndex + matchLength + 50);

        var before = content.Substring(start, matchIndex - start);
        var match = content.Substring(matchIndex, matchLength);
        var after = content.Substring(matchIndex + matchLength, end - (matchIndex + matchLength));

        if (start > 0) before = "..." + before;
        if (end < content.Length) after = after + "...";

        vm.SnippetBefore = before;
        vm.SnippetMatch = match;
        vm.SnippetAfter = after;
    }

    /// <inheritdoc />
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises the PropertyChanged event.
    /// </summary>
    /// <param name="propertyName">The name of the property that changed.</param>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
