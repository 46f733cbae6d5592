/*
 * Captures an account's session for feedback and keys queued reports and samples by owner.
 * OwnerKey hashes origin and account, and Validate requires its 64-hex-digit form. Each ToString
 * returns the type name, not the generated member listing that would include AccessToken.
 */
using System.Text;
using System.Text.Json;
using SoldaZa.Presentation.Accounts;

namespace SoldaZa.Presentation.Feedback;

public sealed record FeedbackSession(string AccountId, string SessionId, long Generation,
    string AccessToken, DateTimeOffset ExpiresAt, Uri ApiOrigin)
{
    internal static FeedbackSession? FromAccount(AccountSessionCoordinator? account)
    {
        var token = account?.Session;
        var profile = account?.Profile;
        var origin = account?.ApiOrigin;
        // Returns null if any piece is missing or if profile and token disagree on desktop session
        // or device, so one session never mixes two logins.
        if (account == null || token == null || profile == null || origin == null
            || profile.DesktopSessionId != token.DesktopSessionId || profile.DeviceId != token.DeviceId)
            return null;
        return new(profile.AccountId, token.DesktopSessionId, account.OperationGeneration,
            token.AccessToken, token.ExpiresAt, origin);
    }

    /// <summary>
    /// SHA-256 yields 32 bytes, which ToHexString renders as 64 hex characters.
    /// </summary>
    public string OwnerKey => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
        Encoding.UTF8.GetBytes(ApiOrigin.AbsoluteUri + "|" + AccountId)));
    public override string ToString() => nameof(FeedbackSession);
}

public sealed record FeedbackQueueEntry(string OwnerKey, FeedbackReport Report, int Attempts = 0,
    DateTimeOffset RetryAt = default, bool Failed = false)
{
    public override string ToString() => nameof(FeedbackQueueEntry);
}

public sealed record FeedbackSample(string OwnerKey, FeedbackEventCode EventCode,
    FeedbackComponent Component, FeedbackDiagnosticCode? DiagnosticCode, string AppVersion)
{
    /// <summary>
    /// Throws if the report lacks an event code or component.
    /// </summary>
    internal static FeedbackSample Of(FeedbackQueueEntry entry) => new(entry.OwnerKey,
        entry.Report.EventCode!.Value, entry.Report.Component!.Value,
        entry.Report.DiagnosticCode, entry.Report.SystemInfo.AppVersion);

    internal void Validate()
    {
        // Any failed check, including a diagnostic code that does not fit its event and component,
        // is reported as unavailable storage.
        if (OwnerKey is not { Length: 64 } || !OwnerKey.All(char.IsAsciiHexDigit) || !Enum.IsDefined(EventCode)
            || !Enum.IsDefined(Component) || !FeedbackSystemInfo.IsValidAppVersion(AppVersion)
            || DiagnosticCode is { } code && !FeedbackDiagnosticCodes.Fits(code, EventCode, Component))
            throw new FeedbackException(FeedbackFailure.StorageUnavailable);
    }

    public override string ToString() => nameof(FeedbackSample);
}
