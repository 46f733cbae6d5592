namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Fallback for platforms without a per-process GPU utilization reader. Always returns null so the UI omits the GPU% annotation rather than showing a fabricated zero.
/// </summary>
public sealed class NullGpuProcessUsageSampler : IGpuProcessUsageSampler
{
    /// <summary>
    /// The private constructor keeps Instance as the only object of this type.
    /// </summary>
    private NullGpuProcessUsageSampler() { }

    public static NullGpuProcessUsageSampler Instance { get; } = new();

    public IReadOnlyDictionary<uint, double>? Sample() => null;
    public void SetEnabled(bool enabled) { /* no GPU counters on this platform; the value is moot */ }
}
