/*
 * Snapshot of process references with a capture tick and a Func<bool> callback.
 */
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Memory;

public sealed record MemoryContext(
    ProcessRef Owner,
    ProcessRef Game,
    ProcessRef Foreground,
    IReadOnlyList<ProcessRef> Candidates,
    long CapturedTicks,
    Func<bool> StillCurrent);
