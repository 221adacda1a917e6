/*
 * Plain data record linking a user to a storage source, with encrypted tokens, optional token
 * expiry, RoleArn, ExternalId, and connect and sync times.
 */
using System;

namespace Welvidex.AIAssistant.Core.Models
{
    public class UserStorageConnection
    {
        public Guid Id { get; set; }
        public string UserId { get; set; }
        public string SourceType { get; set; }
        public string EncryptedAccessToken { get; set; }
        public string EncryptedRefreshToken { get; set; }
        public DateTime? TokenExpiresAt { get; set; }
        public string RoleArn { get; set; }
        public string ExternalId { get; set; }
        public DateTime ConnectedAt { get; set; }
        public DateTime? LastSyncedAt { get; set; }
        /// <summary>
        /// Defaults to Disconnected for any instance whose Status is never set.
        /// </summary>
        public ConnectionStatus Status { get; set; } = ConnectionStatus.Disconnected;
    }
}
