/*
 * Tests how boost sessions reconcile. The apply and revert work is passed in as delegates that
 * count or record their calls, and BasicBoostSession runs on a manual clock so its back-off
 * between failed attempts can be stepped through second by second.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Boost;

namespace SoldaZa.Tests.Boost;

public class BoostSessionTests
{
    [Fact]
    public async Task Basic_boost_backs_off_after_a_failed_apply_and_stops_after_five()
    {
        var time = new ManualTime();
        var applies = 0;
        // Apply always fails and revert always succeeds, so every reconcile pass is a possible
        // retry of apply.
        var session = new BasicBoostSession((_, _) => { applies++; return Task.FromResult(false); },
            (_, _) => Task.FromResult(true), timeProvider: time);
        session.SelectGame((10, 100));

        // Ten passes one second apart, ten seconds in all.
        for (var pass = 0; pass < 10; pass++)
        {
            await session.ReconcileAsync(CancellationToken.None);
            time.Advance(TimeSpan.FromSeconds(1));
        }
        Assert.Equal(3, applies); // t=0, after the 2 s floor, after the 5 s floor
        // After five more minutes, passes one minute apart reach the attempt cap, and the session
        // makes no further tries.
        time.Advance(TimeSpan.FromMinutes(5));
        for (var pass = 0; pass < 10; pass++)
        {
            await session.ReconcileAsync(CancellationToken.None);
            time.Advance(TimeSpan.FromMinutes(1));
        }
        Assert.Equal(BasicBoostSession.MaxApplyAttempts, applies);
    }

    [Fact]
    public async Task Gpu_boost_session_follows_the_game_and_reverts_the_overclock_on_stop()
    {
        var calls = new List<string>();
        var revertWorks = false;
        // Each call is recorded as state, game pid and the reduce flag. Turning on always
        // succeeds, while turning off succeeds only once revertWorks is set.
        var session = new GpuBoostSession((state, game, reduce, _) =>
        {
            calls.Add($"{state} {game?.Pid ?? 0} {reduce}");
            return Task.FromResult(state == PowerEffectState.On || revertWorks);
        });

        // The first argument is false here; the skipped case below passes true.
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

        // The second pass with game 10 sends nothing, because the overclock is already on.
        // Switching to game 20 reapplies it, the first revert fails and is retried on the next
        // pass, and after the revert succeeds the last pass sends nothing.
        Assert.Equal(["On 10 True", "On 20 True", "Off 20 True", "Off 20 True"], calls);
    }

    [Fact]
    public async Task A_skipped_gpu_session_sends_no_overclock()
    {
        var calls = 0;
        var session = new GpuBoostSession((_, _, _, _) => { calls++; return Task.FromResult(true); });
        // Begun with true as the first argument, the session sends nothing, neither on start nor
        // on stop.
        session.Begin(true, (10, 100), false);
        await session.ReconcileAsync(CancellationToken.None);
        session.Stop();
        await session.ReconcileAsync(CancellationToken.None);
        Assert.Equal(0, calls);
    }

    /// <summary>
    /// Time moves only through Advance, so the back-off intervals can be stepped exactly.
    /// </summary>
    private sealed class ManualTime : TimeProvider
    {
        private DateTimeOffset _now = new(2025, 1, 1, 0, 0, 0, TimeSpan.Zero);
        public override DateTimeOffset GetUtcNow() => _now;
        public void Advance(TimeSpan by) => _now += by;
    }
}
