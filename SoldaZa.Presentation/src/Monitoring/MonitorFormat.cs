/*
 * Turns monitoring quantities into localized display strings. Absent, non-finite, unmeasured or
 * out-of-range inputs become the localized Unknown text rather than an invented number. Byte
 * counts are divided by binary units, durations are split into minutes and seconds, and Unix
 * millisecond timestamps are shown in local time.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>Formats service quantities with an explicit Unknown representation instead of inventing zero/measured values.</summary>
internal static class MonitorFormat
{
    private const double BytesPerMebibyte = 1024.0 * 1024.0;
    private const double BytesPerGibibyte = 1024.0 * 1024.0 * 1024.0;

    public static string Unknown => Loc.Instance["Monitor.Unknown"];

    /// <summary>
    /// NaN and infinities yield Unknown, as null does.
    /// </summary>
    public static string Percent(double? value)
        => value is { } number && double.IsFinite(number)
            ? Loc.Instance.Format("Monitor.PercentFormat", number)
            : Unknown;

    public static string Mbps(double? value)
        => value is { } number && double.IsFinite(number)
            ? Loc.Instance.Format("Monitor.MbpsFormat", number)
            : Unknown;

    public static string Mhz(int? value)
    {
        if (value is not { } number)
            return Unknown;
        return Loc.Instance.Format("Monitor.MhzFormat", number);
    }

    public static string Celsius(int? value) => TemperatureMath.Format(value) ?? Unknown;

    public static string Celsius(double? value) => TemperatureMath.Format(value) ?? Unknown;

    public static string ThrottleReasons(IEnumerable<MonitorThrottleReason> reasons, bool measured)
    {
        if (!measured)
            return Unknown;
        // Unspecified and duplicate reasons are dropped. An empty result gives the localized none
        // text, which differs from the Unknown shown when nothing was measured.
        var labels = reasons
            .Where(reason => reason != MonitorThrottleReason.Unspecified)
            .Distinct()
            .Select(reason => Loc.Instance[LocKeys.ForMonitorThrottleReason(reason)])
            .ToArray();
        return labels.Length == 0 ? Loc.Instance["Monitor.ThrottleNone"] : string.Join(" · ", labels);
    }

    /// <summary>
    /// For example, 1,572,864 bytes is passed as 1.5 to the format string; measured defaults to
    /// true here but not in Gibibytes.
    /// </summary>
    public static string Mebibytes(ulong bytes, bool measured = true) => measured
            ? Loc.Instance.Format("Monitor.MebibytesFormat", bytes / BytesPerMebibyte)
            : Unknown;

    public static string Gibibytes(ulong bytes, bool measured) => measured
            ? Loc.Instance.Format("Monitor.GibibytesFormat", bytes / BytesPerGibibyte)
            : Unknown;

    public static string Duration(long milliseconds)
    {
        // Negative input clamps to zero and integer division drops partial seconds: 125,900 ms
        // gives 125 s, formatted as 2 minutes and 5 seconds.
        var seconds = Math.Max(milliseconds, 0) / 1000;
        return seconds >= 60
            ? Loc.Instance.Format("Monitor.DurationMinutesFormat", seconds / 60, seconds % 60)
            : Loc.Instance.Format("Monitor.DurationSecondsFormat", seconds);
    }

    public static string Time(long atUnixMs)
    {
        // Zero or negative timestamps count as unset; values outside the DateTimeOffset range
        // throw ArgumentOutOfRangeException, which is caught as Unknown.
        if (atUnixMs <= 0)
            return Unknown;
        try
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(atUnixMs).ToLocalTime().ToString("HH:mm:ss");
        }
        catch (ArgumentOutOfRangeException) { return Unknown; }
    }

    public static string SessionTime(long startedAtUnixMs)
    {
        // This uses the same unset and out-of-range handling as Time, but shows the day and month
        // in place of the seconds.
        if (startedAtUnixMs <= 0)
            return Unknown;
        try
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(startedAtUnixMs).ToLocalTime()
            .ToString("dd.MM HH:mm");
        }
        catch (ArgumentOutOfRangeException) { return Unknown; }
    }

    public static string Source(MonitorSampleSource source) => Loc.Instance[LocKeys.ForMonitorSource(source)];
}
