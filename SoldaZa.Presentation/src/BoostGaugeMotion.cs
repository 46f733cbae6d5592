/*
 * Pure functions that map animation progress to gauge angles, lit ticks and red-zone state for the
 * Boost gauge. A caller advances time and passes it through ActivationCurve or DeactivationCurve.
 * It then feeds the curve value to NeedleAngle, and the resulting angle to LitTickCount and
 * IsInRedZone.
 */
namespace SoldaZa.Presentation;

/// <summary>
/// Drives the Boost dashboard's visual effect only. Authoritative periodicity
/// remains owned by the service; this class turns that state into timely
/// display feedback without persisting or taking over CPU-schedule ownership.
/// </summary>
public static class BoostGaugeMotion
{
    public const double SweepStartDegrees = -100;
    public const double SweepEndDegrees = 100;

    public const double RestAngleDegrees = -100;
    /// <summary>
    /// The boost angle lies past RedZoneStartDegrees, so a finished activation shows the red zone.
    /// </summary>
    public const double BoostAngleDegrees = 84;

    /// <summary>
    /// Eleven ticks start at -100 degrees in 15-degree steps, so the last one sits at 50.
    /// </summary>
    public const int TickCount = 11;
    public const double TickStepDegrees = 15;
    public const double FirstTickAngleDegrees = SweepStartDegrees;

    public const double RedZoneStartDegrees = 62;
    public const double RedZoneEndDegrees = 98;

    // The activation curve rises past the target before settling back onto it.
    public const double ActivationOvershoot = 1.07;
    private const double ActivationPeakTime = 0.62;

    public static readonly TimeSpan ActivateDuration = TimeSpan.FromMilliseconds(950);

    public static readonly TimeSpan DeactivateDuration = TimeSpan.FromMilliseconds(600);

    // Drive the animation in bounded 60 Hz steps.
    public static readonly TimeSpan MinimumFrameInterval = TimeSpan.FromSeconds(1.0 / 60.0);

    /// <summary>
    /// Returns (0, 0) for progress outside (0.12, 1) or non-finite input; progress 0.56 gives bump
    /// 0.5, angle 104.25 and angleBump 0.4.
    /// </summary>
    public static ValueTuple<double, double> ActivationPulse(double progress)
    {
        if (!double.IsFinite(progress) || progress <= 0.12 || progress >= 1)
        {
            return default;
        }

        double bump = (progress - 0.12) / 0.88;
        double angle = 22 + 94 * (1 - Math.Pow(1 - bump, 3));
        double angleBump = 0.8 * Math.Sin(Math.PI * bump) * (1 - bump);
        return (angle, angleBump);
    }

    public static double ActivationCurve(double time)
    {
        if (time <= 0)
        {
            return 0;
        }

        if (time >= 1)
        {
            return 1;
        }

        // Both segments meet at 1.07 when t is 0.62; for example, t of 0.81 gives settle 0.5 and a
        // value of 1.035.
        if (time < ActivationPeakTime)
        {
            double rise = time / ActivationPeakTime;
            return ActivationOvershoot * (1 - Math.Pow(1 - rise, 3));
        }

        double settle = (time - ActivationPeakTime) / (1 - ActivationPeakTime);
        return ActivationOvershoot - (ActivationOvershoot - 1) * EaseInOutCubic(settle);
    }

    public static double DeactivationCurve(double time)
    {
        return time <= 0 ? 0 : time >= 1 ? 1 : EaseInOutCubic(time);
    }

    /// <summary>
    /// Clamping keeps any overshoot inside the sweep; going from rest to boost with a curve value
    /// of 1.07 gives 96.88 degrees.
    /// </summary>
    public static double NeedleAngle(double fromDegrees, double toDegrees, double curveValue) =>
        Math.Clamp(fromDegrees + (toDegrees - fromDegrees) * curveValue,
            SweepStartDegrees, SweepEndDegrees);

    public static int LitTickCount(double needleAngleDegrees)
    {
        // The 0.5-degree margin lights a tick only once the needle passes it: -99 lights 1 tick,
        // -84.5 lights 2, and 84 is capped at 11.
        double travel = needleAngleDegrees - 0.5 - SweepStartDegrees;
        if (travel < 0)
        {
            return 0;
        }

        return Math.Min(TickCount, 1 + (int)(travel / TickStepDegrees));
    }

    public static bool IsInRedZone(double needleAngleDegrees) =>
        needleAngleDegrees >= RedZoneStartDegrees;

    private static double EaseInOutCubic(double time) =>
        time < 0.5 ? 4 * time * time * time : 1 - Math.Pow(-2 * time + 2, 3) / 2;
}
