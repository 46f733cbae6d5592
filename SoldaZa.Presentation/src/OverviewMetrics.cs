/*
 * Builds a system summary from one list of process rows. Compute derives CPU, memory, activity and
 * responsiveness totals, then ranks the five largest processes per metric through TopBy. The Pid 0
 * row's CPU value is treated as idle time to derive total CPU, and that row is left out of the
 * per-process sums and rankings. The display properties turn the stored numbers into
 * culture-formatted text and bar percentages.
 */
using System.Globalization;

namespace SoldaZa.Presentation;

/// <summary>
/// System overview derived from the process snapshot.
/// </summary>
public sealed record OverviewMetrics(
    double TotalCpuPercent,
    double UsedMemoryMb,
    double MemoryPercent,
    double? ResponsivenessPercent,
    int ProcessCount,
    int ActiveProcessCount,
    IReadOnlyList<OverviewTopRow> TopCpu,
    IReadOnlyList<OverviewTopRow> TopCpuAverage,
    IReadOnlyList<OverviewTopRow> TopMemory,
    IReadOnlyList<OverviewTopRow> TopThreads,
    SystemNetworkThroughput Network)
{
    public static OverviewMetrics Empty { get; } = new(
        0, 0, 0, null, 0, 0,
        Array.Empty<OverviewTopRow>(), Array.Empty<OverviewTopRow>(),
        Array.Empty<OverviewTopRow>(), Array.Empty<OverviewTopRow>(),
        SystemNetworkThroughput.Unknown);

    public string TotalCpuText => TotalCpuPercent.ToString("F0", CultureInfo.CurrentCulture) + "%";

    public string ResponsivenessText => ResponsivenessPercent is { } value
        ? value.ToString("F0", CultureInfo.CurrentCulture) + "%"
        : "—";

    public double ResponsivenessBarPercent => ResponsivenessPercent ?? 0.0;

    public string UsedMemoryText => FormatMb(UsedMemoryMb);

    /// <summary>
    /// The bar fills at 1000 processes, so 250 processes gives 25.
    /// </summary>
    public double ProcessBarPercent => Math.Min(ProcessCount / 10.0, 100.0);

    /// <summary>
    /// ProcessCount includes the Pid 0 row, but the active count does not.
    /// </summary>
    public double ActiveBarPercent => ProcessCount <= 0
        ? 0.0
        : Math.Min(ActiveProcessCount * 100.0 / ProcessCount, 100.0);

    public static OverviewMetrics Compute(
        IReadOnlyList<ProcessRow> rows,
        double totalPhysicalMb,
        double? responsivenessPercent = null,
        SystemNetworkThroughput? network = null)
    {
        var system = rows.FirstOrDefault(row => row.Pid == 0);
        var processes = rows.Where(row => row.Pid != 0).ToList();

        double total;
        // A Pid 0 CPU value of 85 gives a total of 15. Without one, the total is the summed
        // process CPU, capped at 100.
        if (system?.CpuPercent is { } idle)
        {
            total = Math.Clamp(100.0 - idle, 0.0, 100.0);
        }
        else
        {
            total = Math.Clamp(processes.Sum(row => row.CpuPercent ?? 0.0), 0.0, 100.0);
        }

        // Memory percent falls back to 0 when total physical memory is zero or negative.
        var usedMemory = processes.Sum(row => row.WorkingSetMb);
        var memoryPercent = totalPhysicalMb > 0
            ? Math.Clamp(usedMemory / totalPhysicalMb * 100.0, 0.0, 100.0)
            : 0.0;

        // A process counts as active at 1% CPU or more, and a missing value counts as 0.
        var active = processes.Count(row => (row.CpuPercent ?? 0.0) >= 1.0);
        // NaN or infinite input becomes null, which shows as a dash and an empty bar.
        var responsiveness = responsivenessPercent is { } raw && double.IsFinite(raw)
            ? (double?)Math.Clamp(raw, 0.0, 100.0)
            : null;

        return new OverviewMetrics(
            total,
            usedMemory,
            memoryPercent,
            responsiveness,
            rows.Count,
            active,
            TopBy(processes, row => row.CpuPercent, v => Percent(v)),
            TopBy(processes, row => row.CpuAveragePercent, v => Percent(v)),
            TopBy(processes, row => row.WorkingSetMb, FormatMb),
            TopBy(processes, row => row.ThreadCount, v => v.ToString("F0", CultureInfo.CurrentCulture)),
            network ?? SystemNetworkThroughput.Unknown);
    }

    private static IReadOnlyList<OverviewTopRow> TopBy(
        IReadOnlyList<ProcessRow> rows,
        Func<ProcessRow, double?> metric,
        Func<double, string> format)
    {
        // Rows without a value for the metric are dropped before the five highest are taken.
        var ranked = rows
            .Select(row => (Row: row, Value: metric(row)))
            .Where(item => item.Value.HasValue)
            .OrderByDescending(item => item.Value!.Value)
            .Take(5)
            .ToList();

        if (ranked.Count == 0)
        {
            return Array.Empty<OverviewTopRow>();
        }

        // Bars are scaled against the top entry, with a floor of 0.02. For example, values 40 and
        // 10 give 1.0 and 0.25. The epsilon prevents dividing by zero when the top value is 0.
        var max = Math.Max(ranked[0].Value!.Value, double.Epsilon);
        return ranked
            .Select(item => new OverviewTopRow(
                item.Row.Pid,
                item.Row.Name,
                format(item.Value!.Value),
                Math.Max(item.Value.Value / max, 0.02),
                item.Row.IsHot))
            .ToList();
    }

    private static string Percent(double value)
    {
        return value.ToString("F1", CultureInfo.CurrentCulture) + "%";
    }

    private static string FormatMb(double mb)
    {
        // 1536 shows as 1.5 GB, and 900 shows as 900 MB.
        return mb >= 1024.0
            ? (mb / 1024.0).ToString("F1", CultureInfo.CurrentCulture) + " GB"
            : mb.ToString("F0", CultureInfo.CurrentCulture) + " MB";
    }
}
