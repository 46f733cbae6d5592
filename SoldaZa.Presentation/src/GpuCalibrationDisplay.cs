/*
 * Turns a GpuCalibrationState into what the UI shows: status checks, a progress percentage,
 * remaining-time text, a button label and a status line. IsRunning and IsReady come first, and
 * NeedsCombinedValidation, IsUncalibrated, ButtonText and Format build on them. The AMD and NVIDIA
 * branches are chosen by the provider in ProviderCapabilities. Nothing is stored between calls;
 * the class only reads DevMode.IsDevBuild and Localization.Loc.Instance.
 */
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation;

public static class GpuCalibrationDisplay
{
    /// <summary>
    /// Run budget in milliseconds, five minutes (300000 / 60000). Progress and RemainingText both
    /// divide by it, so changing it changes both.
    /// </summary>
    internal const ulong BudgetMs = 300000;

    /// <summary>
    /// True only for AMD capabilities. Release writes being off blocks only outside dev builds,
    /// while any HasAmdBlock signal blocks in every build. Null capabilities or a non-AMD provider
    /// give false.
    /// </summary>
    public static bool IsAmdUnavailable(GpuCalibrationState state) =>
        state.ProviderCapabilities is { Provider: GpuTuningProvider.AmdAdlx } providers &&
        ((!providers.ReleaseWriteEnabled && !DevMode.IsDevBuild) || HasAmdBlock(providers));

    public static bool IsAmdUnsupportedHardware(GpuCalibrationState state)
    {
        // While a run is active the capabilities are replaced by null, so a running calibration
        // never reports unsupported hardware.
        var providers = IsRunning(state) ? null : state.ProviderCapabilities;
        // Narrower than IsAmdUnavailable: only write-disabled, a known read-only core, or three
        // listed reasons count. For example, "AMD_DRIVER_FAILURE" makes the AMD path unavailable
        // but does not count as unsupported hardware.
        return providers?.Provider == GpuTuningProvider.AmdAdlx &&
               ((!providers.ReleaseWriteEnabled && !DevMode.IsDevBuild) ||
                (providers.HasCoreWritable && !providers.CoreWritable) ||
                providers.UnsupportedReason is "AMD_PLATFORM_UNSUPPORTED" or "AMD_DOMAIN_READ_ONLY" or "AMD_WRITE_BUILD_DISABLED");
    }

    /// <summary>
    /// Any non-empty UnsupportedReason blocks, whatever its text. Each writable or evidence flag
    /// counts only when its Has* companion is set, so fields that were never filled in do not
    /// block.
    /// </summary>
    private static bool HasAmdBlock(GpuProviderCapabilities capabilities) =>
        capabilities.Eligibility is GpuCalibrationEligibility.Unsupported ||
        capabilities.UnsupportedReason.Length != 0 ||
        (capabilities.HasCoreWritable && !capabilities.CoreWritable) ||
        (capabilities.HasSafetyEvidenceAvailable && !capabilities.SafetyEvidenceAvailable);

    /// <summary>
    /// Unknown reasons and null capabilities fall through to the generic unavailable key.
    /// </summary>
    internal static string AmdUnavailableKey(GpuCalibrationState state) =>
        state.ProviderCapabilities?.UnsupportedReason switch
        {
            "SAFETY_EVIDENCE_UNAVAILABLE" or "AMD_INVALID_OR_STALE_TELEMETRY" =>
                "GpuCalibration.AmdEvidenceRequired",
            "COORDINATE_EVIDENCE_UNAVAILABLE" =>
                "GpuCalibration.AmdApiUnavailable",
            "AMD_PLATFORM_UNSUPPORTED" =>
                "GpuCalibration.AmdPlatformUnsupported",
            "AMD_DRIVER_FAILURE" =>
                "GpuCalibration.AmdDriverUnavailable",
            _ =>
                "GpuCalibration.AmdUnavailable"
        };

