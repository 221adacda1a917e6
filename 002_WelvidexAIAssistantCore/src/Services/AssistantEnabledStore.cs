using Microsoft.Win32;

namespace Welvidex.AIAssistant.Core.Services;

/// <summary>
/// Persists the enabled/disabled state of the Welvidex AI Assistant
/// to the Windows registry so that it can be queried whether AI Assistant is active.
///
/// Registry location  : HKCU\SOFTWARE\Welvidex\AIAssistant (DWORD)
/// Value name         : Enabled
/// Possible DWORD values:
///   1  – Assistant is ENABLED
///   0  – Assistant is DISABLED
///
/// Callers must treat this as a point-in-time snapshot; re-read the key whenever
/// fresh state is needed (a subsequent call to SetEnabled will be reflected).
/// </summary>
public class AssistantEnabledStore
{
    private const string RegistrySubKey = "SOFTWARE\\Welvidex\\AIAssistant";
    private const string ValueName = "Enabled";

    /// <summary>
    /// Returns <c>true</c> if the Welvidex AI Assistant is currently enabled,
    /// <c>false</c> if it has been explicitly disabled.
    /// When the registry key or value is absent the method returns <c>false</c>
    /// (disabled) as a safe default.
    /// To enable the assistant, value 1 must be written explicitly.
    /// </summary>
    public bool IsEnabled()
    {
        using var key = Registry.CurrentUser.OpenSubKey(RegistrySubKey);
        if (key?.GetValue(ValueName) is int raw)
            return raw != 0;

        // Subkey absent or value absent: default to disabled for safety.
        return false;
    }

    /// <summary>
    /// Persists the enabled/disabled state to the registry.
    /// </summary>
    /// <param name="enabled">
    /// <c>true</c> – enable the assistant;
    /// <c>false</c> – disable the assistant.
    /// </param>
    public void SetEnabled(bool enabled)
    {
        using var key = Registry.CurrentUser.CreateSubKey(RegistrySubKey);
        key?.SetValue(ValueName, enabled ? 1 : 0, RegistryValueKind.DWord);
    }
}
