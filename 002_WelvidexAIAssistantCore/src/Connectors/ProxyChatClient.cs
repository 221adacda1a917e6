/*
 * Adapts the Microsoft.Extensions.AI IChatClient contract to an HTTP proxy by turning chat
 * messages and options into private JSON DTOs and posting them with a bearer token. The
 * non-streaming path posts to chat/completions, reads one JSON body and rebuilds a single
 * assistant message from it. The streaming path posts to chat/stream and reads the body line by
 * line as server-sent events, using the last event: header to decide whether each data: line
 * carries usage, a tool call or text. Both paths share one HttpClient that this instance owns, and
 * both ask the token provider for a fresh token on every request.
 */
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.AI;

namespace Welvidex.AIAssistant.Core.Connectors;

public sealed class ProxyChatClient : IChatClient
{
    #region Fields

    /// <summary>
    /// Used both to serialize requests and to deserialize responses, so the proxy must use
    /// camelCase names such as callId and functionCalls; with WhenWritingNull, null fields such as
    /// Options or Tools are left out of the request JSON instead of being sent as null.
    /// </summary>
    private static readonly JsonSerializerOptions s_jsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Created in the constructor and disposed only in Dispose, so it lives as long as this client.
    /// </summary>
    private readonly HttpClient m_httpClient;
    /// <summary>
    /// Called once per request by EnsureAuth, so a token that changes between calls is picked up
    /// without rebuilding the client.
    /// </summary>
    private readonly Func<string> m_tokenProvider;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// apiBaseUrl must be an absolute URI or new Uri throws; because the request paths are
    /// relative, a base path without a trailing slash loses its last segment when the two are
    /// combined.
    /// </summary>
    public ProxyChatClient(string apiBaseUrl, Func<string> tokenProvider)
    {
        m_tokenProvider = tokenProvider ?? throw new ArgumentNullException(nameof(tokenProvider));

        m_httpClient  = new HttpClient();
        m_httpClient.BaseAddress = new Uri(apiBaseUrl);
        // This timeout applies to every request sent through this HttpClient, streaming and
        // non-streaming alike.
        m_httpClient.Timeout = TimeSpan.FromMinutes(5);
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Builds a new metadata object on each access; only the provider name is set.
    /// </summary>
    public ChatClientMetadata Metadata => new("ProxyChatClient");

    #endregion Properties

    #region Methods

    public async Task<ChatResponse> GetResponseAsync(
        IEnumerable<ChatMessage> chatMessages,
        ChatOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        var request = BuildPayload(chatMessages, options);

        using var httpRequest = new HttpRequestMessage(HttpMethod.Post, "chat/completions")
        {
            Content = new StringContent(
                JsonSerializer.Serialize(request, s_jsonOptions),
                Encoding.UTF8,
                "application/json")
        };
        // The token goes on each request rather than on DefaultRequestHeaders, so concurrent calls
        // do not share a mutable header.
        EnsureAuth(httpRequest);

        var response = await m_httpClient
            .SendAsync(httpRequest, cancellationToken);

        // A non-success status throws HttpRequestException before the body is read, so an error
        // body from the proxy is never parsed.
        response.EnsureSuccessStatusCode();

        // 🔥 Read raw DTO from proxy
        var json = await response.Content
            .ReadAsStringAsync();

        // A body of JSON null yields a null result, which the null-forgiving operator passes on to
        // RehydrateCompletion unchanged.
        var result = JsonSerializer.Deserialize<ProxyCompletionResponse>(
            json,
            s_jsonOptions);

        return RehydrateCompletion(result!);
    }

    public async IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(
        IEnumerable<ChatMessage> chatMessages,
        ChatOptions? options = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var request = BuildPayload(chatMessages, options);

        using var httpRequest = new HttpRequestMessage(HttpMethod.Post, "chat/stream")
        {
            Content = new StringContent(
                JsonSerializer.Serialize(request, s_jsonOptions),
                Encoding.UTF8,
                "application/json")
        };
        EnsureAuth(httpRequest);

        // ResponseHeadersRead lets SendAsync return once headers arrive, so the event stream is
        // read as it is produced instead of being buffered whole.
        var response = await m_httpClient
            .SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

        response.EnsureSuccessStatusCode();

        using var stream = await response.Content
            .ReadAsStreamAsync();

        using var reader = new StreamReader(stream);

        // Holds the name from the latest event: line; every branch of the switch resets it to
        // null, so a header applies only to the next data: line.
        string? currentEvent = null;

        while (true)
        {
            // A null line means the server closed the stream, which ends the enumeration even when
            // no done sentinel was sent.
            var line = await reader.ReadLineAsync();
            if (line is null)
                break;

            // Blank event separators are skipped without clearing currentEvent.
            if (string.IsNullOrEmpty(line))
            {
                continue;
            }

            if (line.StartsWith("event:", StringComparison.Ordinal))
            {
                // The text after the prefix is kept verbatim, including any leading space, and the
                // switch compares it exactly.
                currentEvent = line.Substring("event:".Length);
                continue;
            }

            // Any other line, such as an id: field or a comment, is ignored.
            if (!line.StartsWith("data:", StringComparison.Ordinal))
                continue;

            var dataString = line.Substring("data:".Length);

            // A done payload stops the enumeration at once, and the using declarations dispose the
            // reader and stream.
            if (dataString == "done")
                yield break;

            switch (currentEvent)
            {
                // Usage arrives as its own update holding only a UsageContent; if the payload
                // deserializes to null, no update is yielded.
                case "usage":
                    currentEvent = null;
                    var usage = System.Text.Json.JsonSerializer.Deserialize<TokenUsageDto>(
                        dataString,
                        s_jsonOptions);

                    if (usage is not null)
                    {
                        yield return new ChatResponseUpdate
                        {
                            Contents =
                            {
                                new UsageContent(new UsageDetails
                                {
                                    InputTokenCount = usage.InputTokens,
                                    OutputTokenCount = usage.OutputTokens,
                                    TotalTokenCount = usage.TotalTokens
                                })
                            }
                        };
                    }
                    break;

                case "tool":
                    currentEvent = null;
                    // The arguments field is itself a JSON string, so it is parsed a second time
                    // into a dictionary whose values come back as JsonElement.
                    var functionCall = System.Text.Json.JsonSerializer.Deserialize<FunctionCallDto>(
                        dataString,
                        s_jsonOptions);

                    if (functionCall is not null)
                    {
                        yield return new ChatResponseUpdate
                        {
                            Role = ChatRole.Assistant,
                            Contents =
                            {
                                new FunctionCallContent(
                                    functionCall.CallId,
                                    functionCall.Name,
                                    functionCall.Arguments is null
                                        ? null
                                        : System.Text.Json.JsonSerializer.Deserialize<IDictionary<string, object?>>(
                                            functionCall.Arguments))
                            }
                        };
                    }
                    break;

                // Catches explicit text events, any unrecognized event name and data lines that
                // had no event header at all.
                default:
                    // Text delta, also the legacy fallback (if proxy still sends raw JSON without event header)
                    currentEvent = null;
                    var text = dataString;
                    // A payload that starts with a quote is decoded as a JSON string literal, so
                    // data:"Hi\n" becomes Hi followed by a real newline; if decoding throws, or
                    // the payload is not quoted, the raw text is yielded as it is.
                    if (text.StartsWith("\"", StringComparison.Ordinal))
                    {
                        try
                        {
                            text = System.Text.Json.JsonSerializer.Deserialize<string>(text) ?? text;
                        }
                        catch
                        {
                        }
                    }

                    yield return new ChatResponseUpdate
                    {
                        Role = ChatRole.Assistant,
                        Contents =
                        {
                            new TextContent(text)
                        }
                    };
                    break;
            }
        }
    }


    /// <summary>
    /// Only ChatClientMetadata is answered; serviceKey is not consulted and every other type,
    /// including this client's own type, returns null.
    /// </summary>
    public object? GetService(Type serviceType, object? serviceKey = null)
    {
        if (serviceType == typeof(ChatClientMetadata))
            return Metadata;

        return null;
    }

    public void Dispose() => m_httpClient.Dispose();

    private void EnsureAuth(HttpRequestMessage request)
    {
        var token = m_tokenProvider();
        request.Headers.Authorization =
            new AuthenticationHeaderValue("Bearer", token);
    }

    /// <summary>
    /// Message order is kept, and a null options argument leaves Options null, so it is left out of
    /// the JSON entirely.
    /// </summary>
    private static ProxyChatRequest BuildPayload(
        IEnumerable<ChatMessage> messages,
        ChatOptions? options)
    {
        return new ProxyChatRequest
        {
            Messages = messages.Select(SerializeMessage).ToList(),
            Options = options != null
                ? SerializeOptions(options)
                : null
        };
    }

    /// <summary>
    /// ChatRole.ToString returns the role value, for example user or assistant, which is sent as a
    /// plain string.
    /// </summary>
    private static ProxyMessageDto SerializeMessage(ChatMessage m)
    {
        var dto = new ProxyMessageDto
        {
            Role = m.Role.ToString()
        };

        var contents = new List<ContentPartDto>();

        foreach (var content in m.Contents)
        {
            switch (content)
            {
                case TextContent text:
                    contents.Add(new ContentPartDto
                    {
                        Type = "text",
                        Text = text.Text
                    });
                    break;

                // The arguments dictionary is re-serialized into a JSON string, so the proxy
                // receives a string field, not a nested object.
                case FunctionCallContent call:
                    contents.Add(new ContentPartDto
                    {
                        Type = "tool_call",
                        CallId = call.CallId,
                        Name = call.Name,
                        Arguments = call.Arguments != null
                            ? JsonSerializer.Serialize(call.Arguments, s_jsonOptions)
                            : null
                    });
                    break;

                // Result?.ToString gives the object's ToString output rather than JSON, so a
                // structured result reaches the proxy only as that text.
                case FunctionResultContent result:
                    contents.Add(new ContentPartDto
                    {
                        Type = "tool_result",
                        CallId = result.CallId,
                        Result = result.Result?.ToString()
                    });
                    break;

                // Any other content type is sent as text built from its ToString; a null or empty
                // result adds no part.
                default:
                    var contentText = content?.ToString();
                    if (!string.IsNullOrEmpty(contentText))
                    {
                        contents.Add(new ContentPartDto
                        {
                            Type = "text",
                            Text = contentText
                        });
                    }
                    break;
            }
        }

        dto.Contents = contents;

        return dto;
    }

    /// <summary>
    /// Only AIFunction tools are mapped and any other AITool kind is dropped; a null Tools stays
    /// null and is left out of the JSON.
    /// </summary>
    private static ProxyOptionsDto SerializeOptions(ChatOptions options)
    {
        return new ProxyOptionsDto
        {
            Instructions = options.Instructions,
            Temperature = options.Temperature,
            TopP = options.TopP,
            MaxOutputTokens = options.MaxOutputTokens,
            Tools = options.Tools?
                .OfType<AIFunction>()
                .Select(t => new ToolDefinitionDto
                {
                    Type = "function",
                    Name = t.Name,
                    Description = t.Description,
                    ParametersSchema = t.JsonSchema.ValueKind != JsonValueKind.Undefined
                        ? t.JsonSchema.GetRawText()
                        : null
                })
                .ToList()
        };
    }

    /// <summary>
    /// Function calls are added before the response text, so a reply with both lists the tool calls
    /// first.
    /// </summary>
    private static ChatResponse RehydrateCompletion(ProxyCompletionResponse result)
    {
        var contents = new List<AIContent>();

        if (result.FunctionCalls != null)
        {
            foreach (var call in result.FunctionCalls)
            {
                contents.Add(new FunctionCallContent(
                    call.CallId,
                    call.Name,
                    call.Arguments != null
                        ? JsonSerializer.Deserialize<IDictionary<string, object?>>(call.Arguments)
                        : null));
            }
        }

        if (!string.IsNullOrEmpty(result.Response))
            contents.Add(new TextContent(result.Response));

        // The fallback branch runs only when there are no calls and Response is null or empty, so
        // it always produces an assistant message with empty text.
        var message = contents.Count > 0
            ? new ChatMessage(ChatRole.Assistant, contents)
            : new ChatMessage(ChatRole.Assistant, result.Response ?? string.Empty);

        return new ChatResponse(message);
    }
    #endregion Methods

    #region Nested Types

    private sealed class ProxyChatRequest
    {
        #region Properties

        /// <summary>
        /// Serialized as messages and options under the shared camelCase policy.
        /// </summary>
        public List<ProxyMessageDto> Messages { get; set; } = new List<ProxyMessageDto>();

        public ProxyOptionsDto? Options { get; set; }

        #endregion Properties
    }

    private sealed class ProxyMessageDto
    {
        #region Properties

        public string Role { get; set; } = string.Empty;

        public List<ContentPartDto> Contents { get; set; } = new List<ContentPartDto>();

        #endregion Properties
    }

    /// <summary>
    /// One flat shape serves every part kind: Type selects which fields are filled, and the unset
    /// ones are left out of the JSON.
    /// </summary>
    private sealed class ContentPartDto
    {
        #region Properties

        public string Type { get; set; } = string.Empty;

        public string? Text { get; set; }

        public string? CallId { get; set; }

        public string? Name { get; set; }

        public string? Arguments { get; set; }

        public string? Result { get; set; }

        #endregion Properties
    }

    private sealed class ProxyOptionsDto
    {
        #region Properties

        public string? Instructions { get; set; }

        public float? Temperature { get; set; }

        public float? TopP { get; set; }

        public int? MaxOutputTokens { get; set; }

        public List<ToolDefinitionDto>? Tools { get; set; }

        #endregion Properties
    }

    private sealed class ToolDefinitionDto
    {
        #region Properties

        public string Type { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string? Description { get; set; }

        /// <summary>
        /// Holds the tool's JSON schema as raw text, not as a nested JSON object.
        /// </summary>
        public string? ParametersSchema { get; set; }

        #endregion Properties
    }

    // DTOs for proxy-side response
    private sealed class ProxyCompletionResponse
    {
        #region Properties

        /// <summary>
        /// Assistant text from the non-streaming reply; it may be absent when the reply holds only
        /// function calls.
        /// </summary>
        public string? Response { get; set; }

        public List<FunctionCallDto>? FunctionCalls { get; set; }

        #endregion Properties
    }

    /// <summary>
    /// Shared by the tool stream events and the completion reply; Arguments holds JSON text that is
    /// parsed a second time when rehydrated.
    /// </summary>
    private sealed class FunctionCallDto
    {
        #region Properties

        public string CallId { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string? Arguments { get; set; }

        #endregion Properties
    }

    private sealed class TokenUsageDto
    {
        #region Properties

        /// <summary>
        /// Counts missing from the usage payload deserialize as 0, and TotalTokens is taken as
        /// sent, not summed here.
        /// </summary>
        public int InputTokens { get; set; }

        public int OutputTokens { get; set; }

        public int TotalTokens { get; set; }

        #endregion Properties
    }
    #endregion Nested Types
}
