/*
 * Defines C# forms of protobuf enums exchanged with the service. Each member's number is what
 * travels on the wire, and its OriginalName attribute holds the proto name that Google.Protobuf
 * uses for JSON text and reflection lookups. C# names drop the enum-name prefix of the wire name,
 * so APP_UPDATE_ERROR_REPLAY becomes Replay, except where the wire name has no such prefix. Every
 * enum gives zero a member, which proto3 fields take when nothing was sent, so the meaning picked
 * for zero decides how a missing field reads. The types hold no state and call nothing; they only
 * have to keep the same numbers as the other side.
 */
using Google.Protobuf.Reflection;

namespace SoldaZa.Contracts.V1;

/// <summary>
/// None is zero, so an unset error field reads as no error; keep it first and never renumber.
/// </summary>
public enum AppUpdateError
{
    [OriginalName("APP_UPDATE_ERROR_NONE")] None = 0,
    /// <summary>
    /// Numbers run without gaps from 0 to 16, and each wire name is the enum prefix plus the member
    /// name in upper snake case.
    /// </summary>
    [OriginalName("APP_UPDATE_ERROR_UNAVAILABLE")] Unavailable = 1,
    [OriginalName("APP_UPDATE_ERROR_NETWORK")] Network = 2,
    [OriginalName("APP_UPDATE_ERROR_INVALID_POLICY")] InvalidPolicy = 3,
    [OriginalName("APP_UPDATE_ERROR_INVALID_SIGNATURE")] InvalidSignature = 4,
    /// <summary>
    /// Enums here are separate types, so casting across them keeps the number, not the meaning:
    /// (ErrorCode)AppUpdateError.Replay is 5, which is ErrorCode.PermissionDenied, not
    /// ReplayDetected (4). Map between them by name.
    /// </summary>
    [OriginalName("APP_UPDATE_ERROR_REPLAY")] Replay = 5,
    [OriginalName("APP_UPDATE_ERROR_STORAGE")] Storage = 6,
    [OriginalName("APP_UPDATE_ERROR_SIZE_MISMATCH")] SizeMismatch = 7,
    [OriginalName("APP_UPDATE_ERROR_HASH_MISMATCH")] HashMismatch = 8,
    [OriginalName("APP_UPDATE_ERROR_GAME_STATE_UNKNOWN")] GameStateUnknown = 9,
    [OriginalName("APP_UPDATE_ERROR_CLEANUP_PENDING")] CleanupPending = 10,
    [OriginalName("APP_UPDATE_ERROR_UI_SHUTDOWN_PENDING")] UiShutdownPending = 11,
    [OriginalName("APP_UPDATE_ERROR_INSTALLER_FAILED")] InstallerFailed = 12,
    [OriginalName("APP_UPDATE_ERROR_INSTALLER_UNCERTAIN")] InstallerUncertain = 13,
    [OriginalName("APP_UPDATE_ERROR_TARGET_MISMATCH")] TargetMismatch = 14,
    [OriginalName("APP_UPDATE_ERROR_INTEGRITY")] Integrity = 15,
    /// <summary>
    /// RecoveryRequired (16) is the highest number. A newer peer's larger value still lands in this
    /// enum as a bare int, which C# allows, so switches over it need a default arm.
    /// </summary>
    [OriginalName("APP_UPDATE_ERROR_RECOVERY_REQUIRED")] RecoveryRequired = 16,
}

