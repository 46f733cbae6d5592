namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Pure math for mapping per-process GPU engine-utilization instance ids back onto a process identity. Counters are reported per process instance as
/// <c>pid_&lt;pid&gt;_luid_&lt;hi&gt;_&lt;lo&gt;_phys_&lt;n&gt;_eng_&lt;e&gt;_engtype_&lt;t&gt;</c>; two instances can share a pid (one per adapter, and 3D + compute engines), so they're aggregated by taking the per-pid peak.
/// </summary>
public static class GpuProcessUsageMath
{
    private const string PidPrefix = "pid_";

    /// <summary>
    /// The per-pid GPU% at or above which a process counts as actively using the GPU. <see cref="Aggregate"/> does not apply it and keeps reporting the raw per-pid peak.
    /// </summary>
    public const double BusyThresholdPercent = 5.0;

    /// <summary>
    /// Extracts the owning pid from a <c>GPU Engine</c> instance id. Returns null for anything that doesn't start with the <c>pid_</c> prefix followed by a decimal pid.
    /// </summary>
    public static uint? TryParsePid(string instanceName)
    {
        if (instanceName is null) return null;
        // Span slicing: each segment is only parsed, never kept.
        var rest = instanceName.AsSpan();
        // The prefix match ignores case, so an id starting with "PID_12" also parses.
        if (!rest.StartsWith(PidPrefix, StringComparison.OrdinalIgnoreCase)) return null;
        rest = rest[PidPrefix.Length..];
        // Stop at the next '_' (or run to the end of the id if there isn't one) to isolate the decimal pid.
        var sep = rest.IndexOf('_');
        // Without a separator the whole remainder must be digits, so "pid_12" parses but "pid_12x"
        // does not.
        if (sep >= 0) rest = rest[..sep];
        // uint.TryParse rejects negatives and values above uint.MaxValue, returning null rather
        // than a wrapped pid.
        return uint.TryParse(rest, out var pid) ? pid : null;
    }

    /// <summary>
    /// Collapses multiple instances per pid to the busiest one seen. A process shows one instance per adapter and per engine type (3D, Compute, Copy…). Summing them would double-count across engines of the same GPU, so the max is the honest single figure: "this process is using X% of some GPU's engine right now." Values are clamped to 0–100; non-finite/negative values and instances we can't attribute to a process are dropped.
    /// </summary>
    public static Dictionary<uint, double> Aggregate(IEnumerable<KeyValuePair<string, double>> instances)
    {
        var byPid = new Dictionary<uint, double>();
        foreach (var (name, raw) in instances)
        {
            var value = raw;
            // NaN, infinities and negatives are dropped before clamping, so only values above 100
            // are changed. For example, 140 becomes 100.
            if (!double.IsFinite(value) || value < 0) continue;
            var pid = TryParsePid(name);
            if (pid is not { } p) continue;

            var clamped = Math.Clamp(value, 0, 100);
            // Keeps the per-pid maximum. For example, instances of 12 (3D) and 30 (Compute) for
            // pid 7 yield 30, not 42.
            byPid[p] = byPid.TryGetValue(p, out var existing) ? Math.Max(existing, clamped) : clamped;
        }
        return byPid;
    }
}
