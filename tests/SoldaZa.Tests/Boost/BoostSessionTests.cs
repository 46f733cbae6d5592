using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Licensing;

namespace SoldaZa.Tests.Boost;

public class BoostSessionTests
{
    [Fact]
    public async Task Basic_boost_applies_the_focused_game_and_reverts_it_when_focus_moves()
    {
        var calls = new List<string>();
        var session = new BasicBoostSession(
            (game, _) => { calls.Add($"apply {game.Item1}"); return Task.FromResult(true); },
            (game, _) => { calls.Add($"revert {game.Item1}"); return Task.FromResult(true); });

        session.SelectGame((10, 100));
        await session.ReconcileAsync(CancellationToken.None);
        await session.ReconcileAsync(CancellationToken.None);
        Assert.True(session.HasAppliedGame);
        session.SelectGame((20, 200));
        await session.ReconcileAsync(CancellationToken.None);
        session.SelectGame(null);
        await session.ReconcileAsync(CancellationToken.None);

        Assert.Equal(["apply 10", "revert 10", "apply 20", "revert 20"], calls);
        Assert.False(session.HasAppliedGame);
    }

    [Fact]
    public async Task Basic_boost_backs_off_after_a_failed_apply_and_stops_after_five()
    {
        var time = new ManualTime();
        var applies = 0;
        var session = new BasicBoostSession((_, _) => { applies++; return Task.FromResult(false); },
            (_, _) => Task.FromResult(true), timeProvider: time);
        session.SelectGame((10, 100));

        for (var pass = 0; pass < 10; pass++)
        {
            await session.ReconcileAsync(CancellationToken.None);
            time.Advance(TimeSpan.FromSeconds(1));
        }
        Assert.Equal(3, applies); // t=0, after the 2 s floor, after the 5 s floor
        time.Advance(TimeSpan.FromMinutes(5));
        for (var pass = 0; pass < 10; pass++)
        {
            await session.ReconcileAsync(CancellationToken.None);
            time.Advance(TimeSpan.FromMinutes(1));
        }
        Assert.Equal(BasicBoostSession.MaxApplyAttempts, applies);
    }

    [Fact]
    public async Task UltraBoost_is_refused_without_a_licence()
    {
        var sends = 0;
        var session = new UltraBoostSession((_, _) =>
        {
            sends++;
            throw new SoldaZaServiceException(new ErrorResult { Code = ErrorCode.PermissionDenied, Detail = "not licensed" });
        });

        // The program's intent is gated on the licence: free access never asks for it.
        await session.SetIntent(ProductAccessPolicy.Free.CanUseSystemOptimization);
        Assert.Equal(0, sends);

        // Asked anyway, the service refuses, and a manual retry is refused until access changes.
        await session.SetIntent(true, accessRevision: 1);
        Assert.True(session.HasError);
        await session.Retry();
        Assert.Equal(1, sends);
        await session.SetIntent(true, accessRevision: 2);
        await session.Retry();
        Assert.Equal(2, sends);
    }

    [Fact]
    public async Task Gpu_boost_session_follows_the_game_and_reverts_the_overclock_on_stop()
    {
        var calls = new List<string>();
        var revertWorks = false;
        var session = new GpuBoostSession((state, game, reduce, _) =>
        {
            calls.Add($"{state} {game?.Pid ?? 0} {reduce}");
            return Task.FromResult(state == PowerEffectState.On || revertWorks);
        });

        session.Begin(false, (10, 100), true);
        await session.ReconcileAsync(CancellationToken.None);
        await session.ReconcileAsync(CancellationToken.None);
        session.SelectGame((20, 200));
        await session.ReconcileAsync(CancellationToken.None);
        session.Stop();
        await session.ReconcileAsync(CancellationToken.None);
        revertWorks = true;
        await session.ReconcileAsync(CancellationToken.None);
        await session.ReconcileAsync(CancellationToken.None);

        Assert.Equal(["On 10 True", "On 20 True", "Off 20 True", "Off 20 True"], calls);
    }

    [Fact]
    public async Task A_skipped_gpu_session_sends_no_overclock()
    {
        var calls = 0;
        var session = new GpuBoostSession((_, _, _, _) => { calls++; return Task.FromResult(true); });
        session.Begin(true, (10, 100), false);
        await session.ReconcileAsync(CancellationToken.None);
        session.Stop();
        await session.ReconcileAsync(CancellationToken.None);
        Assert.Equal(0, calls);
    }

    private sealed class ManualTime : TimeProvider
    {
        private DateTimeOffset _now = new(2025, 1, 1, 0, 0, 0, TimeSpan.Zero);
        public override DateTimeOffset GetUtcNow() => _now;
        public void Advance(TimeSpan by) => _now += by;
    }
}
