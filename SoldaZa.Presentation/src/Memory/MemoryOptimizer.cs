/*
 * Coordinates one memory-optimization cycle at a time across a Windows provider and a browser
 * provider, and keeps the last result as a status record. RunCycle takes a non-waiting gate and
 * checks that the captured context is still current. It then reads a measurement, feeds it to
 * MemoryPressurePolicy, asks the browser to discard and Windows to optimize, and records a
 * reason-coded status. Automatic cycles run under a ten-second budget and need the game in the
 * foreground and confirmed pressure. They alternate a browser-first cycle with a Windows trim
 * cycle. Stop calls cancel the running cycle, wait for the gate and undo provider effects.
 */
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Memory;

public sealed class MemoryOptimizer : IMemoryOptimizer
{
    private IWindowsMemoryOptimizer windows;
    private IBrowserMemoryOptimizer browser;
    /// <summary>
    /// Admits one cycle or stop at a time: RunCycle tries it without waiting and returns the
    /// existing status if busy, while StopAsync waits for it.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Linked token source of the cycle in progress, null between cycles; it is written and
    /// cancelled only under _cancellationLock so stop calls can reach it.
    /// </summary>
    private CancellationTokenSource? _flight;
    /// <summary>
    /// True when the current flight came from an automatic trigger, which lets
    /// StopAutomaticOptimization leave manual cycles running.
    /// </summary>
    private bool _automaticFlight;
    private readonly object _cancellationLock = new();
    private MemoryOptimizationStatus _status = new("IDLE", null, null, null, null);
    /// <summary>
    /// Process id plus start time of the last seen game, so a reused pid with a new start time
    /// counts as a different game.
    /// </summary>
    private (uint Pid, long StartTicks)? _game;
    private readonly TimeProvider _time;
    private readonly MemoryPressurePolicy _pressure;
    /// <summary>
    /// _hasEffects means provider changes may still need undoing; _browserTurn means the previous
    /// automatic cycle ran the browser discard first.
    /// </summary>
    private bool _hasEffects, _browserTurn;
    private long _lastAutomaticTick;
    internal static readonly TimeSpan AutomaticCycleBudget = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Pid and start-time pairs already trimmed by automatic cycles for this game, skipped as later
    /// targets and capped at 256 entries.
    /// </summary>
    private readonly HashSet<(uint,long)> _trimmed = [];
    /// <summary>
    /// Null until the first reading, then whether the Windows provider returned a Before
    /// measurement.
    /// </summary>
    private bool? _windowsAvailable;

    public MemoryOptimizer(IWindowsMemoryOptimizer windows, IBrowserMemoryOptimizer browser,
        TimeProvider? timeProvider = null)
    {
        this.windows = windows; this.browser = browser;
        _time = timeProvider ?? TimeProvider.System;
        _pressure = new(timeProvider);
    }

    /// <summary>
    /// Overlays live provider availability and the current pressure flags onto the last recorded
    /// status without running a cycle.
    /// </summary>
    public MemoryOptimizationStatus GetMemoryOptimizationStatus()
        => _status with { WindowsAvailable = _windowsAvailable, BrowserAvailable = browser.IsConnected, PhysicalPressure = _pressure.PhysicalPressure, CommitPressure = _pressure.CommitPressure };

    public async Task<MemoryOptimizationStatus> OptimizeMemory(MemoryScope scope, MemoryTrigger trigger, MemoryContext context, CancellationToken token)
        => await RunCycle(scope, trigger, context, token).ConfigureAwait(false) with
        {
            WindowsAvailable = _windowsAvailable,
            BrowserAvailable = browser.IsConnected,
            PhysicalPressure = _pressure.PhysicalPressure,
            CommitPressure = _pressure.CommitPressure
        };

