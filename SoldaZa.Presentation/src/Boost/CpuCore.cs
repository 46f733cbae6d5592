namespace SoldaZa.Presentation.Boost;

/// <summary>
/// One schedulable CPU. CpuSetId is the stable identity Windows uses to address its
/// core in CPU Sets; LogicalIndex is the position the OS enumerates it at, which is
/// what the user's own engine accepts.
/// </summary>
public readonly record struct CpuCore(
    uint CpuSetId,
    uint LogicalIndex,
    uint CoreIndex,
    uint EfficiencyClass,
    uint LastLevelCacheIndex,
    uint Group);
