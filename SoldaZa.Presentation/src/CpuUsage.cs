namespace SoldaZa.Presentation;

/// <summary>
/// Computes CPU usage from deltas between two 100-ns readings. Pure functions so the
/// ledger maths and the display can never diverge.
/// </summary>
public static class CpuUsage
{
    /// <summary>
    /// 100% means the whole machine is saturated, so
    /// the delta is divided across every logical processor.
    /// </summary>
    public static double? InstantPercent(
        long deltaCpu100Ns, long deltaWall100Ns, int processorCount)
    {
        // Returns null for a non-positive interval, no processors, or a negative CPU delta rather
        // than a misleading number.
        if (deltaWall100Ns <= 0 || processorCount <= 0 || deltaCpu100Ns < 0)
        {
            return null;
        }

        // Example: 4,000,000 CPU ticks over 1,000,000 wall ticks on 8 processors gives 50.
        return Math.Clamp(
            100.0 * deltaCpu100Ns / ((double)deltaWall100Ns * processorCount),
            0, 100);
    }

    /// <summary>
    /// Both filetimes must share the same 100-ns epoch; a start time after now yields null.
    /// </summary>
    public static double? LifetimeAveragePercent(
        long cpuTime100Ns, long startTimeFiletime, long nowFiletime,
        int processorCount) =>
        InstantPercent(cpuTime100Ns, nowFiletime - startTimeFiletime, processorCount);
}
