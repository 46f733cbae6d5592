using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Presentation.Boost;

/// <summary>
/// What <see cref="BoostPlanPolicy.Build"/> decided: the steps to send, the targets as the preview
/// shows them, the declines with their reasons, and the claimed effect.
/// </summary>
public sealed record BoostPlan(
    IReadOnlyList<BoostPlanStep> Steps,
    IReadOnlyList<BoostPlanTarget> Targets,
    IReadOnlyList<BoostPlanDecline> Declines,
    BoostPlanEffect Effect)
{
    /// <summary>Nothing to do and nothing to explain.</summary>
    public static BoostPlan Empty { get; } = new([], [], [], BoostPlanEffect.None);
}

/// <summary>
/// One process the plan touches: its current placement and what the plan gives it. An empty
/// <see cref="TargetCpuSetIds"/> means no move; Normal priorities mean unchanged.
/// </summary>
public sealed record BoostPlanTarget(
    BoostTarget Target,
    SideAppCategory Category,
    bool IsGame,
    double? CpuPercent,
    IReadOnlyList<uint> CurrentCpuSetIds,
    IReadOnlyList<uint> TargetCpuSetIds,
    bool SetsEfficiencyMode,
    PriorityClass Priority)
{
    public GpuPriority GpuPriority { get; init; }

    public ulong AffinityMask { get; init; }
}

/// <summary>A process the plan leaves alone, or an empty name for a plan-wide refusal.</summary>
public sealed record BoostPlanDecline(string Name, BoostDeclineReason Reason);

/// <summary>
/// The load the plan moves off the game: the measured CPU percent of the placed side apps, the
/// same as a count of logical processors, and how many targets were placed, measured, unmeasured
/// and put in efficiency mode. The burden figures are null when nothing placed was measured.
/// </summary>
public sealed record BoostPlanEffect(
    double? BurdenPercent,
    double? BurdenLogicalProcessors,
    int PlacedCount,
    int MeasuredCount,
    int UnmeasuredCount,
    int EfficiencyCount)
{
    public static BoostPlanEffect None { get; } = new(null, null, 0, 0, 0, 0);
}

/// <summary>
/// One request's worth of plan steps for one game session: the steps in plan order and the same
/// steps as wire actions, position for position.
/// </summary>
public sealed record BoostBatch(
    BoostTarget Sentinel,
    IReadOnlyList<BoostPlanStep> Steps,
    IReadOnlyList<PlannedBoostAction> Actions);
