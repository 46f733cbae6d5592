using System.Windows.Threading;
using SoldaZa.Presentation.Telemetry;

namespace SoldaZa.App.Telemetry;

/// <summary>
/// Drives the telemetry coordinator from one dispatcher timer. The timer runs at the fastest
/// demanded source interval (the coordinator itself skips sources that are not due) and stops
/// while nothing is demanded and the widget does not publish, so an idle shell wakes no thread.
/// Each tick also raises <see cref="Tick"/> while widget publication is on.
/// </summary>
internal sealed class DesktopTelemetryPump
{
    /// <summary>The widget's own publish pace when no source sets a faster one.</summary>
    private static readonly TimeSpan WidgetInterval = TimeSpan.FromSeconds(2);

    private readonly DesktopTelemetryCoordinator _coordinator;
    private readonly Dispatcher _dispatcher;
    private readonly DispatcherTimer _timer;
    private readonly CancellationTokenSource _lifetime = new();
    private bool _widgetPublication;
    private bool _stopped;
    private Task? _stopTask;

    public DesktopTelemetryPump(DesktopTelemetryCoordinator coordinator, Dispatcher dispatcher)
    {
        _coordinator = coordinator;
        _dispatcher = dispatcher;
        _timer = new DispatcherTimer(DispatcherPriority.Background, dispatcher);
        _timer.Tick += OnTimerTick;
        _coordinator.DemandChanged += OnDemandChanged;
        _coordinator.PublicationFailed += OnPublicationFailed;
        Reschedule();
    }

    /// <summary>Raised on the dispatcher with Environment.TickCount64 while widget publication is on.</summary>
    public event Action<long>? Tick;

    /// <summary>A tick or a reading observer failed; the pump keeps running.</summary>
    public event Action<Exception>? Failed;

    public void SetWidgetPublicationEnabled(bool enabled)
    {
        if (_stopped || _widgetPublication == enabled) return;
        _widgetPublication = enabled;
        Reschedule();
    }

    /// <summary>
    /// Stops the timer and the coordinator (which releases the backend). Repeated calls share one
    /// stop; the token only bounds the caller's wait.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        if (_stopTask is null)
        {
            _stopped = true;
            _timer.Stop();
            _timer.Tick -= OnTimerTick;
            _coordinator.DemandChanged -= OnDemandChanged;
            _coordinator.PublicationFailed -= OnPublicationFailed;
            _lifetime.Cancel();
            _stopTask = _coordinator.StopAsync(CancellationToken.None);
        }
        return _stopTask.WaitAsync(cancellationToken);
    }

    private void OnTimerTick(object? sender, EventArgs e)
    {
        if (_stopped) return;
        var now = Environment.TickCount64;
        try
        {
            _ = _coordinator.TickAsync(now, _lifetime.Token);
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested)
        {
            return;
        }
        catch (Exception error)
        {
            Failed?.Invoke(error);
        }
        if (_widgetPublication)
        {
            try { Tick?.Invoke(now); }
            catch (Exception error) { Failed?.Invoke(error); }
        }
    }

    /// <summary>Demand may change from any thread; the timer is only touched on its dispatcher.</summary>
    private void OnDemandChanged()
    {
        if (_dispatcher.CheckAccess()) Reschedule();
        else if (!_dispatcher.HasShutdownStarted) _dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Reschedule));
    }

    private void OnPublicationFailed(Exception error)
    {
        if (_dispatcher.CheckAccess()) Failed?.Invoke(error);
        else if (!_dispatcher.HasShutdownStarted) _dispatcher.BeginInvoke(new Action(() => Failed?.Invoke(error)));
    }

    private void Reschedule()
    {
        if (_stopped) return;
        var interval = _coordinator.MinimumInterval;
        if (_widgetPublication && (interval is null || interval > WidgetInterval)) interval = WidgetInterval;
        if (interval is not { } period)
        {
            _timer.Stop();
            return;
        }
        if (_timer.Interval != period) _timer.Interval = period;
        if (!_timer.IsEnabled)
        {
            _timer.Start();
            // The first reading of a new demand is not held back a whole interval.
            OnTimerTick(_timer, EventArgs.Empty);
        }
    }
}
