/*
 * Drives the telemetry pipeline with a CPU-only backend. Consumers declare a demand and the
 * coordinator reads the sources that demand needs. It raises SourceUpdated for each reading, and a
 * state object stores the readings so that overview and widget code can capture them by metric.
 * Each test ticks the coordinator, awaits the pending CPU read so the state holds the reading,
 * inspects the capture, and stops the coordinator at the end. One test sets and then withdraws the
 * main window's demand. The other goes from widget settings through the demand policy to widget
 * rows, and then reopens the saved settings.
 */
using SoldaZa.Presentation;
using SoldaZa.Presentation.Telemetry;
using SoldaZa.Presentation.Widget;

namespace SoldaZa.Tests.Foundation;

/// <summary>Overview telemetry, and the desktop widget and its settings.</summary>
public sealed class TelemetryAndWidgetJobTests
{
    /// <summary>Stands in for the Windows sampler: two logical cores at 40 % and 60 %.</summary>
    private sealed class CpuBackend : IDesktopTelemetryBackend
    {
        /// <summary>
        /// Counts backend calls, incremented atomically so the count stays exact even if reads
        /// overlap.
        /// </summary>
        public int Reads;
        public Task<SourceReading> ReadAsync(TelemetrySource source, TelemetryFields fields, CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref Reads);
            // Two cores at 40 and 60 percent; the captured CpuUsage value is their mean, (40 + 60)
            // / 2 = 50.
            return Task.FromResult(new SourceReading(source, 0, 0, MetricState.Fresh,
                Cpu: new SystemTelemetrySnapshot([40.0, 60.0], [100.0, 100.0], null)));
        }
    }

    /// <summary>
    /// Wires SourceUpdated to state.Accept, stamped with the current tick count. Every test builds
    /// its own trio, so no coordinator or state is shared between tests.
    /// </summary>
    private static (DesktopTelemetryCoordinator, DesktopTelemetryState, CpuBackend) Pipeline()
    {
        var backend = new CpuBackend();
        var coordinator = new DesktopTelemetryCoordinator(backend);
        var state = new DesktopTelemetryState();
        coordinator.SourceUpdated += reading => state.Accept(reading, Environment.TickCount64);
        return (coordinator, state, backend);
    }

    [Fact]
    public async Task OverviewDemandReadsCpuAndDroppingItPausesTheMetric()
    {
        var (coordinator, state, backend) = Pipeline();
        coordinator.UpdateDemand(TelemetryConsumer.MainWindow,
            new TelemetryDemand(TelemetryFields.Cpu, TimeSpan.FromSeconds(1)));

        // TickAsync only starts the read, and PendingRead awaits it; without that wait the capture
        // could run before the reading arrives.
        await coordinator.TickAsync(Environment.TickCount64, CancellationToken.None);
        await coordinator.PendingRead(TelemetrySource.Cpu);
        var reading = state.Capture(Environment.TickCount64)[WidgetMetric.CpuUsage];
        Assert.Equal(MetricState.Fresh, reading.State);
        Assert.Equal(50.0, reading.Value);

        // A second tick inside the interval does not read again.
        await coordinator.TickAsync(Environment.TickCount64, CancellationToken.None);
        // The second tick falls inside the one-second interval, so the backend count stays at one.
        Assert.Equal(1, backend.Reads);

        // Setting None drops the only demand: the CPU metric is then marked Paused and
        // MinimumInterval is null, as no consumer asks for polling.
        coordinator.UpdateDemand(TelemetryConsumer.MainWindow,
            new TelemetryDemand(TelemetryFields.None, TimeSpan.FromSeconds(1)));
        Assert.Equal(MetricState.Paused, state.Capture(Environment.TickCount64)[WidgetMetric.CpuUsage].State);
        Assert.Null(coordinator.MinimumInterval);
        await coordinator.StopAsync(CancellationToken.None);
    }

    [Fact]
    public async Task EnabledWidgetAsksForItsMetricsShowsThemAndKeepsTheSetting()
    {
        using var dir = new TempDirectory();
        var store = new UiSettingsStore(dir.File("settings.json"));
        var settings = new WidgetSettingsViewModel(store);
        // These calls persist at once; the reopened view model further down reads the same values
        // from the store.
        settings.SetEnabled(true);
        settings.SetMetric(WidgetMetric.CpuUsage, true);
        settings.SetMetric(WidgetMetric.Fps, false);

        var (coordinator, state, _) = Pipeline();
        // Demand is built only because the widget is enabled, visible and in a session; with the
        // CPU metric selected it includes the Cpu field.
        var demand = TelemetryDemandPolicy.ForWidget(settings.Settings, visible: true, sessionAvailable: true);
        Assert.True(demand.Fields.HasFlag(TelemetryFields.Cpu));
        coordinator.UpdateDemand(TelemetryConsumer.Widget, demand);
        await coordinator.TickAsync(Environment.TickCount64, CancellationToken.None);
        await coordinator.PendingRead(TelemetrySource.Cpu);

        var widget = new WidgetViewModel();
        // Rows come only from the selected metrics, so the CPU row is present and Fps, switched
        // off above, has no row.
        widget.Refresh(state, settings.Settings, Environment.TickCount64);
        var cpu = Assert.Single(widget.Rows, row => row.Metric == WidgetMetric.CpuUsage);
        Assert.Equal(MetricState.Fresh, cpu.State);
        Assert.DoesNotContain(widget.Rows, row => row.Metric == WidgetMetric.Fps);

        var reopened = new WidgetSettingsViewModel(store);
        Assert.True(reopened.Enabled);
        Assert.False(reopened.Settings.Metrics.HasFlag(WidgetMetric.Fps));
        // An empty SaveErrorText shows that every save through the store succeeded.
        Assert.Equal(string.Empty, reopened.SaveErrorText);
        await coordinator.StopAsync(CancellationToken.None);
    }
}
