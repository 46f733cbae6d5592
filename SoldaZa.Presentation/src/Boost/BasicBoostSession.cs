/*
 * Drives one boost onto the selected game process, identified by pid plus startup time, through
 * caller-supplied apply, revert and optional read-back callbacks. Callers pick the target with
 * SelectGame, report the service instance id with ObserveServiceInstance, and call ReconcileAsync
 * to run a drain loop. That loop first reverts any boost held for a different game and then
 * applies the boost to the current game. Failed applies back off on growing delays, up to five
 * attempts. A change of service instance bumps a generation counter, so results still in flight
 * are treated as uncertain and re-checked by read-back before any new apply.
 */
namespace SoldaZa.Presentation.Boost;

using SoldaZa.Contracts.V1;
using Google.Protobuf;
using System.Security.Cryptography;

public sealed class BasicBoostSession
{
    /// <summary>
    /// Each callback takes (pid, startup time) and reports success. A false from _revert ends the
    /// drain with the old game still owned.
    /// </summary>
    private readonly Func<(uint Pid, long StartupTime), CancellationToken, Task<bool>> _apply, _revert;
    private readonly Func<(uint Pid, long StartupTime), CancellationToken, Task<bool>>? _readBack;
    private readonly TimeProvider _time;
    /// <summary>
    /// _game is the selected target. _owned is the game whose boost may be in place and must be
    /// reverted on a switch. _attempted is the game last confirmed. _retryGame is the game that the
    /// attempt count and _retryAt belong to.
    /// </summary>
    private (uint Pid, long StartupTime)? _game, _owned, _attempted, _retryGame;
    internal const int MaxApplyAttempts = 5;
    private int _applyAttempts;
    private DateTimeOffset? _retryAt;
    /// <summary>
    /// Set when an apply or read-back outcome is unknown. On the next pass with a read-back
    /// callback, the service is asked before the boost is applied again.
    /// </summary>
    private bool _uncertain;
    private string _serviceInstance = "";
    /// <summary>
    /// Bumped on each service instance change. The drain compares it before and after each await to
    /// discard results that belong to the old instance.
    /// </summary>
    private long _instanceGeneration;
    private Task? _drain;

    public BasicBoostSession(
        Func<(uint, long), CancellationToken, Task<bool>> apply,
        Func<(uint, long), CancellationToken, Task<bool>> revert,
        Func<(uint, long), CancellationToken, Task<bool>>? readBack = null,
        TimeProvider? timeProvider = null)
    {
        _apply = apply; _revert = revert; _readBack = readBack;
        _time = timeProvider ?? TimeProvider.System;
    }

    public bool HasAppliedGame { get; private set; }
    public bool RecoveryPending { get; private set; }
    public bool IsApplying => _drain is { IsCompleted: false };
    /// <summary>
    /// Non-null only while the selected game is the one being retried and is not yet confirmed, so
    /// a backoff left over from another game is never shown.
    /// </summary>
    public DateTimeOffset? RetryAt => _game is not null && _game == _retryGame && _attempted != _game ? _retryAt : null;

    public void SelectGame((uint Pid, long StartupTime)? game)
    {
        // A pid or startup time that is not positive clears the selection.
        _game = game is { Pid: > 0, StartupTime: > 0 } ? game : null;
        if (_game != _owned) HasAppliedGame = false;
    }

    // A new service instance invalidates every earlier apply: the current
    // game is re-driven and an owned boost is re-checked before reuse.
    public void ObserveServiceInstance(string instanceId)
    {
        if (instanceId.Length == 0 || instanceId == _serviceInstance) return;
        // The first non-empty id is only recorded, because there is no earlier apply to
        // invalidate.
        bool resync = _serviceInstance.Length > 0;
        _serviceInstance = instanceId;
        if (!resync) return;
        _instanceGeneration++;
        _attempted = null; _applyAttempts = 0; _retryAt = null;
        if (_owned != null) _uncertain = true;
        HasAppliedGame = false;
        DiagnosticTrail.Note("basic_boost", "service instance changed: resync");
    }

    // One drain task at a time owns the revert, read-back and apply steps.
    public Task ReconcileAsync(CancellationToken token)
        => _drain is { IsCompleted: false } ? _drain : _drain = DrainAsync(token);

