namespace SoldaZa.Presentation.Boost;

/// <summary>The per-machine frequency and cache verdict cached in ~/.soldaza/cpu-profile.json --
/// what the mask assembly and the culprit selection actually consume (via the CpuLayout
/// enrichment) in place of the layout-only fallback. <see cref="IsMeasured"/> = False means "no
/// usable data" -- a caller treats that exactly like having no profile at all (the layout-only
/// fallback), without a special case.</summary>
public sealed record CpuMachineProfile(
    bool IsMeasured,
    IReadOnlyList<PhysicalCoreKey> FavoredCores,
    bool IsCacheAsymmetric,
    uint PreferredCacheIndex)
{
    /// <summary>The group of the preferred last-level-cache instance, when known.</summary>
    public uint? PreferredCacheGroup { get; init; }

    /// <summary>The single fastest physical core, when one stands out on its own.</summary>
    public PhysicalCoreKey? SoleFastestCore { get; init; }

    /// <summary>True when this exact (group, core) tested frequency-favored on this machine
    /// (an 11% frequency spread). Always False for <see cref="Unmeasured"/>.</summary>
    public bool IsFavored(uint group, uint coreIndex)
        => IsMeasured && FavoredCores.Contains(new PhysicalCoreKey(group, coreIndex));

    /// <summary>True when this exact (group, core) is the recorded sole fastest core.
    /// Always False for <see cref="Unmeasured"/>.</summary>
    public bool IsSoleFastest(uint group, uint coreIndex)
        => IsMeasured && SoleFastestCore == new PhysicalCoreKey(group, coreIndex);

    /// <summary>
    /// The shared "no usable data" value: IsMeasured is false, so IsFavored and IsSoleFastest
    /// always return false whatever the other fields hold. The zero PreferredCacheIndex and empty
    /// FavoredCores are placeholders that those checks never read, so callers need no null or empty
    /// special case.
    /// </summary>
    public static CpuMachineProfile Unmeasured { get; } = new(false, [], false, 0);
}
