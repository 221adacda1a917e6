using WelvidexAiAssistantManagerNet.Services.Base;

namespace WelvidexAiAssistantManagerNet;

/// <summary>
/// Gives the licence feature under which the running host program's token consumption is counted: the
/// setting "ConsumptionFeatureName.&lt;program&gt;" of this assembly's configuration. A program without
/// one has no feature, and its consumption cannot be counted.
/// </summary>
public static class ConsumptionFeatureNameFromRuntime
{
	private const string FeatureNameConfigurationKeyPrefix = "ConsumptionFeatureName.";

	public static string Resolve(string activeSoftware)
	{
		if (string.IsNullOrWhiteSpace(activeSoftware))
		{
			return null;
		}
		string featureName = ConfigurationManagerClass.ReadConfiguration(FeatureNameConfigurationKeyPrefix + activeSoftware);
		return string.IsNullOrWhiteSpace(featureName) ? null : featureName;
	}
}
