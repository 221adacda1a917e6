// Example: the host's part. It builds a configuration with one tool, loads the assistant's factory through
// AIAssistantLoader from the built plug-in folder (or the folder given as the first argument), creates the
// chat control and shows it in a window. It builds everywhere and runs on Windows:
//   dotnet run --project examples/AIAssistant.Example [-- <plug-in folder>]
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using Welvidex.AIAssistant.Contracts;
using Welvidex.AIAssistant.Contracts.DTOs;
using Welvidex.AIAssistant.Loader;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        var app = new Application();

        var config = new AIAssistantConfig { ApplicationType = ApplicationType.PP4P3D, LanguageCode = LanguageCodes.ENG_INT };
        config.AddTool(new AgentToolDescriptor((Func<string>)(() => DateTime.Now.ToString("F")), "get_local_time", "Gets the local date and time."));

        var pluginDirectory = args.Length > 0 ? args[0] : typeof(Program).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "PluginDirectory").Value!;
        IAIAssistantFactory factory = AIAssistantLoader.GetFactory(pluginDirectory);

        using IAIAssistantControl assistant = factory.Create(config);
        var window = new Window { Title = "AI assistant example", Width = 480, Height = 640, Content = assistant.GetRootElement() };
        app.Run(window);
    }
}
