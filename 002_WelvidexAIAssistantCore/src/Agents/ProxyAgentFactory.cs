/*
 * Builds chat agents whose model calls all go through a proxy chat client that gets its bearer
 * token from a callback on B2CTokenProvider. Each agent is a ChatClientAgent over a pipeline of
 * telemetry, optional function invocation, per-user rate limiting and, in one case, truncation.
 * CreateKnowledgeAgentAsync assembles an orchestrator that exposes research, action, planning and
 * verification sub-agents as tools through OrchestratorAgentDelegates, with a summarizing history
 * provider and an optional user-storage context provider. That call stores the history provider
 * and the delegates on the factory, so SetCurrentAttachments and ChatHistoryProvider only have
 * effect after it has run, and each later call replaces both.
 */
using Welvidex.AIAssistant.Core.Connectors;
using Welvidex.AIAssistant.Core.API;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.Core.Resources;
using Welvidex.AIAssistant.Core.Services;
using Welvidex.AIAssistant.Core.Tools;
using Welvidex.AIAssistant.Core.Utilities;
using Microsoft.Agents.AI;
using Microsoft.Extensions.AI;
using OpenAI.Audio;
using System.ClientModel;

namespace Welvidex.AIAssistant.Core.Agents;

/// <summary>
/// Agent factory that routes all calls through Proxy API.
/// </summary>
public class ProxyAgentFactory : IAgentFactory
{
    /// <summary>
    /// Fixed at construction; every proxy client this factory creates targets this URL.
    /// </summary>
    private readonly string _proxyBaseUrl;
    private readonly B2CTokenProvider _tokenProvider;
    /// <summary>
    /// Read once when the factory is created and passed to every PerUserRateLimitChatClient built
    /// here, so all agents share one user's quota.
    /// </summary>
    private readonly string _userId = B2CAzureUserIdHelper.GetAzureUserId();
    /// <summary>
    /// Null until CreateKnowledgeAgentAsync runs; each call to it replaces the instance, so it
    /// always refers to the newest orchestrator's history.
    /// </summary>
    public SummarizingChatHistoryProvider? ChatHistoryProvider { get; private set; }
    /// <summary>
    /// Re-raised from the sub-agent delegates with this factory as the sender, so subscribers don't
    /// need a reference to the delegates object.
    /// </summary>
    public event EventHandler<ToolCallStartedEventArgs>? SubAgentToolCallStarted;
    public event EventHandler<ToolCallCompletedEventArgs>? SubAgentToolCallCompleted;
    /// <summary>
    /// Set by CreateKnowledgeAgentAsync; kept so SetCurrentAttachments can reach the tool delegates
    /// after the agent has been built.
    /// </summary>
    private OrchestratorAgentDelegates? _delegates;

    public ProxyAgentFactory(string? proxyBaseUrl = null)
    {
        // An explicit argument wins over the configured URL; only null falls through to the
        // settings here.
        _proxyBaseUrl = proxyBaseUrl ?? AIAssistantManagerSettings.ProxyUrl();
        // A blank result from either source, including an explicit whitespace argument, ends up on
        // the built-in default.
        if (String.IsNullOrWhiteSpace(_proxyBaseUrl)) _proxyBaseUrl = $"https://api-ai.example";
        _tokenProvider = new B2CTokenProvider();
    }

    public Task<AIAgent> CreateAgentAsync(string name, string instructions)
    {
        // Same as the three-argument overload with no tools.
        return CreateAgentAsync(name, instructions, null);
    }

    /// <summary>
    /// Creates an agent with tools for the Wizard bar handler.
    /// </summary>
    public Task<AIAgent> CreateAgentAsync(string name, string instructions, IEnumerable<AITool>? tools)
    {
        // Empty strings are rejected as well as null, so an agent always has instructions.
        if (String.IsNullOrEmpty(name)) throw new ArgumentException($"{nameof(name)} cannot be null or empty", nameof(name));
        if (String.IsNullOrEmpty(instructions)) throw new ArgumentException($"{nameof(instructions)} cannot be null or empty", nameof(instructions));
        // A new proxy client per call; agents built by separate calls share no client.
        IChatClient proxyClient = CreateProxyChatClient();
        // Wrap with PerUserRateLimitChatClient so the Wizard LLM call counts toward
        // the same per-user / per-tier quotas as generic chat.
        IChatClient selectedClient = proxyClient.AsBuilder().UseOpenTelemetry(null, "Wizard", cfg => cfg.EnableSensitiveData = TelemetrySettings.EnableSensitiveData).Use(inner => new PerUserRateLimitChatClient(inner, _userId, "assistant")).Build();
        ChatClientAgentOptions agentOptions = new();
        ChatOptions chatOptions = new();
        chatOptions.Instructions = instructions;
        // ToList copies the caller's sequence, so later changes to it don't alter the agent; a
        // null tools argument leaves Tools null.
        chatOptions.Tools = tools?.ToList();
        agentOptions.ChatOptions = chatOptions;
        ChatClientAgent agent = new(selectedClient, agentOptions);
        return Task.FromResult<AIAgent>(agent);
    }

