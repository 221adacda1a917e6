namespace Welvidex.AIAssistant.Core.Models
{
    /// <summary>The values of <see cref="ToolResult.Status"/>.</summary>
    public static class ToolStatus
    {
        public const string Ok = "ok";
        public const string Failed = "failed";
    }
}
