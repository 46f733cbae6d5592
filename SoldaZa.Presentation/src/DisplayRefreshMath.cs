namespace SoldaZa.Presentation;

/// <summary>
/// Pure classification of a display's refresh rate against the monitor's
/// own maximum, kept separate from <see cref="WmiDisplayController"/> so
/// it is unit-testable without hardware or WMI.
/// </summary>
public static class DisplayRefreshMath
{
    /// <summary>The same deadband the backend uses for every other
    /// percent-of-ideal enforcement, so the surfaces agree.</summary>
    public const int RefreshToleranceHz = 5;

    /// <summary>
    /// Whether the display is actually below its own maximum — the only
    /// case the surface should flag. Deliberately judged against the
    /// monitor's continuous EnumDisplaySettings maximum and never against
    /// a fixed 60 Hz, so a genuine 120 Hz panel never looks degraded; and
    /// tolerance-gated in the same place the value is decided, so a
    /// rounded 59 Hz against a 60 Hz maximum does not flicker the badge.
    /// Unknown on either side is absence, never a reading at the floor.
    /// </summary>
    public static bool IsBelowMax(int? currentHz, int? maxHz) =>
        currentHz is { } current && current > 0
        && maxHz is { } max && max > 0
        && max - current > RefreshToleranceHz;
}
