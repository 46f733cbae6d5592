using System.Collections.ObjectModel;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Widget;

namespace SoldaZa.Presentation.Telemetry;

/// <summary>
/// Gigabyte fields are meant for memory metrics and Mbps fields for network metrics; other metrics
/// leave them null.
/// </summary>
public sealed record DesktopMetricValue(
    double? Value,
    MetricState State,
    double? UsedGigabytes = null,
    double? TotalGigabytes = null,
    double? DownMbps = null,
    double? UpMbps = null);

public sealed class DesktopTelemetrySnapshot
{
    private readonly IReadOnlyDictionary<WidgetMetric, DesktopMetricValue> _values;

    internal DesktopTelemetrySnapshot(
        Dictionary<WidgetMetric, DesktopMetricValue> values,
        DesktopTelemetryResult service,
        SystemTelemetrySnapshot cpu,
        GpuClockInfo gpu,
        SystemNetworkThroughput network,
        uint? frameWindowMs,
        bool serviceRequiresUpdate,
        DesktopCpuThermal cpuThermal,
        MetricState cpuThermalState)
    {
        Service = service;
        Cpu = cpu;
        Gpu = gpu;
        Network = network;
        FrameWindowMs = frameWindowMs;
        ServiceRequiresUpdate = serviceRequiresUpdate;
        CpuThermal = cpuThermal;
        CpuThermalState = cpuThermalState;
        // ReadOnlyDictionary wraps the passed dictionary without copying it, so the caller must
        // not change it after construction, or the snapshot's readings change with it.
        _values = new ReadOnlyDictionary<WidgetMetric, DesktopMetricValue>(values);
    }

    public DesktopTelemetryResult Service { get; }

    public SystemTelemetrySnapshot Cpu { get; }

    public GpuClockInfo Gpu { get; }

    public SystemNetworkThroughput Network { get; }

    public uint? FrameWindowMs { get; }

    public bool ServiceRequiresUpdate { get; }

    public DesktopCpuThermal CpuThermal { get; }

    public MetricState CpuThermalState { get; }

    /// <summary>
    /// A metric that was never read yields a fresh value with null Value and Unavailable state
    /// instead of throwing, so widgets can index any metric.
    /// </summary>
    public DesktopMetricValue this[WidgetMetric metric] =>
        _values.TryGetValue(metric, out var value)
            ? value
            : new DesktopMetricValue(null, MetricState.Unavailable);
}
