/*
 * Integration tests for the assistant's user-storage features, run against the storage, search and
 * model servers of the Servers fixture. Most tests sign a user in to the storage server, save the
 * resulting connection in a fresh UserStorageConnectionStore and then drive token refresh, search
 * and file fetch through SharePointConnector, chunk ranking through OnDemandRagService, or the
 * context providers that feed a chat request. Each user's files go into a drive named after the
 * user plus "-drive", which keeps users apart. Server state is shared across the collection, so
 * every test uses its own user names.
 */
using System.Text;
using Microsoft.Agents.AI;
using Microsoft.Extensions.AI;
using Welvidex.AIAssistant.Core.Agents;
using Welvidex.AIAssistant.Core.Connectors;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.Core.Services;
using Xunit;

namespace Welvidex.AIAssistant.Core.Tests;

[Collection("servers")]
public class StorageTests(Servers servers)
{
    /// <summary>The keyword model of the storage context: it answers with the words it is told to.</summary>
    private sealed class KeywordClient(string keywords) : IChatClient
    {
        public Task<ChatResponse> GetResponseAsync(IEnumerable<Microsoft.Extensions.AI.ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
            => Task.FromResult(new ChatResponse(new Microsoft.Extensions.AI.ChatMessage(ChatRole.Assistant, keywords)));
        public IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(IEnumerable<Microsoft.Extensions.AI.ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
            => throw new NotSupportedException();
        public object? GetService(Type serviceType, object? serviceKey = null) => null;
        public void Dispose() { }
    }

    /// <summary>Signs a user in to the storage and keeps the connection, as the connections dialog does.</summary>
    private UserStorageConnection Connect(UserStorageConnectionStore store, string user, TimeSpan expiresIn)
    {
        // SignIn returns an access and refresh token pair for the user's drive, and they are put
        // straight into the fields named Encrypted.
        var (access, refresh) = servers.Storage.SignIn(user, user + "-drive");
        var connection = new UserStorageConnection
        {
            Id = Guid.NewGuid(), UserId = user, SourceType = "SharePoint", EncryptedAccessToken = access, EncryptedRefreshToken = refresh,
            TokenExpiresAt = DateTime.UtcNow + expiresIn, ConnectedAt = DateTime.UtcNow, Status = ConnectionStatus.Active,
        };
        // Once saved, the connection is visible to the token service and to the connectors built
        // on this store.
        store.Save(connection);
        return connection;
    }

    /// <summary>
    /// Every file goes into the user's own drive under folder "Docs" with the current time, so its
    /// title comes out as "Docs/&lt;name&gt;".
    /// </summary>
    private void AddFile(string user, string item, string name, string text)
        => servers.Storage.AddFile(user + "-drive", item, name, Encoding.UTF8.GetBytes(text), DateTimeOffset.UtcNow, "Docs");

    [Fact]
    public async Task Connection_IsKept_RefreshedBeforeItExpires_AndDisconnected()
    {
        var store = new UserStorageConnectionStore();
        // With five minutes left, the test expects the service to refresh the token after Start
        // and not report it as expired.
        var connection = Connect(store, "refresh-user", TimeSpan.FromMinutes(5));
        var tokens = new TokenManagementService(store);
        var expired = new List<UserStorageConnection>();
        tokens.TokenExpired += (_, c) => expired.Add(c);

        tokens.Start("refresh-user");
        // This polls at most 100 times at 50 ms, about five seconds, and stops as soon as the
        // stored access token differs from the one issued at sign-in; the assertions fail if it
        // never changes.
        for (int i = 0; i < 100 && store.Get("refresh-user", "SharePoint")!.EncryptedAccessToken == connection.EncryptedAccessToken; i++)
            await Task.Delay(50);
        tokens.Stop();

        var refreshed = store.Get("refresh-user", "SharePoint")!;
        Assert.NotEqual(connection.EncryptedAccessToken, refreshed.EncryptedAccessToken);
        Assert.True(refreshed.TokenExpiresAt > DateTime.UtcNow.AddMinutes(30));
        Assert.Empty(expired);

        // After Deactivate, Get finds nothing for this user and source, yet GetAll still lists the
        // record with status Disconnected.
        store.Deactivate("refresh-user", "SharePoint");
        Assert.Null(store.Get("refresh-user", "SharePoint"));
        Assert.Equal(ConnectionStatus.Disconnected, store.GetAll("refresh-user").Single().Status);
    }

    [Fact]
    public async Task RefusedRefresh_MarksTheConnectionExpired()
    {
        var store = new UserStorageConnectionStore();
        var connection = Connect(store, "stale-user", TimeSpan.FromMinutes(5));
        // The server never issued this refresh token, so the refresh is refused. Saving again with
        // the same Id replaces the stored connection, which is why GetAll later holds a single
        // record.
        connection.EncryptedRefreshToken = "not-issued";
        store.Save(connection);
        var tokens = new TokenManagementService(store);
        // The TaskCompletionSource lets the test await the first TokenExpired; TrySetResult
        // ignores later raises without throwing.
        var expired = new TaskCompletionSource<UserStorageConnection>();
        tokens.TokenExpired += (_, c) => expired.TrySetResult(c);

        tokens.Start("stale-user");
        // WaitAsync limits the wait to ten seconds and throws TimeoutException if the event never
        // comes.
        var reported = await expired.Task.WaitAsync(TimeSpan.FromSeconds(10));
        tokens.Stop();

        Assert.Equal(ConnectionStatus.Expired, reported.Status);
        Assert.Equal(ConnectionStatus.Expired, store.GetAll("stale-user").Single().Status);
    }

    [Fact]
    public async Task ConnectedStorage_IsSearched_AndAFileFetched()
    {
        var store = new UserStorageConnectionStore();
        Connect(store, "search-user", TimeSpan.FromHours(1));
        AddFile("search-user", "item-1", "torque.txt", "Bolt torque for M12 is 80 Nm.");
        // A second user with a file of the same name checks that search stays within the caller's
        // own drive.
        Connect(store, "other-user", TimeSpan.FromHours(1));
        AddFile("other-user", "item-2", "torque.txt", "Another user's torque table.");
        var connector = new SharePointConnector(store);

        var found = (await connector.CoarseSearchAsync("search-user", "torque", 5, default)).Single();
        // FileId joins the drive id and the item id with '|', for example
        // "search-user-drive|item-1", and the title is folder plus file name.
        Assert.Equal(("Docs/torque.txt", "search-user-drive|item-1"), (found.Title, found.FileId));

        using var content = new StreamReader(await connector.FetchContentAsync("search-user", found.FileId!, default));
        Assert.Equal("Bolt torque for M12 is 80 Nm.", await content.ReadToEndAsync());
        // A user with no saved connection gets an empty result, not an exception.
        Assert.Empty(await connector.CoarseSearchAsync("nobody", "torque", 5, default));
    }

    [Fact]
    public async Task OnDemandRetrieval_ReturnsTheBestChunksWithinItsLimits()
    {
        var store = new UserStorageConnectionStore();
        Connect(store, "rag-user", TimeSpan.FromHours(1));
        // File i holds "anchors" i times, so for i = 3 the text is "Anchor bolts chapter 3:
        // anchors anchors anchors", the richest match, and chapter 3 is expected among the chunks
        // returned.
        for (int i = 1; i <= 3; i++)
            AddFile("rag-user", $"rag-{i}", $"anchors-{i}.txt", $"Anchor bolts chapter {i}: " + string.Join(" ", Enumerable.Repeat("anchors", i)));
        // All three files are fetched, but maxChunksToReturn: 2 caps the answer at two chunks.
        var rag = new OnDemandRagService([new SharePointConnector(store)], store, new TextExtractionService(), new ChunkingService(), maxFilesToFetch: 3, maxChunksToReturn: 2);

        string answer = await rag.QueryAsync("rag-user", "anchors");

        // The answer is a JSON array of chunks, so its length is the number of chunks returned.
        Assert.Equal(2, System.Text.Json.JsonDocument.Parse(answer).RootElement.GetArrayLength());
        Assert.Contains("chapter 3", answer);
        // topResults narrows one query below the configured cap, here to a single chunk.
        Assert.Single(System.Text.Json.JsonDocument.Parse(await rag.QueryAsync("rag-user", "anchors", topResults: 1)).RootElement.EnumerateArray());
        // With no active connection the answer is a message text and not a JSON array.
        Assert.Contains("No active storage connections", await rag.QueryAsync("nobody", "anchors"));
    }

    [Fact]
    public async Task Embeddings_PlaceSimilarTextsCloser()
    {
        var embeddings = new EmbeddingService(servers.Model.BaseUrl, "model-key", "embeddings");
        var vectors = await embeddings.GenerateEmbeddingsBatchAsync(["steel beam load", "load of a steel beam", "paint colour"]);
        // This is a plain dot product with no division by the vector norms, so it ranks the pairs
        // as cosine similarity would only when the vectors have equal length.
        double Cosine(float[] a, float[] b) => a.Zip(b, (x, y) => (double)x * y).Sum();

        Assert.True(Cosine(vectors[0], vectors[1]) > Cosine(vectors[0], vectors[2]));
        // An empty endpoint, passed with a null third argument, must make the constructor throw
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => new EmbeddingService("", "key", null!));
    }