/// <summary>
/// Idle is zero, so a reply without a phase decodes as Idle rather than as an unspecified state.
/// </summary>
public enum AppUpdatePhase
{
    [OriginalName("APP_UPDATE_PHASE_IDLE")] Idle = 0,
    [OriginalName("APP_UPDATE_PHASE_CHECKING")] Checking = 1,
    [OriginalName("APP_UPDATE_PHASE_AVAILABLE")] Available = 2,
    [OriginalName("APP_UPDATE_PHASE_DOWNLOADING")] Downloading = 3,
    [OriginalName("APP_UPDATE_PHASE_WAITING_FOR_GAME")] WaitingForGame = 4,
    [OriginalName("APP_UPDATE_PHASE_PREPARING_INSTALL")] PreparingInstall = 5,
    [OriginalName("APP_UPDATE_PHASE_INSTALLING")] Installing = 6,
    /// <summary>
    /// Numeric order here is not a fixed order of steps. A test such as phase &gt;= Completed would
    /// also match Verifying (11), Ready (15) and the rollback phases, so compare phases for
    /// equality.
    /// </summary>
    [OriginalName("APP_UPDATE_PHASE_COMPLETED")] Completed = 7,
    [OriginalName("APP_UPDATE_PHASE_FAILED")] Failed = 8,
    [OriginalName("APP_UPDATE_PHASE_RESTART_REQUIRED")] RestartRequired = 9,
    [OriginalName("APP_UPDATE_PHASE_PREPARING_CLEANUP")] PreparingCleanup = 10,
    [OriginalName("APP_UPDATE_PHASE_VERIFYING")] Verifying = 11,
    [OriginalName("APP_UPDATE_PHASE_ROLLING_BACK")] RollingBack = 12,
    [OriginalName("APP_UPDATE_PHASE_ROLLBACK_REQUIRED")] RollbackRequired = 13,
    [OriginalName("APP_UPDATE_PHASE_REGISTERED")] Registered = 14,
    [OriginalName("APP_UPDATE_PHASE_READY")] Ready = 15,
}

