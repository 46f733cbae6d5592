using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Monitoring;
using System.Collections.Generic;
using System.Linq;

namespace SoldaZa.Presentation.Boost;

/// <summary>One process the scan caught honouring the monitor's definition of a rival.</summary>
/// <param name="Process">The observed evidence, carrying the start time that makes it safe to act on.</param>
/// <param name="Verdict">Why the monitor ruled it a rival.</param>
/// <param name="PeakRival">Whether the scan caught a single core stalling.</param>
public sealed record SessionRival(ProcessRetrospective Process, NeighborVerdict Verdict, bool PeakRival)
{
    /// <summary>The category the monitor's verdict assigned.</summary>
    public SideAppCategory Category => Verdict.Category;
}

/// <summary>
/// Everything <see cref="SessionBoostPlanner.Build"/> needs for one offer.
/// </summary>
/// <param name="Report">What the session scan observed.</param>
/// <param name="GameName">
/// The foreground full-screen title as it reads in the shell, never a launcher.
/// Empty declines with <see cref="BoostDeclineReason.NoGame"/>.
/// </param>
/// <param name="Layout">What the service just read back from the CPU.</param>
/// <param name="LogicalProcessors">The count division was measured among.</param>
/// <param name="Recommendations">
/// The shell's recommendation ledger. Its CPU-rival codes are what make a process caught
/// honouring the contract eligible without needing a fixed percentage.
/// </param>
public sealed record SessionBoostPlanInputs(
    SessionRetrospectiveReport Report,
    string GameName,
    CpuLayout Layout,
    int LogicalProcessors,
    IReadOnlyList<SessionRecommendation> Recommendations)
{
    /// <summary>
    /// The permission to offer the plan. Null — no signed document hydrated — makes
    /// <see cref="SessionBoostPlanner.Build"/> return nothing to offer.
    /// </summary>
    public VerifiedBoostPolicy? Policy { get; init; }

    /// <summary>Whatever the machine measured of itself. Unmeasured by default.</summary>
    public CpuMachineProfile Profile { get; init; } = CpuMachineProfile.Unmeasured;
}

/// <summary>
/// What <see cref="SessionBoostPlanner.Build"/> produced, and the rivals it found.
/// </summary>
public sealed record SessionBoostPlanResult(
    BoostPlan Plan,
    IReadOnlyList<SessionRival> Rivals,
    BoostTarget? Game)
{
    /// <summary>Nothing was observed, or the policy forbids it; there is nothing to offer.</summary>
    public static SessionBoostPlanResult Empty { get; } =
        new(BoostPlan.Empty, System.Array.Empty<SessionRival>(), null);
}

/// <summary>
/// Turns one completed session retrospective scan into the <see cref="BoostPlan"/> the offer
/// executes. The shell owns the scan, the game name, the layout, and the contract; this is the
/// mapping between them — and the only place a process the shell merely <em>reports</em> becomes a
/// process the service can be asked to fence.
/// </summary>
/// <remarks>
/// <para>
/// <b>Which processes.</b> Each process sampled often enough, other than the game and the monitor's
/// never-neighbours, is judged by <see cref="SessionNeighborPolicy.Judge"/> at the policy's CPU and
/// memory rival floors. A process the verdict holds is still included when the scan caught a single
/// core stalling or when the recommendation ledger named it under a CPU-rival code.
/// </para>
/// <para>
/// <b>Which steps.</b> The rivals stay in the plan in the order the scan measured them. Whether a
/// step actually fences anything is the contract's arithmetic (<see cref="BoostPlanPolicy.Build"/>),
/// never copied here.
/// </para>
/// </remarks>
public static class SessionBoostPlanner
{
    // The recommendation codes the shell attaches when a CPU rival is what the session
    // felt: a named spender, a stutter source, or a Defender scan.
    private static readonly SessionRecommendationCode[] CpuRivalCodes =
    {
        SessionRecommendationCode.SustainedCpuRival,
        SessionRecommendationCode.StutterRisk,
        SessionRecommendationCode.DeferDefenderScan,
    };