    private async Task DrainAsync(CancellationToken token)
    {
        while (true)
        {
            token.ThrowIfCancellationRequested();
            // Restore a different game -> apply cycle avoids interleaved
            // writes and pid-reuse corruption.
            if (_owned is { } owned && owned != _game)
            {
                RecoveryPending = true;
                // On failure the drain ends with RecoveryPending still true and _owned unchanged,
                // so the next reconcile tries the revert first.
                if (!await _revert(owned, token).ConfigureAwait(true)) return;
                _owned = null; _attempted = null; _uncertain = false;
                RecoveryPending = false; HasAppliedGame = false;
            }
            // Ends the loop once nothing is selected or the selected game is confirmed.
            if (_game is not { } game || _attempted == game) return;
            if (_retryGame != game) { _retryGame = game; _applyAttempts = 0; _retryAt = null; }
            // Write-failure backoff (service-instance invalidation still
            // forces an immediate pass).
            if (_retryAt is { } retryAt && _time.GetUtcNow() < retryAt) return;
            // Ownership is taken before any await, so a failure or a later focus change still
            // leads to a revert of this game.
            _owned = game; HasAppliedGame = false;
            // After an uncertain outcome, ask the service whether the boost is
            // already in place before applying it again.
            if (_uncertain && _readBack is not null)
            {
                _uncertain = false;
                var readGeneration = _instanceGeneration;
                bool read;
                try { read = await _readBack(game, token).ConfigureAwait(true); }
                catch (OperationCanceledException) { _uncertain = true; throw; }
                catch when (readGeneration != _instanceGeneration) { _uncertain = true; continue; }
                catch { _uncertain = true; ScheduleRetry(); throw; }
                if (readGeneration != _instanceGeneration) { _uncertain = true; continue; }
                if (read) { Confirm(game, "read back"); continue; }
                // If ownership or focus moved during the read-back, the loop restarts so the
                // revert and retarget steps run before any apply.
                if (_owned != game) continue;
                if (_game != game) continue;
            }
            // Cap at four attempts after the initial apply. Failure-hoisted
            // retries lengthen with _applyAttempts; cancellation or focus
            // change restarts this as a new foreground generation.
            if (_applyAttempts >= MaxApplyAttempts) return;
            _applyAttempts++;
            long applyGeneration = _instanceGeneration;
            bool applied;
            try { applied = await _apply(game, token).ConfigureAwait(true); }
            catch (Exception) when (applyGeneration != _instanceGeneration && !token.IsCancellationRequested)
            {
                RecoveryPending = true;
                _uncertain = true;
                continue;
            }
            catch { RecoveryPending = true; _uncertain = true; ScheduleRetry(); throw; }
            // A result from an instance that has since changed is not trusted.
            // ObserveServiceInstance has already reset the attempt count, so the loop re-checks
            // and applies again.
            if (applyGeneration != _instanceGeneration) { _uncertain = true; continue; }
            // A false result schedules a backoff. The next pass then returns at the backoff check,
            // or at the attempt cap once attempts are spent.
            if (applied) Confirm(game, "applied"); else ScheduleRetry();
        }
    }

    private void Confirm((uint, long) game, string how)
    {
        // The game counts as applied only while it is still selected. The log notes only retries
        // past the first attempt and read-back confirmations.
        HasAppliedGame = _game == game;
        _attempted = game;
        _retryAt = null; RecoveryPending = false;
        if (_applyAttempts > 1 || how != "applied")
            DiagnosticTrail.Note("basic_boost",
                $"apply confirmed by={how.Replace(' ', '_')} attempt={_applyAttempts}");
    }

    private static readonly TimeSpan[] RetryFloors =
    [
        TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5),
        TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(30)
    ];

    private void ScheduleRetry()
    {
        if (_applyAttempts >= MaxApplyAttempts)
        {
            // Attempts are exhausted; only a new service instance or a focus
            // change re-arms them.
            _retryAt = null;
            DiagnosticTrail.Note("basic_boost",
                $"apply unconfirmed attempt={_applyAttempts} retry=service_instance");
            return;
        }
        // Retry floors grow from 2s to 30s.
        var floor = RetryFloors[Math.Clamp(_applyAttempts - 1, 0, RetryFloors.Length - 1)];
        // The floor index is the attempt count minus one. A second failed apply waits 5s and the
        // fourth waits 30s; a fifth failure takes the exhausted branch instead.
        _retryAt = _time.GetUtcNow() + floor;
        DiagnosticTrail.Note("basic_boost",
            $"apply unconfirmed attempt={_applyAttempts} retry_in_s={(int)floor.TotalSeconds}");
    }
}
