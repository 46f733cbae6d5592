namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Rate calculation for the speed test.
/// </summary>
public static class SpeedTestMath
{
    /// <summary>
    /// Rate of a test in Mbit/s: the higher of the average since the connection opened and the rate of the final window.
    /// When only one of them can be computed, that one is returned; <c>null</c> when neither can.
    /// </summary>
    /// <param name="totalBytes">Total traffic measured since the connection was opened.</param>
    /// <param name="totalSeconds">Total measurement time elapsed since the connection opened.</param>
    /// <param name="tailBytes">Traffic measured in the final window — 0 when there is no window.</param>
    /// <param name="tailSeconds">Window duration in seconds.</param>
    public static double? RateFromWindow(ulong totalBytes, double totalSeconds, ulong tailBytes, double tailSeconds)
    {
        // Either rate may be null. Math.Max runs only when both are present, so a missing value
        // never counts as zero.
        var average = NetworkThroughputMath.MegabitsPerSecond(totalBytes, totalSeconds);
        // A zero-byte tail is treated as having no window, not as a 0 Mbit/s window that could
        // only lose the comparison anyway.
        var window = tailBytes > 0
            ? NetworkThroughputMath.MegabitsPerSecond(tailBytes, tailSeconds)
            : null;
        // Example: an average of 80 and a window of 160 give 160. An average of null and a window
        // of 160 also give 160.
        return average is null ? window :
            window is null ? average.Value :
            Math.Max(average.Value, window.Value);
    }
}
