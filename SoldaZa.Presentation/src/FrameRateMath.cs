using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

/// <summary>
/// Shared rounding/format rules for FPS and metric-window labels so the HUD and the Coreboard
/// stay visually consistent.
/// </summary>
public static class FrameRateMath
{
    public static string? Format(double? fps)
    {
        if (fps is not { } value || !double.IsFinite(value) || value <= 0)
            return null;
        // Rounds 59.5 to 60; null for a missing, non-finite or non-positive value, so no label is
        // shown.
        return Math.Round(value, MidpointRounding.AwayFromZero)
                   .ToString("0", Loc.Instance.Culture)
               + " fps";
    }

    /// <summary>
    /// Compact rolling-window duration: "10" for the 10 s stat window, "0.5" for the 500 ms poll
    /// window. Returns null for a non-positive window rather than inventing a duration.
    /// </summary>
    public static string? FormatWindowSeconds(uint windowMilliseconds)
    {
        var seconds = windowMilliseconds / 1000.0;
        // Windows of 10 s or more drop the decimal: 10000 ms gives "10" and 15500 ms gives "16".
        if (seconds >= 10.0)
            return seconds.ToString("0", Loc.Instance.Culture);
        var rounded = Math.Round(seconds, 1, MidpointRounding.AwayFromZero);
        // Values under 50 ms round to 0.0 and return null; for example, 500 ms gives "0.5".
        return rounded > 0 ? rounded.ToString("0.0", Loc.Instance.Culture) : null;
    }
}
