/*
 * Wraps one CpuCore for selection lists, copying its topology ids at construction. It exposes
 * three independent observable selection flags that the toolkit's source generator turns into
 * bindable properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Presentation.Boost;

namespace SoldaZa.Presentation;

public sealed partial class CoreToggle(CpuCore core, bool isPerformance) : ObservableObject
{
    public uint CpuSetId { get; } = core.CpuSetId;
    public uint LogicalIndex { get; } = core.LogicalIndex;
    public uint CoreIndex { get; } = core.CoreIndex;
    public uint EfficiencyClass { get; } = core.EfficiencyClass;
    public uint LastLevelCacheIndex { get; } = core.LastLevelCacheIndex;
    public uint Group { get; } = core.Group;
    public bool IsPerformance { get; } = isPerformance;
    public string Kind { get; init; } = string.Empty;
    public string Label => string.IsNullOrEmpty(Kind) ? $"CPU {LogicalIndex}" : $"CPU {LogicalIndex} ({Kind})";
    /// <summary>
    /// For example, LogicalIndex 3 in group 1 with Kind P reads "G1 · CPU 3 (P)"; group 0 omits the
    /// prefix.
    /// </summary>
    public string RuleLabel => Group == 0 ? Label : $"G{Group} · {Label}";
    [ObservableProperty] private bool _isSelected;
    [ObservableProperty] private bool _isRuleSelected;
    [ObservableProperty] private bool _isAffinitySelected;
}
