using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Welvidex.AIAssistant.Translations;

namespace Welvidex.AIAssistant.WPF.Controls;

/// <summary>
/// Base of the assistant's dialogs: a window whose bindings follow its translated texts.
/// </summary>
public class CustomWindow : Window, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    protected void NotifyPropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

    /// <summary>The text of a key in the current display language.</summary>
    protected static void Translate(string key, out string text)
        => TranslationCatalog.GetTranslation("Core", key, (long)TranslatorId.eUpdaterCore, out text);
}