    /// <summary>Builds the plan, or <see cref="SessionBoostPlanResult.Empty"/> when the scan observed nothing or the policy forbids it.</summary>
    public static SessionBoostPlanResult Build(SessionBoostPlanInputs inputs)
    {
        System.ArgumentNullException.ThrowIfNull(inputs);

        SessionRetrospectiveReport report = inputs.Report;
        // A scan with no samples has nothing to judge, so it ends before the game lookup and
        // yields no NoGame decline.
        if (report.SampleCount == 0)
        {
            return SessionBoostPlanResult.Empty;
        }

        // The shell resolved the title; without one there is nothing to observe but the session
        // itself, and the plan says so rather than fencing every rival in the scan.
        BoostTarget? game = ResolveGame(report, inputs.GameName);
        if (game is not { } target)
        {
            // Unlike the empty result, this carries an explicit NoGame decline with an empty name,
            // so the caller can tell a missing title apart from a missing or non-matching policy.
            return new SessionBoostPlanResult(
                new BoostPlan(
                    System.Array.Empty<BoostPlanStep>(),
                    System.Array.Empty<BoostPlanTarget>(),
                    [new BoostPlanDecline(string.Empty, BoostDeclineReason.NoGame)],
                    BoostPlanEffect.None),
                System.Array.Empty<SessionRival>(),
                null);
        }

        // No signed contract, or one that does not cover this game: no offer.
        if (inputs.Policy is not { } policy || !policy.Matches(target))
        {
            // Both a missing policy and one that does not match the game return the shared empty
            // result with no decline.
            return SessionBoostPlanResult.Empty;
        }

        var rivals = SelectRivals(inputs, report);
        // Each candidate carries the rival's pid and start time together, so the target refers to
        // that exact process instance rather than a reused pid.
        var candidates = rivals.Select(rival => new BoostCandidate(
            new BoostTarget(rival.Process.Pid, rival.Process.StartTime, rival.Process.Name),
            rival.Category,
            rival.Process.AverageCpuPercent,
            ToSignedBytes(rival.Process.PeakWorkingSetBytes),
            System.Array.Empty<uint>()
        )).ToArray();

        // The game always goes in as FullBoost; whether each candidate actually yields a fencing
        // step is left to BoostPlanPolicy.Build.
        var plan = BoostPlanPolicy.Build(new BoostPlanInputs(
            inputs.Layout,
            target,
            GameBoostMode.FullBoost,
            candidates)
        {
            Profile = inputs.Profile,
            Policy = policy,
        });
        // The returned rivals include every selected process, even those the plan ends up not
        // fencing.
        return new SessionBoostPlanResult(plan, rivals, target);
    }

    /// <summary>
    /// The first scanned process whose name matches the foreground title: an exact name
    /// (case-insensitive) or the same name with its extension trimmed.
    /// </summary>
    private static BoostTarget? ResolveGame(SessionRetrospectiveReport report, string? gameName)
    {
        if (string.IsNullOrEmpty(gameName))
        {
            return null;
        }

        // Returns the first match in scan order, so when several processes share the title only
        // the earliest is targeted.
        foreach (ProcessRetrospective process in report.Processes)
        {
            if (MatchesName(process.Name, gameName))
            {
                return new BoostTarget(process.Pid, process.StartTime, process.Name);
            }
        }
        return null;
    }

