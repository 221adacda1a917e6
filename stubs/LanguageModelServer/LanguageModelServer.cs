// STAND-IN: replaces the language-model servers that 002_WelvidexAIAssistantCore calls: the AI proxy
// that ProxyChatClient talks to (chat/completions, chat/stream) and the OpenAI / Azure OpenAI service
// behind the OpenAI and Azure.AI.OpenAI SDKs (chat completions, streamed or not, audio transcriptions,
// embeddings). It is no language model: a small HTTP server on 127.0.0.1 that answers each request
// deterministically from its content. It calls a tool the request offers when the last user text
// names it (arguments read from "name=value" or "name: value" in that text, an array's items cut at commas), answers tool results with
// a text that holds them, and otherwise with a text built from the last user text. Tokens are counted
// as characters / 4. A transcription is the uploaded bytes when they are UTF-8 text, else a note of
// their size; an embedding is a normalized hashed bag of words. Any non-empty key is accepted.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LanguageModels;

/// <summary>A request the server received: its path and body (a summary for an upload), and its Authorization header.</summary>
public sealed record ReceivedRequest(string Path, string Body, string? Authorization = null);

public sealed class LanguageModelServer : IAsyncDisposable
{
    private sealed record Msg(string Role, string Text);
    private sealed record Tool(string Name, JsonNode? Schema);
    private sealed record Call(string Id, string Name, string Arguments);
    private sealed record Reply(string? Text, List<Call> Calls, int InputTokens, int OutputTokens);

    private readonly WebApplication _app;
    private readonly ConcurrentQueue<ReceivedRequest> _requests = new();

    /// <summary>The server root: the proxy base URL, the OpenAI endpoint and the Azure OpenAI endpoint.</summary>
    public string BaseUrl { get; private set; } = string.Empty;
    public IReadOnlyCollection<ReceivedRequest> Requests => _requests;

