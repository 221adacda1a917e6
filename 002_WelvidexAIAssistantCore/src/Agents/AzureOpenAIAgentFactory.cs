/*
 * Builds Azure OpenAI chat agents: a general agent, a tools agent, and a knowledge orchestrator
 * that calls research, action, planning and verification sub-agents through tool functions. The
 * constructor resolves the endpoint, key and model for the chat service plus the search, audio and
 * storage settings, and throws if any is blank. Every agent wraps the model client in a
 * chat-client pipeline with token tracking and, in most cases, OpenTelemetry.
 * CreateKnowledgeAgentAsync must run before GetAudioClient, ChatHistoryProvider or
 * SetCurrentAttachments return anything useful, because it sets the audio client, history provider
 * and delegates that those members read.
 */
using Azure.AI.OpenAI;
using Welvidex.AIAssistant.Core.API;
using OpenAI;
using OpenAI.Audio;
using Microsoft.Agents.AI;
using Microsoft.Extensions.AI;
using System;
using System.Collections.Generic;
using System.ClientModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welvidex.AIAssistant.Core.Connectors;
using Welvidex.AIAssistant.Core.Services;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.Core.Utilities;
using Welvidex.AIAssistant.Core.Observability;
using Welvidex.AIAssistant.Core.Resources;
using Welvidex.AIAssistant.Core.Tools;

namespace Welvidex.AIAssistant.Core.Agents
{
    /// <summary>
    /// Creates agents on demand; every Create call builds fresh AzureOpenAIClient and pipeline
    /// instances rather than reusing a cached client.
    /// </summary>
    public class AzureOpenAIAgentFactory : IAgentFactory
    {
        /// <summary>
        /// Chat-service endpoint, key and model, resolved once in the constructor and shared by
        /// every agent this factory builds.
        /// </summary>
        private readonly string _endpoint;
        /// <summary>
        /// Endpoint and key used only by CreateAudioClient for the audio client, kept apart from
        /// the chat endpoint.
        /// </summary>
        private readonly string _swedenEndpoint;
        private readonly string _apiKey;
        private readonly string _swedenApiKey;
        private readonly string _modelId;

        /// <summary>
        /// Set by CreateKnowledgeAgentAsync to the same provider the orchestrator uses, so callers
        /// see the orchestrator's summarized history; null until that method runs.
        /// </summary>
        public SummarizingChatHistoryProvider ChatHistoryProvider { get; private set; }

        /// <summary>Forwarded from the orchestrator delegates when a sub-agent starts a tool call.</summary>
        public event System.EventHandler<ToolCallStartedEventArgs> SubAgentToolCallStarted;
        /// <summary>Forwarded from the orchestrator delegates when a sub-agent tool call completes.</summary>
        public event System.EventHandler<ToolCallCompletedEventArgs> SubAgentToolCallCompleted;
        /// <summary>
        /// Captured once when the factory is created and passed to every TokenTrackingChatClient,
        /// so token usage is attributed to the OS user running the process.
        /// </summary>
        private readonly string _userId = Environment.UserName;
        /// <summary>
        /// Holds the latest orchestrator delegates so SetCurrentAttachments can reach them;
        /// replaced on each CreateKnowledgeAgentAsync call.
        /// </summary>
        private OrchestratorAgentDelegates _delegates;

        // Azure Search service
        private readonly string _SSEndpoint;
        private readonly string _SSIndexName;
        private readonly string _SSApiKey;
        /// <summary>
        /// Built once in the constructor and shared by every research agent's knowledge-base
        /// context provider.
        /// </summary>
        private readonly AzureSearchService _searchService;

        // Audio client — set by CreateAudioClient
        private AudioClient _audioClient;


