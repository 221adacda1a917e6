using Microsoft.Extensions.AI;
using Welvidex.AIAssistant.Core.API;
using Welvidex.AIAssistant.Core.Services;
using Welvidex.AIAssistant.Core.Tools;

namespace Welvidex.AIAssistant.Core.Agents;

/// <summary>The deployment the agent factories use: region, models and the host's configuration.</summary>
public static class Global
{
    public static DeploymentConfig WelvidexAIConfig { get; } = new();
}

/// <summary>Region and models from settings (environment variables); skills and tools from the host's configuration.</summary>
public sealed class DeploymentConfig
{
    public bool IsEU => !string.Equals(Environment.GetEnvironmentVariable("WELVIDEX_AI_REGION"), "US", StringComparison.OrdinalIgnoreCase);

    public string? ConversationModel => Environment.GetEnvironmentVariable("AZURE_OPENAI_DEPLOYMENT");

    public string AudioModel => Environment.GetEnvironmentVariable("AZURE_OPENAI_AUDIO_DEPLOYMENT") ?? "whisper";

    public string SkillsDirectory => WelvidexAIConfigExtensions.Default().SkillsPath;

    public IReadOnlyList<WelvidexAITool> AzureTools => WelvidexAIConfigExtensions.Default().GetAllToolsByCategory();
}

/// <summary>
/// The Azure OpenAI and search settings of each region, from environment variables. No address or
/// key is kept in the code: without settings the factory reports the missing configuration.
/// </summary>
public static class DefaultValues
{
    public static string? EndpointEU => Setting("AZURE_OPENAI_ENDPOINT_EU") ?? EnvironmentVariables.GetEndpoint();
    public static string? EndpointUS => Setting("AZURE_OPENAI_ENDPOINT_US") ?? EnvironmentVariables.GetEndpoint();
    public static string? ApiKeyEU => Setting("AZURE_OPENAI_API_KEY_EU") ?? EnvironmentVariables.GetAPIKey();
    public static string? ApiKeyUS => Setting("AZURE_OPENAI_API_KEY_US") ?? EnvironmentVariables.GetAPIKey();
    public static string ModelEU => Setting("AZURE_OPENAI_DEPLOYMENT_EU") ?? "gpt-5.4";
    public static string ModelUS => Setting("AZURE_OPENAI_DEPLOYMENT_US") ?? "gpt-5.4";
    public static string? SSEndpoint => Setting("WELVIDEX_SEARCH_ENDPOINT");
    public static string? SSIndexName => Setting("WELVIDEX_SEARCH_INDEX");
    public static string? SSApiKey => Setting("WELVIDEX_SEARCH_KEY");
    /// <summary>The Sweden region deployment that serves speech to text.</summary>
    public static string? sweForEndpoint => Setting("AZURE_OPENAI_AUDIO_ENDPOINT") ?? EnvironmentVariables.GetEndpoint();
    public static string? sweForApiKey => Setting("AZURE_OPENAI_AUDIO_API_KEY") ?? EnvironmentVariables.GetAPIKey();

    private static string? Setting(string name) => Environment.GetEnvironmentVariable(name);
}

/// <summary>The Azure OpenAI endpoint and key of the environment.</summary>
public static class EnvironmentVariables
{
    public static string? GetEndpoint() => Environment.GetEnvironmentVariable("AZURE_OPENAI_ENDPOINT");

    public static string? GetAPIKey() => Environment.GetEnvironmentVariable("AZURE_OPENAI_API_KEY");
}

/// <summary>Whether model calls are traced with their contents (setting WELVIDEX_AI_TRACING=true).</summary>
public sealed class DeploymentSettings
{
    public static DeploymentSettings Instance { get; } = new();

    public bool ShouldEnableTracing()
        => string.Equals(Environment.GetEnvironmentVariable("WELVIDEX_AI_TRACING"), "true", StringComparison.OrdinalIgnoreCase);
}

/// <summary>Writes each model call and its answer to the assistant's log when the host turned logging on.</summary>
public sealed class LoggingDelegatingChatClient : DelegatingChatClient
{
    public LoggingDelegatingChatClient(IChatClient innerClient)
        : base(innerClient)
    {
    }

    public override async Task<ChatResponse> GetResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
    {
        var list = messages.ToList();
        var response = await base.GetResponseAsync(list, options, cancellationToken).ConfigureAwait(false);
        if (WelvidexAIConfig.Instance.Logging)
            LoggingService.Instance.Log("Model", $"{list.Count} messages, last: {list.LastOrDefault()?.Text}\nAnswer: {response.Text}");
        return response;
    }
}

/// <summary>Names used in the tool invocation log.</summary>
public static class AgentConstants
{
    public const string MainAgentName = "WelvidexAssistant";
    public const string UnknownToolName = "unknown tool";
    public const string UnknownError = "unknown error";
}
