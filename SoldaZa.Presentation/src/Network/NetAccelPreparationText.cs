/*
 * Turns the typed preparation facts that Core reports into localized user text. Phase and Reason
 * each map an enum value to a resource key and look it up once through Loc.Instance. Any value
 * outside their listed cases falls back to the pending label. Blocker looks up each case directly:
 * None gives an empty string, and unlisted values fall back to the install-pending label.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Network;

/// <summary>Presentation-owned user labels. Core supplies only typed facts.</summary>
internal static class NetAccelPreparationText
{
    /// <summary>
    /// Direct, Relay and Complete have their own keys. Every other value, including any added to
    /// the enum later, shows as pending.
    /// </summary>
    public static string Phase(NetAccelPreparationPhase phase) => Loc.Instance[phase switch
    {
        NetAccelPreparationPhase.Direct => "NetAccel.PreparationDirect",
        NetAccelPreparationPhase.Relay => "NetAccel.PreparationRelay",
        NetAccelPreparationPhase.Complete => "NetAccel.PreparationComplete",
        _ => "NetAccel.PreparationPending",
    }];

    /// <summary>
    /// Several reasons reuse keys from other places. UserDirect uses the flow-choice label,
    /// RelaySelected uses install-pending, and Completed shares its key with the Complete phase.
    /// Values not listed here show as pending.
    /// </summary>
    public static string Reason(NetAccelPreparationReason reason) => Loc.Instance[reason switch
    {
        NetAccelPreparationReason.OutsideLatencyLimit => "NetAccel.PreparationOutsideLimit",
        NetAccelPreparationReason.InsufficientReplies => "NetAccel.PreparationInsufficientReplies",
        NetAccelPreparationReason.NoEndpoint => "NetAccel.PreparationNoEndpoint",
        NetAccelPreparationReason.LocalError => "NetAccel.PreparationLocalError",
        NetAccelPreparationReason.Deadline => "NetAccel.PreparationDeadline",
        NetAccelPreparationReason.Stale => "NetAccel.PreparationStale",
        NetAccelPreparationReason.NoUsableRelay => "NetAccel.PreparationNoRelay",
        NetAccelPreparationReason.NoGain => "NetAccel.PreparationNoGain",
        NetAccelPreparationReason.UserDirect => "NetAccel.FlowUserChoiceDirect",
        NetAccelPreparationReason.PinnedUnavailable => "NetAccel.PreparationPinnedUnavailable",
        NetAccelPreparationReason.RelaySelected => "NetAccel.PreparationInstallPending",
        NetAccelPreparationReason.Completed => "NetAccel.PreparationComplete",
        NetAccelPreparationReason.Cancelled => "NetAccel.PreparationCancelled",
        _ => "NetAccel.PreparationPending",
    }];

    /// <summary>
    /// None returns string.Empty without a resource lookup, so callers can test for an empty
    /// result. StaleEvidence shares the Stale reason key, and unlisted blockers read as
    /// install-pending.
    /// </summary>
    public static string Blocker(NetAccelInstallBlocker blocker) => blocker switch
    {
        NetAccelInstallBlocker.None => string.Empty,
        NetAccelInstallBlocker.CapabilityMissing =>
            Loc.Instance["NetAccel.PreparationCapability"],
        NetAccelInstallBlocker.WeakHostSend =>
            Loc.Instance["NetAccel.PreparationSourceIsolation"],
        NetAccelInstallBlocker.AllowedIps =>
            Loc.Instance["NetAccel.PreparationAllowedIps"],
        NetAccelInstallBlocker.TunnelUnavailable =>
            Loc.Instance["NetAccel.PreparationTunnel"],
        NetAccelInstallBlocker.NetworkUnknown =>
            Loc.Instance["NetAccel.PreparationNetworkUnknown"],
        NetAccelInstallBlocker.NetworkChanged =>
            Loc.Instance["NetAccel.PreparationNetworkChanged"],
        NetAccelInstallBlocker.BlockedByLiveFlow =>
            Loc.Instance["NetAccel.PreparationLiveFlow"],
        NetAccelInstallBlocker.ConflictingRegionPolicy =>
            Loc.Instance["NetAccel.PreparationConflict"],
        NetAccelInstallBlocker.Capacity =>
            Loc.Instance["NetAccel.PreparationCapacity"],
        NetAccelInstallBlocker.RouteWriteFailed =>
            Loc.Instance["NetAccel.PreparationRouteWrite"],
        NetAccelInstallBlocker.RouteVerificationFailed =>
            Loc.Instance["NetAccel.PreparationRouteVerification"],
        NetAccelInstallBlocker.StaleEvidence =>
            Loc.Instance["NetAccel.PreparationStale"],
        NetAccelInstallBlocker.Disabled =>
            Loc.Instance["NetAccel.PreparationDisabled"],
        NetAccelInstallBlocker.NotAuthorized =>
            Loc.Instance["NetAccel.PreparationNotAuthorized"],
        _ => Loc.Instance["NetAccel.PreparationInstallPending"],
    };
}
