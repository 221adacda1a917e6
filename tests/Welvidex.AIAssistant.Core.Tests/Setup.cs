/*
 * Prepares the process for the assistant core tests. A module initializer moves the XDG config and
 * data folders into a fresh temporary directory, puts a token in the environment and writes a
 * licence feature name into the manager assembly's .config file. Servers is an xUnit collection
 * fixture that starts three local servers once for the "servers" collection, points environment
 * variables at their base URLs and disposes them when the collection ends. Assistant wraps an
 * agent in an AssistantService and gathers what it answers into one list. All of this goes through
 * process-wide environment variables and a shared file on disk, so the state is global to the test
 * run.
 */
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using LanguageModels;
using StorageServices;
using Welvidex.AIAssistant.Core.Agents;
using Welvidex.AIAssistant.Core.Services;
using WelvidexAiAssistantManagerNet.Services.Base;
using Xunit;

namespace Welvidex.AIAssistant.Core.Tests;

internal static class Setup
{
    public const string Feature = "AIAssistant.Tests";

    /// <summary>A temporary home, a signed-in user, and a licence feature for this test program.</summary>
    [ModuleInitializer]
    internal static void Init()
    {
        // CreateTempSubdirectory makes a unique folder on each run, so config and data written by
        // the code under test land there and not in the real user profile.
        string home = Directory.CreateTempSubdirectory("assistant-home").FullName;
        foreach (var (name, folder) in new[] { ("XDG_CONFIG_HOME", "config"), ("XDG_DATA_HOME", "data") })
            Environment.SetEnvironmentVariable(name, Directory.CreateDirectory(Path.Combine(home, folder)).FullName);
        // The middle token segment is the base64 of this 16-byte JSON with its padding trimmed: 16
        // bytes encode to 24 characters ending in "==", which leaves 22.
        string claims = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"oid\":\"user-1\"}")).TrimEnd('=');
        // The token has three dot-separated parts, and the claims built above are the middle one.
        Environment.SetEnvironmentVariable("WELVIDEX_B2C_TOKEN", $"e30.{claims}.sig");
        // This runs at module load, so the feature name is already in the config file before any
        // test builds a service.
        SetFeatureName(Feature);
    }

    /// <summary>Writes the licence feature of this program into the manager assembly's settings (null removes it).</summary>
    public static void SetFeatureName(string? feature)
    {
        // The file edited is the one beside the assembly that defines ConfigurationManagerClass,
        // named by that assembly's location plus ".config"; XDocument.Load throws if it is absent.
        string path = typeof(ConfigurationManagerClass).Assembly.Location + ".config";
        var config = XDocument.Load(path);
        // Root and appSettings are taken to exist; if either is missing, the null-forgiving
        // operators turn that into a NullReferenceException.
        var settings = config.Root!.Element("appSettings")!;
        // The key carries the active software name as a suffix, so each product keeps its own
        // entry.
        string key = "ConsumptionFeatureName." + SoftwareUtils.GetActiveSoftware();
        // Every add element with this key is removed first, so at most one remains after a first
        // write, an overwrite or a removal with null.
        settings.Elements("add").Where(e => (string?)e.Attribute("key") == key).Remove();
        if (feature != null)
            settings.Add(new XElement("add", new XAttribute("key", key), new XAttribute("value", feature)));
        // Each call saves back to disk, so only code that reads the file after this sees the
        // change.
        config.Save(path);
    }
}

/// <summary>The stand-in servers, started once; the settings point the assistant at them.</summary>
public sealed class Servers : IAsyncLifetime
{
    /// <summary>
    /// These start as null! and are set in InitializeAsync before the collection's tests run;
    /// reading them earlier gives null.
    /// </summary>
    public LanguageModelServer Model { get; private set; } = null!;
    public GraphStorageServer Storage { get; private set; } = null!;
    public SearchIndexServer Search { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        Model = await LanguageModelServer.StartAsync();
        // "client-1" and "search-key" must match SHPOINT_CLIENT_ID and WELVIDEX_SEARCH_KEY below,
        // so each pair has to change together.
        Storage = await GraphStorageServer.StartAsync("client-1");
        Search = await SearchIndexServer.StartAsync("search-key");
        // Environment variables are process-wide, so once the fixture has started, any test in
        // this program sees these URLs.
        foreach (var (name, value) in new[]
        {
            ("WELVIDEX_PROXY_URL", Model.BaseUrl), ("AZURE_OPENAI_ENDPOINT", Model.BaseUrl), ("AZURE_OPENAI_API_KEY", "model-key"),
            ("WELVIDEX_SEARCH_ENDPOINT", Search.BaseUrl), ("WELVIDEX_SEARCH_KEY", "search-key"), ("WELVIDEX_SEARCH_INDEX", "documents"),
            ("WELVIDEX_GRAPH_URL", Storage.BaseUrl + "/v1.0"), ("WELVIDEX_SIGNIN_URL", Storage.BaseUrl), ("SHPOINT_CLIENT_ID", "client-1"),
        })
            Environment.SetEnvironmentVariable(name, value);
    }

    /// <summary>
    /// Servers are disposed in start order; if one dispose throws, the ones after it are not
    /// disposed.
    /// </summary>
    public async Task DisposeAsync()
    {
        await Model.DisposeAsync();
        await Storage.DisposeAsync();
        await Search.DisposeAsync();
    }

    /// <summary>An assistant on an agent of the given factory, cost tracking off, collecting what it answers.</summary>
    public static (AssistantService Service, List<string> Answers) Assistant(Microsoft.Agents.AI.AIAgent agent, bool isTrackingCosts = false)
    {
        var service = new AssistantService(agent, null, isTrackingCosts);
        var answers = new List<string>();
        // Only non-user messages are kept, so the prompt itself never reaches Answers. Streaming
        // chunks are appended to the same list, so Answers holds chunks and whole messages in
        // arrival order.
        service.MessageReceived += (_, message) => { if (!message.IsUser) answers.Add(message.Content); };
        service.StreamingUpdate += (_, text) => answers.Add(text);
        return (service, answers);
    }
}

/// <summary>
/// The name binds every class marked [Collection("servers")] to one shared Servers instance, and
/// xUnit runs the tests of one collection one after another.
/// </summary>
[CollectionDefinition("servers")]
public sealed class ServersCollection : ICollectionFixture<Servers>
{
}