/// <summary>
/// Zero stays Unspecified, so the named fields start at one and an unset field is never mistaken
/// for CpuThermal.
/// </summary>
public enum DesktopTelemetryField
{
    [OriginalName("DESKTOP_TELEMETRY_FIELD_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("DESKTOP_TELEMETRY_FIELD_CPU_THERMAL")] CpuThermal = 1,
    [OriginalName("DESKTOP_TELEMETRY_FIELD_FRAMES")] Frames = 2,
    [OriginalName("DESKTOP_TELEMETRY_FIELD_MEMORY")] Memory = 3,
}

/// <summary>
/// Member names keep the DeviceProof prefix because the wire names lack the enum-name prefix to
/// strip.
/// </summary>
public enum DeviceProofPurpose
{
    /// <summary>
    /// With the prefix kept, callers write DeviceProofPurpose.DeviceProofRefresh, while JSON text
    /// still uses the exact OriginalName string, DEVICE_PROOF_REFRESH.
    /// </summary>
    [OriginalName("DEVICE_PROOF_UNSPECIFIED")] DeviceProofUnspecified = 0,
    [OriginalName("DEVICE_PROOF_CODE_EXCHANGE")] DeviceProofCodeExchange = 1,
    [OriginalName("DEVICE_PROOF_REFRESH")] DeviceProofRefresh = 2,
    [OriginalName("DEVICE_PROOF_BOOTSTRAP")] DeviceProofBootstrap = 3,
}

/// <summary>
/// Ok is 1, so a missing health field decodes as Unspecified (0) and cannot pass for a healthy
/// journal; checks for health should test for Ok itself.
/// </summary>
public enum EffectJournalHealth
{
    [OriginalName("EFFECT_JOURNAL_HEALTH_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("EFFECT_JOURNAL_HEALTH_OK")] Ok = 1,
    [OriginalName("EFFECT_JOURNAL_HEALTH_QUARANTINED")] Quarantined = 2,
    [OriginalName("EFFECT_JOURNAL_HEALTH_UNWRITABLE")] Unwritable = 3,
}

/// <summary>
/// Both choices carry nonzero numbers, giving three states: Unspecified when the field was never
/// set, then explicit Off (1) or On (2). A test written as mode != Off would count an unset field
/// as On.
/// </summary>
public enum EfficiencyMode
{
    [OriginalName("EFFICIENCY_MODE_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("EFFICIENCY_MODE_OFF")] Off = 1,
    [OriginalName("EFFICIENCY_MODE_ON")] On = 2,
}

/// <summary>
/// As with EfficiencyMode, a missing field reads as Unspecified rather than NotElevated, so code
/// must handle the zero case apart from the two explicit states.
/// </summary>
public enum ElevationState
{
    [OriginalName("ELEVATION_STATE_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("ELEVATION_STATE_NOT_ELEVATED")] NotElevated = 1,
    [OriginalName("ELEVATION_STATE_ELEVATED")] Elevated = 2,
}

/// <summary>
/// Read into SoldaZaServiceException.Code; zero means the reply carried no code.
/// </summary>
public enum ErrorCode
{
    [OriginalName("ERROR_CODE_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("ERROR_CODE_INTERNAL")] Internal = 1,
    [OriginalName("ERROR_CODE_INVALID_ARGUMENT")] InvalidArgument = 2,
    [OriginalName("ERROR_CODE_PROTOCOL_MISMATCH")] ProtocolMismatch = 3,
    [OriginalName("ERROR_CODE_REPLAY_DETECTED")] ReplayDetected = 4,
    [OriginalName("ERROR_CODE_PERMISSION_DENIED")] PermissionDenied = 5,
    [OriginalName("ERROR_CODE_PROCESS_NOT_FOUND")] ProcessNotFound = 6,
    [OriginalName("ERROR_CODE_PROCESS_IDENTITY_MISMATCH")] ProcessIdentityMismatch = 7,
    [OriginalName("ERROR_CODE_INVALID_ENTITLEMENT")] InvalidEntitlement = 8,
    [OriginalName("ERROR_CODE_ENTITLEMENT_EXPIRED")] EntitlementExpired = 9,
    [OriginalName("ERROR_CODE_FEATURE_NOT_LICENSED")] FeatureNotLicensed = 10,
    [OriginalName("ERROR_CODE_TIMEOUT")] Timeout = 11,
    [OriginalName("ERROR_CODE_UNSUPPORTED")] Unsupported = 12,
    [OriginalName("ERROR_CODE_LIMIT_EXCEEDED")] LimitExceeded = 13,
    [OriginalName("ERROR_CODE_FAILED_PRECONDITION")] FailedPrecondition = 14,
    /// <summary>
    /// Device and identity codes from 15 to 19 each have their own number; keep any new code after
    /// 28 rather than inserting it here.
    /// </summary>
    [OriginalName("ERROR_CODE_DEVICE_RECOVERY_REQUIRED")] DeviceRecoveryRequired = 15,
    [OriginalName("ERROR_CODE_DEVICE_PROOF_TIME_INVALID")] DeviceProofTimeInvalid = 16,
    [OriginalName("ERROR_CODE_ONLINE_CLEANUP_PENDING")] OnlineCleanupPending = 17,
    [OriginalName("ERROR_CODE_IDENTITY_STORE_UNAVAILABLE")] IdentityStoreUnavailable = 18,
    [OriginalName("ERROR_CODE_IDENTITY_PROVIDER_UNAVAILABLE")] IdentityProviderUnavailable = 19,
    [OriginalName("ERROR_CODE_UPDATE_REQUIRED")] UpdateRequired = 20,
    [OriginalName("ERROR_CODE_ONLINE_UNAVAILABLE")] OnlineUnavailable = 21,
    /// <summary>
    /// Several names recur across enums with different numbers: ErrorCode.Unavailable is 24,
    /// AppUpdateError.Unavailable is 1 and GameTelemetryDelivery.Unavailable is 10, so compare only
    /// within the same type.
    /// </summary>
    [OriginalName("ERROR_CODE_BUSY")] Busy = 22,
    [OriginalName("ERROR_CODE_CONFLICT")] Conflict = 23,
    [OriginalName("ERROR_CODE_UNAVAILABLE")] Unavailable = 24,
    [OriginalName("ERROR_CODE_UNAUTHENTICATED")] Unauthenticated = 25,
    [OriginalName("ERROR_CODE_CANCELLED")] Cancelled = 26,
    [OriginalName("ERROR_CODE_CHANNEL_GAP")] ChannelGap = 27,
    /// <summary>
    /// WatcherGenerationChanged (28) is the last defined code; a larger received number still fits
    /// the int-backed enum but matches no member.
    /// </summary>
    [OriginalName("ERROR_CODE_WATCHER_GENERATION_CHANGED")] WatcherGenerationChanged = 28,
}

/// <summary>
/// Values run from 1 to 5 after the zero default. Enum.IsDefined returns false for a received
/// number above 5, which is one way to spot a component this side does not know.
/// </summary>
public enum FeedbackComponent
{
    [OriginalName("FEEDBACK_COMPONENT_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("FEEDBACK_COMPONENT_SERVICE")] Service = 1,
    [OriginalName("FEEDBACK_COMPONENT_IPC")] Ipc = 2,
    [OriginalName("FEEDBACK_COMPONENT_UPDATER")] Updater = 3,
    [OriginalName("FEEDBACK_COMPONENT_LICENSING")] Licensing = 4,
    [OriginalName("FEEDBACK_COMPONENT_TELEMETRY")] Telemetry = 5,
}

/// <summary>
/// The numbers line up with FeedbackSeverity, NativeWarning with Warning at 1 and NativeError with
/// Error at 2. Nothing here ties the two types, though, so a cast between them holds only while
/// both keep these numbers.
/// </summary>
public enum FeedbackEventCode
{
    [OriginalName("FEEDBACK_EVENT_CODE_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("FEEDBACK_EVENT_CODE_NATIVE_WARNING")] NativeWarning = 1,
    [OriginalName("FEEDBACK_EVENT_CODE_NATIVE_ERROR")] NativeError = 2,
}

/// <summary>
/// Unspecified (0) is neither Warning nor Error, so a feedback item sent without a severity should
/// not be read as the milder case by default.
/// </summary>
public enum FeedbackSeverity
{
    [OriginalName("FEEDBACK_SEVERITY_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("FEEDBACK_SEVERITY_WARNING")] Warning = 1,
    [OriginalName("FEEDBACK_SEVERITY_ERROR")] Error = 2,
}

/// <summary>
/// Zero is reserved for unset; only Valid marks a sample the sender flagged as usable.
/// </summary>
public enum FrameMeasurementQuality
{
    [OriginalName("FRAME_MEASUREMENT_QUALITY_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("FRAME_MEASUREMENT_QUALITY_VALID")] Valid = 1,
    /// <summary>
    /// WarmingUp, Incomplete, Stale and Ambiguous (2 to 5) each mark a sample that is not Valid. A
    /// quality test should compare against Valid (1) rather than against zero.
    /// </summary>
    [OriginalName("FRAME_MEASUREMENT_QUALITY_WARMING_UP")] WarmingUp = 2,
    [OriginalName("FRAME_MEASUREMENT_QUALITY_INCOMPLETE")] Incomplete = 3,
    [OriginalName("FRAME_MEASUREMENT_QUALITY_STALE")] Stale = 4,
    [OriginalName("FRAME_MEASUREMENT_QUALITY_AMBIGUOUS")] Ambiguous = 5,
}

/// <summary>
/// Zero leaves the source unstated; the two named sources take 1 and 2 and differ only in the
/// present call the wire names refer to.
/// </summary>
public enum FrameMeasurementSource
{
    [OriginalName("FRAME_MEASUREMENT_SOURCE_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("FRAME_MEASUREMENT_SOURCE_DXGI_PRESENT")] DxgiPresent = 1,
    [OriginalName("FRAME_MEASUREMENT_SOURCE_D3D9_PRESENT")] D3D9Present = 2,
}

/// <summary>
/// Wire values must match the service's definitions; reorder names freely but never change numbers.
/// </summary>
public enum GameTelemetryDelivery
{
    [OriginalName("GAME_TELEMETRY_DELIVERY_UNSPECIFIED")] Unspecified = 0,
    /// <summary>
    /// Accepted is 1, so a reply with no delivery field decodes as Unspecified rather than as a
    /// success.
    /// </summary>
    [OriginalName("GAME_TELEMETRY_DELIVERY_ACCEPTED")] Accepted = 1,
    [OriginalName("GAME_TELEMETRY_DELIVERY_TRANSIENT")] Transient = 2,
    [OriginalName("GAME_TELEMETRY_DELIVERY_AUTH_REQUIRED")] AuthRequired = 3,
    [OriginalName("GAME_TELEMETRY_DELIVERY_REJECTED")] Rejected = 4,
    [OriginalName("GAME_TELEMETRY_DELIVERY_WINDOW_EXPIRED")] WindowExpired = 5,
    [OriginalName("GAME_TELEMETRY_DELIVERY_CONFLICT")] Conflict = 6,
    [OriginalName("GAME_TELEMETRY_DELIVERY_ENDPOINT_LIMIT")] EndpointLimit = 7,
    /// <summary>
    /// RateLimited (8) and SessionLimit (9) are separate outcomes from EndpointLimit (7), so a
    /// caller that branches on limits has to list all three.
    /// </summary>
    [OriginalName("GAME_TELEMETRY_DELIVERY_RATE_LIMITED")] RateLimited = 8,
    [OriginalName("GAME_TELEMETRY_DELIVERY_SESSION_LIMIT")] SessionLimit = 9,
    [OriginalName("GAME_TELEMETRY_DELIVERY_UNAVAILABLE")] Unavailable = 10,
}

/// <summary>
/// None is zero, so an absent failure field decodes as no failure.
/// </summary>
public enum GameTelemetryFailure
{
    [OriginalName("GAME_TELEMETRY_FAILURE_NONE")] None = 0,
    [OriginalName("GAME_TELEMETRY_FAILURE_STORAGE")] Storage = 1,
    [OriginalName("GAME_TELEMETRY_FAILURE_QUEUE_FULL")] QueueFull = 2,
    [OriginalName("GAME_TELEMETRY_FAILURE_COLLECTOR")] Collector = 3,
    [OriginalName("GAME_TELEMETRY_FAILURE_REJECTED")] Rejected = 4,
    [OriginalName("GAME_TELEMETRY_FAILURE_AUTH_REQUIRED")] AuthRequired = 5,
    [OriginalName("GAME_TELEMETRY_FAILURE_UNAVAILABLE")] Unavailable = 6,
    /// <summary>
    /// RetryExhausted (7) closes the list; several names here, such as Rejected, AuthRequired and
    /// Unavailable, carry different numbers than in GameTelemetryDelivery, for example Rejected is
    /// 4 in both but Unavailable is 6 here and 10 there.
    /// </summary>
    [OriginalName("GAME_TELEMETRY_FAILURE_RETRY_EXHAUSTED")] RetryExhausted = 7,
}

/// <summary>
/// Zero is Unspecified, so a request whose action field was left unset carries no action rather
/// than Start (1). Actions run from 1 to 6 with no gaps.
/// </summary>
public enum GpuCalibrationAction
{
    [OriginalName("GPU_CALIBRATION_ACTION_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("GPU_CALIBRATION_ACTION_START")] Start = 1,
    [OriginalName("GPU_CALIBRATION_ACTION_STATUS")] Status = 2,
    [OriginalName("GPU_CALIBRATION_ACTION_CANCEL")] Cancel = 3,
    [OriginalName("GPU_CALIBRATION_ACTION_VALIDATE_GAME")] ValidateGame = 4,
    [OriginalName("GPU_CALIBRATION_ACTION_RETEST_LEGACY")] RetestLegacy = 5,
    [OriginalName("GPU_CALIBRATION_ACTION_RESET")] Reset = 6,
}

/// <summary>
/// Core and Memory take 1 and 2, and an unset domain decodes as Unspecified, so code choosing a
/// domain has to handle zero separately.
/// </summary>
public enum GpuCalibrationDomain
{
    [OriginalName("GPU_CALIBRATION_DOMAIN_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("GPU_CALIBRATION_DOMAIN_CORE")] Core = 1,
    [OriginalName("GPU_CALIBRATION_DOMAIN_MEMORY")] Memory = 2,
}

/// <summary>
/// Unchecked is zero, so eligibility defaults to not yet checked when the field is absent.
/// </summary>
public enum GpuCalibrationEligibility
{
    [OriginalName("GPU_CALIBRATION_ELIGIBILITY_UNCHECKED")] Unchecked = 0,
    [OriginalName("GPU_CALIBRATION_ELIGIBILITY_ELIGIBLE")] Eligible = 1,
    [OriginalName("GPU_CALIBRATION_ELIGIBILITY_UNSUPPORTED")] Unsupported = 2,
    /// <summary>
    /// RestorePending also appears in GpuCalibrationPhase as 9 and in GpuOverclockStatus as 6, so
    /// the same name cannot be moved between these types by casting.
    /// </summary>
    [OriginalName("GPU_CALIBRATION_ELIGIBILITY_RESTORE_PENDING")] RestorePending = 3,
}

/// <summary>
/// Idle is one rather than zero so an unset phase stays distinguishable from an idle one.
/// </summary>
public enum GpuCalibrationPhase
{
    [OriginalName("GPU_CALIBRATION_PHASE_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("GPU_CALIBRATION_PHASE_IDLE")] Idle = 1,
    [OriginalName("GPU_CALIBRATION_PHASE_WARMUP")] Warmup = 2,
    [OriginalName("GPU_CALIBRATION_PHASE_MEASURING")] Measuring = 3,
    [OriginalName("GPU_CALIBRATION_PHASE_PENDING_GAME")] PendingGame = 4,
    [OriginalName("GPU_CALIBRATION_PHASE_GAME_BASELINE")] GameBaseline = 5,
    [OriginalName("GPU_CALIBRATION_PHASE_GAME_CANDIDATE")] GameCandidate = 6,
    [OriginalName("GPU_CALIBRATION_PHASE_VALIDATED")] Validated = 7,
    [OriginalName("GPU_CALIBRATION_PHASE_STOPPED")] Stopped = 8,
    [OriginalName("GPU_CALIBRATION_PHASE_RESTORE_PENDING")] RestorePending = 9,
    [OriginalName("GPU_CALIBRATION_PHASE_READY")] Ready = 10,
    /// <summary>
    /// ValidationRequired (11) is the highest phase; like AppUpdatePhase, the numbers do not form a
    /// progression that range checks can rely on.
    /// </summary>
    [OriginalName("GPU_CALIBRATION_PHASE_VALIDATION_REQUIRED")] ValidationRequired = 11,
}

/// <summary>
/// Tells whether a clock value is an absolute frequency or an offset; zero leaves it unstated.
/// </summary>
public enum GpuNativeCoordinate
{
    [OriginalName("GPU_NATIVE_COORDINATE_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("GPU_NATIVE_COORDINATE_ABSOLUTE_MHZ")] AbsoluteMhz = 1,
    /// <summary>
    /// The JSON form of this member is GPU_NATIVE_COORDINATE_OFFSET_MHZ, taken from OriginalName
    /// rather than from the C# name OffsetMhz.
    /// </summary>
    [OriginalName("GPU_NATIVE_COORDINATE_OFFSET_MHZ")] OffsetMhz = 2,
}

/// <summary>
/// Zero means no outcome was sent; every other value is a distinct result reported by the service.
/// </summary>
public enum GpuOffsetOutcome
{
    [OriginalName("GPU_OFFSET_OUTCOME_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("GPU_OFFSET_OUTCOME_APPLIED")] Applied = 1,
    [OriginalName("GPU_OFFSET_OUTCOME_USER_OFFSET_HIGHER")] UserOffsetHigher = 2,
    [OriginalName("GPU_OFFSET_OUTCOME_NO_CATALOG_TARGET")] NoCatalogTarget = 3,
    [OriginalName("GPU_OFFSET_OUTCOME_SAFE_RANGE_EMPTY")] SafeRangeEmpty = 4,
    [OriginalName("GPU_OFFSET_OUTCOME_BASELINE_UNREADABLE")] BaselineUnreadable = 5,
    [OriginalName("GPU_OFFSET_OUTCOME_DRIVER_REJECTED")] DriverRejected = 6,
    [OriginalName("GPU_OFFSET_OUTCOME_WATCHDOG_REVERTED")] WatchdogReverted = 7,
    /// <summary>
    /// UserIntervened (8) is the last outcome; all outcomes other than Applied (1) name a reason
    /// the offset did not take effect as sent, going by their names.
    /// </summary>
    [OriginalName("GPU_OFFSET_OUTCOME_USER_INTERVENED")] UserIntervened = 8,
}

/// <summary>
/// Zero stays reserved for unset; Disabled and Idle are explicit states with their own numbers.
/// </summary>
public enum GpuOverclockStatus
{
    [OriginalName("GPU_OVERCLOCK_STATUS_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("GPU_OVERCLOCK_STATUS_DISABLED")] Disabled = 1,
    [OriginalName("GPU_OVERCLOCK_STATUS_UNSUPPORTED")] Unsupported = 2,
    [OriginalName("GPU_OVERCLOCK_STATUS_IDLE")] Idle = 3,
    [OriginalName("GPU_OVERCLOCK_STATUS_APPLIED")] Applied = 4,
    [OriginalName("GPU_OVERCLOCK_STATUS_REVERTED")] Reverted = 5,
    /// <summary>
    /// RestorePending (6) is the highest status; a status field the service never set decodes as
    /// Unspecified, not as Disabled or Idle.
    /// </summary>
    [OriginalName("GPU_OVERCLOCK_STATUS_RESTORE_PENDING")] RestorePending = 6,
}
