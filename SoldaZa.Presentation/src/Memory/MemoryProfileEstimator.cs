/*
 * Estimates whether a memory profile is enabled from the type code, configured and rated speeds
 * and voltage, returning Unknown for unlisted types or implausible inputs.
 */
namespace SoldaZa.Presentation.Memory;

public static class MemoryProfileEstimator
{
    public static MemoryProfileState Estimate(byte memoryType, uint configuredSpeedMt,
        uint ratedSpeedMt, uint voltageMv)
    {
        var normal = memoryType switch { 24 => 1500u, 26 => 1200u, 34 => 1100u, _ => 0u };
        if (normal == 0 || configuredSpeedMt == 0 || ratedSpeedMt == 0 || voltageMv is < 500 or > 2500)
            return MemoryProfileState.Unknown;
        // Example: rated 3600 gives tolerance 36; at 1350 mV against normal 1200, configured 3600
        // satisfies 3636 ≥ 3600, so EstimatedEnabled.
        var tolerance = Math.Max(1u, ratedSpeedMt / 100);
        var raised = voltageMv > normal + 50;
        if (raised && (ulong)configuredSpeedMt + tolerance >= ratedSpeedMt) return MemoryProfileState.EstimatedEnabled;
        return !raised && configuredSpeedMt <= (ulong)ratedSpeedMt + tolerance
            ? MemoryProfileState.EstimatedDisabled
            : MemoryProfileState.Unknown;
    }
}
