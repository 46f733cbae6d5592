/*
 * Holds an optional current, peak-core and base CPU clock in megahertz and turns them into the
 * overview's display strings. Formatting and the percent-of-base math go through ClockMath, and
 * the detail wording comes from localized format keys.
 */
using System.Collections.Generic;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

/// <summary>The overview's CPU clock.</summary>
public sealed record CpuClockInfo(int? CurrentMhz, int? PeakCoreMhz, int? BaseMhz)
{
    /// <summary>
    /// All three clocks are null, so CurrentText and DetailText both fall back to the dash.
    /// </summary>
    public static CpuClockInfo Unknown { get; } = new(null, null, null);

    public string CurrentText => ClockMath.FormatGigahertz(CurrentMhz) ?? "—";

    public int? PercentOfBase => ClockMath.PercentOf(CurrentMhz, BaseMhz);
    public bool IsAboveBase => ClockMath.IsAboveBase(CurrentMhz, BaseMhz);

    public string DetailText
    {
        get
        {
            var peak = ClockMath.FormatGigahertz(PeakCoreMhz);
            var nominal = ClockMath.FormatGigahertz(BaseMhz);
            var ratio = PercentOfBase;

            var parts = new List<string>(3);
            if (peak is not null)
                parts.Add(Loc.Instance.Format("Overview.ClockPeakFormat", peak));
            if (nominal is not null)
                parts.Add(Loc.Instance.Format("Overview.ClockBaseFormat", nominal));
            if (ratio is { } percent)
                parts.Add(Loc.Instance.Format("Overview.ClockRatioFormat", percent));
            // A piece is added only when its value could be formatted, so a record with only
            // BaseMhz yields just the base text, and one with nothing yields a dash.
            return parts.Count == 0 ? "—" : string.Join(" · ", parts);
        }
    }
}
