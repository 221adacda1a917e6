/*
 * Defines a storage source scoped per user, where every operation takes a user id and a
 * cancellation token: coarse search returning file references, fetching one file's content as a
 * stream, discovering resources, and starting or stopping watching.
 */
using Welvidex.AIAssistant.Core.Models;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Welvidex.AIAssistant.Core.Connectors
{
    public interface IStorageConnector
    {
        string SourceType { get; }

        Task<IReadOnlyList<FileReference>> CoarseSearchAsync(string userId, string query, int maxResults, CancellationToken ct);
        Task<Stream> FetchContentAsync(string userId, string fileId, CancellationToken ct);
        Task<DiscoveryResult> DiscoverResourcesAsync(string userId, CancellationToken ct);
        Task StartWatchingAsync(string userId, CancellationToken ct);
        Task StopWatchingAsync(string userId, CancellationToken ct);
    }
}
