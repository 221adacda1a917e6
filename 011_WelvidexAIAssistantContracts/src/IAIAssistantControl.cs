/*
 * A disposable assistant control that exposes its WPF root element and a language switch.
 */
using System;
using System.Windows;

namespace Welvidex.AIAssistant.Contracts;

public interface IAIAssistantControl: IDisposable
{
    FrameworkElement GetRootElement();

    bool SetLanguage(int langCode);
}
