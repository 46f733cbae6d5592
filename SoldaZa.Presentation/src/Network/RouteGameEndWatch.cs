namespace SoldaZa.Presentation.Network;

/// <summary>
/// Presentation owner that keeps a target-absent `NoSelection` under measurement running the
/// route-active query across two consecutive poll boundaries before that query's result is
/// of normal query cadence rather than
/// a new directed read, keeping the observation target loose in the handover window (switch
/// window a single poll plus its detached query may exceed, or the pass a startup, retry or
/// directed relay read already performed) while the game-tied observation still ends promptly
/// after the game. Fires the directed one-shot at most once per armed window, pauses while
/// idle or measuring (re-arming on its identity changing, which a new attempt always does, and
/// on the boundary first seen while a game is genuinely awaited), and otherwise forgets the
/// boundary it has granted so that arming not yet seen restarts the required poll chain.
/// </summary>
internal sealed class RouteGameEndWatch
{
    /// <summary>
    /// Two route reads are granted per identity change, and a read the caller already ran counts
    /// against the same pair.
    /// </summary>
    internal const int ReadsPerTransition = 2;

    private int _reads;

    private (uint Pid, long StartMs)? _identity;

    /// <summary>Decides whether a route-active query should run at this boundary, updating the
    /// remaining poll budget so it matches what actually ran.</summary>
    /// <param name="identity">The runtime the current attempt observes; a change re-arms.</param>
    /// <param name="routePolled">To the route-active query's result, whatever it returned: the
    /// one-shot, the startup publish and the detached retry and directed reads all count.</param>
    /// <param name="awaitsGameEnd">Whether a target-absent no-selection observation is still
    /// running; false leaves an already granted budget untouched and refuses new reads.</param>
    public bool ShouldRead((uint Pid, long StartMs)? identity, bool routePolled, bool awaitsGameEnd)
    {
        if (identity != _identity)
        {
            // The first identity ever seen grants nothing; only a change from a known identity
            // arms the two reads, and a new identity always resets whatever budget was left.
            _reads = _identity is null ? 0 : ReadsPerTransition;
            _identity = identity;
        }

        // A query that already ran this boundary uses up one read but never triggers another, so
        // the budget always matches what actually ran.
        if (routePolled)
        {
            if (_reads > 0)
            {
                _reads--;
            }

            return false;
        }

        // Without a game still being awaited, a read is refused but the remaining budget is kept
        // for later.
        if (!awaitsGameEnd || _reads == 0)
        {
            return false;
        }

        _reads--;
        return true;
    }
}
