namespace SoldaZa.Presentation.Accounts;

using System;
using System.Threading;
using System.Threading.Tasks;
using SoldaZa.Contracts.V1;

/// <summary>Native endpoints used before login and the desktop lifetime rotation chain.</summary>
public interface IDesktopAccountApi : IDisposable
{
    /// <summary>Gets the single origin that handles bytes protected by service HPKE.</summary>
    Uri ApiOrigin { get; }

    /// <summary>Starts on the exact loopback callback for this service/version account realm.</summary>
    Task<DesktopRequest> CreateAsync(OnlineIdentityResult identity, LoopbackLogin callback, string locale, CancellationToken token);

    /// <summary>Obtains the single code-decryption proof and defensively merges it with repeated callback fields.</summary>
    Task<DesktopChallenge> CodeProofAsync(string requestId, LoopbackLogin callback, CancellationToken token);

    /// <summary>Finishes the exact callback and issues an access token plus permanent desktop refresh token.</summary>
    Task<DesktopTokens> ExchangeAsync(
        string requestId,
        string code,
        LoopbackLogin callback,
        DeviceProofResult proof,
        string challengeId,
        CancellationToken token);

    /// <summary>Obtains a ticket or refresh lifecycle proof challenge for an existing desktop session.</summary>
    Task<DesktopChallenge> ChallengeAsync(string purpose, string sessionId, string? bootNonce, CancellationToken token);

    /// <summary>Refreshes the permanent token; each successful response contains a one-time successor.</summary>
    Task<DesktopTokens> RefreshAsync(
        string refreshToken,
        string challengeId,
        DeviceProofResult proof,
        CancellationToken token);

    /// <summary>Refreshes the permanent token while explicitly carrying the stored one-time successor.</summary>
    public Task<DesktopTokens> RefreshRecoverablyAsync(
        string refreshToken,
        string? nextRefreshToken,
        string challengeId,
        DeviceProofResult proof,
        CancellationToken token) => throw new AccountException(AccountFailure.ServiceUpdateRequired, AccountRejection.None);

    /// <summary>Exchanges an access token for the authenticated profile DTO.</summary>
    Task<DesktopProfile> ProfileAsync(string accessToken, CancellationToken token);

    /// <summary>Creates a one-time implementation ticket; callers should zeroize the response only after IPC use.</summary>
    Task<LicenseTicket> TicketAsync(
        string accessToken,
        string bootNonce,
        string challengeId,
        DeviceProofResult proof,
        CancellationToken token);

    /// <summary>Revokes a desktop fingerprint; callers remove local secrets after success or permanent invalidation.</summary>
    Task LogoutAsync(string accessToken, CancellationToken token);
}
