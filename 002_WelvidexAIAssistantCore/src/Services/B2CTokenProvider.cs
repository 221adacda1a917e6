/*
 * Wraps B2CTokenProviderCs so each token request runs on a worker thread with a two-minute limit,
 * and turns a timeout or a blank token into an exception.
 */
using Welvidex.AIAssistantManager.Managed;

namespace Welvidex.AIAssistant.Core.Services;

public sealed class B2CTokenProvider
{
    private readonly B2CTokenProviderCs _nativeProvider;
    private static readonly TimeSpan AuthTimeout = TimeSpan.FromMinutes(2);

    public B2CTokenProvider()
    {
        _nativeProvider = new B2CTokenProviderCs();
    }

    public string GetToken()
    {
        var authTask = Task.Run(() => _nativeProvider.GetToken());
        
        // Wait does not cancel the task, so a request that times out keeps running in the
        // background.
        if (!authTask.Wait(AuthTimeout))
            throw new TimeoutException("Authentication timed out");
        
        var token = authTask.Result;
        
        if (string.IsNullOrWhiteSpace(token))
            throw new InvalidOperationException("Failed to obtain B2C token");
        
        return token;
    }
}
