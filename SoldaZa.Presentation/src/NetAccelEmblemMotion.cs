/*
 * Maps the NetAccel switches to an emblem stage and gives each stage a target arc extent and a set
 * of colours. Callers animate between stages by blending those values with Lerp, using progress
 * shaped by ExtentCurve or ColorCurve. Both curves are cubic Bezier easings that UnitBezier solves
 * numerically. SpinAngle and WrapDegrees keep ring angles within 0 to 360 degrees.
 */
using System;

namespace SoldaZa.Presentation;

/// <summary>Visual stage of the NetAccel emblem.</summary>
public enum NetAccelEmblemStage
{
    Off,
    Armed,
    On,
}

/// <summary>RGBA colour used by the NetAccel emblem.</summary>
public readonly record struct NetAccelEmblemRgb(byte R, byte G, byte B, byte A = 255);

/// <summary>NetAccel emblem animation curves, durations and colours.</summary>
public static class NetAccelEmblemMotion
{
    /// <summary>
    /// OnExtentDegrees is also the full circle that SpinAngle and WrapDegrees wrap by, so changing
    /// it changes their range too.
    /// </summary>
    public const double OffExtentDegrees = 90;
    public const double ArmedExtentDegrees = 216.4;
    public const double OnExtentDegrees = 360;

    public static readonly TimeSpan ExtentDuration = TimeSpan.FromMilliseconds(900);
    public static readonly TimeSpan ColorDuration = TimeSpan.FromMilliseconds(700);
    public static readonly TimeSpan SpinPeriod = TimeSpan.FromSeconds(16);

    /// <summary>
    /// Routing outranks enabled: routing alone still gives On, enabled alone gives Armed, and
    /// neither gives Off.
    /// </summary>
    public static NetAccelEmblemStage Stage(bool enabled, bool routing)
        => routing ? NetAccelEmblemStage.On : enabled ? NetAccelEmblemStage.Armed : NetAccelEmblemStage.Off;

    public static double TargetExtentDegrees(NetAccelEmblemStage stage) => stage switch
    {
        NetAccelEmblemStage.Armed => ArmedExtentDegrees,
        NetAccelEmblemStage.On => OnExtentDegrees,
        _ => OffExtentDegrees,
    };

    public static NetAccelEmblemRgb ArcColor(NetAccelEmblemStage stage) => stage switch
    {
        NetAccelEmblemStage.Armed => new NetAccelEmblemRgb(48, 190, 214),
        NetAccelEmblemStage.On => new NetAccelEmblemRgb(48, 214, 132),
        _ => new NetAccelEmblemRgb(91, 103, 107),
    };

    /// <summary>
    /// Ticks reuse the arc hues at partial opacity; Alpha(0.45) is 115 (0.45 × 255 = 114.75,
    /// rounded) and Alpha(0.40) is 102.
    /// </summary>
    public static NetAccelEmblemRgb TickColor(NetAccelEmblemStage stage) => stage switch
    {
        NetAccelEmblemStage.Armed => new NetAccelEmblemRgb(48, 190, 214, Alpha(0.45)),
        NetAccelEmblemStage.On => new NetAccelEmblemRgb(48, 214, 132, Alpha(0.45)),
        _ => new NetAccelEmblemRgb(126, 146, 155, Alpha(0.40)),
    };

    public static NetAccelEmblemRgb InnerStrokeColor(NetAccelEmblemStage stage) => stage switch
    {
        NetAccelEmblemStage.Armed => new NetAccelEmblemRgb(48, 190, 214, Alpha(0.18)),
        NetAccelEmblemStage.On => new NetAccelEmblemRgb(48, 214, 132, Alpha(0.20)),
        _ => new NetAccelEmblemRgb(255, 255, 255, Alpha(0.06)),
    };

    public static NetAccelEmblemRgb GlobeColor(NetAccelEmblemStage stage) => ArcColor(stage);

    public static double ExtentCurve(double time) => UnitBezier(time, 0.4, 0.0, 0.2, 1.0);

    public static double ColorCurve(double time) => UnitBezier(time, 0.25, 0.1, 0.25, 1.0);

