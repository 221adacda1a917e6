/*
 * Defines the JSON shapes returned by the knowledge base agent and the action agent;
 * JsonPropertyName fixes each wire key and Description attributes carry text describing each type
 * and field.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Welvidex.AIAssistant.Core.Models;

/// <summary>Structured response from the knowledge base agent.</summary>
[Description("Structured response from the knowledge base agent")]
internal sealed class KBAgentResponse
{
    [JsonPropertyName("answer")]
    [Description("The answer to the user's question based on the knowledge base documentation.")]
    public string? Answer { get; set; }

    /// <summary>
    /// Stays null when the JSON has no sources key, so a missing list and an empty list are
    /// different states.
    /// </summary>
    [JsonPropertyName("sources")]
    [Description("List of source document titles or references used to formulate the answer.")]
    public List<string>? Sources { get; set; }
}

/// <summary>Structured response from the action agent.</summary>
[Description("Structured response from the action agent")]
internal sealed class ActionAgentResponse
{
    [JsonPropertyName("result")]
    [Description("The result or output of the action performed, including any generated content.")]
    public string? Result { get; set; }

    /// <summary>
    /// Plain string, not an enum, so values other than the three described deserialize without
    /// error and callers must compare text.
    /// </summary>
    [JsonPropertyName("status")]
    [Description("Whether the action succeeded: succeeded, failed, or partial.")]
    public string? Status { get; set; }

    /// <summary>
    /// This key is snake_case while the others are single words, so renaming the property must keep
    /// the attribute.
    /// </summary>
    [JsonPropertyName("error_message")]
    [Description("Error details if the action failed, null otherwise.")]
    public string? ErrorMessage { get; set; }
}
