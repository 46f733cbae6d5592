/*
 * Maps a JSON object with id, type, created_at, is_read and duplicate keys; JsonRequired makes
 * deserialization fail if any of those keys is absent.
 */
using System.Text.Json.Serialization;

namespace SoldaZa.Presentation.Feedback;

public sealed record FeedbackReceipt(
    [property: JsonPropertyName("id"), JsonRequired] Guid Id,
    [property: JsonPropertyName("type"), JsonRequired] string Type,
    [property: JsonPropertyName("created_at"), JsonRequired] DateTimeOffset CreatedAt,
    [property: JsonPropertyName("is_read"), JsonRequired] bool IsRead,
    [property: JsonPropertyName("duplicate"), JsonRequired] bool Duplicate);
