/*
 * Handles several parts of the main view model: reconciling and timing out product access, a
 * one-hour promotion delay, turning resource protection on and off, the Ultra Boost toggle with
 * its status and notices, and telemetry demand and refresh. License work is guarded by
 * `_licenseInputRevision`, and system work by `CurrentSystemAccessRevision`. Ultra Boost work is
 * guarded by the client's connection generation. After each await, stale results are dropped when
 * the guard has moved on. Ultra Boost replies are tied to the feedback scope that was current when
 * they were sent, so failures reach the right report. `GetTelemetryDemand` stores per-source
 * maximum ages, which `RefreshSharedTelemetry` later passes to the capture.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using SoldaZa.Presentation.Feedback;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Memory;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Widget;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Tweaks;
using SoldaZa.Presentation.Telemetry;
using SoldaZa.Presentation.Assistant;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel
{
    /// <summary>
    /// Reads the backend access snapshot and commits the pending lease only when the snapshot
    /// proves the submission took effect. The snapshot must have a revision newer than the last
    /// submitted one. With a lease, the snapshot's expiry and feature set must match the lease
    /// description. Without a lease, the snapshot must show no features or be expired. An earlier
    /// failed read restarts the license update instead.
    /// </summary>
    private async System.Threading.Tasks.Task ReconcilePendingAccessUpdateAsync(System.Threading.CancellationToken token)
    {
        // Every commit point compares against this captured revision, so license input edited
        // during an await discards the result.
        var generation = _licenseInputRevision;
        using var timeout = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(token);
        try
        {
            // The 3-second limit lives on the linked source only, so the caller's token still
            // cancels through it.
            timeout.CancelAfter(TimeSpan.FromSeconds(3));
            var snapshot = await _productAccessGateway.ReadAsync(timeout.Token).ConfigureAwait(true);
            if (generation != _licenseInputRevision || !_accessUpdatePending) return;
            // After a failed read, the pending state is not trusted: the attempt count is reset
            // and a fresh update is started on the current license-check token, or on the caller's
            // token when none exists.
            if (_accessReadFailed)
            {
                _accessReadFailed = false;
                _accessUpdateAttempts = 0;
                _licenseCheckTask = UpdateLicenseAsync(
                    generation,
                    _licenseCheckCts?.Token ?? token);
                return;
            }

            // Retry stays offered until a matching snapshot is committed further down.
            CanRetryProductAccess = true;
            // The snapshot must be past the submitted revision. For example, with 7 submitted, a
            // snapshot at 7 returns and one at 8 continues. With nothing submitted, it always
            // returns.
            if (_lastSubmittedAccessRevision is not { } submitted || snapshot.AccessRevision <= submitted)
            {
                return;
            }

            var lease = _pendingEntitlement;
            EntitlementDescription? description = null;
            if (lease.Length > 0)
            {
                description = await _productAccessGateway.DescribeAsync(
                    lease,
                    timeout.Token).ConfigureAwait(true);
                // Both feature lists are sorted ordinally before comparing, so {"b","a"} and
                // {"a","b"} count as equal; a different expiry or any differing feature leaves the
                // update pending.
                if (description.ExpiresAtMs != snapshot.ExpiresAtMs
                    || !description.Features
                        .Order(StringComparer.Ordinal)
                        .SequenceEqual(
                            snapshot.Features.Order(StringComparer.Ordinal),
                            StringComparer.Ordinal))
                {
                    return;
                }
            }
            else if (snapshot.Features.Count != 0 && !snapshot.Expired)
            {
                // An empty lease is adopted only once the backend has dropped all features or
                // reports the access as expired.
                return;
            }

            // This is rechecked because DescribeAsync awaited again since the first check.
            if (generation != _licenseInputRevision) return;
            _activeEntitlement = lease;
            _leaseActivationAttempted = lease.Length > 0;
            _accessUpdatePending = false;
            CanRetryProductAccess = false;
            ApplyProductAccessSnapshot(snapshot);
            // Without a lease, the status prepared with the submission is used; otherwise the
            // status is derived from the description at the current time.
            LicenseStatus = description is null
                ? _pendingLicenseStatus
                : LicenseStatus.FromDescription(
                    description,
                    _accessTime.GetUtcNow().ToUnixTimeMilliseconds());
        }
        catch (Exception exception)
            when (exception is not OperationCanceledException || !token.IsCancellationRequested)
        {
            // The filter lets caller cancellation propagate, while the 3-second timeout lands here
            // as a failure. The failure flag makes the next pass restart the license update.
            if (generation != _licenseInputRevision) return;
            _accessReadFailed = true;
            CanRetryProductAccess = true;
            // The retryable lease operation remains pending until the backend
            // returns an authoritative snapshot.
        }
    }

    /// <summary>
    /// Keeps at most one expiry task per access revision. An existing, uncancelled task for the
    /// current revision is left running. Otherwise the old task is cancelled, and a new one starts
    /// only while premium features are present.
    /// </summary>
    private void ScheduleAccessExpiry()
    {
        if (ProductAccess.HasPremiumFeatures
            && _scheduledAccessRevision == _accessCoordinator.AccessRevision
            && _accessExpiryCts is { IsCancellationRequested: false })
        {
            return;
        }

        // Cancelling before disposing lets the old `ExpireAccessAsync` end through its
        // `OperationCanceledException` handler.
        _accessExpiryCts?.Cancel();
        _accessExpiryCts?.Dispose();
        _accessExpiryCts = null;
        if (!ProductAccess.HasPremiumFeatures) return;
        _scheduledAccessRevision = _accessCoordinator.AccessRevision;
        var cancellation = new System.Threading.CancellationTokenSource();
        _accessExpiryCts = cancellation;
        _accessExpiryTask = ExpireAccessAsync(
            _accessCoordinator.AccessRevision,
            _accessCoordinator.ExpiresAtMs,
            cancellation.Token);
    }

    /// <summary>
    /// Waits until `expiresAtMs` and then expires that revision. The wait ends at whichever comes
    /// first: the wall-clock time or the monotonic budget. For example, with 60 000 ms left and the
    /// clock set back 10 s, wall time says 70 000 but the budget says 60 000, so a clock change
    /// cannot extend premium access.
    /// </summary>
    private async Task ExpireAccessAsync(
        ulong revision,
        long expiresAtMs,
        System.Threading.CancellationToken token)
    {
        try
        {
            var started = _accessTime.GetTimestamp();
            // The budget is clamped to 0, so an expiry already in the past ends the wait at once.
            var budgetMs = Math.Max(
                0,
                expiresAtMs - _accessTime.GetUtcNow().ToUnixTimeMilliseconds());
            ProductAccessPolicy previousAccess;
            while (true)
            {
                var remaining = Math.Min(
                    expiresAtMs - _accessTime.GetUtcNow().ToUnixTimeMilliseconds(),
                    budgetMs - _accessTime.GetElapsedTime(started).TotalMilliseconds);
                if (remaining <= 0) break;
                // Each delay is capped at int.MaxValue milliseconds. The loop recomputes the
                // remaining time after every delay, so long waits and clock changes are handled.
                await Task.Delay(
                    TimeSpan.FromMilliseconds(Math.Min(remaining, int.MaxValue)),
                    _accessTime,
                    token).ConfigureAwait(true);
            }
            // A zero remaining time skips the delay entirely, so cancellation must be checked
            // explicitly here.
            token.ThrowIfCancellationRequested();

            // The pre-expiry policy is captured before Expire so that PublishProductAccess can
            // compare old and new access.
            previousAccess = ProductAccess;
            // The time passed is never earlier than `expiresAtMs`. When Expire returns false,
            // nothing is changed or published.
            if (!_accessCoordinator.Expire(
                revision,
                Math.Max(expiresAtMs, _accessTime.GetUtcNow().ToUnixTimeMilliseconds())))
            {
                return;
            }
            // Only a Valid status turns into an expired rejection; other statuses, such as errors,
            // are kept.
            if (LicenseStatus.Kind == LicenseStatusKind.Valid)
            {
                LicenseStatus = LicenseStatus.Rejected(ErrorCode.EntitlementExpired);
            }
            // Do not call the general access application path; this expiry
            // must be an exact product-access invalidation.
            PublishProductAccess(previousAccess, false, false);
        }
        catch (OperationCanceledException)
        {
            // The refresh owning the lease generation replaced this task.
            return;
        }
        catch (Exception ex)
        {
            // Failures other than cancellation are surfaced as a status message rather than thrown
            // from this unobserved task.
            SetStatus("Status.BoostModeFailed", ex.Message);
        }
    }

    /// <summary>
    /// Runs once per instance. A persisted first-seen time is accepted only if it is positive and
    /// not in the future. Otherwise the current time is used and saved. A failed save is only
    /// traced, so the in-memory time still drives this session.
    /// </summary>
    public void InitializePromotionDelay()
    {
        if (_promotionFirstSeenAtUnixMs.HasValue) return;
        var now = _accessTime.GetUtcNow().ToUnixTimeMilliseconds();
        var settings = _uiSettingsStore.Load();
        var persisted = settings.PromotionFirstSeenAtUnixMs;
        // For example, a persisted time of null, 0, or a value later than now is replaced by now.
        _promotionFirstSeenAtUnixMs = persisted is > 0 && persisted <= now
            ? persisted
            : now;
        if (persisted != _promotionFirstSeenAtUnixMs)
        {
            settings.PromotionFirstSeenAtUnixMs = _promotionFirstSeenAtUnixMs;
            var save = _uiSettingsStore.TrySave(settings);
            if (!save.Succeeded)
                Trace.TraceWarning(
                    "Promotion timing could not be saved ({0}); using this session's start time.",
                    save.ErrorType);
        }
        RefreshPromotionDelay();
    }

    /// <summary>
    /// A one-way latch: once 3 600 000 ms (one hour) have passed since first seen, it flips and
    /// re-evaluates ShowWelcomePromotion. A first-seen time of 1 000 000 flips at 4 600 000 or
    /// later.
    /// </summary>
    private void RefreshPromotionDelay()
    {
        if (_promotionDelayElapsed
            || _promotionFirstSeenAtUnixMs is not { } shownAt) return;
        if (_accessTime.GetUtcNow().ToUnixTimeMilliseconds()
            - shownAt < 3_600_000L) return;
        _promotionDelayElapsed = true;
        OnPropertyChanged(nameof(ShowWelcomePromotion));
    }

    public ResourceProtectionViewModel ResourceProtection { get; } = new();

    /// <summary>
    /// Turns resource protection on at most once until Restore clears the flag. When support is
    /// unknown, the watcher state is read first. If this client already owns an active protection,
    /// the method stops. Otherwise On is sent with the entitlement. After every await, access and
    /// revision are rechecked, so a result from revoked access is not captured.
    /// </summary>
    private async Task ApplyResourceProtectionAsync(
        CancellationToken cancellationToken)
    {
        if (!CanUseSystemOptimization || _resourceProtectionOnAttempted) return;
        // The flag is set before any await, so overlapping calls do not send a second On.
        _resourceProtectionOnAttempted = true;
        var revision = CurrentSystemAccessRevision;
        // Linking to SystemWorkToken ends the request when system work is cancelled, as well as
        // when the caller cancels.
        using var authority = CancellationTokenSource.CreateLinkedTokenSource(
            cancellationToken,
            SystemWorkToken);
        var requestToken = authority.Token;
        try
        {
            if (ResourceProtection.IsSupported is null)
            {
                var readResponse = await _client.GetWatcherStateAsync(requestToken)
                    .ConfigureAwait(true);
                if (!CanUseSystemOptimization
                    || revision != CurrentSystemAccessRevision
                    || requestToken.IsCancellationRequested) return;
                ResourceProtection.Capture(readResponse.ResourceProtection);
                // A protection already owned by this client and not Off needs no second On.
                if (readResponse.ResourceProtection is
                    {
                        OwnedByClient: true,
                        Phase: not ResourceProtectionPhase.Off
                    })
                {
                    return;
                }
            }
            // Both null, meaning still unknown after the read, and false stop here.
            if (ResourceProtection.IsSupported != true) return;
            requestToken.ThrowIfCancellationRequested();
            if (!CanUseSystemOptimization
                || revision != CurrentSystemAccessRevision) return;
            var result = await _client.SetBoostResourceProtectionAsync(
                PowerEffectState.On,
                ParseEntitlement(),
                requestToken).ConfigureAwait(true);
            if (!CanUseSystemOptimization
                || revision != CurrentSystemAccessRevision
                || requestToken.IsCancellationRequested) return;
            ResourceProtection.Capture(result);
        }
        catch (OperationCanceledException)
            when (revision != CurrentSystemAccessRevision
                || !CanUseSystemOptimization)
        {
            // Cancellation is swallowed only when access or revision changed. Any other
            // cancellation falls through to the general handler and is reported through
            // CommandFailed.
            return;
        }
        catch (Exception exception)
        {
            ResourceProtection.CommandFailed(exception, restoring: false);
        }
    }

    /// <summary>
    /// Clears the attempt flag so a later Apply can run again. Off is attempted unless support is
    /// known to be false, so an unknown support value still tries. It uses its own 5-second token,
    /// separate from system work, reconnects first, and sends an empty entitlement.
    /// </summary>
    private async Task RestoreResourceProtectionAsync()
    {
        _resourceProtectionOnAttempted = false;
        if (ResourceProtection.IsSupported == false) return;
        using var cleanup = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        try
        {
            await EnsureConnectedAsync(cleanup.Token).ConfigureAwait(true);
            ResourceProtection.Capture(
                await _client.SetBoostResourceProtectionAsync(
                        PowerEffectState.Off,
                        ReadOnlyMemory<byte>.Empty,
                        cleanup.Token)
                    .ConfigureAwait(true));
        }
        catch (Exception exception)
        {
            ResourceProtection.CommandFailed(exception, restoring: true);
        }
    }

    /// <summary>
    /// Connection generation on which the service answered Unsupported or Unavailable.
    /// RefreshUltraBoostAsync returns early while it matches the current connection.
    /// </summary>
    private long? _ultraUnsupportedConnection;

    /// <summary>
    /// The getter hides a stored selection while the feature is locked. In the setter, selecting
    /// while locked opens the upgrade offer, and selecting without permission is ignored.
    /// Deselecting is always applied when it changes the value, and each applied change is logged
    /// with whether boost is currently on.
    /// </summary>
    public bool IsUltraBoostSelected
    {
        get => UltraBoostEnabled && !IsUltraBoostLocked;
        set
        {
            if (value && IsUltraBoostLocked)
            {
                ShowUpgrade("Ultra Boost");
                // Re-raising the change makes a bound toggle read false again and snap back.
                OnPropertyChanged(nameof(IsUltraBoostSelected));
                return;
            }
            if (value && !CanToggleUltraBoost)
            {
                return;
            }
            if (UltraBoostEnabled == value) return;
            UltraBoostEnabled = value;
            AppendActionLog(
                "Ultra Boost",
                "Log.ActionUltraBoost",
                global::SoldaZa.Presentation.Localization.Loc.Instance[
                    value ? "Settings.SwitchOn" : "Settings.SwitchOff"],
                new ActivityEvent("ultra_boost", "manual", value ? "selected" : "deselected")
                {
                    At = DateTimeOffset.Now,
                    Values = new Dictionary<string, object?>
                    {
                        ["applies_now"] = IsBoostOn
                    }
                });
        }
    }

    public bool IsUltraBoostLocked => !ProductAccess.CanUseSystemOptimization;

    /// <summary>
    /// A current selection keeps the toggle enabled, so it can still be switched off after
    /// permission is lost.
    /// </summary>
    public bool CanToggleUltraBoost =>
        CanUseSystemOptimization || IsUltraBoostSelected;

    /// <summary>
    /// Status stays visible after deselection while the session still wants Ultra Boost, is
    /// recovering, has an error, or is partial, so cleanup stays observable.
    /// </summary>
    public bool HasUltraBoostStatus =>
        IsUltraBoostSelected
        || _ultraBoostSession.State.Desired
        || _ultraBoostSession.State.RecoveryPending
        || _ultraBoostSession.HasError
        || _ultraBoostSession.State.Phase is UltraBoostPhase.UltraBoostPartial
            or UltraBoostPhase.UltraBoostRecoveryPending;
    public string UltraBoostSummary =>
        UltraBoostDisplay.Summary(_ultraBoostSession.State, _ultraBoostSession.HasError);

    public IReadOnlyList<UltraBoostDetailRow> UltraBoostDetails =>
        UltraBoostDisplay.Details(_ultraBoostSession.State);

    public bool IsUltraBoostDiagnosticsVisible => HasUltraBoostStatus && DevMode.IsDevBuild;

    /// <summary>
    /// Non-dev builds show the summary text only when it is non-empty and no notice is occupying
    /// the slot.
    /// </summary>
    public bool HasUltraBoostMessage =>
        HasUltraBoostStatus && !DevMode.IsDevBuild && UltraBoostSummary.Length > 0
        && !HasUltraBoostNotice;

    public bool HasUltraBoostNotice { get; private set; }

    public string UltraBoostNoticeText { get; private set; } = "";

    public event EventHandler<string>? UltraBoostNoticeRaised;

    public event EventHandler? UltraBoostNoticeCleared;

    public event EventHandler<UltraBoostFailureReport>? UltraBoostFailuresObserved;

    /// <summary>
    /// Ties a reply state to the feedback scope captured when its command was sent, so
    /// OnUltraBoostObserved can route failures for that state. A null scope records nothing.
    /// </summary>
    private void KeepReplyScope(
        UltraBoostState state,
        FeedbackDiagnosticScope? scope)
    {
        if (scope is not null) _ultraReplyScopes.AddOrUpdate(state, scope);
    }

    /// <summary>
    /// Reports failures only for states that came back as replies with a captured scope. Other
    /// states, or an empty failure code list, raise nothing.
    /// </summary>
    private void OnUltraBoostObserved(object? sender, UltraBoostState state)
    {
        try
        {
            if (!_ultraReplyScopes.TryGetValue(
                    state,
                    out var scope)) return;
            var codes = FeedbackDiagnosticCodes.FromUltra(state);
            if (codes.Count > 0)
            {
                UltraBoostFailuresObserved?.Invoke(
                    this,
                    new UltraBoostFailureReport(scope, codes));
            }
        }
        catch (Exception)
        {
            // A report decoration failure must never suppress the operational
            // Ultra Boost status.
        }
    }

    private void OnFeedbackScopeChanged(object? sender, EventArgs e)
    {
        // The same scope reference means no new context, so the probe is not repeated.
        var scope = Feedback?.Coordinator.CaptureDiagnosticScope();
        if (ReferenceEquals(scope, _ultraReportScope)) return;
        _ultraReportScope = scope;
        // New user context: replay the bounded structured probe for this
        // connection so any failure is routed to the new report context.
        if (scope is not null && _client.IsConnected)
            _ = RefreshUltraBoostAsync(
                forceRead: true,
                default);
    }

    /// <summary>
    /// A key is recorded as dismissed only while a notice is shown. It stays hidden until
    /// UpdateUltraBoostNotice drops that key from the current notice keys.
    /// </summary>
    [RelayCommand]
    private void DismissUltraBoostNotice()
    {
        if (HasUltraBoostNotice) _ultraDismissed.Add(_ultraNoticeKey);
        CloseUltraBoostNotice();
        OnPropertyChanged(nameof(HasUltraBoostNotice));
        OnPropertyChanged(nameof(HasUltraBoostMessage));
    }

    private void CloseUltraBoostNotice()
    {
        if (!HasUltraBoostNotice) return;
        HasUltraBoostNotice = false;
        UltraBoostNoticeCleared?.Invoke(this, EventArgs.Empty);
    }

    private void ReconcileUltraBoost()
    {
        // Ultra Boost is intended only when it is selected, basic boost is enabled, boost is on,
        // and access permits it.
        var intended = UltraBoostEnabled && _basicBoostEnabled && IsBoostOn
            && ProductAccess.CanUseSystemOptimization;
        // A blocking app update keeps the previous intent rather than turning Ultra Boost on;
        // turning it off still passes through.
        if (intended && IsAppUpdateBlocking) return;
        // The last argument says whether state has already been observed on the current
        // connection.
        _ultraBoostSession.SetIntent(
            intended,
            CurrentSystemAccessRevision,
            _client.IsConnected
                && _ultraObservedConnection == _client.ConnectionGeneration);
    }

    /// <summary>
    /// The connection generation and feedback scope are captured before the command. If the
    /// connection changes during the call, the reply is thrown away as an IOException, so a state
    /// from an old connection is never returned.
    /// </summary>
    private async Task<UltraBoostState> SendUltraBoostAsync(
        bool apply,
        CancellationToken token)
    {
        var connection = _client.ConnectionGeneration;
        var scope = Feedback?.Coordinator.CaptureDiagnosticScope();
        var state = await (apply
                ? _client.ApplyUltraBoostAsync(token)
                : _client.RevertUltraBoostAsync(token))
            .ConfigureAwait(true);
        if (connection != _client.ConnectionGeneration)
            throw new IOException("Ultra Boost connection changed during command.");
        KeepReplyScope(state, scope);
        return state;
    }

    private void PublishUltraBoost()
    {
        // The notice is updated first, so the notice properties raised below already hold their
        // final values.
        UpdateUltraBoostNotice();
        OnPropertyChanged(nameof(IsUltraBoostSelected));
        OnPropertyChanged(nameof(IsUltraBoostLocked));
        OnPropertyChanged(nameof(CanToggleUltraBoost));
        OnPropertyChanged(nameof(HasUltraBoostStatus));
        OnPropertyChanged(nameof(UltraBoostSummary));
        OnPropertyChanged(nameof(UltraBoostDetails));
        OnPropertyChanged(nameof(IsUltraBoostDiagnosticsVisible));
        OnPropertyChanged(nameof(HasUltraBoostMessage));
        OnPropertyChanged(nameof(HasUltraBoostNotice));
        OnPropertyChanged(nameof(UltraBoostNoticeText));
        NotifyGpuAttention();
        PublishLocalAlertDisplayWork();
    }

    private void UpdateUltraBoostNotice()
    {
        var state = _ultraBoostSession.State;
        var display = HasUltraBoostStatus
            ? UltraBoostDisplay.Notice(state, _ultraBoostSession.HasError)
            : UltraBoostNotice.None;
        // A null notice leaves the current notice and its key untouched.
        if (display is not { } notice) return;
        var keys = HasUltraBoostStatus
            ? UltraBoostDisplay.NoticeKeys(state)
            : new HashSet<string>();
        // Announced and dismissed keys are trimmed to the ones still relevant, so a key that
        // disappears and returns is shown and announced again. Without status, the key set is
        // empty and both sets are cleared.
        _ultraAnnounced.IntersectWith(keys);
        _ultraDismissed.IntersectWith(keys);
        // The same key only refreshes the text and does not raise the event again.
        if (notice.Key == _ultraNoticeKey)
        {
            UltraBoostNoticeText = notice.Text;
            return;
        }
        CloseUltraBoostNotice();
        _ultraNoticeKey = notice.Key;
        UltraBoostNoticeText = notice.Text;
        // An empty key means nothing to show; a dismissed key keeps its updated text but stays
        // hidden.
        if (notice.Key.Length == 0 || _ultraDismissed.Contains(notice.Key)) return;
        HasUltraBoostNotice = true;
        // Add returns false for a key already announced, so the event fires once per key while
        // that key remains current.
        if (_ultraAnnounced.Add(notice.Key))
        {
            UltraBoostNoticeRaised?.Invoke(this, notice.Text);
        }
    }

    /// <summary>
    /// Returns Unsupported, Answered or Failed. A read happens only when forced, when a status is
    /// shown, or when the connection is not yet observed. A reply from a replaced connection counts
    /// as Failed. Only an accepted observation marks the connection as observed and reconciles
    /// intent.
    /// </summary>
    private async Task<UltraRead> RefreshUltraBoostAsync(
        bool forceRead = false,
        CancellationToken cancellationToken = default)
    {
        var connection = _client.ConnectionGeneration;
        // The observation version is captured so that Observe and ReadFailed can ignore this read
        // if a newer observation arrived meanwhile.
        var observation = _ultraBoostSession.ObservationVersion;
        if (_ultraUnsupportedConnection == connection)
            return UltraRead.Unsupported;
        // Read the state only for an explicit refresh, while a status is
        // shown, or when this connection has not been observed yet.
        if (!forceRead
            && !HasUltraBoostStatus
            && _ultraObservedConnection == connection)
            return UltraRead.Answered;

        try
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(
                cancellationToken);
            timeout.CancelAfter(TimeSpan.FromSeconds(3));
            var scope = Feedback?.Coordinator.CaptureDiagnosticScope();
            // This structured read remains one bounded round trip.
            var state = await _client
                .GetUltraBoostStateAsync(timeout.Token)
                .ConfigureAwait(true);
            if (connection != _client.ConnectionGeneration)
                return UltraRead.Failed;
            KeepReplyScope(state, scope);
            // When Observe rejects the state, the connection is not marked as observed and intent
            // is not reconciled.
            if (!_ultraBoostSession.Observe(
                    state,
                    connectionChanged: _ultraObservedConnection
                        != connection,
                    observationVersion: observation))
            {
                return UltraRead.Answered;
            }

            _ultraObservedConnection = connection;
            ReconcileUltraBoost();
            return UltraRead.Answered;
        }
        catch (SoldaZa.IpcClient.SoldaZaServiceException exception)
            when (exception.Code is ErrorCode.Unsupported
                or ErrorCode.Unavailable)
        {
            // Unsupported or Unavailable from a replaced connection says nothing about the current
            // one.
            if (connection != _client.ConnectionGeneration)
                return UltraRead.Failed;
            // Authoritative absence is recorded so later heartbeats on this
            // connection do not keep probing.
            if (observation != _ultraBoostSession.ObservationVersion)
                return UltraRead.Unsupported;
            // Unsupported is recorded only when no newer observation arrived during the read.
            _ultraUnsupportedConnection = connection;
            _ultraBoostSession.ReadFailed(observation);
            return UltraRead.Unsupported;
        }
        catch (Exception)
        {
            // Other errors are recorded against the session only when they came from the current
            // connection.
            if (connection == _client.ConnectionGeneration)
                _ultraBoostSession.ReadFailed(observation);
            return UltraRead.Failed;
        }
    }

    /// <summary>
    /// Attaches the shared telemetry state.
    /// </summary>
    public void AttachTelemetry(DesktopTelemetryState state)
    {
        _desktopTelemetry = state;
        Memory.AttachTelemetry(state);
    }

    /// <inheritdoc />
    public TelemetryDemand GetTelemetryDemand(ShellResourceBudget budget)
    {
        // When work is spread, each kind uses its own period scaled by the regime multiplier;
        // otherwise every source uses the plain refresh interval.
        TimeSpan Period(ShellWorkKind kind) =>
            budget.IsWorkSpread
                ? ShellWorkSchedule.PeriodOf(kind)
                  * ShellWorkSchedule.RegimeMultiplier(budget.WorkPeriodFloor)
                : budget.RefreshInterval;
        // Nothing is requested while refresh is off, functional-only, or paused. Otherwise CPU and
        // network are the base fields, and others are added for the thermal gate, an active game,
        // a visible foreground memory card, and the responsiveness probe.
        var fields = budget.IsRefreshing && !budget.IsFunctionalOnly
            && !IsPaused
            ? TelemetryFields.Cpu | TelemetryFields.Network
            : TelemetryFields.None;
        if (fields != TelemetryFields.None)
        {
            if (ThermalGateOpen)
            {
                fields |= TelemetryFields.Gpu | TelemetryFields.CpuThermal;
            }
            if (ActiveGameIdentity is not null)
            {
                fields |= TelemetryFields.Frames;
            }
            if (Memory.IsCardVisible && budget.IsForeground)
            {
                fields |= TelemetryFields.Memory;
            }
            if (budget.IsResponsivenessProbeEnabled)
            {
                fields |= TelemetryFields.Responsiveness;
            }
        }
        var periods = new Dictionary<TelemetrySource, TimeSpan>
        {
            [TelemetrySource.Cpu] = Period(ShellWorkKind.Telemetry),
            [TelemetrySource.Gpu] = Period(ShellWorkKind.GpuVendor),
            [TelemetrySource.Network] = Period(ShellWorkKind.NetCounters),
            // Service also owns the memory counters; when they are requested
            // it polls at the Memory card's 3 s.
            [TelemetrySource.Service] = (fields & TelemetryFields.Memory)
                == TelemetryFields.Memory
                    ? TimeSpan.FromSeconds(3)
                    : Period(ShellWorkKind.ProcessList)
        };
        // Each source is read with a maximum acceptable age of its period
        // plus two seconds, but never less than five seconds.
        _mainTelemetryAges = periods.ToDictionary(
            p => p.Key,
            p => Math.Max(5000L, (long)p.Value.TotalMilliseconds + 2000L));
        return new TelemetryDemand(
            fields,
            budget.RefreshInterval,
            periods);
    }

    // Execution only: a read drain. Sampling, staleness, and the gate
    // thresholds are owned by DesktopTelemetryState.
    /// <inheritdoc />
    public void RefreshSharedTelemetry(long nowMilliseconds)
    {
        // With no telemetry attached there is nothing to capture.
        if (_desktopTelemetry is not { } telemetry) return;
        // The base clock is set before Capture, which is handed the ages stored by
        // GetTelemetryDemand.
        telemetry.SetCpuBaseMhz(Hardware.Cpu.ClockMhz);
        var snapshot = telemetry.Capture(nowMilliseconds, _mainTelemetryAges);
        // A missing CPU section yields empty arrays rather than null.
        _latestProcessorUsages = snapshot.Cpu?.ProcessorUsagePercent ?? [];
        _latestProcessorPerformance =
            snapshot.Cpu?.ProcessorPerformancePercent ?? [];
        _responsivenessPercent = snapshot[WidgetMetric.Responsiveness].Value;
        SystemNetwork = snapshot.Network;
        if (ThermalGateOpen)
        {
            _wireCpuPackageCelsius =
                (int?)snapshot[WidgetMetric.CpuTemperature].Value;
            // The array is sized to the current core count. Cores whose index falls out of range
            // are skipped, since the bound is checked before the cast to int, and cores without a
            // reading stay null.
            _wireCoreTemperatures = new int?[CoreUsages.Count];
            _wireThermalIsHeld = false;
            if (snapshot.CpuThermal is { } wireThermal)
            {
                foreach (var core in wireThermal.Cores)
                {
                    if (core.LogicalIndex < (ulong)_wireCoreTemperatures.Length)
                    {
                        _wireCoreTemperatures[(int)core.LogicalIndex] =
                            TemperatureMath.ToPlausibleCelsius(core.Celsius);
                    }
                }
            }
            // A gated, fresh reading clears the stale flag and the hold start.
            IsTelemetryStale = false;
            _telemetryHeldSinceMs = null;
            Clocks = SampleClocks(snapshot.Gpu);
            Temperatures = new SystemTemperatureSnapshot(
                TemperatureTrend(
                    WidgetMetric.CpuTemperature,
                    WidgetMetric.CpuTemperature1m,
                    WidgetMetric.CpuTemperature10m,
                    snapshot),
                TemperatureTrend(
                    WidgetMetric.GpuTemperature,
                    WidgetMetric.GpuTemperature1m,
                    WidgetMetric.GpuTemperature10m,
                    snapshot));
            _gpuThrottle = snapshot.Gpu?.Throttle;
        }
        else
        {
            // The CPU clear empties the package and per-core values and nulls only the CPU side of
            // Temperatures, keeping the GPU trend.
            HoldTelemetry(nowMilliseconds);
            // A held reading stays through its hold period; otherwise the
            // CPU temperature clears immediately.
            if (snapshot.CpuThermalState is not (MetricState.Fresh or MetricState.Paused)
                || !ShellResourcePolicy.HoldsStaleReading(
                    nowMilliseconds,
                    _telemetryHeldSinceMs!.Value))
            {
                _wireCpuPackageCelsius = null;
                _wireCoreTemperatures = [];
                Temperatures = Temperatures with { Cpu = null };
            }
        }
        // Tiles and overview are recomputed on both branches, and the memory view receives the
        // same snapshot last.
        UpdateCoreUsageTiles();
        RecomputeOverviewMetrics();

        Memory.RefreshSharedTelemetry(snapshot);
    }
}