    /// <summary>
    /// Creates a Knowledge Agent with search capabilities and chat history memory.
    /// History is trimmed to 10 messages / 5K tokens per request.
    /// </summary>
    public Task<AIAgent> CreateKnowledgeAgentAsync()
    {
        // One proxy client is shared by the summarizers, all four sub-agents and the orchestrator,
        // so they all use the same URL and token callback.
        ProxyChatClient proxyClient = CreateProxyChatClient();
        // Summarization clients
        IChatClient summarizerChatClient = proxyClient.AsBuilder().UseOpenTelemetry(null, "summarizer", cfg => cfg.EnableSensitiveData = TelemetrySettings.EnableSensitiveData).Use(inner => new PerUserRateLimitChatClient(inner, _userId, "summarizer")).ConfigureOptions(options => options.Instructions = WelvidexSystemMessages.ToolResultSummarizer).Build();
        IChatClient conversationSummarizerChatClient = proxyClient.AsBuilder().UseOpenTelemetry(null, "orchestrator", cfg => cfg.EnableSensitiveData = TelemetrySettings.EnableSensitiveData).Use(inner => new PerUserRateLimitChatClient(inner, _userId, "orchestrator")).ConfigureOptions(options => options.Instructions = WelvidexSystemMessages.ConversationSummarizer).Build();
        // The 10 and 5000 are the per-request history limits of 10 messages and 5K tokens noted in
        // the summary.
        SummarizingChatHistoryProvider chatHistoryProvider = new(summarizerChatClient, conversationSummarizerChatClient, null, 10, 5000);
        ChatHistoryProvider = chatHistoryProvider;
        AIAgent researchAgent = CreateResearchAgent(proxyClient);
        AIAgent actionAgent = CreateActionAgent(proxyClient);
        AIAgent planningAgent = CreatePlanningAgent(proxyClient);
        AIAgent verificationAgent = CreateVerificationAgent(proxyClient);
        OrchestratorAgentDelegates delegates = new(researchAgent, actionAgent, planningAgent, verificationAgent);
        _delegates = delegates;
        // The handlers capture this factory, so events from sub-agent tool calls surface on
        // SubAgentToolCallStarted and SubAgentToolCallCompleted of the factory.
        delegates.SubAgentToolCallStarted += (s, e) => SubAgentToolCallStarted?.Invoke(this, e);
        delegates.SubAgentToolCallCompleted += (s, e) => SubAgentToolCallCompleted?.Invoke(this, e);
        // Tools needed for orchestration
        List<AITool> orchestratorTools = [AIFunctionFactory.Create(delegates.Research, new AIFunctionFactoryOptions() { Name = "research" }), AIFunctionFactory.Create(delegates.ExecuteAction, new AIFunctionFactoryOptions() { Name = "execute_action" }), AIFunctionFactory.Create(delegates.Plan, new AIFunctionFactoryOptions() { Name = "plan" }), AIFunctionFactory.Create(delegates.Verify, new AIFunctionFactoryOptions() { Name = "verify" }), AIFunctionFactory.Create(delegates.RunParallel, new AIFunctionFactoryOptions() { Name = "run_parallel" }), AIFunctionFactory.Create(delegates.ExecuteChunked, new AIFunctionFactoryOptions() { Name = "execute_chunked" }), AIFunctionFactory.Create(delegates.ContinueWorker, new AIFunctionFactoryOptions() { Name = "continue_worker" })];
        // Build skills list, excluding disabled skills.
        DisabledSkillsStore orchestratorDisabledStore = new();
        // Each root is scanned for skills, skills whose first element appears in the disabled set
        // are dropped, and the first and third elements are kept as the pair passed to the
        // instruction builder.
        List<(string, string)> enabledSkills = [.. GetSkillRootPaths().SelectMany((string root) => DisabledSkillsStore.DiscoverSkills(root)).Where(s => !orchestratorDisabledStore.GetDisabledSkills().Contains(s.Item1)).Select(s => (s.Item1, s.Item3))];
        // The orchestrator's whole instruction text comes from the enabled-skill list, so enabling
        // or disabling a skill changes it on the next call.
        string sharedSkillsSection = Instructions.BuildOrchestratorInstructions(enabledSkills);
        // Used only as the keyword client of the user-storage provider; it has no telemetry layer
        // and is counted under the "keywords" rate-limit category.
        IChatClient orchestratorChatClient = proxyClient.AsBuilder().Use(inner => new PerUserRateLimitChatClient(inner, _userId, "keywords")).ConfigureOptions(options =>
        {
            options.Instructions = "Select one or multiple tools, but always select the best tool possible for the task.";
        }).Build();
        // Null when building the storage provider throws, and the orchestrator is then built
        // without it.
        UserStorageContextProvider? userStorageProvider = TryCreateUserStorageContextProvider(orchestratorChatClient);

        // Orchestrator generates the final user-facing response
        IChatClient orchestratorResponseClient = proxyClient.AsBuilder().UseOpenTelemetry(null, "MainOrchestratorAgentFactory", cfg => cfg.EnableSensitiveData = TelemetrySettings.EnableSensitiveData).UseFunctionInvocation(null, (FunctionInvokingChatClient fic) =>
        {
            // Caps the tool-calling loop at 15 rounds per request; each model call in that loop
            // passes through the rate limiter below it.
            fic.MaximumIterationsPerRequest = 15;
            // Lets several tool calls from one model response run at the same time, for example a
            // research call and a plan call together.
            fic.AllowConcurrentInvocation = true;
        }).Use(inner => new PerUserRateLimitChatClient(inner, _userId, "MainOrchestratorAgentFactory")).Build();
        List<AIContextProvider> orchestratorContextProviders = [];
        // An empty list is turned into null further down rather than being passed to the agent.
        if (userStorageProvider is not null) orchestratorContextProviders.Add(userStorageProvider);
        ChatClientAgentOptions orchestratorAgentOptions = new();
        ChatOptions orchestratorChatOptions = new();
        orchestratorChatOptions.Instructions = sharedSkillsSection;
        orchestratorChatOptions.ToolMode = ChatToolMode.Auto;
        orchestratorChatOptions.Tools = orchestratorTools;
        orchestratorAgentOptions.ChatOptions = orchestratorChatOptions;
        // The orchestrator alone gets the summarizing history; the sub-agents receive none.
        orchestratorAgentOptions.ChatHistoryProvider = chatHistoryProvider;
        orchestratorAgentOptions.AIContextProviders = orchestratorContextProviders.Count > 0 ? orchestratorContextProviders : null;
        ChatClientAgent orchestratorAgent = new(orchestratorResponseClient, orchestratorAgentOptions);
        return Task.FromResult<AIAgent>(orchestratorAgent);
    }

