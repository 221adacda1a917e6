using System.Collections.Generic;
using System.ClientModel;
using System.Threading.Tasks;
using Azure.AI.OpenAI;
using Azure.Monitor.OpenTelemetry.Exporter;
using System.Net.Http;
using System.Runtime.Versioning;
using Welvidex.AIAssistant.Translations;
using Microsoft.Agents.AI;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Logging;
using OpenAI;
using OpenAI.Audio;
using OpenAI.Chat;
using OpenAI.Embeddings;
using OpenAI.Files;
using OpenAI.VectorStores;
using OpenTelemetry;
using OpenTelemetry.Logs;

namespace Welvidex.AIAssistant.Core.Agents
{
    using ChatClient = global::OpenAI.Chat.ChatClient;

    /// <summary>
    /// Creates the assistant's agents.
    /// </summary>
    public interface IAgentFactory
    {
        /// <summary>
        /// Creates a generic LLM agent.
        /// </summary>
        /// <param name="name">The name of the new agent.</param>
        /// <param name="instructions">The agent's instructions.</param>
        Task<AIAgent> CreateAgentAsync(string name, string instructions);

        /// <summary>
        /// Creates the knowledge agent.
        /// </summary>
        Task<AIAgent> CreateKnowledgeAgentAsync();

        /// <summary>
        /// Creates a generic LLM agent with the given tools.
        /// </summary>
        /// <param name="name">The name of the new agent.</param>
        /// <param name="instructions">The agent's instructions.</param>
        /// <param name="tools">The tools that will be attached to this agent.</param>
        Task<AIAgent> CreateAgentAsync(string name, string instructions, IEnumerable<AITool> tools);

        /// <summary>
        /// Creates the assistant's main agent. Like the other factory methods it is asynchronous,
        /// so an implementation can do setup work before returning the agent.
        /// </summary>
        Task<AIAgent> CreateWelvidexAssistantAsync();

        /// <summary>
        /// Returns the OpenAI SDK audio client itself rather than an agent, so audio calls bypass
        /// the Agent Framework abstractions.
        /// </summary>
        AudioClient GetAudioClient();
    }
}
