namespace SoldaZa.Presentation.Monitoring;

/// <remarks>
/// There is no session "Games" concept yet — every ranked process is a watch candidate. The overloads that take
/// games keep the contract but compose from the ranked names only.
/// </remarks>
/// <summary>
/// The watch list pushed to the core-service: capacity == 0 means the fallback of 8; Compose dedups and caps
/// at the advertised limit, and a roster is pending only when it differs from the last authoritative tuple.
/// </summary>
public sealed class SessionWatchList
{
    /// <summary>
    /// Used when the service advertises a capacity of 0.
    /// </summary>
    public const int FallbackCapacity = 8;

    private IReadOnlyList<string> _authoritative = Array.Empty<string>();

    public int Capacity { get; private set; } = FallbackCapacity;

    /// <summary>
    /// Always empty: nothing is carried over between sessions.
    /// </summary>
    public IReadOnlyList<string> CarriedNames => Array.Empty<string>();

    public void SetCapacity(uint advertised)
    {
        // An advertised value above int.MaxValue is clamped to int.MaxValue.
        Capacity = advertised > 0 ? (int)Math.Min(advertised, int.MaxValue) : FallbackCapacity;
    }

    /// <summary>
    /// Captures the engine-confirmed list and re-baselines the authoritative tuple: non-empty, deduplicated,
    /// capped at the capacity.
    /// </summary>
    public void Synchronize(IEnumerable<string> serviceNames)
    {
        // Duplicates are removed before the cap, so repeats do not use up slots. Capacity is read
        // at call time, so SetCapacity must come first to apply.
        _authoritative = serviceNames
            .Where(name => name.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(Capacity)
            .ToArray();
    }

    /// <summary>Seeds the authoritative tuple from the resolved roster (initial sync and re-baselining).</summary>
    public void Seed(IEnumerable<string> serviceNames) => Synchronize(serviceNames);

    /// <summary>
    /// Composes a roster from the ranked process names in order — deduplicated and capped at the advertised
    /// allow-list size; lower-ranked entries drop.
    /// </summary>
    public IReadOnlyList<string> Compose(IReadOnlyList<string> neighbors)
    {
        // The starting size is capped at 16, so a very large advertised capacity does not allocate
        // a huge list up front.
        List<string> tracked = new(Math.Min(Capacity, 16));
        HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
        foreach (var name in neighbors)
        {
            // Names after the cap is reached are never looked at. Empty names and case-insensitive
            // repeats are skipped without using a slot.
            if (tracked.Count >= Capacity)
            {
                break;
            }

            if (name.Length > 0 && seen.Add(name))
            {
                tracked.Add(name);
            }
        }

        return tracked;
    }

    public IReadOnlyList<string> Compose(IReadOnlyList<string> games, IReadOnlyList<string> neighbors) =>
        Compose(neighbors);

    /// <summary>
    /// Returns the rebuilt roster when it differs from the AUTHORITATIVE tuple (the last actually-pushed
    /// list), else null.
    /// </summary>
    public IReadOnlyList<string>? ComposePending(IReadOnlyList<string> neighbors)
    {
        var candidate = Compose(neighbors);
        // The comparison is order-sensitive and ignores case. The same names in a different order
        // still count as pending.
        return Same(candidate, _authoritative) ? null : candidate;
    }

    public IReadOnlyList<string>? ComposePending(IReadOnlyList<string> games, IReadOnlyList<string> neighbors) =>
        ComposePending(neighbors);

    /// <summary>Re-baselines the authoritative tuple after an actual push.</summary>
    public void MarkPushed(IReadOnlyList<string> names)
    {
        // Stored exactly as given, with no filtering, dedup or cap. Later comparisons run against
        // this list as is.
        _authoritative = names.ToArray();
    }

    /// <summary>
    /// After a reset any non-empty composed roster is pending. An empty one compares equal and is
    /// not.
    /// </summary>
    public void Reset() => _authoritative = Array.Empty<string>();

    private static bool Same(IReadOnlyList<string> left, IReadOnlyList<string> right)
    {
        // Lists of different length never match, even if one holds only repeats of the other.
        if (left.Count != right.Count)
        {
            return false;
        }

        for (var i = 0; i < left.Count; i++)
        {
            if (!string.Equals(left[i], right[i], StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        return true;
    }
}