    /// <summary>
    /// Creates a Welvidex Data Retriever Agent with Azure Search capabilities.
    /// </summary>
    public Task<AIAgent> CreateWelvidexAssistantAsync()
    {
        // Builds a tool-less agent through CreateAgentAsync with the data-retriever instructions.
        return CreateAgentAsync("AIWindow_WelvidexDataRetriever", WelvidexSystemMessages.DataRetriever);
    }

    /// <summary>
    /// Always null for this factory.
    /// </summary>
    public AudioClient? GetAudioClient()
    {
        // Using proxy, no direct access to audio client.
        return null;
    }

    public void SetCurrentAttachments(IList<AttachedFile> attachments)
    {
        // Null-conditional assignment: does nothing before CreateKnowledgeAgentAsync, and
        // afterwards only the latest delegates see the attachments.
        _delegates?.CurrentAttachments = attachments;
    }

    private ProxyChatClient CreateProxyChatClient()
    {
        // The token is passed as a callback rather than a value, so it is read when the proxy
        // client calls it, not when the client is created.
        return new ProxyChatClient(_proxyBaseUrl, () => _tokenProvider.GetToken());
    }

    private AIAgent CreateResearchAgent(IChatClient baseClient)
    {
        // No function-invocation layer; this agent gets knowledge-base results through its context
        // provider instead of through tools.
        IChatClient researchChatClient = baseClient.AsBuilder().UseOpenTelemetry(null, "Research", cfg => cfg.EnableSensitiveData = TelemetrySettings.EnableSensitiveData).Use(inner => new PerUserRateLimitChatClient(inner, _userId, "assistant")).Build();
        AzureSearchService searchService = CreateSearchService();
        KnowledgeBaseContextProvider knowledgeBaseContextProvider = new(searchService, 3);
        ChatClientAgentOptions researchAgentOptions = new();
        ChatOptions researchChatOptions = new();
        researchChatOptions.Instructions = "You are a search specialist. Use the knowledge base search to find relevant information.";
        researchAgentOptions.ChatOptions = researchChatOptions;
        List<AIContextProvider> contextProviders = [];
        contextProviders.Add(knowledgeBaseContextProvider);
        researchAgentOptions.AIContextProviders = contextProviders;
        return new ChatClientAgent(researchChatClient, researchAgentOptions);
    }

