using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Memory;

/// <summary>What Memory Optimization is allowed to act on.</summary>
public enum MemoryScope
{
    /// <summary>Windows' own trim and system cache only; no browser at all.</summary>
    Windows,

    /// <summary>Browser trim only; Windows' global cache untouched.</summary>
    Browser,

    /// <summary>Both, when hidden and under pressure.</summary>
    All
}

/// <summary>Who asked; automatic work never overrides either strict rule.</summary>
public enum MemoryTrigger
{
    /// <summary>Entitlement-driven automation: pressure, source eligibility and idle.</summary>
    Automatic,

    /// <summary>The explicit tray action, which Windows still confirms.</summary>
    Manual
}

public enum MemoryProfileState
{
    /// <summary>
    /// Unknown is 0; the two other states are estimates, not confirmed readings.
    /// </summary>
    Unknown,
    EstimatedEnabled,
    EstimatedDisabled
}

/// <summary>
/// The orchestrator, deliberately independent of Windows: every decision below
/// is testable with no native binding present.
/// </summary>
public interface IMemoryOptimizer
{
    /// <summary>
    /// Scope limits what may be acted on and trigger records who asked; automatic runs stay inside
    /// both rules.
    /// </summary>
    Task<MemoryOptimizationStatus> OptimizeMemory(MemoryScope scope,
        MemoryTrigger trigger, MemoryContext context, CancellationToken token);

    /// <summary>
    /// Read-only, mutation-free. Feeds the settings cards and
    /// the tray while the settings window is closed.
    /// </summary>
    MemoryOptimizationStatus GetMemoryOptimizationStatus();

    /// <summary>
    /// Stops optimization on behalf of the given owner process.
    /// </summary>
    Task StopMemoryOptimization(ProcessRef owner, CancellationToken token);
}
