namespace Welvidex.AIAssistant.Core.Models;

/// <summary>The storage services a user can connect; a connection's SourceType is the member's name.</summary>
public enum ConnectionProvider
{
    SharePoint
}
