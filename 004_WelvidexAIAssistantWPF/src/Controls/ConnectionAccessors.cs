using Welvidex.AIAssistant.Core.Models;

namespace Welvidex.AIAssistant.WPF.Controls;

// The fields of a storage connection as ConnectionViewModel reads them.

internal static class ConnectionProviderGetter
{
    public static string e(UserStorageConnection c) => c.SourceType;
}

internal static class ConnectionStatusGetter
{
    public static ConnectionStatus e(UserStorageConnection c) => c.Status;
}

internal static class LastConnectedReader
{
    public static DateTime e(UserStorageConnection c) => c.ConnectedAt;
}

/// <summary>The clock the connection times are kept in (UTC).</summary>
internal static class GaleGateway
{
    public static DateTime e() => DateTime.UtcNow;
}
