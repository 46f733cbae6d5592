/*
 * Schedules and merges telemetry reads for several consumers. Each consumer's demand is folded per
 * source into the union of requested fields and the shortest interval. An external clock calls
 * TickAsync, which starts at most one backend read per source once its interval has passed.
 * Finished reads publish to SourceUpdated under the shared _gate lock. A per-slot generation
 * counter, bumped on every field change and on stop, makes results from reads started before that
 * change get dropped. StopAsync cancels the reads in progress and waits for them together with the
 * backend release.
 */
using System.Diagnostics;
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Telemetry;

public sealed class DesktopTelemetryCoordinator
{
    /// <summary>
    /// Per-source scheduling state; every field is read and written only while holding _gate.
    /// </summary>
    private sealed class Slot
    {
        public TelemetryFields Fields;
        /// <summary>
        /// A read captures this value when it starts and publishes only if it still matches when
        /// the read finishes.
        /// </summary>
        public long Generation;
        public long? LastStart;
        public TimeSpan Interval = TimeSpan.FromSeconds(2);
        public bool InFlight;
        /// <summary>
        /// Set when Service loses its last field, so TickAsync starts one more read even though
        /// Fields is None.
        /// </summary>
        public bool ReleasePending;
        public CancellationTokenSource? Cancellation;
        public Task? Work;
    }

    private readonly IDesktopTelemetryBackend _backend;
    private readonly object _gate = new();
    private readonly Dictionary<TelemetryConsumer, TelemetryDemand> _demands = [];
    /// <summary>
    /// Holds one slot per enum value, so indexing _slots by any defined source always finds an
    /// entry.
    /// </summary>
    private readonly Dictionary<TelemetrySource, Slot> _slots = Enum.GetValues<TelemetrySource>().ToDictionary(s => s, _ => new Slot());
    private bool _stopped;
    /// <summary>
    /// Shared counter stamped on every published reading, including the Paused and Unavailable
    /// notices sent on demand changes.
    /// </summary>
    private long _sequence;
    private Task? _stopTask;

    public DesktopTelemetryCoordinator(IDesktopTelemetryBackend backend) => _backend = backend;

    public event Action<SourceReading>? SourceUpdated;
    public event Action? DemandChanged;
    public event Action<Exception>? PublicationFailed;

    public TimeSpan? MinimumInterval
    {
        get
        {
            // Returns null when no slot is active or pending release; with slots at 2s and 500ms
            // it returns 500ms.
            lock (_gate) return _slots.Values.Where(s => s.Fields != TelemetryFields.None || s.ReleasePending).Select(s => (TimeSpan?)s.Interval).Min();
        }
    }

    public void UpdateDemand(TelemetryConsumer consumer, TelemetryDemand demand)
    {
        if (demand.Interval <= TimeSpan.Zero || demand.SourceIntervals?.Values.Any(p => p <= TimeSpan.Zero) == true)
            throw new ArgumentOutOfRangeException(nameof(demand));
        lock (_gate)
        {
            if (_stopped) return;
            // Stores a fresh copy of SourceIntervals, so later edits to the caller's dictionary
            // have no effect here.
            _demands[consumer] = demand with { SourceIntervals = demand.SourceIntervals?.ToDictionary(k => k.Key, v => v.Value) };
            foreach (var (source, slot) in _slots)
            {
                // A consumer counts for a source if it wants any of that source's bits; Service
                // combines three fields.
                var active = _demands.Values.Where(d => (d.Fields & FieldsFor(source)) != 0).ToArray();
                var fields = active.Aggregate(TelemetryFields.None, (f, d) => f | (d.Fields & FieldsFor(source)));
                if (fields != slot.Fields)
                {
                    // Cancels and orphans the in-flight read, then publishes Paused if nothing is
                    // wanted any more, or Unavailable until the next read arrives.
                    slot.Generation++;
                    slot.Cancellation?.Cancel();
                    if (source == TelemetrySource.Service && slot.Fields != TelemetryFields.None && fields == TelemetryFields.None) slot.ReleasePending = true;
                    slot.Fields = fields;
                    // Clearing LastStart lets the next tick start a read at once, whatever the
                    // interval.
                    slot.LastStart = null;
                    Publish(new SourceReading(source, ++_sequence, Environment.TickCount64, fields == TelemetryFields.None ? MetricState.Paused : MetricState.Unavailable));
                }
                // For each active consumer, its per-source override is used, else its general
                // interval, and the minimum is kept. For example, A at 1s and B at 3s with a 250ms
                // Cpu override give Cpu 250ms. With no consumers the interval falls back to 2s.
                slot.Interval = active.Length == 0 ? TimeSpan.FromSeconds(2) : active.Min(d => d.SourceIntervals?.GetValueOrDefault(source, d.Interval) ?? d.Interval);
            }
            if (_backend is IDesktopTelemetryBackendControl control)
            {
                var responsiveness = _slots[TelemetrySource.Responsiveness];
                control.SetResponsivenessPeriod(responsiveness.Fields == TelemetryFields.None ? null : responsiveness.Interval);
            }
        }
        // Raised after the lock is released, so handlers run without holding _gate.
        DemandChanged?.Invoke();
    }

