/*
 * Turns one snapshot of hardware and network readings into advisory codes, then debounces those
 * codes across snapshots. PerformanceAdvisor.Evaluate keeps no state and returns the codes whose
 * conditions hold right now, always in the same order. PerformanceAdvisorTracker.Observe calls it
 * once per tick, keeps a streak per code, and publishes only codes seen on enough consecutive
 * ticks, replacing the published list only when it differs.
 */
namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// A null reading never raises a code, because each check needs true or a lifted comparison, and a
/// lifted comparison is false for null.
/// </summary>
public readonly record struct AdvisorInputs(
    bool? IsCpuPerformanceLimited,
    GpuThrottleFlags? GpuThrottle,
    double? MemoryUsedPercent,
    double? CommitUsedPercent,
    bool DisplayBelowMaxRefresh,
    double? NetDownloadMbps,
    double? NetUploadMbps,
    LineCapacity? Capacity,
    long NowUnixMs,
    bool SpeedTestRunning);

public readonly record struct Advisory(AdvisoryCode Code, AdvisorySeverity Severity);

public static class PerformanceAdvisor
{
    public const double MemoryPressurePercent = 90.0;
    public const double CommitPressurePercent = 90.0;
    public const double DownloadCapacityPercent = 70.0;
    public const double UploadCapacityPercent = 60.0;

    public const int SustainTicks = 2;

    /// <summary>
    /// Display below max refresh is shown on its first tick, while every other code waits
    /// SustainTicks ticks.
    /// </summary>
    public static int RequiredTicks(AdvisoryCode code) =>
        code is AdvisoryCode.DisplayBelowMaxRefresh ? 1 : SustainTicks;

    /// <summary>
    /// Only the display and GPU power-cap codes are informational, and all other codes fall to
    /// Warning.
    /// </summary>
    public static AdvisorySeverity SeverityOf(AdvisoryCode code) => code switch
    {
        AdvisoryCode.DisplayBelowMaxRefresh or AdvisoryCode.GpuPowerCap
            => AdvisorySeverity.Info,
        _ => AdvisorySeverity.Warning,
    };

    public static IReadOnlyList<AdvisoryCode> Evaluate(AdvisorInputs inputs)
    {
        var present = new List<AdvisoryCode>();

        if (inputs.IsCpuPerformanceLimited == true)
        {
            present.Add(AdvisoryCode.CpuPerformanceLimited);
        }

        // Each cause flag that is set adds its own code, so Thermal plus PowerCap yields two
        // codes.
        if (inputs.GpuThrottle is { } flags && flags != GpuThrottleFlags.None)
        {
            var matched = false;
            if (flags.HasFlag(GpuThrottleFlags.Thermal))
            {
                present.Add(AdvisoryCode.GpuThermal);
                matched = true;
            }
            if (flags.HasFlag(GpuThrottleFlags.HardwareSlowdown))
            {
                present.Add(AdvisoryCode.GpuHardwareSlowdown);
                matched = true;
            }
            if (flags.HasFlag(GpuThrottleFlags.PowerCap))
            {
                present.Add(AdvisoryCode.GpuPowerCap);
                matched = true;
            }
            // Unspecified is reported only when no named cause matched, so it never appears beside
            // a named GPU cause.
            if (!matched && flags.HasFlag(GpuThrottleFlags.Unspecified))
            {
                present.Add(AdvisoryCode.GpuThrottleUnknownReason);
            }
        }

        if (inputs.MemoryUsedPercent >= MemoryPressurePercent)
        {
            present.Add(AdvisoryCode.MemoryPressure);
        }
        if (inputs.CommitUsedPercent >= CommitPressurePercent)
        {
            present.Add(AdvisoryCode.CommitNearLimit);
        }

        if (inputs.DisplayBelowMaxRefresh)
        {
            present.Add(AdvisoryCode.DisplayBelowMaxRefresh);
        }

        AddNetworkCodes(inputs, present);
        return present;
    }

    private static void AddNetworkCodes(AdvisorInputs inputs, List<AdvisoryCode> codes)
    {
        if (inputs.SpeedTestRunning)
        {
            return;
        }

        // Without a capacity that IsUsable at the snapshot time there is nothing to compare
        // throughput against, so no network code is raised.
        if (inputs.Capacity is not { } capacity || !capacity.IsUsable(inputs.NowUnixMs))
        {
            return;
        }

        // Download and upload have separate inclusive limits: download needs a 70 percent share of
        // the line, while upload triggers at 60.
        var download = NetworkThroughputMath.LinkUtilizationPercent(
            inputs.NetDownloadMbps, capacity.DownloadBitsPerSecond);
        if (download >= DownloadCapacityPercent)
        {
            codes.Add(AdvisoryCode.NetworkDownloadNearCapacity);
        }

        var upload = NetworkThroughputMath.LinkUtilizationPercent(
            inputs.NetUploadMbps, capacity.UploadBitsPerSecond);
        if (upload >= UploadCapacityPercent)
        {
            codes.Add(AdvisoryCode.NetworkUploadNearCapacity);
        }
    }
}

public sealed class PerformanceAdvisorTracker
{
    private readonly Dictionary<AdvisoryCode, int> _streaks = new();

    public IReadOnlyList<Advisory> Advisories { get; private set; } = Array.Empty<Advisory>();

    /// <summary>
    /// Example: memory at 92, 93, 85 and 95 percent gives streaks 1, 2, removed and 1, so
    /// MemoryPressure becomes visible on the second tick and disappears on the third. Returns true
    /// only when the visible list changed.
    /// </summary>
    public bool Observe(AdvisorInputs inputs)
    {
        var present = PerformanceAdvisor.Evaluate(inputs);

        // ToArray copies the keys first, because removing entries while enumerating the
        // dictionary's Keys would throw.
        foreach (var code in _streaks.Keys.Where(code => !present.Contains(code)).ToArray())
        {
            _streaks.Remove(code);
        }

        var candidate = new List<Advisory>(present.Count);
        foreach (var code in present)
        {
            var streak = _streaks.TryGetValue(code, out var previous) ? previous + 1 : 1;
            _streaks[code] = streak;
            if (streak >= PerformanceAdvisor.RequiredTicks(code))
            {
                candidate.Add(new Advisory(code, PerformanceAdvisor.SeverityOf(code)));
            }
        }

        // The comparison goes element by element and depends on order, which holds because
        // Evaluate always emits codes in the same sequence.
        if (SameAsCurrent(candidate))
        {
            return false;
        }

        Advisories = candidate;
        return true;
    }

    public bool Clear()
    {
        _streaks.Clear();
        if (Advisories.Count == 0)
        {
            return false;
        }
        Advisories = Array.Empty<Advisory>();
        return true;
    }

    private bool SameAsCurrent(List<Advisory> candidate)
    {
        if (candidate.Count != Advisories.Count)
        {
            return false;
        }
        for (var i = 0; i < candidate.Count; i++)
        {
            if (candidate[i] != Advisories[i])
            {
                return false;
            }
        }
        return true;
    }
}
