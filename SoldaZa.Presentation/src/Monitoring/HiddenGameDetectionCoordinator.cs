/*
 * Each window-switch signal goes into a one-slot channel that drops the older item, so a burst of
 * signals leaves a single pending wake-up. A single worker, started in the constructor, reads that
 * channel and runs VerifyAndBindAsync under a per-attempt token linked to the lifetime and capped
 * at DiscoveryTimeout. That method polls the observer and calls bind once a process qualifies.
 * Signal and CancelPending bump a generation counter under the gate lock, and Complete drops any
 * outcome from an attempt whose generation is stale. DisposeAsync cancels everything, completes
 * the channel and awaits the worker.
 */
using System.Threading.Channels;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Owns at most one polling loop for the current window switch. Signals coalesce while idle, and a new signal
/// cancels the active observation.
/// </summary>
public sealed class HiddenGameDetectionCoordinator : IAsyncDisposable
{
    /// <summary>
    /// Covers one whole attempt, delays included; when it fires mid-poll the attempt is reported as
    /// Exhausted.
    /// </summary>
    public static readonly TimeSpan DiscoveryTimeout = TimeSpan.FromSeconds(15);

    /// <summary>
    /// With the default one-second recheck delay, nine probes are separated by eight delays of one
    /// second each.
    /// </summary>
    public const int MaxObservations = 9;

    private readonly Func<CancellationToken, Task<HiddenGameProbe>> _observe;
    private readonly Func<GameObservation, CancellationToken, Task> _bind;
    private readonly TimeSpan _recheckDelay;
    private readonly Channel<bool> _signals;
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Guards _attempt, _generation, _enabled, _disposed and channel drains, so cancel-and-requeue
    /// steps cannot interleave with the worker starting an attempt.
    /// </summary>
    private readonly object _gate = new();
    private CancellationTokenSource? _attempt;
    private readonly Task _worker;
    private bool _disposed;
    private bool _enabled;
    // Last-write diagnostics for the UI-observable detection state.
    private string _lastFailure = string.Empty;

    /// <summary>
    /// Holds a HiddenGameDetectionResult as an int so Volatile can publish it.
    /// </summary>
    private int _lastResult;

    /// <summary>Last-write publication for diagnostic views; no lock, event, or property recursion.</summary>
    public string LastFailure => Volatile.Read(ref _lastFailure);

    /// <summary>Last observed detection outcome, also observable without taking the private attempt lock.</summary>
    public HiddenGameDetectionResult LastResult => (HiddenGameDetectionResult)Volatile.Read(ref _lastResult);

    /// <summary>
    /// An attempt captures this value when it starts; once Signal or CancelPending has moved it on,
    /// that attempt's result and failure text are ignored.
    /// </summary>
    private long _generation;

    public void SetEnabled(bool enabled)
    {
        lock (_gate)
        {
            // Setting the current value again does nothing, so enabling twice does not restart an
            // attempt already in flight.
            if (_disposed || _enabled == enabled)
                return;
            _enabled = enabled;
            if (enabled)
                Signal();
            else
                CancelPending();
        }
    }

    public HiddenGameDetectionCoordinator(
        Func<CancellationToken, Task<GameObservation?>> observe,
        Func<GameObservation, CancellationToken, Task> bind,
        TimeSpan? recheckDelay = null)
        : this(
            async cancellationToken =>
            {
                // A null observation becomes Pending, which VerifyAndBindAsync treats as retry
                // rather than NoWork.
                GameObservation? observation = await observe(cancellationToken).ConfigureAwait(false);
                return observation is null ? HiddenGameProbe.Pending : HiddenGameProbe.Candidate(observation);
            },
            bind,
            recheckDelay) { }

    public HiddenGameDetectionCoordinator(
        Func<CancellationToken, Task<HiddenGameProbe>> observe,
        Func<GameObservation, CancellationToken, Task> bind,
        TimeSpan? recheckDelay = null)
    {
        _observe = observe;
        _bind = bind;
        _recheckDelay = recheckDelay ?? TimeSpan.FromSeconds(1);
        // With capacity one and DropOldest, TryWrite on the open channel always succeeds, and many
        // signals before a read collapse into one item.
        _signals = Channel.CreateBounded<bool>(new BoundedChannelOptions(1)
        {
            SingleReader = true,
            SingleWriter = false,
            FullMode = BoundedChannelFullMode.DropOldest,
            AllowSynchronousContinuations = false,
        });
        _worker = RunAsync();
    }

    public void Signal()
    {
        lock (_gate)
        {
            if (_disposed)
                return;
            _generation++;
            // The cancelled attempt's outcome is discarded by Complete because the generation has
            // already moved on, so LastResult stays Signaled until the next attempt finishes.
            _attempt?.Cancel();
            Volatile.Write(ref _lastResult, (int)HiddenGameDetectionResult.Signaled);
            _signals.Writer.TryWrite(true);
        }
    }

    public void CancelPending()
    {
        lock (_gate)
        {
            _generation++;
            _attempt?.Cancel();
            // Draining the queued item keeps the worker from starting another attempt after this
            // cancellation.
            while (_signals.Reader.TryRead(out _)) { }
            Volatile.Write(ref _lastResult, (int)HiddenGameDetectionResult.NoPendingWork);
        }
    }

