namespace SoldaZa.Presentation.Boost;

/// <summary>
/// What one pass of the core trade experiment decided, with the frame-rate
/// statistics of both arms as they stood at that moment.
/// </summary>
public sealed record CoreTradeDecision(
    CoreTradeState State,
    CoreTradeAction Action,
    CoreTradeOutcome Outcome,
    bool IsCoreReleased,
    FrameRateStats Quarantined,
    FrameRateStats Released)
{
    /// <summary>
    /// Returned whenever no quarantine exists, so callers see an Inactive state with both arms
    /// Unknown and the core not released.
    /// </summary>
    public static CoreTradeDecision Inactive { get; } = new(
        CoreTradeState.Inactive,
        CoreTradeAction.None,
        CoreTradeOutcome.None,
        false,
        FrameRateStats.Unknown,
        FrameRateStats.Unknown);
}
