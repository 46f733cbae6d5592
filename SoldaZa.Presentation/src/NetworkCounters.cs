/*
 * Turns pairs of cumulative network byte-counter snapshots into download and upload rates in
 * megabits per second, with a rolling peak over the last 60 seconds. NetworkThroughputTracker
 * keeps the last measured snapshot and a bounded queue of recent rate samples. Each Accept call
 * compares the new snapshot with that stored one and uses NetworkThroughputMath for the unit
 * conversions. Any break in continuity clears the history and yields
 * SystemNetworkThroughput.Unknown. NullNetworkCountersSampler is a singleton whose samples are
 * always unavailable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace SoldaZa.Presentation;

public sealed class NullNetworkCountersSampler : INetworkCountersSampler
{
    private NullNetworkCountersSampler()
    {
    }

    public static NullNetworkCountersSampler Instance { get; } = new();

    public NetworkCountersSnapshot Sample() => NetworkCountersSnapshot.Unavailable;
}

public static class NetworkThroughputMath
{
    private const double BitsPerMegabit = 1_000_000;

    /// <summary>
    /// Gives the speed as a percentage of the peak, clamped to 0–100, so 30 of 120 gives 25 and a
    /// speed above the peak gives 100. It returns null for a missing, non-finite or negative speed,
    /// or for a peak that is not positive.
    /// </summary>
    public static double? ObservedPeakPercent(double? speedMbps, double? peakMbps)
    {
        if (speedMbps is not { } speed ||
            !double.IsFinite(speed) ||
            speed < 0 ||
            peakMbps is not { } peak ||
            !double.IsFinite(peak) ||
            peak <= 0)
        {
            return null;
        }

        return Math.Clamp(speed / peak, 0, 1) * 100;
    }

    public static double? MegabitsPerSecond(ulong deltaBytes, double deltaSeconds)
    {
        if (!double.IsFinite(deltaSeconds) || deltaSeconds <= 0)
        {
            return null;
        }

        // Uses decimal megabits: 1,250,000 bytes over 0.5 s is 10,000,000 bits, which is
        // 20,000,000 bit/s, or 20 Mbps.
        return deltaBytes * 8d / deltaSeconds / BitsPerMegabit;
    }

    /// <summary>
    /// A counter that went backwards yields null instead of wrapping the unsigned subtraction to a
    /// huge value.
    /// </summary>
    public static ulong? Delta(ulong previous, ulong current) =>
        current < previous ? null : current - previous;

    public static double? MegabitsPerSecond(ulong previous, ulong current, double deltaSeconds) =>
        Delta(previous, current) is { } delta
            ? MegabitsPerSecond(delta, deltaSeconds)
            : null;

    public static double? LinkUtilizationPercent(double? megabitsPerSecond, ulong? linkSpeedBitsPerSecond)
    {
        if (megabitsPerSecond is not { } rate ||
            !double.IsFinite(rate) ||
            linkSpeedBitsPerSecond is not { } linkSpeed ||
            linkSpeed == 0)
        {
            return null;
        }

        var linkMbps = linkSpeed / BitsPerMegabit;
        // Takes the link speed in bits per second, so 250 Mbps on a 1,000,000,000 bit/s link gives
        // 25. It is clamped to stay within 100.
        return Math.Clamp(rate / linkMbps * 100, 0, 100);
    }

    public static string Format(double megabitsPerSecond) =>
        megabitsPerSecond.ToString("F2", CultureInfo.CurrentCulture);
}

public sealed class NetworkThroughputTracker
{
    public static readonly TimeSpan PeakWindow = TimeSpan.FromSeconds(60);

    public const int MaximumSamples = 256;
    /// <summary>
    /// Each entry holds a Stopwatch timestamp plus download and upload Mbps. Entries are stored
    /// oldest first because accepted timestamps strictly increase.
    /// </summary>
    private readonly Queue<(long Timestamp, double Download, double Upload)> _samples = new(MaximumSamples);
    private NetworkCountersSnapshot _previous = NetworkCountersSnapshot.Unavailable;

    public SystemNetworkThroughput Accept(NetworkCountersSnapshot snapshot)
    {
        var previous = _previous;
        // The stored snapshot is replaced before validation, so the next call compares against
        // this one even when this call returns Unknown.
        _previous = snapshot.IsMeasured ? snapshot : NetworkCountersSnapshot.Unavailable;

        // A missing reading, a non-increasing timestamp, a changed interface epoch or a shrinking
        // counter means the two readings are not one continuous series. Old peaks are dropped for
        // that reason.
        if (!snapshot.IsMeasured ||
            !previous.IsMeasured ||
            snapshot.TimestampTicks <= previous.TimestampTicks ||
            snapshot.InterfaceEpoch != previous.InterfaceEpoch ||
            snapshot.ReceivedBytes < previous.ReceivedBytes ||
            snapshot.SentBytes < previous.SentBytes)
        {
            _samples.Clear();
            return SystemNetworkThroughput.Unknown;
        }

        var elapsed = Stopwatch.GetElapsedTime(previous.TimestampTicks, snapshot.TimestampTicks);
        // A gap of 60 seconds or more would average over longer than the peak window, so it also
        // resets.
        if (elapsed >= PeakWindow)
        {
            _samples.Clear();
            return SystemNetworkThroughput.Unknown;
        }

        var download = NetworkThroughputMath.MegabitsPerSecond(
            previous.ReceivedBytes,
            snapshot.ReceivedBytes,
            elapsed.TotalSeconds);
        var upload = NetworkThroughputMath.MegabitsPerSecond(
            previous.SentBytes,
            snapshot.SentBytes,
            elapsed.TotalSeconds);
        if (download is not { } down ||
            upload is not { } up ||
            !double.IsFinite(down) ||
            !double.IsFinite(up))
        {
            _samples.Clear();
            return SystemNetworkThroughput.Unknown;
        }

        // Drops expired samples and trims before enqueueing, so the count never exceeds
        // MaximumSamples.
        while (_samples.TryPeek(out var sample) &&
               (Stopwatch.GetElapsedTime(sample.Timestamp, snapshot.TimestampTicks) >= PeakWindow ||
                _samples.Count >= MaximumSamples))
        {
            _samples.Dequeue();
        }

        _samples.Enqueue((snapshot.TimestampTicks, down, up));
        // The peaks include the sample just added and rates are never negative, so each peak is at
        // least the current rate. If all samples are zero the peak stays 0.
        var downPeak = 0d;
        var upPeak = 0d;
        foreach (var sample in _samples)
        {
            downPeak = Math.Max(downPeak, sample.Download);
            upPeak = Math.Max(upPeak, sample.Upload);
        }

        return new SystemNetworkThroughput(down, up, snapshot.LinkSpeedBitsPerSecond)
        {
            DownPeakMbps = downPeak,
            UpPeakMbps = upPeak
        };
    }
}
