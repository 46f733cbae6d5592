namespace SoldaZa.Presentation.Feedback;

/// <summary>Product area of one report. The set is closed server-side as well.</summary>
public enum FeedbackCategory
{
    /// <summary>
    /// GameRequest is 0, so an unset category reads as a game request.
    /// </summary>
    GameRequest,
    Bug,
    Support
}

/// <summary>Component the optional diagnostic notice is attributed to.</summary>
public enum FeedbackComponent
{
    /// <summary>
    /// Service is 0 and is the attribution a default value carries.
    /// </summary>
    Service,
    Ipc,
    Updater,
    Licensing,
    Telemetry,
    Desktop
}

/// <summary>
/// Closed, provenance-tagged event vocabulary. Free text, file names, tokens,
/// paths, hardware identifiers and arbitrary numeric errors are unreachable by
/// construction; adding a value is a deliberate schema change.
/// </summary>
public enum FeedbackEventCode
{
    /// <summary>
    /// Only these six codes can be sent; each pairs a source with warning or error severity.
    /// </summary>
    NativeWarning,
    NativeError,
    IpcWarning,
    IpcError,
    UiUnhandledError,
    UiOperationError
}

/// <summary>
/// Stable diagnostic codes copied single-hop from the native diagnostic store.
/// The order is wire exclusive and append-only; an unreadable row carries no
/// code rather than renumbering the list.
/// </summary>
public enum FeedbackDiagnosticCode
{
    /// <summary>
    /// Values are positional, so Internal is 0 and each later code is its index; only append at the
    /// end.
    /// </summary>
    Internal,
    InvalidArgument,
    ProtocolMismatch,
    ReplayDetected,
    PermissionDenied,
    ProcessNotFound,
    ProcessIdentityMismatch,
    InvalidEntitlement,
    EntitlementExpired,
    FeatureNotLicensed,
    Timeout,
    Unsupported,
    LimitExceeded,
    FailedPrecondition,
    DeviceRecoveryRequired,
    DeviceProofTimeInvalid,
    OnlineCleanupPending,
    IdentityStoreUnavailable,
    IdentityProviderUnavailable,
    UpdateRequired,
    Transport,
    UltraUnknownSchema,
    UltraDiscoveryIncomplete,
    UltraAmbiguousAccount,
    UltraFileUnavailable,
    UltraNoResolution,
    UltraProviderUnavailable,
    UltraProviderConflict,
    UltraProviderTimeout,
    UltraProviderCrashed,
    UltraJournalUnavailable,
    UltraReadbackMismatch,
    UltraAtomicWriteUnavailable,
    UltraOutputResolution,
    UltraInternalError,
    GpuRestorePending,
    GpuCalibrationStopped,
    /// <summary>
    /// New diagnostic codes go after this one; inserting earlier shifts every later wire value.
    /// </summary>
    GpuAmdUnavailable
}

/// <summary>
/// Explicit outbox state of a real submission.
///
/// Stored rows are durable drafts and deliberately carry no submission state at
/// all: a report reaches a machine only through a visible action that changes
/// this value.
/// </summary>
public enum FeedbackSubmission
{
    /// <summary>Nothing has been attempted since the last reset; no request exists.</summary>
    None,

    /// <summary>Accepted by the encrypted durable outbox; not yet delivered.</summary>
    Queued,

    /// <summary>The server confirmed receipt; the sanitized payload was cleared.</summary>
    Sent,

    /// <summary>The last attempt failed; the pending attempt remains available for retry.</summary>
    Failed,

    /// <summary>The pending outbox and its text were discarded by an explicit action.</summary>
    Cleared,

    /// <summary>The server could not accept it inside its replay window; kept only for a new confirmed attempt.</summary>
    Expired
}

/// <summary>
/// How an attempt ended, already shaped around what may be reported back.
/// Deliberately carries no message and no provider body: both are untrusted
/// input, and the vocabulary here is the same one the about page speaks.
/// </summary>
public enum FeedbackFailure
{
    /// <summary>
    /// None is 0, the value of an attempt that has not failed.
    /// </summary>
    None,

    /// <summary>Transport failure, including a request with an unknown outcome.</summary>
    Network,

    /// <summary>Rate limited.</summary>
    RateLimited,

    /// <summary>
    /// Has no comment of its own; it sits between RateLimited and Rejected, and its position fixes
    /// its numeric value.
    /// </summary>
    SessionExpired,

    /// <summary>Refused by contract: validation, anonymity, idempotency or replay window.</summary>
    Rejected,

    /// <summary>Missing, mistyped or out-of-bounds response fields; mirrors the native transport discipline.</summary>
    InvalidResponse,

    /// <summary>The encrypted outbox could not be read or written.</summary>
    StorageUnavailable,

    /// <summary>Local retention cap reached.</summary>
    QueueFull,

    /// <summary>Local precondition failure before anything is stored.</summary>
    InvalidInput
}
