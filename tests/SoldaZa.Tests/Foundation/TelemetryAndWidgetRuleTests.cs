/*
 * Pins the rules behind the widget: when widget demand is empty, how selected metrics fold into
 * telemetry field groups and a poll interval, how saved orders and out-of-range enum values are
 * normalized, and how a saved placement is clamped onto the monitors that exist.
 */
using SoldaZa.Presentation.Telemetry;
using SoldaZa.Presentation.Widget;

namespace SoldaZa.Tests.Foundation;

public sealed class TelemetryAndWidgetRuleTests
{
    [Fact]
    public void WidgetDemandIsEmptyUnlessEnabledVisibleAndInSession()
    {
        var settings = new WidgetSettings { Enabled = true, Metrics = WidgetMetric.CpuUsage };

        // Any one of hidden, no session or disabled gives no fields, even with a metric selected.
        Assert.Equal(TelemetryFields.None, TelemetryDemandPolicy.ForWidget(settings, visible: false, sessionAvailable: true).Fields);
        Assert.Equal(TelemetryFields.None, TelemetryDemandPolicy.ForWidget(settings, visible: true, sessionAvailable: false).Fields);
        settings.Enabled = false;
        Assert.Equal(TelemetryFields.None, TelemetryDemandPolicy.ForWidget(settings, visible: true, sessionAvailable: true).Fields);
    }

    [Fact]
    public void WidgetMetricsMapToOneFieldPerGroup()
    {
        var settings = new WidgetSettings
        {
            Enabled = true,
            Metrics = WidgetMetric.CpuTemperature10m | WidgetMetric.GpuMemoryClock | WidgetMetric.GpuTemperature
                | WidgetMetric.OnePercentLowFps | WidgetMetric.MemoryUsage,
        };

        // Five metrics fold into four groups: GPU memory clock and GPU temperature both map to
        // Gpu, and this set polls every two seconds.
        var demand = TelemetryDemandPolicy.ForWidget(settings, visible: true, sessionAvailable: true);

        Assert.Equal(TelemetryFields.CpuThermal | TelemetryFields.Gpu | TelemetryFields.Frames | TelemetryFields.Memory, demand.Fields);
        Assert.Equal(TimeSpan.FromSeconds(2), demand.Interval);
    }

    [Fact]
    public void SavedOrdersKeepKnownEntriesOnceAndGainTheMissingOnes()
    {
        // Clock appears twice and is kept once at the front, the undefined 99 is dropped, Usage
        // follows, and the remaining rows are appended, so every defined value appears exactly
        // once.
        var order = WidgetLayoutPolicy.NormalizeTable(
            [WidgetTableRow.Clock, WidgetTableRow.Clock, (WidgetTableRow)99, WidgetTableRow.Usage]);

        Assert.Equal(WidgetTableRow.Clock, order[0]);
        Assert.Equal(WidgetTableRow.Usage, order[1]);
        Assert.Equal(Enum.GetValues<WidgetTableRow>().Order(), order.Order());

        // Bit 40 is cleared, leaving only Fps; layout 7 is undefined and falls back to Table; the
        // null order is replaced by the default order.
        var normalized = new WidgetSettings { Metrics = (WidgetMetric)(1UL << 40) | WidgetMetric.Fps, Layout = (WidgetLayout)7, MetricOrder = null! }.Normalize();
        Assert.Equal(WidgetMetric.Fps, normalized.Metrics);
        Assert.Equal(WidgetLayout.Table, normalized.Layout);
        Assert.Equal(WidgetLayoutPolicy.DefaultMetricOrder(), normalized.MetricOrder);
    }

    [Fact]
    public void PlacementOfAMissingMonitorMovesToThePrimaryCorner()
    {
        var screens = new[] { new WidgetWorkArea("B", 1920, 0, 1280, 1024, false), new WidgetWorkArea("A", 0, 0, 1920, 1080, true) };

        // Monitor C is absent, so the widget moves to primary monitor A's bottom-right corner with
        // a 16-pixel margin: 1920 − 320 − 16 = 1584 and 1080 − 400 − 16 = 664.
        var gone = WidgetPlacementPolicy.Clamp(new WidgetPlacement("C", 5000, 5000, 320, 400), screens);
        // Monitor B exists, so the widget stays on it and is pulled inside its bounds with no
        // margin: x = 1920 + 1280 − 320 = 2880, and y rises from −50 to 0.
        var offScreen = WidgetPlacementPolicy.Clamp(new WidgetPlacement("B", 4000, -50, 320, 400), screens);

        Assert.Equal(new WidgetPlacement("A", 1584, 664, 320, 400), gone);
        Assert.Equal(new WidgetPlacement("B", 2880, 0, 320, 400), offScreen);
    }
}
