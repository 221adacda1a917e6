/*
 * Holds the display state of one tool call row and raises PropertyChanged so bindings refresh when
 * that state changes. The call id, tool name, input summary and verbosity are fixed at
 * construction, while State, expansion, output, error and duration can change afterwards.
 * StatusLabel is rebuilt on every read from State and ToolName. In verbose mode it describes the
 * tool by its humanized name plus the first argument value; otherwise it picks a generic word from
 * an action category. The category comes from splitting the tool name into words and matching
 * keyword groups in a fixed priority order.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Welvidex.AIAssistant.WPF.ViewModels;

/// <summary>
/// ViewModel for a single tool call step displayed as an expandable row in the chat.
/// </summary>
public class ToolStepViewModel : INotifyPropertyChanged
{
    private bool _isExpanded;
    private string? _outputSummary;
    private string? _errorMessage;
    private TimeSpan? _duration;

    public string CallId { get; }
    public string ToolName { get; }
    public string InputSummary { get; }
    public bool IsVerbose { get; }

    /// <summary>
    /// New rows start as Loading, so StatusLabel shows a loading label until State is set.
    /// </summary>
    private ToolStepState _state = ToolStepState.Loading;
    public ToolStepState State
    {
        get => _state;
        set
        {
            // Guarded by equality so assigning the current state raises nothing; when it does
            // change, the derived flags and StatusLabel are notified too, because bindings cannot
            // detect their change on their own.
            if (_state != value)
            {
                _state = value;
                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(IsLoading));
                OnPropertyChanged(nameof(IsSuccess));
                OnPropertyChanged(nameof(IsFailed));
                OnPropertyChanged(nameof(StatusLabel));
            }
        }
    }

    public bool IsLoading => State == ToolStepState.Loading;
    public bool IsSuccess => State == ToolStepState.Success;
    public bool IsFailed => State == ToolStepState.Failed;

    public bool IsExpanded
    {
        get => _isExpanded;
        // Unlike State, this and the setters below raise PropertyChanged on every assignment, even
        // when the value is unchanged.
        set { _isExpanded = value; OnPropertyChanged(nameof(IsExpanded)); }
    }

    public string? OutputSummary
    {
        get => _outputSummary;
        set { _outputSummary = value; OnPropertyChanged(nameof(OutputSummary)); }
    }

    public string? ErrorMessage
    {
        get => _errorMessage;
        set { _errorMessage = value; OnPropertyChanged(nameof(ErrorMessage)); }
    }

    public TimeSpan? Duration
    {
        get => _duration;
        // Duration also notifies StatusLabel so any binding to the label re-reads it.
        set { _duration = value; OnPropertyChanged(nameof(Duration)); OnPropertyChanged(nameof(StatusLabel)); }
    }

    /// <summary>
    /// Example: verbose, Loading, ToolName "SearchDocuments", InputSummary "query=budget, limit=5"
    /// gives "Searching Documents for budget..."; non-verbose it gives "Searching". Any state
    /// outside the three handled values falls to the default arm.
    /// </summary>
    public string StatusLabel => IsVerbose ?
        State switch
        {
            ToolStepState.Loading => BuildLoadingLabel(),
            ToolStepState.Success => BuildSuccessLabel(),
            ToolStepState.Failed => BuildFailedLabel(),
            _ => Capitalize(HumanizeName(ToolName))
        } :
        State switch
        {
            ToolStepState.Loading => BuildGenericLoadingLabel(),
            ToolStepState.Success => BuildGenericSuccessLabel(),
            ToolStepState.Failed => BuildGenericFailedLabel(),
            _ => "Processing..."
        };

    /// <summary>
    /// Captured once, in local time, when the view-model is constructed.
    /// </summary>
    public DateTime StartTime { get; } = DateTime.Now;

    public ToolStepViewModel(string callId, string toolName, string inputSummary, bool isVerbose = false)
    {
        CallId = callId;
        ToolName = toolName;
        InputSummary = inputSummary;
        IsVerbose = isVerbose;
    }

    // --- Label building with user-friendly descriptions ---

    /// <summary>
    /// Builds a generic loading label by action category.
    /// </summary>
    private string BuildGenericLoadingLabel()
    {
        // Create, Update and Remove all collapse to "Processing", while List and Default both fall
        // through to "Running".
        var category = GetActionCategory(ToolName);
        return category switch
        {
            ActionCategory.Search => "Searching",
            ActionCategory.Fetch => "Retrieving",
            ActionCategory.Calculate => "Calculating",
            ActionCategory.Send => "Sending",
            ActionCategory.Create or ActionCategory.Update or ActionCategory.Remove => "Processing",
            ActionCategory.Consult => "Consulting",
            _ => "Running"
        };
    }

    /// <summary>
    /// Builds a generic success label by action category.
    /// </summary>
    private string BuildGenericSuccessLabel()
    {
        var category = GetActionCategory(ToolName);
        return category switch
        {
            ActionCategory.Search => "Found",
            ActionCategory.Fetch => "Retrieved",
            ActionCategory.Calculate => "Calculated",
            ActionCategory.Send => "Sent",
            ActionCategory.Create or ActionCategory.Update or ActionCategory.Remove => "Updated",
            ActionCategory.Consult => "Received",
            _ => "Completed"
        };
    }

    /// <summary>
    /// Builds a generic failed label by action category.
    /// </summary>
    private string BuildGenericFailedLabel()
    {
        // Create, Update, Remove, List and Default categories share the fallback "Request failed".
        var category = GetActionCategory(ToolName);
        return category switch
        {
            ActionCategory.Search => "Search failed",
            ActionCategory.Fetch => "Retrieval failed",
            ActionCategory.Calculate => "Calculation failed",
            ActionCategory.Send => "Send failed",
            ActionCategory.Consult => "Consultation failed",
            _ => "Request failed"
        };
    }

    private string BuildLoadingLabel()
    {
        var verb = GetActionVerb(ToolName);
        // The leading action word is stripped so the verb is not repeated, e.g. "Searching
        // Documents" rather than "Searching Search Documents".
        var humanTool = StripLeadingActionWord(HumanizeName(ToolName));
        var context = ExtractInputContext(InputSummary);
        // Without a usable argument value the label is just verb and subject, e.g. "Searching
        // Documents...".
        if (!String.IsNullOrEmpty(context))
        {
            return $"{verb} {humanTool} for {context}...";
        }
        return String.Concat(verb, " ", humanTool, "...");
    }

    private string BuildSuccessLabel()
    {
        var humanTool = Capitalize(StripLeadingActionWord(HumanizeName(ToolName)));
        return humanTool ?? String.Empty;
    }

    private string BuildFailedLabel()
    {
        var humanTool = Capitalize(StripLeadingActionWord(HumanizeName(ToolName)));
        // Example: "delete_record" humanizes to "Delete record", loses "delete " and becomes
        // "Record failed".
        return humanTool + " failed";
    }

    /// <summary>
    /// Converts a tool/function name into a user-friendly display name.
    /// Handles PascalCase, snake_case and the agent_ prefix.
    /// </summary>
    private static string HumanizeName(string name)
    {
        // Empty input is returned as is. The empty check comes first so that only whitespace-only
        // names reach the "Tool" fallback.
        if (String.IsNullOrEmpty(name)) return name;
        if (String.IsNullOrWhiteSpace(name)) return "Tool";

        // Strip "agent_" prefix if present
        if (name.StartsWith("agent_", StringComparison.OrdinalIgnoreCase))
        {
            // The slice drops the six characters of "agent_". For example, "agent_data_analyst"
            // becomes "Data analyst agent"; this branch neither splits PascalCase nor strips
            // technical prefixes.
            var stripped = name[6..].Replace('_', ' ').Replace('-', ' ');
            return Capitalize(stripped) + " agent";
        }

        // Example: "execute_function_GetUser" becomes "execute function GetUser", then "execute
        // function Get User", then "Get User" after prefix stripping.
        var text = name.Replace('_', ' ').Replace('-', ' ');
        text = SplitPascalCase(text);
        text = StripTechnicalLeadingWords(text);
        return Capitalize(text.Trim());
    }

    /// <summary>
    /// Determines the action category for a tool name, used for loading/success/failed labels.
    /// </summary>
    private static ActionCategory GetActionCategory(string toolName)
    {
        // Checked first, so "agent_search" is Consult rather than Search; blank names also count
        // as Consult.
        if (String.IsNullOrWhiteSpace(toolName) ||
            toolName.StartsWith("agent_", StringComparison.OrdinalIgnoreCase))
            return ActionCategory.Consult;

        // The first matching group wins, so "SearchAndUpdate" is Search. Matches are whole words
        // only: "GetUser" contains the word "Get", but "Widget" does not.
        if (ContainsWord(toolName, "Search") ||
            ContainsWord(toolName, "Filter") ||
            ContainsWord(toolName, "Query") ||
            ContainsWord(toolName, "Where"))
            return ActionCategory.Search;

        if (ContainsWord(toolName, "Read") ||
            ContainsWord(toolName, "Get") ||
            ContainsWord(toolName, "Find") ||
            ContainsWord(toolName, "Fetch"))
            return ActionCategory.Fetch;

        if (ContainsWord(toolName, "Compute") ||
            ContainsWord(toolName, "Calculate") ||
            ContainsWord(toolName, "Evaluate"))
            return ActionCategory.Calculate;

        if (ContainsWord(toolName, "Send") ||
            ContainsWord(toolName, "Email") ||
            ContainsWord(toolName, "Notify"))
            return ActionCategory.Send;

        if (ContainsWord(toolName, "Create") ||
            ContainsWord(toolName, "Draw") ||
            ContainsWord(toolName, "Add"))
            return ActionCategory.Create;

        if (ContainsWord(toolName, "Update") ||
            ContainsWord(toolName, "Edit") ||
            ContainsWord(toolName, "Modify"))
            return ActionCategory.Update;

        if (ContainsWord(toolName, "Delete") ||
            ContainsWord(toolName, "Remove"))
            return ActionCategory.Remove;

        if (ContainsWord(toolName, "List") ||
            ContainsWord(toolName, "Explore"))
            return ActionCategory.List;

        return ActionCategory.Default;
    }

    /// <summary>
    /// Returns the user-friendly action verb for labeling tool steps based on the tool name.
    /// </summary>
    private static string GetActionVerb(string toolName)
    {
        var category = GetActionCategory(toolName);
        return category switch
        {
            ActionCategory.Consult => "Consulting",
            ActionCategory.Search => "Searching",
            ActionCategory.Fetch => "Retrieving",
            ActionCategory.Calculate => "Calculating",
            ActionCategory.Send => "Sending",
            ActionCategory.Create => "Creating",
            ActionCategory.Update => "Updating",
            ActionCategory.Remove => "Removing",
            ActionCategory.List => "Browsing",
            _ => "Running"
        };
    }

    /// <summary>
    /// Extracts a short context from input summary text for display.
    /// Input format is "arg1=value1, arg2=value2..." as AssistantService summarizes arguments
    /// ("(no arguments)" when there are none), "arg1: value1, ..." or a JSON summary.
    /// </summary>
    private static string ExtractInputContext(string inputSummary)
    {
        // Both sentinel summaries, and empty ones, produce no context, so the loading label omits
        // the "for ..." part.
        if (String.IsNullOrEmpty(inputSummary) || inputSummary == "(no input)" || inputSummary == "(no arguments)")
            return String.Empty;

        // Take the value after the first colon or equals sign
        int colon = inputSummary.IndexOfAny([':', '=']);
        // With no ':' or '=' the whole summary, truncated, is used as context.
        if (colon < 0) return Truncate(inputSummary, 60);

        var remainder = inputSummary[(colon + 1) ..].Trim();
        
        // Cut off at the next comma if there is one
        var next = remainder.IndexOf(',', StringComparison.Ordinal);
        // The cut only happens when the comma is not the first character, so an empty first value
        // leaves the remainder uncut.
        if (next > 0)
            remainder = remainder[..next].Trim();

        // A value longer than 60 characters is cut to 60 plus "...", and BuildLoadingLabel then
        // appends its own "...".
        return Truncate(remainder, 60);
    }

    private static bool IsAgentInvocationName(string name) =>
        name.IndexOf("_agent", StringComparison.OrdinalIgnoreCase) >= 0 ||
        name.IndexOf("agent_", StringComparison.OrdinalIgnoreCase) >= 0;

    /// <summary>
    /// Tokenizes the same way HumanizeName does and compares tokens case-insensitively; "get_user"
    /// yields the tokens "get" and "user", which matches "Get".
    /// </summary>
    private static bool ContainsWord(string haystack, string word) =>
        SplitPascalCase(haystack.Replace('_', ' ').Replace('-', ' '))
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Contains(word, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Only the first matching entry in ActionWords is removed. Each entry ends in a space, so a
    /// bare "List" with no following word stays unchanged.
    /// </summary>
    private static string StripLeadingActionWord(string subject)
    {
        foreach (var action in ActionWords)
            if (subject.StartsWith(action, StringComparison.OrdinalIgnoreCase))
                return Capitalize(subject[action.Length..]);
        return subject;
    }

    /// <summary>
    /// A zero-width match between a lowercase letter or digit and an uppercase letter.
    /// "GetHTTPData" becomes "Get HTTPData", because runs of capitals are not split.
    /// </summary>
    private static readonly Regex PascalCaseBoundary = new Regex(@"(?<=[a-z0-9])(?=[A-Z])", RegexOptions.Compiled);
    private static readonly Regex MultipleSpaces = new Regex(@"\s+", RegexOptions.Compiled);

    /// <summary>
    /// These are compared after underscores become spaces and PascalCase is split, ignoring case.
    /// </summary>
    private static readonly string[] TechnicalPrefixes =
    [
        "execute function ",
        "agent function ",
        "run function "
    ];

    private static readonly string[] ActionWords =
    [
        "read ", "write ", "create ", "update ", "delete ", "remove ",
        "execute ", "run ", "invoke ", "call ", "send ", "search ",
        "filtered ", "find ", "get ", "fetch ", "pull ", "list ",
        "query ", "graph ", "model ", "draw ", "link ", "sketch ",
        "field ", "function ", "classed ", "component ", "connection ",
        "range ", "multi ", "select ", "spins ", "stacked ", "point ",
        "filter ", "compute ", "calculate ", "edit ", "explore ", "add ", "modify "
    ];

    /// <summary>
    /// List and Default differ only in the verbose verb, "Browsing" versus "Running".
    /// </summary>
    private enum ActionCategory
    {
        Search,
        Fetch,
        Calculate,
        Send,
        Create,
        Update,
        Remove,
        List,
        Consult,
        Default
    }

    /// <summary>
    /// The split runs first and the collapse second, so runs of spaces from the input (for example
    /// from "a__b") become single spaces.
    /// </summary>
    private static string SplitPascalCase(string text) =>
        MultipleSpaces.Replace(PascalCaseBoundary.Replace(text, " "), " ");

    private static string StripTechnicalLeadingWords(string text)
    {
        // At most one prefix is removed, and the result is not trimmed here; HumanizeName trims
        // afterwards.
        foreach (string prefix in TechnicalPrefixes)
            if (text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return text[prefix.Length..];
        return text;
    }

    private static string Capitalize(string text)
    {
        if (String.IsNullOrEmpty(text)) return text;
        // Only the first character is uppercased; the rest keeps its case. Null or empty input is
        // returned unchanged.
        return Char.ToUpperInvariant(text[0]) + text[1..];
    }

    private static string Truncate(string text, int maxLength)
    {
        // Null becomes an empty string, so callers never get null back.
        if (String.IsNullOrEmpty(text)) return String.Empty;
        return text.Length > maxLength ? text[..maxLength] + "..." : text;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // With no subscribers this does nothing; CallerMemberName would supply the caller's name,
        // but every call here passes one explicitly.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
