/*
 * Contracts and enums for the desktop account flow. They cover opening the sign-in page in a
 * browser, storing a remembered session under exclusive ownership, and waiting on online license
 * status. The enums describe which account operation runs, what the account screen shows, why an
 * attempt failed, why no account is present and how a rejection is classed.
 */
using System.Collections.Frozen;
using System.Security.Cryptography;
using System.Text.Json;
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Accounts;

public interface IAccountBrowser
{
    void Open(Uri authorizationUri);
}

public interface IAccountSessionStore
{
    /// <summary>
    /// Ownership is handed back as an IDisposable, so the caller holds it for as long as it works
    /// with the stored session.
    /// </summary>
    Task<IDisposable> AcquireOwnershipAsync(CancellationToken token);

    /// <summary>
    /// A null result means no remembered session is available.
    /// </summary>
    Task<RememberedSession?> LoadAsync(CancellationToken token);

    Task SaveAsync(RememberedSession session, CancellationToken token);

    Task ClearAsync(CancellationToken token);
}

/// <summary>
/// Extends IAsyncDisposable, so implementations own a connection or other resource that must be
/// released asynchronously.
/// </summary>
public interface IOnlineStatusWatchGateway : IAsyncDisposable
{
    Task<OnlineLicenseStatusResult> WaitStatusAsync(GetOnlineLicenseStatusRequest request, CancellationToken token);
}

public enum AccountOperation
{
    None,
    Restore,
    Login,
    Recovery,
    Logout
}

public enum AccountDisplayState
{
    SignedOut,
    SigningIn,
    Restoring,
    SignedIn,
    Reconnecting,
    WaitingForDevice,
    RecoveryRequired,
    RetryAvailable,
    ActionRequired,
    SigningOut
}

/// <summary>
/// Each member is a distinct reason an account action ended; None marks no failure.
/// </summary>
public enum AccountFailure
{
    None,
    Cancelled,
    SessionInUse,
    Network,
    InvalidResponse,
    CallbackRejected,
    BrowserUnavailable,
    StorageUnavailable,
    ServiceUnavailable,
    ServiceUpdateRequired,
    Unconfigured,
    RecoveryRequired,
    DevicePending,
    SessionExpired,
    Revoked,
    CleanupPending,
    RemoteLogoutUncertain,
    DeviceProofTimeInvalid,
    IdentityProviderUnavailable,
    RequestRejected,
    AccountNotReady, SessionInvalid, PayloadTooLarge,
    TenantUnavailable
}

public enum AccountAbsence
{
    Unknown,
    NoAccount,
    LoggedOut,
    Lost
}

public enum AccountRejection
{
    None,
    Terminal,
    Access
}
