/*
 * Tests of the tool wrapper's JSON schema and argument binding, and of three chat-client
 * decorators: per-user rate limiting, truncation of long texts and tool results, and token
 * accounting over streamed responses. The Shape and Part hierarchies exercise polymorphic
 * parameters. The wrapper must advertise each derived type as an anyOf variant under its "kind"
 * discriminator, name properties in kebab case, and bind arguments sent in that form back to the
 * .NET types. EchoClient and TwoRoundsClient are in-memory inner clients whose output shows what
 * the decorator in front of them passed on or reported. The rate-limit test changes static
 * settings and sets them back in a finally block.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.AI;
using Welvidex.AIAssistant.Core.API;
using Welvidex.AIAssistant.Core.Tools;
using Xunit;

namespace Welvidex.AIAssistant.Core.Tests;

/// <summary>
/// A string discriminator: each schema variant gets a const "kind" of "circle" or "rectangle".
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(Circle), "circle")]
[JsonDerivedType(typeof(Rectangle), "rectangle")]
public abstract class Shape { }
public sealed class Circle : Shape { public double Radius { get; set; } }
/// <summary>
/// SideLength is advertised and bound as "side-length".
/// </summary>
public sealed class Rectangle : Shape { public double SideLength { get; set; } }

/// <summary>
/// An integer discriminator, 1 for Bolt, which the schema must advertise as a JSON number.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(Bolt), 1)]
public abstract class Part { }
/// <summary>
/// Read from an integer argument by position, so 1 binds to Grade88.
/// </summary>
public enum BoltGrade { Grade46, Grade88 }
/// <summary>
/// PitchMicrons is advertised and bound as "pitch-microns".
/// </summary>
public sealed class ThreadSpec { public int PitchMicrons { get; set; } }
public sealed class Bolt : Part
{
    public BoltGrade Grade { get; set; }
    /// <summary>
    /// Starts empty, so a part sent without lengths shows them as an empty string in Describe.
    /// </summary>
    public List<int> Lengths { get; set; } = [];
    public ThreadSpec? Thread { get; set; }
}

public class RuleTests
{
    /// <summary>
    /// Answers with the texts of all messages it received, joined by "|", so the reply shows
    /// exactly what a decorator sent on. Streaming is not supported here and is not used.
    /// </summary>
    private sealed class EchoClient : IChatClient
    {
        public Task<ChatResponse> GetResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
            => Task.FromResult(new ChatResponse(new ChatMessage(ChatRole.Assistant, string.Join("|", messages.Select(m => m.Text)))));
        public IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
            => throw new NotSupportedException();
        public object? GetService(Type serviceType, object? serviceKey = null) => null;
        public void Dispose() { }
    }

    /// <summary>
    /// A circle's area is rounded to two decimals, a rectangle's is its side squared, and any other
    /// shape gives -1.
    /// </summary>
    private static double Area(Shape shape) => shape switch
    {
        Circle c => Math.Round(Math.PI * c.Radius * c.Radius, 2),
        Rectangle r => r.SideLength * r.SideLength,
        _ => -1
    };

    [Fact]
    public async Task ToolArguments_BindByTheNamesOfTheSchema()
    {
        var function = new WelvidexAITool((Func<Shape, double>)Area, "area", "Area of a shape").CreateAIFunction();
        // The shape parameter is described as an anyOf over the derived types; the rectangle
        // variant is picked out by its discriminator constant.
        var variants = function.JsonSchema.GetProperty("properties").GetProperty("shape").GetProperty("anyOf");
        var rectangle = variants.EnumerateArray().Single(v => v.GetProperty("properties").GetProperty("kind").GetProperty("const").GetString() == "rectangle");
        Assert.True(rectangle.GetProperty("properties").TryGetProperty("side-length", out _));

        // Arguments arrive as raw JSON using the kebab-case name, as a model would send them: a
        // side of 3 gives an area of 9.
        var arguments = new AIFunctionArguments { ["shape"] = JsonDocument.Parse("""{"kind":"rectangle","side-length":3}""").RootElement };
        // The function returns its result as a JsonElement, so the number is read back with
        // GetDouble.
        Assert.Equal(9.0, ((JsonElement)(await function.InvokeAsync(arguments))!).GetDouble());
        // A tool name containing spaces is rejected when the tool is constructed.
        Assert.Throws<ArgumentException>(() => new WelvidexAITool((Func<Shape, double>)Area, "not a name", "x"));
    }

    [Fact]
    public async Task RateLimit_MakesTheCallPastTheLimitWait_ForThatUserOnly()
    {
        // Two requests per 400 ms window. These settings are static, so they apply to every client
        // until they are set back to 30 per minute below.
        PerUserRateLimitChatClient.RequestsPerWindow = 2;
        PerUserRateLimitChatClient.Window = TimeSpan.FromMilliseconds(400);
        try
        {
            var ada = new PerUserRateLimitChatClient(new EchoClient(), "ada", "assistant");
            // Same service name but a different user, so the second user has its own budget.
            var bob = new PerUserRateLimitChatClient(new EchoClient(), "bob", "assistant");
            var clock = Stopwatch.StartNew();
            await ada.GetResponseAsync("one");
            await ada.GetResponseAsync("two");
            await bob.GetResponseAsync("one");
            // Two calls from the first user and one from the second fit in the window without
            // waiting.
            Assert.True(clock.ElapsedMilliseconds < 300);
            // The first user's third call exceeds two per window and must wait for the window to
            // move on, about 400 ms after the first call; the check accepts anything from 350 ms
            // up.
            await ada.GetResponseAsync("three");
            Assert.True(clock.ElapsedMilliseconds >= 350);
        }
        finally
        {
            PerUserRateLimitChatClient.RequestsPerWindow = 30;
            PerUserRateLimitChatClient.Window = TimeSpan.FromMinutes(1);
        }
    }

    [Fact]
    public async Task Truncation_CutsLongTextsAndToolResults_AndLeavesShortOnes()
    {
        var client = new TruncatingChatClient(new EchoClient());
        // Five characters over the limit, so exactly five are cut.
        string longText = new('x', TruncatingChatClient.MaxCharacters + 5);
        var toolResult = new ChatMessage(ChatRole.Tool, [new FunctionResultContent("call-1", longText)]);

        // Sent through the client, so EchoClient's reply shows the texts after truncation.
        var answer = await client.GetResponseAsync([new ChatMessage(ChatRole.User, "short"), new ChatMessage(ChatRole.User, longText)]);
        // Truncate is applied directly to a tool message whose FunctionResultContent holds the
        // long text.
        var truncated = TruncatingChatClient.Truncate([toolResult]);

        // The short text passes unchanged; the long one keeps its first MaxCharacters characters,
        // followed by a line giving the cut count.
        Assert.Equal("short|" + longText[..TruncatingChatClient.MaxCharacters] + "\n[… 5 more characters cut]", answer.Text);
        Assert.EndsWith("[… 5 more characters cut]", ((FunctionResultContent)truncated[0].Contents[0]).Result!.ToString());
        // The input message's result is still the full text, so truncation returns new content
        // instead of changing what it was given.
        Assert.Equal(longText, ((FunctionResultContent)toolResult.Contents[0]).Result);
    }

    /// <summary>Streams one usage per tool-calling round, as a client that calls tools itself does.</summary>
    private sealed class TwoRoundsClient : IChatClient
    {
        public Task<ChatResponse> GetResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
            => throw new NotSupportedException();
        public async IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // Yields first, so the stream completes asynchronously.
            await Task.Yield();
            // Two usage updates, 10 in/5 out and 20 in/7 out, as two tool-calling rounds would
            // report them.
            yield return new ChatResponseUpdate(ChatRole.Assistant, [new UsageContent(new UsageDetails { InputTokenCount = 10, OutputTokenCount = 5 })]);
            yield return new ChatResponseUpdate(ChatRole.Assistant, [new UsageContent(new UsageDetails { InputTokenCount = 20, OutputTokenCount = 7 })]);
        }
        public object? GetService(Type serviceType, object? serviceKey = null) => null;
        public void Dispose() { }
    }

    [Fact]
    public async Task TokenTracking_AddsEveryUsageOfAStreamedResponse()
    {
        var client = new Core.Observability.TokenTrackingChatClient(new TwoRoundsClient(), "ada", "model");
        var reported = new List<Core.Observability.TokenUsageReportedEventArgs>();
        // The event is static, so reports from other clients are filtered out by comparing the
        // sender; the handler is removed in finally.
        EventHandler<Core.Observability.TokenUsageReportedEventArgs> handler = (sender, e) => { if (sender == client) reported.Add(e); };
        Core.Observability.TokenTrackingChatClient.TokenUsageReported += handler;
        try
        {
            await foreach (var _ in client.GetStreamingResponseAsync("count")) { }
        }
        finally
        {
            Core.Observability.TokenTrackingChatClient.TokenUsageReported -= handler;
        }

        // One report covers the whole stream, with the usages added: 10 + 20 input tokens and 5 +
        // 7 output tokens.
        Assert.Equal((30L, 12L), (reported.Single().InputTokens, reported.Single().OutputTokens));
    }

    /// <summary>
    /// Writes the grade, the lengths joined by commas and the thread pitch, separated by spaces; an
    /// empty list and a null thread leave those parts blank.
    /// </summary>
    private static string Describe(Part part) => part is Bolt b ? $"{b.Grade} {string.Join(",", b.Lengths)} {b.Thread?.PitchMicrons}" : "?";

    /// <summary>
    /// Bolt is the only derived type of Part, so it is the first anyOf variant.
    /// </summary>
    private static JsonElement BoltSchema(AIFunction function)
        => function.JsonSchema.GetProperty("properties").GetProperty("part").GetProperty("anyOf")[0].GetProperty("properties");

    [Fact]
    public async Task ToolArguments_IntegerDiscriminator_IsAdvertisedAsANumber()
    {
        var function = new WelvidexAITool((Func<Part, string>)Describe, "describe", "Describe a part").CreateAIFunction();
        Assert.Equal(JsonValueKind.Number, BoltSchema(function).GetProperty("kind").GetProperty("const").ValueKind);

        // Only kind and grade are sent, so Describe gives "Grade88" followed by two spaces, hence
        // StartsWith.
        var arguments = new AIFunctionArguments { ["part"] = JsonDocument.Parse("""{"kind":1,"grade":1}""").RootElement };
        Assert.StartsWith("Grade88", ((JsonElement)(await function.InvokeAsync(arguments))!).GetString());
    }

    [Fact]
    public async Task ToolArguments_EnumListAndObjectProperties_AreAdvertisedAsTheyAreRead()
    {
        var function = new WelvidexAITool((Func<Part, string>)Describe, "describe", "Describe a part").CreateAIFunction();
        var bolt = BoltSchema(function);
        // The enum is advertised as an integer, matching how grade is read.
        Assert.Equal("integer", bolt.GetProperty("grade").GetProperty("type").GetString());
        Assert.Equal("array", bolt.GetProperty("lengths").GetProperty("type").GetString());
        // The nested object's properties are in kebab case too.
        Assert.True(bolt.GetProperty("thread").GetProperty("properties").TryGetProperty("pitch-microns", out _));

        var arguments = new AIFunctionArguments { ["part"] = JsonDocument.Parse("""{"kind":1,"grade":1,"lengths":[40,60],"thread":{"pitch-microns":1750}}""").RootElement };
        // All properties bind: grade 1, two lengths and a nested pitch.
        Assert.Equal("Grade88 40,60 1750", ((JsonElement)(await function.InvokeAsync(arguments))!).GetString());
    }
}