        /// <summary>
        /// Null arguments fall back to region defaults chosen by the IsEU flag, and the model falls
        /// back to the configured conversation model. Explicitly passed values are taken as they
        /// are, so an empty string is not replaced and fails the check below.
        /// </summary>
        public AzureOpenAIAgentFactory(string endpoint = null, string apiKey = null, string deploymentName = null)
        {
            // One flag picks the EU or US default for the endpoint, key and fallback model
            // together, so they always come from the same region.
            bool showEU = Global.WelvidexAIConfig.IsEU;
            _endpoint = endpoint ?? (showEU ? DefaultValues.EndpointEU : DefaultValues.EndpointUS);
            _apiKey = apiKey ?? (showEU ? DefaultValues.ApiKeyEU : DefaultValues.ApiKeyUS);
            _modelId = deploymentName ?? Global.WelvidexAIConfig.ConversationModel;
            // Region default model is used only when no deployment name was passed and the
            // configured model is blank. Example: deploymentName null and ConversationModel ""
            // gives ModelEU when IsEU is true. Passing deploymentName "" skips this step and
            // triggers the exception below.
            if (deploymentName == null && string.IsNullOrWhiteSpace(_modelId)) _modelId = showEU ? DefaultValues.ModelEU : DefaultValues.ModelUS;
            _SSEndpoint = DefaultValues.SSEndpoint;
            _SSIndexName = DefaultValues.SSIndexName;
            _SSApiKey = DefaultValues.SSApiKey;
            _swedenEndpoint = DefaultValues.sweForEndpoint;
            _swedenApiKey = DefaultValues.sweForApiKey;
            // Fails fast if any of the eight settings is null, empty or whitespace, so later Uri
            // and credential construction never sees a blank value.
            if (string.IsNullOrWhiteSpace(_endpoint) || string.IsNullOrWhiteSpace(_apiKey) || string.IsNullOrWhiteSpace(_modelId) || string.IsNullOrWhiteSpace(_SSEndpoint) || string.IsNullOrWhiteSpace(_SSIndexName) || string.IsNullOrWhiteSpace(_SSApiKey) || string.IsNullOrWhiteSpace(_swedenEndpoint) || string.IsNullOrWhiteSpace(_swedenApiKey))
            {
                throw new InvalidOperationException($"Configuration des paramètres manquante : verifiez la clés d'API !");
            }

            // Created only after validation passes, so the search service always gets non-blank
            // settings.
            _searchService = new AzureSearchService(_SSEndpoint, _SSIndexName, _SSApiKey);
        }
        /// <summary>
        /// Convenience overload that builds the agent with no tools.
        /// </summary>
        public Task<AIAgent> CreateAgentAsync(string name, string instructions)
        {
            return CreateAgentAsync(name, instructions, null);
        }

        /// <summary>
        /// Build the AzureOpenAIClient + AudioClient for the SWEDEN FOR endpoint.
        /// </summary>
        internal void CreateAudioClient()
        {
            // Guard for a missing key; when it returns, _audioClient keeps its previous value.
            if (_swedenApiKey == null) return;
            var credential = new ApiKeyCredential(_swedenApiKey);
            var client = new AzureOpenAIClient(new Uri(_swedenEndpoint), credential);
            // Audio model name comes from the global config; if the config is null, null is passed
            // as the model.
            _audioClient = client.GetAudioClient(Global.WelvidexAIConfig?.AudioModel);
        }

        /// <summary>
        /// Rejects null or empty name and instructions; whitespace-only strings pass this check.
        /// Builds a plain agent without function invocation middleware, so any supplied tools are
        /// only advertised to the model and not executed by this pipeline.
        /// </summary>
        public Task<AIAgent> CreateAgentAsync(string name, string instructions, IEnumerable<AITool> tools)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name cannot be null or whitespace.", nameof(name));
            }
            if (string.IsNullOrEmpty(instructions))
            {
                throw new ArgumentException("Instructions cannot be null or whitespace.", nameof(instructions));
            }
            // A new client is created per call; nothing is cached between agents.
            var credential = new ApiKeyCredential(_apiKey);
            var azureClient = new AzureOpenAIClient(new Uri(_endpoint), credential);

