/*
 * Signs a user in to Microsoft Graph with the authorization-code flow and keeps the resulting
 * tokens as that user's SharePoint connection. AuthenticateAsync listens on a free loopback port
 * and opens the sign-in page in the browser. It waits for the single redirect, answers it with a
 * short page, checks the returned state, and posts the code to the token endpoint. The tokens and
 * their expiry are then written to the connection store.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Welvidex.AIAssistant.Core.Configuration;
using Welvidex.AIAssistant.Core.Models;

namespace Welvidex.AIAssistant.Core.Services;

/// <summary>
/// Connects a user's SharePoint (Microsoft Graph) files: the sign-in runs in the browser, its answer comes back
/// to a loopback address, and the code is exchanged for tokens. The tokens are kept in the connection store,
/// where SharePointConnector and TokenManagementService read and refresh them.
/// </summary>
public class SharePointOAuthService
{
    /// <summary>
    /// offline_access is the scope that asks for a refresh token in addition to the access token.
    /// </summary>
    private const string Scope = "https://graph.microsoft.com/Files.Read.All offline_access";
    private readonly UserStorageConnectionStore _connectionStore;

    public SharePointOAuthService(UserStorageConnectionStore connectionStore)
    {
        _connectionStore = connectionStore ?? throw new ArgumentNullException(nameof(connectionStore));
    }

    public async Task<UserStorageConnection> AuthenticateAsync(string userId, CancellationToken cancellationToken)
    {
        var clientId = ConfigHelper.GraphClientID;
        if (string.IsNullOrEmpty(clientId))
            throw new InvalidOperationException("No application is registered for SharePoint (setting SHPOINT_CLIENT_ID).");

        // The redirect address must match exactly when the code is exchanged later, so the same
        // string is reused in the token form.
        var redirectUri = $"http://localhost:{FreeLoopbackPort()}/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(redirectUri);
        listener.Start();

        // This random value travels through the sign-in and must come back unchanged, which ties
        // the redirect to this request.
        var state = Guid.NewGuid().ToString("N");
        // UseShellExecute hands the URL to the shell, which opens it in the user's default
        // browser.
        Process.Start(new ProcessStartInfo($"{ConfigHelper.SignInBaseUrl}/common/oauth2/v2.0/authorize?client_id={Uri.EscapeDataString(clientId)}" +
            $"&response_type=code&response_mode=query&redirect_uri={Uri.EscapeDataString(redirectUri)}&scope={Uri.EscapeDataString(Scope)}&state={state}")
            { UseShellExecute = true });

        // Only the first request to the listener is handled. Cancelling stops the wait, and the
        // listener is closed when the method leaves.
        var context = await listener.GetContextAsync().WaitAsync(cancellationToken).ConfigureAwait(false);
        var answer = context.Request.QueryString;
        // The browser gets a page before any checks run, so it is answered even when the sign-in
        // failed.
        var page = Encoding.UTF8.GetBytes("<html><body>You can close this window.</body></html>");
        context.Response.ContentType = "text/html; charset=utf-8";
        await context.Response.OutputStream.WriteAsync(page, cancellationToken).ConfigureAwait(false);
        context.Response.Close();

        // A wrong state or a missing code fails with the server's error_description, or its error,
        // or a fixed text, in that order.
        if (answer["state"] != state || string.IsNullOrEmpty(answer["code"]))
            throw new InvalidOperationException(answer["error_description"] ?? answer["error"] ?? "The sign-in gave no authorization code.");

        var form = new List<KeyValuePair<string, string>>
        {
            new("grant_type", "authorization_code"),
            new("client_id", clientId),
            new("code", answer["code"]!),
            new("redirect_uri", redirectUri),
            new("scope", Scope)
        };
        // The client secret is sent only when one is configured, and the form works without it.
        if (!string.IsNullOrEmpty(ConfigHelper.GraphClientSecret))
            form.Add(new("client_secret", ConfigHelper.GraphClientSecret));

        using var http = new HttpClient();
        using var response = await http.PostAsync(ConfigHelper.SignInBaseUrl + "/common/oauth2/v2.0/token", new FormUrlEncodedContent(form), cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"The token request failed ({(int)response.StatusCode}).");
        using var tokens = JsonDocument.Parse(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
        var root = tokens.RootElement;

        // An existing SharePoint connection of the user is updated in place, so repeated sign-ins
        // keep one connection with the same Id.
        var connection = _connectionStore.GetAll(userId).FirstOrDefault(c => c.SourceType == nameof(ConnectionProvider.SharePoint))
            ?? new UserStorageConnection { Id = Guid.NewGuid(), UserId = userId, SourceType = nameof(ConnectionProvider.SharePoint) };
        connection.EncryptedAccessToken = root.GetProperty("access_token").GetString();
        // Without refresh_token in the response, the refresh token is cleared to null.
        connection.EncryptedRefreshToken = root.TryGetProperty("refresh_token", out var refresh) ? refresh.GetString() : null;
        // expires_in counts seconds from now, and 3600 is used when it is missing. For example, a
        // value of 3599 gives an expiry of UtcNow plus 3599 seconds.
        connection.TokenExpiresAt = DateTime.UtcNow.AddSeconds(root.TryGetProperty("expires_in", out var expires) ? expires.GetInt32() : 3600);
        connection.ConnectedAt = DateTime.UtcNow;
        connection.Status = ConnectionStatus.Active;
        _connectionStore.Save(connection);
        return connection;
    }

    /// <summary>
    /// Binding to port 0 lets the system choose an unused loopback port, which is read back and
    /// then released for HttpListener to use.
    /// </summary>
    private static int FreeLoopbackPort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
