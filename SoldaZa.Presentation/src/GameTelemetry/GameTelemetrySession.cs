/*
 * Holds the identity under which telemetry is sent, either a signed-in account session or an
 * anonymous guest install, and derives for each an OwnerKey. The key is a hex SHA-256 of the
 * server authority and the identity fields. The factories return null instead of throwing when
 * their inputs don't match up.
 */
using System.Security.Cryptography;
using System.Text;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Accounts;

namespace SoldaZa.Presentation.GameTelemetry;

public sealed record GameTelemetrySession(
    string AccountId,
    string DeviceId,
    string DesktopSessionId,
    long Generation,
    string AccessToken,
    DateTimeOffset ExpiresAt,
    Uri Origin)
{
    /// <summary>
    /// Guid.Parse and the "D" format make the key the same whatever GUID spelling is stored;
    /// AccountId and DeviceId must be parseable GUIDs or this throws FormatException.
    /// </summary>
    public string OwnerKey =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            Origin.GetLeftPart(UriPartial.Authority).ToLowerInvariant() + "|" +
            Guid.Parse(AccountId).ToString("D") + "|" +
            Guid.Parse(DeviceId).ToString("D"))));

    /// <summary>
    /// Returns a fixed name in place of the generated record text, which would list every property,
    /// including AccessToken.
    /// </summary>
    public override string ToString() => "GameTelemetrySession";

    /// <summary>
    /// Returns null unless the account has a session, a profile and an origin, and the profile's
    /// desktop session and device IDs equal the session's, with both IDs parseable as GUIDs.
    /// </summary>
    public static GameTelemetrySession? FromAccount(AccountSessionCoordinator? account) =>
        account is { Session: { } session, Profile: { } profile, ApiOrigin: { } origin } &&
            profile.DesktopSessionId == session.DesktopSessionId &&
            profile.DeviceId == session.DeviceId &&
            Guid.TryParse(profile.AccountId, out _) &&
            Guid.TryParse(session.DeviceId, out _)
            ? new GameTelemetrySession(
                profile.AccountId,
                session.DeviceId,
                session.DesktopSessionId,
                account.OperationGeneration,
                session.AccessToken,
                session.ExpiresAt,
                origin)
            : null;
}

public sealed record GameTelemetryGuest(string InstallId, Uri Origin)
{
    /// <summary>
    /// The "|guest|" marker keeps guest inputs to the hash apart from the account form, which has
    /// GUIDs in both fields.
    /// </summary>
    public string OwnerKey =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            Origin.GetLeftPart(UriPartial.Authority).ToLowerInvariant() + "|guest|" + InstallId)));

    /// <summary>
    /// Returns null for a malformed install ID or when ValidateOrigin throws AccountException for
    /// the stored origin.
    /// </summary>
    public static GameTelemetryGuest? From(GameTelemetryState state)
    {
        if (!GameTelemetryApi.IsInstallId(state.InstallId))
        {
            return null;
        }
        try
        {
            return new GameTelemetryGuest(
                state.InstallId,
                DesktopAuthProtocol.ValidateOrigin(state.ApiOrigin));
        }
        catch (AccountException)
        {
            return null;
        }
    }
}
