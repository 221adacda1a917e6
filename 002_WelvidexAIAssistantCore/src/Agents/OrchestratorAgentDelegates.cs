using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.Translations;
using Microsoft.Agents.AI;

namespace Welvidex.AIAssistant.Core.Agents;

/// <summary>
/// Holds the delegate methods (Research, ExecuteAction, Plan, Verify) and
/// manages worker sessions for continuation support.
/// </summary>
internal sealed class OrchestratorAgentDelegates
{
    private readonly AIAgent _researchAgent;
    private readonly AIAgent _actionAgent;
    private readonly AIAgent _planningAgent;
    private readonly AIAgent _verificationAgent;

    /// <summary>
    /// Maps worker ID → WorkerSession for continuation.
    /// Thread-safe: concurrent parallel tool calls can add workers simultaneously.
    /// </summary>
    private readonly ConcurrentDictionary<string, WorkerSession> _activeWorkers = new();

    /// <summary>
    /// Attachments from the current user message. Set before each orchestrator.RunStreamingAsync()
    /// so sub-agents can forward them.
    /// </summary>
    public IList<AttachedFile>? CurrentAttachments { get; set; }

    /// <summary>
    /// Context snippet from the last action worker, forwarded to subsequent action workers
    /// so they know what was done (document IDs, model paths, etc.).
    /// </summary>
    private string? _lastActionContext;

    /// <summary>
    /// Raised when a worker invokes a tool — allows UI to show tool progress.
    /// </summary>
    public event EventHandler<ToolCallStartedEventArgs>? SubAgentToolCallStarted;

    /// <summary>
    /// Raised when a worker's tool invocation completes.
    /// </summary>
    public event EventHandler<ToolCallCompletedEventArgs>? SubAgentToolCallCompleted;

    public OrchestratorAgentDelegates(
        AIAgent researchAgent,
        AIAgent actionAgent,
        AIAgent planningAgent,
        AIAgent verificationAgent)
    {
        _researchAgent = researchAgent ?? throw new ArgumentNullException(nameof(researchAgent));
        _actionAgent = actionAgent ?? throw new ArgumentNullException(nameof(actionAgent));
        _planningAgent = planningAgent ?? throw new ArgumentNullException(nameof(planningAgent));
        _verificationAgent = verificationAgent ?? throw new ArgumentNullException(nameof(verificationAgent));
    }

    // ================================================================
    // Tool methods exposed to the Coordinator
    // ================================================================

    [Description("Search the product knowledge base, explore files, or gather information. Use for product-specific questions, how-to guides, FAQs, feature documentation, and reading data from the application or filesystem. This is a READ-ONLY worker — it never modifies anything.")]
    public async Task<string> Research(
        [Description("A self-contained research query with full context. Include what you need to know and why.")] string query,
        CancellationToken cancellationToken = default)
    {
        var result = await SpawnWorkerAsync(_researchAgent, "Research", query, cancellationToken).ConfigureAwait(false);
        return FormatWorkerResult(result);
    }

    [Description("Execute an action: run application commands, invoke skills (file operations, spreadsheets, XML, reports, automations, drawing, chart generation), or perform any task that modifies state. Provide a complete, self-contained instruction with all required context (file paths, values, parameters).")]
    public async Task<string> ExecuteAction(
        [Description("A self-contained action instruction with full context. Include exact file paths, values, and what 'done' looks like.")] string instruction,
        CancellationToken cancellationToken = default)
    {
        var result = await SpawnWorkerAsync(_actionAgent, "Action", instruction, cancellationToken).ConfigureAwait(false);
        return FormatWorkerResult(result);
    }

    [Description("Break a complex multi-step request into an ordered plan. Use when the user's request involves multiple dependent operations that need sequencing. Returns a structured plan with steps, dependencies, and which worker type handles each step.")]
    public async Task<string> Plan(
        [Description("The full user request to break into steps. Include all context and constraints.")] string request,
        CancellationToken cancellationToken = default)
    {
        var result = await SpawnWorkerAsync(_planningAgent, "Plan", request, cancellationToken).ConfigureAwait(false);
        return FormatWorkerResult(result);
    }

