namespace SoldaZa.Presentation.Boost;

public enum GameBoostMode
{
    /// <summary>Side applications only, reversible. The Steam and Epic default.</summary>
    SideAppsOnly,
    /// <summary>
    /// Everything the plan permits, including quarantine experiments. The
    /// controlled-launch and auto-launch default: the session belongs to the
    /// game and whatever was launched with it.
    /// </summary>
    FullBoost
}

/// <summary>
/// The willingness result translated into user language. A refusal always
/// names why, and never implies that opening Synapse makes the game faster.
/// </summary>
public enum BoostDeclineReason
{
    /// <summary>
    /// Numbering starts at 1, so default(BoostDeclineReason) is 0 and matches no named reason; a
    /// zero value means no reason was set.
    /// </summary>
    NoTopology = 1,

    /// <summary>Discovery found candidates but none of them is a game.</summary>
    NoGame,

    /// <summary>
    /// The session offers one logical processor to share. Splitting it cannot
    /// change what runs.
    /// </summary>
    TooFewCores,

    /// <summary>A kernel or launcher process the product never drains (R2, R5).</summary>
    Protected,

    /// <summary>
    /// Members from here on take consecutive values after 1; reordering or inserting one renumbers
    /// every later reason.
    /// </summary>
    AudioSafety,

    /// <summary>Already on an exclusion, a trade-off or the quarantine.</summary>
    AlreadyPlaced,

    /// <summary>The limits are off, or the hot one carries no game.</summary>
    GameUntouched,

    /// <summary>The interrupt scan has not decided yet.</summary>
    InterruptScanPending,

    /// <summary>The app has already spent its adaptation budget for this hour.</summary>
    SelfBudget,

    /// <summary>Affinity refused every candidate this time.</summary>
    AffinityUnsupported,

    /// <summary>A Store companion is left untouched.</summary>
    StoreCompanion,

    /// <summary>
    /// A Store family has a game and one extra core, but no second pool large
    /// enough to hold the rest: one cannot span both cache clusters and the
    /// other is too small (R9, R23).
    /// </summary>
    NoDisjointCores,

    /// <summary>One of this product's own processes: placed, never put into efficiency mode.</summary>
    SelfProduct,

    /// <summary>An interactive side application that must stay responsive, so no efficiency mode.</summary>
    NotBackground
}

/// <summary>
/// Why a session got this plan, for the history entry and the widget's active
/// state. One game process drained must never read as "small app moved".
/// </summary>
public enum BoostPlanReason
{
    /// <summary>The game keeps every core, and the focused side application stays away from it.</summary>
    SideAppToEfficiencyCores = 1,

    /// <summary>The game keeps every core; the whole group takes the Pro window (R11, R12).</summary>
    SideAppToReservedCores,

    /// <summary>The Free route: only Windows' efficiency mode.</summary>
    SideAppEfficiencyMode,

    /// <summary>Main work splits between the two fastest SMT pairs and their cache.</summary>
    GameToPerformanceCores,

    /// <summary>High rather than realtime, on cores that relay and shell saturation cannot occupy.</summary>
    GamePriority,

    /// <summary>
    /// Values follow the explicit 1 on the first member; append new reasons at the end so stored or
    /// transmitted numbers keep their meaning.
    /// </summary>
    GameGpuPriority,

    /// <summary>Moves game CPU time off the relay's cores.</summary>
    GameAwayFromReservedCores,

    /// <summary>The Windows-assigned GPU interrupt core keeps only non-game work.</summary>
    GameAwayFromInterruptCore,

    /// <summary>The stronger-rated cache cluster when the rating was decisive.</summary>
    GameToLargeCacheCluster,

    /// <summary>
    /// The whole game on the session's cores, the mode an auto-launch chooses
    /// without waiting for the user. Everything else Boost does stays in place.
    /// </summary>
    GameToAllCores,

    /// <summary>A previously quarantined core that now belongs to the game again.</summary>
    GameQuarantineCoreReturned,

    /// <summary>One specific windowed application, group moved off the game.</summary>
    SideAppAffinityIsolation
}

/// <summary>
/// Starts at 1, so an unset BoostStepKind reads as 0 and names no step.
/// </summary>
public enum BoostStepKind
{
    CpuSets = 1,
    Priority,
    EfficiencyOn,
    GpuPriority,
    Affinity
}

/// <summary>
/// Idle is 0, so a default-initialized case reads as Idle.
/// </summary>
public enum BoostBenchmarkCase
{
    Idle,
    SideApps,
    CpuPriority,
    GpuPriority,
    Priorities,
    Affinity
}

/// <summary>
/// None is 0, so a default CoreTradeAction performs no trade.
/// </summary>
public enum CoreTradeAction
{
    None,
    Release,
    Requarantine
}

/// <summary>Where a broker session stands on the core-trade experiment.</summary>
public enum CoreTradeState
{
    /// <summary>
    /// Inactive is 0, the state of a default-initialized value.
    /// </summary>
    Inactive,
    Holding,
    MeasuringQuarantined,
    MeasuringReleased,
    Locked
}

/// <summary>The front-end's verified conclusion about the last experiment.</summary>
public enum CoreTradeOutcome
{
    /// <summary>
    /// None is 0; any member added later should go after ReleasedOnLoadWithoutExperiment to keep
    /// existing numbers stable.
    /// </summary>
    None,
    QuarantineWonOnFrameRate,
    ReleaseWonOnFrameRate,
    ReleasedWithoutFrameRate,
    QuarantineKeptNoSaturation,
    NotAppliedByEngine,

    /// <summary>
    /// The core was never proven always busy, so nothing was experimented
    /// against the busy-core idea and nothing was locked (R16, R17).
    /// </summary>
    ReleasedOnLoadWithoutExperiment
}
