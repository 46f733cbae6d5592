namespace SoldaZa.Presentation;

/// <summary>
/// A presentation snapshot of process-captured system telemetry.
///
/// <see cref="ProcessorUsagePercent"/> is aligned with logical processor index;
/// null means the counter is still warming up or unavailable. A one-core machine
/// receives a sequence containing one entry, never a filled average gauge.
/// </summary>
public sealed record SystemTelemetrySnapshot(
    IReadOnlyList<double?> ProcessorUsagePercent,
    IReadOnlyList<double?> ProcessorPerformancePercent,
    double? UiDispatchLatencyMilliseconds)
{
    /// <summary>
    /// Both lists are empty rather than null, so consumers can iterate them without checks; latency
    /// is unknown.
    /// </summary>
    public static SystemTelemetrySnapshot Empty { get; } = new(
        Array.Empty<double?>(),
        Array.Empty<double?>(),
        null);
}
