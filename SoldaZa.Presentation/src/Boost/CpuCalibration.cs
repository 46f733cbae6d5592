namespace SoldaZa.Presentation.Boost;

/// <summary>Stage 1 (P-0.7, ADR-007): the per-run, initial sample of every physical core's real-
/// time frequency (SERVICES.md "0.7 Stage 1") and every last-level-cache instance's working-set
/// size ("0.8 Stage 1"). Consumed by P-1.4 (culprit selection) and P-3.1 (final mask assembly,
/// via <see cref="CpuMachineProfile"/>); persisted (with a coarser availability baseline) by
/// `ICpuProfilePersistence` so a later run can skip measurement.</summary>
public sealed record CpuCalibration(
    IReadOnlyList<CoreFrequencyReading> Frequencies,
    IReadOnlyList<LlcCacheSize> CacheSizes)
{
    /// <summary>Nothing measured -- the canonical "no calibration data" value (e.g. a machine with
    /// no detectable heterogeneity). A shared singleton with compatible empty lists.</summary>
    public static CpuCalibration Empty { get; } = new([], []);
}

/// <summary>One physical core's real-time frequency reading (SERVICES.md 0.7 Stage 1): its group,
/// its 0-based index within that group, and the achieved effective frequency (MHz), derived from
/// the counts-over-interval (APERF) vs clocks-over-interval (MPERF) ratio against the nominal base
/// frequency -- never from OS scheduling state alone (SERVICES.md "0.7 Why I/O thread activity").</summary>
public sealed record CoreFrequencyReading(uint Group, uint CoreIndex, double AchievedMhz);

/// <summary>One last-level-cache instance's working-set size at rest (SERVICES.md 0.8 Stage 1): its
/// group, its 0-based index among that group's last-level-cache instances, and the bytes currently
/// resident sharing it.</summary>
public sealed record LlcCacheSize(uint Group, uint LastLevelCacheIndex, ulong SizeBytes);
