/*
 * Integration tests that run AssistantService against the model, licence and audio endpoints of
 * the shared Servers fixture in the "servers" collection. Servers.Assistant wraps an agent in a
 * service and returns it together with a list that collects each answer the service emits.
 * servers.Model.Requests records every request the model endpoint received, body and authorization
 * included. The fixture's model echoes a user message as "You said: …" and answers a message
 * shaped like a tool name followed by key=value arguments with a call of that tool, which the
 * tests use to trigger tools and sub-agents. Comparing request counts before and after a call
 * shows whether any model request was made.
 */
using System.Text;
using Microsoft.Agents.AI;
using Microsoft.Extensions.AI;
using Welvidex.AIAssistant.Contracts;
using Welvidex.AIAssistant.Contracts.DTOs;
using Welvidex.AIAssistant.Core.Agents;
using Welvidex.AIAssistant.Core.API;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.Core.Services;
using Welvidex.AIAssistant.Core.Tools;
using WelvidexAiAssistantManagerNet;
using Xunit;

namespace Welvidex.AIAssistant.Core.Tests;

[Collection("servers")]
public class ChatTests(Servers servers)
{
    /// <summary>
    /// Runs once with the proxy agent type and once with the Azure OpenAI type against the same
    /// fixture.
    /// </summary>
    [Theory]
    [InlineData(AgentTypes.Proxy)]
    [InlineData(AgentTypes.AzureOpenAI)]
    public async Task Chat_AnswersWithAndWithoutStreaming(AgentTypes type)
    {
        var factory = AgentFactoryProvider.CreateFactory(type);
        var (service, answers) = Servers.Assistant(await factory.CreateAgentAsync("Chat", "Answer briefly."));

        await service.SendMessageAsync("hello there");
        // Without streaming, the answer arrives as a single entry.
        Assert.StartsWith("You said: hello there", answers.Single());

        answers.Clear();
        await service.SendMessageAsync("and again", enableStreaming: true);
        // With streaming, the answer arrives in pieces, so they are joined before checking.
        Assert.StartsWith("You said: and again", string.Concat(answers));
        // Two user messages and two answers.
        Assert.Equal(4, service.ConversationHistory.Count);
    }

    [Fact]
    public async Task HostTool_IsCalled_AndItsResultReachesTheAnswer()
    {
        // The tool is added to the shared config instance, so it stays registered for any later
        // test that reads that instance.
        IAIAssistantConfig config = WelvidexAIConfig.Instance;
        config.AddTool(new AgentToolDescriptor((Func<string, string>)(city => $"Sunny in {city}"), "get_weather", "The weather of a city"));
        // The agent's tools are read back from the default config, so the tool added above must
        // appear there to be offered to the model.
        var tools = WelvidexAIConfigExtensions.Default().GetAllToolsByCategory().Select(tool => (AITool)tool.CreateAIFunction());
        var agent = await AgentFactoryProvider.CreateFactory(AgentTypes.Proxy).CreateAgentAsync("Tools", "Use the tools.", tools);
        var (service, answers) = Servers.Assistant(agent);
        var started = new List<ToolCallStartedEventArgs>();
        var completed = new List<ToolCallCompletedEventArgs>();
        service.ToolCallStarted += (_, e) => started.Add(e);
        service.ToolCallCompleted += (_, e) => completed.Add(e);

        // "city=Paris" becomes the tool's one string argument, and the tool's result then flows
        // into the streamed answer.
        await service.SendMessageAsync("get_weather city=Paris", enableStreaming: true);

        // Exactly one start event and one completion event are expected for the single call.
        Assert.Equal("get_weather", started.Single().ToolName);
        Assert.True(completed.Single().IsSuccess);
        Assert.Contains("Sunny in Paris", string.Concat(answers));
    }

    [Fact]
    public async Task Orchestrator_DelegatesResearchToASubAgent()
    {
        var factory = AgentFactoryProvider.CreateFactory(AgentTypes.Proxy);
        var workers = new List<AIAgent>();
        foreach (var name in new[] { "Research", "Action", "Plan", "Verify" })
            workers.Add(await factory.CreateAgentAsync(name, $"You are the {name} worker."));
        // Only Research is exposed to the orchestrator, as a function named "research".
        var delegates = new OrchestratorAgentDelegates(workers[0], workers[1], workers[2], workers[3]);
        var orchestrator = await factory.CreateAgentAsync("Orchestrator", "Delegate.",
            [AIFunctionFactory.Create(delegates.Research, new AIFunctionFactoryOptions { Name = "research" })]);
        var (service, answers) = Servers.Assistant(orchestrator);

        await service.SendMessageAsync("research query=\"bolt torque\"");

        // The worker's echo of the query and the delegate's "completed in" text both end up in the
        // orchestrator's single answer.
        Assert.Contains("You said: bolt torque", answers.Single());
        Assert.Contains("completed in", answers.Single());
        // The worker's own model request is found by its system prompt and must carry the query
        // text.
        Assert.Contains("bolt torque", servers.Model.Requests.Last(r => r.Body.Contains("Research worker")).Body);
    }