    public static bool IsReady(GpuCalibrationState state)
    {
        // A Ready phase is not enough: pending revalidation reasons and AMD blocks override it.
        if (state.Phase != GpuCalibrationPhase.Ready ||
            state.Reason is "COMBINED_VALIDATION_REQUIRED" or "GAME_CRASH_REVALIDATION_REQUIRED" or "THERMAL_UNSETTLED" ||
            IsAmdUnavailable(state))
            return false;
        // NVIDIA path. It is skipped only when the provider is AMD, so null capabilities still
        // reach it. It needs a core-only result: core raised above baseline, memory left at
        // baseline, plus a valid combined verification at the profile's temperature limit.
        if (state.ProviderCapabilities?.Provider != GpuTuningProvider.AmdAdlx &&
            state.Profile is
            {
                SchemaVersion: 12, Invalidated: false, ReadyForUse: true,
                MeasurementCompleted: true, HasSelectedMemoryKhz: true
            } nvidia &&
            nvidia.SelectedCoreKhz > nvidia.BaselineCoreKhz &&
            nvidia.SelectedMemoryKhz == nvidia.BaselineMemoryKhz &&
            GpuCombinedVerificationPolicy.IsValid(
                nvidia.CombinedVerification, nvidia.SelectedCoreKhz,
                nvidia.SelectedMemoryKhz, nvidia.TemperatureLimitC))
            return true;
        // AMD path. It is skipped only for NVIDIA, so null capabilities can try both paths. It
        // needs a positive core delta, a memory delta that is absent or zero, and a known edge
        // temperature, which is used as the verification limit.
        return state.ProviderCapabilities?.Provider != GpuTuningProvider.NvidiaNvapi &&
               state.AmdProfile is
               {
                   SchemaVersion: 13, Provider: GpuTuningProvider.AmdAdlx, Ready: true,
                   HasSelectedCoreDeltaKhz: true, InvalidationReason: "",
                   ThermalPolicy: not null, TechnicalSource.Length: > 0
               } amd &&
            (amd.CoreOnly || amd.HasSelectedMemoryDeltaKhz) &&
            amd.SelectedCoreDeltaKhz > 0 &&
            (!amd.HasSelectedMemoryDeltaKhz || amd.SelectedMemoryDeltaKhz == 0) &&
            amd.ThermalPolicy.Edge?.HasCelsius == true &&
            GpuCombinedVerificationPolicy.IsValid(
                amd.CombinedVerification, amd.SelectedCoreDeltaKhz,
                amd.HasSelectedMemoryDeltaKhz ? amd.SelectedMemoryDeltaKhz : 0,
                amd.ThermalPolicy.Edge.Celsius);
    }

    /// <summary>
    /// These four phases count as an active run; other phases (including Ready, Stopped and
    /// PendingGame) count as idle for progress and button text.
    /// </summary>
    public static bool IsRunning(GpuCalibrationState state) =>
        state.Phase is GpuCalibrationPhase.Warmup or GpuCalibrationPhase.Measuring
            or GpuCalibrationPhase.GameBaseline or GpuCalibrationPhase.GameCandidate;

    /// <summary>
    /// Stopped or RestorePending counts as uncalibrated only after a cancel from Stopped, or for an
    /// AMD GPU that was never measured. Any completed NVIDIA measurement rules it out.
    /// </summary>
    public static bool IsUncalibrated(GpuCalibrationState state) =>
        !IsRunning(state) &&
        !IsReady(state) &&
        !NeedsCombinedValidation(state) &&
        state.Reason is not "GAME_CRASH_REVALIDATION_REQUIRED" &&
        state.Profile?.MeasurementCompleted != true &&
        (state.Phase is not (GpuCalibrationPhase.Stopped or GpuCalibrationPhase.RestorePending) ||
         state.Phase == GpuCalibrationPhase.Stopped && state.Reason == "CANCELLED" ||
         IsNeverMeasuredAmd(state));

    /// <summary>
    /// An AMD GPU with no profile and no block, stopped with "CALIBRATION_REQUIRED".
    /// </summary>
    private static bool IsNeverMeasuredAmd(GpuCalibrationState state) =>
        state.Phase == GpuCalibrationPhase.Stopped &&
        state.Reason == "CALIBRATION_REQUIRED" &&
        state.ProviderCapabilities is { Provider: GpuTuningProvider.AmdAdlx } amd &&
        !HasAmdBlock(amd) &&
        state.AmdProfile is null;

