using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Presentation.Boost;

/// <summary>
/// One visible process, named by its whole identity. Two processes on one machine
/// can share a <c>Pid</c> (reuse after a crash), so identity travels as a pair of
/// Pid and start time and is compared as a pair.
/// </summary>
public readonly record struct BoostTarget(uint Pid, long StartTime, string Name);

/// <summary>
/// What was found, with the category it was named under.
/// </summary>
public sealed record BoostCandidate(
    BoostTarget Target,
    SideAppCategory Category,
    double? CpuPercent,
    long? WorkingSetBytes,
    IReadOnlyList<uint> CurrentCpuSetIds);

/// <summary>
/// A single step changes one aspect of one process; Priority is Normal for every kind except
/// Priority steps.
/// </summary>
public sealed record BoostPlanStep(
    BoostTarget Target,
    BoostStepKind Kind,
    IReadOnlyList<uint> CpuSetIds,
    PriorityClass Priority,
    BoostPlanReason Reason)
{
    /// <summary>
    /// The GPU priority a <c>GpuPriority</c> step applies.
    /// </summary>
    public GpuPriority GpuPriority { get; init; }

    /// <summary>
    /// The pin mask of an <c>Affinity</c> step; zero otherwise.
    /// </summary>
    public ulong AffinityMask { get; init; }
}