    private async Task RunAsync()
    {
        try
        {
            while (await _signals.Reader.WaitToReadAsync(_lifetime.Token).ConfigureAwait(false))
            {
                CancellationTokenSource attempt;
                long generation;
                lock (_gate)
                {
                    // CancelPending may have drained the item after WaitToReadAsync returned, so
                    // this wake-up is skipped instead of starting an attempt.
                    if (!_signals.Reader.TryRead(out _))
                        continue;
                    generation = _generation;
                    attempt = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
                    attempt.CancelAfter(DiscoveryTimeout);
                    _attempt = attempt;
                    while (_signals.Reader.TryRead(out _)) { }
                }

                try
                {
                    HiddenGameDetectionResult result = await VerifyAndBindAsync(attempt.Token).ConfigureAwait(false);
                    // A token cancelled by the time the method returns, such as a timeout, still
                    // reports Exhausted rather than the returned result.
                    Complete(generation, attempt.IsCancellationRequested ? HiddenGameDetectionResult.Exhausted : result);
                }
                catch (OperationCanceledException) when (attempt.IsCancellationRequested)
                {
                    // Reached on timeout and on cancellation by Signal, CancelPending or disposal;
                    // in the last three cases Complete discards the result.
                    Complete(generation, HiddenGameDetectionResult.Exhausted);
                }
                catch (Exception exception)
                {
                    lock (_gate)
                    {
                        // Only the current attempt records its failure; the text holds the
                        // exception type and throwing member, not the message.
                        if (generation == _generation)
                            Volatile.Write(ref _lastFailure,
                                $"{exception.GetType().Name}: {exception.TargetSite?.DeclaringType?.FullName}.{exception.TargetSite?.Name}");
                    }
                    Complete(generation, HiddenGameDetectionResult.Failed);
                }
                finally
                {
                    // _attempt is cleared under the lock before Dispose, so Signal and
                    // CancelPending never cancel a disposed source.
                    lock (_gate)
                        if (ReferenceEquals(_attempt, attempt))
                            _attempt = null;
                    attempt.Dispose();
                }
            }
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
    }
    /// <summary>
    /// Writes only while not disposed and the generation is unchanged, so a stale attempt cannot
    /// overwrite Signaled or NoPendingWork.
    /// </summary>
    private void Complete(long generation, HiddenGameDetectionResult result)
    {
        lock (_gate)
            if (!_disposed && generation == _generation)
                Volatile.Write(ref _lastResult, (int)result);
    }

    /// <summary>
    /// The first probe runs at once and later ones after the recheck delay. A missing pid, start
    /// time or image path resets the covering streak and keeps polling. The first valid identity is
    /// pinned, and any later pid or start-time change returns IdentityChanged. A known game binds
    /// at once, while a game-library path needs CoversScreen true on three consecutive valid
    /// probes. For example, covering, covering, not covering, then three covering probes binds on
    /// the sixth probe. After nine probes without a decision the result is Exhausted.
    /// </summary>
    private async Task<HiddenGameDetectionResult> VerifyAndBindAsync(CancellationToken cancellationToken)
    {
        GameObservation? first = null;
        var coveringStreak = 0;
        for (var attempt = 0; attempt < MaxObservations; attempt++)
        {
            if (attempt > 0)
                await Task.Delay(_recheckDelay, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();

            HiddenGameProbe probe = await _observe(cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            GameObservation? observation = probe.Observation;
            if (observation is null && !probe.ShouldRetry)
                return HiddenGameDetectionResult.NoWork;
            if (observation is null || observation.Pid == 0 || observation.StartTime <= 0)
            {
                coveringStreak = 0;
                continue;
            }

            first ??= observation;
            if (observation.Pid != first.Pid || observation.StartTime != first.StartTime)
                return HiddenGameDetectionResult.IdentityChanged;
            if (GameDetectionPolicy.IsKnownNonGame(observation.Name))
                return HiddenGameDetectionResult.Rejected;
            if (observation.IsKnownGame)
            {
                await _bind(observation, cancellationToken).ConfigureAwait(false);
                return HiddenGameDetectionResult.BindingAttempted;
            }
            if (string.IsNullOrWhiteSpace(observation.ImagePath))
            {
                coveringStreak = 0;
                continue;
            }
            if (!GameDetectionPolicy.IsGameLibraryPath(observation.ImagePath))
                return HiddenGameDetectionResult.Rejected;

            // False or null coverage resets the streak, so only consecutive covering probes count.
            coveringStreak = observation.CoversScreen is true ? coveringStreak + 1 : 0;
            if (coveringStreak >= 3)
            {
                await _bind(observation, cancellationToken).ConfigureAwait(false);
                return HiddenGameDetectionResult.BindingAttempted;
            }
        }
        return HiddenGameDetectionResult.Exhausted;
    }

    /// <summary>
    /// Setting _disposed first turns Signal and Complete into no-ops. Completing the channel and
    /// cancelling the lifetime ends the worker loop. The lifetime source is disposed only after the
    /// worker ends, because attempt tokens are linked to it.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        lock (_gate)
        {
            if (_disposed)
                return;
            _disposed = true;
            _attempt?.Cancel();
            _signals.Writer.TryComplete();
            _lifetime.Cancel();
        }
        await _worker.ConfigureAwait(false);
        _lifetime.Dispose();
    }
}