    private async Task<MemoryOptimizationStatus> RunCycle(
        MemoryScope scope,
        MemoryTrigger trigger,
        MemoryContext context,
        CancellationToken token)
    {
        bool automatic;
        // Zero timeout: an overlapping call does not queue but gets the last status back.
        if (!await _gate.WaitAsync(0, token).ConfigureAwait(false)) return _status;
        using CancellationTokenSource? budget = trigger == MemoryTrigger.Automatic
            ? new CancellationTokenSource(AutomaticCycleBudget, _time) : null;
        using CancellationTokenSource flight = budget is null ? CancellationTokenSource.CreateLinkedTokenSource(token)
            : CancellationTokenSource.CreateLinkedTokenSource(token, budget.Token);
        // Set under the lock so a concurrent stop sees either no flight or the complete one.
        lock (_cancellationLock)
        {
            _flight = flight;
            _automaticFlight = trigger == MemoryTrigger.Automatic;
        }
        try
        {
            automatic = trigger == MemoryTrigger.Automatic;
            (uint,long)? game = context.Game is null ? null : (context.Game.Pid, context.Game.ProcessStartTime);
            // A different game, or none, discards trim history, pressure samples and the browser
            // alternation.
            if (_game != game)
            {
                _game = game;
                _trimmed.Clear();
                _pressure.Reset();
                _browserTurn = false;
            }

            // Automatic cycles also need a game that equals the foreground process; otherwise any
            // outstanding effects are undone first.
            if (!Current(context) || (automatic && (context.Game is null || !context.Game.Equals(context.Foreground))))
            {
                if (_hasEffects || _browserTurn) await StopProviders(context.Owner, flight.Token).ConfigureAwait(false);
                _pressure.Reset(); _browserTurn = false;
                return _status = new("CONTEXT_UNAVAILABLE", null, null, null, null);
            }

            // Automatic cycles less than five seconds apart return the previous status; the
            // timestamp is taken only after the context checks pass.
            if (automatic && _lastAutomaticTick != 0 && _time.GetElapsedTime(_lastAutomaticTick) < TimeSpan.FromSeconds(5))
                return _status;
            if (automatic) _lastAutomaticTick = _time.GetTimestamp();

            MemoryOptimizationResult reading;
            try
            {
                reading = await windows.ReadAsync(flight.Token).ConfigureAwait(false);
                _windowsAvailable = reading.Before is not null;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _windowsAvailable = false;
                // A failed read ends an automatic cycle, but a manual cycle goes on without a
                // Before measurement.
                if (automatic)
                {
                    if (_hasEffects) await StopProviders(context.Owner, flight.Token).ConfigureAwait(false);
                    return _status = new("MEASUREMENT_UNAVAILABLE", null, null, null, null);
                }
                reading = new() { ReasonCode = "MEASUREMENT_UNAVAILABLE" };
            }
            MemoryMeasurement? before = reading.Before;
            _pressure.Observe(before, _time.GetTimestamp());
            if (automatic)
            {
                // Automatic work needs a valid measurement and pressure confirmed by the policy;
                // otherwise effects are stopped and the status reads NO_PRESSURE,
                // MEASUREMENT_UNAVAILABLE, or RESTORE_PENDING if the stop failed.
                if (before is null || !_pressure.AnyPressure)
                {
                    bool stopped = !_hasEffects || await StopProviders(context.Owner, flight.Token).ConfigureAwait(false);
                    _browserTurn = false;
                    return _status = new(stopped ? before is null ? "MEASUREMENT_UNAVAILABLE" : "NO_PRESSURE" : "RESTORE_PENDING", null, null, before, null);
                }
            }
            if (!Current(context))
            {
                await StopProviders(context.Owner, flight.Token).ConfigureAwait(false);
                return _status = new("CONTEXT_CHANGED", null, null, before, null);
            }
            BrowserMemoryResult? browserResult = null;
            MemoryOptimizationResult? windowsResult = null;
            bool browserScope = scope is MemoryScope.Browser or MemoryScope.All;
            bool windowsScope = scope is MemoryScope.Windows or MemoryScope.All;
            // Example: under pressure with a connected browser, cycle one discards, disallows
            // trimming and reports WAITING_NEXT_SAMPLE; cycle two skips the browser and may trim,
            // and the turn is then cleared so cycle three starts over.
            bool browserFirst = automatic && browserScope && browser.IsConnected && !_browserTurn;
            if (browserScope && (!automatic || !_browserTurn))
            {
                try { browserResult = await browser.DiscardAsync(4, flight.Token).ConfigureAwait(false); }
                catch (Exception ex) when (ex is not OperationCanceledException)
                { browserResult = new("BROWSER_UNAVAILABLE", 0, 0, 0, null); }
                _browserTurn = true;
            }
            else if (browserScope && !browser.IsConnected)
                browserResult = new("BROWSER_NOT_CONNECTED", 0, 0, 0, null);
            if (Current(context) && windowsScope)
            {
                // Trimming is allowed for manual cycles, and for automatic ones only when the
                // browser did not go first and physical pressure, not commit pressure, holds.
                OptimizeMemoryRequest request = new()
                {
                    Owner = context.Owner, Game = context.Game, Foreground = context.Foreground,
                    Automatic = automatic, AllowTrim = !browserFirst && (!automatic || _pressure.PhysicalPressure)
                };
                // At most two candidates; automatic cycles skip processes already trimmed for this
                // game.
                request.Targets.AddRange(context.Candidates
                    .Where(p => !automatic || !_trimmed.Contains((p.Pid, p.ProcessStartTime))).Take(2));
                try
                {
                    windowsResult = await windows.OptimizeAsync(request, flight.Token).ConfigureAwait(false);
                    // Any raised priority still active must be restored by a later stop.
                    _hasEffects = windowsResult.ActivePriorityCount != 0;
                    if (automatic)
                        foreach (MemoryTargetOutcome o in windowsResult.Outcomes.Where(o => o.Trimmed && o.Target is not null))
                            if (_trimmed.Count < 256) _trimmed.Add((o.Target.Pid, o.Target.ProcessStartTime));
                }
                catch (SoldaZa.IpcClient.SoldaZaServiceException ex)
                { windowsResult = new() { ReasonCode = ex.Code.ToString() }; }
                catch (Exception ex) when (ex is not OperationCanceledException)
                { windowsResult = new() { ReasonCode = "WINDOWS_UNAVAILABLE" }; }
            }
            else if (!Current(context))
            {
                await StopProviders(context.Owner, flight.Token).ConfigureAwait(false);
                return _status = new("CONTEXT_CHANGED",
                    windowsResult, browserResult, before, null);
            }
            if (automatic && !browserFirst) _browserTurn = false;
            MemoryMeasurement? after = windowsResult?.After;
            // Manual cycles take a fresh reading when the provider returned no After; a failure
            // there keeps the result already built.
            if (!automatic && after is null)
                try { after = (await windows.ReadAsync(flight.Token).ConfigureAwait(false)).Before; }
                catch (Exception ex) when (ex is not OperationCanceledException) { /* preserve result */ }
            return _status = new(browserFirst ? "WAITING_NEXT_SAMPLE" : "COMPLETED", windowsResult, browserResult, before, after);
        }
        catch (OperationCanceledException) when (budget?.IsCancellationRequested == true && !token.IsCancellationRequested)
        {
            // Reached only when the automatic budget expired and the caller did not cancel;
            // effects are assumed outstanding so the next stop or out-of-context cycle undoes
            // them.
            _hasEffects = true;
            return _status = new("UNAVAILABLE", null, null, null, null);
        }
        finally
        {
            // Cleared before the gate is released so a later stop cannot cancel a finished flight.
            lock (_cancellationLock) _flight = null;
            _gate.Release();
        }
    }

