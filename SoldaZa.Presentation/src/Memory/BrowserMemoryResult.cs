/*
 * Result record: a reason, discard/skip/fail counts defaulting to zero, optional working-set
 * bytes.
 */
namespace SoldaZa.Presentation.Memory;

public sealed record BrowserMemoryResult(
    string Reason,
    int Discarded = 0,
    int Skipped = 0,
    int Failed = 0,
    long? HostWorkingSetBytes = null);
