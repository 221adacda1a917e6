// STAND-IN: replaces the B2C sign-in that the assistant's manager assembly (005_part) performs through the
// native B2CTokenProvider and WinHTTP. It signs no one in: the token is the one the setting (the environment
// variable WELVIDEX_B2C_TOKEN) holds, and without it there is none. Compiled into WelvidexAiAssistantManagerNet.
using System;

namespace Welvidex.AIAssistantManager.Managed
{
	public class B2CTokenProviderCs
	{
		public string GetToken() => Environment.GetEnvironmentVariable("WELVIDEX_B2C_TOKEN");
	}
}
