using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Assistant;

public sealed partial class AssistantToolExecutor
{
    /// <summary>
    /// The stable word for a rule's managed cores: the layout's performance or efficiency set on a
    /// hybrid CPU, otherwise "custom".
    /// </summary>
    private static string CoresWire(IReadOnlyList<uint> cpuSetIds, CpuLayout layout) => CoresKind(cpuSetIds, layout) switch
    {
        AssistantCores.Performance => "performance_cores",
        AssistantCores.Efficiency => "efficiency_cores",
        _ => "custom",
    };

    /// <summary>The same choice in the user's language; a custom set names its core count.</summary>
    private static string CoresText(IReadOnlyList<uint> cpuSetIds, CpuLayout layout) => CoresKind(cpuSetIds, layout) switch
    {
        AssistantCores.Performance => Loc.Instance["Assistant.Cores.Performance"],
        AssistantCores.Efficiency => Loc.Instance["Assistant.Cores.Efficiency"],
        _ => Loc.Instance.Format("Assistant.Cores.Custom", cpuSetIds.Distinct().Count()),
    };

    private static AssistantCores CoresKind(IReadOnlyList<uint> cpuSetIds, CpuLayout layout) =>
        !layout.IsHybrid || cpuSetIds.Count == 0 ? AssistantCores.Custom
        : SameSet(layout.PerformanceSetIds, cpuSetIds) ? AssistantCores.Performance
        : SameSet(layout.EfficiencySetIds, cpuSetIds) ? AssistantCores.Efficiency
        : AssistantCores.Custom;

    private enum AssistantCores { Custom, Performance, Efficiency }
}
