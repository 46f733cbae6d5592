/*
 * Builds a boost plan from the inputs as pure data: the game's own steps, one target per process
 * it would touch, the declines with reasons, and a summary of effect. The game must be present and
 * the verified policy must match its exact identity, or nothing else runs. Game placement, CPU
 * priority and GPU priority steps are built only in FullBoost mode. Side apps are then filtered,
 * ordered and checked one at a time against the policy's category rows. Each one may get a pin
 * step, an efficiency step, both, or only declines. The counts and CPU load of pinned apps become
 * the plan's effect.
 */
using SoldaZa.Contracts.Licensing.V2;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Monitoring;
using SideAppCategory = SoldaZa.Presentation.Monitoring.SideAppCategory;

namespace SoldaZa.Presentation.Boost;

/// <summary>
/// What the game is treated like, shared by both modes.
/// </summary>
public static class BoostPlanPolicy
{
    public const PriorityClass GamePriority = PriorityClass.High;
    public const GpuPriority GameGpuPriority = GpuPriority.High;

    /// <summary>
    /// A null policy gives an empty list, not null, so callers can enumerate the result directly.
    /// </summary>
    public static IReadOnlyList<uint> GameCandidateSetIds(VerifiedBoostPolicy? policy)
        => policy?.GameCandidateSetIds ?? [];

