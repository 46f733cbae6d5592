/*
 * Decides which physical core, if any, to take out of a list of candidate CPU set ids because of
 * DPC/interrupt load. Evaluate reduces per-logical-processor samples to a peak load per fully
 * eligible physical core. It picks the hottest core when that core clears an absolute threshold
 * and a margin over the median; otherwise it falls back to core 0 of group 0.
 * EvaluateWithoutMeasurement proposes only group 0's core 0, and only its lowest logical
 * processor. Both decline when the machine profile favors the chosen core or too few eligible
 * cores would remain. Apply then strips a quarantined decision's set ids from the candidate list.
 */
namespace SoldaZa.Presentation.Boost;

/// <summary>Pure gate for excluding a measured hot DPC/interrupt core.</summary>
public static class InterruptCorePolicy
{
    /// <summary>
    /// The lowest peak load, in percent, that the hottest core must reach.
    /// </summary>
    public const double MinLoadPercent = 3.0;
    /// <summary>
    /// How far, in percentage points, the hottest core must sit above the median of all measured
    /// eligible cores.
    /// </summary>
    public const double MinMarginPercent = 2.0;
    /// <summary>
    /// How many eligible physical cores must still be left after the chosen core is removed; both
    /// evaluate paths check this.
    /// </summary>
    public const int MinRemainingPhysicalCores = 4;
    public static bool MeasuredQuarantineEnabled { get; } = false;

    /// <summary>Choose at most one physical core from fresh post-capture DPC/interrupt evidence.</summary>
    public static InterruptCoreDecision Evaluate(
        CpuLayout layout,
        IReadOnlyList<InterruptLoadSample> samples,
        IReadOnlyList<uint> candidateSetIds,
        CpuMachineProfile? profile = null)
    {
        // Without a layout, samples or candidates there is nothing to rank, so the result is
        // Unmeasured.
        if (layout.IsEmpty || samples.Count == 0 || candidateSetIds.Count == 0)
        {
            return InterruptCoreDecision.Declined(InterruptQuarantineDecline.Unmeasured);
        }

        // Samples are keyed by group and logical index; a duplicate sample for the same processor
        // overwrites the earlier one.
        var byProcessor = new Dictionary<(uint Group, uint LogicalIndex), double>();
        foreach (var sample in samples)
        {
            byProcessor[(sample.Group, sample.LogicalIndex)] = sample.TotalPercent;
        }

        var candidates = new HashSet<uint>(candidateSetIds);
        var loads = new List<CoreLoad>(layout.PhysicalCores.Count);
        foreach (var core in layout.PhysicalCores)
        {
            // A core counts only if every one of its set ids is a candidate, so partly eligible
            // cores are neither ranked nor counted as remaining.
            if (!core.CpuSetIds.All(candidates.Contains))
            {
                continue;
            }
            double? maxLoad = null;
            // The core's load is the peak over its logical processors, matched by group and core
            // index; processors without a sample are skipped, and a core with no samples at all is
            // left out.
            foreach (var processor in layout.Cores)
            {
                if (processor.Group != core.Group || processor.CoreIndex != core.CoreIndex)
                {
                    continue;
                }
                if (byProcessor.TryGetValue((processor.Group, processor.LogicalIndex), out var load))
                {
                    maxLoad = maxLoad is null ? load : Math.Max(maxLoad.Value, load);
                }
            }
            if (maxLoad is { } peak)
            {
                loads.Add(new CoreLoad(core, peak));
            }
        }

        if (loads.Count == 0)
        {
            return InterruptCoreDecision.Declined(InterruptQuarantineDecline.Unmeasured);
        }

        // Equal loads are broken by lower group, then lower core index, so the choice is
        // deterministic.
        var hottest = loads
            .OrderByDescending(entry => entry.LoadPercent)
            .ThenBy(entry => entry.Core.Group)
            .ThenBy(entry => entry.Core.CoreIndex)
            .First();
        CoreLoad selected;
        InterruptQuarantineOrigin origin;
        // The median includes the hottest core itself; loads 6, 2, 1.5 and 1 give median 1.75, and
        // 6 − 1.75 = 4.25 passes, while a hottest core at 3.5 over a median of 2 misses the margin
        // and falls back to core 0.
        if (hottest.LoadPercent >= MinLoadPercent && hottest.LoadPercent - Median(loads) >= MinMarginPercent)
        {
            selected = hottest;
            origin = InterruptQuarantineOrigin.Measured;
        }
        else
        {
            // The fallback is possible only when core 0 was itself measured and eligible;
            // otherwise the result is NotHot.
            var core0 = FindCoreZero(loads);
            if (core0 is not { } core0Load)
            {
                return InterruptCoreDecision.Declined(InterruptQuarantineDecline.NotHot);
            }
            selected = core0Load;
            origin = InterruptQuarantineOrigin.DefaultCore0;
        }

        // A null profile is read as Unmeasured, and the favored check covers both the measured and
        // the fallback choice.
        if ((profile ?? CpuMachineProfile.Unmeasured).IsFavored(selected.Core.Group, selected.Core.CoreIndex))
        {
            return InterruptCoreDecision.Declined(InterruptQuarantineDecline.FrequencyFavored);
        }
        // With 5 measured eligible cores, 4 remain and the check passes; with 4, only 3 would
        // remain and the request is declined.
        if (loads.Count - 1 < MinRemainingPhysicalCores)
        {
            return InterruptCoreDecision.Declined(InterruptQuarantineDecline.TooFewCores);
        }

        // The decision carries every set id of the core plus its peak load.
        return new InterruptCoreDecision(
            InterruptQuarantineStatus.Quarantined,
            InterruptQuarantineDecline.None,
            selected.Core.Group,
            selected.Core.CoreIndex,
            selected.Core.CpuSetIds,
            selected.LoadPercent)
        {
            Origin = origin
        };
    }

