/*
 * Searches a user's SharePoint and OneDrive files through Microsoft Graph, fetches a chosen file's
 * bytes, and lists the sites and personal drive the user can reach. Every public operation first
 * calls GetValidConnectionAsync, which loads the user's stored connection and, when the access
 * token is near expiry, exchanges the refresh token for a new one and saves it back to the shared
 * store. CoarseSearchAsync sends a raw Graph search request and packs the drive id and item id of
 * each hit into one FileId string. FetchContentAsync later splits that string to find the item.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Welvidex.AIAssistant.Core.Configuration;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.Core.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace Welvidex.AIAssistant.Core.Connectors;

/// <summary>
/// SharePoint connector using Microsoft Graph API.
/// Searches SharePoint documents by keyword.
/// </summary>
public class SharePointConnector : IStorageConnector
{
    /// <summary>
    /// Shared store that holds each user's tokens; refreshed tokens and expired status are written
    /// back to it.
    /// </summary>
    private readonly UserStorageConnectionStore _connectionStore;

    /// <summary>
    /// Extensions are compared case-insensitively, so a URL ending in ".PDF" passes the same as
    /// ".pdf".
    /// </summary>
    private static readonly HashSet<string> AllowedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".pdf",
        ".docx",
        ".txt"
    };

    public string SourceType => "SharePoint";

    public SharePointConnector(UserStorageConnectionStore connectionStore)
    {
        _connectionStore = connectionStore ?? throw new ArgumentNullException(nameof(connectionStore));
    }

    /// <summary>
    /// Returns an empty list, without throwing, when the user has no usable connection or Graph
    /// answers with a non-success status.
    /// </summary>
    public async Task<IReadOnlyList<FileReference>> CoarseSearchAsync(
        string userId, string query, int maxResults, CancellationToken ct)
    {
        var connection = await GetValidConnectionAsync(userId, ct).ConfigureAwait(false);
        if (connection == null)
            return Array.Empty<FileReference>();

        var results = new List<FileReference>();

        // Collapses runs of spaces and trims the ends, so "  q1   report " becomes "q1 report";
        // only the space character is split on.
        var searchQuery = string.Join(" ", query.Split(' ', StringSplitOptions.RemoveEmptyEntries));

        var body = new
        {
            requests = new[]
            {
                new
                {
                    // One search request over drive items; the page size sent to Graph is capped
                    // at 25 whatever maxResults is.
                    entityTypes = new[] { "driveItem" },
                    query = new { queryString = searchQuery },
                    from = 0,
                    size = Math.Min(maxResults, 25)
                }
            }
        };

        using var httpClient = new HttpClient();
        // The stored access token is sent as the bearer value exactly as held in the connection.
        httpClient.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", connection.EncryptedAccessToken);

        var requestContent = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

        var response = await httpClient.PostAsync(ConfigHelper.GraphBaseUrl + "/search/query",
            requestContent, ct).ConfigureAwait(false);

        var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            return results;
        }

        using var doc = JsonDocument.Parse(content);
        if (doc.RootElement.TryGetProperty("value", out var valueArr) &&
            valueArr.ValueKind == JsonValueKind.Array)
        {
            // Counts every hit in the response order, including hits skipped below, so the rank
            // stays tied to Graph's position.
            int index = 0;
            foreach (var item in valueArr.EnumerateArray())
            {
                if (!item.TryGetProperty("hitsContainers", out var containers) ||
                    containers.ValueKind != JsonValueKind.Array)
                    continue;

                foreach (var container in containers.EnumerateArray())
                {
                    if (!container.TryGetProperty("hits", out var hits) ||
                        hits.ValueKind != JsonValueKind.Array)
                        continue;

                    foreach (var hit in hits.EnumerateArray())
                    {
                        index++;

                        // Hits without a resource object are skipped but still used up a rank
                        // number above.
                        if (!hit.TryGetProperty("resource", out var resource) ||
                            resource.ValueKind != JsonValueKind.Object)
                            continue;

                        var hitId = hit.TryGetProperty("hitId", out var hHitId) ? hHitId.GetString() : null;
                        var webUrl = resource.TryGetProperty("webUrl", out var hUrl) ? hUrl.GetString() : null;
                        // Falls back to the hit id when the resource has no name.
                        var name = resource.TryGetProperty("name", out var hName) ? hName.GetString() : hitId;
                        var id = resource.TryGetProperty("id", out var hId) ? hId.GetString() : null;

                        string? folder = null;
                        string? driveId = null;
                        if (resource.TryGetProperty("parentReference", out var hParent) &&
                            hParent.ValueKind == JsonValueKind.Object)
                        {
                            folder = hParent.TryGetProperty("name", out var hsName) ? hsName.GetString() : null;
                            driveId = hParent.TryGetProperty("driveId", out var hDrive) ? hDrive.GetString() : null;
                        }

                        string? location = null;
                        if (resource.TryGetProperty("sharepointIds", out var hIds) &&
                            hIds.ValueKind == JsonValueKind.Object)
                            location = hIds.TryGetProperty("siteUrl", out var hSite) ? hSite.GetString() : null;

                        // Stays 0 when size is missing or not an integer.
                        long sizeBytes = 0;
                        if (resource.TryGetProperty("size", out var hSize))
                            hSize.TryGetInt64(out sizeBytes);

                        // Defaults to the current UTC time when lastModifiedDateTime is missing or
                        // unparseable.
                        var modifiedAt = DateTime.UtcNow;
                        if (resource.TryGetProperty("lastModifiedDateTime", out var hMod) &&
                            DateTime.TryParse(hMod.GetString(), out var dt))
                            modifiedAt = dt.ToUniversalTime();

                        if (string.IsNullOrWhiteSpace(webUrl)) continue;

                        // The extension is taken from the web URL, not from the name, so a hit
                        // whose URL ends in ".xlsx" is dropped even if it has a name.
                        var ext = Path.GetExtension(webUrl);
                        if (!AllowedExtensions.Contains(ext))
                            continue;

                        if (string.IsNullOrWhiteSpace(name)) continue;

                        // Reciprocal rank: the first hit scores 1.0, and the fourth scores 0.25
                        // even if hits two and three were filtered out.
                        var score = 1.0 / index;

                        // Title becomes "Reports/q1.pdf" when the parent folder is "Reports";
                        // FileId becomes "D1|I9" for drive D1 and item I9, or just the item id
                        // when no drive id was given.
                        results.Add(new FileReference
                        {
                            Title = !string.IsNullOrWhiteSpace(folder) ? folder + "/" + name : name,
                            SourceType = SourceType,
                            OriginalUrl = webUrl,
                            FileId = driveId != null ? driveId + "|" + id : id,
                            SizeBytes = sizeBytes,
                            LastModified = modifiedAt,
                            RelevanceScore = score
                        });

                        // The same limit is checked at each loop level so that reaching maxResults
                        // ends all three loops.
                        if (results.Count >= maxResults) break;
                    }

                    if (results.Count >= maxResults) break;
                }

                if (results.Count >= maxResults) break;
            }
        }

        return results;
    }

    /// <summary>
    /// Throws rather than returning empty when no valid connection exists, unlike the search
    /// method.
    /// </summary>
    public async Task<Stream> FetchContentAsync(string userId, string fileId, CancellationToken ct)
    {
        var connection = await GetValidConnectionAsync(userId, ct).ConfigureAwait(false);
        if (connection == null)
            throw new InvalidOperationException("No valid SharePoint connection for user");

        var graphClient = CreateGraphClient(connection);

        // Splits on the first '|' as written by CoarseSearchAsync: "D1|I9" gives drive D1 and item
        // I9. A string with no '|' or one starting with '|' is treated whole as an item id.
        var separatorIndex = fileId.IndexOf('|');
        string driveId;
        string itemId;

        if (separatorIndex > 0)
        {
            driveId = fileId.Substring(0, separatorIndex);
            itemId = fileId.Substring(separatorIndex + 1);
        }
        else
        {
            // Without a drive id the item is looked up in the signed-in user's own drive.
            var drive = await graphClient.Me.Drive.GetAsync(cancellationToken: ct).ConfigureAwait(false);
            if (drive == null)
                throw new InvalidOperationException("Could not find user's default drive");
            driveId = drive.Id;
            itemId = fileId;
        }

        // Get item metadata first to check for a download URL
        var driveItem = await graphClient.Drives[driveId].Items[itemId].GetAsync(cancellationToken: ct).ConfigureAwait(false);
        if (driveItem == null)
            throw new InvalidOperationException($"Drive item '{fileId}' not found");

        // Use the download URL if available
        if (driveItem.AdditionalData?.TryGetValue("@microsoft.graph.downloadUrl", out var urlObj) == true &&
            urlObj is string mediaUrl && !string.IsNullOrWhiteSpace(mediaUrl))
        {
            // The download URL is fetched with a fresh client that sends no bearer header, and the
            // whole file is buffered in memory.
            using var httpClient = new HttpClient();
            var downloadBytes = await httpClient.GetByteArrayAsync(mediaUrl).ConfigureAwait(false);
            return new MemoryStream(downloadBytes);
        }

        // Fallback: use Graph API content stream
        var contentStream = await graphClient.Drives[driveId].Items[itemId].Content
            .GetAsync(cancellationToken: ct).ConfigureAwait(false);

        // A missing content stream yields an empty stream, not an exception.
        if (contentStream == null)
            return new MemoryStream();

        var memoryStream = new MemoryStream();
        await contentStream.CopyToAsync(memoryStream).ConfigureAwait(false);
        // Rewinds after copying so the caller reads from the first byte.
        memoryStream.Position = 0;
        return memoryStream;
    }

    /// <summary>
    /// Collects sites matching the "*" search plus the user's personal drive, each marked for
    /// indexing by default.
    /// </summary>
    public async Task<DiscoveryResult> DiscoverResourcesAsync(string userId, CancellationToken ct)
    {
        var connection = await GetValidConnectionAsync(userId, ct).ConfigureAwait(false);
        if (connection == null)
            throw new InvalidOperationException("No SharePoint connection found. Please connect first.");

        var graphClient = CreateGraphClient(connection);
        var result = new DiscoveryResult { SourceType = SourceType };

        var sitesResponse = await graphClient.Sites.GetAsync(config =>
        {
            config.QueryParameters.Search = "*";
        }, ct).ConfigureAwait(false);

        if (sitesResponse?.Value != null)
        {
            foreach (var site in sitesResponse.Value)
            {
                // Prefers the display name, then the site name, then a placeholder.
                var displayName = site.DisplayName ?? site.Name ?? "(Unnamed Site)";
                result.Resources.Add(new DiscoveredResource
                {
                    Id = site.Id,
                    Name = displayName,
                    Type = "Site",
                    SelectedForIndexing = true
                });
            }
        }

        var drive = await graphClient.Me.Drive.GetAsync(cancellationToken: ct).ConfigureAwait(false);
        if (drive != null)
        {
            result.Resources.Add(new DiscoveredResource
            {
                Id = drive.Id,
                Name = string.Format("{0} (Personal)", drive.Owner?.User?.DisplayName ?? "OneDrive"),
                Type = "Drive",
                SelectedForIndexing = true,
                SizeBytes = drive.Quota?.Total
            });
        }

        return result;
    }

    /// <summary>
    /// Watching has no effect for this source; both methods complete at once.
    /// </summary>
    public Task StartWatchingAsync(string userId, CancellationToken ct) => Task.CompletedTask;

    public Task StopWatchingAsync(string userId, CancellationToken ct) => Task.CompletedTask;

    /// <summary>
    /// Returns the connection if its token is usable, a refreshed connection after a successful
    /// token exchange, or null when there is no connection or it cannot be refreshed.
    /// </summary>
    private async Task<UserStorageConnection?> GetValidConnectionAsync(string userId, CancellationToken ct)
    {
        var connection = _connectionStore.Get(userId, SourceType);
        if (connection == null)
            return null;

        // A token with no expiry, or one expiring more than two minutes from now, is used as is;
        // one expiring in 90 seconds is refreshed.
        if (!connection.TokenExpiresAt.HasValue || connection.TokenExpiresAt.Value > DateTime.UtcNow.AddMinutes(2))
            return connection;

        // Without a refresh token the method returns null and leaves the stored status unchanged.
        if (string.IsNullOrWhiteSpace(connection.EncryptedRefreshToken))
            return null;

        var clientId = GetSharePointClientId();
        var clientSecret = GetSharePointClientSecret();

        // With no client id configured the refresh is not attempted and the connection is not
        // marked expired.
        if (string.IsNullOrWhiteSpace(clientId))
        {
            return null;
        }

        using var httpClient = new HttpClient();
        var body = new List<KeyValuePair<string, string>>
        {
            new("grant_type", "refresh_token"),
            new("client_id", clientId),
            new("refresh_token", connection.EncryptedRefreshToken),
            new("scope", "Files.Read.All Sites.Read.All User.Read Sites.Search.All")
        };
        // The client secret is optional; the request is sent without it when the variable is
        // empty.
        if (!string.IsNullOrWhiteSpace(clientSecret))
            body.Add(new KeyValuePair<string, string>("client_secret", clientSecret));

        var content = new FormUrlEncodedContent(body);
        var response = await httpClient.PostAsync(
            ConfigHelper.SignInBaseUrl + "/common/oauth2/v2.0/token",
            content, ct).ConfigureAwait(false);

        var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        // A rejected refresh marks the connection Expired and saves it, so the failure stays
        // recorded in the store.
        if (!response.IsSuccessStatusCode)
        {
            connection.Status = Models.ConnectionStatus.Expired;
            _connectionStore.Save(connection);
            return null;
        }

        using var doc = JsonDocument.Parse(responseBody);
        var root = doc.RootElement;

        // New expiry is now plus expires_in seconds, or plus 3600 seconds when the field is
        // absent.
        connection.EncryptedAccessToken = root.GetProperty("access_token").GetString()!;
        connection.TokenExpiresAt = DateTime.UtcNow.AddSeconds(
            root.TryGetProperty("expires_in", out var exp) ? exp.GetInt32() : 3600);

        // Keeps the old refresh token unless the response returns a new string value.
        if (root.TryGetProperty("refresh_token", out var refresh) &&
            refresh.ValueKind == JsonValueKind.String)
        {
            connection.EncryptedRefreshToken = refresh.GetString();
        }

        _connectionStore.Save(connection);
        return connection;
    }

    /// <summary>
    /// Builds a Graph client around the connection's current access token, so it must be created
    /// after GetValidConnectionAsync has run.
    /// </summary>
    private GraphServiceClient CreateGraphClient(UserStorageConnection connection)
    {
        var authProvider = new StorageTokenAuthProvider(connection.EncryptedAccessToken);
        return new GraphServiceClient(authProvider, ConfigHelper.GraphBaseUrl);
    }

    /// <summary>
    /// Both settings come from environment variables and may be null when unset.
    /// </summary>
    private static string GetSharePointClientId()
    {
        return Environment.GetEnvironmentVariable("SHPOINT_CLIENT_ID");
    }

    private static string GetSharePointClientSecret()
    {
        return Environment.GetEnvironmentVariable("SHPOINT_CLIENT_SECRET");
    }
}
