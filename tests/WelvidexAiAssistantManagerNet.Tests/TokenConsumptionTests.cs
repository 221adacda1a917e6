/*
 * Checks that token consumption and quota inspection return null when the licence analytics
 * assembly is not loaded, when ConsumptionResult allows a call, and how a feature name is looked
 * up for the host program. The last test adds a per-program setting to the configuration file,
 * checks the lookup, then removes it.
 */
using System.Configuration;
using WelvidexAiAssistantManagerNet;
using WelvidexAiAssistantManagerNet.Services.Base;
using Xunit;

namespace WelvidexAiAssistantManagerNet.Tests;

// No licence analytics assembly (WelvidexInfo2) is loaded here, so every call is refused.
public class TokenConsumptionTests
{
    [Fact]
    public void TokenConsumptionIsRefusedWithoutTheLicenceAssembly()
    {
        // The name check makes sure the null results below come from the missing assembly.
        Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name!.Contains("WelvidexInfo2"));
        Assert.Null(new TokenConsumptionService().TokenConsumption("feature", 1200, 300, 100));
    }

    [Fact]
    public void QuotaInspectionIsRefusedWithoutTheLicenceAssembly()
    {
        Assert.Null(new TokenConsumptionService().InspectQuota("feature", "token"));
    }

    [Fact]
    public void TokensAreAllowedOnlyOnASuccessfulCallWithQuotaLeft()
    {
        // Allowed only with status 200 and the second value below the first. Equal values (1000
        // and 1000), status 429 and status -1 are all refused.
        Assert.True(new ConsumptionResult(1000.0, 999.0, 200).IsAllowed);
        Assert.False(new ConsumptionResult(1000.0, 1000.0, 200).IsAllowed);
        Assert.False(new ConsumptionResult(1000.0, 10.0, 429).IsAllowed);
        Assert.False(new ConsumptionResult(1.0, 1.0, -1).IsAllowed);
    }

    [Fact]
    public void ResolvesTheFeatureNameOfTheHostProgramFromTheConfiguration()
    {
        string software = SoftwareUtils.GetActiveSoftware();
        Assert.Equal(Path.GetFileNameWithoutExtension(Environment.ProcessPath), software);
        // No setting exists yet for this program, so the lookup gives null.
        Assert.Null(ConsumptionFeatureNameFromRuntime.Resolve(software));
        Assert.Equal("true", ConfigurationManagerClass.ReadConfiguration(Constants.TrackConsumptionConfigurationKey));

        Configuration configuration = ConfigurationManager.OpenExeConfiguration(typeof(TokenConsumptionService).Assembly.Location);
        configuration.AppSettings.Settings.Add("ConsumptionFeatureName." + software, "HostFeature");
        configuration.Save();
        try
        {
            Assert.Equal("HostFeature", ConsumptionFeatureNameFromRuntime.Resolve(software));
            Assert.Null(ConsumptionFeatureNameFromRuntime.Resolve("another-program"));
        }
        finally
        {
            // Removing and saving in finally keeps the configuration file unchanged even when an
            // assertion fails.
            configuration.AppSettings.Settings.Remove("ConsumptionFeatureName." + software);
            configuration.Save();
        }
    }
}
