/*
 * Tracks, for each process identity of PID plus start time, the latest optimization delivered for
 * each kind, with an optional check of whether later readings still agree. Every Record method
 * goes through Put, which replaces any earlier entry of the same kind. Reconcile takes each fresh
 * ProcessInfo, evicts entries whose check now fails, reports them as refuted and returns the rest
 * ordered by kind. PruneTo and ClearSource drop whole processes or one source's entries.
 */
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation;

/// <summary>Optimization deliveries per process, kept so that later readings can confirm or refute them.</summary>
public sealed class OptimizationLedger
{
    /// <summary>
    /// Keyed by PID together with start time, so a recycled PID with a new start time never
    /// inherits the earlier process's entries.
    /// </summary>
    private readonly Dictionary<(uint Pid, long StartTime), Record> _records = new();

    /// <summary>True when nothing is being tracked, so reconciliation can be skipped outright.</summary>
    public bool IsEmpty => _records.Count == 0;

    public int TrackedProcessCount => _records.Count;

    /// <summary>
    /// Records a priority set the helper just accepted but has not read back yet, so the
    /// polling loop must not hand the previous priority back over it.
    /// </summary>
    public void RecordPriority(uint pid, long startTime, OptimizationSource source,
        string previousText, PriorityClass applied) =>
        Put(pid, startTime, new ProcessOptimization(
            OptimizationKind.Priority, source, previousText, ProcessValueText.PriorityText(applied)),
            info => info.Priority == PriorityClass.Unspecified || info.Priority == applied);

    /// <summary>
    /// Only the set of IDs is compared, because both lists are sorted: {3,1} matches a reading of
    /// {1,3}. When the CPU sets could not be read, the entry is kept.
    /// </summary>
    public void RecordCpuSets(uint pid, long startTime, OptimizationSource source,
        string previousText, IReadOnlyList<uint> applied, string appliedText)
    {
        var expected = applied.Order().ToArray();
        Put(pid, startTime, new ProcessOptimization(
            OptimizationKind.CpuSets, source, previousText, appliedText),
            info => !info.CpuSetsReadable ||
                info.CpuSetIds.Order().SequenceEqual(expected));
    }

    /// <summary>
    /// A null or zero mask attaches no check, so the entry is never refuted. Otherwise a reading of
    /// 0 counts as agreeing: with mask 0x3, a reading of 0x3 or 0 keeps the entry and 0xF refutes
    /// it.
    /// </summary>
    public void RecordAffinity(uint pid, long startTime, OptimizationSource source,
        string previousText, string appliedText, ulong? appliedMask = null) =>
        Put(pid, startTime, new ProcessOptimization(
            OptimizationKind.Affinity, source, previousText, appliedText),
            appliedMask is not > 0UL ? null : info => info.AffinityMask == 0 || info.AffinityMask == appliedMask);

    /// <summary>
    /// As with priority, an Unspecified reading counts as agreement, so only a definite different
    /// value refutes the entry.
    /// </summary>
    public void RecordIoPriority(uint pid, long startTime, OptimizationSource source,
        string previousText, IoPriority applied) =>
        Put(pid, startTime, new ProcessOptimization(
            OptimizationKind.IoPriority, source, previousText, ProcessValueText.IoPriorityText(applied)),
            info => info.IoPriority == IoPriority.Unspecified || info.IoPriority == applied);

    public void RecordMemoryPriority(uint pid, long startTime, OptimizationSource source,
        string previousText, MemoryPriority applied) =>
        Put(pid, startTime, new ProcessOptimization(
            OptimizationKind.MemoryPriority, source, previousText, ProcessValueText.MemoryPriorityText(applied)),
            info => info.MemoryPriority == MemoryPriority.Unspecified || info.MemoryPriority == applied);

    /// <summary>
    /// Efficiency and GPU priority entries carry no check, so Reconcile never refutes them and only
    /// PruneTo or ClearSource removes them.
    /// </summary>
    public void RecordEfficiency(uint pid, long startTime, OptimizationSource source,
        string previousText, string appliedText) =>
        Put(pid, startTime, new ProcessOptimization(
            OptimizationKind.Efficiency, source, previousText, appliedText), null);

    public void RecordGpuPriority(uint pid, long startTime, OptimizationSource source,
        string previousText, GpuPriority applied) =>
        Put(pid, startTime, new ProcessOptimization(
            OptimizationKind.GpuPriority, source, previousText, ProcessValueText.GpuPriorityText(applied)), null);

