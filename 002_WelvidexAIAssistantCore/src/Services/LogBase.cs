namespace Welvidex.AIAssistant.Contracts;

/// <summary>Messages the assistant's services report.</summary>
public static class LogBase
{
    public static string AzureOpenAiEmbeddingEndpointMustBeConfigured() => "Azure OpenAI embedding endpoint must be configured.";

    public static string Unknown() => "Unknown";
}