    /// <summary>The rivals worth offering, in the shell's sampled order.</summary>
    private static List<SessionRival> SelectRivals(
        SessionBoostPlanInputs inputs,
        SessionRetrospectiveReport report)
    {
        // The null-forgiving access relies on Build having already returned when Policy is null,
        // so this must only be called after that check. The CPU floor depends on the logical
        // processor count and the memory floor on total memory; either may come back null.
        double? cpuRival = inputs.Policy!.Analysis.CpuRivalPercent(inputs.LogicalProcessors);
        long? memoryRival = inputs.Policy.Analysis.MemoryRivalBytes((long)report.MemoryTotalBytes);
        // Built once per call so each process lookup is a case-insensitive set probe rather than a
        // scan of the ledger.
        var cpuCategories = RecommendedCpuTargets(inputs.Recommendations);

        var rivals = new List<SessionRival>();
        foreach (ProcessRetrospective process in report.Processes)
        {
            // A process seen too few times is not a program that ran through the session.
            if (process.SampleCount < inputs.Policy.Analysis.NeighborSustainSamples)
            {
                continue;
            }

            if (MatchesName(process.Name, inputs.GameName))
            {
                continue;
            }

            // The monitor's named never-offer processes are never rivals.
            if (SessionNeighborPolicy.IsNeverNeighbor(process.Name))
            {
                continue;
            }

            // No sustained memory figure is passed, so the verdict can only weigh average CPU and
            // peak working set.
            var observation = new NeighborObservation(
                process.Pid,
                process.StartTime,
                process.Name,
                process.AverageCpuPercent,
                ToSignedBytes(process.PeakWorkingSetBytes),
                GpuPercent: null);
            // isGame is always false here because the game was already skipped by name above.
            NeighborVerdict verdict = SessionNeighborPolicy.Judge(
                observation,
                isTheGame: false,
                cpuRival,
                memoryRival,
                inputs.Policy.Analysis);

            // A missing peak reading never counts as a stall; only a measured peak at or above the
            // policy's threshold sets the flag.
            bool peakRival = process.PeakSingleCorePercent is { } peak
                             && peak >= inputs.Policy.Analysis.StutterPeakSingleCorePercent;

            // Candidates the verdict holds are kept when a single core stalled or when the shell
            // has already named the process under a CPU-rival recommendation.
            if (!verdict.IsNeighbor && !peakRival && !cpuCategories.Contains(process.Name))
            {
                continue;
            }

            rivals.Add(new SessionRival(process, verdict, peakRival));
        }
        return rivals;
    }

    /// <summary>
    /// The executable names behind the recommendation ledger's CPU-rival codes, compared
    /// case-insensitively.
    /// </summary>
    private static HashSet<string> RecommendedCpuTargets(IReadOnlyList<SessionRecommendation> recommendations)
    {
        var names = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        foreach (SessionRecommendation recommendation in recommendations)
        {
            // Only the three CPU-rival codes contribute; other recommendations name no fence
            // candidates.
            if (CpuRivalCodes.Contains(recommendation.Code))
            {
                names.Add(recommendation.TargetName);
            }
        }
        return names;
    }

    /// <summary>
    /// Either an exact case-insensitive match or a match after trimming one extension from both
    /// sides, so "Game.exe" matches a shell title of "game". A null or empty title never matches
    /// anything.
    /// </summary>
    private static bool MatchesName(string name, string? other) =>
        !string.IsNullOrEmpty(other) &&
        (string.Equals(name, other, System.StringComparison.OrdinalIgnoreCase) ||
         string.Equals(TrimExtension(name), TrimExtension(other), System.StringComparison.OrdinalIgnoreCase));

    private static string TrimExtension(string name)
    {
        int dot = name.LastIndexOf('.');
        // A dot at index 0 (a name like ".hidden") or no dot at all leaves the name whole, so a
        // leading-dot name is never trimmed to empty; "game.exe" becomes "game".
        return dot <= 0 ? name : name[..dot];
    }

    /// <summary>
    /// Caps at long.MaxValue rather than casting straight through, so a ulong above 2^63-1 becomes
    /// the largest signed value instead of wrapping negative; for example 2^64-1 bytes maps to
    /// 9,223,372,036,854,775,807.
    /// </summary>
    private static long ToSignedBytes(ulong value) => (long)System.Math.Min(value, long.MaxValue);
}
