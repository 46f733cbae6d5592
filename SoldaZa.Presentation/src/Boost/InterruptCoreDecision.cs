namespace SoldaZa.Presentation.Boost;

/// <summary>
/// The interrupt-core decision of a boost session: pending while a scan runs, declined with a
/// reason, or the one physical core (and its CPU set ids) kept away from the game.
/// </summary>
public sealed record InterruptCoreDecision(
    InterruptQuarantineStatus Status,
    InterruptQuarantineDecline Decline,
    uint Group = 0,
    uint CoreIndex = 0,
    IReadOnlyList<uint>? CpuSetIds = null,
    double? LoadPercent = null)
{
    public static InterruptCoreDecision Unmeasured { get; } = Declined(InterruptQuarantineDecline.Unmeasured);

    public static InterruptCoreDecision Pending { get; } =
        new(InterruptQuarantineStatus.Pending, InterruptQuarantineDecline.None);

    public IReadOnlyList<uint> CpuSetIds { get; init; } = CpuSetIds ?? [];

    public InterruptQuarantineOrigin Origin { get; init; }

    public bool IsQuarantined => Status == InterruptQuarantineStatus.Quarantined;

    public static InterruptCoreDecision Declined(InterruptQuarantineDecline decline) =>
        new(InterruptQuarantineStatus.Declined, decline);
}