    [Fact]
    public async Task KnowledgeBase_AndUserStorage_FeedTheChatTurn()
    {
        // The expected hit text "Manual: Bolting.pdf" is this document's content type, a colon and
        // its item name.
        servers.Search.AddDocument("documents", new
        {
            id = "kb-1", metadata_spo_item_name = "Bolting.pdf", metadata_spo_item_content_type = "Manual",
            metadata_spo_item_weburi = "https://docs.example/bolting", content = "preload of bolts",
        });
        var search = new AzureSearchService(servers.Search.BaseUrl, "documents", "search-key");
        Assert.Contains("Manual: Bolting.pdf", await search.SearchAsync("preload"));
        // The third argument filters by content type; no "Drawing" document exists, so the result
        // is the empty JSON array.
        Assert.Equal("[]", await search.SearchAsync("preload", 3, "Drawing"));

        var store = new UserStorageConnectionStore();
        Connect(store, "context-user", TimeSpan.FromHours(1));
        AddFile("context-user", "ctx-1", "preload.txt", "Preload is 70 percent of proof load.");
        var rag = new OnDemandRagService([new SharePointConnector(store)], store, new TextExtractionService(), new ChunkingService());
        var model = new ProxyChatClient(servers.Model.BaseUrl, () => "token");
        // Both providers add context to the chat request. The knowledge-base provider adds up to
        // three search hits. The storage provider searches the user's files with the keyword that
        // KeywordClient returns, "preload".
        var agent = new ChatClientAgent(model, new ChatClientAgentOptions
        {
            AIContextProviders =
            [
                new KnowledgeBaseContextProvider(search, 3),
                new UserStorageContextProvider(rag, store, new KeywordClient("preload"), "context-user"),
            ],
        });

        await Servers.Assistant(agent).Service.SendMessageAsync("what preload should I use?");

        // LastRequest returns the latest body sent to the chat/completions route. Finding text
        // from both sources in it shows that each provider fed this turn.
        string request = servers.Model.LastRequest("chat/completions")!.Body;
        Assert.Contains("Bolting.pdf", request);
        Assert.Contains("70 percent of proof load", request);
    }

