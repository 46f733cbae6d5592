using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Memory;

/// <summary>
/// Windows' native memory actions, testable with the same inversion as the
/// production Boost applicator.
/// </summary>
public interface IWindowsMemoryOptimizer
{
    /// <summary>
    /// Reads state only; OptimizeAsync is the call that acts.
    /// </summary>
    Task<MemoryOptimizationResult> ReadAsync(CancellationToken token);
    Task<MemoryOptimizationResult> OptimizeAsync(
        OptimizeMemoryRequest request, CancellationToken token);
    /// <summary>
    /// Stop is scoped to the owner, like IMemoryOptimizer.StopMemoryOptimization.
    /// </summary>
    Task<MemoryOptimizationResult> StopAsync(ProcessRef owner, CancellationToken token);
}
