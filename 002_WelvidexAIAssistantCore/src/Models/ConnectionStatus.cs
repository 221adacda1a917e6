/*
 * Four connection states; Active is implicitly zero, hence the default value.
 */
namespace Welvidex.AIAssistant.Core.Models
{
    public enum ConnectionStatus { Active, Expired, Error, Disconnected }
}
