using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

/// <summary>
/// Gates completed-frame counters by published epoch and deltas fresh deadline measurements.
/// </summary>
public sealed class FrameMeasurementTracker
{
    private readonly FrameCounterTracker _counters = new();
    private ulong _epoch;
    private FrameMeasurementSource _source;
    private (ulong Missed, ulong Lost, ulong Rejected, ulong OutOfOrder) _losses;

    public const uint MaximumAgeMs = 3_000;

    public static bool IsUsable(FrameStats frames) =>
        frames.Active
            && frames.Quality == FrameMeasurementQuality.Valid
            && frames.Source is FrameMeasurementSource.DxgiPresent or FrameMeasurementSource.D3D9Present
            && frames.MeasurementEpoch > 0
            && frames.LastPresentAgeMs <= MaximumAgeMs
            && frames.FrameCount >= 2
            && frames.WindowMs > 0
            && frames.MeasuredMs > 0
            && Math.Abs((long)frames.WindowMs - frames.MeasuredMs) <= 1;

    /// <summary>
    /// Returns null whenever the input is unusable; otherwise null until two usable responses in a
    /// row share the same epoch, source, loss counters and process.
    /// </summary>
    public FrameRateSample? Advance(FrameStats frames)
    {
        // Resets on any unusable response, so the next usable one only sets a new baseline and
        // never spans the gap.
        if (!IsUsable(frames))
        {
            Reset();
            return null;
        }

        // A change in any loss counter means frames were dropped or reordered between responses,
        // so the delta since the previous baseline cannot be trusted.
        var losses = (frames.FramesMissed, frames.EventsLost, frames.RejectedEvents, frames.FramesOutOfOrder);
        // Resetting here makes the following Advance call store a fresh baseline and return null
        // instead of differencing counters from another epoch or source.
        if (_epoch != frames.MeasurementEpoch || _source != frames.Source || _losses != losses) _counters.Reset();
        _epoch = frames.MeasurementEpoch;
        _source = frames.Source;
        _losses = losses;
        return _counters.Advance(frames.Pid, frames.ProcessStartTime, frames.TotalFrames, frames.TotalFrameUs);
    }

    public void Reset()
    {
        _epoch = 0;
        _source = FrameMeasurementSource.Unspecified;
        _losses = default;
        _counters.Reset();
    }

    public static string StatusText(FrameStats frames)
    {
        // Inactive measurement shows no status at all rather than a placeholder.
        if (!frames.Active) return string.Empty;
        var key = frames.Quality switch
        {
            FrameMeasurementQuality.Incomplete => "Monitor.Boost.Frames.Incomplete",
            FrameMeasurementQuality.Ambiguous => "Monitor.Boost.Frames.Ambiguous",
            FrameMeasurementQuality.Stale => "Monitor.Boost.Frames.Stale",
            FrameMeasurementQuality.WarmingUp => "Monitor.Boost.Frames.Waiting",
            FrameMeasurementQuality.Valid when frames.LastPresentAgeMs > MaximumAgeMs => "Monitor.Boost.Frames.Stale",
            _ => "Monitor.Boost.Frames.Unverified"
        };
        return Loc.Instance[key];
    }
}

/// <summary>
/// Delta-only converter for SoldaZa's completed-frame counters. It deliberately does not
/// inspect render/present-submit counters or infer FPS from a single service response.
/// </summary>
public sealed class FrameCounterTracker
{
    /// <summary>
    /// Plausibility guard for a counter jump (mis-ordered or discarded service responses).
    /// It is an upper bound on measurement, not a product frame-rate cap: high-refresh and
    /// unlimited GPU-bound rendering can legitimately far exceed 500 fps.
    /// </summary>
    public const double MaxPlausibleFps = 10000.0;

    private uint _pid;
    private long _startTime;
    private ulong _frames;
    private ulong _micros;
    private bool _hasBaseline;