    [Description("Verify that a previous action succeeded. Use after ExecuteAction to confirm the result is correct — checks file existence, validates output, queries application state. Provide specific verification criteria.")]
    public async Task<string> Verify(
        [Description("What to verify and how. Include file paths, expected values, or state checks. Be specific about success criteria.")] string verificationCriteria,
        CancellationToken cancellationToken = default)
    {
        var result = await SpawnWorkerAsync(_verificationAgent, "Verify", verificationCriteria, cancellationToken).ConfigureAwait(false);
        return FormatWorkerResult(result);
    }

    private sealed class ParallelTask
    {
        public string Type { get; set; }
        public string Instruction { get; set; }
    }

    [Description("Run multiple independent workers in parallel and wait for all results. Use when you have 2+ tasks that don't depend on each other (e.g., research from multiple angles, or research + planning simultaneously). Each task string must be self-contained.")]
    public async Task<string> RunParallel(
        [Description("JSON array of task objects: [{\"type\": \"research|action|plan|verify\", \"instruction\": \"...\"}]")] string tasksJson,
        CancellationToken cancellationToken = default)
    {
        List<ParallelTask>? tasks;
        try
        {
            tasks = JsonSerializer.Deserialize<List<ParallelTask>>(tasksJson, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (JsonException ex)
        {
            return $"(RunParallel rejected — tasksJson is not valid JSON: {ex.Message}. Re-issue with a JSON array of {{\"type\":\"research|action|plan|verify\",\"instruction\":\"...\"}} objects.)";
        }

        if (tasks == null || tasks.Count == 0)
            return "(RunParallel rejected — tasksJson must contain a non-empty JSON array of tasks.)";

        if (tasks.Count > 5)
            return "(RunParallel rejected — maximum 5 parallel tasks allowed.)";

        // Spawn all workers in parallel
        var workerTasks = tasks.Select(t =>
            SpawnWorkerByTypeAsync(t.Type, t.Instruction, cancellationToken)).ToArray();

        var results = await Task.WhenAll(workerTasks).ConfigureAwait(false);

        // Composite result summary
        var sb = new StringBuilder();
        var successCount = results.Count(r => r.IsSuccess);
        sb.AppendLine($"[Parallel execution: {successCount}/{tasks.Count} succeeded]");

        for (int i = 0; i < results.Length; i++)
        {
            sb.AppendLine($"\n--- Task {i + 1} ({tasks[i].Type}) ---");
            sb.AppendLine(FormatWorkerResult(results[i]));
        }

        return sb.ToString();
    }

    [Description("Execute a large homogeneous workload in parallel by splitting it into chunks. Use when you have a list of similar items to process (e.g., create 200 elements, update 50 records) and the operations are independent of each other. Each chunk runs on a separate action worker concurrently. The coordinator MUST split the data before calling this — provide the base instruction once and the chunks as a JSON array.")]
    public async Task<string> ExecuteChunked(
        [Description("The base instruction that applies to all chunks. Include skill name, parameters template, and what 'done' looks like. Use {CHUNK_DATA} as placeholder where the chunk-specific data should be inserted.")] string baseInstruction,
        [Description("JSON array of chunk data strings. Each string replaces {CHUNK_DATA} in the base instruction. Example: [\"elements 1-50 with coords [...]\", \"elements 51-100 with coords [...]\"]")] string chunksJson,
        CancellationToken cancellationToken = default)
    {
        List<string>? chunks;
        try
        {
            chunks = JsonSerializer.Deserialize<List<string>>(chunksJson, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (JsonException ex)
        {
            return $"(ExecuteChunked rejected — chunksJson is not valid JSON: {ex.Message}. Re-issue with a JSON array of chunk strings.)";
        }

        if (chunks == null || chunks.Count == 0)
            return "(ExecuteChunked rejected — chunksJson must contain a non-empty array of chunk strings.)";

        if (chunks.Count > 6)
            return "(ExecuteChunked rejected — maximum 6 chunks allowed. Combine smaller chunks or process in batches.)";

        var workerTasks = chunks.Select((chunk, i) =>
        {
            var instruction = baseInstruction.Contains("{CHUNK_DATA}")
                ? baseInstruction.Replace("{CHUNK_DATA}", chunk)
                : $"{baseInstruction}\n\n{chunk}";

            return SpawnWorkerAsync(_actionAgent, $"Chunk {i + 1}/{chunks.Count}", instruction, cancellationToken);
        }).ToArray();

        var results = await Task.WhenAll(workerTasks).ConfigureAwait(false);

        var sb = new StringBuilder();
        var successCount = results.Count(r => r.IsSuccess);
        sb.AppendLine($"[Chunked execution: {successCount}/{chunks.Count} chunks succeeded]");

        for (int i = 0; i < results.Length; i++)
        {
            sb.AppendLine($"\n--- Chunk {i + 1}/{chunks.Count} ---");
            sb.AppendLine(FormatWorkerResult(results[i]));
        }

        return sb.ToString();
    }

    [Description("Continue an existing worker with a follow-up message. Use when a worker already computed data (points, coordinates, IDs, results) and you need it to proceed to the NEXT step using that data — or when a worker failed and you want to give it corrected instructions (it has the error context). CRITICAL: Tell the worker explicitly what it already has and what NOT to re-run. Example: 'You already computed the 48 truss node points. Do NOT re-run the geometry skill. Use those points to create elements IDs 4-48.' Do NOT use this for unrelated tasks — spawn a fresh worker instead.")]
    public async Task<string> ContinueWorker(
        [Description("The worker ID returned in a previous result (e.g., 'worker-a1b2c3d4').")] string workerId,
        [Description("The follow-up instruction. MUST state: (1) what the worker already has, (2) what NOT to re-compute, (3) the next action to perform.")] string message,
        CancellationToken cancellationToken = default)
    {
        if (!_activeWorkers.TryGetValue(workerId, out var session))
            return $"(Worker '{workerId}' not found. It may have been from a previous conversation. Spawn a new worker instead.)";

        var result = await session.ContinueAsync(message, CurrentAttachments, cancellationToken).ConfigureAwait(false);
        return FormatWorkerResult(result);
    }

    // ================================================================
    // Worker lifecycle management
    // ================================================================

    /// <summary>
    /// Detects cases where the model emitted a planning/commitment phrase
    /// ("Now let me do X") but then returned an empty response without
    /// calling any tool. Common failure mode when a worker hits its
    /// tool-call iteration limit, or when the model's turn ends too
    /// early after consulting search results.
    /// </summary>
    private static readonly Regex PrematureStopPattern = new(
        @"\b(now let me|i['’]?m going to|let me|i need to|i should|i['’]?ll)\b[^.?!]{0,80}\s*$",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private static bool DetectPrematureStop(string responseText)
    {
        if (string.IsNullOrEmpty(responseText)) return false;
        return PrematureStopPattern.IsMatch(responseText);
    }

    /// <summary>
    /// Maximum number of supervisor-driven nudges per worker call.
    /// 2 = up to 3 total attempts (initial + 2 retries).
    /// </summary>
    private const int MaxSupervisorRetries = 2;

    /// <summary>
    /// Spawns a worker by task type string. Used by RunParallel which receives
    /// a JSON array of task descriptors rather than typed method calls.
    /// </summary>
    private Task<SubAgentResult> SpawnWorkerByTypeAsync(string type, string instruction, CancellationToken ct)
    {
        var agent = (type ?? "").Trim().ToLowerInvariant() switch
        {
            "research" => _researchAgent,
            "action" => _actionAgent,
            "plan" or "planning" => _planningAgent,
            "verify" or "verification" => _verificationAgent,
            _ => _researchAgent
        };
        return SpawnWorkerAsync(agent, $"Parallel {type}", instruction, ct);
    }

    private async Task<SubAgentResult> SpawnWorkerAsync(
        AIAgent agent,
        string description,
        string message,
        CancellationToken ct)
    {
        // Evict old sessions beyond the cap before spawning
        CleanupOldWorkers();

        var session = new WorkerSession(agent, description);

        // Wire tool events to the delegate's SubAgentToolCall* events
        session.ToolCallStarted += (s, e) => SubAgentToolCallStarted?.Invoke(this, e);
        session.ToolCallCompleted += (s, e) => SubAgentToolCallCompleted?.Invoke(this, e);

        // For the Action agent, inject the last action's context so it operates
        // on the correct documents/files (e.g. after Research found a document,
        // the Action agent needs to know which one to edit)
        var enrichedMessage = message;
        if (ReferenceEquals(agent, _actionAgent) && !string.IsNullOrEmpty(_lastActionContext))
        {
            enrichedMessage = $"[Context from previous step]\n{_lastActionContext}\n\n[New instruction]\n{message}";
        }

        var result = await session.ContinueAsync(enrichedMessage, CurrentAttachments, ct).ConfigureAwait(false);

        // Premature-stop mitigation: if an action worker emitted a planning phrase but
        // never called a tool, nudge it to continue with tool calls. Up to
        // MaxSupervisorRetries attempts since weak local models may need two nudges
        // to actually invoke a tool.
        var supervisorRetries = 0;
        while (ReferenceEquals(agent, _actionAgent)
            && supervisorRetries < MaxSupervisorRetries
            && result.IsSuccess
            && DetectPrematureStop(result.Result))
        {
            supervisorRetries++;
            Debug.WriteLine(
                $"[Supervisor] {description}: premature stop detected (attempt {supervisorRetries}/{MaxSupervisorRetries}), nudging worker to continue with tool calls.");

            result = await session.ContinueAsync(
                Translator.t("Common.Session.SupervisorForcedContinuation"),
                null, ct).ConfigureAwait(false);
        }

        if (supervisorRetries > 0)
        {
            Debug.WriteLine(
                $"[Supervisor] {description}: nudges exhausted, final response length={result.Result?.Length ?? 0}.");
        }

        // Track action context for forwarding to later action workers
        if (ReferenceEquals(agent, _actionAgent) && result.Result is not null)
        {
            _lastActionContext = result.Result.Length > 2000
                ? result.Result[..2000] + "…"
                : result.Result;
        }

        _activeWorkers[session.WorkerId] = session;
        OrchestratorSession.NotifySubAgentRun();

        return result;
    }

    /// <summary>
    /// Remove workers beyond a reasonable cap so that at most 8 sessions are retained.
    /// </summary>
    private void CleanupOldWorkers()
    {
        const int MaxSessions = 8;

        if (_activeWorkers.Count <= MaxSessions)
            return;

        // Oldest first: the dictionary's own order is arbitrary.
        var keysToRemove = _activeWorkers.OrderBy(pair => pair.Value.CreatedAt).Select(pair => pair.Key)
            .Take(_activeWorkers.Count - MaxSessions)
            .ToList();
        foreach (var key in keysToRemove)
        {
            if (_activeWorkers.TryRemove(key, out var session))
                session.Dispose();
        }
    }

    /// <summary>
    /// Clear all worker sessions and their conversation history.
    /// </summary>
    public void ClearWorkers()
    {
        foreach (var session in _activeWorkers.Values)
            session.Dispose();
        _activeWorkers.Clear();
        _lastActionContext = null;
    }

    private static string FormatWorkerResult(SubAgentResult result)
    {
        var sb = new StringBuilder();
        if (result.IsSuccess)
        {
            sb.Append(result.Result);
            sb.AppendLine();
            sb.Append($"[worker {result.WorkerId} completed in {result.Duration.TotalSeconds:F1}s]");
        }
        else
        {
            sb.AppendLine($"[Worker failed: {result.Description}]");
            sb.AppendLine($"Error: {result.ErrorMessage ?? "(none)"}");
            sb.Append($"[worker {result.WorkerId} completed in {result.Duration.TotalSeconds:F1}s with errors — you may retry with ContinueWorker using this worker ID]");
        }
        return sb.ToString();
    }
}
