/*
 * Checks that NetworkWakeFilter turns a burst of Signal calls into one wake after the signals stop
 * for its settle window, and that Dispose drops a pending wake. ManualTime is a TimeProvider whose
 * clock moves only in Advance, which fires each timer due by then, so every assertion runs at an
 * exact moment.
 */
using SoldaZa.App;

namespace SoldaZa.Tests.App;

public class NetworkWakeFilterTests
{
    [Fact]
    public void ABurstOfChangesWakesOnceAfterItSettles()
    {
        var time = new ManualTime();
        var wakes = 0;
        using var filter = new NetworkWakeFilter(() => wakes++, time, TimeSpan.FromSeconds(2));
        filter.Signal();
        time.Advance(TimeSpan.FromSeconds(1.5));
        // Signalling again at 1.5 s restarts the window: the check at 3 s, past the first signal's
        // 2 s deadline, sees no wake, and the one at 4 s, past 1.5 + 2 = 3.5 s, sees one.
        filter.Signal();
        time.Advance(TimeSpan.FromSeconds(1.5));
        Assert.Equal(0, wakes);
        time.Advance(TimeSpan.FromSeconds(1));
        Assert.Equal(1, wakes);
        time.Advance(TimeSpan.FromSeconds(10));
        Assert.Equal(1, wakes);

        filter.Signal();
        // Disposing right after a signal means the 5 s advance below passes its window with no
        // wake.
        filter.Dispose();
        time.Advance(TimeSpan.FromSeconds(5));
        Assert.Equal(1, wakes);
    }

    /// <summary>Time that moves only when the test advances it; one-shot timers only.</summary>
    sealed class ManualTime : TimeProvider
    {
        readonly List<Timer> timers = [];
        TimeSpan now;

        public void Advance(TimeSpan by)
        {
            now += by;
            foreach (var timer in timers.ToArray())
                timer.FireIfDue(now);
        }

        public override ITimer CreateTimer(TimerCallback callback, object? state, TimeSpan dueTime, TimeSpan period)
        {
            var timer = new Timer(this, callback, state);
            timer.Change(dueTime, period);
            timers.Add(timer);
            return timer;
        }

        sealed class Timer(ManualTime time, TimerCallback callback, object? state) : ITimer
        {
            TimeSpan? due;
            public bool Change(TimeSpan dueTime, TimeSpan period)
            {
                due = dueTime == Timeout.InfiniteTimeSpan ? null : time.now + dueTime;
                return true;
            }
            public void FireIfDue(TimeSpan now)
            {
                // Clearing due before the callback lets a callback that calls Change re-arm the
                // timer instead of having it wiped afterwards.
                if (due is { } at && at <= now) { due = null; callback(state); }
            }
            public void Dispose() => due = null;
            public ValueTask DisposeAsync() { Dispose(); return ValueTask.CompletedTask; }
        }
    }
}
