using System.Diagnostics;
using Microsoft.Agents.AI;
using Microsoft.Extensions.AI;
using Welvidex.AIAssistant.Core.Models;

namespace Welvidex.AIAssistant.Core.Agents;

/// <summary>
/// One sub-agent's conversation, kept so that the orchestrator can continue it: each call sends a
/// message (with the turn's attachments) on the same session and reports the tools it runs.
/// </summary>
internal sealed class WorkerSession : IDisposable
{
    private readonly AIAgent _agent;
    private readonly string _description;
    private AgentSession? _session;

    public string WorkerId { get; } = "worker-" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>When the worker was spawned (<see cref="Stopwatch"/> ticks), to evict the oldest first.</summary>
    public long CreatedAt { get; } = Stopwatch.GetTimestamp();

    public event EventHandler<ToolCallStartedEventArgs>? ToolCallStarted;
    public event EventHandler<ToolCallCompletedEventArgs>? ToolCallCompleted;

    public WorkerSession(AIAgent agent, string description)
    {
        _agent = agent ?? throw new ArgumentNullException(nameof(agent));
        _description = description ?? string.Empty;
    }

    public async Task<SubAgentResult> ContinueAsync(string message, IList<AttachedFile>? attachments, CancellationToken cancellationToken)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            _session ??= await _agent.CreateSessionAsync(cancellationToken).ConfigureAwait(false);
            var contents = new List<AIContent> { new TextContent(message) };
            foreach (var file in attachments ?? [])
            {
                if (file.IsImage && file.Data.Length > 0)
                    contents.Add(new DataContent(file.Data, file.MediaType));
                else if (file.HasExtractedText)
                    contents.Add(new TextContent($"\n--- Attachment: {file.FileName} ---\n{file.ExtractedText}"));
            }

            var answer = new System.Text.StringBuilder();
            await foreach (var update in _agent.RunStreamingAsync(new Microsoft.Extensions.AI.ChatMessage(ChatRole.User, contents), _session, cancellationToken: cancellationToken).ConfigureAwait(false))
            {
                foreach (var content in update.Contents)
                {
                    if (content is FunctionCallContent call)
                        ToolCallStarted?.Invoke(this, new ToolCallStartedEventArgs(call.CallId, call.Name, string.Join(", ", call.Arguments?.Select(a => $"{a.Key}={a.Value}") ?? [])));
                    else if (content is FunctionResultContent result)
                        ToolCallCompleted?.Invoke(this, new ToolCallCompletedEventArgs(result.CallId, result.Result?.ToString(), result.Exception == null, result.Exception?.Message));
                }
                answer.Append(update.Text);
            }
            return new SubAgentResult(WorkerId, _description, WorkerStatus.Completed, answer.ToString(), null, stopwatch.Elapsed);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            return new SubAgentResult(WorkerId, _description, WorkerStatus.Stopped, null, "Stopped.", stopwatch.Elapsed);
        }
        catch (Exception ex)
        {
            return new SubAgentResult(WorkerId, _description, WorkerStatus.Failed, null, ex.Message, stopwatch.Elapsed);
        }
    }

    public void Dispose() => _session = null;
}

/// <summary>Counts the sub-agent runs of the process, for the orchestrator's diagnostics.</summary>
internal static class OrchestratorSession
{
    private static int s_subAgentRuns;

    public static int SubAgentRuns => s_subAgentRuns;

    public static void NotifySubAgentRun() => Interlocked.Increment(ref s_subAgentRuns);
}
