/*
 * Maps IPC error codes, Ultra boost reasons and GPU calibration state onto one
 * FeedbackDiagnosticCode enum. It then decides which codes a report may carry and how each code is
 * spelled on the wire. Sorting codes into the ultra, gpu and ipc families relies on the enum's
 * declaration order. Ultra codes form one contiguous range, and GPU codes sit at the end from
 * GpuRestorePending onward. If that order changes, IsUltra, IsGpu, Fits and Wire must change
 * together. Mapping methods return null or skip values they do not list rather than picking a
 * code.
 */
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Feedback;

public static class FeedbackDiagnosticCodes
{
    /// <summary>
    /// A null code means no IPC error code was received and maps to Transport, while any ErrorCode
    /// not listed yields null.
    /// </summary>
    public static FeedbackDiagnosticCode? FromIpc(ErrorCode? code) => code switch
    {
        null => FeedbackDiagnosticCode.Transport,
        ErrorCode.Internal => FeedbackDiagnosticCode.Internal,
        ErrorCode.InvalidArgument => FeedbackDiagnosticCode.InvalidArgument,
        ErrorCode.ProtocolMismatch => FeedbackDiagnosticCode.ProtocolMismatch,
        ErrorCode.ReplayDetected => FeedbackDiagnosticCode.ReplayDetected,
        ErrorCode.PermissionDenied => FeedbackDiagnosticCode.PermissionDenied,
        ErrorCode.ProcessNotFound => FeedbackDiagnosticCode.ProcessNotFound,
        ErrorCode.ProcessIdentityMismatch => FeedbackDiagnosticCode.ProcessIdentityMismatch,
        ErrorCode.InvalidEntitlement => FeedbackDiagnosticCode.InvalidEntitlement,
        ErrorCode.EntitlementExpired => FeedbackDiagnosticCode.EntitlementExpired,
        ErrorCode.FeatureNotLicensed => FeedbackDiagnosticCode.FeatureNotLicensed,
        ErrorCode.Timeout => FeedbackDiagnosticCode.Timeout,
        ErrorCode.Unsupported => FeedbackDiagnosticCode.Unsupported,
        ErrorCode.LimitExceeded => FeedbackDiagnosticCode.LimitExceeded,
        ErrorCode.FailedPrecondition => FeedbackDiagnosticCode.FailedPrecondition,
        ErrorCode.DeviceRecoveryRequired => FeedbackDiagnosticCode.DeviceRecoveryRequired,
        ErrorCode.DeviceProofTimeInvalid => FeedbackDiagnosticCode.DeviceProofTimeInvalid,
        ErrorCode.OnlineCleanupPending => FeedbackDiagnosticCode.OnlineCleanupPending,
        ErrorCode.IdentityStoreUnavailable => FeedbackDiagnosticCode.IdentityStoreUnavailable,
        ErrorCode.IdentityProviderUnavailable => FeedbackDiagnosticCode.IdentityProviderUnavailable,
        ErrorCode.UpdateRequired => FeedbackDiagnosticCode.UpdateRequired,
        _ => null
    };
    /// <summary>
    /// Any reason not listed maps to null, so it adds no diagnostic code.
    /// </summary>
    public static FeedbackDiagnosticCode? FromUltra(UltraBoostReason reason) => reason switch
    {
        UltraBoostReason.UltraReasonUnknownSchema => FeedbackDiagnosticCode.UltraUnknownSchema,
        UltraBoostReason.UltraReasonDiscoveryIncomplete => FeedbackDiagnosticCode.UltraDiscoveryIncomplete,
        UltraBoostReason.UltraReasonAmbiguousAccount => FeedbackDiagnosticCode.UltraAmbiguousAccount,
        UltraBoostReason.UltraReasonFileUnavailable => FeedbackDiagnosticCode.UltraFileUnavailable,
        UltraBoostReason.UltraReasonNoResolution => FeedbackDiagnosticCode.UltraNoResolution,
        UltraBoostReason.UltraReasonProviderUnavailable => FeedbackDiagnosticCode.UltraProviderUnavailable,
        UltraBoostReason.UltraReasonProviderConflict => FeedbackDiagnosticCode.UltraProviderConflict,
        UltraBoostReason.UltraReasonProviderTimeout => FeedbackDiagnosticCode.UltraProviderTimeout,
        UltraBoostReason.UltraReasonProviderCrashed => FeedbackDiagnosticCode.UltraProviderCrashed,
        UltraBoostReason.UltraReasonJournalUnavailable => FeedbackDiagnosticCode.UltraJournalUnavailable,
        UltraBoostReason.UltraReasonReadbackMismatch => FeedbackDiagnosticCode.UltraReadbackMismatch,
        UltraBoostReason.UltraReasonAtomicWriteUnavailable => FeedbackDiagnosticCode.UltraAtomicWriteUnavailable,
        UltraBoostReason.UltraReasonOutputResolution => FeedbackDiagnosticCode.UltraOutputResolution,
        UltraBoostReason.UltraReasonInternalError => FeedbackDiagnosticCode.UltraInternalError,
        _ => null
    };
    /// <summary>
    /// Gathers the top-level reason plus each provider's and each game's reason, maps them, drops
    /// nulls and removes duplicates in first-seen order. For example, three providers all timing
    /// out give one UltraProviderTimeout.
    /// </summary>
    public static IReadOnlyList<FeedbackDiagnosticCode> FromUltra(UltraBoostState state)
        => new[] { state.Reason }
            .Concat(state.Providers.Select(static p => p.Reason))
            .Concat(state.Games.Select(static g => g.Reason))
            .Select(FromUltra)
            .OfType<FeedbackDiagnosticCode>()
            .Distinct()
            .ToList();
    /// <summary>
    /// This is a range test, so new Ultra codes must be declared between these two members.
    /// </summary>
    internal static bool IsUltra(FeedbackDiagnosticCode code)
        => code is >= FeedbackDiagnosticCode.UltraUnknownSchema and <= FeedbackDiagnosticCode.UltraInternalError;
    /// <summary>
    /// Everything from GpuRestorePending upward counts as GPU, so GPU codes must stay last in the
    /// enum.
    /// </summary>
    internal static bool IsGpu(FeedbackDiagnosticCode code) => code >= FeedbackDiagnosticCode.GpuRestorePending;
    public static IReadOnlyList<FeedbackDiagnosticCode> FromGpu(
        GpuCalibrationState? calibration,
        bool overclockRestorePending)
    {
        var codes = new List<FeedbackDiagnosticCode>();
        // Either the overclock flag or the calibration phase adds the restore code, and it is
        // added once even if both hold.
        if (overclockRestorePending ||
            calibration?.Phase is GpuCalibrationPhase.RestorePending)
            codes.Add(FeedbackDiagnosticCode.GpuRestorePending);
        // Without calibration state, only the restore code can be reported.
        if (calibration is not { } state) return codes;
        var capabilities = state.ProviderCapabilities;
        // AMD unavailable is added when ADLX is marked unsupported, or when the capabilities carry
        // a non-empty unsupported reason.
        if (capabilities is
            {
                Provider: GpuTuningProvider.AmdAdlx,
                Eligibility: GpuCalibrationEligibility.Unsupported
            } || capabilities?.UnsupportedReason.Length > 0)
            codes.Add(FeedbackDiagnosticCode.GpuAmdUnavailable);
        // A stop is reported only when its reason is outside the empty string and the listed
        // cancel, reset and stop reasons; for example, Stopped with "USER_STOP" adds nothing.
        if (state.Phase == GpuCalibrationPhase.Stopped &&
            state.Reason is not ("" or "CANCELLED" or "RESET" or "USER_RESET" or "USER_STOP" or "CALIBRATION_REQUIRED"))
            codes.Add(FeedbackDiagnosticCode.GpuCalibrationStopped);
        return codes;
    }
    /// <summary>
    /// Ultra and GPU codes fit only a NativeError event from the Service component, other codes fit
    /// NativeError or IpcError from any component, and undefined enum values never fit.
    /// </summary>
    internal static bool Fits(FeedbackDiagnosticCode code, FeedbackEventCode eventCode, FeedbackComponent component)
        => Enum.IsDefined(code) && (IsUltra(code) || IsGpu(code)
            ? eventCode is FeedbackEventCode.NativeError && component is FeedbackComponent.Service
            : eventCode is FeedbackEventCode.NativeError or FeedbackEventCode.IpcError);
    /// <summary>
    /// Strips the family prefix before FeedbackReport.Wire and prepends a lowercase family tag. For
    /// example, UltraProviderTimeout becomes "ultra." plus the wire form of "ProviderTimeout", and
    /// Timeout becomes "ipc." plus that of "Timeout".
    /// </summary>
    internal static string Wire(FeedbackDiagnosticCode code)
        => IsUltra(code) ? "ultra." + FeedbackReport.Wire(code.ToString()["Ultra".Length..])
            : IsGpu(code) ? "gpu." + FeedbackReport.Wire(code.ToString()["Gpu".Length..])
            : "ipc." + FeedbackReport.Wire(code.ToString());
}
