/*
 * Tests AccessTransitionCoordinator, LicenseStatus and AccessRecoveryDisplay. The coordinator
 * accepts access snapshots by revision and expiry: it ignores older or conflicting revisions, and
 * once a revision has expired it is never revived. LicenseStatus counts whole remaining days, and
 * the recovery banner is built from localized strings.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Tests.Licensing;

/// <summary>What a verified access snapshot unlocks and when it stops; how licence state reads.</summary>
public sealed class LicensingRuleTests
{
    /// <summary>
    /// A fixed clock in Unix milliseconds, so each expiry below is an exact offset from it.
    /// </summary>
    private const long Now = 1_700_000_000_000;
    /// <summary>
    /// xUnit creates a new test class instance per test, so every test starts from a fresh
    /// coordinator.
    /// </summary>
    private readonly AccessTransitionCoordinator _access = new();

    [Fact]
    public void Access_ends_at_expiry_and_a_replay_of_the_same_revision_does_not_revive_it()
    {
        var snapshot = new ProductAccessSnapshot(1, Now + 60_000, ["boost.realtime", "network.accel"], false);
        Assert.True(_access.Accept(snapshot, Now));
        Assert.True(_access.Current.CanUseRealtimeBoost && _access.Current.CanUseSmartRoute);

        // Expiry is inclusive: one millisecond before Now + 60_000 nothing changes, and at exactly
        // that time access ends.
        Assert.False(_access.Expire(1, Now + 59_999));
        Assert.True(_access.Expire(1, Now + 60_000));
        Assert.False(_access.Current.HasPremiumFeatures);
        // Accepting the same revision again returns true but does not restore the premium
        // features.
        Assert.True(_access.Accept(snapshot, Now));
        Assert.False(_access.Current.HasPremiumFeatures);
    }

    [Fact]
    public void An_older_or_conflicting_snapshot_cannot_change_access()
    {
        _access.Accept(new ProductAccessSnapshot(2, Now + 60_000, ["boost.realtime"], false), Now);

        // Revision 1 is older than 2, and a second revision 2 with other content conflicts, so
        // both are refused.
        Assert.False(_access.Accept(new ProductAccessSnapshot(1, Now + 60_000, [], false), Now));
        Assert.False(_access.Accept(new ProductAccessSnapshot(2, Now + 120_000, ["boost.realtime", "network.accel"], false), Now));
        Assert.True(_access.Current.CanUseRealtimeBoost);
        Assert.False(_access.Current.CanUseSmartRoute);
    }

    [Fact]
    public void A_snapshot_without_an_expiry_grants_nothing_and_losing_the_service_keeps_only_the_recovery_note()
    {
        // Expiry 0 unlocks nothing, though the recovery flag is still kept.
        _access.Accept(new ProductAccessSnapshot(1, 0, ["boost.realtime"], RecoveryPending: true), Now);
        Assert.False(_access.Current.HasPremiumFeatures);

        _access.MarkUnavailable();

        Assert.False(_access.Current.HasPremiumFeatures);
        Assert.True(_access.Current.RecoveryPending);
    }

    [Fact]
    public void Days_left_round_down_and_a_past_expiry_leaves_none()
    {
        // 86_400_000 * 19 / 10 = 164_160_000 ms, which is 1.9 days. That rounds down to 1 day now,
        // and to 0 once two days have passed.
        var description = new EntitlementDescription { Plan = "pro", ExpiresAtMs = Now + 86_400_000 * 19 / 10 };

        Assert.Equal(1, LicenseStatus.FromDescription(description, Now).RemainingDays);
        Assert.Equal(0, LicenseStatus.FromDescription(description, Now + 86_400_000 * 2).RemainingDays);
        // A rejection for an expired entitlement reads as Invalid.
        Assert.Equal(LicenseStatusKind.Invalid, LicenseStatus.Rejected(ErrorCode.EntitlementExpired).Kind);
    }

    [Fact]
    public void The_recovery_banner_names_pending_restores_by_reason_else_the_contexts_in_cleanup()
    {
        var resource = new BoostResourceProtectionState();
        // Only SysMain is still waiting for a restore; WindowsSearch is already restored and does
        // not appear in the banner.
        resource.Actions.Add(new ResourceProtectionAction { Target = ResourceProtectionTarget.SysMain, Outcome = ResourceProtectionOutcome.RestorePending, Reason = ResourceProtectionReason.RestartRequired });
        resource.Actions.Add(new ResourceProtectionAction { Target = ResourceProtectionTarget.WindowsSearch, Outcome = ResourceProtectionOutcome.Restored, Reason = ResourceProtectionReason.RestartRequired });
        var loc = Loc.Instance;
        var target = loc[LocKeys.ForResourceProtectionTarget(ResourceProtectionTarget.SysMain)];

        Assert.Equal($"{loc["Freemium.RecoveryPending"]} {loc.Format("Freemium.RecoveryPending.Restart", target)}",
            AccessRecoveryDisplay.Describe(resource, [OnlineContextKind.Game]));
        // With no resource state, the banner falls back to the contexts, and the duplicate Game
        // context yields a single note.
        Assert.Equal($"{loc["Freemium.RecoveryPending"]} {loc["Freemium.RecoveryPending.Game"]}",
            AccessRecoveryDisplay.Describe(null, [OnlineContextKind.Game, OnlineContextKind.Game]));
    }
}
