/*
 * Tests for how boost plans are built. BoostPlanPolicy.Build turns a game, a mode, side-app
 * candidates and a verified policy into ordered steps and declines. SessionBoostPlanner picks
 * rivals out of a session report, InterruptCorePolicy chooses a core to quarantine, and
 * CoreTradeExperiment decides whether releasing that core pays off. Every layout and policy comes
 * from the statically imported fixture, whose policy is bound to pid 10 and start time 100, the
 * same identity as Game here, so a plan is only produced while the two agree.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Monitoring;
using static SoldaZa.Tests.Boost.BoostPolicyFixture;
using V2 = SoldaZa.Contracts.Licensing.V2;

namespace SoldaZa.Tests.Boost;

/// <summary>The rules boost plans rest on: plan policy, session planner, interrupt core choice and the core trade.</summary>
public class BoostPlanRuleTests
{
    /// <summary>
    /// Pid 10 and start time 100 equal the fixture policy's binding; a later case that changes the
    /// start time to 101 gets no plan at all.
    /// </summary>
    private static readonly BoostTarget Game = new(10, 100, "game.exe");

    /// <summary>
    /// The start time is ten times the pid, and the category comes from SideAppCatalog.Classify on
    /// the name, so each expectation below depends on how the catalog classes that name.
    /// </summary>
    private static BoostCandidate Side(uint pid, string name) =>
        new(new BoostTarget(pid, pid * 10, name), SideAppCatalog.Classify(name), 5, null, []);

    [Fact]
    public void Plan_raises_and_places_the_game_and_puts_only_background_side_apps_into_efficiency_mode()
    {
        // The game itself is passed as a fourth candidate; the expected steps and declines below
        // never list it as a side app, so Build must tell it apart from the real side apps.
        var inputs = new BoostPlanInputs(Layout(12), Game, GameBoostMode.FullBoost,
            [Side(20, "chrome.exe"), Side(30, "discord.exe"), Side(40, "soldaza.exe"), new(Game, SideAppCategory.Unknown, 90, null, [])])
            { Policy = Policy(10, 100), GamePlacementEnabled = true };

        var plan = BoostPlanPolicy.Build(inputs);

        // The expected order is CPU-set placement, then game priority, then side-app efficiency;
        // of the three side apps only chrome.exe gets a step.
        Assert.Equal([("game.exe", BoostStepKind.CpuSets), ("game.exe", BoostStepKind.Priority), ("chrome.exe", BoostStepKind.EfficiencyOn)],
            plan.Steps.Select(s => (s.Target.Name, s.Kind)));
        // The fixture claims GameCpuPriority = 2, which the plan carries as High on the priority
        // step.
        Assert.Equal(PriorityClass.High, plan.Steps[1].Priority);
        // Each skipped candidate is reported with its own reason rather than silently dropped.
        Assert.Equal([("discord.exe", BoostDeclineReason.NotBackground), ("soldaza.exe", BoostDeclineReason.SelfProduct)],
            plan.Declines.Select(d => (d.Name, d.Reason)));
        // With placement switched off, the plan keeps its other steps but has no CpuSets step.
        Assert.DoesNotContain(BoostPlanPolicy.Build(inputs with { GamePlacementEnabled = false }).Steps, s => s.Kind == BoostStepKind.CpuSets);
        // A start time of 101 no longer matches the policy's 100, so Build returns the shared
        // Empty instance rather than a plan.
        Assert.Same(BoostPlan.Empty, BoostPlanPolicy.Build(inputs with { Game = Game with { StartTime = 101 } }));
        // Without a game there are no steps, and exactly one NoGame decline.
        Assert.Equal(BoostDeclineReason.NoGame, Assert.Single(BoostPlanPolicy.Build(inputs with { Game = null }).Declines).Reason);
    }

    [Fact]
    public void Hard_affinity_placement_pins_the_game_by_mask_and_a_raised_gpu_claim_adds_a_gpu_step()
    {
        // Mask 0x30 sets bits 4 and 5, the same logical CPUs that Layout gives CPU set ids 260 and
        // 261.
        var placement = new V2.CpuPlacement { Mode = V2.PlacementMode.HardAffinity, CpuSetIds = { 260, 261 }, AffinityMask = 0x30 };
        var plan = BoostPlanPolicy.Build(new BoostPlanInputs(Layout(12), Game, GameBoostMode.FullBoost, [])
            { Policy = Policy(10, 100, placement, gpuPriority: 2), GamePlacementEnabled = true });

        // The placement step comes first and, in hard-affinity mode, carries only the mask, with
        // an empty CPU-set list.
        var pin = plan.Steps[0];
        Assert.Equal((BoostStepKind.Affinity, 0x30UL), (pin.Kind, pin.AffinityMask));
        Assert.Empty(pin.CpuSetIds);
        // The claimed GPU priority of 2 becomes one GpuPriority step at High; the default of 1
        // used above adds no GPU step.
        Assert.Equal(GpuPriority.High, Assert.Single(plan.Steps, s => s.Kind == BoostStepKind.GpuPriority).GpuPriority);
    }

    [Fact]
    public void Session_planner_offers_the_sustained_rivals_of_the_named_game_only_under_its_policy()
    {
        // Start time is ten times the pid, so game.exe at pid 10 gets 100, which matches both Game
        // and the fixture policy.
        static ProcessRetrospective Seen(string name, uint pid, int samples, double cpu) => new(name, pid, pid * 10, samples, cpu, null, 0, 0, 0, 0, 0);
        // Of the ten samples, chrome pid 20 is seen in all ten at 30, notepad in all ten at 1, and
        // chrome pid 40 in a single sample at 90; the single sample is below the policy's
        // NeighborSustainSamples of 2.
        var report = SessionRetrospectiveReport.Empty with
        {
            SampleCount = 10, MemoryTotalBytes = 16UL << 30,
            Processes = [Seen("game.exe", 10, 10, 80), Seen("chrome.exe", 20, 10, 30), Seen("notepad.exe", 30, 10, 1), Seen("chrome.exe", 40, 1, 90)],
        };
        // The game is named without its extension, yet it still resolves to the game.exe row of
        // the report.
        var inputs = new SessionBoostPlanInputs(report, "game", Layout(12), 12, []) { Policy = Policy(10, 100) };

        var result = SessionBoostPlanner.Build(inputs);

        // The resolved target equals Game exactly, so the report's pid and start time survive the
        // lookup.
        Assert.Equal(Game, result.Game);
        // Only the sustained chrome at pid 20 is a rival: notepad is too light, and pid 40 was not
        // seen for long enough.
        Assert.Equal([20u], result.Rivals.Select(r => r.Process.Pid));
        Assert.Contains(result.Plan.Steps, s => s.Target.Pid == 20 && s.Kind == BoostStepKind.EfficiencyOn);
        // Without a policy the planner returns the shared Empty result.
        Assert.Same(SessionBoostPlanResult.Empty, SessionBoostPlanner.Build(inputs with { Policy = null }));
        // A name that is not in the report still yields a plan, holding a single NoGame decline.
        Assert.Equal(BoostDeclineReason.NoGame, Assert.Single(SessionBoostPlanner.Build(inputs with { GameName = "other" }).Plan.Declines).Reason);
    }

    [Fact]
    public void Interrupt_core_policy_quarantines_a_core_that_stands_out_or_else_core_zero_while_four_cores_remain()
    {
        // Logical CPU i sits on core i/2, as in Layout. Both CPUs of hotCore report a load of 6
        // and every other CPU 0.5; a hotCore of -1 never matches, so the loads are flat.
        static InterruptLoadSample[] Loads(int logical, int hotCore) =>
            [.. Enumerable.Range(0, logical).Select(i => new InterruptLoadSample(0, (uint)i, i / 2 == hotCore ? 6 : 0.5, 0.5))];
        // These CPU set ids start at 256, the same numbering Layout uses.
        static uint[] All(int logical) => [.. Enumerable.Range(256, logical).Select(i => (uint)i)];

        // Core 3 holds logical CPUs 6 and 7, so the expected CPU set ids are 262 and 263.
        var hot = InterruptCorePolicy.Evaluate(Layout(12), Loads(12, 3), All(12));
        Assert.Equal((InterruptQuarantineOrigin.Measured, 3u), (hot.Origin, hot.CoreIndex));
        Assert.Equal([262u, 263u], hot.CpuSetIds);
        // With no core standing out, the policy still quarantines core 0 and marks the origin as
        // the default.
        var flat = InterruptCorePolicy.Evaluate(Layout(12), Loads(12, -1), All(12));
        Assert.Equal((true, InterruptQuarantineOrigin.DefaultCore0, 0u), (flat.IsQuarantined, flat.Origin, flat.CoreIndex));
        // Layout(8) has four cores, and per the test name quarantining one would leave too few.
        Assert.Equal(InterruptQuarantineDecline.TooFewCores, InterruptCorePolicy.Evaluate(Layout(8), Loads(8, 3), All(8)).Decline);
        // An empty sample list is declined as Unmeasured rather than treated as flat load.
        Assert.Equal(InterruptQuarantineDecline.Unmeasured, InterruptCorePolicy.Evaluate(Layout(12), [], All(12)).Decline);
        // With no measurement, and with id 256 (logical 0 on core 0) left out of the available
        // ids, the policy declines with NotHot.
        Assert.Equal(InterruptQuarantineDecline.NotHot, InterruptCorePolicy.EvaluateWithoutMeasurement(Layout(12), All(12)[1..]).Decline);
    }

    /// <summary>
    /// The rows trace the rule. A released mean of 102 against 100 wins, while 101.9 loses even
    /// with a better worst frame. A worst frame of 45 against 50 passes, but 44.9 loses despite a
    /// mean of 110. When the quarantined run has no worst frame, only the mean counts.
    /// </summary>
    [Theory]
    [InlineData(100.0, 50.0, 102.0, 45.0, true)]
    [InlineData(100.0, 50.0, 101.9, 60.0, false)]
    [InlineData(100.0, 50.0, 110.0, 44.9, false)]
    [InlineData(100.0, null, 102.0, 10.0, true)]
    public void Core_trade_releases_only_on_a_frame_rate_margin_without_a_worst_frame_regression(
        double quarantinedMean, double? quarantinedWorst, double releasedMean, double releasedWorst, bool releaseWins)
    {
        Assert.Equal(releaseWins, CoreTradeExperiment.ReleaseWins(
            new FrameRateStats(quarantinedMean, quarantinedWorst, 8), new FrameRateStats(releasedMean, releasedWorst, 8)));
    }
}