            var agentOptions = new ChatClientAgentOptions()
            {
                ChatOptions = new ChatOptions()
                {
                    Instructions = instructions,
                    Tools = tools is null ? null : tools.ToList()
                }
            };

            // Pipeline order is outermost first: telemetry wraps token tracking, which wraps the
            // raw model client. Sensitive data goes into traces only when deployment settings
            // enable tracing.
            var chatClient = new Microsoft.Extensions.AI.ChatClientBuilder(
                    azureClient.GetChatClient(_modelId).AsIChatClient())
                .UseOpenTelemetry(sourceName: "Welvidex.AIAssistant.AzureOpenAI", configure: cfg => cfg.EnableSensitiveData = DeploymentSettings.Instance.ShouldEnableTracing())
                .Use(inner => new TokenTrackingChatClient(inner, _userId, _modelId))
                .Build();
            // Wrapped in a completed Task because construction is synchronous.
            var chatClientAgent = new ChatClientAgent(chatClient, agentOptions);

            return Task.FromResult<AIAgent>(chatClientAgent);
        }

        /// <summary>
        /// Assembles the orchestrator agent. It first creates the audio client and a summarizing
        /// history provider, then builds four sub-agents behind delegate tools. It filters skills
        /// into the orchestrator instructions, optionally adds a user-storage context provider, and
        /// returns an agent whose function-invocation loop can call the delegate tools up to 15
        /// times per request.
        /// </summary>
        public Task<AIAgent> CreateKnowledgeAgentAsync()
        {
            // Runs first so GetAudioClient returns a client once the knowledge agent exists.
            CreateAudioClient();

            SummarizingChatHistoryProvider summarizingChatHistoryProvider = null;

            // One client instance is shared by the summarizer, keyword, sub-agent and orchestrator
            // pipelines built below.
            var azureClient = new AzureOpenAIClient(new Uri(_endpoint), new ApiKeyCredential(_apiKey));
            // Summarizer pipeline has its system instructions fixed through ConfigureOptions, so
            // every summarization call uses the conversation-summarizer prompt regardless of
            // caller options.
            var summarizerChatClient = new Microsoft.Extensions.AI.ChatClientBuilder(
                            azureClient.GetChatClient(_modelId).AsIChatClient())
                            .UseOpenTelemetry(
                                sourceName: "Welvidex.AIAssistant.AzureOpenAI",
                                configure: cfg => cfg.EnableSensitiveData = DeploymentSettings.Instance.ShouldEnableTracing())
                            .Use(inner => new TokenTrackingChatClient(inner, _userId, _modelId))
                            .ConfigureOptions(options => options.Instructions = WelvidexSystemMessages.ConversationSummarizer)
                            .Build();
            // Same pipeline shape as the summarizer, but with the keyword-extractor prompt; it is
            // passed to the history provider as its chatClient argument.
            var keywordModelClient = new Microsoft.Extensions.AI.ChatClientBuilder(
                azureClient.GetChatClient(_modelId).AsIChatClient())
                .UseOpenTelemetry(
                    sourceName: "Welvidex.AIAssistant.AzureOpenAI",
                    configure: cfg => cfg.EnableSensitiveData = DeploymentSettings.Instance.ShouldEnableTracing())
                .Use(inner => new TokenTrackingChatClient(inner, _userId, _modelId))
                .ConfigureOptions(options => options.Instructions = WelvidexSystemMessages.KeywordExtractor)
                .Build();

            // Both pipelines go to the history provider along with a null user, a checkpoint
            // interval of 10 and a history budget of 5000 tokens.
            summarizingChatHistoryProvider = new SummarizingChatHistoryProvider(
                 chatClient: keywordModelClient,
                 summarizationClient: summarizerChatClient,
                 null,               // default user
                 checkpointInterval: 10,
                 maxHistoryTokens: 5000
            );

            // Exposes the same instance given to the orchestrator below, so external reads and the
            // agent share state.
            ChatHistoryProvider = summarizingChatHistoryProvider;

            // ─────────────────────────────────────────────────────────────────

            var researchAgent = CreateResearchAgent(azureClient);
            // Each sub-agent builds its own pipeline over the shared azureClient.
            var actionAgent = CreateActionAgent(azureClient);
            var planningAgent = CreatePlanningAgent(azureClient);
            var verificationAgent = CreateVerificationAgent(azureClient);

            // Create delegates   
            var delegates = new OrchestratorAgentDelegates(
                researchAgent,
                actionAgent,
                planningAgent,
                verificationAgent
            );

            // Stored so SetCurrentAttachments can pass the current turn's files to these
            // delegates.
            _delegates = delegates;

            // Subscribe to sub-agent tool call events and forward to the public event surface
            delegates.SubAgentToolCallStarted += (s, e) => SubAgentToolCallStarted?.Invoke(this, e);
            delegates.SubAgentToolCallCompleted += (s, e) => SubAgentToolCallCompleted?.Invoke(this, e);

            // Seven delegate methods become AIFunctions; their descriptions are what the
            // orchestrator model reads when deciding which tool to call.
            var tools = new List<AITool>
            {
                // Research tool
                AIFunctionFactory.Create(
                delegates.Research,
                new AIFunctionFactoryOptions
                {
                    Description = "Conducts comprehensive, multi-source research on all topics to gather detailed information, perform calculations, perform web searches, fetch web pages, search company files and analyse uploaded images."
                }),

                // Action tool
                AIFunctionFactory.Create(
                delegates.ExecuteAction,
                new AIFunctionFactoryOptions
                {
                    Description = "Extract actions from a Structural Message"
                }),

                // Planning tool
                AIFunctionFactory.Create(
                delegates.Plan,
                new AIFunctionFactoryOptions
                {
                    Description = "Create a plan for a designated AI sub agent"
                }),


                // Verification tool
                AIFunctionFactory.Create(
                delegates.Verify,
                new AIFunctionFactoryOptions
                {
                   Description = "Verify synthesized response against user requirements"
                }),

                // Parallel execution tool
                AIFunctionFactory.Create(
                delegates.RunParallel,
                new AIFunctionFactoryOptions
                {
                    Description = "Execute multiple specialized agents concurrently for faster results"
                }),

                // Chunked execution tool
                AIFunctionFactory.Create(delegates.ExecuteChunked,
                new AIFunctionFactoryOptions { Description = "Chunked agent execution" }),

                // Worker continuation tool
                AIFunctionFactory.Create(delegates.ContinueWorker,
                new AIFunctionFactoryOptions { Description = "Worker continuation tool" }),
            };

            // Skills available to the orchestrator, without the disabled ones.
            var orchestratorDisabledStore = new DisabledSkillsStore();
            // Discovers skills under every root from GetSkillRootPaths and drops those whose first
            // tuple item appears in the disabled store. It keeps the first and third tuple items
            // for the instructions builder.
            var orchestratorSkills = GetSkillRootPaths()
                .SelectMany(root => DisabledSkillsStore.DiscoverSkills(root))
                .Where(s => !orchestratorDisabledStore.GetDisabledSkills().Contains(s.Item1))
                .Select(s => (s.Item1, s.Item3))
                .ToList();
            // Orchestrator instructions are generated from the enabled skill list, so enabling or
            // disabling a skill changes the prompt on the next CreateKnowledgeAgentAsync call.
            var orchestratorInstructions = Instructions.BuildOrchestratorInstructions(orchestratorSkills);

            // Separate pipeline with the keyword-extractor prompt and token tracking but no
            // telemetry, used only by the user-storage context provider.
            var orchChatClient = new Microsoft.Extensions.AI.ChatClientBuilder(
                azureClient.GetChatClient(_modelId).AsIChatClient())
                .Use(inner => new TokenTrackingChatClient(inner, _userId, _modelId))
                .ConfigureOptions(options => options.Instructions = WelvidexSystemMessages.KeywordExtractor)
                .Build();

            // May return null when setup throws; the orchestrator then runs without that provider.
            var orchUserStorageContextProvider = TryCreateUserStorageContextProvider(orchChatClient);

            // ── Orchestrator ─────────────────────────────────────────────────

            var incrementalChatClient = new Microsoft.Extensions.AI.ChatClientBuilder(
                        azureClient.GetChatClient(_modelId).AsIChatClient())
                        .UseOpenTelemetry(
                        sourceName: "Welvidex.AIAssistant.AzureOpenAI",
                        configure: cfg => cfg.EnableSensitiveData = DeploymentSettings.Instance.ShouldEnableTracing())
                        .UseFunctionInvocation(configure: fic =>
                        {
                            // Caps model-to-tool round trips at 15 per request; detailed errors
                            // send exception details back to the model as tool results. Token
                            // tracking sits inside this middleware, so each round trip is counted
                            // separately.
                            fic.MaximumIterationsPerRequest = 15;
                            fic.IncludeDetailedErrors = true;
                        })
                        .Use(inner => new TokenTrackingChatClient(inner, _userId, _modelId))
                        .Build();

            // The list stays empty when the storage provider failed, and the options below then
            // pass null rather than an empty list.
            var aiContextProviders = new List<AIContextProvider>();
            if (orchUserStorageContextProvider != null)
                aiContextProviders.Add(orchUserStorageContextProvider);

            // ToolMode Auto lets the model choose among the seven delegate tools. The summarizing
            // provider supplies and trims the conversation history.
            var clientAgentOptions = new ChatClientAgentOptions()
            {
                ChatOptions = new ChatOptions()
                {
                    Instructions = orchestratorInstructions,
                    ToolMode = ChatToolMode.Auto,
                    Tools = tools
                },
                ChatHistoryProvider = summarizingChatHistoryProvider,
                AIContextProviders = aiContextProviders.Count > 0 ? aiContextProviders : null,
            };

            // Only this agent gets the history and storage providers; the sub-agents have their
            // own options without history providers.
            var finalAgent = new ChatClientAgent(
                    incrementalChatClient,
                    clientAgentOptions
            );

            return Task.FromResult<AIAgent>(finalAgent);
        }

        // ============================================================================
        // INDIVIDUAL AGENT CREATION
        // ============================================================================

        private AIAgent CreateResearchAgent(AzureOpenAIClient chatClient)
        {
            // Research pipeline has no function-invocation middleware and no tools; its extra
            // context comes from the knowledge-base provider.
            var innerClient = chatClient.GetChatClient(_modelId).AsIChatClient();

            var chatClientResearch = new Microsoft.Extensions.AI.ChatClientBuilder(innerClient)
                .UseOpenTelemetry(sourceName: "Welvidex.AIAssistant.AzureOpenAI", configure: cfg => cfg.EnableSensitiveData = DeploymentSettings.Instance.ShouldEnableTracing())
                .Use(inner => new TokenTrackingChatClient(inner, _userId, _modelId))
                .Build();

            // Create a KnowledgeBase context provider
            var researchKnowledgeBaseContextProvider = new KnowledgeBaseContextProvider(_searchService, 3);

            // Build ChatClientAgentOptions for the research agent
            var researchOptions = new ChatClientAgentOptions
            {
                ChatOptions = new ChatOptions
                {
                    Instructions = Instructions.ResearchAgentInstructions,
                }
                ,
                AIContextProviders = new List<AIContextProvider> { researchKnowledgeBaseContextProvider }
            };

            // Instructions come from Instructions.ResearchAgentInstructions; context is added by
            // the provider built with the shared search service.
            return new ChatClientAgent(chatClientResearch, researchOptions);
        }

        private AIAgent CreateActionAgent(AzureOpenAIClient chatClient)
        {
            // Same root list as the orchestrator, but filtered through GetEnabledSkillPaths so
            // only enabled skill folders are loaded as file skills.
            var skillPaths = GetSkillRootPaths();
            var disabledStore = new DisabledSkillsStore();
            var enabledSkillPaths = disabledStore.GetEnabledSkillPaths(skillPaths);
            // Skill scripts run through SubprocessScriptRunner.RunAsync, and the built provider is
            // attached as the action agent's context provider.
            var skillsProvider = new AgentSkillsProviderBuilder()
                .UseFileScriptRunner(SubprocessScriptRunner.RunAsync)
                .UseFileSkills(enabledSkillPaths)
                .Build();

            var actionTools = new List<AITool>();

            var config = Global.WelvidexAIConfig;
            // A missing config or null tool list yields no configured tools, leaving only the
            // chart tool added below.
            var toolsToProcess = config?.AzureTools ?? Array.Empty<WelvidexAITool>();
            foreach (var tool in toolsToProcess)
            {
                actionTools.Add(tool.CreateAIFunction());
            }

            // Advanced local functions
            actionTools.Add(AIFunctionFactory.Create(
                ChartGenerationTool.GenerateChart,
                new AIFunctionFactoryOptions()
                {
                    Description = "Generate a chart with the w3-charts open-source library. This tool creates a SVG file with a bar/pie chart. The path is sent in the response."
                }
            ));
            
            // Action pipeline order from outermost: telemetry, function invocation, token
            // tracking, then logging next to the raw client.
            var innerClient = chatClient.GetChatClient(_modelId).AsIChatClient();

            // The 60-iteration cap is four times the orchestrator's, so one action request can run
            // up to 60 model-and-tool rounds before the loop stops.
            var chatClientAction = new Microsoft.Extensions.AI.ChatClientBuilder(innerClient)
                .UseOpenTelemetry(sourceName: "Welvidex.AIAssistant.AzureOpenAI", configure: cfg => cfg.EnableSensitiveData = DeploymentSettings.Instance.ShouldEnableTracing())
                .UseFunctionInvocation(configure: fic =>
                        {
                            fic.MaximumIterationsPerRequest = 60;
                            fic.IncludeDetailedErrors = true;
                        })
                .Use(inner => new TokenTrackingChatClient(inner, _userId, _modelId))
                .Use(inner => new LoggingDelegatingChatClient(inner))
                .Build();

            // Build ChatClientAgentOptions for the action agent
            var actionOptions = new ChatClientAgentOptions
            {
                ChatOptions = new ChatOptions
                {
                    Instructions = Instructions.ActionAgentInstructions,
                    ToolMode = ChatToolMode.Auto,
                    Tools = actionTools,
                    MaxOutputTokens = 100000,
                }
                ,
                AIContextProviders = new List<AIContextProvider> { skillsProvider }
            };

            return new ChatClientAgent(chatClientAction, actionOptions);
        }

        private AIAgent CreatePlanningAgent(AzureOpenAIClient chatClient)
        {
            // Planning agent is prompt-only: no tools, no function invocation and no context
            // providers.
            var innerClient = chatClient.GetChatClient(_modelId).AsIChatClient();

            var chatClientPlanning = new Microsoft.Extensions.AI.ChatClientBuilder(innerClient)
                .UseOpenTelemetry(sourceName: "Welvidex.AIAssistant.AzureOpenAI", configure: cfg => cfg.EnableSensitiveData = DeploymentSettings.Instance.ShouldEnableTracing())
                .Use(inner => new TokenTrackingChatClient(inner, _userId, _modelId))
                .Build();

            // Build ChatClientAgentOptions for the planning agent
            var planningOptions = new ChatClientAgentOptions
            {
                ChatOptions = new ChatOptions
                {
                    Instructions = Instructions.PlanningAgentInstructions
                }
            };

            return new ChatClientAgent(chatClientPlanning, planningOptions);
        }

        /// <summary>
        /// Reuses the configured tools but keeps only those IsReadOnlyTool accepts, so the verifier
        /// can inspect state through read-style calls.
        /// </summary>
        private AIAgent CreateVerificationAgent(AzureOpenAIClient chatClient)
        {
            // Add any verification functions if needed
            var verificationTools = new List<AITool>();

            // Collect all available tools from configuration
            var config = Global.WelvidexAIConfig;
            // Null config or tool list gives an empty list, and the options below then send no
            // tools and no tool mode.
            var toolsToProcess = config?.AzureTools ?? Array.Empty<WelvidexAITool>();

            // Filter to only include read-only tools
            foreach (var tool in toolsToProcess)
            {
                var aiFunction = tool.CreateAIFunction();
                // Each tool's AIFunction is built before filtering, since the check reads the
                // generated function name.
                if (IsReadOnlyTool(aiFunction))
                    verificationTools.Add(aiFunction);
            }

            var innerClient = chatClient.GetChatClient(_modelId).AsIChatClient();

            // Same 15-iteration cap as the orchestrator, with token tracking inside the function
            // loop.
            var chatClientVerification = new Microsoft.Extensions.AI.ChatClientBuilder(innerClient)
                .UseOpenTelemetry(sourceName: "Welvidex.AIAssistant.AzureOpenAI", configure: cfg => cfg.EnableSensitiveData = DeploymentSettings.Instance.ShouldEnableTracing())
                .UseFunctionInvocation(configure: fic =>
                {
                    fic.MaximumIterationsPerRequest = 15;
                    fic.IncludeDetailedErrors = true;
                })
                .Use(inner => new TokenTrackingChatClient(inner, _userId, _modelId))
                .Build();

            // Build ChatClientAgentOptions for the verification agent
            var verificationOptions = new ChatClientAgentOptions
            {
                ChatOptions = new ChatOptions
                {
                    Instructions = Instructions.VerificationAgentInstructions,
                    ToolMode = verificationTools.Count > 0 ? ChatToolMode.Auto : null,
                    Tools = verificationTools.Count > 0 ? verificationTools : null
                }
            };

            return new ChatClientAgent(chatClientVerification, verificationOptions);
        }

        // ============================================================================
        // HELPER METHODS
        // ============================================================================

        private static bool IsReadOnlyTool(AIFunction function)
        {
            // Null names become "", which matches none of the words and is excluded.
            string functionName = function.Name?.ToLowerInvariant() ?? "";
            // Case-insensitive substring match on the name. Example: "GetInvoice" lowercases to
            // "getinvoice", contains "get" and is kept; "send_email" contains none of the eight
            // words and is dropped.
            return functionName.Contains("get") || 
                   functionName.Contains("list") || 
                   functionName.Contains("fetch") ||
                   functionName.Contains("describe") ||
                   functionName.Contains("analyze") ||
                   functionName.Contains("explain") ||
                   functionName.Contains("retrieve") ||
                   functionName.Contains("query");
        }

        /// <summary>
        /// Returns a list of root directories to search for skill subdirectories.
        /// </summary>
        private static List<string> GetSkillRootPaths()
        {
            // Roots are returned in priority order: configured directory first, then machine-wide
            // program data, then the skills folder next to the executable. No existence check is
            // done here.
            var roots = new List<string>();

            // Added only when the config sets a non-blank directory.
            var configured = Global.WelvidexAIConfig?.SkillsDirectory;
            if (!string.IsNullOrWhiteSpace(configured)) roots.Add(configured);

            // Resolves to a "skills" folder under the common application data folder.
            var defaultProgramData = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Welvidex",
                    "AI Assistant",
                    "skills");
            roots.Add(defaultProgramData);

            var localSkills = Path.Combine(
                AppContext.BaseDirectory,
                "skills");
            roots.Add(localSkills);

            return roots;
        }

        /// <summary>
        /// Builds a single agent that calls the configured tools plus the chart tool directly, with
        /// no sub-agents, history provider or telemetry.
        /// </summary>
        public Task<AIAgent> CreateToolsAgentAsync()
        {
            var credential = new ApiKeyCredential(_apiKey);
            var azureClient = new AzureOpenAIClient(new Uri(_endpoint), credential);

            var config = Global.WelvidexAIConfig;
            // A null config or tool list yields an empty list, so the agent still has the chart
            // tool.
            var toolsToProcess = config?.AzureTools?.ToList() ?? new List<WelvidexAITool>();

            var tools = new List<AITool>();
            foreach (var tool in toolsToProcess)
            {
                tools.Add(tool.CreateAIFunction());
            }

            // Advanced local functions
            tools.Add(AIFunctionFactory.Create(
                ChartGenerationTool.GenerateChart,
                new AIFunctionFactoryOptions()
                {
                    Description = "Generate a chart with the w3-charts open-source library. This tool does not create any data - you must pass it directly to the function. This tool creates a SVG file with a bar/pie chart. The path is sent in the response."
                }
            ));

            var options = new ChatClientAgentOptions
            {
                ChatOptions = new ChatOptions()
                {
                    Instructions = Instructions.AlveRoInstructions,
                    Tools = tools
                }
            };

            // Token tracking wraps the raw client first, so it stays innermost once function
            // invocation is layered on top.
            IChatClient chatClient = new TokenTrackingChatClient(
                azureClient.GetChatClient(_modelId).AsIChatClient(), _userId, _modelId);
            // AsBuilder puts function invocation outside token tracking and caps tool rounds at 6
            // per request.
            chatClient = chatClient.AsBuilder().UseFunctionInvocation(configure: fic => fic.MaximumIterationsPerRequest = 6).Build();

            var agent = new ChatClientAgent(chatClient, options);
            return Task.FromResult<AIAgent>(agent);
        }

        // ============================================================================
        // USER STORAGE CONTEXT PROVIDER (optional)
        // ============================================================================

        private UserStorageContextProvider TryCreateUserStorageContextProvider(Microsoft.Extensions.AI.IChatClient keywordClient)
        {
            // Any exception during storage setup is swallowed so the orchestrator can still be
            // built without user-storage context.
            try
            {
                var uscStore = new UserStorageConnectionStore();
                var textService = new TextExtractionService();
                // The chunker is built with 4000 and 200 and shared by the RAG service below.
                var chunker = new ChunkingService(4000, 200);
                var connectors = new IStorageConnector[]
                {
                    new SharePointConnector(uscStore)
                };

                // Each query fetches at most 5 files and returns at most 3 chunks through the
                // single storage connector.
                var onDemandRagService = new OnDemandRagService(connectors, uscStore, textService, chunker, maxFilesToFetch: 5, maxChunksToReturn: 3);
                var currentUserId = Environment.UserName;
                return new UserStorageContextProvider(onDemandRagService, uscStore, keywordClient, currentUserId);
            }
            catch (Exception)
            {
                // Null tells CreateKnowledgeAgentAsync to leave the context-provider list empty.
                return null;
            }
        }

        /// <summary>
        /// Public entry point: creates the assistant agent.
        /// </summary>
        public Task<AIAgent> CreateWelvidexAssistantAsync()
        {
            // Calls the no-tools overload with a fixed name and a one-line generic prompt.
            return CreateAgentAsync("Assistant", "You are a helpful assistant.");
        }

        /// <summary>
        /// Returns the AudioClient, or null if it has not been created.
        /// </summary>
        public AudioClient GetAudioClient() => _audioClient;

        /// <summary>
        /// Sets the current turn's attachments on the orchestrator delegates.
        /// Must be called before SendMessageAsync with any attached file context.
        /// </summary>
        public void SetCurrentAttachments(IList<AttachedFile> attachments)
        {
            // Null-conditional assignment does nothing before CreateKnowledgeAgentAsync has set
            // _delegates, so attachments set earlier are lost. It must also run again after each
            // new knowledge agent is created.
            _delegates?.CurrentAttachments = attachments;
        }
    }
}
