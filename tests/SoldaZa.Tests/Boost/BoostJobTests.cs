/*
 * Joins boost components to the pipe client of StandInConnection and checks what the service
 * keeps. BoostEffectsAsync counts the watcher state's effects for one game, matched by pid and
 * start time with BoostScope 1, so applying and reverting can be measured. BasicBoostSession works
 * through apply and revert delegates. UltraBoostSession, BoostSessionEngine plans and resource
 * protection are sent without a licence and refused, and each test checks the state left behind.
 * One test checks the engine's interrupt quarantine and CPU set revisions without the service.
 */
using System.Diagnostics;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Boost;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Tests.Boost;

/// <summary>Boost sessions, plans, interrupt quarantine and resource protection joined to the pipe client the way the program joins them, against the service stand-in.</summary>
public sealed class BoostJobTests
{
    [Fact]
    public async Task Basic_boost_is_applied_to_the_focused_game_and_reverted_when_it_goes()
    {
        await using var standIn = await StandInConnection.StartAsync();
        var client = standIn.Client;
        // The test process serves as the game, identified by pid and its start time as UTC file
        // time.
        using var self = Process.GetCurrentProcess();
        (uint Pid, long StartTime) game = ((uint)self.Id, self.StartTime.ToUniversalTime().ToFileTimeUtc());
        var session = new BasicBoostSession(
            async (g, token) =>
            {
                var result = await client.ApplyBasicBoostAsync(g.Item1, g.Item2, token);
                // Apply counts as success only with at least one action and every action's code
                // Unspecified.
                return result.Actions.Count != 0 && result.Actions.All(a => a.Code == ErrorCode.Unspecified);
            },
            async (g, token) =>
            {
                await client.RevertBoostPlanAsync(g.Item1, g.Item2, token);
                // Revert counts as success only once no boost effect for the game is left.
                return await BoostEffectsAsync(client, g) == 0;
            });

        session.SelectGame(game);
        await session.ReconcileAsync(CancellationToken.None);
        Assert.True(session.HasAppliedGame);
        // Basic boost leaves two effects for the game.
        Assert.Equal(2, await BoostEffectsAsync(client, game));

        // Clearing the selection and reconciling removes both effects without leaving recovery
        // pending.
        session.SelectGame(null);
        await session.ReconcileAsync(CancellationToken.None);
        Assert.False(session.RecoveryPending);
        Assert.Equal(0, await BoostEffectsAsync(client, game));
    }

    [Fact]
    public async Task UltraBoost_is_refused_without_a_licence()
    {
        await using var standIn = await StandInConnection.StartAsync();
        var client = standIn.Client;
        var sends = 0;
        var session = new UltraBoostSession(async (apply, token) =>
        {
            sends++;
            return await (apply ? client.ApplyUltraBoostAsync(token) : client.RevertUltraBoostAsync(token));
        });

        // The program asks for UltraBoost only with system optimization licensed.
        await session.SetIntent(ProductAccessPolicy.Free.CanUseSystemOptimization);
        Assert.Equal(0, sends);

        // Asked anyway, the service refuses it, and turning it off again clears the error.
        await session.SetIntent(true, accessRevision: 1);
        // Sent with access revision 1, the apply is refused: HasError is set and Desired drops to
        // false. Turning it off then sends a revert, the second send, which clears the error.
        Assert.True(session.HasError);
        Assert.False(session.State.Desired);
        await session.SetIntent(false);
        Assert.Equal(2, sends);
        Assert.False(session.HasError);
        Assert.Equal(UltraBoostPhase.UltraBoostOff, session.State.Phase);
    }

    [Fact]
    public async Task A_boost_plan_is_refused_without_a_licence_and_the_basic_boost_it_leaves_is_reverted()
    {
        await using var standIn = await StandInConnection.StartAsync();
        var client = standIn.Client;
        using var self = Process.GetCurrentProcess();
        var game = new SelectedGame((uint)self.Id, self.StartTime.ToUniversalTime().ToFileTimeUtc(), self.ProcessName);
        var engine = new BoostSessionEngine(gamePlacementEnabled: true) { Policy = BoostPolicyFixture.Policy(game.Pid, game.StartTime) };
        engine.Arm(new BoostProfiles());
        engine.OnGameBindingChanged(game);

        engine.BeginTick(BoostPolicyFixture.Layout(12));
        // One tick on the layout gives a single batch, which the service refuses for lack of a
        // licence.
        var batch = Assert.Single(engine.EndTick([]).Batches);
        var refused = await Assert.ThrowsAsync<SoldaZaServiceException>(() => client.ApplyBoostPlanAsync(
            batch.Sentinel.Pid, batch.Sentinel.StartTime, batch.Actions, ReadOnlyMemory<byte>.Empty, CancellationToken.None));
        // Reporting the refusal counts both actions as failed and latches the entitlement, so the
        // next tick makes no batch.
        var outcome = engine.OnBatchResult(batch, null, refused.Code, DateTime.UtcNow, refused.Detail);

        Assert.Equal(ErrorCode.FeatureNotLicensed, refused.Code);
        Assert.Equal((0, 2), (outcome.AppliedCount, outcome.FailedCount));
        Assert.True(engine.IsEntitlementLatched);
        Assert.False(engine.HasAppliedGameActions);
        Assert.Equal(0, await BoostEffectsAsync(client, (game.Pid, game.StartTime)));
        engine.BeginTick(BoostPolicyFixture.Layout(12));
        Assert.Empty(engine.EndTick([]).Batches);

        // The free boost still applies; the engine counts its effects, and disarming reverts them.
        await client.ApplyBasicBoostAsync(game.Pid, game.StartTime, CancellationToken.None);
        // SeedApplied reads the basic boost's effects from the watcher state, and Disarm hands
        // back the sentinel whose effects the client then reverts.
        engine.SeedApplied(await client.GetWatcherStateAsync(CancellationToken.None), game);
        Assert.True(engine.HasAppliedGameActions);
        var sentinel = engine.Disarm()!.Value;
        await client.RevertBoostPlanAsync(sentinel.Pid, sentinel.StartTime, CancellationToken.None);
        Assert.Equal(0, await BoostEffectsAsync(client, (game.Pid, game.StartTime)));
    }

