/*
 * Converts a contract GpuOverclockState into display data for the overview. From flattens the
 * optional core and memory sections into presence flags, kHz offsets and outcomes, and copies the
 * retry fields. OffsetText and ReasonText then build localized strings from that snapshot. A
 * pending restore or retry hides the offsets and takes priority in the reason.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

/// <summary>最終的なクロックオフセット状態。</summary>
public sealed record GpuOverclockInfo(
    GpuOverclockStatus Status,
    int CoreOffsetKhz,
    int MemoryOffsetKhz,
    bool HasCore,
    bool HasMemory,
    GpuOffsetOutcome CoreOutcome,
    GpuOffsetOutcome MemoryOutcome,
    GpuRevertReason LastRevertReason)
{
    /// <summary>
    /// From returns this for a null state. Both sections are absent and Status is Unspecified, so
    /// OffsetText and ReasonText are both empty.
    /// </summary>
    public static GpuOverclockInfo None { get; } = new(
        GpuOverclockStatus.Unspecified,
        0, 0, false, false,
        GpuOffsetOutcome.Unspecified,
        GpuOffsetOutcome.Unspecified,
        GpuRevertReason.Unspecified);

    public bool RetryPending { get; init; }

    public uint RetryAttempt { get; init; }

    public string RetryReason { get; init; } = string.Empty;

    /// <summary>
    /// A missing Core or Memory gives 0 kHz, an Unspecified outcome and a false Has flag. The text
    /// properties then skip that section instead of showing "+0 MHz".
    /// </summary>
    public static GpuOverclockInfo From(GpuOverclockState? state) => state is null
        ? None
        : new(
            state.Status,
            state.Core?.AppliedKhz ?? 0,
            state.Memory?.AppliedKhz ?? 0,
            state.Core is not null,
            state.Memory is not null,
            state.Core?.Outcome ?? GpuOffsetOutcome.Unspecified,
            state.Memory?.Outcome ?? GpuOffsetOutcome.Unspecified,
            state.LastRevertReason)
        {
            RetryPending = state.RetryPending,
            RetryAttempt = state.RetryAttempt,
            RetryReason = state.RetryReason,
        };
    public bool IsApplied => Status == GpuOverclockStatus.Applied;
    public bool HasReport => Status is GpuOverclockStatus.Applied or GpuOverclockStatus.Idle
                               or GpuOverclockStatus.Reverted or GpuOverclockStatus.RestorePending;

    public string OffsetText
    {
        get
        {
            // While a restore or retry is pending, no offsets are shown. ReasonText shows the
            // pending message instead.
            if (Status == GpuOverclockStatus.RestorePending || RetryPending) return string.Empty;
            var parts = new System.Collections.Generic.List<string>(2);
            if (HasCore)
                parts.Add(Loc.Instance.Format("Overview.ClockCoreOffsetFormat", FormatOffset(CoreOffsetKhz)));
            if (HasMemory)
                parts.Add(Loc.Instance.Format("Overview.ClockMemoryOffsetFormat", FormatOffset(MemoryOffsetKhz)));
            // Core comes before memory, and the two are joined with " · ". The result is empty
            // when neither section is present.
            return parts.Count == 0 ? string.Empty : string.Join(" · ", parts);
        }
    }

    public string ReasonText
    {
        get
        {
            // Checks run in this order, and the first match wins: restore pending, retry pending,
            // stored retry reason, revert reason, then the per-section outcomes.
            if (Status == GpuOverclockStatus.RestorePending)
                return Loc.Instance["Overview.ClockOffsetRestorePending"];
            if (RetryPending)
                return Loc.Instance["Overview.ClockOffsetRetryPending"];
            // The four transient reasons map to the exhausted message only once RetryAttempt
            // reaches 3. For example, "GPU_BUSY" at attempt 2, or any unlisted reason, gives the
            // stopped message.
            if (RetryReason.Length > 0)
                return Loc.Instance[RetryReason switch
                {
                    "DRIVER_LOST" => "Overview.ClockOffsetDriverLost",
                    "PROFILE_ENVIRONMENT_CHANGED" => "GpuCalibration.ExternalChange",
                    "GAME_CRASH_REVALIDATION_REQUIRED" => "GpuCalibration.GameCrashRevalidationRequired",
                    "COMBINED_VALIDATION_REQUIRED" => "GpuCalibration.CombinedValidationRequired",
                    "READ_FAILED" or "TEMPERATURE" or
                        "THERMAL_THROTTLE" or "GPU_BUSY"
                        when RetryAttempt >= 3 =>
                        "Overview.ClockOffsetRetryExhausted",
                    _ => "Overview.ClockOffsetRetryStopped",
                }];
            // Unspecified and requested reverts show no reason. Temperature and read-failure
            // reverts share the thermal message.
            if (Status == GpuOverclockStatus.Reverted)
                return LastRevertReason switch
                {
                    GpuRevertReason.Unspecified or GpuRevertReason.Requested
                        => string.Empty,
                    GpuRevertReason.Temperature or GpuRevertReason.ReadFailed
                        => Loc.Instance["Overview.ClockOffsetThermalReverted"],
                    _ => Loc.Instance["Overview.ClockOffsetReverted"],
                };

            var reasons = new System.Collections.Generic.List<string>(2);
            // Sections whose Has flag is false are skipped, whatever their outcome.
            foreach (var (hasReport, outcome) in new[] { (HasCore, CoreOutcome), (HasMemory, MemoryOutcome) })
            {
                if (!hasReport) continue;
                var reason = outcome switch
                {
                    GpuOffsetOutcome.UserOffsetHigher => Loc.Instance["Overview.ClockOffsetSkippedUserHigher"],
                    GpuOffsetOutcome.UserIntervened => Loc.Instance["Overview.ClockOffsetUserIntervened"],
                    GpuOffsetOutcome.DriverRejected or GpuOffsetOutcome.WatchdogReverted
                        => Loc.Instance["Overview.ClockOffsetDriverRefused"],
                    GpuOffsetOutcome.SafeRangeEmpty => Loc.Instance["Overview.ClockOffsetRangeEmpty"],
                    _ => string.Empty,
                };
                // Outcomes not listed give an empty string and add nothing. A repeated message is
                // kept once, so DriverRejected on core and WatchdogReverted on memory produce a
                // single message.
                if (reason.Length > 0 && !reasons.Contains(reason))
                    reasons.Add(reason);
            }
            return string.Join(" · ", reasons);
        }
    }

    /// <summary>
    /// Rebuilds the whole ReasonText on each read.
    /// </summary>
    public bool HasReason => ReasonText.Length > 0;

    private static string FormatOffset(int offsetKhz)
    {
        // The value is formatted with the Loc culture. 12000 kHz is whole and gives "+12 MHz".
        // 12500 kHz gives "+12.5 MHz". -12345 kHz rounds to one decimal, giving "-12.3 MHz". Zero
        // gets a plus sign, giving "+0 MHz".
        var mhz = offsetKhz / 1000.0;
        var value = mhz == Math.Truncate(mhz)
            ? ((int)mhz).ToString(Loc.Instance.Culture)
            : mhz.ToString("F1", Loc.Instance.Culture);
        return offsetKhz < 0 ? $"{value} MHz" : $"+{value} MHz";
    }
}