    private AIAgent CreatePlanningAgent(IChatClient chatClient)
    {
        IChatClient planningChatClient = chatClient.AsBuilder().UseOpenTelemetry(null, "Planning", cfg => cfg.EnableSensitiveData = TelemetrySettings.EnableSensitiveData).Use(inner => new PerUserRateLimitChatClient(inner, _userId, "assistant")).Build();
        ChatClientAgentOptions planningAgentOptions = new();
        ChatOptions planningChatOptions = new();
        planningChatOptions.Instructions = "You are a task planner. Create detailed, step-by-step action plans.";
        planningAgentOptions.ChatOptions = planningChatOptions;
        return new ChatClientAgent(planningChatClient, planningAgentOptions);
    }

    private AIAgent CreateVerificationAgent(IChatClient chatClient)
    {
        List<AITool> verificationReadOnlyInvokableTools = [];
        // A null default config yields an empty tool list rather than an exception.
        IReadOnlyList<WelvidexAITool> verificationTools = WelvidexAIConfigExtensions.Default()?.GetAllToolsByCategory() ?? Array.Empty<WelvidexAITool>();
        foreach (WelvidexAITool toolEntry in verificationTools)
        {
            AIFunction verificationFunction = toolEntry.CreateAIFunction();
            // Only tools judged read-only by name are given to the verifier, so it can query but
            // not run the other configured tools.
            if (IsReadOnlyTool(verificationFunction)) verificationReadOnlyInvokableTools.Add(verificationFunction);
        }

        IChatClient verificationChatClient = chatClient.AsBuilder().UseOpenTelemetry(null, "Verification", cfg => cfg.EnableSensitiveData = TelemetrySettings.EnableSensitiveData).UseFunctionInvocation(null, (FunctionInvokingChatClient fic) =>
        {
            fic.MaximumIterationsPerRequest = 15;
            fic.AllowConcurrentInvocation = true;
        }).Use(inner => new PerUserRateLimitChatClient(inner, _userId, "assistant")).Build();
        ChatClientAgentOptions verificationAgentOptions = new();
        ChatOptions verificationChatOptions = new();
        verificationChatOptions.Instructions = "You verify whether outputs are correct, complete, and safe.";
        // With no qualifying tools both ToolMode and Tools stay null, so requests carry no tool
        // settings at all.
        verificationChatOptions.ToolMode = (verificationReadOnlyInvokableTools.Count > 0) ? ChatToolMode.Auto : null;
        verificationChatOptions.Tools = (verificationReadOnlyInvokableTools.Count > 0) ? verificationReadOnlyInvokableTools : null;
        verificationAgentOptions.ChatOptions = verificationChatOptions;
        return new ChatClientAgent(verificationChatClient, verificationAgentOptions);
    }

    private AIAgent CreateActionAgent(IChatClient baseClient)
    {
        List<string> actionSkillRoots = GetSkillRootPaths();
        DisabledSkillsStore actionDisabledStore = new();
        // Only skill paths not marked disabled are loaded, read from the same roots the
        // orchestrator's instructions were built from.
        List<string> actionExternalPaths = actionDisabledStore.GetEnabledSkillPaths(actionSkillRoots);
        // File-based skills may run scripts, and SubprocessScriptRunner.RunAsync is the runner
        // used for them.
        AgentSkillsProvider actionSkillsProvider = new AgentSkillsProviderBuilder().UseFileScriptRunner(SubprocessScriptRunner.RunAsync).UseFileSkills(actionExternalPaths).Build();
        List<AITool> tools = [];
        IReadOnlyList<WelvidexAITool> actionTools = WelvidexAIConfigExtensions.Default()?.GetAllToolsByCategory() ?? Array.Empty<WelvidexAITool>();
        // Unlike the verifier, the action agent receives every configured tool, unfiltered, plus
        // the chart tool added next.
        foreach (WelvidexAITool toolEntry in actionTools) tools.Add(toolEntry.CreateAIFunction());
        tools.Add(AIFunctionFactory.Create(ChartGenerationTool.GenerateChart, new AIFunctionFactoryOptions() { Name = "generate_chart" }));
        IChatClient actionChatClient = baseClient.AsBuilder().UseOpenTelemetry(null, "ActionAgent", cfg => cfg.EnableSensitiveData = TelemetrySettings.EnableSensitiveData).UseFunctionInvocation(null, (FunctionInvokingChatClient fic) =>
        {
            // Allows up to 60 tool-calling rounds per request, four times the orchestrator's and
            // verifier's cap of 15.
            fic.MaximumIterationsPerRequest = 60;
            fic.AllowConcurrentInvocation = true;
        }).Use(inner => new PerUserRateLimitChatClient(inner, _userId, "Orchestration")).Use(inner => new TruncatingChatClient(inner)).Build();
        ChatClientAgentOptions actionAgentOptions = new();
        ChatOptions actionChatOptions = new();
        actionChatOptions.Instructions = "You are the Action Agent. You are concise, direct, and efficient. Execute the requested task by following the appropriate skill instructions. Use the loaded skills to guide your approach.";
        actionChatOptions.ToolMode = ChatToolMode.Auto;
        actionChatOptions.Tools = tools;
        actionAgentOptions.ChatOptions = actionChatOptions;
        List<AIContextProvider> contextProviders = [];
        contextProviders.Add(actionSkillsProvider);
        actionAgentOptions.AIContextProviders = contextProviders;
        return new ChatClientAgent(actionChatClient, actionAgentOptions);
    }

