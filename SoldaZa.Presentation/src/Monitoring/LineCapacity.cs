namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Line capacity: download/upload throughput in Mbit/s.
/// The two directions are kept as separate, asymmetric values; no single "speed" value is produced.
/// </summary>
public sealed record LineCapacity(double DownloadMbps, double UploadMbps, long MeasuredAtUnixMs)
{
    /// <summary>
    /// A measurement older than this many days is no longer usable.
    /// </summary>
    public const int StaleAfterDays = 30;

    /// <summary>
    /// Decimal megabit: 1 Mbit = 1,000,000 bits, not 2^20.
    /// </summary>
    private const double BitsPerMegabit = 1_000_000;

    /// <summary>
    /// How old the measurement is, in days. Negative clock jumps can result in a negative value.
    /// </summary>
    public double AgeDays(long nowUnixMs) => (nowUnixMs - MeasuredAtUnixMs) / 86_400_000.0;

    /// <summary>
    /// Whether the measurement can be used at the given time: both directions are positive and finite,
    /// and the measurement is not older than <see cref="StaleAfterDays"/> days.
    /// </summary>
    public bool IsUsable(long nowUnixMs)
    {
        // Written as !(x > 0) rather than x <= 0 so that NaN is also rejected, because every
        // comparison with NaN is false.
        if (!(DownloadMbps > 0 && UploadMbps > 0) ||
            !double.IsFinite(DownloadMbps) || !double.IsFinite(UploadMbps))
        {
            return false;
        }

        var age = AgeDays(nowUnixMs);
        // A negative age means the timestamp is later than now, for example after the clock moved
        // back, and it is rejected. An age of exactly 30 days is still usable.
        return age >= 0 && age <= StaleAfterDays;
    }

    /// <summary>
    /// Download capacity in bit/s, rounded; 0 when the value is not positive or not finite.
    /// </summary>
    public ulong DownloadBitsPerSecond => ToBitsPerSecond(DownloadMbps);

    /// <summary>
    /// Upload capacity in bit/s, rounded; 0 when the value is not positive or not finite.
    /// </summary>
    public ulong UploadBitsPerSecond => ToBitsPerSecond(UploadMbps);

    private static ulong ToBitsPerSecond(double megabitsPerSecond)
    {
        if (!(megabitsPerSecond > 0) || !double.IsFinite(megabitsPerSecond))
        {
            return 0;
        }

        // The guard above keeps negatives and NaN away from the ulong cast. Example: 12.3456785
        // Mbps gives 12,345,678.5 bit/s, which rounds to 12,345,679.
        return (ulong)Math.Round(megabitsPerSecond * BitsPerMegabit, MidpointRounding.AwayFromZero);
    }

    public LineCapacitySettings ToSettings() => new()
    {
        DownloadMbps = DownloadMbps,
        UploadMbps = UploadMbps,
        MeasuredAtUnixMs = MeasuredAtUnixMs,
    };

    /// <summary>
    /// Restores a capacity from settings; returns <c>null</c> for a missing entry, a non-positive timestamp,
    /// or a speed that is not positive or not finite.
    /// </summary>
    public static LineCapacity? FromSettings(LineCapacitySettings? settings)
    {
        // Same value checks as IsUsable but without the age limit, so a stale measurement is still
        // restored and IsUsable decides later.
        if (settings is null || settings.MeasuredAtUnixMs <= 0 ||
            !double.IsFinite(settings.DownloadMbps) || !double.IsFinite(settings.UploadMbps) ||
            settings.DownloadMbps <= 0 || settings.UploadMbps <= 0)
        {
            return null;
        }

        return new LineCapacity(settings.DownloadMbps, settings.UploadMbps, settings.MeasuredAtUnixMs);
    }
}
