using SoldaZa.Presentation;

namespace SoldaZa.App;

/// <summary>
/// What the scale is decided from: the monitor's work area in DIPs and its DPI scale. The window
/// width, when known, decides the nav rail unless the user saved a preference.
/// </summary>
public sealed record UiScaleInput(double WorkWidth, double WorkHeight, double DpiScale)
{
    public bool? NavPreference { get; init; }
    public double? WindowWidth { get; init; }
}

/// <summary>
/// The shell's layout scale and density, whether the nav rail is expanded, and the minimum
/// window size in unscaled DIPs.
/// </summary>
public sealed record UiScaleDecision(double Scale, UiDensity Density, bool NavExpanded, double MinWidth, double MinHeight);

/// <summary>
/// Fits the shell, designed for <see cref="DesignWidth"/> × <see cref="DesignHeight"/> DIPs, to
/// the work area of the monitor it is on.
/// </summary>
public static class UiScalePolicy
{
    public const double DesignWidth = 1280d;
    public const double DesignHeight = 800d;
    public const double MaxScale = 1.25d;
    public const double MinScale = 0.75d;
    /// <summary>
    /// The scale may not shrink text below this share of its size at 100 % DPI on the physical
    /// screen, so high-DPI screens may go smaller than 100 %-DPI ones.
    /// </summary>
    public const double MinPhysicalScale = 0.9d;
    public const double NavExpandedWidth = 220d;
    public const double NavCollapsedWidth = 72d;
    /// <summary>
    /// Width in unscaled DIPs from which the nav rail expands by itself.
    /// </summary>
    public const double NavExpandThreshold = 1100d;
    public const double MinContentWidth = 760d;
    public const double MinHeightDip = 560d;
    /// <summary>
    /// Share of the work area the window takes at most when it starts.
    /// </summary>
    public const double StartupShare = 0.9d;

    public static UiScaleDecision Decide(UiScaleInput input)
    {
        var scale = ScaleFor(input);
        var width = Valid(input.WindowWidth ?? 0) ? input.WindowWidth!.Value
            : StartupWidth(scale, input.WorkWidth);
        var navExpanded = input.NavPreference ?? width / scale >= NavExpandThreshold;
        var density = scale < 1d || Valid(input.WorkHeight) && input.WorkHeight / scale < DesignHeight
            ? UiDensity.Compact : UiDensity.Normal;
        return new UiScaleDecision(scale, density, navExpanded,
            MinContentWidth + NavWidth(navExpanded), MinHeightDip);
    }

    public static double NavWidth(bool expanded) => expanded ? NavExpandedWidth : NavCollapsedWidth;

    /// <summary>
    /// The design size at the decided scale, within <see cref="StartupShare"/> of the work area
    /// and never below the scaled minimum that still fits.
    /// </summary>
    public static (double Width, double Height) StartupSize(UiScaleDecision decision, UiScaleInput input)
        => FitSize(DesignWidth * decision.Scale, DesignHeight * decision.Scale,
            decision.MinWidth * decision.Scale, decision.MinHeight * decision.Scale,
            Valid(input.WorkWidth) ? input.WorkWidth * StartupShare : double.PositiveInfinity,
            Valid(input.WorkHeight) ? input.WorkHeight * StartupShare : double.PositiveInfinity);

    /// <summary>
    /// Clamps a size to the work area first, then raises it to the minimum, which itself yields
    /// to the work area.
    /// </summary>
    public static (double Width, double Height) FitSize(double width, double height,
        double minWidth, double minHeight, double workWidth, double workHeight)
        => (Fit(width, minWidth, workWidth), Fit(height, minHeight, workHeight));

    private static double Fit(double value, double min, double work)
    {
        var limit = Valid(work) ? work : double.PositiveInfinity;
        return Math.Max(Math.Min(value, limit), Math.Min(min, limit));
    }

    private static double ScaleFor(UiScaleInput input)
    {
        if (!Valid(input.WorkWidth) || !Valid(input.WorkHeight))
            return 1d;
        var fit = Math.Min(input.WorkWidth / DesignWidth, input.WorkHeight / DesignHeight);
        var floor = Valid(input.DpiScale) ? Math.Max(MinScale, MinPhysicalScale / input.DpiScale) : 1d;
        // Steps of 0.05 keep rounding noise between monitors from giving a new scale.
        var stepped = Math.Floor(fit * 20d) / 20d;
        return Math.Clamp(stepped, Math.Min(floor, 1d), MaxScale);
    }

    private static double StartupWidth(double scale, double workWidth)
        => Math.Min(DesignWidth * scale, Valid(workWidth) ? workWidth * StartupShare : double.PositiveInfinity);

    private static bool Valid(double value) => value > 0 && double.IsFinite(value);
}
