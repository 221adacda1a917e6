/*
 * Tests rules beneath the chat views that need no WPF types. They cover tool-step status labels in
 * verbose and plain modes, the cost text of a message, snippets cut around a search match and the
 * mapping of language ids to supported ones. Labels depend on the tool name and on the step's
 * State, so one step object is checked before and after its State changes.
 */
using System.Globalization;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.WPF.ViewModels;
using Xunit;

namespace Welvidex.AIAssistant.WPF.Tests;

// The rules beneath the chat's views that need no WPF type.
public class ViewModelRuleTests
{
    [Fact]
    public void VerboseToolStepsAreLabelledFromTheToolAndTheServicesArgumentSummary()
    {
        // AssistantService summarizes arguments as "key=value, ..." or "(no arguments)".
        var step = new ToolStepViewModel("1", "SearchParts", "query=steel beams, limit=5", isVerbose: true);
        // The verbose label splits "SearchParts" into "Searching" and "Parts" and uses the first
        // argument's value, "steel beams", as its object; later arguments such as limit=5 do not
        // appear.
        Assert.Equal("Searching Parts for steel beams...", step.StatusLabel);
        // "(no arguments)" leaves only the verb and the subject.
        Assert.Equal("Searching Parts...", new ToolStepViewModel("2", "SearchParts", "(no arguments)", isVerbose: true).StatusLabel);

        step.State = ToolStepState.Success;
        // On success only the subject remains, and on failure " failed" follows it.
        Assert.Equal("Parts", step.StatusLabel);
        step.State = ToolStepState.Failed;
        Assert.Equal("Parts failed", step.StatusLabel);
        // An "agent_" prefix reads as an agent call: the rest is capitalised, followed by "agent",
        // and the value after "task: " becomes the object.
        Assert.Equal("Consulting Research agent for pipe sizes...", new ToolStepViewModel("3", "agent_research", "task: pipe sizes", isVerbose: true).StatusLabel);
    }

    [Fact]
    public void PlainToolStepsShowOnlyTheKindOfAction()
    {
        var search = new ToolStepViewModel("1", "query_catalog", "q=x");
        var agent = new ToolStepViewModel("2", "agent_planner", "");
        var other = new ToolStepViewModel("3", "rotate_view", "");
        // Without verbose, only the kind of action shows: query_catalog counts as a search,
        // agent_planner as a consultation and rotate_view as running.
        Assert.Equal(("Searching", "Consulting", "Running"), (search.StatusLabel, agent.StatusLabel, other.StatusLabel));

        search.State = agent.State = other.State = ToolStepState.Success;
        Assert.Equal(("Found", "Received", "Completed"), (search.StatusLabel, agent.StatusLabel, other.StatusLabel));
        search.State = other.State = ToolStepState.Failed;
        // When a step fails, a search shows "Search failed" and any other action shows "Request
        // failed".
        Assert.Equal(("Search failed", "Request failed"), (search.StatusLabel, other.StatusLabel));
    }

    [Fact]
    public void MessageCostTextPricesCachedInputApart()
    {
        // Invariant culture fixes the decimal point in the formatted cost.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // 1M fresh input at 1.75, 1M cached at 0.18, 0.1M output at 14 (USD per million tokens).
        var cost = new MessageCostEventArgs(2_000_000, 1_000_000, 100_000);
        // The first count is all input including cached, so 2,000,000 with 1,000,000 cached leaves
        // 1,000,000 fresh. The total is 1 × 1.75 + 1 × 0.18 + 0.1 × 14 = 1.75 + 0.18 + 1.40 =
        // 3.33.
        Assert.Equal(3.33m, cost.TotalCostUsd);
        // The display shows four decimals and then the raw input, cached and output counts.
        Assert.Equal("$3.3300 (2000000in/1000000cached/100000out)", cost.CostDisplayText);
    }

    [Fact]
    public void SearchSnippetsCutAroundTheMatch()
    {
        // "flange" starts at index 60 with 60 characters on each side. Only 50 are kept before and
        // after it, and "..." marks each side that was cut.
        var content = new string('a', 60) + "flange" + new string('b', 60);
        var vm = new SearchResultViewModel();
        SearchResultViewModel.BuildContentSnippet(vm, content, 60, 6);
        Assert.Equal("..." + new string('a', 50), vm.SnippetBefore);
        Assert.Equal("flange", vm.SnippetMatch);
        Assert.Equal(new string('b', 50) + "...", vm.SnippetAfter);

        // A match at index 0 in short text cuts nothing, so there is no ellipsis and the part
        // before is empty.
        SearchResultViewModel.BuildContentSnippet(vm, "Flange rating", 0, 6);
        Assert.Equal(("", "Flange", " rating"), (vm.SnippetBefore, vm.SnippetMatch, vm.SnippetAfter));

        // Title matching ignores case, but SnippetMatch keeps the title's own casing.
        SearchResultViewModel.BuildTitleSnippet(vm, "Pipe SUPPORTS", "supports");
        Assert.Equal(("Pipe ", "SUPPORTS", ""), (vm.SnippetBefore, vm.SnippetMatch, vm.SnippetAfter));
        // With no match, the whole title goes to SnippetBefore and the other two parts are empty.
        SearchResultViewModel.BuildTitleSnippet(vm, "Pipe supports", "valve");
        Assert.Equal(("Pipe supports", "", ""), (vm.SnippetBefore, vm.SnippetMatch, vm.SnippetAfter));
    }

    [Fact]
    public void SetLanguageKeepsKnownCodesAndFallsBackToEnglish()
    {
        // 1036 is supported and kept as it is, while 1037 is not and falls back to 9, the neutral
        // English language id.
        Assert.Equal(1036, ConfigAdapter.ToKnownLanguage(1036));
        Assert.Equal(9, ConfigAdapter.ToKnownLanguage(1037));
    }
}
