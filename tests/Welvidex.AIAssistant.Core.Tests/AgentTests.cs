/*
 * Unit tests that drive agent components against ScriptedClient, an in-memory chat client whose
 * reply is computed by a per-test function from the messages and options it receives. Some tests
 * hold that function on TaskCompletionSource gates to pause a request mid-flight, then act while
 * it waits. Tool filtering must keep its filtered list past that pause, and a summary that
 * finishes after a new chat starts must not reach the new chat. Other tests check the memory
 * extraction prompt and its fallback, and that the first worker started is evicted once many more
 * have been started.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.Agents.AI;
using Microsoft.Extensions.AI;
using Welvidex.AIAssistant.Core.Agents;
using Welvidex.AIAssistant.Core.Resources;
using Xunit;

namespace Welvidex.AIAssistant.Core.Tests;

public class AgentTests
{
    /// <summary>A model that answers what the test's function makes of the request.</summary>
    private sealed class ScriptedClient(Func<IEnumerable<ChatMessage>, ChatOptions?, Task<string>> answer) : IChatClient
    {
        public async Task<ChatResponse> GetResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
            => new(new ChatMessage(ChatRole.Assistant, await answer(messages, options)));
        /// <summary>
        /// Streaming is built from the non-streaming answer, so both paths see the same text and
        /// run the same awaits.
        /// </summary>
        public async IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            foreach (var update in (await GetResponseAsync(messages, options, cancellationToken)).ToChatResponseUpdates())
                yield return update;
        }
        public object? GetService(Type serviceType, object? serviceKey = null) => null;
        public void Dispose() { }
    }

    /// <summary>
    /// Of the eight tools only get_weather's description matches the request. The inner client
    /// reads options.Tools only after awaiting reply, which completes after GetResponseAsync has
    /// already returned a pending task.
    /// </summary>
    [Fact]
    public async Task ToolFiltering_InnerClientKeepsTheFilteredTools_PastItsFirstAwait()
    {
        var tools = new[] { "get_weather", "open_drawing", "save_file", "list_layers", "draw_line", "set_colour", "print_sheet", "zoom_view" }
            .Select(name => (AITool)AIFunctionFactory.Create((Func<string>)(() => name), name, name == "get_weather" ? "The weather of a city" : "Works on the drawing"))
            .ToList();
        var reply = new TaskCompletionSource();
        var inner = new ScriptedClient(async (_, options) => { await reply.Task; return string.Join(",", options!.Tools!.Select(t => t.Name)); });
        var options = new ChatOptions { Tools = tools };

        // Not awaited here: the inner call is parked on reply.Task, so the filtering client has
        // passed its first await before the tools are read.
        var pending = new ToolFilteringChatClient(inner, null).GetResponseAsync("weather of a city", options);
        reply.SetResult();
        var answer = await pending;

        Assert.Equal("get_weather", answer.Text);
        // After the call, the caller's options must still reference the original eight-tool list.
        Assert.Same(tools, options.Tools);
    }

    [Fact]
    public async Task Summary_FinishingAfterANewChat_StaysOutOfTheNewChat()
    {
        // summaryAsked signals that a summary request is in flight; summaryMayReturn holds that
        // request until the test has started the new chat.
        var summaryAsked = new TaskCompletionSource();
        var summaryMayReturn = new TaskCompletionSource();
        var turns = new List<string>();
        var model = new ScriptedClient(async (messages, _) =>
        {
            string text = string.Join("\n", messages.Select(m => m.Text));
            // Summary requests are told apart from ordinary turns by their instruction text. Only
            // turns are recorded, so turns.Last() is the newest turn as the model saw it.
            if (!text.Contains("Update the summary."))
            {
                turns.Add(text);
                return "noted";
            }
            // TrySetResult, since more than one summary request can reach this gate.
            summaryAsked.TrySetResult();
            await summaryMayReturn.Task;
            return "summary of the old chat";
        });
        // A one-token history budget puts the history over its limit at once, so summaries get
        // requested; the test waits for one after starting the sixth turn.
        var provider = new SummarizingChatHistoryProvider(model, model, "reset-user", checkpointInterval: 100, maxHistoryTokens: 1);
        var agent = new ChatClientAgent(model, new ChatClientAgentOptions { ChatHistoryProvider = provider });
        var session = await agent.CreateSessionAsync();
        for (int turn = 0; turn < 5; turn++)
            await agent.RunAsync($"message {turn}", session);

        // Left running so the new chat can be started while this turn's summary is held open.
        var sixth = agent.RunAsync("message 5", session);
        await summaryAsked.Task;
        // Clears the history while the old summary is still pending; releasing the summary next
        // lets it complete after the reset.
        provider.SnapshotAndClearForNewChat();
        summaryMayReturn.SetResult();
        await sixth;
        await agent.RunAsync("first message of the new chat", session);

        // The first turn of the new chat must not carry the summary that finished late.
        Assert.DoesNotContain("summary of the old chat", turns.Last());
    }

    [Fact]
    public async Task MemoryExtraction_SendsTheExtractionRules_AndKeepsTheMemoriesWhenNothingIsNew()
    {
        List<ChatMessage>? sent = null;
        // The model reports that nothing new was found, so the service must hand back the memories
        // it was given.
        var model = new ScriptedClient((messages, _) => { sent = messages.ToList(); return Task.FromResult("(no memories)"); });

        string memories = await new MemoryExtractionService(model).ExtractMemoriesAsync([new ChatMessage(ChatRole.User, "hello")], "- Works in steel design.");

        // The extraction rules must be the first, system-role message of the request.
        Assert.Equal((ChatRole.System, Instructions.ExtractionSystemPrompt), (sent![0].Role, sent[0].Text));
        Assert.Equal("- Works in steel design.", memories);
    }

    [Fact]
    public async Task Workers_BeyondTheCap_TheOldestAreEvicted()
    {
        // One scripted agent stands in for all four worker roles, and every call answers "done".
        var worker = new ChatClientAgent(new ScriptedClient((_, _) => Task.FromResult("done")));
        var delegates = new OrchestratorAgentDelegates(worker, worker, worker, worker);
        var ids = new List<string>();
        for (int i = 0; i < 16; i++)
            ids.Add(Regex.Match(await delegates.Research($"question {i}"), @"\[worker (worker-\w+) completed").Groups[1].Value);

        // After sixteen workers, the eight newest can still be continued, while the first one
        // started must be reported as not found.
        foreach (string id in ids[^8..])
            Assert.DoesNotContain("not found", await delegates.ContinueWorker(id, "go on"));
        Assert.Contains("not found", await delegates.ContinueWorker(ids[0], "go on"));
    }
}
