/*
 * Runs a single-flight polling loop against the diagnostics gateway. PulseAsync starts at most one
 * RunAsync at a time, and each run turns service consent on or off to match the coordinator, reads
 * one page after the last seen sequence and forwards mapped records. Two counters detect stale
 * work: _epoch changes when the wish or the consent owner changes, and the gateway's connection
 * generation changes on reconnect, and results are dropped when either has moved. When a post
 * callback is given, a timer posts alarms through it and Rearm schedules the next pulse from
 * _retryAt. State is unsynchronized, and the ConfigureAwait(true) awaits resume on the captured
 * context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using V1 = SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Feedback;

/// <summary>
/// Reads native diagnostic records from the service in bounded pages while automatic
/// feedback is enabled and the user is signed in, and forwards them to the coordinator.
/// Stopping disables capture at the service before it completes.
/// </summary>
public sealed class NativeFeedbackBridge : IDisposable
{
    /// <summary>
    /// Wait after a partial page and after the service declines consent.
    /// </summary>
    internal static readonly TimeSpan ReadInterval = TimeSpan.FromSeconds(30);
    /// Minimum delay before the next read, used after the service returned a full page.
    internal static readonly TimeSpan DrainGap = TimeSpan.FromSeconds(1);
    /// <summary>
    /// Records requested per read; a reply with more than this is treated as invalid.
    /// </summary>
    private const uint PageSize = 32u;

    private readonly IFeedbackDiagnosticsGateway _gateway;
    private readonly FeedbackCoordinator _coordinator;
    private readonly TimeProvider _time;
    private readonly System.Threading.ITimer? _alarm;
    private CancellationTokenSource _cancel = new();
    /// <summary>
    /// _enabled is the last known consent state at the service, _desired is automatic feedback
    /// enabled while signed in, and _busy marks a running RunAsync.
    /// </summary>
    private bool _enabled, _disposed, _busy, _desired;
    /// <summary>
    /// _generation is the last seen connection generation (-1 before any), _epoch counts wish or
    /// owner changes, and _unsupported holds the generation on which the service rejected the
    /// protocol (-1 for none).
    /// </summary>
    private long _generation = -1, _epoch, _unsupported = -1;
    /// <summary>
    /// Empty means consent must be requested again before reading.
    /// </summary>
    private string _instance = string.Empty;
    private string? _owner;
    private ulong _sequence;
    private DateTimeOffset _retryAt;

    public Task ActiveWork { get; private set; } = Task.CompletedTask;

    public NativeFeedbackBridge(IFeedbackDiagnosticsGateway gateway,
        FeedbackCoordinator coordinator, TimeProvider? time = null, Action<Action>? post = null)
    {
        _gateway = gateway;
        _coordinator = coordinator;
        _time = time ?? TimeProvider.System;
        if (post is not null)
        {
            // The timer starts disarmed, and each tick posts OnAlarm through the caller's callback
            // instead of running it on the timer's callback thread.
            _alarm = _time.CreateTimer(_ => post(OnAlarm), null,
                System.Threading.Timeout.InfiniteTimeSpan, System.Threading.Timeout.InfiniteTimeSpan);
        }
        coordinator.Changed += OnChanged;
        // Records the initial wish and owner, so only later real changes count.
        Synchronize();
    }

    private void OnChanged(object? sender, EventArgs args)
    {
        if (_disposed) return;
        if (Synchronize()) _ = PulseAsync();
    }

    private bool Synchronize()
    {
        var desired = _coordinator.AutomaticEnabled && _coordinator.IsSignedIn;
        var owner = _coordinator.CurrentConsentKey;
        // For example, when the user signs out, desired goes from true to false, the epoch
        // increments, the in-flight request is cancelled and the retry time is cleared, so the
        // next pulse can send consent-off at once.
        if (desired == _desired && owner == _owner) return false;
        _desired = desired;
        _owner = owner;
        _epoch++;
        _instance = string.Empty;
        // Cancelling before disposing stops any request still using the old token, and the new
        // source serves the next run.
        _cancel.Cancel();
        _cancel.Dispose();
        _cancel = new();
        _retryAt = default;
        return true;
    }

    public Task PulseAsync()
    {
        if (_disposed || !_gateway.IsConnected) return Task.CompletedTask;
        Synchronize();
        // A second caller receives the running task instead of starting another.
        if (_busy) return ActiveWork;
        // After a reconnect the service's consent and sequence cannot be assumed, so local reading
        // state restarts from zero.
        if (_generation != _gateway.ConnectionGeneration)
        {
            _generation = _gateway.ConnectionGeneration;
            _enabled = false;
            _instance = string.Empty;
            _sequence = 0;
            _retryAt = default;
        }
        // Nothing runs when this connection is marked unsupported, when there is neither reading
        // wanted nor consent to close, or before the retry time.
        if (_unsupported == _generation || (!_desired && !_enabled) || _retryAt > _time.GetUtcNow())
            return Task.CompletedTask;
        _busy = true;
        return ActiveWork = RunAsync(_epoch, _generation, _cancel.Token);
    }

    private async Task RunAsync(long epoch, long generation, CancellationToken token)
    {
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(token);
        // Each request is bounded so that one message cannot occupy the pipe.
        try
        {
            // This single deadline covers every request in the run, because the linked source is
            // set once.
            linked.CancelAfter(TimeSpan.FromSeconds(3));
            // Consent is closed when it is no longer wanted, or when an epoch change cleared the
            // instance id, so a new owner starts under fresh consent.
            if (_enabled && (!_desired || _instance.Length == 0))
            {
                await _gateway.SetConsentAsync(false, linked.Token).ConfigureAwait(true);
                _enabled = false;
                _sequence = 0;
                _instance = string.Empty;
            }
            if (!Current(epoch, generation, token) || !_desired) return;
            if (!_enabled)
            {
                var consent = await _gateway.SetConsentAsync(true, linked.Token).ConfigureAwait(true);
                _enabled = consent.Enabled;
                if (!Current(epoch, generation, token)) return;
                // A consent reply whose id is not a hyphenated GUID fails the run, which then
                // retries after 30 seconds.
                if (!Guid.TryParseExact(consent.ServiceInstanceId, "D", out var serviceId))
                    throw new FeedbackException(FeedbackFailure.InvalidResponse);
                _instance = consent.ServiceInstanceId;
                _sequence = 0;
                // When the service declines, it is asked again only after a full read interval.
                if (!_enabled)
                {
                    _retryAt = _time.GetUtcNow() + ReadInterval;
                    return;
                }
            }
            var result = await _gateway.ReadAsync(_instance, _sequence, PageSize, linked.Token).ConfigureAwait(true);
            if (!Current(epoch, generation, token) || !_desired) return;
            // A different instance id from the read means the service restarted, so consent is
            // requested again on a later pulse.
            if (result.ServiceInstanceId != _instance)
            {
                _enabled = false;
                _instance = string.Empty;
                _sequence = 0;
                return;
            }
            // For example, 33 records for a limit of 32, or a LastSequence below the requested
            // one, is rejected.
            if (result.Events.Count > PageSize || result.LastSequence < _sequence)
                throw new FeedbackException(FeedbackFailure.InvalidResponse);
            foreach (var record in result.Events)
            {
                // Only NativeWarning with Warning severity and NativeError with Error severity
                // map. Other codes, mismatched severities and unknown components are skipped.
                var code = record.EventCode switch
                {
                    V1.FeedbackEventCode.NativeWarning when record.Severity == V1.FeedbackSeverity.Warning => FeedbackEventCode.NativeWarning,
                    V1.FeedbackEventCode.NativeError when record.Severity == V1.FeedbackSeverity.Error => FeedbackEventCode.NativeError,
                    _ => (FeedbackEventCode?)null
                };
                var component = record.Component switch
                {
                    V1.FeedbackComponent.Service => FeedbackComponent.Service,
                    V1.FeedbackComponent.Ipc => FeedbackComponent.Ipc,
                    V1.FeedbackComponent.Updater => FeedbackComponent.Updater,
                    V1.FeedbackComponent.Licensing => FeedbackComponent.Licensing,
                    V1.FeedbackComponent.Telemetry => FeedbackComponent.Telemetry,
                    _ => (FeedbackComponent?)null
                };
                if (code is { } recordCode && component is { } recordComponent)
                {
                    try
                    {
                        _coordinator.RecordAutomatic(recordCode, recordComponent,
                            DateTimeOffset.FromUnixTimeMilliseconds(record.OccurredAtMs));
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // Guard one malformed persisted record; never drop the whole page.
                    }
                }
            }
            _sequence = result.LastSequence;
            // A full page may hide an unread tail: read again after a short gap.
            _retryAt = _time.GetUtcNow()
                + (result.Events.Count == PageSize ? DrainGap : ReadInterval);
        }
        catch (SoldaZaServiceException error) when (
            error.Code is ErrorCode.ProtocolMismatch or ErrorCode.Unsupported)
        {
            // No retry time is set, so this connection stays idle until its generation changes.
            _unsupported = generation;
        }
        catch (Exception)
        {
            // Any other failure, including timeout or cancellation, waits 30 seconds unless the
            // block below resets the time for a newer epoch.
            _retryAt = _time.GetUtcNow().AddSeconds(30);
        }
        finally
        {
            _busy = false;
            // If the wish or owner changed during the run, a new run starts at once for the new
            // epoch, ignoring the retry time.
            if (!_disposed && epoch != _epoch)
            {
                _instance = string.Empty;
                _retryAt = default;
                _ = PulseAsync();
            }
            // If that restart is running, its own completion re-arms the alarm; otherwise the
            // alarm is armed here.
            if (!_busy) Rearm();
        }
    }

    private void OnAlarm()
    {
        if (_disposed) return;
        // A pulse that starts running re-arms the alarm itself when it completes.
        _ = PulseAsync();
        // When the pulse did not start a run, the alarm is armed for the next retry time.
        if (!_busy) Rearm();
    }

    private void Rearm()
    {
        if (_alarm is null || _disposed) return;
        // The alarm is switched off while busy, disconnected, unsupported or with nothing to do,
        // and then only a change event or an outside PulseAsync resumes work.
        var armed = !_busy && _gateway.IsConnected && _unsupported != _generation
            && (_desired || _enabled);
        // A past or default _retryAt gives a negative delay, which becomes the one-second minimum.
        var delay = _retryAt - _time.GetUtcNow();
        // Never re-read sooner than the drain gap.
        _alarm.Change(
            armed ? (delay > DrainGap ? delay : DrainGap) : System.Threading.Timeout.InfiniteTimeSpan,
            System.Threading.Timeout.InfiniteTimeSpan);
    }

    private bool Current(long epoch, long generation, CancellationToken token)
        => !_disposed && !token.IsCancellationRequested && epoch == _epoch
           && generation == _gateway.ConnectionGeneration;

    /// <summary>Dispose, await the bounded final pulse, then close remaining consent.</summary>
    public async Task StopAsync()
    {
        // Disposing first cancels the in-flight run and blocks new pulses, so ActiveWork ends
        // quickly.
        Dispose();
        try
        {
            await ActiveWork.WaitAsync(TimeSpan.FromSeconds(3)).ConfigureAwait(true);
            // If waiting for the run times out, this step is skipped, and every exception is
            // swallowed so stopping does not throw.
            if (_gateway.IsConnected && _enabled)
            {
                using var closing = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                await _gateway.SetConsentAsync(false, closing.Token).ConfigureAwait(true);
            }
        }
        catch (Exception)
        {
        }
    }

    public void Dispose()
    {
        // A second call does nothing, and disposing alone never closes consent at the service.
        if (_disposed) return;
        _disposed = true;
        _alarm?.Dispose();
        _coordinator.Changed -= OnChanged;
        _cancel.Cancel();
        _cancel.Dispose();
    }
}
