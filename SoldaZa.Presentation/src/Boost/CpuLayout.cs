namespace SoldaZa.Presentation.Boost;

/// <summary>
/// One physical core's logical processors — all CPU set ids that share a (group, core index) identity.
/// </summary>
public sealed record PhysicalCore(
    uint Group,
    uint CoreIndex,
    uint LastLevelCacheIndex,
    uint EfficiencyClass,
    IReadOnlyList<uint> CpuSetIds);

/// <summary>
/// The physical cores of one group that share a last-level cache.
/// </summary>
public sealed record LlcCluster(uint Group, uint LastLevelCacheIndex, IReadOnlyList<PhysicalCore> Cores);

/// <summary>
/// Derived purely from the controller's <see cref="Contracts.V1.LogicalProcessor"/>
/// inventory.
///
/// The empty default is distinguishable from a real machine via <see cref="IsEmpty"/>.
/// </summary>
public sealed class CpuLayout
{
    public static CpuLayout Empty { get; } = new(Array.Empty<CpuCore>());

    private CpuLayout(IReadOnlyList<CpuCore> cores)
    {
        Cores = cores;

        if (cores.Count == 0)
        {
            // IsSingleGroup and MaxEfficiencyClass are left false and 0 here, so an empty layout
            // also refuses every affinity mask.
            IsHybrid = false;
            PerformanceSetIds = Array.Empty<uint>();
            EfficiencySetIds = Array.Empty<uint>();
            PhysicalCores = Array.Empty<PhysicalCore>();
            LlcClusters = Array.Empty<LlcCluster>();
            return;
        }

        IsSingleGroup = cores.All(core => core.Group == cores[0].Group);

        // Hybrid only when the cores do not all carry the same efficiency class.
        uint maxEfficiency = cores.Max(core => core.EfficiencyClass);
        uint minEfficiency = cores.Min(core => core.EfficiencyClass);
        IsHybrid = maxEfficiency != minEfficiency;
        MaxEfficiencyClass = maxEfficiency;

        // The highest efficiency class marks the fast cores. With classes 0 and 1, class 1 ids
        // become performance ids and class 0 ids efficiency ids.
        PerformanceSetIds = [.. cores
            .Where(core => core.EfficiencyClass == maxEfficiency)
            .Select(core => core.CpuSetId)];
        // On a non-hybrid machine every core has the highest class, so all ids are performance ids
        // and the efficiency list stays empty.
        EfficiencySetIds = IsHybrid
            ? [.. cores.Where(core => core.EfficiencyClass < maxEfficiency).Select(core => core.CpuSetId)]
            : [];

        // Same (group, coreIndex) => one physical core identity.
        PhysicalCores = [.. cores
            .GroupBy(core => (core.Group, core.CoreIndex))
            .OrderBy(group => group.Key.Group)
            .ThenBy(group => group.Key.CoreIndex)
            .Select(
                group =>
                {
                    var (coreGroup, coreIndex) = group.Key;
                    // Logical processors of one core should agree on cache and class; taking the
                    // lowest cache index and highest class keeps the result deterministic if they
                    // differ.
                    uint llc = group.Min(core => core.LastLevelCacheIndex);
                    uint efficiency = group.Max(core => core.EfficiencyClass);
                    IReadOnlyList<uint> setIds = [.. group.Select(core => core.CpuSetId)];
                    return new PhysicalCore(coreGroup, coreIndex, llc, efficiency, setIds);
                })];

        // Clusters are built from the already merged physical cores, so a core appears in exactly
        // one cluster and only once.
        LlcClusters = [.. PhysicalCores
            .GroupBy(core => (core.Group, core.LastLevelCacheIndex))
            .OrderBy(group => group.Key.Group)
            .ThenBy(group => group.Key.LastLevelCacheIndex)
            .Select(group =>
            {
                var (llcGroup, llcIndex) = group.Key;
                IReadOnlyList<PhysicalCore> cores = [.. group];
                return new LlcCluster(llcGroup, llcIndex, cores);
            })];
    }

    public IReadOnlyList<CpuCore> Cores { get; }
    public bool IsEmpty => Cores.Count == 0;

    public int LogicalCount => Cores.Count;

    public bool IsHybrid { get; }
    public bool IsSingleGroup { get; }
    public uint MaxEfficiencyClass { get; }

    public IReadOnlyList<uint> PerformanceSetIds { get; }
    public IReadOnlyList<uint> EfficiencySetIds { get; }
    public IReadOnlyList<PhysicalCore> PhysicalCores { get; }
    public IReadOnlyList<LlcCluster> LlcClusters { get; }

    /// <summary>
    /// Affinity mask of the given CPU set ids; 0 when none are given, the layout
    /// spans several groups, an id is unknown, or a logical index is 64 or above.
    /// </summary>
    public ulong AffinityMaskFor(IReadOnlyList<uint> cpuSetIds)
    {
        ArgumentNullException.ThrowIfNull(cpuSetIds);

        // Bits of a single ulong cannot tell processor groups apart, so a layout spanning several
        // groups yields no mask even if every requested id sits in one group.
        if (cpuSetIds.Count == 0 || !IsSingleGroup)
        {
            return 0;
        }

        ulong mask = 0;
        foreach (uint cpuSetId in cpuSetIds)
        {
            bool found = false;
            foreach (var core in Cores)
            {
                if (core.CpuSetId == cpuSetId)
                {
                    // An index of 64 or more cannot be shifted into a ulong, so the whole mask is
                    // abandoned rather than silently dropping that processor.
                    if (core.LogicalIndex >= 64)
                    {
                        return 0;
                    }

                    // Duplicate ids just set the same bit again. Logical indices 0, 2 and 5 give
                    // 0b100101 = 37.
                    mask |= 1UL << (int)core.LogicalIndex;
                    found = true;
                    break;
                }
            }

            // One unknown id voids the whole result; a partial mask would pin work to fewer
            // processors than requested.
            if (!found)
            {
                return 0;
            }
        }

        return mask;
    }

    public static CpuLayout FromCores(IEnumerable<CpuCore> cores)
    {
        // Sorting by group then logical index fixes the order of Cores and of the performance and
        // efficiency id lists whatever order the inventory arrives in.
        var sorted = cores.OrderBy(core => core.Group).ThenBy(core => core.LogicalIndex).ToArray();
        // An empty inventory returns the shared Empty instance, so IsEmpty is the test for "no
        // data" and the constructor never runs Max or Min on an empty list.
        return sorted.Length == 0 ? Empty : new CpuLayout(sorted);
    }

    public static CpuLayout FromProcessors(IEnumerable<Contracts.V1.LogicalProcessor> processors)
    {
        return FromCores(
            processors.Select(processor => new CpuCore(
                processor.CpuSetId,
                processor.LogicalIndex,
                processor.CoreIndex,
                processor.EfficiencyClass,
                processor.LastLevelCacheIndex,
                processor.Group)));
    }
}

/// <summary>
/// One physical core, identified by (group, coreIndex).
/// </summary>
public readonly record struct PhysicalCoreKey(uint Group, uint CoreIndex);
