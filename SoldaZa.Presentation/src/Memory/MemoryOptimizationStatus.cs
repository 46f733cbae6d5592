/*
 * Combines a reason with optional Windows and browser results and before/after measurements;
 * init-only flags record availability and pressure.
 */
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Memory;

public sealed record MemoryOptimizationStatus(
    string Reason,
    MemoryOptimizationResult? Windows = null,
    BrowserMemoryResult? Browser = null,
    MemoryMeasurement? Before = null,
    MemoryMeasurement? After = null)
{
    /// <summary>
    /// Nullable, unlike BrowserAvailable, so an unknown Windows state stays distinct from false.
    /// </summary>
    public bool? WindowsAvailable { get; init; }
    public bool BrowserAvailable { get; init; }
    public bool PhysicalPressure { get; init; }
    public bool CommitPressure { get; init; }
}
