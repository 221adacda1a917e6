using System.Text;

namespace Welvidex.AIAssistant.Core.Configuration;

/// <summary>
/// The assistant's own folder and the encoding of its text files. Everything the assistant keeps
/// for a user lives under the roaming application data folder, in Welvidex\AIAssistant.
/// </summary>
public static class GlobalConfiguration
{
    public static Encoding DefaultEncoding { get; } = new UTF8Encoding(false);

    public static string GetBaseAppData() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
        "Welvidex", "AIAssistant");

    /// <summary>The per-user key of the user's files: the Windows user name.</summary>
    public static string GetUserMainFolder() => Environment.UserName;
}

/// <summary>
/// The application registered for the cloud document storage and its sign-in host, from settings
/// (environment variables); no secret is kept in the code.
/// </summary>
public static class ConfigHelper
{
    public static string? GraphClientID => Environment.GetEnvironmentVariable("SHPOINT_CLIENT_ID");

    public static string? GraphClientSecret => Environment.GetEnvironmentVariable("SHPOINT_CLIENT_SECRET");

    public static string SignInBaseUrl => (Environment.GetEnvironmentVariable("WELVIDEX_SIGNIN_URL") ?? "https://login.microsoftonline.com").TrimEnd('/');

    public static string GraphBaseUrl => (Environment.GetEnvironmentVariable("WELVIDEX_GRAPH_URL") ?? "https://graph.microsoft.com/v1.0").TrimEnd('/');
}

/// <summary>
/// Texts the retrieval code exchanges: the keyword extractor's "nothing to search" answer, the
/// parts of OnDemandRagService's answers that mean no content was found, and the heading of the
/// retrieved context.
/// </summary>
public static class Constant
{
    public const string NONE = "NONE";
    public const string NO_DOCUMENTS_FOUND = "No files found";
    public const string NO_RELEVANT_INFO = "no text content could be extracted";
    public const string NO_DOCUMENTS = "No active storage connections";
    public const string ERROR_SEARCHING = "Query is empty";
    public const string USER_CONTEXT_PREFIX = "Excerpts from the user's connected storage that may answer the question:\n\n";
}
