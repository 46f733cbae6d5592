namespace SoldaZa.Presentation.Boost;

/// <summary>The per-run, initial sample of every physical core's real-time frequency and every
/// last-level-cache instance's working-set size. Consumed by culprit selection and the final mask
/// assembly (via <see cref="CpuMachineProfile"/>); persisted (with a coarser availability
/// baseline) so a later run can skip measurement.</summary>
public sealed record CpuCalibration(
    IReadOnlyList<CoreFrequencyReading> Frequencies,
    IReadOnlyList<LlcCacheSize> CacheSizes)
{
    /// <summary>Nothing measured -- the canonical "no calibration data" value (e.g. a machine with
    /// no detectable heterogeneity). A shared singleton with compatible empty lists.</summary>
    public static CpuCalibration Empty { get; } = new([], []);
}

/// <summary>One physical core's real-time frequency reading: its group,
/// its 0-based index within that group, and the achieved effective frequency (MHz), derived from
/// the counts-over-interval (APERF) vs clocks-over-interval (MPERF) ratio against the nominal base
/// frequency -- never from OS scheduling state alone.</summary>
public sealed record CoreFrequencyReading(uint Group, uint CoreIndex, double AchievedMhz);

/// <summary>One last-level-cache instance's working-set size at rest: its
/// group, its 0-based index among that group's last-level-cache instances, and the bytes currently
/// resident sharing it.</summary>
public sealed record LlcCacheSize(uint Group, uint LastLevelCacheIndex, ulong SizeBytes);
