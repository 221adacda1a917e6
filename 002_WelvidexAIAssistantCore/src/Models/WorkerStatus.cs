/*
 * Assembly-internal worker outcomes with fixed values; Completed, being zero, is default.
 */
namespace Welvidex.AIAssistant.Core.Models
{
    internal enum WorkerStatus
    {
        Completed = 0,
        Failed = 1,
        Stopped = 2,
    }
}
