/*
 * Plain data holder for one tool run: status, tool name, payload, error text and elapsed
 * milliseconds.
 */
namespace Welvidex.AIAssistant.Core.Models
{
    public class ToolResult
    {
        public string Status { get; set; }
        public string ToolName { get; set; }
        public object Data { get; set; }
        public string Error { get; set; }
        public long DurationMs { get; set; }
    }
}