    public FrameRateSample? Advance(uint pid, long startTime, ulong totalFrames, ulong totalMicros)
    {
        if (pid == 0)
        {
            Reset();
            return null;
        }

        // A new pid or start time means a different or restarted process, and counters that went
        // backwards mean a restart or out-of-order response; either case only rebases and never
        // yields a sample.
        if (!_hasBaseline || pid != _pid || startTime != _startTime
            || totalFrames < _frames || totalMicros < _micros)
        {
            _pid = pid;
            _startTime = startTime;
            _frames = totalFrames;
            _micros = totalMicros;
            _hasBaseline = true;
            return null;
        }

        // Both subtractions are safe from wrap-around because the branch above handles any counter
        // that went backwards.
        var deltaFrames = totalFrames - _frames;
        var deltaUs = totalMicros - _micros;
        _frames = totalFrames;
        _micros = totalMicros;
        // Equal counters give no new information; returning null avoids reporting 0 fps or
        // dividing by zero.
        if (deltaFrames == 0 || deltaUs == 0) return null;

        // For example, 60 frames over 1,000,000 µs gives 60 fps, and 30 frames over 250,000 µs
        // gives 120 fps.
        var fps = deltaFrames * 1_000_000.0 / deltaUs;
        return double.IsFinite(fps) && fps > 0 && fps <= MaxPlausibleFps
            ? new FrameRateSample(fps)
            : null;
    }

    public void Reset()
    {
        _pid = 0;
        _startTime = 0;
        _frames = 0;
        _micros = 0;
        _hasBaseline = false;
    }
}

public readonly record struct FrameRateSample(double Fps);

/// <summary>
/// Average FPS over a rolling window plus the lowest sample in that window.
/// <see cref="HasReading"/> is false until the first qualifying sample arrives; the value must
/// not be invented.
/// </summary>
public readonly record struct FrameRateStats(double? AverageFps, double? WorstFps, int SampleCount)
{
    public bool HasReading => AverageFps is not null;
    public static FrameRateStats Unknown { get; } = new(null, null, 0);
}

/// <summary>
/// Rolling-window average/worst accumulator with an explicit maximum sample count, so a
/// misconfigured poll period can never turn the window into an unbounded queue.
/// </summary>
public sealed class FrameRateWindow
{
    private const int MaxSamples = 4096; // ~34 minutes at the 500 ms poll period

    private readonly long _windowMilliseconds;
    private readonly Queue<(long AtMilliseconds, double Fps)> _samples = new();

    public FrameRateWindow(TimeSpan window)
    {
        _windowMilliseconds = (long)window.TotalMilliseconds;
    }

    /// <summary>Timestamp of the oldest retained sample, for measured-span confidence.</summary>
    public long? OldestAtMilliseconds =>
        _samples.TryPeek(out var oldest) ? oldest.AtMilliseconds : null;

    public int Count => _samples.Count;

    public void Clear() => _samples.Clear();

    public FrameRateStats Update(long timestampMilliseconds, FrameRateSample? sample)
    {
        if (sample is { } measured) _samples.Enqueue((timestampMilliseconds, measured.Fps));
        while (_samples.Count > MaxSamples) _samples.Dequeue();
        // A sample exactly at the cutoff is kept; only older ones are dropped. This assumes
        // timestamps are enqueued in non-decreasing order.
        var oldest = timestampMilliseconds - _windowMilliseconds;
        while (_samples.TryPeek(out var stale) && stale.AtMilliseconds < oldest) _samples.Dequeue();

        // An empty window reports Unknown rather than zero, so no reading is invented.
        if (_samples.Count == 0)
            return FrameRateStats.Unknown;

        double sum = 0;
        var min = double.MaxValue;
        foreach (var s in _samples)
        {
            sum += s.Fps;
            min = Math.Min(min, s.Fps);
        }
        return new FrameRateStats(sum / _samples.Count, min, _samples.Count);
    }
}
