/*
 * Adapts a ChatControl to the host-facing IAIAssistantControl contract. It keeps the host's config
 * so that a language change is written back to it before the control refreshes its text.
 */
using System.Windows;
using Welvidex.AIAssistant.Contracts;
using Welvidex.AIAssistant.WPF.Controls;

namespace Welvidex.AIAssistant.WPF;

internal sealed class ChatControlWrapper : IAIAssistantControl, IDisposable
{
    private readonly ChatControl _control;
    private readonly IAIAssistantConfig _config;
    private bool _disposed;

    public ChatControlWrapper(ChatControl control, IAIAssistantConfig config)
    {
        _control = control ?? throw new ArgumentNullException(nameof(control));
        _config = config ?? throw new ArgumentNullException(nameof(config));
    }

    public FrameworkElement GetRootElement() => _control;

    public bool SetLanguage(int langCode)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(ChatControlWrapper));

        // Unknown codes become English before use, so the config and the control receive the same
        // code.
        int safeCode = ConfigAdapter.ToKnownLanguage(langCode);

        // Update config so assistant uses this language
        try
        {
            _config.LanguageCode = (LanguageCodes)safeCode;
        }
        catch
        {
            // ignore failures to update runtime config
        }

        return _control.RefreshLanguage(safeCode);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // Disposal runs once. Later SetLanguage calls throw, while GetRootElement still returns
        // the control.
        _control.Dispose();
    }
}
