namespace SoldaZa.Presentation;

/// <summary>Shell-owned work. Not every grouped read may enter one tick.</summary>
public sealed class ShellWorkSchedule
{
    public static readonly TimeSpan Slice = TimeSpan.FromSeconds(1);

    /// <summary>Coprime so the fleet does not relearn one collision pattern.</summary>
    private static readonly TimeSpan[] Periods =
    [
        TimeSpan.FromSeconds(5),
        TimeSpan.FromSeconds(11),
        TimeSpan.FromSeconds(7),
        TimeSpan.FromSeconds(13),
        TimeSpan.FromSeconds(307),
    ];

    /// <summary>
    /// Sentinel so a kind that never ran, or was just re-enabled, is picked immediately.
    /// </summary>
    private const long NeverRan = long.MinValue;
    private readonly long[] _lastRanMs;

    public ShellWorkSchedule()
    {
        _lastRanMs = new long[Periods.Length];
        Array.Fill(_lastRanMs, NeverRan);
    }

    public static TimeSpan PeriodOf(ShellWorkKind kind) => Periods[(int)kind];

    /// <summary>Ratio between the widget rate and a slower consumer.</summary>
    public static long RegimeMultiplier(TimeSpan periodFloor)
    {
        var baseMs = Periods[0].TotalMilliseconds;
        var floorMs = periodFloor.TotalMilliseconds;
        // Scales every period by the floor's ratio to the 5 s base, rounded up; e.g. a 10 s floor
        // gives 2 and a 12 s floor gives 3.
        return floorMs <= baseMs ? 1L : (long)Math.Ceiling(floorMs / baseMs);
    }

    /// <summary>The kinds this tick runs. Unspread, every enabled kind runs; disabled kinds are reset to never run.</summary>
    public ShellWorkSet Take(long nowMs, bool spread, TimeSpan periodFloor,
        ShellWorkSet enabled = ShellWorkSet.All)
    {
        // Clearing disabled kinds makes a re-enabled kind run on its next spread tick instead of
        // waiting out a stale period.
        for (var i = 0; i < _lastRanMs.Length; i++)
            if ((enabled & (ShellWorkSet)(1 << i)) == 0)
                _lastRanMs[i] = NeverRan;

        if (!spread)
        {
            for (var i = 0; i < _lastRanMs.Length; i++)
                if ((enabled & (ShellWorkSet)(1 << i)) != 0)
                    _lastRanMs[i] = nowMs;
            return enabled;
        }

        // Spread mode runs at most one kind per tick, the one most overdue relative to its scaled
        // period.
        var multiplier = RegimeMultiplier(periodFloor);
        var chosen = -1;
        var pressure = 0.0;
        for (var i = 0; i < _lastRanMs.Length; i++)
        {
            if ((enabled & (ShellWorkSet)(1 << i)) == 0)
                continue;
            var periodMs = (long)Periods[i].TotalMilliseconds * multiplier;
            var last = _lastRanMs[i];
            // A never-run kind wins outright and stops the scan, so lower indices go first.
            if (last == NeverRan)
            {
                chosen = i;
                break;
            }
            var elapsed = nowMs - last;
            if (elapsed < periodMs)
                continue;
            var score = (double)elapsed / periodMs;
            // Strict greater-than keeps the earlier index on a tie; e.g. 10 s elapsed on 5 s
            // scores 2.0 and beats 13 s on 7 s at about 1.86.
            if (score > pressure) { chosen = i; pressure = score; }
        }
        if (chosen < 0)
            return ShellWorkSet.None;

        _lastRanMs[chosen] = nowMs;
        return (ShellWorkSet)(1 << chosen);
    }

    /// <summary>Re-origin: widget toggle, refresh, or a workload regime switch.</summary>
    public void Rebase(long nowMs) => Array.Fill(_lastRanMs, nowMs);
}
