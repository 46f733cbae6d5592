/*
 * Defines the JSON shapes exchanged with the assistant chat service. A request carries a locale
 * and a message list. Each message has a role and content, and may carry tool calls or a tool
 * result linked by id. Usage reports token counts and remaining request and token allowances. Each
 * JSON name is fixed by an attribute, so renaming a C# property leaves the wire format unchanged.
 */
using System.Text.Json.Serialization;

namespace SoldaZa.Presentation.Assistant;

/// <summary>
/// Arguments is kept as a single string rather than a parsed object.
/// </summary>
public sealed record AssistantWireToolCall(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("arguments")] string Arguments);

/// <summary>
/// When null, tool_calls and tool_call_id are omitted from the output, so a plain user message
/// serializes with only role and content.
/// </summary>
public sealed record AssistantWireMessage(
    [property: JsonPropertyName("role")] string Role,
    [property: JsonPropertyName("content")] string? Content,
    [property: JsonPropertyName("tool_calls"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] IReadOnlyList<AssistantWireToolCall>? ToolCalls = null,
    [property: JsonPropertyName("tool_call_id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? ToolCallId = null)
{
    public static AssistantWireMessage FromUser(string text) => new("user", text);
    /// <summary>
    /// Puts the result JSON in content and links it to the call it answers through ToolCallId.
    /// </summary>
    public static AssistantWireMessage ToolResult(string callId, string json) => new("tool", json, ToolCallId: callId);
}

public sealed record AssistantChatRequest(
    [property: JsonPropertyName("locale")] string Locale,
    [property: JsonPropertyName("messages")] IReadOnlyList<AssistantWireMessage> Messages);

public sealed record AssistantUsage(
    [property: JsonPropertyName("prompt_tokens")] int PromptTokens,
    [property: JsonPropertyName("completion_tokens")] int CompletionTokens,
    [property: JsonPropertyName("requests_remaining")] int RequestsRemaining,
    [property: JsonPropertyName("tokens_remaining")] int TokensRemaining);
