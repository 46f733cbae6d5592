namespace SoldaZa.Presentation;

/// <summary>
/// Pure shaping of captured telemetry into presentation facts. Kept independent
/// from the live process plugin and the UI so the same rules execute in native
/// hosts and tests, and so unsupported inputs stay distinguishable from zero.
/// </summary>
public static class SystemTelemetryMath
{
    public const double FullyResponsiveLatencyMs = 16d;
    public const double UnresponsiveLatencyMs = 250d;

    /// <summary>
    /// Maps continuation-dispatch delay to a responsiveness percentage.
    /// Unknown, non-finite, or negative latency remains absence, not zero
    /// latency and not 100%.
    /// </summary>
    public static double? ResponsivenessPercent(double? latencyMilliseconds)
    {
        // NaN, infinity and negative delays fall out here as absence, before any comparison can
        // map them to 0% or 100%.
        if (latencyMilliseconds is not { } latency || !double.IsFinite(latency) || latency < 0)
            return null;

        // Anything at or under 16 ms counts as fully responsive, so ordinary jitter near one frame
        // does not dent the gauge.
        if (latency <= FullyResponsiveLatencyMs)
            return 100d;
        if (latency >= UnresponsiveLatencyMs)
            return 0d;

        // This is a linear falloff between the two bounds. For example, 133 ms gives 100 × (250 −
        // 133) / (250 − 16) = 100 × 117 / 234 = 50%.
        return 100d * (UnresponsiveLatencyMs - latency) /
               (UnresponsiveLatencyMs - FullyResponsiveLatencyMs);
    }
}