    [Fact]
    public void Interrupt_quarantine_keeps_processor_zero_from_the_game_until_the_core_trade_releases_it()
    {
        var layout = BoostPolicyFixture.Layout(12);
        var engine = new BoostSessionEngine(gamePlacementEnabled: true)
            { Policy = BoostPolicyFixture.Policy(10, 100, new() { Mode = SoldaZa.Contracts.Licensing.V2.PlacementMode.CpuSets, CpuSetIds = { 256, 257, 258, 259, 260, 261, 262, 263, 264, 265 } }) };
        engine.Arm(new BoostProfiles());
        engine.OnGameBindingChanged(new SelectedGame(10, 100, "game.exe"));
        var candidates = BoostPlanPolicy.GameCandidateSetIds(engine.Policy);

        // Without a measurement the decision quarantines the first candidate, 256, and Apply drops
        // it from the candidate list.
        engine.SetInterruptDecision(InterruptCorePolicy.EvaluateWithoutMeasurement(layout, candidates));
        Assert.True(engine.Interrupt.IsQuarantined);
        Assert.Equal([256u], engine.Interrupt.CpuSetIds);
        Assert.Equal(candidates.Skip(1), InterruptCorePolicy.Apply(candidates, engine.Interrupt));

        // Each tick reports the game at pid 10 with start time 100, the one the policy names.
        BoostSessionTickResult Tick()
        {
            engine.BeginTick(layout);
            engine.Observe(10, 100, "game.exe", "", null, null, [], false);
            return engine.EndTick([]);
        }
        var first = Assert.Single(Tick().Batches);
        // The first batch is accepted before any revision.
        engine.OnBatchResult(first, Accepted(first), null, DateTime.UtcNow);
        // Each revision up to MaxCpuSetRevisions, alternating its argument, yields one batch with
        // a single CpuSets step and a monitoring line such as (1/max). One more revision is
        // refused.
        for (var revision = 1; revision <= BoostSessionEngine.MaxCpuSetRevisions; revision++)
        {
            Assert.True(engine.ReviseGameCpuSets(revision % 2 == 1));
            var tick = Tick();
            var again = Assert.Single(tick.Batches);
            Assert.Equal(BoostStepKind.CpuSets, Assert.Single(again.Steps).Kind);
            Assert.Contains(tick.MonitoringLines, line => line.Contains($"({revision}/{BoostSessionEngine.MaxCpuSetRevisions})"));
            engine.OnBatchResult(again, Accepted(again), null, DateTime.UtcNow);
        }
        Assert.False(engine.ReviseGameCpuSets(true));
    }

    [Fact]
    public async Task Resource_protection_is_refused_without_a_licence_and_turning_it_off_clears_the_failure()
    {
        await using var standIn = await StandInConnection.StartAsync();
        var client = standIn.Client;
        var protection = new ResourceProtectionViewModel();

        var refused = await Assert.ThrowsAsync<SoldaZaServiceException>(() =>
            client.SetBoostResourceProtectionAsync(PowerEffectState.On, ReadOnlyMemory<byte>.Empty, CancellationToken.None));
        // The refusal leaves protection not applied, with the error code in parentheses at the end
        // of the notice.
        protection.CommandFailed(refused, restoring: false);
        Assert.False(protection.IsApplied);
        Assert.EndsWith($"({ErrorCode.FeatureNotLicensed})", protection.NoticeText);

        // Capturing a successful Off result sets phase Off and clears the notice, and the rows
        // follow the view model's display order.
        protection.Capture(await client.SetBoostResourceProtectionAsync(PowerEffectState.Off, ReadOnlyMemory<byte>.Empty, CancellationToken.None));
        Assert.Equal(ResourceProtectionPhase.Off, protection.State!.Phase);
        Assert.Equal(string.Empty, protection.NoticeText);
        Assert.Equal(BoostViewModel.ResourceProtectionTargetDisplayOrder, protection.Rows.Select(row => row.Target));
    }

    /// <summary>
    /// Builds a result with one default action result per batch action, used as the service's
    /// acceptance of the batch.
    /// </summary>
    internal static ApplyBoostPlanResult Accepted(BoostBatch batch)
    {
        var result = new ApplyBoostPlanResult();
        result.Actions.AddRange(batch.Actions.Select(_ => new PlannedBoostActionResult()));
        return result;
    }

    private static async Task<int> BoostEffectsAsync(SoldaZa.IpcClient.SoldaZaPipeClient client, (uint Pid, long StartTime) game)
        => (await client.GetWatcherStateAsync(CancellationToken.None)).Effects.Count(effect =>
            effect.SentinelPid == game.Pid && effect.SentinelStartTime == game.StartTime && effect.BoostScope == 1);
}
