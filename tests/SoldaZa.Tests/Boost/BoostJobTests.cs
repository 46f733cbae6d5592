using System.Diagnostics;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Licensing;

namespace SoldaZa.Tests.Boost;

/// <summary>Boost sessions joined to the pipe client the way the program joins them, against the service stand-in.</summary>
public sealed class BoostJobTests
{
    [Fact]
    public async Task Basic_boost_is_applied_to_the_focused_game_and_reverted_when_it_goes()
    {
        await using var standIn = await StandInConnection.StartAsync();
        var client = standIn.Client;
        using var self = Process.GetCurrentProcess();
        (uint Pid, long StartTime) game = ((uint)self.Id, self.StartTime.ToUniversalTime().ToFileTimeUtc());
        var session = new BasicBoostSession(
            async (g, token) =>
            {
                var result = await client.ApplyBasicBoostAsync(g.Item1, g.Item2, token);
                return result.Actions.Count != 0 && result.Actions.All(a => a.Code == ErrorCode.Unspecified);
            },
            async (g, token) =>
            {
                await client.RevertBoostPlanAsync(g.Item1, g.Item2, token);
                return await BoostEffectsAsync(client, g) == 0;
            });

        session.SelectGame(game);
        await session.ReconcileAsync(CancellationToken.None);
        Assert.True(session.HasAppliedGame);
        Assert.Equal(2, await BoostEffectsAsync(client, game));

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
        Assert.True(session.HasError);
        Assert.False(session.State.Desired);
        await session.SetIntent(false);
        Assert.Equal(2, sends);
        Assert.False(session.HasError);
        Assert.Equal(UltraBoostPhase.UltraBoostOff, session.State.Phase);
    }

    private static async Task<int> BoostEffectsAsync(SoldaZa.IpcClient.SoldaZaPipeClient client, (uint Pid, long StartTime) game)
        => (await client.GetWatcherStateAsync(CancellationToken.None)).Effects.Count(effect =>
            effect.SentinelPid == game.Pid && effect.SentinelStartTime == game.StartTime && effect.BoostScope == 1);
}
