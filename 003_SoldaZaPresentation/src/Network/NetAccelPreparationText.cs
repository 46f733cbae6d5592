using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Network;

/// <summary>Presentation-owned user labels. Core supplies only typed facts.</summary>
internal static class NetAccelPreparationText
{
    /// <summary>
    /// Any phase not listed, including values added later, shows the pending label instead of
    /// throwing.
    /// </summary>
    public static string Phase(NetAccelPreparationPhase phase) => Loc.Instance[phase switch
    {
        NetAccelPreparationPhase.DirectMeasurement => "NetAccel.PreparationDirect",
        NetAccelPreparationPhase.RelayMeasurement => "NetAccel.PreparationRelay",
        NetAccelPreparationPhase.ReadyToInstall => "NetAccel.PreparationComplete",
        _ => "NetAccel.PreparationPending",
    }];

    /// <summary>
    /// Ready maps to the same completed label as the ReadyToInstall phase so both read alike;
    /// unknown reasons fall back to pending.
    /// </summary>
    public static string Reason(NetAccelPreparationReason reason) => Loc.Instance[reason switch
    {
        NetAccelPreparationReason.OutsideLimit => "NetAccel.PreparationOutsideLimit",
        NetAccelPreparationReason.InsufficientReplies => "NetAccel.PreparationInsufficientReplies",
        NetAccelPreparationReason.NoEndpoint => "NetAccel.PreparationNoEndpoint",
        NetAccelPreparationReason.LocalError => "NetAccel.PreparationLocalError",
        NetAccelPreparationReason.Deadline => "NetAccel.PreparationDeadline",
        NetAccelPreparationReason.Stale => "NetAccel.PreparationStale",
        NetAccelPreparationReason.NoReadyRelay => "NetAccel.PreparationNoRelay",
        NetAccelPreparationReason.NoGain => "NetAccel.PreparationNoGain",
        NetAccelPreparationReason.FlowUserChoice => "NetAccel.FlowUserChoiceDirect",
        NetAccelPreparationReason.PinnedUnavailable => "NetAccel.PreparationPinnedUnavailable",
        NetAccelPreparationReason.InstallPending => "NetAccel.PreparationInstallPending",
        NetAccelPreparationReason.Ready => "NetAccel.PreparationComplete",
        NetAccelPreparationReason.Cancelled => "NetAccel.PreparationCancelled",
        _ => "NetAccel.PreparationPending",
    }];

    /// <summary>
    /// Ready yields an empty string so no blocker line shows; StaleMeasurement reuses the stale
    /// reason label, and unknown blockers read as install pending.
    /// </summary>
    public static string Blocker(NetAccelInstallBlocker blocker) => blocker switch
    {
        NetAccelInstallBlocker.Ready => string.Empty,
        NetAccelInstallBlocker.Capability =>
            Loc.Instance["NetAccel.PreparationCapability"],
        NetAccelInstallBlocker.SourceIsolation =>
            Loc.Instance["NetAccel.PreparationSourceIsolation"],
        NetAccelInstallBlocker.AllowedIps =>
            Loc.Instance["NetAccel.PreparationAllowedIps"],
        NetAccelInstallBlocker.Tunnel =>
            Loc.Instance["NetAccel.PreparationTunnel"],
        NetAccelInstallBlocker.NetworkIdentityUnknown =>
            Loc.Instance["NetAccel.PreparationNetworkUnknown"],
        NetAccelInstallBlocker.NetworkIdentityChanged =>
            Loc.Instance["NetAccel.PreparationNetworkChanged"],
        NetAccelInstallBlocker.LiveFlowRestartRequired =>
            Loc.Instance["NetAccel.PreparationLiveFlow"],
        NetAccelInstallBlocker.RouteOwnershipConflict =>
            Loc.Instance["NetAccel.PreparationConflict"],
        NetAccelInstallBlocker.RouteCapacity =>
            Loc.Instance["NetAccel.PreparationCapacity"],
        NetAccelInstallBlocker.RouteWrite =>
            Loc.Instance["NetAccel.PreparationRouteWrite"],
        NetAccelInstallBlocker.RouteVerification =>
            Loc.Instance["NetAccel.PreparationRouteVerification"],
        NetAccelInstallBlocker.StaleMeasurement =>
            Loc.Instance["NetAccel.PreparationStale"],
        NetAccelInstallBlocker.VoluntaryRouteDisabled =>
            Loc.Instance["NetAccel.PreparationDisabled"],
        NetAccelInstallBlocker.SmartRouteNotAuthorized =>
            Loc.Instance["NetAccel.PreparationNotAuthorized"],
        _ => Loc.Instance["NetAccel.PreparationInstallPending"],
    };
}
