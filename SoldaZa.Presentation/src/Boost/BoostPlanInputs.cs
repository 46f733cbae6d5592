/*
 * Bundles what a boost plan is computed from: CPU layout, optional game, boost mode and side-app
 * candidates. The init-only settings fall back to empty or unmeasured values when a caller leaves
 * them unset.
 */
using SoldaZa.Presentation.Licensing;

namespace SoldaZa.Presentation.Boost;

public sealed record BoostPlanInputs(
    CpuLayout Layout,
    BoostTarget? Game,
    GameBoostMode Mode,
    IReadOnlyList<BoostCandidate> SideApps)
{
    public VerifiedBoostPolicy? Policy { get; init; }
    /// <summary>
    /// The default is read from BoostGamePlacementPolicy.Enabled each time an instance is created
    /// without setting this property.
    /// </summary>
    public bool GamePlacementEnabled { get; init; } = BoostGamePlacementPolicy.Enabled;
    public IReadOnlyList<uint> GameCpuSetIds { get; init; } = Array.Empty<uint>();
    public InterruptCoreDecision Interrupt { get; init; } = InterruptCoreDecision.Unmeasured;
    public CpuMachineProfile Profile { get; init; } = CpuMachineProfile.Unmeasured;
    public bool IsInterruptCoreReleased { get; init; }
}
