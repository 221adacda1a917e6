/*
 * Immutable outcome of one worker run, with identity, status, output or error text and elapsed
 * time all set once in the constructor.
 */
namespace Welvidex.AIAssistant.Core.Models;

/// <summary>
/// Internal result of a single worker execution.
/// </summary>
internal sealed class SubAgentResult
{
    public string WorkerId { get; }
    public string Description { get; }
    public WorkerStatus Status { get; }
    public string? Result { get; }
    public string? ErrorMessage { get; }
    public TimeSpan Duration { get; }

    public SubAgentResult(
        string workerId,
        string description,
        WorkerStatus status,
        string? result,
        string? errorMessage,
        TimeSpan duration)
    {
        // Null id or description become empty strings; Result and ErrorMessage may stay null.
        WorkerId = workerId ?? string.Empty;
        Description = description ?? string.Empty;
        Status = status;
        Result = result;
        ErrorMessage = errorMessage;
        Duration = duration;
    }

    /// <summary>
    /// Only Completed counts as success.
    /// </summary>
    public bool IsSuccess => Status == WorkerStatus.Completed;
}
