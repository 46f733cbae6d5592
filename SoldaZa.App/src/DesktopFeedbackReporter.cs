using System.Windows.Threading;
using SoldaZa.Presentation.Feedback;

namespace SoldaZa.App;

/// <summary>
/// Turns desktop-side failures into automatic feedback reports of the signed-in account. Queued
/// failures may come from any thread (pipe faults, telemetry pump) and are recorded on the UI
/// dispatcher, where the feedback coordinator lives; a fatal report is recorded at once on the
/// calling thread, because the process may end right after the crash handler returns.
/// </summary>
internal sealed class DesktopFeedbackReporter
{
    private readonly Dispatcher _dispatcher;
    private readonly FeedbackCoordinator _coordinator;
    private readonly TimeProvider _time;

    public DesktopFeedbackReporter(Dispatcher dispatcher, FeedbackCoordinator coordinator, TimeProvider? time = null)
    {
        _dispatcher = dispatcher;
        _coordinator = coordinator;
        _time = time ?? TimeProvider.System;
    }

    /// <summary>Called from the crash handlers: never throws, whatever the coordinator does.</summary>
    public void PersistFatal()
    {
        try
        {
            _coordinator.RecordAutomatic(FeedbackEventCode.UiUnhandledError, FeedbackComponent.Desktop, _time.GetUtcNow());
        }
        catch (Exception)
        {
        }
    }

    public void Queue(FeedbackEventCode code, FeedbackComponent component, FeedbackDiagnosticCode? diagnostic = null)
        => Post(code, component, diagnostic, null);

    /// <summary>
    /// For failures of a command that began under <paramref name="scope"/>: the coordinator drops
    /// the report when that context is no longer current.
    /// </summary>
    public void QueueScoped(FeedbackDiagnosticScope? scope, FeedbackEventCode code, FeedbackComponent component,
        FeedbackDiagnosticCode? diagnostic)
    {
        // A command that started with automatic feedback off captured no scope: nothing to report.
        if (scope is null) return;
        Post(code, component, diagnostic, scope);
    }

    private void Post(FeedbackEventCode code, FeedbackComponent component, FeedbackDiagnosticCode? diagnostic,
        FeedbackDiagnosticScope? scope)
    {
        // The time is taken when the failure is seen, not when the dispatcher gets to it.
        var at = _time.GetUtcNow();
        if (_dispatcher.HasShutdownStarted) return;
        _dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
        {
            try { _coordinator.RecordAutomatic(code, component, at, diagnostic, scope); }
            catch (ArgumentOutOfRangeException) { }
        }));
    }
}
