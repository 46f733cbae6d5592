namespace SoldaZa.Presentation.LocalAlerts;

/// <summary>A locally synthesized scenario candidate, shared by both platforms.
/// Every field is already-held state. The dedupe key identifies the candidate; all participants
/// derive identical keys.</summary>
public sealed record LocalAlertCandidate(LocalAlertKind Kind, string DedupeKey)
{
    /// <summary>The shared math's priority for the kind (see LocalAlertKind).</summary>
    public int Priority { get; init; }

    /// <summary>The work-risk exemption flag from the catalogue.</summary>
    public bool ExemptFromLimits { get; init; }

    /// <summary>True for desktop-synthesized candidates.</summary>
    public bool Synthetic { get; init; }

    /// <summary>LatestVersion in the title when known (update candidates only).</summary>
    public string LatestVersion { get; init; } = "";

    /// <summary>Display name for the refresh candidate.</summary>
    public string DisplayName { get; init; } = "";

    /// <summary>A known stable id for the refresh candidate.</summary>
    public string DisplayStableId { get; init; } = "";

    /// <summary>Current Hz for the refresh candidate.</summary>
    public int CurrentHz { get; init; }

    /// <summary>Maximum supported Hz for the refresh candidate.</summary>
    public int MaxHz { get; init; }

    /// <summary>Subscription expiry for the renewal candidates.</summary>
    public DateTimeOffset? ExpiresAt { get; init; }

    /// <summary>The fixed kind confirmation rule id.</summary>
    public string RuleId => LocalAlertRuleIds.Of(Kind);
}

/// <summary>Kind → confirmation rule id (wire strings).</summary>
public static class LocalAlertRuleIds
{
    /// <returns>The kind's rule id ("update_pending_14d", "display_refresh_low",
    /// "pro_expiry_72h", "pro_expiry_24h", "sample" for the reserved sample kind).</returns>
    public static string Of(LocalAlertKind kind) => kind switch
    {
        LocalAlertKind.UpdatePending => "update_pending_14d",
        LocalAlertKind.DisplayRefresh => "display_refresh_low",
        LocalAlertKind.ProExpiry72h => "pro_expiry_72h",
        LocalAlertKind.ProExpiry24h => "pro_expiry_24h",
        _ => "sample",
    };
}

/// <summary>The facts the synthesizer needs about the update state (pure).</summary>
/// <param name="Pending">An update is pending.</param>
/// <param name="FirstDetectedAtMs">When the pending fact first appeared.</param>
/// <param name="LatestVersion">The confirmed version, or empty.</param>
/// <param name="ModalOpen">The update modal is open.</param>
public sealed record UpdateAlertFacts(bool Pending, long FirstDetectedAtMs, string LatestVersion, bool ModalOpen)
{
    /// <summary>An update is available.</summary>
    public bool Available { get; init; }

    /// <summary>An update operation is in progress.</summary>
    public bool Busy { get; init; }
}

/// <summary>The facts for the subscription expiry candidates, shared by both
/// platforms.</summary>
/// <param name="AccountScope">The lease's account scope, or null for a device lease.</param>
/// <param name="ExpiresAt">When the lease lapses.</param>
public sealed record SubscriptionAlertFacts(string? AccountScope, DateTimeOffset ExpiresAt);

/// <summary>The desktop's safety sources as last observed: notification acceptance,
/// the monitored window's presentation state, whether the foreground window covers the monitored
/// device's monitor (null when unprovable), session lock and suspend.</summary>
public sealed record DesktopSafetySnapshot(
    NotificationAcceptance Notifications, SoldaZa.Presentation.Monitoring.ForegroundKind Foreground,
    bool? ForegroundCoversMonitor, bool SessionLocked, bool Suspended)
{
    /// <summary>The pessimistic unknown: unknown notification acceptance, an unreadable foreground
    /// and unknown coverage (null).</summary>
    public static DesktopSafetySnapshot Unknown { get; } = new(
        NotificationAcceptance.Unknown, SoldaZa.Presentation.Monitoring.ForegroundKind.Unreadable, null, false, false);
}

/// <summary>The orchestrator's gate facts for one evaluation pass (pure).</summary>
/// <param name="ForegroundWatched">The foreground is the monitored window's process.</param>
public sealed record AlertGateInput(
    DesktopSafetySnapshot Desktop, bool GameActive, bool UpdateBusy, bool MainModalOpen,
    bool ForegroundWatched)
{
    /// <summary>Inside quiet hours. False when unobserved.</summary>
    public bool QuietHours { get; init; }

    /// <summary>The assistant confirmation window is up. False when unobserved.</summary>
    public bool AssistantConfirmOpen { get; init; }
}
