// Example: upload a file, list its folder and download it again with TelraNia.
// Usage: dotnet run --project examples/TelraNia.Example [-- <baseUrl> <apiKey>]
// Without arguments it starts the web API stand-in (stubs/TelraNiaApi) on a free local port.
using TelraNia;
using TelraNiaApi;

await using var standIn = args.Length < 2 ? await TelraNiaApiServer.StartAsync("demo-key") : null;
string baseUrl = standIn?.BaseUrl ?? args[0];
string apiKey = standIn?.ApiKey ?? args[1];

string token = string.Empty;
UploaderClient.Init(apiKey, baseUrl, "example-client", "example-app", ref token);
if (string.IsNullOrEmpty(token)) return Fail($"no token from {baseUrl}: the key was refused or the server cannot be reached");
Console.WriteLine($"token expired: {JwtTokenHelper.IsJwtTokenExpired(token)}");

string local = Path.Combine(Path.GetTempPath(), "telrania-example.txt");
File.WriteAllText(local, "hello from TelraNia");
if (!UploaderClient.SendFileFromDisk("examples", "hello.txt", local, token)) return Fail("upload failed");
Console.WriteLine("uploaded: examples/hello.txt");

DownloaderClient.Init(baseUrl, token);
var files = new List<string>();
if (!DownloaderClient.CheckDirectoryContent("examples", ref files)) return Fail("listing failed");
Console.WriteLine($"folder holds: {string.Join(", ", files)}");

string downloads = Directory.CreateTempSubdirectory("telrania").FullName;
if (!DownloaderClient.DownloadFile("examples/hello.txt", downloads)) return Fail("download failed");
Console.WriteLine($"downloaded: {File.ReadAllText(Path.Combine(downloads, "hello.txt"))}");
return 0;

static int Fail(string what)
{
    Console.Error.WriteLine(what);
    return 1;
}