    /// <summary>Conservative automatic path: remove processor 0 only when every other gate is already safe.</summary>
    public static InterruptCoreDecision EvaluateWithoutMeasurement(
        CpuLayout layout,
        IReadOnlyList<uint> candidateSetIds,
        CpuMachineProfile? profile = null)
    {
        // No samples are needed here; only the layout and candidates are required.
        if (layout.IsEmpty || candidateSetIds.Count == 0)
        {
            return InterruptCoreDecision.Declined(InterruptQuarantineDecline.Unmeasured);
        }

        var candidates = new HashSet<uint>(candidateSetIds);
        var core = layout.PhysicalCores.FirstOrDefault(core => core.Group == 0 && core.CoreIndex == 0);
        if (core is null)
        {
            return InterruptCoreDecision.Declined(InterruptQuarantineDecline.NotHot);
        }
        // Only one set id is taken: the lowest logical index on core 0, with ties going to the
        // lower set id.
        var processorZero = layout.Cores
            .Where(core => core.Group == 0 && core.CoreIndex == 0)
            .OrderBy(core => core.LogicalIndex)
            .ThenBy(core => core.CpuSetId)
            .Select(core => core.CpuSetId)
            .First();
        if (!candidates.Contains(processorZero))
        {
            return InterruptCoreDecision.Declined(InterruptQuarantineDecline.NotHot);
        }
        // This path checks IsSoleFastest rather than the IsFavored check that Evaluate uses.
        if ((profile ?? CpuMachineProfile.Unmeasured).IsSoleFastest(core.Group, core.CoreIndex))
        {
            return InterruptCoreDecision.Declined(InterruptQuarantineDecline.FrequencyFavored);
        }

        // Counts physical cores whose set ids are all candidates, then subtracts one for the core
        // being removed.
        var remainingPhysicalCores = layout.PhysicalCores.Count(core => core.CpuSetIds.All(candidates.Contains));
        if (remainingPhysicalCores - 1 < MinRemainingPhysicalCores)
        {
            return InterruptCoreDecision.Declined(InterruptQuarantineDecline.TooFewCores);
        }

        // Only processor 0's set id is listed, so Apply leaves its sibling logical processors in
        // place; no load is recorded.
        return new InterruptCoreDecision(
            InterruptQuarantineStatus.Quarantined,
            InterruptQuarantineDecline.None,
            core.Group,
            core.CoreIndex,
            [processorZero])
        {
            Origin = InterruptQuarantineOrigin.UnmeasuredDefaultCore0
        };
    }

    /// <summary>
    /// Returns the same list instance when nothing is quarantined; otherwise builds a new list in
    /// the original order, without any of the decision's ids.
    /// </summary>
    public static IReadOnlyList<uint> Apply(
        IReadOnlyList<uint> candidateSetIds,
        InterruptCoreDecision decision)
    {
        if (!decision.IsQuarantined)
        {
            return candidateSetIds;
        }

        var removed = new HashSet<uint>(decision.CpuSetIds);
        var result = new List<uint>();
        result.AddRange(candidateSetIds.Where(id => !removed.Contains(id)));
        return result;
    }

    /// <summary>
    /// Returns the first entry for group 0, core 0.
    /// </summary>
    private static CoreLoad? FindCoreZero(List<CoreLoad> loads)
    {
        foreach (var entry in loads)
        {
            if (entry.Core.Group == 0 && entry.Core.CoreIndex == 0)
            {
                return entry;
            }
        }
        return null;
    }

    /// <summary>
    /// The caller rules out an empty list; for example, [1, 2, 3, 4] has midpoint 2 and gives (2 +
    /// 3) / 2 = 2.5.
    /// </summary>
    private static double Median(List<CoreLoad> loads)
    {
        var ordered = loads.Select(entry => entry.LoadPercent).Order().ToArray();
        var midpoint = ordered.Length / 2;
        return ordered.Length % 2 == 1
            ? ordered[midpoint]
            : (ordered[midpoint - 1] + ordered[midpoint]) / 2.0;
    }

    private readonly record struct CoreLoad(PhysicalCore Core, double LoadPercent);
}
