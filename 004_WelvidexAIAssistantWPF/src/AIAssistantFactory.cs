/*
 * Builds the WPF chat control for a host. The config is first copied into the shared core
 * settings, then the control is created on the application's UI thread when one exists, and
 * finally the control is wrapped together with the config.
 */
using Welvidex.AIAssistant.Contracts;
using Welvidex.AIAssistant.WPF.Controls;

namespace Welvidex.AIAssistant.WPF;

public sealed class AIAssistantFactory : IAIAssistantFactory
{

    public IAIAssistantControl Create(IAIAssistantConfig config)
    {
        ArgumentNullException.ThrowIfNull(config);

        ConfigAdapter.Apply(config);

        ChatControl? chatControl = null;

        var app = System.Windows.Application.Current;
        var dispatcher = app?.Dispatcher;

        if (dispatcher != null)
        {
            dispatcher.Invoke(() => chatControl = new ChatControl());
        }
        else
        {
            chatControl = new ChatControl();
        }

        return new ChatControlWrapper(chatControl, config);
    }
}