    /// <summary>
    /// Pure: a decision and its cited reasons, no I/O.
    /// </summary>
    public static BoostPlan Build(BoostPlanInputs inputs)
    {
        // A missing game or a Pid of zero gives a plan whose only content is a NoGame decline with
        // an empty name.
        if (inputs.Game is not { Pid: > 0 } game)
        {
            return new BoostPlan([], [],
                [new BoostPlanDecline(string.Empty, BoostDeclineReason.NoGame)], BoostPlanEffect.None);
        }
        // Mutation and governance require this exact identity.
        var policy = inputs.Policy;
        // A missing or mismatched policy returns the shared empty plan, without a NoGame decline,
        // so callers can tell the two cases apart.
        if (policy is null || !policy.Matches(game))
        {
            return BoostPlan.Empty;
        }
        var claims = policy.Claims;

        var steps = new List<BoostPlanStep>();
        var targets = new List<BoostPlanTarget>();
        var declines = new List<BoostPlanDecline>();

        if (inputs.Mode == GameBoostMode.FullBoost)
        {
            // Only a claim value of 2 raises the game to High; any other value keeps Normal, and
            // the priority step below is then skipped.
            var priority = claims.GameCpuPriority == 2
                ? BoostPlanPolicy.GamePriority
                : PriorityClass.Normal;
            var gpuPriority = claims.GameGpuPriority == 2
                ? BoostPlanPolicy.GameGpuPriority
                : SoldaZa.Contracts.V1.GpuPriority.Normal;
            var placement = claims.GamePlacement;
            // Placement needs both the caller's switch and a licensed mode other than Preserve;
            // otherwise the id array stays empty and no placement step or placement in the target
            // follows.
            var placementIds = inputs.GamePlacementEnabled &&
                               placement.Mode != PlacementMode.Preserve
                ? placement.CpuSetIds.ToArray()
                : [];
            // A nonzero mask is chosen only for HardAffinity with ids and a mask present; zero
            // here means the CpuSets path is used.
            var gameAffinity = placementIds.Length > 0 &&
                               placement.Mode == PlacementMode.HardAffinity &&
                               placement.HasAffinityMask
                ? placement.AffinityMask
                : 0UL;
            if (placementIds.Length > 0)
            {
                // The kind follows the mask: an Affinity step carries an empty id list plus the
                // mask, and a CpuSets step carries the ids with a zero mask.
                steps.Add(new BoostPlanStep(
                    game,
                    gameAffinity > 0 ? BoostStepKind.Affinity : BoostStepKind.CpuSets,
                    gameAffinity > 0 ? [] : placementIds,
                    PriorityClass.Normal,
                    BoostPlanReason.GameToPerformanceCores)
                {
                    AffinityMask = gameAffinity
                });
            }
            if (priority != PriorityClass.Normal)
            {
                steps.Add(new BoostPlanStep(
                    game,
                    BoostStepKind.Priority,
                    [],
                    priority,
                    BoostPlanReason.GamePriority));
            }
            if (gpuPriority != SoldaZa.Contracts.V1.GpuPriority.Normal)
            {
                steps.Add(new BoostPlanStep(
                    game,
                    BoostStepKind.GpuPriority,
                    [],
                    PriorityClass.Normal,
                    BoostPlanReason.GameGpuPriority)
                {
                    GpuPriority = gpuPriority
                });
            }
            // The game is listed as a target only when at least one of the three steps above was
            // added.
            if (placementIds.Length > 0 ||
                priority != PriorityClass.Normal ||
                gpuPriority != SoldaZa.Contracts.V1.GpuPriority.Normal)
            {
                targets.Add(new BoostPlanTarget(
                    game,
                    SideAppCategory.Game,
                    true,
                    null,
                    inputs.GameCpuSetIds,
                    placementIds,
                    false,
                    priority)
                {
                    GpuPriority = gpuPriority,
                    AffinityMask = gameAffinity
                });
            }
        }

        // These counters feed the plan's effect; only side apps that get a pin step add to placed,
        // measured, unmeasured or burden.
        var placed = 0;
        var measured = 0;
        var unmeasured = 0;
        var efficiency = 0;
        double burden = 0;

        // Pid zero, unnamed entries and the game itself are dropped, with the game matched on Pid
        // and start time together, so a reused Pid with another start time stays. Sorting by
        // category, then name case-insensitively, then Pid gives the same step order whatever
        // order the inputs came in.
        foreach (var candidate in inputs.SideApps
                     .Where(c => c.Target.Pid > 0
                                 && c.Target.Name.Length > 0
                                 && (c.Target.Pid != game.Pid || c.Target.StartTime != game.StartTime))
                     .OrderBy(static c => c.Category)
                     .ThenBy(static c => c.Target.Name, StringComparer.OrdinalIgnoreCase)
                     .ThenBy(static c => c.Target.Pid))
        {
            // The self-product category skips the protection check below, but it never gets
            // efficiency mode.
            var owned = candidate.Category == SideAppCategory.SelfProduct;
            if (!owned && SessionRecommendationEngine.IsProtectedFromAction(candidate.Target.Name))
            {
                declines.Add(new BoostPlanDecline(
                    candidate.Target.Name, BoostDeclineReason.Protected));
                continue;
            }
            // Before placement policy: a Store/WebView2 helper named like a
            // shell app must not inherit the shell's Efficiency policy.
            if (SideAppCatalog.IsStoreCompanion(candidate.Target.Name))
            {
                declines.Add(new BoostPlanDecline(
                    candidate.Target.Name, BoostDeclineReason.StoreCompanion));
                continue;
            }
            // SingleOrDefault throws if the claims list one wire category twice. A category with
            // no row is skipped without a decline.
            var policyRow = claims.Categories.SingleOrDefault(c => c.Category == VerifiedBoostPolicy.ToWireCategory(candidate.Category));
            if (policyRow is null) continue;
            var sidePlacement = claims.SidePlacement;
            // Side sets apply only to SidePool rows under the CpuSets or HardAffinity modes. In
            // every other case the array stays empty, so there is no pin and no AlreadyPlaced
            // decline.
            var sideSets = policyRow.Placement == CategoryPlacement.SidePool
                           && sidePlacement.Mode is PlacementMode.CpuSets or PlacementMode.HardAffinity
                ? sidePlacement.CpuSetIds.ToArray()
                : [];
            // A pin is needed when the process has no current sets or holds any id outside the
            // side sets. With side sets {4,5}, a current {4} is already placed, while {4,6} or an
            // empty list gets pinned.
            var hasPin = sideSets.Length > 0 &&
                         (candidate.CurrentCpuSetIds.Count == 0 ||
                          candidate.CurrentCpuSetIds.Any(id => !sideSets.AsSpan().Contains(id)));
            var sideAffinity = hasPin
                && sidePlacement.Mode == PlacementMode.HardAffinity
                && sidePlacement.HasAffinityMask
                ? sidePlacement.AffinityMask
                : 0UL;
            // These categories never receive efficiency mode, whatever their policy row says.
            var interactive = candidate.Category is SideAppCategory.Launcher
                or SideAppCategory.VoiceChat
                or SideAppCategory.Capture
                or SideAppCategory.Overlay;
            var efficiencyEnabled = policyRow.Efficiency == EfficiencyPolicy.Enable
                && !interactive
                && !owned;

            if (hasPin)
            {
                var kind = sidePlacement.Mode == PlacementMode.HardAffinity
                    ? BoostStepKind.Affinity
                    : BoostStepKind.CpuSets;
                // This continue also skips the efficiency step and the decline checks for this
                // candidate.
                if (kind == BoostStepKind.Affinity && sideAffinity == 0)
                {
                    // A licensed mode that this executor cannot prove yields no
                    // effect and no target.
                    continue;
                }
                // Only the reason depends on the layout: a hybrid layout is labelled as efficiency
                // cores, and any other layout as reserved cores.
                steps.Add(new BoostPlanStep(
                    candidate.Target,
                    kind,
                    kind == BoostStepKind.CpuSets ? sideSets : [],
                    PriorityClass.Normal,
                    inputs.Layout.IsHybrid
                        ? BoostPlanReason.SideAppToEfficiencyCores
                        : BoostPlanReason.SideAppToReservedCores)
                {
                    AffinityMask = sideAffinity
                });
                placed++;
                // Burden is the pre-move load: it is what the machine carries now
                // and what capping it removes. An unmeasured process adds no
                // claim to the effect; it is only counted.
                if (candidate.CpuPercent is { } cpu && double.IsFinite(cpu) && cpu >= 0)
                {
                    measured++;
                    burden += cpu;
                }
                else
                {
                    unmeasured++;
                }
            }
            else if (sideSets.Length > 0)
            {
                // Already inside the licensed sets: nothing to move.
                declines.Add(new BoostPlanDecline(
                    candidate.Target.Name,
                    BoostDeclineReason.AlreadyPlaced));
            }

            // Efficiency is decided apart from pinning, so one process can get both a pin step and
            // an EfficiencyOn step.
            if (efficiencyEnabled)
            {
                efficiency++;
                steps.Add(new BoostPlanStep(
                    candidate.Target,
                    BoostStepKind.EfficiencyOn,
                    [],
                    PriorityClass.Normal,
                    BoostPlanReason.SideAppEfficiencyMode));
            }
            else if (interactive || owned)
            {
                // Interactive and self-product apps get this decline even when they were pinned
                // above, since efficiencyEnabled is always false for them.
                declines.Add(new BoostPlanDecline(candidate.Target.Name, owned
                    ? BoostDeclineReason.SelfProduct
                    : BoostDeclineReason.NotBackground));
            }

            if (hasPin || efficiencyEnabled)
            {
                // A target exists only when a step was added; its planned sets are the side sets
                // only when it was pinned.
                targets.Add(new BoostPlanTarget(
                    candidate.Target,
                    candidate.Category,
                    false,
                    candidate.CpuPercent,
                    candidate.CurrentCpuSetIds,
                    hasPin ? sideSets : [],
                    efficiencyEnabled,
                    PriorityClass.Normal)
                {
                    AffinityMask = sideAffinity
                });
            }
        }

        // Both burden values are null when nothing was measured, not zero. The second scales the
        // summed percentage by CPU count: a burden of 150 on 8 CPUs gives 150 × 8 / 100 = 12.
        return new BoostPlan(
            steps,
            targets,
            declines,
            new BoostPlanEffect(
                measured > 0 ? burden : null,
                measured > 0 ? burden * policy.Context.Cpus.Count / 100.0 : null,
                placed,
                measured,
                unmeasured,
                efficiency));
    }
}
