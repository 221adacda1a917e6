/*
 * Builds chat agents on an OpenAI chat client from an API key and model name fixed at
 * construction. The plain overload uses the client as it is. The tool overload first wraps it in a
 * function-invocation layer, then passes instructions and tools through ChatOptions. The knowledge
 * agent turns each tool registered in WelvidexAIConfig.Instance into an AIFunction for the tool
 * overload, while the assistant agent uses the plain overload with fixed instructions. Each agent
 * or audio client request builds a new client.
 */
using Azure.AI.OpenAI;
using Welvidex.AIAssistant.Core.API;
using Welvidex.AIAssistant.Core.Tools;
using Microsoft.Agents.AI;
using Microsoft.Extensions.AI;
using OpenAI;
using OpenAI.Audio;
using OpenAI.Chat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ClientModel;
using System.Threading.Tasks;

namespace Welvidex.AIAssistant.Core.Agents
{
    /// <summary>
    /// Factory for creating Microsoft Agent Framework agents
    /// </summary>
    public class AgentFactory : IAgentFactory
    {
        private readonly string _apiKey;
        private readonly string _model;

        /// <summary>
        /// Initialize the agent factory
        /// </summary>
        public AgentFactory(string apiKey = null, string model = null)
        {
            // An explicit key wins over OPENAI_API_KEY, so an explicitly passed empty string is
            // not replaced by the variable and still fails the check below.
            _apiKey = apiKey ?? Environment.GetEnvironmentVariable("OPENAI_API_KEY");
            if (String.IsNullOrEmpty(_apiKey))
            {
                throw new InvalidOperationException("OpenAI API key not found");
            }

            // The model comes from the argument, then OPENAI_MODEL, then the built-in default, and
            // unlike the key an empty value is not rejected.
            _model = model ?? (Environment.GetEnvironmentVariable("OPENAI_MODEL") ?? "gpt-5.4");
        }

        /// <summary>
        /// Create an agent with instructions
        /// </summary>
        public Task<AIAgent> CreateAgentAsync(string name, string instructions)
        {
            // An empty name also throws ArgumentNullException, not ArgumentException.
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            if (String.IsNullOrEmpty(instructions))
                throw new ArgumentNullException(nameof(instructions));

            ChatClient chatClient = new(_model, _apiKey);
            IChatClient client = chatClient.AsIChatClient();
            ChatClientAgent agent = new ChatClientAgent(client, instructions, name);

            return Task.FromResult<AIAgent>(agent);
        }

        /// <summary>
        /// Create an agent that can call the given tools
        /// </summary>
        public Task<AIAgent> CreateAgentAsync(string name, string instructions, IEnumerable<AITool> tools)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            if (String.IsNullOrEmpty(instructions))
                throw new ArgumentNullException(nameof(instructions));

            // UseFunctionInvocation is what runs the AIFunction tools when the model asks for
            // them. Without it, tool calls would come back to the caller unexecuted.
            IChatClient client = new ChatClient(_model, _apiKey).AsIChatClient().AsBuilder().UseFunctionInvocation().Build();
            // A null tools sequence leaves Tools null, so the agent has no tools.
            var agentOptions = new ChatClientAgentOptions
            {
                Name = name,
                ChatOptions = new ChatOptions { Instructions = instructions, Tools = tools?.ToList() }
            };
            return Task.FromResult<AIAgent>(new ChatClientAgent(client, agentOptions));
        }

        /// <summary>
        /// Create the knowledge agent: it answers with the tools the host registered
        /// </summary>
        public Task<AIAgent> CreateKnowledgeAgentAsync()
        {
            // Select is lazy, so each AIFunction is built when ToList runs inside
            // CreateAgentAsync.
            var tools = WelvidexAIConfig.Instance.Tools.Select(tool => (AITool)tool.CreateAIFunction());
            return CreateAgentAsync("KnowledgeAgent", WelvidexSystemMessages.DataRetriever, tools);
        }

        /// <summary>
        /// Uses the audio model from Global.WelvidexAIConfig rather than _model, with the same key.
        /// </summary>
        public AudioClient GetAudioClient() => new AudioClient(Global.WelvidexAIConfig.AudioModel, _apiKey);

        /// <summary>
        /// Create a WELVIDEX assistant agent
        /// </summary>
        public Task<AIAgent> CreateWelvidexAssistantAsync()
        {
            return CreateAgentAsync(
                name: "WelvidexAssistant",
                instructions: @"Tu es l'assistant WELVIDEX Advance BIM. 
Ta mission est d'aider les utilisateurs avec leurs projets BIM en utilisant les outils disponibles.
Tu dois toujours utiliser les outils quand c'est nécessaire pour accomplir les tâches.
Sois précis et efficace dans tes actions."
            );
        }
    }
}