    /// <summary>
    /// The clamp stops overshooting progress from extrapolating: Lerp(90, 360, 0.5) gives 225, and
    /// a curve of 1.3 still gives 360.
    /// </summary>
    public static double Lerp(double from, double to, double curve)
        => from + (to - from) * Math.Clamp(curve, 0.0, 1.0);

    public static NetAccelEmblemRgb Lerp(NetAccelEmblemRgb from, NetAccelEmblemRgb to, double curve)
    {
        // Every channel, alpha included, is blended and rounded on its own; halfway from red 91 to
        // 48 is 69.5, which Math.Round turns into 70.
        var time = Math.Clamp(curve, 0.0, 1.0);
        return new NetAccelEmblemRgb(
            LerpChannel(from.R, to.R, time),
            LerpChannel(from.G, to.G, time),
            LerpChannel(from.B, to.B, time),
            LerpChannel(from.A, to.A, time));
    }

    /// <summary>Ring rotation angle for an arbitrary elapsed time.</summary>
    public static double SpinAngle(TimeSpan elapsed)
    {
        // Negative times count as zero, and only the fractional part of the phase is kept, so 20 s
        // gives phase 1.25 and an angle of 90.
        var seconds = Math.Max(0, elapsed.TotalSeconds);
        var phase = seconds / SpinPeriod.TotalSeconds;
        return (phase - Math.Floor(phase)) * OnExtentDegrees;
    }

    public static double WrapDegrees(double degrees)
    {
        // The C# remainder keeps the dividend's sign, so -30 stays -30 here and is then shifted to
        // 330; 725 becomes 5.
        var wrapped = degrees % OnExtentDegrees;
        return wrapped < 0 ? wrapped + OnExtentDegrees : wrapped;
    }

    private static byte Alpha(double opacity) => (byte)Math.Clamp(Math.Round(opacity * 255.0), 0, 255);

    private static byte LerpChannel(byte from, byte to, double t)
        => (byte)Math.Clamp(Math.Round(from + (to - from) * t), 0, 255);

    private static double UnitBezier(double time, double x1, double y1, double x2, double y2)
    {
        if (time <= 0) return 0;
        if (time >= 1) return 1;

        // CSS Bezier easing solves x(t) for the curve parameter before evaluating y.
        var candidate = time;
        // Newton's method on x(t) = time, starting at t = time, runs for at most 8 steps and stops
        // early if the slope is near zero or t leaves 0..1.
        for (var i = 0; i < 8; i++)
        {
            var error = SampleCurve(candidate, x1, x2) - time;
            if (Math.Abs(error) < 1e-6) return SampleCurve(candidate, y1, y2);
            var derivative = SampleCurveDerivative(candidate, x1, x2);
            if (Math.Abs(derivative) < 1e-6) break;
            candidate -= error / derivative;
            if (candidate is < 0 or > 1) break;
        }

        // The bisection fallback restarts at t = time and narrows [lower, upper] for 12 rounds,
        // relying on x rising with t; if the tolerance is never met, the last candidate is used.
        double lower = 0, upper = 1;
        candidate = time;
        for (var i = 0; i < 12; i++)
        {
            var value = SampleCurve(candidate, x1, x2);
            if (Math.Abs(value - time) < 1e-6) break;
            if (value < time) lower = candidate; else upper = candidate;
            candidate = (lower + upper) / 2;
        }
        return SampleCurve(candidate, y1, y2);
    }

    /// <summary>
    /// Gives one coordinate of a cubic Bezier with end values 0 and 1 and control values a and b.
    /// It is called with the x pair to find t and with the y pair to get the eased output.
    /// </summary>
    private static double SampleCurve(double t, double a, double b)
    {
        var complement = 1 - t;
        return 3 * complement * complement * t * a + 3 * complement * t * t * b + t * t * t;
    }

    private static double SampleCurveDerivative(double t, double a, double b)
        => 3 * (1 - t) * (1 - t) * a + 6 * (1 - t) * t * (b - a) + 3 * t * t * (1 - b);
}