    public Task TickAsync(long nowMilliseconds, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (_gate)
        {
            if (_stopped) return Task.CompletedTask;
            foreach (var (source, slot) in _slots)
            {
                // && binds tighter than ||, so a slot is skipped when it is idle and not pending
                // release, or when a read is already running.
                if (slot.Fields == TelemetryFields.None && !slot.ReleasePending || slot.InFlight) continue;
                // With LastStart 1000 and a 2s interval, a tick at 2500 skips (1500 < 2000) and a
                // tick at 3000 starts a read.
                if (slot.LastStart is { } last && nowMilliseconds - last < slot.Interval.TotalMilliseconds) continue;
                slot.LastStart = nowMilliseconds;
                slot.InFlight = true;
                slot.ReleasePending = false;
                // The linked source lets the tick's token, a demand change or a stop each cancel
                // this read.
                slot.Cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                slot.Work = ReadAndPublishAsync(source, slot, slot.Fields, slot.Generation, slot.Cancellation);
            }
        }
        // Reads are not awaited here; PendingRead exposes the running task.
        return Task.CompletedTask;
    }

    public Task PendingRead(TelemetrySource source)
    {
        lock (_gate)
        {
            var slot = _slots[source];
            return _stopped || slot.Fields == TelemetryFields.None ? Task.CompletedTask : slot.Work ?? Task.CompletedTask;
        }
    }

    private async Task ReadAndPublishAsync(TelemetrySource source, Slot slot, TelemetryFields fields, long generation, CancellationTokenSource cancellation)
    {
        SourceReading reading;
        // Cancellation maps to Unavailable and any other failure to Error; the sequence and
        // timestamp are overwritten when the reading is published.
        try { reading = await _backend.ReadAsync(source, fields, cancellation.Token).ConfigureAwait(false); }
        catch (OperationCanceledException) { reading = new SourceReading(source, 0, 0, MetricState.Unavailable); }
        catch (Exception) { reading = new SourceReading(source, 0, 0, MetricState.Error); }
        lock (_gate)
        {
            slot.InFlight = false;
            slot.Cancellation = null;
            // Publishes only if the coordinator is still running, no field change happened since
            // the read started, and nothing cancelled it.
            if (!_stopped && generation == slot.Generation && !cancellation.IsCancellationRequested)
                Publish(reading with { Source = source, Sequence = ++_sequence, ReceivedAtMilliseconds = Environment.TickCount64 });
            cancellation.Dispose();
        }
    }

    private void Publish(SourceReading reading)
    {
        // Each observer is called on its own, so one that throws does not stop the rest; its
        // exception goes to PublicationFailed, and a failing diagnostic handler is only traced.
        var observers = SourceUpdated?.GetInvocationList() ?? [];
        foreach (Action<SourceReading> observer in observers)
        {
            try { observer(reading); }
            catch (Exception ex)
            {
                var diagnostics = PublicationFailed?.GetInvocationList() ?? [];
                foreach (Action<Exception> diagnostic in diagnostics)
                {
                    try { diagnostic(ex); }
                    catch (Exception) { Trace.TraceError("Desktop telemetry diagnostic observer failed."); }
                }
            }
        }
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        Task stop;
        lock (_gate)
        {
            // Later calls reuse the first stop task, so stopping more than once returns the same
            // work.
            if (_stopTask is null)
            {
                _stopped = true;
                foreach (var slot in _slots.Values) { slot.Generation++; slot.Cancellation?.Cancel(); }
                var pending = _slots.Values.Select(s => s.Work).OfType<Task>();
                _stopTask = Task.WhenAll(pending.Append(ReleaseAsync()));
            }
            stop = _stopTask;
        }
        DemandChanged?.Invoke();
        // The caller's token only limits how long this call waits; the stop work itself keeps
        // running.
        return stop.WaitAsync(cancellationToken);
    }

    private async Task ReleaseAsync()
    {
        if (_backend is not IDesktopTelemetryBackendControl control) return;
        // The backend release runs even if clearing the period throws.
        try { control.SetResponsivenessPeriod(null); }
        finally { await control.ReleaseAsync(CancellationToken.None).ConfigureAwait(false); }
    }

    /// <summary>
    /// Any unmapped source gets None, so no demand can ever activate it.
    /// </summary>
    private static TelemetryFields FieldsFor(TelemetrySource source) => source switch
    {
        TelemetrySource.Cpu => TelemetryFields.Cpu,
        TelemetrySource.Gpu => TelemetryFields.Gpu,
        TelemetrySource.Network => TelemetryFields.Network,
        TelemetrySource.Service => TelemetryFields.CpuThermal | TelemetryFields.Frames | TelemetryFields.Memory,
        TelemetrySource.Responsiveness => TelemetryFields.Responsiveness,
        _ => TelemetryFields.None
    };
}