    private static bool IsReadOnlyTool(AIFunction? function)
    {
        // A null function or name becomes an empty string, which matches no fragment and so counts
        // as not read-only.
        string toolName = (function?.Name ?? "").ToLowerInvariant();
        // A plain substring test on the lowercased name: "Get_Layers" matches through "get_", and
        // any name containing "list" or "find" anywhere also matches.
        return toolName.Contains("search") || toolName.Contains("list") || toolName.Contains("get_") || toolName.Contains("find") || toolName.Contains("query") || toolName.Contains("convert_coordinates") || toolName.Contains("explain") || toolName.Contains("classify") || toolName.Contains("generate_distinct_colors");
    }

    /// <returns>Azure Search service configured from environment variables.</returns>
    private static AzureSearchService CreateSearchService()
    {
        string searchEndpoint = AIAssistantManagerSettings.SearchEndpoint();
        string searchKey = AIAssistantManagerSettings.SearchKey();
        string indexName = AIAssistantManagerSettings.SearchIndexName();
        // The constructor takes endpoint, index name, then key, an order that differs from the
        // order the settings are read above.
        return new(searchEndpoint, indexName, searchKey);
    }

    /// <summary>Gets skill root paths: configured skills path, CommonProgramFiles Welvidex Skills, and assembly Skills folder.</summary>
    /// <returns>List of skill root directory paths.</returns>
    private static List<string> GetSkillRootPaths()
    {
        List<string> skillRoots = [];
        // The configured path comes first when it is not blank; the fixed folders are added
        // whether or not they exist.
        if (!String.IsNullOrWhiteSpace(WelvidexAIConfigExtensions.Default()?.SkillsPath)) skillRoots.Add(WelvidexAIConfigExtensions.Default().SkillsPath);
        // Built from the common program files folder of the machine, so it differs between 32- and
        // 64-bit processes as Environment.GetFolderPath resolves it.
        string commonProgramFilesSkills = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "Welvidex", "Skills", "ADS-MEP");
        skillRoots.Add(commonProgramFilesSkills);
        // Relative to the application's base directory, so it follows wherever the host
        // application is installed.
        string assemblySkillsPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skills");
        skillRoots.Add(assemblySkillsPath);
        return skillRoots;
    }

    /// <summary>
    /// Tries to create a user-specific storage context provider from saved S3/Local credentials.
    /// Returns null if no credentials are configured or config is invalid.
    /// </summary>
    private UserStorageContextProvider? TryCreateUserStorageContextProvider(IChatClient keywordClient)
    {
        // Any exception from building the store, services or provider is swallowed and reported as
        // null.
        try
        {
            UserStorageConnectionStore userStorageStore = new();
            TextExtractionService textExtractionService = new();
            ChunkingService chunkingService = new(4000, 200);
            // The 5 and 3 go to OnDemandRagService as given; the service is fed by a single
            // connector that shares the same connection store.
            OnDemandRagService ragService = new([new Welvidex.AIAssistant.Core.Connectors.SharePointConnector(userStorageStore)], userStorageStore, textExtractionService, chunkingService, 5, 3);
            // The user id is read again here instead of using the value cached in _userId.
            string azureUserId = B2CAzureUserIdHelper.GetAzureUserId();
            return new UserStorageContextProvider(ragService, userStorageStore, keywordClient, azureUserId);
        }
        catch (Exception)
        {
            // No user config or Graph API not accessible — skip gracefully
            return null;
        }
    }
}
