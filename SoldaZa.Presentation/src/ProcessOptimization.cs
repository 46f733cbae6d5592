/*
 * Describes one applied process optimization and builds its localized label and tooltip. Any kind
 * not listed maps to the GPU priority key.
 */
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

/// <summary>一次真实生效的优化动作（当前值 → 已应用）。</summary>
public sealed record ProcessOptimization(
    OptimizationKind Kind,
    OptimizationSource Source,
    string PreviousText,
    string AppliedText)
{
    /// <summary>可本地化的优化项名称。</summary>
    public string Label => Loc.Instance[Kind switch
    {
        OptimizationKind.Priority => "Optimization.Priority",
        OptimizationKind.CpuSets => "Optimization.CpuSets",
        OptimizationKind.Affinity => "Optimization.Affinity",
        OptimizationKind.IoPriority => "Optimization.IoPriority",
        OptimizationKind.MemoryPriority => "Optimization.MemoryPriority",
        OptimizationKind.Efficiency => "Optimization.Efficiency",
        _ => "Optimization.GpuPriority",
    }];

    /// <summary>
    /// A null or empty previous value appears as a dash in the tooltip.
    /// </summary>
    public string Tip => Loc.Instance.Format("Optimization.Tip", Label,
        string.IsNullOrEmpty(PreviousText) ? "—" : PreviousText, AppliedText);
}
