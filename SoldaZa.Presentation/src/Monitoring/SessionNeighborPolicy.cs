using SoldaZa.Presentation.Licensing;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>One process of a session snapshot, exactly as the retrospective report
/// receives it. Resource fields are absent, not zero, when no sample was offered
/// or the figure is unknown.</summary>
public readonly record struct NeighborObservation(
    uint Pid,
    long StartTime,
    string Name,
    double? CpuPercent,
    long? WorkingSetBytes,
    double? GpuPercent);

/// <summary>One observation's neighbour standing: the catalogue category and the
/// resource-rival marks.</summary>
public readonly record struct NeighborVerdict(
    SideAppCategory Category,
    bool CpuRival,
    bool MemoryRival,
    bool GpuRival)
{
    /// <summary>Verdict of an infra/never-neighbour name: not a neighbour, no marks.</summary>
    public static NeighborVerdict None { get; } = new(
        SideAppCategory.Unknown, CpuRival: false, MemoryRival: false, GpuRival: false);

    /// <summary>True iff the observation carries a catalogue category.</summary>
    public bool InCatalog => Category != SideAppCategory.Unknown;

    /// <summary>True iff any resource mark is set.</summary>
    public bool IsResourceRival => CpuRival || MemoryRival || GpuRival;

    /// <summary>True iff the observation is a neighbour at all.</summary>
    public bool IsNeighbor => InCatalog || IsResourceRival;
}

/// <summary>
/// Pure session-neighbour policy: the presentation judge the retrospective report
/// and the recommendation consult offline so the verdict never depends on a
/// pipeline. Stateless—no locks, fakes or timing.
/// </summary>
public static class SessionNeighborPolicy
{
    /// <summary>Name-only, version-free denies: a neighbourhood scan must never
    /// count <c>system</c>/<c>idle</c>/... or the application's own processes.</summary>
    public static IReadOnlySet<string> NeverNeighbors { get; } =
        new HashSet<string>(new[]
            {
                "idle", "system", "system idle process", "registry", "memory compression",
                "secure system",
            }, StringComparer.OrdinalIgnoreCase)
            .Union(SideAppCatalog.SelfProcessNames, StringComparer.OrdinalIgnoreCase)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>True iff the bare image leaf name (any case, the last extension
    /// stripped) is a NeverNeighbor, or the name is empty. Whitespace-tolerant.</summary>
    public static bool IsNeverNeighbor(string imageName)
    {
        // Null, empty or whitespace names are excluded as never-neighbours rather than classified.
        if (string.IsNullOrWhiteSpace(imageName))
        {
            return true;
        }

        string trimmed = imageName.Trim();
        int dot = trimmed.LastIndexOf('.');
        // Only a dot past the first character cuts the name, so "system.exe" checks as "system"
        // while ".idle" stays whole; only the last extension goes, so "idle.foo.exe" checks as
        // "idle.foo".
        string bare = dot > 0 ? trimmed.Substring(0, dot) : trimmed;
        return NeverNeighbors.Contains(bare);
    }

    /// <summary>The neighbour judge: catalogue category by the
    /// <c>SideAppCatalog.Classify</c> name judge, CPU rival = CPU percent &gt;= the
    /// given rival percent, memory rival = working set &gt;= the given rival bytes,
    /// GPU rival = GPU percent &gt;= the policy's GPU rival percent. Inputs are the
    /// absolute figures the report carries (CPU a percent of the machine);
    /// absent/non-finite counts as below. The game itself, the never-neighbours
    /// and a missing policy judge <see cref="NeighborVerdict.None">None</see>.</summary>
    public static NeighborVerdict Judge(
        NeighborObservation observation,
        bool isTheGame,
        double? cpuRivalPercent,
        long? memoryRivalBytes,
        SessionAnalysisParameters? policy = null)
    {
        // A missing policy silences every mark and the catalogue category too, because the GPU
        // threshold exists only on the policy.
        if (policy is null || isTheGame || IsNeverNeighbor(observation.Name))
        {
            return NeighborVerdict.None;
        }

        // The category is kept even when no resource mark is set, so a quiet catalogued process is
        // still a neighbour through InCatalog.
        SideAppCategory category = SideAppCatalog.Classify(observation.Name);
        // An absent threshold turns its rival mark off entirely. The comparison is inclusive, so
        // with a rival of 25 a CPU figure of exactly 25.0 counts.
        bool cpuRival = cpuRivalPercent is { } rival
            && observation.CpuPercent is { } cpu && double.IsFinite(cpu) && cpu >= rival;
        // Working set is already a whole byte count and needs no finiteness check; 512 MiB against
        // a 512 MiB rival counts as a rival.
        bool memoryRival = memoryRivalBytes is { } rivalBytes
            && observation.WorkingSetBytes is { } workingSet && workingSet >= rivalBytes;
        bool gpuRival = observation.GpuPercent is { } gpu && double.IsFinite(gpu)
            && gpu >= policy.GpuRivalPercent;
        return new NeighborVerdict(category, cpuRival, memoryRival, gpuRival);
    }
}
