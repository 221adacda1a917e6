using System.IO;
using System.Runtime.Serialization.Json;
using Welvidex.AIAssistant.Core.Models;

namespace Welvidex.AIAssistant.Core.Services;

/// <summary>
/// File-based storage for user storage connections at %AppData%\Welvidex\AI.Assistant\Connections\.
/// Each user has a single JSON file containing all their storage connections.
/// </summary>
public class UserStorageConnectionStore
{
    private readonly string _storageFolder;
    private readonly DataContractJsonSerializer _serializer = new(typeof(List<UserStorageConnection>));

    public UserStorageConnectionStore()
    {
        _storageFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            @"Welvidex\AI.Assistant\Connections");
        Directory.CreateDirectory(_storageFolder);
    }

    /// <summary>
    /// Gets the first active connection of the specified type, or null.
    /// </summary>
    public UserStorageConnection? Get(string userId, string sourceType)
    {
        var connections = GetAll(userId);
        return connections.FirstOrDefault(c =>
            string.Equals(c.SourceType, sourceType, StringComparison.OrdinalIgnoreCase) &&
            c.Status == ConnectionStatus.Active);
    }

    /// <summary>
    /// Gets all connections for the specified user.
    /// </summary>
    public List<UserStorageConnection> GetAll(string userId)
    {
        return LoadAll(userId);
    }

    /// <summary>
    /// Saves a connection. Updates existing connection of the same id, or adds new.
    /// </summary>
    public void Save(UserStorageConnection connection)
    {
        if (connection == null) throw new ArgumentNullException(nameof(connection));

        var connections = LoadAll(connection.UserId);
        var existingIndex = connections.FindIndex(c => c.Id == connection.Id);

        if (existingIndex >= 0)
        {
            connections[existingIndex] = connection;
        }
        else
        {
            connections.Add(connection);
        }

        SaveAll(connection.UserId, connections);
    }

    /// <summary>
    /// Marks a connection as disconnected and clears its tokens.
    /// </summary>
    public void Deactivate(string userId, string sourceType)
    {
        var connections = LoadAll(userId);
        var connection = connections.FirstOrDefault(c =>
            string.Equals(c.SourceType, sourceType, StringComparison.OrdinalIgnoreCase));

        if (connection == null) return;

        connection.Status = ConnectionStatus.Disconnected;
        connection.EncryptedAccessToken = null;
        connection.EncryptedRefreshToken = null;
        connection.TokenExpiresAt = null;

        Save(connection);
    }

    /// <summary>
    /// Removes a connection entirely.
    /// </summary>
    public UserStorageConnection? Remove(string userId, string sourceType)
    {
        var connections = LoadAll(userId);
        var connection = connections.FirstOrDefault(c =>
            string.Equals(c.SourceType, sourceType, StringComparison.OrdinalIgnoreCase));

        if (connection != null)
        {
            connections.Remove(connection);
            SaveAll(userId, connections);
        }

        return connection;
    }

    private List<UserStorageConnection> LoadAll(string userId)
    {
        var filePath = GetFilePath(userId);
        if (!File.Exists(filePath)) return new List<UserStorageConnection>();

        try
        {
            using var fs = File.OpenRead(filePath);
            return _serializer.ReadObject(fs) as List<UserStorageConnection>
                   ?? new List<UserStorageConnection>();
        }
        catch
        {
            return new List<UserStorageConnection>();
        }
    }

    private void SaveAll(string userId, List<UserStorageConnection> connections)
    {
        var filePath = GetFilePath(userId);
        using var fs = File.Create(filePath);
        _serializer.WriteObject(fs, connections);
    }

    private string GetFilePath(string userId)
    {
        var safeUserId = string.Join("_", userId.Split(Path.GetInvalidFileNameChars()));
        return Path.Combine(_storageFolder, $"{safeUserId}.json");
    }
}
