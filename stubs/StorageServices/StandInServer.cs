// STAND-IN support: the start and stop shared by the servers of this project (GraphStorageServer,
// SearchIndexServer), each a small ASP.NET Core server on 127.0.0.1; and Main, which runs both.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace StorageServices;

public abstract partial class StandInServer : IAsyncDisposable
{
    private WebApplication? _app;
    private X509Certificate2? _certificate;
    public string BaseUrl { get; private set; } = string.Empty;

    protected abstract void Map(WebApplication app);

    /// <summary>Starts the server on 127.0.0.1; port 0 takes a free port. With https, it serves TLS with a
    /// self-signed certificate for 127.0.0.1 that it adds to the user's trusted roots until it stops.</summary>
    protected async Task StartOnAsync(int port, bool https = false)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        if (https)
        {
            _certificate = TrustedCertificate();
            builder.WebHost.UseKestrelHttpsConfiguration();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(_certificate)));
        }
        else builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        _app = builder.Build();
        Map(_app);
        await _app.StartAsync();
        BaseUrl = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
    }

    public Task WaitForShutdownAsync() => _app!.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        if (_app != null) await _app.DisposeAsync();
        if (_certificate == null) return;
        using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser, OpenFlags.ReadWrite);
        roots.Remove(_certificate);
    }

    private static X509Certificate2 TrustedCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        var now = DateTimeOffset.UtcNow;
        using var created = request.CreateSelfSigned(now.AddMinutes(-5), now.AddDays(7));
        var certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
        using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser, OpenFlags.ReadWrite);
        roots.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
        return certificate;
    }

    /// <summary>The lower-case words of a text, as both servers match them.</summary>
    internal static IEnumerable<string> Words(string? text)
        => WordPattern().Matches(text ?? string.Empty).Select(m => m.Value.ToLowerInvariant());

    [GeneratedRegex(@"[\p{L}\p{N}]+")]
    private static partial Regex WordPattern();

    /// <summary>Runs both servers: [graph port (5081)] [search port (5082)] [folder whose files they serve].</summary>
    public static async Task Main(string[] args)
    {
        string clientId = Environment.GetEnvironmentVariable("SHPOINT_CLIENT_ID") ?? "demo-client";
        string searchKey = Environment.GetEnvironmentVariable("WELVIDEX_SEARCH_API_KEY") ?? "demo-key";
        await using var graph = await GraphStorageServer.StartAsync(clientId, args.Length > 0 ? int.Parse(args[0]) : 5081);
        await using var search = await SearchIndexServer.StartAsync(searchKey, args.Length > 1 ? int.Parse(args[1]) : 5082);
        var (access, refresh) = graph.SignIn("demo", "demo-drive");
        foreach (var file in args.Length > 2 ? Directory.GetFiles(args[2]) : [])
        {
            string id = Path.GetFileName(file);
            var modified = File.GetLastWriteTimeUtc(file);
            graph.AddFile("demo-drive", id, id, File.ReadAllBytes(file), modified);
            search.AddDocument("documents", new Dictionary<string, object>
            {
                ["id"] = id, ["metadata_spo_item_name"] = id, ["metadata_spo_item_weburi"] = graph.WebUrl("demo-drive", id),
                ["metadata_spo_item_size"] = new FileInfo(file).Length, ["metadata_spo_item_last_modified"] = modified.ToString("o"),
                ["content"] = File.ReadAllText(file),
            });
        }
        Console.WriteLine($"Graph/sign-in stand-in on {graph.BaseUrl} (client id {clientId}; user demo, drive demo-drive)");
        Console.WriteLine($"  access token {access}\n  refresh token {refresh}");
        Console.WriteLine($"Search stand-in on {search.BaseUrl} (api-key {searchKey}, index documents); Ctrl+C stops them.");
        await Task.WhenAny(graph.WaitForShutdownAsync(), search.WaitForShutdownAsync());
    }
}
