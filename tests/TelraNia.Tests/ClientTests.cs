/*
 * Starts the API server once for the class and checks the upload and download clients against it.
 * The checks cover token issue and expiry, file round trips with awkward names, directory listing,
 * deletion, a refused key and missing files. ServerFixture starts the server, and its Init call
 * also fills the token that the tests pass to each upload. One test hooks the HTTP client's
 * diagnostics to see which requests carry the API key.
 */
using System.Diagnostics;
using TelraNia;
using TelraNiaApi;
using Xunit;

namespace TelraNia.Tests;

public sealed class ServerFixture : IAsyncLifetime
{
    /// <summary>
    /// Init calls and the server both use this key.
    /// </summary>
    public const string Key = "test-key";
    public TelraNiaApiServer Server { get; private set; } = null!;
    public string Token = string.Empty;
    /// <summary>
    /// This holds the first Init's result, which the token test checks.
    /// </summary>
    public bool FirstInit;

    public async Task InitializeAsync()
    {
        Server = await TelraNiaApiServer.StartAsync(Key);
        // Token is filled through ref, and the downloader is then given the same URL and token.
        FirstInit = UploaderClient.Init(Key, Server.BaseUrl, "client-1", "app-1", ref Token);
        DownloaderClient.Init(Server.BaseUrl, Token);
    }

    public async Task DisposeAsync() => await Server.DisposeAsync();
}

// The clients keep their settings in static fields, so every test shares one server and runs in turn.
public class ClientTests : IClassFixture<ServerFixture>
{
    private readonly ServerFixture _f;
    private readonly string _folder = Directory.CreateTempSubdirectory("telrania").FullName;

    public ClientTests(ServerFixture fixture) => _f = fixture;

    [Fact]
    public void Init_GetsAFreshToken_AndDoesNothingWhenKeyAndUrlAreUnchanged()
    {
        Assert.True(_f.FirstInit);
        // A JWT has three dot-separated parts: header, payload and signature.
        Assert.Equal(3, _f.Token.Split('.').Length);
        Assert.False(JwtTokenHelper.IsJwtTokenExpired(_f.Token));

        string token = "unchanged";
        // Init with the same key and URL returns false and leaves the ref token as passed.
        Assert.False(UploaderClient.Init(ServerFixture.Key, _f.Server.BaseUrl, "client-1", "app-1", ref token));
        Assert.Equal("unchanged", token);
    }

