/*
 * Lets the AI produce charts. GenerateChart validates its arguments, packs them into a ChartData
 * and serializes that to JSON. It returns the JSON embedded in a markdown image reference between
 * ChartUrlScheme.Prefix and Suffix, or an "Error:" string. ChartStore is a separate concurrent
 * dictionary that keeps ChartData objects under generated ids until they are removed.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Text.Json;
using Welvidex.AIAssistant.Translations;

namespace Welvidex.AIAssistant.Core.Utilities;

/// <summary>
/// Represents chart data for visualization in the AI Assistant.
/// </summary>
public class ChartData
{
    public string ChartType { get; set; }
    public string Title { get; set; }
    public string[] Labels { get; set; }
    public double[] Values { get; set; }
    public string[] Colors { get; set; }
}

/// <summary>
/// Tool that allows the AI to generate charts.
/// </summary>
public static class ChartGenerationTool
{
    private static readonly string[] SupportedTypes = { "pie", "bar", "line", "doughnut", "horizontalBar" };

    [Description("Generates an interactive chart (pie, bar, line, doughnut, or horizontalBar) from the provided data. Returns a markdown reference that MUST be included verbatim in your response for the chart to display.")]
    public static string GenerateChart(
        [Description("The type of chart: 'pie', 'bar', 'line', 'doughnut', or 'horizontalBar'")] string chartType,
        [Description("The chart title")] string title,
        [Description("Array of labels for each data point")] string[] labels,
        [Description("Array of numeric values corresponding to each label")] double[] values,
        [Description("Optional array of hex color strings (e.g. '#FF6384'). If omitted, default colors are used.")] string[] colors = null)
    {
        // Validation failures are returned as text rather than thrown, so the model sees the
        // reason.
        if (labels == null || values == null || labels.Length == 0 || values.Length == 0)
            return "Error: labels and values are required and must not be empty.";

        if (labels.Length != values.Length)
            return "Error: labels and values must have the same length.";

        // A null chartType stays null and fails the check below. The stored type is lowercased, so
        // "horizontalBar" is accepted and serialized as "horizontalbar".
        var type = chartType?.ToLowerInvariant();
        if (!SupportedTypes.Contains(type, StringComparer.OrdinalIgnoreCase))
            return "Error: unsupported chart type '" + chartType + "'. Supported types: pie, bar, line, doughnut, horizontalBar";

        // Colors is not checked against the label count and may stay null.
        var data = new ChartData
        {
            ChartType = type,
            Title = title ?? string.Empty,
            Labels = labels,
            Values = values,
            Colors = colors
        };

        var json = JsonSerializer.Serialize(data);
        // The alt text uses the raw title, which becomes empty when null, while the JSON payload
        // carries its own Title.
        return $"![{title}]({ChartUrlScheme.Prefix}{json}{ChartUrlScheme.Suffix})";
    }
}

/// <summary>
/// Thread-safe in-memory store for chart data used in the AI Assistant.
/// </summary>
public static class ChartStore
{
    private static readonly ConcurrentDictionary<string, ChartData> _charts = new();

    /// <summary>
    /// Each call gets a fresh 32-hex-digit id, so registering the same data twice creates two
    /// entries. Entries remain until Remove is called.
    /// </summary>
    public static string Register(ChartData data)
    {
        var id = Guid.NewGuid().ToString("N");
        _charts[id] = data;
        return id;
    }

    public static bool TryGet(string id, out ChartData data)
    {
        return _charts.TryGetValue(id, out data);
    }

    public static void Remove(string id)
    {
        // Removing an unknown id is a silent no-op.
        _charts.TryRemove(id, out _);
    }
}
