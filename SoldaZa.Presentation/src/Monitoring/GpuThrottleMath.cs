namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Pure decoders from each vendor SDK's throttle-reason report into the shared <see cref="GpuThrottleFlags"/> vocabulary—NVML reports <c>clocksThrottleReasons</c>; Intel's IGCL reports <c>workloadLimitationReasons</c>; AMD ADLX reports <c>GPUThrottlerStatus</c>. Any remaining throttle bit that doesn't map to a known category becomes <see cref="GpuThrottleFlags.Unspecified"/> rather than "no reason".
/// </summary>
public static class GpuThrottleMath
{
    // NVML clocks_throttle_reason_* bits (NVML_CLOCKS_THROTTLE_REASON_* in nvml.h).
    private const ulong NvidiaGpuIdle = 1UL << 0;
    private const ulong NvidiaApplicationsClocksSetting = 1UL << 1;
    private const ulong NvidiaSwPowerCap = 1UL << 2;
    private const ulong NvidiaHwSlowdown = 1UL << 3;
    private const ulong NvidiaSyncBoost = 1UL << 4;
    private const ulong NvidiaSwThermalSlowdown = 1UL << 5;
    private const ulong NvidiaHwThermalSlowdown = 1UL << 6;
    private const ulong NvidiaHwPowerBrakeSlowdown = 1UL << 7;
    private const ulong NvidiaDisplayClockSetting = 1UL << 8;

    /// <summary>
    /// Maps an NVML <c>clocks_throttle_reason_*</c> bitmask to the shared vocabulary.
    /// </summary>
    public static GpuThrottleFlags FromNvidia(ulong reasons)
    {
        // GPU_IDLE, APPLICATIONS_CLOCKS_SETTING, SYNC_BOOST and DISPLAY_CLOCK_SETTING are
        // ordinary clock-state reasons and are not counted as throttling.
        const ulong ignored =
            NvidiaGpuIdle | NvidiaApplicationsClocksSetting | NvidiaSyncBoost | NvidiaDisplayClockSetting;
        // Idle, application-clock, sync-boost and display-clock bits are masked out first, so a
        // report holding only those bits yields None.
        var unclassified = reasons & ~ignored;
        if (unclassified == 0) return GpuThrottleFlags.None;

        var flags = GpuThrottleFlags.None;
        // Power cap, thermal and hardware slowdown are not exclusive; several flags can be set
        // from one report.
        if ((unclassified & NvidiaSwPowerCap) != 0) flags |= GpuThrottleFlags.PowerCap;
        if ((unclassified & (NvidiaSwThermalSlowdown | NvidiaHwThermalSlowdown)) != 0)
            flags |= GpuThrottleFlags.Thermal;
        if ((unclassified & (NvidiaHwSlowdown | NvidiaHwPowerBrakeSlowdown)) != 0)
            flags |= GpuThrottleFlags.HardwareSlowdown;

        // Set bits that match no mapped category, such as bits above 8, become Unspecified rather
        // than None.
        return flags != GpuThrottleFlags.None ? flags : GpuThrottleFlags.Unspecified;
    }

    // IGCL workload_limitation_reason_* bits.
    private const uint IntelAveragePowerCap = 1U << 0;
    private const uint IntelBurstPowerCap = 1U << 1;
    private const uint IntelCurrentLimit = 1U << 2;
    private const uint IntelThermalLimit = 1U << 3;
    private const uint IntelPsuAlert = 1U << 4;
    private const uint IntelSoftwareRange = 1U << 5;
    private const uint IntelHardwareRange = 1U << 6;

    /// <summary>
    /// Maps an Intel IGCL <c>workload_limitation_reason_*</c> bitmask to the shared vocabulary.
    /// </summary>
    public static GpuThrottleFlags FromIntel(uint reasons)
    {
        // The software range limit is not counted as throttling.
        var unclassified = reasons & ~IntelSoftwareRange;
        // A report holding only the software-range bit counts as not throttling.
        if (unclassified == 0) return GpuThrottleFlags.None;

        var flags = GpuThrottleFlags.None;
        if ((unclassified & (IntelAveragePowerCap | IntelBurstPowerCap)) != 0) flags |= GpuThrottleFlags.PowerCap;
        if ((unclassified & IntelThermalLimit) != 0) flags |= GpuThrottleFlags.Thermal;
        // Current limit, PSU alert and hardware range are plain clock limits with no
        // thermal/power envelope involved, so they share the "hardware slowdown" bucket.
        if ((unclassified & (IntelCurrentLimit | IntelHardwareRange | IntelPsuAlert)) != 0)
            flags |= GpuThrottleFlags.HardwareSlowdown;

        // Bits 7 and above are not mapped, so a report containing only those bits becomes
        // Unspecified.
        return flags != GpuThrottleFlags.None ? flags : GpuThrottleFlags.Unspecified;
    }

    /// <summary>
    /// Maps the ADLX <c>GPUThrottlerStatus</c> value to the shared vocabulary. Coarser than the
    /// NVML/IGCL bitfields—ADLX reports a single status, not a reason set: 0 = not throttling,
    /// anything else becomes <see cref="GpuThrottleFlags.Unspecified"/>.
    /// </summary>
    public static GpuThrottleFlags FromAmdThrottlerStatus(int status) =>
        status == 0 ? GpuThrottleFlags.None : GpuThrottleFlags.Unspecified;
}
