/*
 * Reads an optional benchmark case from the command-line arguments and limits a boost plan to the
 * steps that case measures. Parse maps the value after --boost-benchmark-case to a
 * BoostBenchmarkCase. It rejects a repeated flag, a missing value, an unknown value, and D while
 * game placement is disabled. Restrict keeps every step and target row for processes other than
 * the game. For the game it keeps only the step kinds that AllowsGameStep permits and blanks the
 * disallowed settings on its target row.
 */
namespace SoldaZa.Presentation.Boost;

using SoldaZa.Contracts.V1;

public static class BoostBenchmarkPolicy
{
    public const string Argument = "--boost-benchmark-case";

    public static BoostBenchmarkCase? Parse(IReadOnlyList<string> args)
    {
        BoostBenchmarkCase? result = null;
        for (var index = 0; index < args.Count; index++)
        {
            if (!string.Equals(args[index], Argument, StringComparison.Ordinal)) continue;
            // A second occurrence of the flag and a flag at the end of the list both throw. The
            // prefix increment moves index onto the value.
            if (result is not null || ++index >= args.Count)
                throw new ArgumentException("Benchmark case must be supplied exactly once with a value.");
            result = args[index] switch
            {
                "A0" => BoostBenchmarkCase.Idle,
                "B" => BoostBenchmarkCase.SideApps,
                "C_CPU" => BoostBenchmarkCase.CpuPriority,
                "C_GPU" => BoostBenchmarkCase.GpuPriority,
                "C" => BoostBenchmarkCase.Priorities,
                "D" when BoostGamePlacementPolicy.Enabled => BoostBenchmarkCase.Affinity,
                "D" => throw new ArgumentException("Game affinity benchmark D is disabled by the current placement policy."),
                _ => throw new ArgumentException("Unknown benchmark case; use A0, B, C_CPU, C_GPU, C or D.")
            };
        }
        return result;
    }

    /// <summary>
    /// With no case, every step kind is allowed. Idle, SideApps and any other case allow no game
    /// step.
    /// </summary>
    public static bool AllowsGameStep(BoostBenchmarkCase? scenario, BoostStepKind kind) => scenario switch
    {
        null => true,
        BoostBenchmarkCase.CpuPriority => kind is BoostStepKind.Priority,
        BoostBenchmarkCase.GpuPriority => kind is BoostStepKind.GpuPriority,
        BoostBenchmarkCase.Priorities => kind is BoostStepKind.Priority or BoostStepKind.GpuPriority,
        BoostBenchmarkCase.Affinity => kind is BoostStepKind.Priority or BoostStepKind.Affinity,
        _ => false
    };

    public static BoostPlan Restrict(
        BoostPlan plan,
        BoostTarget? game,
        BoostBenchmarkCase? scenario)
    {
        if (scenario is null) return plan;
        // An undefined case value yields an empty plan rather than the full one.
        if (!Enum.IsDefined(scenario.Value)) return BoostPlan.Empty;
        // Let the normal benchmark control plane clear the current user's boost.
        if (scenario == BoostBenchmarkCase.Idle) return BoostPlan.Empty;
        // Unknown focus is not permission to disturb unrelated boosted apps.
        if (game is not { } target) return BoostPlan.Empty;

        var steps = plan.Steps.Where(step => !TargetMatches(step.Target) || AllowsGameStep(scenario, step.Kind)).ToArray();
        // A game row is dropped when no game step survives. For example, under CpuPriority a row
        // with priority, GPU priority and affinity keeps only its priority. Its CPU set ids
        // survive only if an affinity step for the game remains.
        var targets = plan.Targets.Where(row => !TargetMatches(row.Target) || steps.Any(step => TargetMatches(step.Target))).Select(row =>
            TargetMatches(row.Target)
                ? row with
                {
                    Priority = AllowsGameStep(scenario, BoostStepKind.Priority) ? row.Priority : PriorityClass.Unspecified,
                    GpuPriority = AllowsGameStep(scenario, BoostStepKind.GpuPriority) ? row.GpuPriority : GpuPriority.Unspecified,
                    AffinityMask = AllowsGameStep(scenario, BoostStepKind.Affinity) ? row.AffinityMask : 0,
                    TargetCpuSetIds = steps.Any(step => TargetMatches(step.Target) && step.Kind == BoostStepKind.Affinity)
                        ? row.TargetCpuSetIds : []
                }
                : row).ToArray();
        // Declines and effect are carried over unchanged.
        return new(steps, targets, plan.Declines, plan.Effect);

        // Matching on both pid and start time keeps a reused pid from being taken for the game.
        bool TargetMatches(BoostTarget candidate) =>
            candidate.Pid == target.Pid && candidate.StartTime == target.StartTime;
    }
}
