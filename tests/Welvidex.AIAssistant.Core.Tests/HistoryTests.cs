/*
 * Tests of conversation storage and history handling in AssistantService, of the summarizing
 * history provider and the memory store, of the chart tool's link format, and of translation,
 * logging and temp-file cleanup. Model-backed tests run through the shared Servers fixture and
 * inspect the recorded request bodies to see which history actually reached the model. Several
 * tests read or write shared state: the translator's static language code, the log under the user
 * data folder, and a folder in the system temp path.
 */
using System.Text.Json;
using Microsoft.Agents.AI;
using Welvidex.AIAssistant.Core.Agents;
using Welvidex.AIAssistant.Core.Connectors;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.Core.Services;
using Welvidex.AIAssistant.Core.Utilities;
using Welvidex.AIAssistant.Translations;
using Xunit;

namespace Welvidex.AIAssistant.Core.Tests;

[Collection("servers")]
public class HistoryTests(Servers servers)
{
    /// <summary>
    /// Builds a stored conversation whose messages alternate user and assistant, with the user at
    /// even indexes. Each message is numbered by its position and stamped with the same time.
    /// </summary>
    private static StoredConversation Conversation(string id, string title, DateTime at, params string[] texts) => new()
    {
        Id = id, Title = title, CreatedAt = at, LastMessageAt = at,
        Messages = texts.Select((text, i) => new ChatMessage { Id = i, IsUser = i % 2 == 0, Content = text, Timestamp = at }).ToList(),
    };

    [Fact]
    public async Task Conversations_AreStoredSearched_AndRestoredIntoTheSession()
    {
        var storage = new ConversationStorageService();
        var bolts = Conversation("c1", "Bolts", DateTime.UtcNow, "torque of M12?", "80 Nm");
        storage.Save(bolts);
        storage.Save(Conversation("c2", "Paint", DateTime.UtcNow.AddDays(-1), "which primer?", "zinc"));

        // Summaries come newest first: c1 was last active now and c2 a day earlier.
        Assert.Equal(["c1", "c2"], storage.GetAllSummaries().Select(s => s.Id));
        Assert.Equal("80 Nm", storage.Load("c1")!.Messages[1].Content);
        // Search ignores case and returns each hit with the index of the matching message, here
        // the first message of c1.
        Assert.Equal(("c1", 0), storage.Search("TORQUE").Select(r => (r.Conversation.Id, r.Index)).Single());
        storage.Rename("c1", "Bolt torque");
        Assert.Equal("Bolt torque", storage.GetAllSummaries()[0].Title);
        storage.Delete("c2");
        Assert.Single(storage.GetAllSummaries());

        var (service, answers) = Servers.Assistant(await AgentFactoryProvider.CreateFactory(AgentTypes.Proxy).CreateAgentAsync("Chat", "Answer."));
        // The two stored messages become the session's history, so the next request sends them
        // along with the new message.
        await service.RestoreHistoryAsync(storage.Load("c1")!.Messages);
        await service.SendMessageAsync("and for M16?");
        // Two restored messages, plus the new question and its answer.
        Assert.Equal(4, service.ConversationHistory.Count);
        Assert.Contains("torque of M12?", servers.Model.LastRequest("chat/completions")!.Body);

        // Clearing must reset both the visible history and what the agent sends.
        await service.ClearHistoryAsync();
        await service.SendMessageAsync("hello");
        Assert.Single(service.ConversationHistory, m => m.IsUser);
        Assert.DoesNotContain("torque of M12?", servers.Model.LastRequest("chat/completions")!.Body);
    }

    [Fact]
    public async Task LongHistory_IsSummarized_AndUserFactsAreKept()
    {
        var model = new ProxyChatClient(servers.Model.BaseUrl, () => "token");
        // Small budgets: a checkpoint every two turns and a 50-token history limit. Memories are
        // kept under the user id given here, which UserMemoryStore reads back below.
        var provider = new SummarizingChatHistoryProvider(model, model, "ada", checkpointInterval: 2, maxHistoryTokens: 50);
        var agent = new ChatClientAgent(model, new ChatClientAgentOptions { ChatHistoryProvider = provider });
        var (service, _) = Servers.Assistant(agent);

        // The first request after a message is the turn itself; memory and summary requests follow it.
        async Task<string> Turn(string text)
        {
            int before = servers.Model.Requests.Count;
            await service.SendMessageAsync(text);
            return servers.Model.Requests.ElementAt(before).Body;
        }
        for (int turn = 0; turn < 5; turn++)
            Assert.DoesNotContain("[CONVERSATION SUMMARY]", await Turn($"my name is Ada and this is message {turn} about steel beams and columns"));
        // Memories extracted from those turns are stored for the user and include the stated name
        // as a user fact.
        Assert.Contains("User: my name is Ada", new UserMemoryStore("ada").Load());

        await Turn("sixth message");
        // By the seventh turn, the history sent to the model carries a summary section.
        Assert.Contains("[CONVERSATION SUMMARY]", await Turn("seventh message"));
    }

