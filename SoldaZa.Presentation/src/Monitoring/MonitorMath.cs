using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Saf adaptörler: Domain çekirdeklerini
/// (<c>CpuUsage.InstantPercent</c>, <c>ClockMath.FrequencyFromPerformance</c>,
/// <c>TemperatureMath.ToPlausibleCelsius</c>, <c>NetworkThroughputMath</c>)
/// IPC DTO isimleri ve ms birimine uyarlar.
/// </summary>
public static class MonitorMath
{
    /// <summary>
    /// One millisecond is 10,000 ticks of 100 ns.
    /// </summary>
    private const long HundredNsPerMillisecond = 10_000;
    /// <summary>
    /// Largest millisecond count whose 100 ns value still fits in a long, so the multiplication in
    /// Wall100Ns cannot overflow.
    /// </summary>
    private const long MaxElapsedMs = long.MaxValue / HundredNsPerMillisecond;
    /// <summary>
    /// Permille divided by 10 gives percent, e.g. 875 permille is 87.5%.
    /// </summary>
    private const double PermillePerPercent = 10.0;

    /// <summary>
    /// 1000 permille is full performance; any lower limit counts as throttled.
    /// </summary>
    public const uint NoPerformanceLimitPermille = 1000;

    /// <summary>Duvar-saat ms'ini 100ns olarak genişletir; sınır dışında
    /// (0, negatif, çok büyük) null.</summary>
    public static long? Wall100Ns(long elapsedMs) =>
        elapsedMs > 0 && elapsedMs <= MaxElapsedMs
            ? elapsedMs * HundredNsPerMillisecond
            : null;

    /// <summary>Örnek farkları saniyeye çevirir; sınır dışı değer null.</summary>
    public static double? Seconds(long elapsedMs) =>
        elapsedMs > 0 && elapsedMs <= MaxElapsedMs ? elapsedMs / 1000.0 : null;

    /// <summary>CPU-zamanı farkının duvar-saat süresine oranı, yüzde olarak;
    /// süre geçersizse null.</summary>
    public static double? ProcessCpuPercent(long cpuTimeDelta100Ns, long elapsedMs, int processorCount)
    {
        var wall100 = Wall100Ns(elapsedMs);
        return wall100 is { } elapsed
            ? CpuUsage.InstantPercent(cpuTimeDelta100Ns, elapsed, processorCount)
            : null;
    }

    /// <summary>Sistem geneli %CPU = 100 − Δidle/(Δelapsed·n); idle sayacı
    /// geri giderse null.</summary>
    public static double? SystemCpuPercent(
        long previousIdle100Ns,
        long currentIdle100Ns,
        long elapsedMs,
        int processorCount)
    {
        // A falling idle counter means a reset or wrap; returning null avoids a negative delta
        // producing a bogus 100%.
        if (currentIdle100Ns < previousIdle100Ns)
        {
            return null;
        }

        // The idle delta goes through the process formula, so the result is the idle percentage,
        // not the busy one.
        var busyRate = ProcessCpuPercent(
            currentIdle100Ns - previousIdle100Ns,
            elapsedMs,
            processorCount);
        // Busy percent is 100 minus idle, clamped because rounding can push idle above 100; e.g.
        // 30% idle gives 70% busy.
        return busyRate is { } busy
            ? Math.Clamp(100.0 - busy, 0.0, 100.0)
            : null;
    }

    /// <summary>Sistem geneli bellek kullanım yüzdesi; total 0 veya
    /// available>total ise null.</summary>
    public static double? MemoryUsedPercent(ulong totalBytes, ulong availableBytes)
    {
        // Rejecting available above total keeps the unsigned subtraction below from wrapping.
        if (totalBytes == 0 || availableBytes > totalBytes)
        {
            return null;
        }

        // E.g. 16 GiB total and 4 GiB available gives 75%.
        return 100.0 * (totalBytes - availableBytes) / totalBytes;
    }

    /// <summary>Commit kullanım yüzdesi 0..100; limit 0 ise null.</summary>
    public static double? CommitUsedPercent(ulong commitTotalBytes, ulong commitLimitBytes)
    {
        if (commitLimitBytes == 0)
        {
            return null;
        }

        // Clamped because a commit total above the limit would otherwise exceed 100%.
        return Math.Clamp(100.0 * commitTotalBytes / commitLimitBytes, 0.0, 100.0);
    }

    /// <summary>Binde değeri yüzdeye çevirir; sayaçlar etkin değilse null.</summary>
    public static double? PerformancePercent(uint permille, bool countersActive) =>
        countersActive ? permille / PermillePerPercent : null;

    /// <summary>Taban frekans ve performans yüzdesinden etkin MHz; taban 0
    /// ise null.</summary>
    public static int? EffectiveMhz(uint baseMhz, uint permille, bool countersActive) =>
        baseMhz == 0
            ? null
            : ClockMath.FrequencyFromPerformance(
                PerformancePercent(permille, countersActive),
                (int)baseMhz);

    /// <summary>Limit binde değeri 1000'in altındaysa true; sayaçlar etkin
    /// değilse null.</summary>
    public static bool? IsPerformanceLimited(uint limitPermille, bool countersActive) =>
        countersActive
            ? limitPermille < NoPerformanceLimitPermille
            : null;

    /// <summary>Termal ölçüm etkinse makul Celsius değeri, değilse null.</summary>
    public static int? Celsius(uint value, bool thermalActive) =>
        thermalActive ? TemperatureMath.ToPlausibleCelsius(value) : null;

    /// <summary>İki-nokta ağ hızı Mbit/s; ölçülmemiş veya geçersiz aralıkta
    /// null.</summary>
    public static double? MegabitsPerSecond(ulong deltaBytes, long elapsedMs, bool measured) =>
        measured && Seconds(elapsedMs) is { } seconds
            ? NetworkThroughputMath.MegabitsPerSecond(deltaBytes, seconds)
            : null;

    /// <summary>İki kümülatif bayt sayacının farkı.</summary>
    public static ulong? Delta(ulong previous, ulong current) =>
        NetworkThroughputMath.Delta(previous, current);

    /// <summary>Kümülatif bayt sayaçlarından Mbit/s; fark ve hız iki adımda
    /// hesaplanır.</summary>
    public static double? MegabitsPerSecond(ulong previousBytes, ulong currentBytes, long elapsedMs, bool measured)
    {
        // A null delta from the counter pair short-circuits to null before any elapsed time check.
        return Delta(previousBytes, currentBytes) is { } delta
            ? MegabitsPerSecond(delta, elapsedMs, measured)
            : null;
    }

    /// <summary>İki kümülatif CPU-zamanı arasındaki süreç CPU yüzdesi; sayaç
    /// geri giderse null.</summary>
    public static double? CollectorCpuPercent(
        long previousCpuTime100Ns,
        long currentCpuTime100Ns,
        long elapsedMs,
        int processorCount)
    {
        // Same guard as the system counter: a CPU time that goes backwards yields null rather than
        // a negative rate.
        if (currentCpuTime100Ns < previousCpuTime100Ns)
        {
            return null;
        }

        return ProcessCpuPercent(
            currentCpuTime100Ns - previousCpuTime100Ns,
            elapsedMs,
            processorCount);
    }
}
