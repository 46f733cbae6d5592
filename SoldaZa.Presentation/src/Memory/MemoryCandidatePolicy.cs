/*
 * Decides which processes memory management may act on. Names come from an embedded catalog,
 * ProtectedFamily gathers the game's ancestors and descendants so they are exempt, and Eligible
 * combines protection, exclusion, catalog membership, category and valid CPU and I/O readings.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Presentation.Memory;

public static class MemoryCandidatePolicy
{
    public static bool IsKnownName(string name) => Names.Contains(name);

    /// <summary>
    /// Lines are trimmed, blank and '#' lines dropped, and matched case-insensitively; a missing
    /// resource throws during type initialization, so the first use of the class fails.
    /// </summary>
    private static HashSet<string> LoadNames()
    {
        using var stream = typeof(MemoryCandidatePolicy).Assembly
            .GetManifestResourceStream("SoldaZa.MemoryTargets")
            ?? throw new InvalidOperationException("Memory target catalog missing");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd().Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Where(s => !s.StartsWith('#'))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    private static readonly HashSet<string> Names = LoadNames();

    public static HashSet<uint> ProtectedFamily(IEnumerable<ProcessRow> source, ProcessRef? game)
    {
        var rows = source.ToArray();
        var protectedPids = new HashSet<uint>();
        if (game is null) return protectedPids;
        protectedPids.Add(game.Pid);
        // Matching the start time as well keeps a reused pid from being taken for the game; with
        // no match only the game's pid and its descendants are protected.
        var current = rows.FirstOrDefault(p => p.Pid == game.Pid && p.StartTime == game.ProcessStartTime);
        // Walks up at most 64 parents, requiring each parent to have started no later than its
        // child, and stops when a pid repeats.
        for (var i = 0; i < 64 && current is not null; i++)
        {
            var parent = rows.FirstOrDefault(p => p.Pid == current.ParentPid && p.StartTime <= current.StartTime);
            if (parent is null || !protectedPids.Add(parent.Pid)) break;
            current = parent;
        }
        var family = new HashSet<uint> { game.Pid };
        // Repeats passes, at most 64, until one adds nothing; each pass adds rows whose parent is
        // already in the family and started no later than the row.
        for (var i = 0; i < 64; i++)
        {
            var changed = false;
            foreach (var row in rows)
                if (family.Contains(row.ParentPid) && !family.Contains(row.Pid) &&
                    rows.FirstOrDefault(p => p.Pid == row.ParentPid) is { } parent && parent.StartTime <= row.StartTime)
                {
                    family.Add(row.Pid);
                    protectedPids.Add(row.Pid);
                    changed = true;
                }
            if (!changed) break;
        }
        return protectedPids;
    }

    public static bool Eligible(string name, double? cpu, double? io,
        bool protectedTarget, bool excluded)
    {
        // Example: a catalogued Launcher that is neither protected nor excluded, with cpu 0.5 and
        // io 0, is eligible; a null or NaN reading makes it ineligible.
        var managed = !protectedTarget && !excluded && Names.Contains(name);
        if (managed)
        {
            var category = SideAppCatalog.Classify(name);
            managed = category is SideAppCategory.Launcher or SideAppCategory.PeripheralSuite;
        }
        return managed && cpu is >= 0 and { } c && double.IsFinite(c) &&
               io is >= 0 and { } i && double.IsFinite(i);
    }
}