    [Fact]
    public async Task ChartTool_CalledByTheModel_WritesTheLinkTheChatControlReads()
    {
        var agent = await AgentFactoryProvider.CreateFactory(AgentTypes.Proxy).CreateAgentAsync("Charts", "Draw charts.",
            [Microsoft.Extensions.AI.AIFunctionFactory.Create(ChartGenerationTool.GenerateChart, new Microsoft.Extensions.AI.AIFunctionFactoryOptions { Name = "generate_chart" })]);
        var (service, answers) = Servers.Assistant(agent);

        // The fixture's model turns this message into a generate_chart call with a title, two
        // labels and two values.
        await service.SendMessageAsync("generate_chart chartType=horizontalBar title=Loads labels=\"A,B\" values=\"1.5,2\"");

        // The answer embeds the chart as a markdown image link: "![Loads](" + prefix + JSON +
        // suffix + ")".
        string link = answers.Single()[answers.Single().IndexOf("![Loads](")..];
        Assert.StartsWith("![Loads](" + ChartUrlScheme.Prefix, link);
        // Strips the prefix at the front and the suffix plus the closing parenthesis at the end,
        // leaving only the chart JSON.
        var json = link[("![Loads](" + ChartUrlScheme.Prefix).Length..^(ChartUrlScheme.Suffix.Length + 1)];
        var chart = JsonSerializer.Deserialize<ChartData>(json)!;
        // The chart type is stored in lower case.
        Assert.Equal("horizontalbar", chart.ChartType);
        Assert.Equal([1.5, 2], chart.Values);
        // Invalid input yields an error string rather than an exception: first one label for two
        // values, then an unsupported type.
        Assert.StartsWith("Error: labels and values must have the same length", ChartGenerationTool.GenerateChart("pie", "x", ["A"], [1, 2]));
        Assert.StartsWith("Error: unsupported chart type", ChartGenerationTool.GenerateChart("radar", "x", ["A"], [1]));
    }

    [Fact]
    public void AssistantStrings_ComeFromTheTranslationDatabase()
    {
        AssistantTranslator.InitStringTranslator((int)TranslatorId.eUpdaterCore);
        string text = "";
        // Reads entry "#46" of the translation database into text through the static lookup, after
        // the translator has been initialised above.
        StringTranslatorCs.StaticTranslateStringFromMdb("fallback", "#46", (long)TranslatorId.eUpdaterCore, ref text);

        Assert.Equal("Use the following sources to answer, and name the ones you use", text);
        // The key-based lookup must resolve to the same database text.
        Assert.Equal(text, Translator.t("UseSourceWithAnswer"));
        // With no language given, the translator reports language code 9 here.
        Assert.Equal(9, AssistantTranslator.LangCode);
    }

    [Fact]
    public void Log_IsWritten_AndOldTemporaryFilesAreRemoved()
    {
        LoggingService.Instance.Log("Test", "a line for the log");
        // The log file may sit in any subfolder of the user data folder, but exactly one must
        // exist.
        string log = Directory.GetFiles(PathConfiguration.UserDataFolder, "assistant.log", SearchOption.AllDirectories).Single();
        Assert.Contains("[Test] a line for the log", File.ReadAllText(log));

        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "AIAssistant")).FullName;
        string old = Path.Combine(folder, "old.tmp"), recent = Path.Combine(folder, "recent.tmp");
        File.WriteAllText(old, "");
        File.WriteAllText(recent, "");
        // Backdates one file by two days; the cleanup must remove it and keep the file just
        // written.
        File.SetLastWriteTime(old, DateTime.Now.AddDays(-2));
        TempFileCleanup.CleanOldFiles();
        Assert.False(File.Exists(old));
        Assert.True(File.Exists(recent));
    }

    [Fact]
    public void Translator_KeepsTheLanguageItIsGiven()
    {
        // A language code given explicitly is kept as is.
        AssistantTranslator.InitStringTranslator((int)TranslatorId.eUpdaterCore, 1036);
        Assert.Equal(1036, AssistantTranslator.LangCode);
    }
}
