/*
 * Periodically renews one user's OAuth access tokens before they lapse. Start creates a timer that
 * runs a check at once and then every 15 minutes, and Stop disposes it. Each check loads the
 * user's connections from the store and skips those that are not Active or have no expiry time.
 * For SharePoint connections within 30 minutes of expiry, it posts a refresh-token grant to the
 * sign-in token endpoint. A successful refresh saves the new tokens; any other outcome marks the
 * connection Expired, saves it and raises TokenExpired.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.Core.Services;

namespace Welvidex.AIAssistant.Core.Services;

/// <summary>
/// Background service that checks OAuth token expiry and proactively refreshes tokens
/// before they expire, preventing repeated browser popups.
/// Currently supports SharePoint.
/// </summary>
public class TokenManagementService
{
    /// <summary>
    /// Each check reloads the connections from this store and writes every changed connection back
    /// to it.
    /// </summary>
    private readonly UserStorageConnectionStore _connectionStore;
    private Timer? _refreshTimer;
    private readonly TimeSpan _checkInterval = TimeSpan.FromMinutes(15);
    /// <summary>
    /// The threshold is longer than the check interval, so while the timer runs, a token entering
    /// the 30-minute window is checked before it expires.
    /// </summary>
    private readonly TimeSpan _refreshThreshold = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Fired when a token refresh fails and the connection needs manual re-authentication.
    /// </summary>
    public event EventHandler<UserStorageConnection>? TokenExpired;

    public TokenManagementService(UserStorageConnectionStore connectionStore)
    {
        _connectionStore = connectionStore ?? throw new ArgumentNullException(nameof(connectionStore));
    }

    /// <summary>
    /// Starts background token monitoring for a specific user.
    /// </summary>
    public void Start(string userId)
    {
        // A due time of zero runs the first check immediately for the given user.
        _refreshTimer = new Timer(async _ => await CheckAndRefreshTokensAsync(userId).ConfigureAwait(false),
            null, TimeSpan.Zero, _checkInterval);
    }

    /// <summary>
    /// Stops background token monitoring.
    /// </summary>
    public void Stop()
    {
        _refreshTimer?.Dispose();
        // Clearing the field after disposing lets Stop be called again with no effect.
        _refreshTimer = null;
    }

    /// <summary>
    /// Checks all active connections for token expiry and refreshes if needed.
    /// </summary>
    private async Task CheckAndRefreshTokensAsync(string userId)
    {
        try
        {
            var connections = _connectionStore.GetAll(userId);
            foreach (var connection in connections.Where(c => c.Status == ConnectionStatus.Active))
            {
                if (connection.TokenExpiresAt is null) continue;

                // Example: expiry at 10:20 checked at 10:00 gives 20 minutes, which is within the
                // threshold, so the token is refreshed; 45 minutes would be skipped.
                var timeUntilExpiry = connection.TokenExpiresAt.Value - DateTime.UtcNow;
                if (timeUntilExpiry > _refreshThreshold) continue;

                var success = false;
                // Other source types leave success false, so they fall through to the Expired
                // branch.
                if (connection.SourceType == "SharePoint")
                {
                    success = await TryRefreshOAuthTokenAsync(connection).ConfigureAwait(false);
                }

                if (success)
                {
                    _connectionStore.Save(connection);
                }
                else
                {
                    // Only Active connections are scanned, so an Expired one is not checked again
                    // until its status changes.
                    connection.Status = ConnectionStatus.Expired;
                    _connectionStore.Save(connection);
                    TokenExpired?.Invoke(this, connection);
                }
            }
        }
        catch
        {
            // Background service should never crash
        }
    }

    /// <summary>
    /// Attempts to refresh an OAuth access token using the stored refresh token.
    /// </summary>
    private async Task<bool> TryRefreshOAuthTokenAsync(UserStorageConnection connection)
    {
        // Without a refresh token nothing can be renewed, and the caller marks the connection
        // Expired.
        if (string.IsNullOrEmpty(connection.EncryptedRefreshToken))
            return false;

        try
        {
            var clientId = GetSharePointClientId();
            var clientSecret = GetSharePointClientSecret();
            if (string.IsNullOrEmpty(clientId))
                return false;

            using var httpClient = new HttpClient();

            var tokenParams = new List<KeyValuePair<string, string>>
            {
                new("grant_type", "refresh_token"),
                new("client_id", clientId),
                new("refresh_token", connection.EncryptedRefreshToken),
                new("scope", "https://graph.microsoft.com/Files.Read.All offline_access")
            };

            if (!string.IsNullOrEmpty(clientSecret))
                tokenParams.Add(new("client_secret", clientSecret));

            // The parameters are form-encoded, and the client secret is included only when one is
            // configured.
            var content = new FormUrlEncodedContent(tokenParams);
            var response = await httpClient.PostAsync(Configuration.ConfigHelper.SignInBaseUrl + "/common/oauth2/v2.0/token", content).ConfigureAwait(false);

            var responseJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
                return false;

            using var doc = JsonDocument.Parse(responseJson);
            var root = doc.RootElement;

            // Update stored tokens
            connection.EncryptedAccessToken = root.GetProperty("access_token").GetString();
            // expires_in is a number of seconds; when it is absent, 3600 gives a one-hour
            // lifetime.
            connection.TokenExpiresAt = DateTime.UtcNow.AddSeconds(
                root.TryGetProperty("expires_in", out var exp) ? exp.GetInt32() : 3600);

            // The response may omit a new refresh token; in that case the stored one is kept.
            if (root.TryGetProperty("refresh_token", out var newRefresh) && newRefresh.ValueKind == JsonValueKind.String)
                connection.EncryptedRefreshToken = newRefresh.GetString();

            return true;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    private static string? GetSharePointClientId() =>
        Configuration.ConfigHelper.GraphClientID;

    private static string? GetSharePointClientSecret() =>
        Configuration.ConfigHelper.GraphClientSecret;
}
