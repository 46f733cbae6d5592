/*
 * Codes, severities and GPU throttle flags for monitoring advisories, plus advisory session
 * recommendation codes.
 */
namespace SoldaZa.Presentation.Monitoring;

/// <summary>Stable advisory vocabulary. Rendering owns the sentences.</summary>
public enum AdvisoryCode
{
    CpuPerformanceLimited,
    GpuThermal,
    GpuPowerCap,
    GpuHardwareSlowdown,
    GpuThrottleUnknownReason,
    MemoryPressure,
    CommitNearLimit,
    DisplayBelowMaxRefresh,
    NetworkDownloadNearCapacity,
    NetworkUploadNearCapacity
}

public enum AdvisorySeverity { Info, Warning }

/// <summary>
/// Each throttle reason is a distinct power of two, so several can be set together: Thermal |
/// PowerCap is 6, and None is zero.
/// </summary>
[Flags]
public enum GpuThrottleFlags
{
    None = 0,
    Unspecified = 1,
    PowerCap = 2,
    Thermal = 4,
    HardwareSlowdown = 8
}

/// <summary>
/// Advisory-only choices from the Service-exclusive catalog.
/// </summary>
public enum SessionRecommendationCode
{
    CloseMemoryHog,
    StutterRisk,
    SustainedCpuRival,
    PauseDownloader,
    DeferDefenderScan,
    EnableBoostPlan
}