    /// <summary>
    /// Current only with a foreground process, a passing StillCurrent check, and a capture no more
    /// than 15 seconds old.
    /// </summary>
    private bool Current(MemoryContext context)
        => context.Foreground is not null && context.StillCurrent()
        && _time.GetElapsedTime(context.CapturedTicks) <= TimeSpan.FromSeconds(15);

    public Task StopMemoryOptimization(ProcessRef owner, CancellationToken token)
        => StopAsync(owner, false, token);

    public Task StopAutomaticOptimization(ProcessRef owner, CancellationToken token)
        => StopAsync(owner, true, token);

    private async Task StopAsync(ProcessRef owner, bool automaticOnly, CancellationToken token)
    {
        // Cancels the running flight first so the gate frees sooner; an automatic-only stop leaves
        // a manual flight alone.
        lock (_cancellationLock)
            if (!automaticOnly || _automaticFlight)
                _flight?.Cancel();
        await _gate.WaitAsync(token).ConfigureAwait(false);
        try
        {
            // Per-game state is cleared whether or not the providers stopped; a failed stop shows
            // as RESTORE_PENDING.
            bool stopped = await StopProviders(owner, token).ConfigureAwait(false);
            _pressure.Reset();
            _browserTurn = false;
            _game = null;
            _trimmed.Clear();
            _status = new(stopped ? "STOPPED" : "RESTORE_PENDING", null, null, null, null);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Stops both providers concurrently, each limited to three seconds; the browser counts as
    /// stopped when its call completes, Windows when no active priorities remain. If the caller
    /// token ends the wait, effects are treated as still present. Returns true only when both
    /// succeeded.
    /// </summary>
    private async Task<bool> StopProviders(ProcessRef owner, CancellationToken token)
    {
        Task<bool> browserStop = ObserveProviderStopAsync(async () =>
        {
            using CancellationTokenSource cleanup = new(TimeSpan.FromSeconds(3));
            await browser.StopAsync(cleanup.Token).WaitAsync(cleanup.Token).ConfigureAwait(false);
            return true;
        });
        Task<bool> windowsStop = ObserveProviderStopAsync(async () =>
        {
            using CancellationTokenSource cleanup = new(TimeSpan.FromSeconds(3));
            return (await windows.StopAsync(owner, cleanup.Token).WaitAsync(cleanup.Token).ConfigureAwait(false)).ActivePriorityCount == 0;
        });
        try
        {
            Task<bool>[] stops = [browserStop, windowsStop];
            bool[] results = await Task.WhenAll(stops).WaitAsync(token).ConfigureAwait(false);
            _hasEffects = !results.All(success => success);
        }
        catch (OperationCanceledException) { _hasEffects = true; }
        return !_hasEffects;
    }

    /// <summary>
    /// Turns any exception from a stop, including its timeout cancellation, into false so one
    /// provider's failure does not hide the other's result.
    /// </summary>
    private static async Task<bool> ObserveProviderStopAsync(Func<Task<bool>> stop)
    {
        try { return await stop().ConfigureAwait(false); }
        catch (Exception) { return false; }
    }
}
