namespace Welvidex.AIAssistant.Core.Utilities;

/// <summary>
/// How a chart travels in an answer: a markdown image whose address is the prefix, the chart's JSON
/// (<see cref="ChartData"/>) and the suffix. The chat control finds these and draws the chart.
/// </summary>
public static class ChartUrlScheme
{
    public const string Prefix = "chart://";
    public const string Suffix = "";
}
