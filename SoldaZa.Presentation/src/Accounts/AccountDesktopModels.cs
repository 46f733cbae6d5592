/*
 * Defines the records for a desktop account sign-in and license flow: a locally kept session that
 * holds its refresh token, plus the profile, challenge, request and ticket shapes read from JSON.
 * Each JsonPropertyName attribute binds a property to a snake_case field, so renaming a C#
 * property leaves its wire name unchanged.
 */
using System.Text.Json.Serialization;

namespace SoldaZa.Presentation.Accounts;

/// <summary>
/// The positional values are required. The init-only extras default to false or null, so a session
/// built without them reports no refresh recovery and no pending token, policy or absolute limit.
/// ToString returns a fixed name, which keeps the refresh token out of formatted text.
/// </summary>
public sealed record RememberedSession(string RefreshToken, string DesktopSessionId, DateTimeOffset AbsoluteExpiresAt, string ApiOrigin)
{ public bool RefreshRecoverySupported { get; init; } public string? PendingRefreshToken { get; init; } public string? SessionPolicy { get; init; } public DateTimeOffset? SessionAbsoluteLimit { get; init; } public override string ToString() => "RememberedSession"; }

/// <summary>
/// All eight fields are read by their exact wire names, and DateTimeOffset keeps any offset given
/// in the JSON.
/// </summary>
public sealed record DesktopProfile(
    [property:JsonPropertyName("account_id")] string AccountId,
    [property:JsonPropertyName("email")] string Email,
    [property:JsonPropertyName("email_verified")] bool EmailVerified,
    [property:JsonPropertyName("desktop_session_id")] string DesktopSessionId,
    [property:JsonPropertyName("device_id")] string DeviceId,
    [property:JsonPropertyName("device_available_at")] DateTimeOffset DeviceAvailableAt,
    [property:JsonPropertyName("session_expires_at")] DateTimeOffset SessionExpiresAt,
    [property:JsonPropertyName("access_expires_at")] DateTimeOffset AccessExpiresAt);

/// <summary>
/// Replaces the generated record ToString, which would print the challenge text, with a constant
/// name.
/// </summary>
public sealed record DesktopChallenge([property:JsonPropertyName("challenge_id")] string ChallengeId, [property:JsonPropertyName("challenge")] string Challenge, [property:JsonPropertyName("expires_at")] DateTimeOffset ExpiresAt) { public override string ToString() => "DesktopChallenge"; }
public sealed record DesktopRequest([property:JsonPropertyName("request_id")] string RequestId, [property:JsonPropertyName("authorization_url")] string AuthorizationUrl) { public override string ToString() => "DesktopRequest"; }
/// <summary>
/// The constant ToString likewise keeps the ticket and device key thumbprint out of formatted
/// output.
/// </summary>
public sealed record LicenseTicket([property:JsonPropertyName("ticket")] string Ticket, [property:JsonPropertyName("license_session_id")] string LicenseSessionId, [property:JsonPropertyName("desktop_session_id")] string DesktopSessionId, [property:JsonPropertyName("device_id")] string DeviceId, [property:JsonPropertyName("subject")] string Subject, [property:JsonPropertyName("device_key_thumbprint")] string DeviceKeyThumbprint, [property:JsonPropertyName("business_revision")] string BusinessRevision) { public override string ToString() => "LicenseTicket"; }
