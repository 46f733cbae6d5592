/*
 * Holds a CPU's model name and core, thread and clock figures and turns them into two display
 * strings, a model label and a detail line, reading localized text from Loc.Instance each time a
 * property is read.
 */
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

/// <summary>
/// Identity-only CPU hardware snapshot.
/// </summary>
public sealed record CpuHardwareInfo(
    string ModelName,
    int? PhysicalCoreCount,
    int LogicalProcessorCount,
    int? PerformanceCoreCount,
    int? EfficiencyCoreCount,
    int? ClockMhz)
{
    /// <summary>
    /// With an empty name, a zero logical count and null optional fields, ModelText falls back to
    /// the unknown label and DetailText returns "—".
    /// </summary>
    public static CpuHardwareInfo Unknown { get; } = new(
        ModelName: string.Empty,
        PhysicalCoreCount: null,
        LogicalProcessorCount: 0,
        PerformanceCoreCount: null,
        EfficiencyCoreCount: null,
        ClockMhz: null);

    public string ModelText => ModelName.Length > 0
        ? ModelName
        : Loc.Instance["Overview.HardwareUnknown"];

    public string DetailText
    {
        get
        {
            var parts = new List<string>(capacity: 3);

            // The topology text needs both counts to be positive; with, say, a null physical count
            // and 8 logical processors, the threads-only format is used instead.
            if (PhysicalCoreCount is > 0 && LogicalProcessorCount > 0)
                parts.Add(Loc.Instance.Format("Overview.CpuTopologyFormat", PhysicalCoreCount.Value, LogicalProcessorCount));
            else if (LogicalProcessorCount > 0)
                parts.Add(Loc.Instance.Format("Overview.CpuThreadsFormat", LogicalProcessorCount));

            // The performance/efficiency split appears only when both counts are positive.
            if (PerformanceCoreCount is > 0 && EfficiencyCoreCount is > 0)
                parts.Add(Loc.Instance.Format("Overview.CpuHybridFormat", PerformanceCoreCount.Value, EfficiencyCoreCount.Value));

            // Converts megahertz to gigahertz with two decimals in the localized culture, e.g.
            // 3600 gives 3.60 GHz where the culture uses a dot.
            if (ClockMhz is > 0)
                parts.Add((ClockMhz.Value / 1000.0).ToString("F2", Loc.Instance.Culture) + " GHz");

            return parts.Count > 0 ? string.Join(" · ", parts) : "—";
        }
    }
}