    /// <summary>
    /// Example: ElapsedMs 150000 gives 150000 * 100 / 300000 = 50. Overrunning the budget is capped
    /// at 100, and the result is 0 when not running.
    /// </summary>
    public static double Progress(GpuCalibrationState state) =>
        IsRunning(state) ? Math.Min(100, state.ElapsedMs * 100d / BudgetMs) : 0;

    /// <summary>
    /// Example: ElapsedMs 200000 leaves 100000 ms, which is 1.67 minutes and rounds up to 2. At or
    /// past the budget the finishing text is shown instead.
    /// </summary>
    public static string RemainingText(GpuCalibrationState state) =>
        !IsRunning(state) ? string.Empty :
        state.ElapsedMs < BudgetMs
            ? Localization.Loc.Instance.Format("GpuCalibration.RemainingMinutes", (int)Math.Ceiling((BudgetMs - state.ElapsedMs) / 60_000.0))
            : Localization.Loc.Instance["GpuCalibration.Finishing"];

    public static string ButtonText(GpuCalibrationState state)
    {
        var loc = Localization.Loc.Instance;
        // The checks run in order and the first match wins. Running beats everything and
        // unsupported hardware beats ready. Invalidated profiles are checked before completed
        // ones, so a completed but invalidated profile reads as invalidated.
        return loc[IsRunning(state) ? "GpuCalibration.RunningButton" :
               IsAmdUnsupportedHardware(state) ? "GpuCalibration.UnsupportedButton" :
               IsReady(state) ? "GpuCalibration.ReadyButton" :
               NeedsCombinedValidation(state) || state.Reason == "GAME_CRASH_REVALIDATION_REQUIRED" ? "GpuCalibration.InvalidatedButton" :
               state.Profile is { MeasurementCompleted: true, Invalidated: true } ? "GpuCalibration.InvalidatedButton" :
               state.Profile is { MeasurementCompleted: true, Invalidated: false } ? "GpuCalibration.DoneButton" :
               IsUncalibrated(state) ? "GpuCalibration.NotDoneButton" :
               state.Phase is GpuCalibrationPhase.Stopped or GpuCalibrationPhase.RestorePending ? "GpuCalibration.RetryButton" : "GpuCalibration.NotDoneButton"];
    }

    public static string Format(GpuCalibrationState state) => Format(state, DevMode.IsDevBuild);

