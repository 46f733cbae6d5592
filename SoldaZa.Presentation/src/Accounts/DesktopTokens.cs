/*
 * Holds the token set and session metadata of a desktop sign-in in a form System.Text.Json can
 * read and write, with each property bound to a snake_case JSON name; IsSliding reads its answer
 * from SessionPolicy alone.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SoldaZa.Presentation.Accounts;

public sealed record DesktopTokens(
    [property: JsonPropertyName("access_token")] string AccessToken,
    [property: JsonPropertyName("refresh_token")] string RefreshToken,
    [property: JsonPropertyName("expires_at")] DateTimeOffset ExpiresAt,
    [property: JsonPropertyName("refresh_token_expires_at")] DateTimeOffset RefreshTokenExpiresAt,
    [property: JsonPropertyName("desktop_session_id")] string DesktopSessionId,
    [property: JsonPropertyName("device_id")] string DeviceId,
    [property: JsonPropertyName("device_available_at")] DateTimeOffset DeviceAvailableAt,
    [property: JsonPropertyName("device_assurance")] string DeviceAssurance)
{
    // Only "sliding" counts as a sliding session; unknown or absent values do not.
    [JsonPropertyName("refresh_recovery_supported")]
    public bool RefreshRecoverySupported { get; init; }
    [JsonPropertyName("session_policy")]
    public string? SessionPolicy { get; init; }
    [JsonPropertyName("session_absolute_expires_at")]
    public DateTimeOffset? SessionAbsoluteExpiresAt { get; init; }
    public bool IsSliding => SessionPolicy == "sliding";

    /// <summary>
    /// Replaces the record's generated ToString, so formatting or logging a value shows only the
    /// type name and none of its token fields.
    /// </summary>
    public override string ToString() => "DesktopTokens";
}
