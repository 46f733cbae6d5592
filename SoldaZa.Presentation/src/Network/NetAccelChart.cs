namespace SoldaZa.Presentation.Network;

/// <summary>
/// One scored connection probe. A null transport value means that transport
/// did not answer in time; consumers must render it as an explicit loss, never
/// as a fast sample.
/// </summary>
public readonly record struct NetAccelChartSample(long TimestampMs, uint? DirectUs, uint? RelayUs);

public readonly record struct NetAccelChartPoint(double X, double Y);

/// <summary>
/// Plot-ready history. X is normalized wall-clock time for the session and Y is
/// normalized latency. Missing samples form separate segments instead of
/// interpolating across an offline window.
/// </summary>
public sealed class NetAccelChartGeometry
{
    public static NetAccelChartGeometry Empty { get; } = new()
    {
        DirectSegments = Array.Empty<IReadOnlyList<NetAccelChartPoint>>(),
        RelaySegments = Array.Empty<IReadOnlyList<NetAccelChartPoint>>()
    };

    public required IReadOnlyList<IReadOnlyList<NetAccelChartPoint>> DirectSegments { get; init; }
    public required IReadOnlyList<IReadOnlyList<NetAccelChartPoint>> RelaySegments { get; init; }
    public bool HasData => DirectSegments.Count != 0 || RelaySegments.Count != 0;
    public uint MinUs { get; init; }
    public uint MaxUs { get; init; }
    public NetAccelChartPoint? DirectLast { get; init; }
    public NetAccelChartPoint? RelayLast { get; init; }
}

public static class NetAccelChartSeries
{
    internal const uint FlatPaddingUs = 500;

    public static NetAccelChartGeometry Build(IReadOnlyList<NetAccelChartSample> samples)
    {
        var min = uint.MaxValue;
        var max = 0u;
        var any = false;
        foreach (var sample in samples)
        {
            if (sample.DirectUs is { } directUs)
            {
                any = true;
                min = Math.Min(min, directUs);
                max = Math.Max(max, directUs);
            }
            if (sample.RelayUs is { } relayUs)
            {
                any = true;
                min = Math.Min(min, relayUs);
                max = Math.Max(max, relayUs);
            }
        }
        // No probe answered on either transport, so there is nothing to plot and both segment
        // lists stay empty.
        if (!any) return NetAccelChartGeometry.Empty;

        // A perfectly flat series has no vertical spread. Give it a fixed
        // visual band of at most 1 ms so the normalized range is never zero.
        if (min == max)
        {
            // Clamped at zero because min is unsigned; 300 µs gives a band of 0 to 800 µs instead
            // of wrapping.
            min = min >= FlatPaddingUs ? min - FlatPaddingUs : 0;
            max += FlatPaddingUs;
        }

        // Samples are taken to be in timestamp order; X is measured from the first to the last.
        var firstTs = samples[0].TimestampMs;
        var span = samples[^1].TimestampMs - firstTs;
        // Both series share one min and max so direct and relay lines sit on the same vertical
        // scale.
        var (direct, directLast) = BuildSeries(samples, static sample => sample.DirectUs, firstTs, span, min, max);
        var (relay, relayLast) = BuildSeries(samples, static sample => sample.RelayUs, firstTs, span, min, max);
        return new NetAccelChartGeometry
        {
            DirectSegments = direct, RelaySegments = relay, MinUs = min, MaxUs = max,
            DirectLast = directLast, RelayLast = relayLast
        };
    }

    private static (IReadOnlyList<IReadOnlyList<NetAccelChartPoint>> Segments, NetAccelChartPoint? Last) BuildSeries(
        IReadOnlyList<NetAccelChartSample> samples,
        Func<NetAccelChartSample, uint?> selector,
        long firstTs,
        long span,
        uint minUs,
        uint maxUs)
    {
        var segments = new List<IReadOnlyList<NetAccelChartPoint>>();
        var current = new List<NetAccelChartPoint>();
        NetAccelChartPoint? last = null;
        // Never zero: a flat series was widened above, and otherwise max exceeds min.
        var range = maxUs - minUs;
        foreach (var sample in samples)
        {
            if (selector(sample) is not { } microseconds)
            {
                // A missing value ends the current line so the chart shows a gap rather than
                // joining across the loss.
                CloseSegment(segments, current);
                current = [];
                continue;
            }
            // With one sample or equal timestamps the span is zero, so points are placed at the
            // right edge. For a 0 to 10000 ms span, a sample at 2500 ms gives X = 0.25.
            var x = span <= 0 ? 1d : (double)(sample.TimestampMs - firstTs) / span;
            // For min 1000 and max 5000, a 3000 µs sample gives Y = 0.5.
            var y = (microseconds - minUs) / (double)range;
            var point = new NetAccelChartPoint(x, y);
            current.Add(point);
            last = point;
        }
        CloseSegment(segments, current);
        return (segments, last);
    }

    private static void CloseSegment(List<IReadOnlyList<NetAccelChartPoint>> segments, List<NetAccelChartPoint> current)
    {
        // Empty runs, such as consecutive losses, add no segment.
        if (current.Count != 0) segments.Add(current);
    }
}