    [Fact]
    public async Task Attachments_TextAndImageReachTheModel()
    {
        var agent = await AgentFactoryProvider.CreateFactory(AgentTypes.AzureOpenAI).CreateAgentAsync("Chat", "Read the files.");
        var (service, answers) = Servers.Assistant(agent);
        // One text file whose extracted text must be sent inline, and one image whose bytes must
        // be sent as a base64 data URI.
        var files = new List<AttachedFile>
        {
            new() { FileName = "notes.txt", MediaType = "text/plain", ExtractedText = "bolt M12 torque 80 Nm" },
            new() { FileName = "photo.png", MediaType = "image/png", Data = [137, 80, 78, 71] },
        };

        await service.SendMessageAsync("what do they say", files, enableStreaming: false);

        string request = servers.Model.LastRequest("chat/completions")!.Body;
        Assert.Contains("bolt M12 torque 80 Nm", request);
        Assert.Contains("data:image/png;base64,iVBORw==", request);
        // ConversationHistory[^2] is the stored user message, since the last entry is the answer;
        // it must mention the image attachment by name.
        Assert.Contains("--- Attachment: photo.png", service.ConversationHistory[^2].Content);
    }

    [Fact]
    public async Task Quota_RefusedByTheLicence_StopsTheModelCall()
    {
        var agent = await AgentFactoryProvider.CreateFactory(AgentTypes.Proxy).CreateAgentAsync("Chat", "Answer.");
        // With cost tracking on, the fixture's licence refuses the consumption.
        var (service, answers) = Servers.Assistant(agent, isTrackingCosts: true);
        var refusals = new List<ConsumptionResult>();
        service.QuotaExceeded += (_, result) => refusals.Add(result);
        int requests = servers.Model.Requests.Count;

        await service.SendMessageAsync("spend tokens");

        Assert.NotEmpty(refusals);
        Assert.False(refusals[0].IsAllowed);
        Assert.StartsWith("Token quota exceeded", answers.Single());
        // An unchanged request count shows the refusal happened before any model call.
        Assert.Equal(requests, servers.Model.Requests.Count);
    }

    [Fact]
    public async Task NoFeatureName_AnswersThatConsumptionIsNotAvailable()
    {
        var agent = await AgentFactoryProvider.CreateFactory(AgentTypes.Proxy).CreateAgentAsync("Chat", "Answer.");
        // The feature name is global setup state; the finally block puts Setup.Feature back so
        // later tests see it.
        Setup.SetFeatureName(null);
        try
        {
            var (service, answers) = Servers.Assistant(agent);
            await service.SendMessageAsync("hello");
            // Without a feature name, the service answers with this fixed message instead of
            // calling the model.
            Assert.Equal("Token consumption is not available for this application.", answers.Single());
        }
        finally
        {
            Setup.SetFeatureName(Setup.Feature);
        }
    }

    [Fact]
    public async Task EmptyMessage_SendsNothing_AndAServerErrorReachesTheCaller()
    {
        var (service, answers) = Servers.Assistant(await AgentFactoryProvider.CreateFactory(AgentTypes.Proxy).CreateAgentAsync("Chat", "Answer."));
        int requests = servers.Model.Requests.Count;
        // An empty message produces no answer and no model request.
        await service.SendMessageAsync("");
        Assert.Empty(answers);
        Assert.Equal(requests, servers.Model.Requests.Count);

        // Nothing answers at this address, so the connection failure must surface from
        // SendMessageAsync as an HttpRequestException instead of becoming an answer.
        var unreachable = new ProxyAgentFactory("http://127.0.0.1:9");
        var (broken, _) = Servers.Assistant(await unreachable.CreateAgentAsync("Chat", "Answer."));
        await Assert.ThrowsAsync<HttpRequestException>(() => broken.SendMessageAsync("hello"));
    }

    [Fact]
    public async Task SpeechToText_TranscribesThroughTheAudioRoute()
    {
        var factory = new AzureOpenAIAgentFactory();
        // The audio client is created on the factory before GetAudioClient hands it to the
        // service.
        factory.CreateAudioClient();
        var service = new AssistantService(await factory.CreateAgentAsync("Chat", "Answer."), factory.GetAudioClient(), isTrackingCosts: false);
        var costs = new List<SttCostEventArgs>();
        service.SttCostReported += (_, e) => costs.Add(e);
        // A "RIFF" prefix, forty zero bytes and then the text the transcription is expected to
        // equal.
        var audio = new MemoryStream([.. Encoding.ASCII.GetBytes("RIFF"), .. new byte[40], .. Encoding.UTF8.GetBytes("turn on the lights")]);

        Assert.Equal("turn on the lights", await service.TranscribeAudioAsync(audio));
        // The transcription raises one cost event with a positive audio token count.
        Assert.True(costs.Single().AudioInputTokens > 0);
    }

    [Fact]
    public async Task ProxyClient_TwoRequestsAtOnce_EachCarriesItsOwnToken()
    {
        int tokens = 0;
        // Each token fetch returns a new value, so the two requests can be told apart by their
        // Authorization headers.
        var client = new Connectors.ProxyChatClient(servers.Model.BaseUrl, () => $"token-{++tokens}");
        Task? second = null;
        // The first request's messages are read while it is being built: the second request starts then.
        IEnumerable<Microsoft.Extensions.AI.ChatMessage> First()
        {
            second = client.GetResponseAsync("second request");
            yield return new Microsoft.Extensions.AI.ChatMessage(ChatRole.User, "first request");
        }

        // Awaiting the first request also starts the second from inside it, so both are in flight
        // at once; the second is awaited separately.
        await client.GetResponseAsync(First());
        await second!;

        // Returns the Authorization header of the last recorded request whose body contains the
        // given text.
        string? Token(string text) => servers.Model.Requests.Last(r => r.Body.Contains(text)).Authorization;
        // Each of the overlapping requests must carry its own token.
        Assert.NotEqual(Token("first request"), Token("second request"));
    }
}