    /// <summary>
    /// Attaches what this process still carries from an earlier optimization, and forgets any
    /// delivery the latest readings show has been defeated from outside.
    /// </summary>
    public IReadOnlyList<ProcessOptimization> Reconcile(ProcessInfo info) =>
        Reconcile(info, out _);

    /// <summary>
    /// As <see cref="Reconcile(ProcessInfo)"/>, but also reports the deliveries whose readback was
    /// just refuted by the latest readings. A reconcile that finds nothing refuted reports none.
    /// </summary>
    public IReadOnlyList<ProcessOptimization> Reconcile(ProcessInfo info, out IReadOnlyList<ProcessOptimization>? refuted)
    {
        // Set first so every return path, including the untracked one, reports no refutations as
        // null rather than an empty list.
        refuted = null;
        if (!_records.TryGetValue((info.Pid, info.StartTime), out var record))
        {
            return Array.Empty<ProcessOptimization>();
        }

        List<OptimizationKind>? forgotten = null;
        foreach (var (kind, entry) in record.Entries)
        {
            if (entry.StillApplied is not null && !entry.StillApplied(info))
            {
                (forgotten ??= []).Add(kind);
            }
        }
        if (forgotten is not null)
        {
            // Removal waits until after the loop because a dictionary cannot change while it is
            // being enumerated. The refuted optimizations are copied out before their entries go.
            var removed = new ProcessOptimization[forgotten.Count];
            for (var i = 0; i < forgotten.Count; i++)
            {
                removed[i] = record.Entries[forgotten[i]].Optimization;
                record.Entries.Remove(forgotten[i]);
            }
            refuted = removed;
            record.Projection = null;
        }

        // A process with no remaining entries is dropped entirely, so IsEmpty can become true
        // again.
        if (record.Entries.Count == 0)
        {
            _records.Remove((info.Pid, info.StartTime));
            return Array.Empty<ProcessOptimization>();
        }

        // The list is built once and reused until Put, a refutation or ClearSource clears it.
        // Ordering by kind keeps the output stable regardless of insertion order.
        return record.Projection ??= record.Entries
            .OrderBy(static entry => entry.Key)
            .Select(static entry => entry.Value.Optimization)
            .ToArray();
    }

    /// <summary>Forgets processes that have exited, or whose PID has been recycled.</summary>
    public void PruneTo(IReadOnlySet<(uint Pid, long StartTime)> live)
    {
        if (_records.Count == 0)
        {
            return;
        }

        // Keys are copied to an array first because removing from the dictionary while enumerating
        // its keys would throw.
        foreach (var identity in _records.Keys.Where(identity => !live.Contains(identity)).ToArray())
        {
            _records.Remove(identity);
        }
    }

    /// <summary>Forgets every process still carrying a given source's optimizations.</summary>
    public void ClearSource(OptimizationSource source)
    {
        if (_records.Count == 0)
        {
            return;
        }

        // Iterates a snapshot so records can be removed inside the loop.
        foreach (var (identity, record) in _records.ToArray())
        {
            var stale = record.Entries
                .Where(entry => entry.Value.Optimization.Source == source)
                .Select(entry => entry.Key)
                .ToArray();
            if (stale.Length == 0)
            {
                continue;
            }

            foreach (var kind in stale)
            {
                record.Entries.Remove(kind);
            }
            record.Projection = null;
            if (record.Entries.Count == 0)
            {
                _records.Remove(identity);
            }
        }
    }

    private void Put(uint pid, long startTime, ProcessOptimization optimization,
        Func<ProcessInfo, bool>? stillApplied)
    {
        // A zero PID or non-positive start time is silently ignored, so such processes are never
        // tracked.
        if (pid == 0 || startTime <= 0)
        {
            return;
        }
        var identity = (pid, startTime);
        if (!_records.TryGetValue(identity, out var record))
        {
            record = new Record();
            _records[identity] = record;
        }
        // Overwrites any earlier entry of the same kind, keeping only the newest delivery and its
        // check.
        record.Entries[optimization.Kind] = new Entry(optimization, stillApplied);
        record.Projection = null;
    }

    private sealed record Entry(ProcessOptimization Optimization, Func<ProcessInfo, bool>? StillApplied);

    private sealed class Record
    {
        public Dictionary<OptimizationKind, Entry> Entries { get; } = new();

        /// <summary>
        /// Cached sorted view returned by Reconcile; null means it must be rebuilt.
        /// </summary>
        public IReadOnlyList<ProcessOptimization>? Projection { get; set; }
    }
}
