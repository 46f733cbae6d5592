using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Accounts;

/// <summary>Fixed account failure reasons; no remote text is carried.</summary>
public enum AccountFailure
{
    /// <summary>
    /// These values are also used as keys for localized error text, so renaming one changes the
    /// lookup key.
    /// </summary>
    None, Network, SessionInvalid, ContextInvalid, AccountNotReady, StoreUnavailable,
    DeviceKeyUnavailable, ExchangeInvalidated, PayloadTooLarge, InvalidResponse, UnexpectedError,
    TerminalClockTooFarAhead, BrowserUnavailable,
}


/// <summary>
/// Tells callers how far a failure may go: None is a plain failure, Access must never revoke, and
/// Terminal ends the refresh family.
/// </summary>
public enum AccountRejection
{
    None,
    Access,
    Terminal,
}
/// <summary>Desktop HTTPS account service client.</summary>
public interface IDesktopAccountApi
{
    Task<DesktopRequest> CreateAsync(OnlineIdentityResult identity, LoopbackLogin callback,
        string locale, CancellationToken token);
    Task<DesktopChallenge> CodeProofAsync(
        string requestId,
        LoopbackLogin callback,
        CancellationToken token);
    Task<DesktopTokens> ExchangeAsync(string requestId, string code,
        LoopbackLogin callback, DeviceProofResult proof, string challengeId, CancellationToken token);
    Task<DesktopChallenge> ChallengeAsync(string purpose, string sessionId, string? bootNonce,
        CancellationToken token);
    Task<DesktopTokens> RefreshAsync(string refreshToken, string challengeId, DeviceProofResult proof, CancellationToken token);
    Task<DesktopTokens> RefreshRecoverablyAsync(string refreshToken, string nextRefreshToken,
        string challengeId, DeviceProofResult proof, CancellationToken token);
    Task<DesktopProfile> ProfileAsync(string accessToken, CancellationToken token);
    Task<LicenseTicket> TicketAsync(string accessToken, string bootNonce, string challengeId,
        DeviceProofResult proof, CancellationToken token);
    Task LogoutAsync(string accessToken, CancellationToken token);
}

/// <summary>Thrown by the HTTPS client with fixed failures handled by the view model.</summary>
public sealed class AccountException(AccountFailure failure,
    AccountRejection rejection = AccountRejection.None) : Exception(failure.ToString())
{
    public AccountFailure Failure { get; } = failure;
    public AccountRejection Rejection { get; } = rejection;

    /// <summary>Bounded HTTP 429 Retry-After delay (1..3600 seconds), present only when the
    /// response declared a delta value.</summary>
    public TimeSpan? RetryAfter { get; init; }

}