    [Fact]
    public async Task FileInASiteLibrary_IsFetchedFromThatLibrary()
    {
        var store = new UserStorageConnectionStore();
        Connect(store, "site-user", TimeSpan.FromHours(1));
        // The file sits in a site library drive and not in the user's own drive. Finding it and
        // then reading its text checks that search covers site libraries and that the FileId sends
        // the fetch to "engineering-drive".
        servers.Storage.AddSite("site-1", "Engineering", "engineering-drive");
        servers.Storage.AddFile("engineering-drive", "eng-1", "gaskets.txt", Encoding.UTF8.GetBytes("Flange gasket seating stress."), DateTimeOffset.UtcNow);
        var connector = new SharePointConnector(store);

        var found = (await connector.CoarseSearchAsync("site-user", "gasket", 5, default)).Single();

        using var content = new StreamReader(await connector.FetchContentAsync("site-user", found.FileId!, default));
        Assert.Equal("Flange gasket seating stress.", await content.ReadToEndAsync());
    }

    [Fact]
    public async Task Discovery_AfterTheTokenExpired_RefreshesItFirst()
    {
        var store = new UserStorageConnectionStore();
        // A negative lifetime makes the server issue a token that has already expired. The finally
        // block restores one hour, so later tests in the collection get valid tokens even if
        // Connect throws.
        servers.Storage.TokenLifetime = TimeSpan.FromHours(-1);
        try
        {
            Connect(store, "discover-user", TimeSpan.FromHours(-1));
        }
        finally
        {
            servers.Storage.TokenLifetime = TimeSpan.FromHours(1);
        }

        // Discovery starts with an expired token; a Drive resource carrying the user's drive id
        // shows the call still got through.
        var found = await new SharePointConnector(store).DiscoverResourcesAsync("discover-user", default);

        Assert.Contains(found.Resources, r => r.Type == "Drive" && r.Id == "discover-user-drive");
    }
}
