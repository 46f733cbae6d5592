using System.Runtime.CompilerServices;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

/// <summary>
/// An explicitly nullable view of one logical processor's recent temperature.
/// The current value is native truth; the averages are deterministic,
/// operational views of the same samples and must never substitute for it.
/// <see cref="ShortAverageText"/>/<see cref="LongAverageText"/> format the
/// averages through the same plausible rounding as a live sample, so the badge
/// fallbacks and the tile tooltip's <c>DetailText</c> name one temperature
/// rather than one per surface.
/// </summary>
public sealed record TemperatureTrend(int? CurrentCelsius, double? ShortAverageCelsius, double? LongAverageCelsius)
{
    public static TemperatureTrend Unknown { get; } = new(null, null, null);

    /// <summary>Any of the three values is known.</summary>
    public bool HasReading => CurrentCelsius.HasValue || ShortAverageCelsius.HasValue || LongAverageCelsius.HasValue;

    /// <summary>
    /// The current reading shows a dash when absent, while an absent average becomes an empty
    /// string so that DetailText can drop it.
    /// </summary>
    public string CurrentText => TemperatureMath.Format(CurrentCelsius) ?? "—";
    public string ShortAverageText => FormatAverage(TemperatureMath.ShortWindowMinutes, ShortAverageCelsius);
    public string LongAverageText => FormatAverage(TemperatureMath.LongWindowMinutes, LongAverageCelsius);

    public string DetailText
    {
        get
        {
            // Empty parts are skipped, so a lone average has no dangling separator, and no known
            // averages yields an empty string.
            var parts = new List<string>(capacity: 2);
            if (ShortAverageText.Length > 0)
                parts.Add(ShortAverageText);
            if (LongAverageText.Length > 0)
                parts.Add(LongAverageText);
            return string.Join(" · ", parts);
        }
    }

    static string FormatAverage(int windowMinutes, double? celsius)
    {
        var value = TemperatureMath.Format(celsius);
        // A null result covers both no samples and an average outside the plausible range, so
        // neither produces a label.
        return value is null
            ? string.Empty
            : Loc.Instance.Format("Overview.TemperatureAverageFormat", windowMinutes, value);
    }
}