    [Fact]
    public void SendFileFromDisk_ThenDownloadFile_RoundTripsTheBytes()
    {
        string local = Path.Combine(_folder, "source.bin");
        // The byte 0 and the byte 250 are included among the bytes sent.
        byte[] data = [1, 2, 3, 250, 0, 7];
        File.WriteAllBytes(local, data);

        Assert.True(UploaderClient.SendFileFromDisk("drawings", "plan.dwg", local, _f.Token));
        Assert.True(DownloaderClient.DownloadFile("drawings/plan.dwg", _folder));

        Assert.Equal(data, File.ReadAllBytes(Path.Combine(_folder, "plan.dwg")));

        // Names with query and fragment characters go up and come back.
        foreach (string name in new[] { "x&y.txt", "p+q.txt", "r#s.txt" })
        {
            Assert.True(UploaderClient.SendFileFromDisk("odd names", name, local, _f.Token));
            Assert.True(DownloaderClient.DownloadFile("odd names/" + name, _folder));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(_folder, name)));
        }
        var files = new List<string>();
        Assert.True(DownloaderClient.CheckDirectoryContent("odd names", ref files));
        // The folder holds the three odd names only.
        Assert.Equal(3, files.Count);
    }

    [Fact]
    public void SendFileContent_ListDirectory_DeleteFile()
    {
        Assert.True(UploaderClient.SendFileContent("settings", "a.json", "{\"a\":1}", _f.Token));
        Assert.True(UploaderClient.SendFileContent("settings", "b.json", "{\"b\":2}", _f.Token));
        var files = new List<string>();
        Assert.True(DownloaderClient.CheckDirectoryContent("settings", ref files));
        // The listing gives full paths, folder included, in name order.
        Assert.Equal(["settings/a.json", "settings/b.json"], files);

        Assert.True(UploaderClient.DeleteFile("settings", "a.json", _f.Token));
        // A second delete of the same file fails.
        Assert.False(UploaderClient.DeleteFile("settings", "a.json", _f.Token));
        Assert.True(DownloaderClient.CheckDirectoryContent("settings", ref files));
        Assert.Equal(["settings/b.json"], files);
        Assert.True(DownloaderClient.DownloadFile("settings/b.json", _folder));
        Assert.Equal("{\"b\":2}", File.ReadAllText(Path.Combine(_folder, "b.json")));
    }

    [Fact]
    public void ExpiredToken_IsNoticedByTheHelper_AndRefusedByTheServer()
    {
        try
        {
            _f.Server.TokenLifetime = TimeSpan.FromMinutes(4);
            string nearlyExpired = UploaderClient.GetJwtToken("client-1", "app-1");
            // A token with four minutes left already counts as expired for the helper, yet the
            // server still accepts it.
            Assert.True(JwtTokenHelper.IsJwtTokenExpired(nearlyExpired));
            Assert.True(UploaderClient.SendFileContent("expiry", "c.json", "{}", nearlyExpired));

            _f.Server.TokenLifetime = TimeSpan.FromMinutes(-1);
            string expired = UploaderClient.GetJwtToken("client-1", "app-1");
            Assert.True(JwtTokenHelper.IsJwtTokenExpired(expired));
            // A token issued with a negative lifetime is refused by the server.
            Assert.False(UploaderClient.SendFileContent("expiry", "d.json", "{}", expired));
        }
        finally
        {
            // The one-hour lifetime is put back even if an assertion fails.
            _f.Server.TokenLifetime = TimeSpan.FromHours(1);
        }
        Assert.True(JwtTokenHelper.IsJwtTokenExpired("not-a-token"));
        // Strings that do not parse as tokens, even ones with three parts, count as expired.
        Assert.True(JwtTokenHelper.IsJwtTokenExpired("a.b.c"));
    }

    [Fact]
    public void GetJwtToken_KeepsTheApiKeyOffRequestsSentMeanwhile()
    {
        // Seen through the HTTP client's diagnostics: path -> whether the request carried the key.
        var carriedKey = new Dictionary<string, bool>();
        var subscriptions = new List<IDisposable>();
        // Each listener is watched for the HTTP handler's request-start events. Inner
        // subscriptions are added to the same list so that finally disposes them all.
        subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
        {
            if (listener.Name != "HttpHandlerDiagnosticListener") return;
            subscriptions.Add(listener.Subscribe(new Observer<KeyValuePair<string, object?>>(e =>
            {
                if (e.Key != "System.Net.Http.HttpRequestOut.Start") return;
                // The event payload's Request property is read by reflection, since its type is
                // not public.
                var request = (HttpRequestMessage)e.Value!.GetType().GetProperty("Request")!.GetValue(e.Value)!;
                carriedKey[request.RequestUri!.AbsolutePath] = request.Headers.Contains("X-Api-Key");
                // An upload from another caller while the token request is on its way.
                if (request.RequestUri.AbsolutePath == "/api/auth/token")
                    UploaderClient.SendFileContent("meanwhile", "f.json", "{}", _f.Token);
            })));
        })));
        try
        {
            Assert.NotNull(UploaderClient.GetJwtToken("client-1", "app-1"));
        }
        finally
        {
            subscriptions.ForEach(s => s.Dispose());
        }
        Assert.True(carriedKey["/api/auth/token"]);
        // The upload started during the token request must go out without the key.
        Assert.False(carriedKey["/api/blob/upload-content"]);
    }

    [Fact]
    public void RefusedApiKey_GivesNoToken_AndNoUpload()
    {
        string token = "old";
        try
        {
            // A changed key makes Init return true. The refused key then leaves the token null.
            Assert.True(UploaderClient.Init("wrong-key", _f.Server.BaseUrl, "client-1", "app-1", ref token));
            Assert.Null(token);
            // An empty client id gives no token either.
            Assert.Null(UploaderClient.GetJwtToken("", "app-1"));
            Assert.False(UploaderClient.SendFileContent("refused", "e.json", "{}", token!));
        }
        finally
        {
            // The proper key is restored for the other tests, whatever happened above.
            UploaderClient.Init(ServerFixture.Key, _f.Server.BaseUrl, "client-1", "app-1", ref token);
        }
        // The server's blob store is checked directly, so the refused upload left nothing behind.
        Assert.False(_f.Server.Blobs.ContainsKey("refused/e.json"));
    }

    [Fact]
    public void MissingFiles_FailWithFalse()
    {
        Assert.False(DownloaderClient.DownloadFile("drawings/none.dwg", _folder));
        // A failed download must not leave an empty local file.
        Assert.False(File.Exists(Path.Combine(_folder, "none.dwg")));
        Assert.False(UploaderClient.SendFileFromDisk("drawings", "x.dwg", Path.Combine(_folder, "absent.bin"), _f.Token));
        Assert.False(_f.Server.Blobs.ContainsKey("drawings/x.dwg"));
    }
}

/// <summary>
/// Adapts a lambda to IObserver, ignoring errors and completion.
/// </summary>
file sealed class Observer<T>(Action<T> onNext) : IObserver<T>
{
    public void OnNext(T value) => onNext(value);
    public void OnError(Exception error) { }
    public void OnCompleted() { }
}
