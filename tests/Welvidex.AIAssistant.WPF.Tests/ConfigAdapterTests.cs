/*
 * Checks that ConfigAdapter.Apply copies a host-side AIAssistantConfig into
 * WelvidexAIConfig.Instance. The copy covers the language, application type, debug flags, paths
 * and names, plus the registered tools and agents with their delegates. Enum values are mapped
 * across namespaces, for example ApplicationType.PP4AS to Core.ApplicationType.kPP4AS.
 */
using Welvidex.AIAssistant.Contracts;
using Welvidex.AIAssistant.Contracts.DTOs;
using Welvidex.AIAssistant.Core.API;
using Xunit;

namespace Welvidex.AIAssistant.WPF.Tests;

public class ConfigAdapterTests
{
    [Fact]
    public void CopiesTheHostConfigurationIntoTheAssistants()
    {
        var host = new AIAssistantConfig
        {
            ApplicationType = ApplicationType.PP4AS,
            LanguageCode = LanguageCodes.FR,
            ToolsVerbose = true,
            CostsDebug = true,
            SkillsPath = "skills",
            LicenseApplicationName = "Plant",
            FeatureName = "AIAssistant"
        };
        host.AddTool(new AgentToolDescriptor((Func<string>)(() => "open"), "get_status", "The model's status"));
        host.AddAgent(new AgentDescriptor("piping", "Answer piping questions",
            [new AgentToolDescriptor((Func<int>)(() => 3), "count_pipes", "Counts pipes")]));

        ConfigAdapter.Apply(host);

        var core = WelvidexAIConfig.Instance;
        Assert.Equal(Core.LanguageCodes.FR, core.LanguageCode);
        Assert.Equal(Core.ApplicationType.kPP4AS, core.ApplicationType);
        Assert.True(core.ToolsVerbose && core.CostsDebug);
        Assert.Equal(("skills", "Plant", "AIAssistant"), (core.SkillsPath, core.LicenseApplicationName, core.FeatureName));
        var tool = Assert.Single(core.Tools, t => t.Name == "get_status");
        // DynamicInvoke calls the copied delegate and returns "open", which shows the tool's
        // method itself was carried over and not only its name.
        Assert.Equal("open", tool.Method.DynamicInvoke());
        var agent = Assert.Single(core.Agents, a => a.Name == "piping");
        Assert.Equal("Answer piping questions", agent.Instructions);
        Assert.Equal("count_pipes", Assert.Single(agent.Tools).Name);
        // The host config sets no orchestration flag, so the agent added above is what is expected
        // to turn orchestration on.
        Assert.True(core.IsOrchestrationEnabled);
    }
}
