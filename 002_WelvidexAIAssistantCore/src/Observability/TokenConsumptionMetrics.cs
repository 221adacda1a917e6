/*
 * Records AI usage telemetry through one shared meter: prompt, completion and cached prompt token
 * counts, a per-call cache hit ratio, and seconds of transcribed audio. Each public method filters
 * out values it should not record, builds a tag set and forwards the value to one static
 * instrument. The token and ratio methods tag by model and user, plus tool_name when one is given.
 * Calls are independent and need no particular order.
 */
using System.Collections.Generic;
using System.Diagnostics.Metrics;

namespace Welvidex.AIAssistant.Core.Observability;

internal static class TokenConsumptionMetrics
{
    /// <summary>
    /// Every instrument below is created from this single meter, so a listener subscribed to its
    /// name receives all five.
    /// </summary>
    private static readonly Meter Meter = new("Welvidex.AIAssistant.Core");

    private static readonly Counter<long> InputTokens = Meter.CreateCounter<long>(
        "ai_input_tokens_total",
        "tokens",
        "Number of prompt tokens sent to azure openai (dims: model, user_id)");

    private static readonly Counter<long> OutputTokens = Meter.CreateCounter<long>(
        "ai_output_tokens_total",
        "tokens",
        "Number of completion tokens returned by azure openai (dims: model, user_id)");

    private static readonly Counter<long> CachedInputTokens = Meter.CreateCounter<long>(
        "ai_cached_input_tokens_total",
        "tokens",
        "Number of prompt tokens served from the azure openai prompt cache (dims: model, user_id)");

    private static readonly Histogram<double> CacheHitRatio = Meter.CreateHistogram<double>(
        "ai_cache_hit_ratio",
        "ratio",
        "Per-call ratio of cached input tokens to total input tokens (dims: model, user_id)");

    private static readonly Counter<double> SttAudioSeconds = Meter.CreateCounter<double>(
        "stt_audio_seconds_total",
        "seconds",
        "Total seconds of audio submitted to the azure openai transcription API (dims: model, user_id)");

    public static void RecordUsage(long inputTokens, long outputTokens, string userId, string model, string toolName = null)
    {
        // Each counter only ever receives positive amounts; a call with both counts at zero or
        // below records nothing.
        if (inputTokens <= 0 && outputTokens <= 0)
            return;

        // Null model or user becomes an empty string so those tag keys are always present;
        // tool_name is added only when non-empty, giving separate series per tool.
        KeyValuePair<string, object?>[] tags = string.IsNullOrEmpty(toolName)
            ? [new("model", model ?? ""), new("user_id", userId ?? "")]
            : [new("model", model ?? ""), new("user_id", userId ?? ""), new("tool_name", toolName)];

        if (inputTokens > 0) InputTokens.Add(inputTokens, tags);
        if (outputTokens > 0) OutputTokens.Add(outputTokens, tags);
    }

    public static void RecordCachedInput(long cachedInputTokens, string userId, string model, string toolName = null)
    {
        if (cachedInputTokens <= 0)
            return;

        KeyValuePair<string, object?>[] tags = string.IsNullOrEmpty(toolName)
            ? [new("model", model ?? ""), new("user_id", userId ?? "")]
            : [new("model", model ?? ""), new("user_id", userId ?? ""), new("tool_name", toolName)];

        CachedInputTokens.Add(cachedInputTokens, tags);
    }

    public static void RecordCacheHitRatio(double ratio, string userId, string model, string toolName = null)
    {
        // NaN or infinity, such as a ratio computed as 0.0/0.0 when no input tokens were sent, is
        // dropped.
        if (double.IsNaN(ratio) || double.IsInfinity(ratio))
            return;

        // Keeps the histogram within 0 to 1, e.g. 1.2 records as 1 and -0.1 records as 0.
        double clamped = ratio;
        if (clamped < 0) clamped = 0;
        if (clamped > 1) clamped = 1;

        KeyValuePair<string, object?>[] tags = string.IsNullOrEmpty(toolName)
            ? [new("model", model ?? ""), new("user_id", userId ?? "")]
            : [new("model", model ?? ""), new("user_id", userId ?? ""), new("tool_name", toolName)];

        CacheHitRatio.Record(clamped, tags);
    }

    public static void RecordSttUsage(double audioSeconds, string userId, string model)
    {
        if (audioSeconds <= 0)
            return;

        // Transcription usage never carries a tool_name tag.
        KeyValuePair<string, object?>[] tags =
        [
            new("model", model ?? ""),
            new("user_id", userId ?? "")
        ];

        SttAudioSeconds.Add(audioSeconds, tags);
    }
}
