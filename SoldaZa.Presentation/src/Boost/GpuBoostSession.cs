using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Boost;

/// <summary>
/// Keeps the GPU overclock of a boost session in step with its intent through one injected send
/// delegate (state, sentinel game, reduce-after-crash, token → whether the GPU is in a known
/// state). Begin, SelectGame and Stop only change the intent; ReconcileAsync sends what is owed,
/// one drain at a time.
/// </summary>
public sealed class GpuBoostSession
{
    private readonly Func<PowerEffectState, (uint Pid, long StartTime)?, bool, CancellationToken, Task<bool>> _send;
    private bool _desired, _skip, _reduceAfterGameCrash;
    private (uint Pid, long StartTime)? _game;
    /// <summary>
    /// _held: the service may hold an overclock sent by this session (set before the call, so a
    /// failed or cancelled apply is still reverted). _confirmed: the game and crash choice the
    /// applied overclock was confirmed for.
    /// </summary>
    private bool _held;
    private (uint Pid, long StartTime)? _heldGame;
    private ((uint Pid, long StartTime)? Game, bool Reduce)? _confirmed;
    private Task? _drain;

    public GpuBoostSession(
        Func<PowerEffectState, (uint Pid, long StartTime)?, bool, CancellationToken, Task<bool>> send)
    {
        _send = send;
    }

    /// <summary>Starts the session's intent; a skipped session wants no overclock at all.</summary>
    public void Begin(bool skip, (uint Pid, long StartTime)? game, bool reduceAfterGameCrash)
    {
        _desired = true;
        _skip = skip;
        _game = game;
        _reduceAfterGameCrash = reduceAfterGameCrash;
    }

    /// <summary>A new game moves the overclock's sentinel on the next reconcile.</summary>
    public void SelectGame((uint Pid, long StartTime)? game) => _game = game;

    public void Stop() => _desired = false;

    public Task ReconcileAsync(CancellationToken cancellationToken)
        => _drain is { IsCompleted: false } ? _drain : _drain = DrainAsync(cancellationToken);

    private async Task DrainAsync(CancellationToken cancellationToken)
    {
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (_desired && !_skip)
            {
                var wanted = (_game, _reduceAfterGameCrash);
                if (_confirmed == wanted) return;
                _held = true;
                _heldGame = wanted.Item1;
                _confirmed = null;
                if (!await _send(PowerEffectState.On, wanted.Item1, wanted.Item2, cancellationToken).ConfigureAwait(true)) return;
                _confirmed = wanted;
                continue;
            }
            if (!_held) return;
            _confirmed = null;
            if (!await _send(PowerEffectState.Off, _heldGame, _reduceAfterGameCrash, cancellationToken).ConfigureAwait(true)) return;
            _held = false;
            _heldGame = null;
        }
    }
}
