/*
 * Describes which telemetry fields the visible shell surfaces need and how often to poll them,
 * along with a record for one source's normalized readings. ForWidget maps the widget's selected
 * metric flags onto service field flags, grouping related metrics so that one field covers several
 * of them. It reads nothing but its arguments and the shared widget refresh interval.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Widget;

namespace SoldaZa.Presentation.Telemetry;

/// <summary>Aggregated telemetry required by visible shell surfaces.</summary>
/// <param name="Fields">Minimum service fields that cover visible widget metrics.</param>
/// <param name="Interval">Global service polling interval.</param>
public sealed record TelemetryDemand(
    TelemetryFields Fields,
    TimeSpan Interval,
    IReadOnlyDictionary<TelemetrySource, TimeSpan>? SourceIntervals = null);

/// <summary>Normalized values produced by one telemetry source.</summary>
public sealed record SourceReading(
    TelemetrySource Source,
    long Sequence,
    long ReceivedAtMilliseconds,
    MetricState State,
    SystemTelemetrySnapshot? Cpu = null,
    GpuClockInfo? Gpu = null,
    NetworkCountersSnapshot? Network = null,
    DesktopTelemetryResult? Service = null,
    double? UiLatencyMilliseconds = null);

/// <summary>Pure visible-surface policy for telemetry collection.</summary>
public static class TelemetryDemandPolicy
{
    public static TelemetryDemand ForWidget(WidgetSettings settings, bool visible, bool sessionAvailable)
    {
        var fields = TelemetryFields.None;
        // A disabled or hidden widget, or no available session, leaves the fields at None while
        // still returning the widget interval.
        if (settings.Enabled && visible && sessionAvailable)
        {
            var metrics = settings.Metrics;
            // Any one flag of a group is enough; for example Metrics = CpuClock | CpuTemperature1m
            // | Fps yields Cpu | CpuThermal | Frames.
            if ((metrics & (WidgetMetric.CpuUsage | WidgetMetric.CpuClock | WidgetMetric.CpuPeakClock)) != default)
            {
                fields |= TelemetryFields.Cpu;
            }

            // CPU temperatures request CpuThermal on its own, so selecting only a temperature does
            // not set Cpu.
            if ((metrics & (WidgetMetric.CpuTemperature | WidgetMetric.CpuTemperature1m | WidgetMetric.CpuTemperature10m)) != default)
            {
                fields |= TelemetryFields.CpuThermal;
            }

            // Every GPU metric, the temperatures included, shares the single Gpu field.
            if ((metrics & (WidgetMetric.GpuUsage | WidgetMetric.GpuCoreClock | WidgetMetric.GpuMemoryClock |
                            WidgetMetric.GpuTemperature | WidgetMetric.GpuTemperature1m | WidgetMetric.GpuTemperature10m)) != default)
            {
                fields |= TelemetryFields.Gpu;
            }

            if ((metrics & (WidgetMetric.Fps | WidgetMetric.OnePercentLowFps)) != default)
            {
                fields |= TelemetryFields.Frames;
            }

            if ((metrics & WidgetMetric.MemoryUsage) != default)
            {
                fields |= TelemetryFields.Memory;
            }

            if ((metrics & WidgetMetric.NetworkUsage) != default)
            {
                fields |= TelemetryFields.Network;
            }

            if ((metrics & WidgetMetric.Responsiveness) != default)
            {
                fields |= TelemetryFields.Responsiveness;
            }
        }

        // SourceIntervals stays null, so no per-source interval is requested for the widget.
        return new TelemetryDemand(fields, ShellResourcePolicy.WidgetRefreshInterval);
    }
}
