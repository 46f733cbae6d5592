/*
 * Immutable display model of current and peak rates in Mbps plus link speed. It exposes formatted
 * text and bar fill percentages, and missing or non-finite values render as the localized unknown
 * text.
 */
using System.Globalization;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

public sealed record SystemNetworkThroughput(
    double? DownMbps,
    double? UpMbps,
    ulong? LinkSpeedBitsPerSecond)
{
    public string DownText => Text(DownMbps);

    public string UpText => Text(UpMbps);

    public double? DownPeakMbps { get; init; }

    public double? UpPeakMbps { get; init; }

    public string DownPeakText => Text(DownPeakMbps);

    public string UpPeakText => Text(UpPeakMbps);

    public string DownBarHint =>
        string.Format(CultureInfo.CurrentCulture, Loc.Instance["Net.DownPeakHintFormat"], DownPeakText);

    public string UpBarHint =>
        string.Format(CultureInfo.CurrentCulture, Loc.Instance["Net.UpPeakHintFormat"], UpPeakText);

    /// <summary>
    /// Fills the bar relative to the rolling peak, so 5 of 20 Mbps gives 25. A missing or zero peak
    /// gives 0.
    /// </summary>
    public double DownBarPercent => NetworkThroughputMath.ObservedPeakPercent(DownMbps, DownPeakMbps) ?? 0;

    public double UpBarPercent => NetworkThroughputMath.ObservedPeakPercent(UpMbps, UpPeakMbps) ?? 0;

    /// <summary>
    /// A positive link speed is shown in megabits with two decimals; null or zero shows the unknown
    /// text.
    /// </summary>
    public string LinkSpeedText =>
        LinkSpeedBitsPerSecond is > 0 and var bits
            ? NetworkThroughputMath.Format(bits / 1_000_000d)
            : Loc.Instance["Net.Unknown"];

    private static string Text(double? value) =>
        value is { } measured && double.IsFinite(measured)
            ? NetworkThroughputMath.Format(measured)
            : Loc.Instance["Net.Unknown"];

    public static SystemNetworkThroughput Unknown { get; } = new(null, null, null);
}
