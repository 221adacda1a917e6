using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;

namespace Welvidex.AIAssistant.Core.Connectors;

/// <summary>Signs the Graph client's requests with the stored access token of a storage connection.</summary>
public sealed class StorageTokenAuthProvider : IAuthenticationProvider
{
    private readonly string _accessToken;

    public StorageTokenAuthProvider(string accessToken)
    {
        _accessToken = accessToken ?? throw new ArgumentNullException(nameof(accessToken));
    }

    public Task AuthenticateRequestAsync(RequestInformation request, Dictionary<string, object>? additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
    {
        request.Headers.Remove("Authorization");
        request.Headers.Add("Authorization", $"Bearer {_accessToken}");
        return Task.CompletedTask;
    }
}