    private LanguageModelServer(string url)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        _app = builder.Build();
        Map(_app);
    }

    /// <summary>Starts the server; port 0 takes a free port.</summary>
    public static async Task<LanguageModelServer> StartAsync(int port = 0)
    {
        var server = new LanguageModelServer($"http://127.0.0.1:{port}");
        await server._app.StartAsync();
        var addresses = server._app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!;
        server.BaseUrl = addresses.Addresses.First();
        return server;
    }

    /// <summary>The last request whose path ends with <paramref name="pathEnd"/>, e.g. "chat/stream".</summary>
    public ReceivedRequest? LastRequest(string pathEnd)
        => _requests.LastOrDefault(r => r.Path.EndsWith(pathEnd, StringComparison.Ordinal));

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();

    public static async Task Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5090;
        await using var server = await StartAsync(port);
        Console.WriteLine($"Language-model stand-in on {server.BaseUrl} (proxy, OpenAI and Azure OpenAI routes; any non-empty key); Ctrl+C stops it.");
        await server._app.WaitForShutdownAsync();
    }

    private void Map(WebApplication app)
    {
        app.Use(async (ctx, next) =>
        {
            string auth = ctx.Request.Headers.Authorization.ToString();
            bool keyed = !string.IsNullOrWhiteSpace(ctx.Request.Headers["api-key"])
                || (auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && auth[7..].Trim().Length > 0);
            if (keyed) await next();
            else ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
        });
        // OpenAI routes sit at the root, Azure OpenAI's under /openai/deployments/{deployment}.
        foreach (string prefix in new[] { "", "/openai/deployments/{deployment}" })
        {
            app.MapPost(prefix + "/chat/completions", ChatCompletions);
            app.MapPost(prefix + "/embeddings", Embeddings);
            app.MapPost(prefix + "/audio/transcriptions", Transcriptions);
        }
        app.MapPost("/chat/stream", async ctx => await ProxyChat(ctx, await ReadJson(ctx), stream: true));
    }

    private async Task<JsonNode> ReadJson(HttpContext ctx)
    {
        string body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
        _requests.Enqueue(new ReceivedRequest(ctx.Request.Path, body, ctx.Request.Headers.Authorization.ToString()));
        return JsonNode.Parse(body) ?? new JsonObject();
    }

    private static Task WriteJson(HttpContext ctx, JsonNode node)
    {
        ctx.Response.ContentType = "application/json";
        return ctx.Response.WriteAsync(node.ToJsonString());
    }

    // The proxy's chat/completions and OpenAI's share a path: the proxy's body has no "model".
    private async Task ChatCompletions(HttpContext ctx)
    {
        var body = await ReadJson(ctx);
        if (body["model"] is null && ctx.Request.RouteValues["deployment"] is null) await ProxyChat(ctx, body, stream: false);
        else await OpenAIChat(ctx, body);
    }

    // ProxyChatClient: messages [{role, contents [{type text|tool_call|tool_result, ...}]}], options {instructions, tools}.
    private static async Task ProxyChat(HttpContext ctx, JsonNode body, bool stream)
    {
        var messages = new List<Msg>();
        string instructions = (string?)body["options"]?["instructions"] ?? string.Empty;
        foreach (var m in body["messages"]?.AsArray() ?? [])
        {
            var parts = m?["contents"]?.AsArray() ?? [];
            string role = (string?)m?["role"] ?? "user";
            string text = string.Concat(parts.Where(p => (string?)p?["type"] == "text").Select(p => (string?)p?["text"]));
            if (role == "system") instructions += text;
            else if (text.Length > 0) messages.Add(new Msg(role, text));
            messages.AddRange(parts.Where(p => (string?)p?["type"] == "tool_result").Select(p => new Msg("tool", (string?)p?["result"] ?? "")));
        }
        var tools = (body["options"]?["tools"]?.AsArray() ?? []).Select(t => new Tool((string?)t?["name"] ?? "",
            (string?)t?["parametersSchema"] is string schema ? JsonNode.Parse(schema) : null)).ToList();
        var reply = Answer(messages, instructions, tools);
        JsonObject CallJson(Call c) => new() { ["callId"] = c.Id, ["name"] = c.Name, ["arguments"] = c.Arguments };
        if (!stream)
        {
            var answer = new JsonObject { ["response"] = reply.Text };
            if (reply.Calls.Count > 0) answer["functionCalls"] = new JsonArray(reply.Calls.Select(c => (JsonNode)CallJson(c)).ToArray());
            await WriteJson(ctx, answer);
            return;
        }
        ctx.Response.ContentType = "text/event-stream";
        var lines = new StringBuilder();
        foreach (string piece in Pieces(reply.Text)) lines.Append($"data:{JsonSerializer.Serialize(piece)}\n\n");
        foreach (var call in reply.Calls) lines.Append($"event:tool\ndata:{CallJson(call).ToJsonString()}\n\n");
        lines.Append($"event:usage\ndata:{new JsonObject { ["inputTokens"] = reply.InputTokens, ["outputTokens"] = reply.OutputTokens, ["totalTokens"] = reply.InputTokens + reply.OutputTokens }.ToJsonString()}\n\n");
        lines.Append("data:done\n\n");
        await ctx.Response.WriteAsync(lines.ToString());
    }

    // OpenAI chat completions: messages [{role, content (string or parts), tool_calls, tool_call_id}], tools [{type, function {name, parameters}}].
    private static async Task OpenAIChat(HttpContext ctx, JsonNode body)
    {
        var messages = new List<Msg>();
        string instructions = string.Empty;
        foreach (var m in body["messages"]?.AsArray() ?? [])
        {
            string role = (string?)m?["role"] ?? "user";
            var content = m?["content"];
            string text = content is JsonArray parts ? string.Concat(parts.Select(p => (string?)p?["text"])) : (string?)content ?? "";
            if (role is "system" or "developer") instructions += text;
            else messages.Add(new Msg(role, text));
        }
        var tools = (body["tools"]?.AsArray() ?? []).Select(t => new Tool((string?)t?["function"]?["name"] ?? "", t?["function"]?["parameters"])).ToList();
        var reply = Answer(messages, instructions, tools);

        string id = $"chatcmpl-{messages.Count}-{reply.OutputTokens}";
        string model = (string?)body["model"] ?? ctx.Request.RouteValues["deployment"]?.ToString() ?? "";
        long created = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        string finish = reply.Calls.Count > 0 ? "tool_calls" : "stop";
        var usage = new JsonObject { ["prompt_tokens"] = reply.InputTokens, ["completion_tokens"] = reply.OutputTokens, ["total_tokens"] = reply.InputTokens + reply.OutputTokens };
        JsonArray ToolCalls(bool indexed) => new(reply.Calls.Select((c, i) =>
        {
            var call = new JsonObject { ["id"] = c.Id, ["type"] = "function", ["function"] = new JsonObject { ["name"] = c.Name, ["arguments"] = c.Arguments } };
            if (indexed) call["index"] = i;
            return (JsonNode)call;
        }).ToArray());
        JsonObject Envelope(string kind, JsonArray choices) => new()
            { ["id"] = id, ["object"] = kind, ["created"] = created, ["model"] = model, ["choices"] = choices };

        if (body["stream"]?.GetValue<bool>() != true)
        {
            var message = new JsonObject { ["role"] = "assistant", ["content"] = reply.Text };
            if (reply.Calls.Count > 0) message["tool_calls"] = ToolCalls(indexed: false);
            var answer = Envelope("chat.completion", [new JsonObject { ["index"] = 0, ["message"] = message, ["finish_reason"] = finish }]);
            answer["usage"] = usage;
            await WriteJson(ctx, answer);
            return;
        }
        ctx.Response.ContentType = "text/event-stream";
        var lines = new StringBuilder();
        void Chunk(JsonObject delta, string? finishReason) => lines.Append($"data: {Envelope("chat.completion.chunk",
            [new JsonObject { ["index"] = 0, ["delta"] = delta, ["finish_reason"] = finishReason }]).ToJsonString()}\n\n");
        Chunk(new JsonObject { ["role"] = "assistant", ["content"] = "" }, null);
        foreach (string piece in Pieces(reply.Text)) Chunk(new JsonObject { ["content"] = piece }, null);
        if (reply.Calls.Count > 0) Chunk(new JsonObject { ["tool_calls"] = ToolCalls(indexed: true) }, null);
        Chunk(new JsonObject(), finish);
        if (body["stream_options"]?["include_usage"]?.GetValue<bool>() == true)
        {
            var last = Envelope("chat.completion.chunk", []);
            last["usage"] = usage;
            lines.Append($"data: {last.ToJsonString()}\n\n");
        }
        lines.Append("data: [DONE]\n\n");
        await ctx.Response.WriteAsync(lines.ToString());
    }

    /// <summary>The model's one rule: call the tools the last user text names, else answer in text.</summary>
    private static Reply Answer(List<Msg> messages, string instructions, List<Tool> tools)
    {
        int input = Tokens(instructions + string.Concat(messages.Select(m => m.Text)) + string.Concat(tools.Select(t => t.Name + t.Schema?.ToJsonString())));
        var results = messages.AsEnumerable().Reverse().TakeWhile(m => m.Role == "tool").Reverse().Select(m => m.Text).ToList();
        var calls = new List<Call>();
        string? text;
        if (results.Count > 0) text = "Tool results: " + string.Join("; ", results);
        else
        {
            string user = messages.LastOrDefault(m => m.Role == "user")?.Text ?? string.Empty;
            foreach (var tool in tools.Where(t => t.Name.Length > 0 && user.Contains(t.Name, StringComparison.OrdinalIgnoreCase)))
                calls.Add(new Call($"call_{messages.Count}_{calls.Count}", tool.Name, Arguments(user, tool.Schema)));
            text = calls.Count > 0 ? null : $"You said: {user} ({messages.Count} messages, instructions of {instructions.Length} characters)";
        }
        return new Reply(text, calls, input, Tokens(text + string.Concat(calls.Select(c => c.Name + c.Arguments))));
    }

    /// <summary>Each schema property found in the text as name=value or name: value; numbers typed by the schema.</summary>
    private static string Arguments(string text, JsonNode? schema)
    {
        var args = new JsonObject();
        foreach (var (name, property) in schema?["properties"] as JsonObject ?? [])
        {
            var match = Regex.Match(text, $@"\b{Regex.Escape(name)}\s*[=:]\s*(?:""([^""]*)""|'([^']*)'|([^\s,;]+))", RegexOptions.IgnoreCase);
            if (!match.Success) continue;
            string value = match.Groups[1].Success ? match.Groups[1].Value
                : match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value.TrimEnd('.', '!', '?');
            string type = property?["type"]?.ToJsonString() ?? "";
            args[name] = type.Contains("array")
                ? new JsonArray(value.Split(',', StringSplitOptions.TrimEntries).Select(item => Typed(item, property?["items"]?["type"]?.ToJsonString() ?? "")).ToArray())
                : Typed(value, type);
        }
        return args.ToJsonString();
    }

    /// <summary>A value typed as the schema's type names it; an array's items are cut at commas.</summary>
    private static JsonNode? Typed(string value, string type)
        => type.Contains("integer") && long.TryParse(value, CultureInfo.InvariantCulture, out long whole) ? JsonValue.Create(whole)
            : type.Contains("number") && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? JsonValue.Create(number)
            : type.Contains("boolean") && bool.TryParse(value, out bool flag) ? JsonValue.Create(flag)
            : JsonValue.Create(value);

    private static int Tokens(string? text) => string.IsNullOrEmpty(text) ? 0 : (text.Length + 3) / 4;

    /// <summary>A text cut after each space, as a streamed answer arrives.</summary>
    private static IEnumerable<string> Pieces(string? text)
        => string.IsNullOrEmpty(text) ? [] : Regex.Split(text, "(?<= )").Where(p => p.Length > 0);

    // Embeddings: input (a string or strings), dimensions, encoding_format float or base64.
    private async Task Embeddings(HttpContext ctx)
    {
        var body = await ReadJson(ctx);
        List<string> inputs = body["input"] is JsonArray many ? many.Select(n => n?.ToString() ?? "").ToList() : [body["input"]?.ToString() ?? ""];
        int dimensions = (int?)body["dimensions"] ?? 256;
        bool base64 = (string?)body["encoding_format"] == "base64";
        var data = new JsonArray();
        for (int i = 0; i < inputs.Count; i++)
        {
            float[] vector = Embed(inputs[i], dimensions);
            var bytes = new byte[vector.Length * sizeof(float)];
            Buffer.BlockCopy(vector, 0, bytes, 0, bytes.Length);
            data.Add(new JsonObject
            {
                ["object"] = "embedding", ["index"] = i,
                ["embedding"] = base64 ? Convert.ToBase64String(bytes) : new JsonArray(vector.Select(x => (JsonNode)x).ToArray())
            });
        }
        int tokens = Tokens(string.Concat(inputs));
        await WriteJson(ctx, new JsonObject
        {
            ["object"] = "list", ["data"] = data, ["model"] = (string?)body["model"] ?? ctx.Request.RouteValues["deployment"]?.ToString(),
            ["usage"] = new JsonObject { ["prompt_tokens"] = tokens, ["total_tokens"] = tokens }
        });
    }

    /// <summary>Each word adds ±1 to a bucket picked by its FNV-1a hash; the sum is scaled to length 1.</summary>
    private static float[] Embed(string text, int dimensions)
    {
        var vector = new float[dimensions];
        foreach (Match word in Regex.Matches(text.ToLowerInvariant(), @"\w+"))
        {
            uint hash = 2166136261;
            foreach (char c in word.Value) hash = (hash ^ c) * 16777619;
            vector[hash % (uint)dimensions] += (hash & 0x80000000) == 0 ? 1 : -1;
        }
        float norm = MathF.Sqrt(vector.Sum(x => x * x));
        return norm > 0 ? vector.Select(x => x / norm).ToArray() : vector;
    }

    // Audio transcriptions: a multipart form with file, model and response_format.
    private async Task Transcriptions(HttpContext ctx)
    {
        var form = await ctx.Request.ReadFormAsync();
        var file = form.Files.GetFile("file");
        using var content = new MemoryStream();
        if (file is not null) await file.CopyToAsync(content);
        byte[] bytes = content.ToArray();
        _requests.Enqueue(new ReceivedRequest(ctx.Request.Path,
            $"file={file?.FileName} ({bytes.Length} bytes); " + string.Join("; ", form.Select(f => $"{f.Key}={f.Value}"))));
        // A WAV file's 44-byte header is skipped, so that a test may upload text as audio.
        bool wav = bytes.Length >= 44 && Encoding.ASCII.GetString(bytes, 0, 4) == "RIFF";
        string text = AsText(wav ? bytes[44..] : bytes) ?? $"Audio of {bytes.Length} bytes";
        if (form["response_format"] == "text")
        {
            ctx.Response.ContentType = "text/plain";
            await ctx.Response.WriteAsync(text);
            return;
        }
        int audioTokens = Math.Max(1, bytes.Length / 3200), textTokens = Tokens(text);
        await WriteJson(ctx, new JsonObject
        {
            ["text"] = text,
            ["usage"] = new JsonObject
            {
                ["prompt_tokens"] = audioTokens, ["completion_tokens"] = textTokens, ["total_tokens"] = audioTokens + textTokens,
                ["prompt_tokens_details"] = new JsonObject { ["audio_tokens"] = audioTokens, ["cached_tokens"] = 0 }
            }
        });
    }

    private static string? AsText(byte[] bytes)
    {
        try
        {
            string text = new UTF8Encoding(false, true).GetString(bytes);
            return text.Length > 0 && text.All(c => !char.IsControl(c) || c is '\n' or '\r' or '\t') ? text.Trim() : null;
        }
        catch (DecoderFallbackException)
        {
            return null;
        }
    }
}
