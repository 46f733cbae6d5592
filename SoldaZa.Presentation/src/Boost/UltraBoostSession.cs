/*
 * Drives the ultra boost toward a desired on/off intent by sending commands through the injected
 * delegate and reconciling the results with pushed observations. SetIntent, Retry and Stop mark
 * work as pending and start one RunAsync loop when none is running. That loop keeps sending until
 * no new request arrived during a send. _revision rises on each intent change and send, and
 * _connectionEpoch on each reconnect, so stale send results and observations are dropped. The loop
 * resumes on the captured context and the fields have no locks.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;

namespace SoldaZa.Presentation.Boost;

public sealed class UltraBoostSession
{
    public static readonly TimeSpan RetryCooldown = TimeSpan.FromSeconds(10);
    public const int MaxAutomaticAttempts = 3;
    private readonly TimeProvider _time;
    private readonly Func<bool, CancellationToken, Task<UltraBoostState>> _send;
    /// <summary>
    /// _observedMismatch means the last observed state disagreed with the intent. _retryable and
    /// _accessRejected record what kind of failure came last. _pending asks the loop for another
    /// send.
    /// </summary>
    private bool _desired, _pending, _stopped, _observedMismatch, _commandFailed, _accessRejected, _retryable;
    private long _revision, _connectionEpoch;
    private ulong _accessRevision;
    private int _automaticAttempts;
    private long? _lastAutomaticAttempt;
    private Task _work = Task.CompletedTask;

    public UltraBoostSession(Func<bool, CancellationToken, Task<UltraBoostState>> send, TimeProvider? timeProvider = null)
    {
        _send = send; _time = timeProvider ?? TimeProvider.System; _retryable = true; State = new();
    }
    public UltraBoostState State { get; private set; }
    public bool HasError { get; private set; }
    public event EventHandler? Changed;
    public event EventHandler<UltraBoostState>? Observed;
    public Task Work => _work;
    public long ObservationVersion => _revision;

    public Task SetIntent(bool desired, ulong accessRevision = 0, bool allowAutomaticRetry = true)
    {
        // After Stop, an intent to turn on is ignored; turning off still goes through.
        if (_stopped && desired) return _work;
        // A changed intent resets the automatic-retry budget and the cooldown, and clears an
        // access rejection.
        if (_desired != desired)
        {
            _desired = desired; _revision++; _automaticAttempts = 0; _lastAutomaticAttempt = null;
            _retryable = true; _accessRejected = false; _pending = true;
        }
        // A new access revision invalidates any in-flight result and clears an access rejection so
        // a later automatic retry may proceed; on its own it does not request a send.
        if (desired && _accessRevision != accessRevision)
        {
            _accessRevision = accessRevision; _revision++;
            if (_accessRejected) { _retryable = true; _accessRejected = false; }
        }
        // A running loop will see _pending and send again, so no second loop is started.
        if (!_work.IsCompleted) return _work;
        if (!_pending)
        {
            // Example: with an attempt at t=0, a call at t=4s is refused and one at t=10s
            // proceeds. After the third attempt no more run until the intent changes or Retry
            // resets the count.
            if (!_stopped && allowAutomaticRetry && _observedMismatch && _retryable && _automaticAttempts < MaxAutomaticAttempts
                && (!desired || CanAutomaticallyApply(State))
                && (_lastAutomaticAttempt is not { } last || _time.GetElapsedTime(last) >= RetryCooldown))
            {
                _automaticAttempts++; _lastAutomaticAttempt = _time.GetTimestamp(); _pending = true;
            }
            else return _work;
        }
        // Asynchronous continuations keep awaiters from running inline inside RunAsync's finally.
        var source = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _work = source.Task;
        _ = RunAsync(source);
        return _work;
    }

    public Task Retry()
    {
        // Retry is refused while access is rejected (a new access revision in SetIntent clears it)
        // or while stopped with the boost wanted on.
        if (_accessRejected || (_stopped && _desired)) return _work;
        _automaticAttempts = 0; _lastAutomaticAttempt = null; _retryable = true; _revision++; _pending = true;
        if (!_work.IsCompleted) return _work;
        var source = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _work = source.Task; _ = RunAsync(source); return _work;
    }

    public Task Stop()
    {
        if (_stopped) return _work;
        _stopped = true;
        // When idle but the last state was on, this forces a send even if _desired is already
        // false, since SetIntent alone would not.
        if (_work.IsCompleted && State.Desired) _pending = true;
        return SetIntent(false);
    }

    private async Task RunAsync(TaskCompletionSource completion)
    {
        try
        {
            while (_pending)
            {
                // The flags are cleared before the await, so a request made during the send sets
                // _pending again and loops.
                _pending = false; _observedMismatch = false;
                var revision = ++_revision;
                var epoch = _connectionEpoch;
                var desired = _desired;
                try
                {
                    // The 5-second send timeout runs on _time, so a substitute TimeProvider
                    // controls it.
                    using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5), _time);
                    var state = await _send(desired, timeout.Token).ConfigureAwait(true);
                    // A result is applied only if nothing changed intent or revision meanwhile,
                    // the connection is the same, and the state is not older than the current one.
                    if (revision == _revision && epoch == _connectionEpoch && state.Revision >= State.Revision)
                    {
                        State = state;
                        _commandFailed = state.Desired != desired;
                        _retryable = true;
                        _accessRejected = false;
                        HasError = _commandFailed;
                        Changed?.Invoke(this, EventArgs.Empty);
                        RaiseObserved(state);
                    }
                }
                catch (Exception ex)
                {
                    if (revision == _revision && epoch == _connectionEpoch)
                    {
                        HasError = true; _commandFailed = true;
                        // Transport, timeout and busy/conflict/unavailable errors allow automatic
                        // retry. Permission and precondition errors instead mark access rejected,
                        // which blocks Retry.
                        _retryable = ex is IOException or TimeoutException or OperationCanceledException
                            || (ex is SoldaZaServiceException { Code: ErrorCode.Busy or ErrorCode.Conflict or ErrorCode.Unavailable });
                        _accessRejected = ex is SoldaZaServiceException { Code: ErrorCode.PermissionDenied or ErrorCode.FailedPrecondition or ErrorCode.Unauthenticated };
                        Changed?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        finally { completion.TrySetResult(); }
    }

    public bool Observe(UltraBoostState state, bool connectionChanged = false, long? observationVersion = null)
    {
        // Callers pass an ObservationVersion read before their read; any send or intent change
        // since then makes the observation stale.
        if (observationVersion is { } observed && observed != _revision) return false;
        // Unless the connection changed, a state that contradicts an in-flight intent, or is older
        // than the current one, is ignored.
        if (!connectionChanged && ((!_work.IsCompleted && state.Desired != _desired) || state.Revision < State.Revision)) return false;
        if (connectionChanged) _connectionEpoch++;
        State = state;
        _observedMismatch = state.Desired != _desired;
        if (!_observedMismatch) _commandFailed = false;
        // Example: a mismatch after one successful retryable attempt leaves HasError false, since
        // a retry may still fix it; the same mismatch after three attempts sets it.
        HasError = _observedMismatch && (_commandFailed || !_retryable || _automaticAttempts >= MaxAutomaticAttempts);
        Changed?.Invoke(this, EventArgs.Empty);
        RaiseObserved(state);
        return true;
    }

    public void ReadFailed(long? observationVersion = null)
    {
        if (observationVersion is { } observed && observed != _revision) return;
        // Clearing the mismatch stops an automatic retry from starting on an unknown state.
        _observedMismatch = false; HasError = true; Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Exceptions from Observed handlers are caught and dropped, so they never leave Observe or the
    /// send loop.
    /// </summary>
    private void RaiseObserved(UltraBoostState state)
    {
        try
        {
            Observed?.Invoke(this, state);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Turning on again automatically is allowed only from a plain off state: no recovery pending,
    /// no reason set, and no game or provider in a non-retryable, timed-out or recovering
    /// condition.
    /// </summary>
    private static bool CanAutomaticallyApply(UltraBoostState state) =>
        state.Phase == UltraBoostPhase.UltraBoostOff && !state.RecoveryPending && state.Reason == UltraBoostReason.UltraReasonNone
            && !state.Games.Any(g => g.Status is UltraGameStatus.UltraGameNonRetryable or UltraGameStatus.UltraGameTimeout
                || g.Reason is UltraBoostReason.UltraReasonNonRetryable or UltraBoostReason.UltraReasonProviderTimeout or UltraBoostReason.UltraReasonRecoveryPending)
            && !state.Providers.Any(p => p.RecoveryPending);
}
