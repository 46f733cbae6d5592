/*
 * Times the phases of a single tick from Stopwatch timestamps. Construction starts both the tick
 * clock and the first phase. Each mark then charges the time since the previous mark to the named
 * phase. Phases are kept in fixed parallel arrays capped at MaxPhases. Await phases are flagged so
 * WorkingMilliseconds can leave them out. Report renders everything as one invariant-culture line,
 * sorted costliest first.
 */
using System.Diagnostics;
using System.Text;
using System.Globalization;

namespace SoldaZa.Presentation;

/// <summary>Per tick phase timing, printed only after an over budget tick.</summary>
public sealed class ShellTickCost
{
    public const int MaxPhases = 32;

    /// <summary>
    /// Raw Stopwatch timestamp, not milliseconds; Elapsed converts it.
    /// </summary>
    private readonly long _tickStart;
    private long _phaseStart;
    private int _count;
    private int _dropped;
    /// <summary>
    /// Slot i of the three arrays together describes the i-th recorded phase.
    /// </summary>
    private readonly string[] _names = new string[MaxPhases];
    private readonly double[] _milliseconds = new double[MaxPhases];
    private readonly bool[] _isAwait = new bool[MaxPhases];

    public ShellTickCost()
    {
        _tickStart = Stopwatch.GetTimestamp();
        _phaseStart = _tickStart;
    }

    public int Count => _count;
    public int Dropped => _dropped;

    /// <summary>
    /// Reads the clock on each call, so it includes time after the last mark that no phase has been
    /// charged for yet.
    /// </summary>
    public double TotalMilliseconds => Elapsed(_tickStart, Stopwatch.GetTimestamp());

    /// <summary>Time spent in working phases; awaits are left out.</summary>
    public double WorkingMilliseconds
    {
        get
        {
            var total = 0.0;
            for (var i = 0; i < _count; i++)
                if (!_isAwait[i])
                    total += _milliseconds[i];
            return total;
        }
    }

    /// <summary>Attribute elapsed time since the previous mark to the finished phase.</summary>
    public void Mark(string phase) => Record(phase, isAwait: false);
    public void MarkAwait(string phase) => Record(phase, isAwait: true);

    /// <summary>A phase that interleaves local parsing <em>between</em> awaits, where
    /// <see cref="Stopwatch"/> alone could not tell them apart. Both halves are recorded so the
    /// interval is attributed correctly.</summary>
    public void MarkSplit(string awaitPhase, string workingPhase, double workingMilliseconds)
    {
        var now = Stopwatch.GetTimestamp();
        var total = Elapsed(_phaseStart, now);
        _phaseStart = now;
        // Working time is clamped into the measured interval, and NaN or infinity counts as zero.
        // With 12 ms elapsed, passing 4 records 8 ms await and 4 ms working, while passing 20
        // records 0 and 12.
        var working = double.IsFinite(workingMilliseconds) ? Math.Clamp(workingMilliseconds, 0d, total) : 0d;
        Append(awaitPhase, total - working, isAwait: true);
        Append(workingPhase, working, isAwait: false);
    }

    private void Record(string phase, bool isAwait)
    {
        var now = Stopwatch.GetTimestamp();
        var elapsed = Elapsed(_phaseStart, now);
        _phaseStart = now;
        Append(phase, elapsed, isAwait);
    }

    private void Append(string phase, double milliseconds, bool isAwait)
    {
        // Past the cap, a phase only bumps Dropped, and its time is missing from the phase list
        // and WorkingMilliseconds, though TotalMilliseconds still covers it.
        if (_count == MaxPhases)
        {
            _dropped++;
            return;
        }
        _names[_count] = phase;
        _milliseconds[_count] = milliseconds;
        _isAwait[_count] = isAwait;
        _count++;
    }

    /// <summary>One line, costliest first, so the overrun names itself.</summary>
    public string Report()
    {
        var order = new int[_count];
        for (var i = 0; i < _count; i++)
            order[i] = i;
        // An index array is sorted so the phase arrays keep their recording order; the sort is not
        // stable, so equal costs may appear in any order.
        Array.Sort(order, (left, right) => _milliseconds[right].CompareTo(_milliseconds[left]));

        var builder = new StringBuilder("tick maliyeti: ");
        builder.Append(FormattableString.Invariant($"toplam {TotalMilliseconds:F1} ms, hesaplayan {WorkingMilliseconds:F1} ms"));
        if (_dropped > 0)
            builder.Append(CultureInfo.InvariantCulture, $", {_dropped} faz düştü (tavan {MaxPhases})");

        for (var k = 0; k < order.Length; k++)
        {
            var index = order[k];
            builder.Append(CultureInfo.InvariantCulture, $" | {_names[index]} ");
            builder.Append(FormattableString.Invariant($"{_milliseconds[index]:F1}"));
            builder.Append(_isAwait[index] ? " ms (bekleme)" : " ms");
        }
        return builder.ToString();
    }

    /// <summary>
    /// Converts a timestamp difference to milliseconds; with a Frequency of 10,000,000, a
    /// difference of 25,000 gives 2.5 ms.
    /// </summary>
    private static double Elapsed(long from, long to) => (to - from) * 1000.0 / Stopwatch.Frequency;
}