    /// <summary>
    /// showDetails adds raw reasons, clock deltas and the measured domain to the localized base
    /// text.
    /// </summary>
    internal static string Format(GpuCalibrationState state, bool showDetails)
    {
        // RestorePending returns early, before any provider or reason handling.
        if (state.Phase == GpuCalibrationPhase.RestorePending)
            return Localization.Loc.Instance["GpuCalibration.RestorePending"];
        // Computed before the AMD branch so that revalidation and verify reasons win over AMD
        // status keys.
        var reasonKey = ReasonKey(state);
        // With details on, release writes being off does not block on their own; only HasAmdBlock
        // does. With details off this matches IsAmdUnavailable whenever showDetails equals
        // DevMode.IsDevBuild, which is what the public overload passes.
        if (state.ProviderCapabilities is { Provider: GpuTuningProvider.AmdAdlx } providers &&
            (!providers.ReleaseWriteEnabled && !showDetails || HasAmdBlock(providers)))
            return Localization.Loc.Instance[AmdUnavailableKey(state)] +
                   (showDetails && providers.UnsupportedReason.Length != 0 ? " · " + providers.UnsupportedReason : string.Empty);
        if (state.ProviderCapabilities is { Provider: GpuTuningProvider.AmdAdlx } amdProviders)
        {
            // Stopped with an empty, "CALIBRATION_REQUIRED" or "RESET" reason reads as idle rather
            // than stopped.
            var amdKey = reasonKey ?? (IsReady(state) ? "GpuCalibration.Ready" :
                IsRunning(state) ? "GpuCalibration.UserMeasuring" :
                state.Reason == "AMD_PRODUCT_TEMPERATURE_LIMIT" ? "GpuCalibration.AmdTemperatureStop" :
                IsSkippedFirstRun(state) ? "GpuCalibration.Skipped" :
                state.Phase == GpuCalibrationPhase.Stopped &&
                state.Reason is not ("" or "CALIBRATION_REQUIRED" or "RESET") ? "GpuCalibration.Stopped" : "GpuCalibration.Idle");
            var amdBase = Localization.Loc.Instance[amdKey];
            var amdScope = amdProviders.CoreOnly
                ? " · " + Localization.Loc.Instance["GpuCalibration.CoreOnly"]
                : string.Empty;
            // Deltas are in kHz and shown in signed MHz. Example: 150000 gives "+150", -25500
            // gives "-25.5", and 0 gives "0". The memory delta is left out for core-only profiles.
            var amdDetails = showDetails && state.AmdProfile is { Ready: true } profile
                ? $" · Core {profile.SelectedCoreDeltaKhz / 1000.0:+0.##;-0.##;0} MHz" +
                  (profile.CoreOnly ? string.Empty
                                    : $" · Memory {profile.SelectedMemoryDeltaKhz / 1000.0:+0.##;-0.##;0} MHz")
                : showDetails && amdProviders.UnsupportedReason.Length != 0
                    ? " · " + amdProviders.UnsupportedReason
                    : string.Empty;
            return amdBase + amdScope + amdDetails;
        }
        var nvidiaProfile = state.Profile;
        // Switch arms are matched top to bottom, so the specific Stopped reasons must stay above
        // the invalidated, skipped and plain Stopped arms.
        var key = reasonKey ?? state.Phase switch
        {
            GpuCalibrationPhase.Warmup => "GpuCalibration.Warmup",
            GpuCalibrationPhase.Measuring when state.Reason is "PAIR_SOAK_COMPUTE" or "PAIR_SOAK_VRAM" => "GpuCalibration.Soak",
            GpuCalibrationPhase.Measuring => "GpuCalibration.Measuring",
            GpuCalibrationPhase.PendingGame when state.Reason == "MEASUREMENT_COMPLETE_BELOW_TARGET" => "GpuCalibration.BelowTarget",
            GpuCalibrationPhase.PendingGame => "GpuCalibration.PendingGame",
            GpuCalibrationPhase.GameBaseline or GpuCalibrationPhase.GameCandidate => "GpuCalibration.Game",
            GpuCalibrationPhase.Stopped when state.Reason is "EXTERNAL_CHANGE" or "PROFILE_ENVIRONMENT_CHANGED" => "GpuCalibration.ExternalChange",
            GpuCalibrationPhase.Stopped when state.Reason == "DRIVER_LOST" => "GpuCalibration.DriverLost",
            GpuCalibrationPhase.Stopped when state.Reason == "SEARCH_BUDGET_EXHAUSTED" => "GpuCalibration.SearchBudget",
            GpuCalibrationPhase.Stopped when nvidiaProfile is { MeasurementCompleted: true, Invalidated: true } => "GpuCalibration.Invalidated",
            GpuCalibrationPhase.Stopped when IsSkippedFirstRun(state) => "GpuCalibration.Skipped",
            GpuCalibrationPhase.Stopped => "GpuCalibration.Stopped",
            GpuCalibrationPhase.RestorePending => "GpuCalibration.RestorePending",
            GpuCalibrationPhase.ValidationRequired => "GpuCalibration.CombinedValidationRequired",
            GpuCalibrationPhase.Ready when IsReady(state) => "GpuCalibration.Ready",
            _ => "GpuCalibration.Idle"
        };
        // Without details, ready and running states are collapsed to simple user keys, but only
        // when no reason key took priority.
        if (!showDetails)
        {
            if (reasonKey is null)
            {
                if (IsReady(state))
                    key = "GpuCalibration.Ready";
                if (IsRunning(state))
                    key = "GpuCalibration.UserMeasuring";
            }
            return Localization.Loc.Instance[key];
        }
        // Clocks are shown once a result exists, even before it is ready for use, unless it was
        // invalidated.
        var resultReady = nvidiaProfile is { Invalidated: false } && (nvidiaProfile.ReadyForUse || nvidiaProfile.MeasurementCompleted);
        var clocks = resultReady && nvidiaProfile is not null
            ? $" · Core {nvidiaProfile.SelectedCoreKhz / 1000.0:+0.##;-0.##;0} MHz · Memory {nvidiaProfile.SelectedMemoryKhz / 1000.0:+0.##;-0.##;0} MHz"
            : string.Empty;
        // Game phases always show both domains. Other running phases show the domain only when it
        // is set.
        var phaseDomain = state.Phase is GpuCalibrationPhase.GameBaseline or GpuCalibrationPhase.GameCandidate ? " · Core + Memory" :
            IsRunning(state) && state.Domain != GpuCalibrationDomain.Unspecified ? $" · {state.Domain}" : string.Empty;
        var alternate = nvidiaProfile is { Invalidated: false, MeasurementCompleted: true, HasAlternateCoreKhz: true }
            ? $" · {Localization.Loc.Instance["GpuCalibration.Alternate"]} {nvidiaProfile.AlternateCoreKhz / 1000.0:+0.##;-0.##;0} MHz" : string.Empty;
        // The thermal note appears when any verification or measured point spent some time
        // thermally limited.
        var thermal = resultReady && nvidiaProfile is not null &&
            (nvidiaProfile.CoreVerification?.ThermalLimitedFraction > 0 ||
             nvidiaProfile.MemoryVerification?.ThermalLimitedFraction > 0 ||
             nvidiaProfile.Points.Any(p => p.ThermalLimitedFraction > 0) ||
             nvidiaProfile.MemoryPoints.Any(p => p.ThermalLimitedFraction > 0))
            ? " · " + Localization.Loc.Instance["GpuCalibration.ThermalMeasured"] : string.Empty;
        return $"{Localization.Loc.Instance[key]}{phaseDomain}{clocks}{alternate}{thermal}";
    }

