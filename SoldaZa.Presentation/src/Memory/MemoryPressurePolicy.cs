/*
 * Turns raw memory measurements into physical and commit pressure flags with hysteresis: a flag
 * rises after two consecutive accepted samples at or above 90 percent and falls after two at or
 * below 85 percent.
 */
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Memory;

public sealed class MemoryPressurePolicy
{
    private readonly TimeProvider _time;
    private int _physicalHigh, _commitHigh, _physicalLow, _commitLow;
    private long _last;

    public bool PhysicalPressure { get; private set; }
    public bool CommitPressure { get; private set; }
    public bool AnyPressure => PhysicalPressure || CommitPressure;
    public MemoryPressurePolicy(TimeProvider? timeProvider = null)
        => _time = timeProvider ?? TimeProvider.System;
    public void Reset()
    {
        _physicalHigh = _commitHigh = _physicalLow = _commitLow = 0;
        _last = 0;
        PhysicalPressure = CommitPressure = false;
    }

    /// <summary>
    /// A sample that is not from GetPerformanceInfo or has impossible totals resets all state and
    /// is dropped. A valid sample more than 15 seconds after the last accepted one resets the
    /// counters but still counts, and one under a second after is ignored.
    /// </summary>
    public void Observe(MemoryMeasurement? s, long ticks)
    {
        const int maximumConsistentSamples = 2;
        if (s is null || s.TotalBytes == 0 || s.AvailableBytes > s.TotalBytes
            || s.CommitLimitBytes == 0 || s.CommitTotalBytes > s.CommitLimitBytes
            || s.Source != "GetPerformanceInfo" || (_last != 0
                && _time.GetElapsedTime(_last, ticks) > TimeSpan.FromSeconds(15)))
            Reset();
        if (s is null || s.TotalBytes == 0 || s.AvailableBytes > s.TotalBytes
            || s.CommitLimitBytes == 0 || s.CommitTotalBytes > s.CommitLimitBytes
            || s.Source != "GetPerformanceInfo") return;
        if (_last != 0 && _time.GetElapsedTime(_last, ticks) < TimeSpan.FromSeconds(1)) return;
        _last = ticks;
        // Example: TotalBytes 100 and AvailableBytes 8 give 92 percent used, so two such accepted
        // samples set PhysicalPressure; a later 87 zeroes both counters and leaves the flag
        // unchanged.
        decimal physical = 100m * (s.TotalBytes - s.AvailableBytes) / s.TotalBytes;
        decimal commit = 100m * s.CommitTotalBytes / s.CommitLimitBytes;
        _physicalHigh = physical >= 90m ? Math.Min(_physicalHigh + 1, maximumConsistentSamples) : 0;
        _commitHigh = commit >= 90m ? Math.Min(_commitHigh + 1, maximumConsistentSamples) : 0;
        _physicalLow = physical <= 85m ? Math.Min(_physicalLow + 1, maximumConsistentSamples) : 0;
        _commitLow = commit <= 85m ? Math.Min(_commitLow + 1, maximumConsistentSamples) : 0;
        if (_physicalHigh == maximumConsistentSamples) PhysicalPressure = true;
        if (_commitHigh == maximumConsistentSamples) CommitPressure = true;
        if (_physicalLow == maximumConsistentSamples) PhysicalPressure = false;
        if (_commitLow == maximumConsistentSamples) CommitPressure = false;
    }
}
