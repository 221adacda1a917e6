using System.Windows;

namespace Welvidex.AIAssistant.WPF.Dialogs;

/// <summary>
/// The assistant's message box: the standard one, kept over the window the user is working in.
/// </summary>
public static class CustomMessageBox
{
    public static MessageBoxResult Show(string text, string title, MessageBoxButton buttons, MessageBoxImage image)
    {
        var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        return owner is null
            ? MessageBox.Show(text, title, buttons, image)
            : MessageBox.Show(owner, text, title, buttons, image);
    }
}
