// Example: a window with a UnitControl and a button that opens the TranslationAssistDialog.
// It builds everywhere and runs on Windows: dotnet run --project examples/AlveRo.Example
// The window's strings belong to translator 2, shared strings to translator 1 (003_Welvidex/Translations).
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using AlveRo.Gui;

public static class Program
{
    [STAThread]
    public static void Main()
    {
        var app = new Application();
        var label = new TextBlock { Text = "Length" };
        AutomationProperties.SetAutomationId(label, "C10");
        var length = new UnitControl { Width = 160 };
        length.SetSIValue(1.25);
        var translate = new Button { Content = "Translate" };
        AutomationProperties.SetAutomationId(translate, "C11");

        var panel = new StackPanel { Margin = new Thickness(10) };
        panel.Children.Add(label);
        panel.Children.Add(length);
        panel.Children.Add(translate);
        var window = new Window { Title = "AlveRo example", Content = panel, SizeToContent = SizeToContent.WidthAndHeight };

        translate.Click += (sender, e) => TranslationAssistDialog.GetInstance(2, 1, window, 0, () => ControlManager.UpdateVisual(window, 2)).Show();
        ControlManager.UpdateVisual(window, 2);
        app.Run(window);
    }
}
