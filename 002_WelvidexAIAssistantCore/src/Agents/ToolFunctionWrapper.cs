using Microsoft.Extensions.AI;
using System.Diagnostics;
using System.Text;
using Welvidex.AIAssistant.Core.Models;

#pragma warning disable MEAI001 // DelegatingAIFunction is marked [Experimental]

namespace Welvidex.AIAssistant.Core.Agents
{
    public static class ToolFunctionWrapper
    {
        /// <summary>
        /// Wraps an AIFunction with concurrency limiting and structured ToolResult handling.
        /// Ensures only one tool infrastructure operation runs at a time.
        /// These functions are fast (&lt;2s) so the semaphore wait is negligible.
        /// </summary>
        public static AIFunction WrappedTool(AIFunction function)
        {
            if (function == null)
                throw new ArgumentNullException(nameof(function));

            return new ToolResultAIFunction(function);
        }

        // Only one tool infrastructure operation at a time.
        // Prevents AzureStorageClient connection conflicts from AI-initiated parallel calls.
        private static readonly SemaphoreSlim s_toolGate = new(1, 1);

        private sealed class ToolResultAIFunction : DelegatingAIFunction
        {
            public ToolResultAIFunction(AIFunction innerFunction) : base(innerFunction)
            {
            }

            protected override async ValueTask<object?> InvokeCoreAsync(
                AIFunctionArguments arguments,
                CancellationToken cancellationToken)
            {
                var sw = Stopwatch.StartNew();
                ToolResult? toolResult = null;
                var acquired = false;

                try
                {
                    await s_toolGate.WaitAsync(cancellationToken).ConfigureAwait(false);
                    acquired = true;
                    var result = await InnerFunction.InvokeAsync(arguments, cancellationToken).ConfigureAwait(false);
                    toolResult = result as ToolResult;
                    return result;
                }
                catch (Exception ex)
                {
                    toolResult = new ToolResult { Status = ToolStatus.Failed, Error = ex.Message };
                    return toolResult;
                }
                finally
                {
                    if (acquired)
                        s_toolGate.Release();
                    sw.Stop();

                    LogToolInvocation(arguments, toolResult);
                }
            }

            /// <summary>
            /// Logs tool invocation: function name, arguments, and result metadata.
            /// Runs in the finally block so it also runs on exception.
            /// </summary>
            private static void LogToolInvocation(AIFunctionArguments? arguments, ToolResult? toolResult)
            {
                try
                {
                    var sb = new StringBuilder();
                    sb.Append($"[ToolInvoke] {AgentConstants.MainAgentName} -> {toolResult?.ToolName ?? AgentConstants.UnknownToolName}");

                    if (arguments != null && arguments.Count > 0)
                    {
                        var argsStr = string.Join(", ", arguments.Select(kvp => $"{kvp.Key}={kvp.Value}"));
                        sb.Append($" args=[{argsStr}]");
                    }
                    else
                    {
                        sb.Append(" args=[none]");
                    }

                    if (toolResult?.Data != null)
                    {
                        var resultType = toolResult.Data.GetType().Name;
                        var shortDesc = toolResult.Data.ToString() is { Length: > 0 } d
                            ? (d.Length > 80 ? d[..80] + "..." : d)
                            : resultType;
                        sb.Append($" [Tool: {toolResult.Status}] {shortDesc}");
                    }
                    else
                    {
                        sb.Append($" [Tool: {toolResult?.Status ?? ToolStatus.Failed}] {toolResult?.Error ?? toolResult?.Status.ToString() ?? AgentConstants.UnknownError}");
                    }

                    Debug.WriteLine(sb.ToString());
                }
                catch
                {
                    // Never let logging break the tool pipeline
                }
            }
        }
    }
}
