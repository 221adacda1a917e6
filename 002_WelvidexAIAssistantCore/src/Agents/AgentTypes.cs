/*
 * Lists three agent kinds, each pinned to a fixed integer value.
 */
namespace Welvidex.AIAssistant.Core.Agents
{
    public enum AgentTypes
    {
        OpenAI = 0,
        AzureOpenAI = 1,
        Proxy = 2,
    }
}
