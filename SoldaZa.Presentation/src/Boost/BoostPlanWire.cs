/*
 * Turns plan steps into wire actions and splits them into request-sized batches. ToAction copies
 * the target's process identity and reason code, then fills the one field that matches the step
 * kind. It rejects steps whose payload is empty or unspecified. Chunk runs the steps in order
 * through ToAction and groups the results into lists no longer than MaxActionsPerRequest. A single
 * invalid step therefore throws before any batch is returned.
 */
using SoldaZa.Contracts.V1;
using Data = SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Boost;
using IO = System.IO;

public static class BoostPlanWire
{
    public const int MaxActionsPerRequest = 24;

    public static PlannedBoostAction ToAction(BoostPlanStep step)
    {
        PlannedBoostAction action = new()
        {
            Target = new ProcessRef
            {
                Pid = step.Target.Pid,
                ProcessStartTime = step.Target.StartTime,
            },
            ReasonCode = (uint)step.Reason,
        };
        // Each guarded case comes before the unguarded case of the same kind, so that unguarded
        // case only catches a step whose payload failed the guard.
        switch (step.Kind)
        {
            case BoostStepKind.CpuSets when step.CpuSetIds.Count > 0:
                Data::CpuSetList cpuSets = new();
                cpuSets.CpuSetIds.AddRange(step.CpuSetIds);
                action.CpuSets = cpuSets;
                break;
            case BoostStepKind.CpuSets:
                throw new ArgumentException("A CPU set step must carry at least one CPU set id.", nameof(step));
            case BoostStepKind.Priority when step.Priority != PriorityClass.Unspecified:
                action.Priority = step.Priority;
                break;
            case BoostStepKind.Priority:
                throw new ArgumentException("A priority step must carry an explicit priority class.", nameof(step));
            // Efficiency mode has no payload to check, so this kind never throws.
            case BoostStepKind.EfficiencyOn:
                action.EfficiencyMode = EfficiencyMode.On;
                break;
            case BoostStepKind.GpuPriority when step.GpuPriority != GpuPriority.Unspecified:
                action.GpuPriority = step.GpuPriority;
                break;
            case BoostStepKind.GpuPriority:
                throw new ArgumentException("A GPU priority step must carry an explicit priority class.", nameof(step));
            case BoostStepKind.Affinity when step.AffinityMask != 0:
                action.AffinityMask = step.AffinityMask;
                break;
            case BoostStepKind.Affinity:
                throw new ArgumentException("An affinity step must carry a non-empty mask.", nameof(step));
            // Reached by any enum value not listed above, including undefined numeric values.
            default:
                throw new ArgumentException($"Unknown step kind: {step.Kind}.", nameof(step));
        }
        return action;
    }

    public static IReadOnlyList<IReadOnlyList<PlannedBoostAction>> Chunk(IReadOnlyList<BoostPlanStep> steps)
    {
        if (steps.Count == 0)
        {
            return Array.Empty<IReadOnlyList<PlannedBoostAction>>();
        }
        List<IReadOnlyList<PlannedBoostAction>> chunks = new();
        // The capacity is capped at the batch size, because a batch never grows beyond
        // MaxActionsPerRequest.
        List<PlannedBoostAction> current = new(Math.Min(steps.Count, MaxActionsPerRequest));
        foreach (BoostPlanStep step in steps)
        {
            current.Add(ToAction(step));
            // A full batch is closed and a new list is started. For 50 steps this gives batches of
            // 24, 24 and 2.
            if (current.Count == MaxActionsPerRequest)
            {
                chunks.Add(current);
                current = new List<PlannedBoostAction>(MaxActionsPerRequest);
            }
        }
        // Keeps the final partial batch, and is false when the step count is an exact multiple of
        // 24.
        if (current.Count > 0)
        {
            chunks.Add(current);
        }
        return chunks;
    }
}