    /// <summary>
    /// Covers validation-required or Ready phases that failed IsReady, and usable profiles that are
    /// not yet ready, on either provider.
    /// </summary>
    private static bool NeedsCombinedValidation(GpuCalibrationState state) =>
        !IsRunning(state) && !IsReady(state) &&
        (state.Phase is GpuCalibrationPhase.ValidationRequired or GpuCalibrationPhase.Ready ||
         state.Profile is { Invalidated: false, ReadyForUse: true } or { Invalidated: false, GameValidated: true } ||
         state.AmdProfile is { Ready: true, InvalidationReason: "" });

    /// <summary>
    /// A cancel before any measurement finished.
    /// </summary>
    private static bool IsSkippedFirstRun(GpuCalibrationState state) =>
        state.Phase == GpuCalibrationPhase.Stopped &&
        state.Reason == "CANCELLED" &&
        state.Profile?.MeasurementCompleted != true;

    /// <summary>
    /// The reason arms come first; only when none match does the NeedsCombinedValidation fallback
    /// apply. Both spellings of the thermal reason are accepted. The verify keys apply only while
    /// running, and the core-priority key only when ready.
    /// </summary>
    private static string? ReasonKey(GpuCalibrationState state) => state.Reason switch
    {
        "GAME_CRASH_REVALIDATION_REQUIRED" => "GpuCalibration.GameCrashRevalidationRequired",
        "COMBINED_VALIDATION_REQUIRED" => "GpuCalibration.CombinedValidationRequired",
        "THERMAL_UNSETTLED" or "ThermalUnsettled" => "GpuCalibration.ThermalUnsettled",
        "CORE_PRIORITY_COMPLETE" when IsReady(state) => "GpuCalibration.CorePriorityComplete",
        "VERIFY_CORE" when IsRunning(state) => "GpuCalibration.VerifyCore",
        "VERIFY_MEMORY" when IsRunning(state) => "GpuCalibration.VerifyMemory",
        "VERIFY_TRANSITIONS" when IsRunning(state) => "GpuCalibration.VerifyTransitions",
        "VERIFY_MIXED" when IsRunning(state) => "GpuCalibration.VerifyMixed",
        _ when NeedsCombinedValidation(state) => "GpuCalibration.CombinedValidationRequired",
        _ => null
    };
}
