using System;
using System.Configuration;
using System.IO;

namespace WelvidexAiAssistantManagerNet.Services.Base;

public static class Constants
{
	public const string TrackConsumptionConfigurationKey = "TrackConsumption";
}

/// <summary>
/// Reads the application settings of this assembly's configuration file (WelvidexAiAssistantManagerNet.dll.config,
/// beside the assembly). A missing file or key gives null.
/// </summary>
public static class ConfigurationManagerClass
{
	public static string ReadConfiguration(string key)
	{
		Configuration configuration = ConfigurationManager.OpenExeConfiguration(typeof(ConfigurationManagerClass).Assembly.Location);
		return configuration.AppSettings.Settings[key]?.Value;
	}
}

public static class SoftwareUtils
{
	/// <summary>
	/// The host program the assistant runs in: the file name of the running process, without extension.
	/// </summary>
	public static string GetActiveSoftware()
	{
		return Path.GetFileNameWithoutExtension(Environment.ProcessPath);
	}
}
