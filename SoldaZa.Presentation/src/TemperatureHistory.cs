using System.Runtime.CompilerServices;

namespace SoldaZa.Presentation;

/// <summary>
/// Keeps one ten-minute window of operational samples and derives its two
/// observable averages from the same bounded sequence. The bounded queue is a
/// backstop against sampler faults; normal plausible rates never approach it.
/// </summary>
public sealed class TemperatureHistory
{
    /// <summary>
    /// This is a count cap that applies on top of the ten-minute age cutoff and trims the oldest
    /// readings first.
    /// </summary>
    const int MaxReadings = 4096;
    readonly Queue<Reading> _readings = new();

    /// <summary>
    /// Adds a per-axis sample and returns the current trend. Readings older
    /// than ten minutes are discarded; the one-minute average is the subset
    /// within the narrower recent window. An absent sample is not recorded.
    /// </summary>
    public TemperatureTrend Update(long timestampMilliseconds, int? celsius)
    {
        // A null sample is not enqueued, but the pruning below still runs, so stale readings age
        // out even while the sensor is silent.
        if (celsius is { } value)
            _readings.Enqueue(new Reading(timestampMilliseconds, value));

        // The count cap applies before the age cutoff, so a burst of samples can never grow the
        // queue past 4096.
        while (_readings.Count > MaxReadings)
            _readings.Dequeue();

        var longCutoff = timestampMilliseconds - (long)TemperatureMath.LongWindow.TotalMilliseconds;
        // Pruning only looks at the front of the queue, which assumes timestamps arrive in
        // non-decreasing order.
        while (_readings.TryPeek(out var oldest) && oldest.AtMilliseconds < longCutoff)
            _readings.Dequeue();

        // The short window is a subset of the kept queue. With samples at 72 (t = −5 min) and 80
        // (t = −30 s), the short average is 80 and the long average is 76.
        var shortCutoff = timestampMilliseconds - (long)TemperatureMath.ShortWindow.TotalMilliseconds;
        var longTotal = 0d;
        var longCount = 0;
        var shortTotal = 0d;
        var shortCount = 0;

        foreach (var reading in _readings)
        {
            longTotal += reading.Celsius;
            longCount++;

            if (reading.AtMilliseconds >= shortCutoff)
            {
                shortTotal += reading.Celsius;
                shortCount++;
            }
        }

        // The current value is the raw sample, so it is null when this call carried no reading
        // even though the averages may still exist.
        return new TemperatureTrend(
            celsius,
            shortCount > 0 ? shortTotal / shortCount : null,
            longCount > 0 ? longTotal / longCount : null);
    }

    readonly record struct Reading(long AtMilliseconds, int Celsius);
}

/// <summary>
/// Shared temperature windows and formatting. Centralizing them prevents the
/// CPU and GPU surfaces from drifting into different averages or invented
/// labels for absent data.
/// </summary>
public static class TemperatureMath
{
    public const int ShortWindowMinutes = 1;
    public const int LongWindowMinutes = 10;
    /// <summary>
    /// Zero and below count as implausible, so a sensor reporting 0 is treated as absent, not as a
    /// cold reading.
    /// </summary>
    public const int MinPlausibleCelsius = 1;
    public const int MaxPlausibleCelsius = 125;

    public static readonly TimeSpan ShortWindow = TimeSpan.FromMinutes(ShortWindowMinutes);
    public static readonly TimeSpan LongWindow = TimeSpan.FromMinutes(LongWindowMinutes);

    /// <summary>
    /// Converts a finite value within the same plausibility ceiling used at the
    /// live sensor boundary, rounding once so every downstream statistic and
    /// formatted label describe the same displayed figure. Null means absent.
    /// </summary>
    public static int? ToPlausibleCelsius(double value) =>
        !double.IsFinite(value) || value < MinPlausibleCelsius || value > MaxPlausibleCelsius
            ? null
            : (int)Math.Round(value, MidpointRounding.AwayFromZero);

    /// <summary>
    /// The integer path repeats the range check, so tile values that skipped ToPlausibleCelsius are
    /// still suppressed when out of range.
    /// </summary>
    public static string? Format(int? celsius) =>
        celsius is >= MinPlausibleCelsius and <= MaxPlausibleCelsius
            ? celsius.Value.ToString(Localization.Loc.Instance.Culture) + " °C"
            : null;

    public static string? Format(double? celsius)
    {
        if (celsius is not { } value)
            return null;

        // format-after-round: the displayed average is ToPlausibleCelsius(...),
        // not the raw float.
        return Format(ToPlausibleCelsius(value));
    }
}
