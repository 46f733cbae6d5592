namespace SoldaZa.Presentation;

/// <summary>
/// A sampler that never touches Windows counters, so a faceless shell or a
/// rendering test gets unknown gauges and no invented numbers. Stateless, so
/// it is shared rather than implying several independent instruments.
/// </summary>
public sealed class NullSystemTelemetrySampler : ISystemTelemetrySampler
{
    /// <summary>
    /// The constructor is private, so the one shared Instance stands for every use.
    /// </summary>
    NullSystemTelemetrySampler()
    {
    }

    public static NullSystemTelemetrySampler Instance { get; } = new();

    /// <summary>
    /// Always returns the empty snapshot: no processor entries and unknown latency.
    /// </summary>
    public SystemTelemetrySnapshot Sample() => SystemTelemetrySnapshot.Empty;
}
