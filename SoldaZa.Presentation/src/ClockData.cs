/*
 * Holds one refresh of GPU clock readings as an immutable record and derives display text,
 * overclock and throttle flags from it, leaving the arithmetic and number formatting to ClockMath.
 * SystemClockSnapshot pairs a CPU reading with an optional GPU reading. Blanked on either record
 * keeps the GPU model name but clears every live value, so a display can still name the device
 * while readings are unavailable.
 */
using System;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Presentation;

/// <summary>Снимок частот процессора и видеокарты для плашки Overview.</summary>
public sealed record GpuClockInfo(
    string ModelName,
    int? CoreMhz,
    int? CoreMaxMhz,
    int? MemoryMhz,
    int? MemoryMaxMhz,
    int?   PeakCoreMhz         = null,
    int?   PeakMemoryMhz       = null,
    int?   TemperatureCelsius      = null,
    GpuThrottleFlags? Throttle = null,
    int?   UtilizationPercent      = null,
    int?   PowerMilliwatts     = null,
    int?   PowerLimitMilliwatts    = null)
{
    /// <summary>
    /// An empty model name falls back to the localized unknown-hardware string.
    /// </summary>
    public string ModelText =>
        ModelName.Length <= 0
            ? Loc.Instance["Overview.HardwareUnknown"]
            : ModelName;

    public string CoreText =>
        ClockMath.FormatMegahertzPair(CoreMhz, CoreMaxMhz);

    /// <summary>
    /// Yields an empty string when MemoryMhz is null or not positive, so the memory row can
    /// disappear entirely; CoreText shows a dash in the same case instead.
    /// </summary>
    public string MemoryText =>
        MemoryMhz is > 0
            ? Loc.Instance.Format(
                "Overview.ClockMemoryFormat",
                ClockMath.FormatMegahertzPair(MemoryMhz, MemoryMaxMhz))
            : string.Empty;

    /// <summary>
    /// The peak reading is preferred over the current one, so a brief spike still counts: peak 2050
    /// against a stock maximum of 2000 exceeds the 30 MHz tolerance.
    /// </summary>
    public bool IsCoreOverclocked =>
        ClockMath.IsOverclocked(PeakCoreMhz ?? CoreMhz, CoreMaxMhz);

    public bool IsMemoryOverclocked =>
        ClockMath.IsOverclocked(PeakMemoryMhz ?? MemoryMhz, MemoryMaxMhz);

    public bool IsOverclocked => IsCoreOverclocked || IsMemoryOverclocked;

    public string OverclockText
    {
        get
        {
            double? coreOc   = ClockMath.OverclockPercent(PeakCoreMhz ?? CoreMhz, CoreMaxMhz);
            double? memoryOc = ClockMath.OverclockPercent(PeakMemoryMhz ?? MemoryMhz, MemoryMaxMhz);
            // Takes the larger of the two percentages, or whichever one exists; core 5.0 and
            // memory 2.5 produce "5.0".
            double? overclock = coreOc is not null
                ? memoryOc is not null ? Math.Max(coreOc.Value, memoryOc.Value) : coreOc
                : memoryOc;
            if (overclock is not double percent)
                return string.Empty;
            return Loc.Instance.Format(
                "Overview.ClockOverclockFormat",
                percent.ToString("F1", Loc.Instance.Culture));
        }
    }

    /// <summary>
    /// Null means no throttle data at all, which is kept distinct from false, meaning the flags
    /// read None.
    /// </summary>
    public bool? IsThrottling => Throttle is { } t ? t != GpuThrottleFlags.None : null;

    public GpuClockInfo Blanked() => this with
    {
        CoreMhz = null,
        CoreMaxMhz = null,
        MemoryMhz = null,
        MemoryMaxMhz = null,
        PeakCoreMhz = null,
        PeakMemoryMhz = null,
        TemperatureCelsius = null,
        Throttle = null,
        UtilizationPercent = null,
        PowerMilliwatts = null,
        PowerLimitMilliwatts = null
    };

    /// <summary>
    /// Example: 150000 mW against a 200000 mW limit gives 75.0. The value is not capped, so it can
    /// exceed 100.
    /// </summary>
    public double? PowerPercent =>
        PowerMilliwatts is > 0 and var p && PowerLimitMilliwatts is > 0 and var l
            ? p * 100.0 / l
            : null;
}

/// <summary>Снимок частот обоих устройств для плашки Overview.</summary>
public sealed record SystemClockSnapshot(CpuClockInfo Cpu, GpuClockInfo? Gpu)
{
    public static SystemClockSnapshot Empty { get; } = new(CpuClockInfo.Unknown, null);

    public SystemClockSnapshot Blanked() => new(CpuClockInfo.Unknown, Gpu?.Blanked());
}
