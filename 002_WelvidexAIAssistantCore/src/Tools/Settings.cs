using System.Text;
using System.Text.Json;
using Welvidex.AIAssistant.Core.API;
using Welvidex.AIAssistant.Core.Resources;
using Welvidex.AIAssistant.Core.Services;

namespace Welvidex.AIAssistant.Core.Tools;

/// <summary>The host's configuration, as the agent factories read it.</summary>
public static class WelvidexAIConfigExtensions
{
    public static WelvidexAIConfig Default() => WelvidexAIConfig.Instance;

    /// <summary>The host's tools: those registered on the configuration, then those of its agents.</summary>
    public static IReadOnlyList<WelvidexAITool> GetAllToolsByCategory(this WelvidexAIConfig config)
        => config.Tools.Concat(config.Agents.SelectMany(agent => agent.Tools)).ToList();
}

/// <summary>
/// Addresses of the assistant's servers, from settings (environment variables), falling back to
/// the addresses the code names.
/// </summary>
public static class AIAssistantManagerSettings
{
    public static string? ProxyUrl() => Environment.GetEnvironmentVariable("WELVIDEX_PROXY_URL");

    public static string SearchEndpoint() => Environment.GetEnvironmentVariable("WELVIDEX_SEARCH_ENDPOINT") ?? "https://search.api-ai.example";

    public static string SearchKey() => Environment.GetEnvironmentVariable("WELVIDEX_SEARCH_KEY") ?? "none";

    public static string SearchIndexName() => Environment.GetEnvironmentVariable("WELVIDEX_SEARCH_INDEX") ?? "knowledge-base";
}

/// <summary>Whether traces carry the messages' contents.</summary>
public static class TelemetrySettings
{
    public static bool EnableSensitiveData => Agents.DeploymentSettings.Instance.ShouldEnableTracing();
}

/// <summary>The system messages of the assistant's helper models.</summary>
public static class WelvidexSystemMessages
{
    public static string ToolResultSummarizer =>
        "Summarize the tool results you are given for the assistant that called the tools. Keep every identifier, value, " +
        "path and error exactly; drop repetition. Output only the summary.";

    public static string ConversationSummarizer => Instructions.SummarizationSystemPrompt;

    public static string DataRetriever => Instructions.KBAgentInstructions;

    public static string KeywordExtractor =>
        "Extract the search keywords of the user's message for a search in their documents. Output only the keywords, " +
        "separated by spaces. If the message needs no document, output NONE.";
}

/// <summary>The signed-in user's id: the object id of the sign-in token, else the Windows user name.</summary>
public static class B2CAzureUserIdHelper
{
    public static string GetAzureUserId()
    {
        try
        {
            string payload = new B2CTokenProvider().GetToken().Split('.')[1].Replace('-', '+').Replace('_', '/');
            using var claims = JsonDocument.Parse(Convert.FromBase64String(payload.PadRight((payload.Length + 3) / 4 * 4, '=')));
            foreach (var claim in new[] { "oid", "sub" })
                if (claims.RootElement.TryGetProperty(claim, out var id) && id.GetString() is { Length: > 0 } value)
                    return value;
        }
        catch (Exception)
        {
            // No token or no readable claim: the Windows user name stands in.
        }
        return Environment.UserName;
    }
}
