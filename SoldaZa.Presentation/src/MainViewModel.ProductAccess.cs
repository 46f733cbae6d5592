/*
 * Keeps the view-model's product-access state current from one of two sources. When
 * `_onlineLicenseGateway` is set, access comes from online license status. Otherwise it comes from
 * a local access coordinator that a product-access gateway feeds. `PublishOnlinePolicy` filters
 * online policies into verified game and system policies plus relay entries, while
 * `RestartLicenseCheck` and `UpdateLicenseAsync` run a generation-tagged read, update and describe
 * of entered license bytes. Both paths end in `PublishProductAccess`, which rotates cancellation
 * sources for paid work, raises property changes, and chains `ReconcileProductAccessAsync` onto
 * the previous transition so cleanup and resumption run one after another. Exit shutdown, NetAccel
 * polling, boost-revert flushing and periodic access refresh share this state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Memory;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Tweaks;

namespace SoldaZa.Presentation;

/// <summary>Top-level view-model orchestrating connection, commands, progress, and notifications.</summary>
public sealed partial class MainViewModel : ObservableObject,
    IAssistantAppContext, IAssistantHost, ITweakHost, INetAccelHost, IMonitorHost, IAiChatHost
{
    /// <summary>
    /// Rebuilds the verified policies from `_onlineStatus`, considering only policies whose
    /// `Remaining` is above zero. Relay policies pass through unverified; other policies must parse
    /// through `FromNative` and carry the current preferences revision. Because the loop
    /// overwrites, the last qualifying system policy and the last qualifying game policy win.
    /// </summary>
    void PublishOnlinePolicy()
    {
        // The old access and revisions are captured before the rebuild, so every change check
        // below compares against the previous state.
        var oldAccess = ProductAccess; var oldGameRevision = _verifiedGamePolicy?.AccessRevision; var oldSystemRevision = _verifiedSystemPolicy?.AccessRevision;
        // Both are cleared first, so a status with no qualifying policy leaves both null.
        _verifiedGamePolicy = null; _verifiedSystemPolicy = null;
        var result = new OnlineLicenseStatusResult(); var validTime = _accessTime.GetUtcNow().ToUnixTimeMilliseconds();
        foreach (var native in _onlineStatus.Policies.Where(p => Remaining(p) > 0))
        {
            if (native.Kind == OnlineContextKind.Relay) { result.Policies.Add(native.Clone()); continue; }
            var policy = VerifiedBoostPolicy.FromNative(native);
            // A policy from another preferences revision is neither verified nor included in the
            // result handed to the client.
            if (policy is null || policy.Context.PreferencesRevision != _onlinePreferencesRevision) continue;
            // Only `System` kind goes to the system slot; any other non-relay kind is treated as a
            // game policy and is kept only when it matches the detected game's pid, start time and
            // name.
            if (native.Kind == OnlineContextKind.System) _verifiedSystemPolicy = policy;
            else { var game = _gameDetector.Selection; if (game is null || !policy.Matches(new(game.Pid, game.StartTime, game.Name))) continue; _verifiedGamePolicy = policy; }
            result.Policies.Add(native.Clone());
        }
        // On any system revision change, including to or from null, the system work source is
        // replaced. If no system policy remains, the new source is cancelled at once so work
        // started with it stops immediately; otherwise the protection latch is reset so protection
        // is attempted again.
        if (oldSystemRevision != _verifiedSystemPolicy?.AccessRevision) { _systemWorkCts.Cancel(); _systemWorkCts.Dispose(); _systemWorkCts = new(); if (_verifiedSystemPolicy is null) _systemWorkCts.Cancel(); else _resourceProtectionOnAttempted = false; }
        // Sorting by `RelayId` keeps the key stable under policy reordering. For example, relay 7
        // at revision 2 and relay 3 at revision 5 give "3:5;7:2" in either input order.
        var relayKey = string.Join(";", result.Policies.Where(p => p.Kind == OnlineContextKind.Relay).OrderBy(p => p.RelayId)
            .Select(p => $"{p.RelayId}:{p.AccessRevision}"));
        var relayChanged = relayKey != _relayRevisionKey; _relayRevisionKey = relayKey;
        // The client receives only the policies kept above, never dropped or expired ones.
        _client.SetOnlineContextRevisions(result);
        _boostEngine.Policy = _verifiedGamePolicy; Monitor.ApplyVerifiedPolicy(_verifiedGamePolicy);
        var gameChanged = oldGameRevision != _verifiedGamePolicy?.AccessRevision;
        // A game revision change invalidates neighbor state and queued boost batches.
        if (gameChanged) { _neighbors.Reset(); _pendingBoostBatches.Clear();
            // A revert is queued only when moving from one verified game revision to another while
            // the engine is armed. Losing the policy entirely is handled through
            // `PublishProductAccess` instead.
            if (oldGameRevision.HasValue && _verifiedGamePolicy is not null && _boostEngine.IsArmed && _boostEngine.Disarm() is { } old) QueueBoostRevert(old); }
        // Recovery counts as pending whenever the online status still lists cleanup entries.
        _onlineAccess = new(_verifiedGamePolicy is not null, result.Policies.Any(p => p.Kind == OnlineContextKind.Relay), _onlineStatus.CleanupPending.Count != 0)
        { CanUseSystemOptimization = _verifiedSystemPolicy is not null };
        // Losing the system policy requests cleanup, which `ReconcileProductAccessAsync` consumes
        // and clears.
        if (oldSystemRevision != _verifiedSystemPolicy?.AccessRevision && _verifiedSystemPolicy is null) _proCleanupRequested = true;
        // Publishes only on a real change; system and relay revision changes travel together as
        // the feature-revision flag.
        if (oldAccess != _onlineAccess || gameChanged || oldSystemRevision != _verifiedSystemPolicy?.AccessRevision || relayChanged) PublishProductAccess(oldAccess, gameChanged, oldSystemRevision != _verifiedSystemPolicy?.AccessRevision || relayChanged);
    }

    /// <summary>Requests online revert and stops local automation without deleting verified policy snapshots.</summary>
    public void StopAccountWorkForExit()
    {
        // Only cancels and stops; nothing is awaited here, which lets `CloseAccountWorkAsync`
        // await the resulting tasks afterwards.
        _onlineContextLifetime.Cancel(); StopFeatureStartup();
        StopFeedback(); StopGameTelemetry(); Notifications?.Dispose();
        // Clearing these generations makes pending retry or relay-authorization continuations see
        // a mismatch.
        _featureConnectionRetryGeneration = _relayAuthorizationGeneration = null; _relayAuthorizationNeedsConnectionRecovery = false;
        NetAccel.ResetAuthorization();
        _onlineDeadline?.Cancel(); _systemWorkCts.Cancel(); Account?.Session.StopForExit();
    }

    /// <summary>Bounds generation-bound online cleanup, session persistence, and request disposal.</summary>
    public async Task CloseAccountWorkAsync() { StopAccountWorkForExit();
        // Feature startup gets at most 5 seconds. A timeout or any failure is swallowed so
        // shutdown continues.
        try { await FeatureStartupTask.WaitAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(true); } catch (Exception) { }
        // These tasks are awaited in sequence with no time bound.
        await _feedbackStop.ConfigureAwait(true); await _onlineContextTask.ConfigureAwait(true); await _routeResumeTask.ConfigureAwait(true);
        await _gameTelemetryStop.ConfigureAwait(true); await NetAccel.AuthorizationDeadlineTask.ConfigureAwait(true);
        // Session disposal is bounded to 5 seconds. The `TimeoutException` from `WaitAsync` is not
        // caught here, so it reaches the caller.
        if (Account is not null) await Account.Session.DisposeAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(true); }

    /// <summary>Whether the main window is the foreground presentation (tray-only operation stops polling).</summary>
    public bool IsShellVisible { get; set; }

    /// <summary>
    /// Requires a visible shell plus one of three conditions: the Network Tuning view, the Overview
    /// with NetAccel enabled, or a preparation that still needs observing.
    /// </summary>
    internal bool NetAccelPollGateOpen => IsShellVisible &&
        (SelectedSection == AppSection.NetworkTuning || (SelectedSection == AppSection.Overview && NetAccel.IsEnabled) || NetAccel.NeedsPreparationObservation);

    internal async Task ReadRouteAfterGameChangeAsync()
    {
        // `_routeGameEnd` decides from the game identity, the poll gate and whether NetAccel
        // awaits game end. When it declines, no service call is made.
        if (!_routeGameEnd.ShouldRead(ActiveGameIdentity, NetAccelPollGateOpen, NetAccel.AwaitsGameEnd)) return;
        using var timeout = new CancellationTokenSource(RouteWakeRead);
        // The timeout goes both to the call and to `WaitAsync`, so a refresh that ignores its
        // token is still abandoned after `RouteWakeRead`. Every failure is swallowed.
        try { await NetAccel.RefreshAsync(timeout.Token).WaitAsync(timeout.Token).ConfigureAwait(true); }
        catch (Exception) { }
    }

    /// <summary>
    /// Polls NetAccel only while it is relevant: the window is visible, the
    /// user is on the Network Tuning view, or an in-control engagement / a
    /// pending reconciliation needs watching. Tray-only or other-view
    /// operation makes no service calls.
    /// </summary>
    internal async Task PollNetAccelIfNeededAsync()
    {
        if (!IsShellVisible) return;
        // The preparation clock is published on every visible tick, even when the gate below is
        // closed.
        NetAccel.PublishPreparationClock();
        if (NetAccelPollGateOpen) await NetAccel.PollAsync().ConfigureAwait(true);
        // Leaving both the Overview and Network Tuning suspends preparation observation after this
        // tick's poll.
        if (SelectedSection is not (AppSection.Overview or AppSection.NetworkTuning)) NetAccel.SuspendPreparationObservation();
    }

    /// <summary>
    /// The engine's session game takes precedence over the detector's selection; the value is an
    /// empty string when neither exists.
    /// </summary>
    void RefreshSessionGameName() =>
        SessionGameName = _boostEngine.SessionGame?.Name ?? _gameDetector.Selection?.Name ?? string.Empty;

    [RelayCommand]
    void OpenSmartRoute() => SelectedSection = AppSection.NetworkTuning;

    /// <summary>
    /// In online mode manual entry is rejected outright. Otherwise the previous check is cancelled
    /// and the generation incremented, so any in-flight `UpdateLicenseAsync` discards its results.
    /// </summary>
    void RestartLicenseCheck(string value)
    {
        if (_onlineLicenseGateway is not null) { LicenseStatus = LicenseStatus.Rejected(ErrorCode.Unavailable); return; }
        _licenseCheckCts?.Cancel(); _licenseCheckCts?.Dispose(); _licenseCheckCts = null;
        // For example, "  " trims to empty and gives `Empty`; text that decodes as hex gives
        // `Checking`; anything else gives `BadHex`.
        var generation = ++_licenseInputRevision; var text = value.Trim(); var bytes = TryDecodeHex(text, out var decoded);
        // Even empty or bad input still needs an update when a lease was activated before, premium
        // features are active, or an earlier update is unfinished. That way clearing the field
        // submits an empty lease.
        var requiresUpdate = _leaseActivationAttempted || ProductAccess.HasPremiumFeatures || _accessUpdatePending;
        LicenseStatus = text.Length == 0 ? LicenseStatus.Empty : bytes ? LicenseStatus.Checking : LicenseStatus.BadHex;
        // The attempt counter is reset, so the refresh loop gets three fresh automatic attempts.
        _pendingLicenseStatus = LicenseStatus; _pendingEntitlement = bytes ? decoded : []; _accessUpdateAttempts = 0; _accessReadFailed = false;
        _lastSubmittedAccessRevision = null; CanRetryProductAccess = false;
        _accessUpdatePending = _pendingEntitlement.Length != 0 || requiresUpdate;
        // Until the new check completes, the entitlement is dropped, the coordinator is marked
        // unavailable, and the client context carries empty bytes at the coordinator's revision.
        _activeEntitlement = ReadOnlyMemory<byte>.Empty;
        var previousAccess = ProductAccess; _accessCoordinator.MarkUnavailable(); PublishProductAccess(previousAccess);
        _client.SetProductAccessContext(_accessCoordinator.AccessRevision, ReadOnlyMemory<byte>.Empty);
        // A completed task lets retry and refresh treat the check as finished.
        if (!_accessUpdatePending) { _licenseCheckTask = Task.CompletedTask; return; }
        var cancellation = new CancellationTokenSource(); _licenseCheckCts = cancellation;
        _licenseCheckTask = UpdateLicenseAsync(generation, cancellation.Token);
    }

    /// <summary>
    /// Reads the current access revision, submits the lease against it, then describes a non-empty
    /// lease. After each await, results are discarded if a newer generation exists. Each call
    /// increments `_accessUpdateAttempts`, which `RefreshProductAccessAsync` caps at three.
    /// </summary>
    async Task UpdateLicenseAsync(long generation, CancellationToken token)
    {
        _accessUpdateAttempts++; var readSucceeded = false;
        try
        {
            // Only non-empty input is debounced; a clear is submitted at once.
            if (_pendingEntitlement.Length != 0) await Task.Delay(LicenseCheckDebounce, token).ConfigureAwait(true);
            // One 5-second budget covers the read, update and describe calls together.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token); timeout.CancelAfter(TimeSpan.FromSeconds(5));
            var lease = _pendingEntitlement; var current = await _productAccessGateway.ReadAsync(timeout.Token).ConfigureAwait(true);
            // `readSucceeded` is set before the generation checks, so a later failure is not
            // recorded as a read failure.
            readSucceeded = true; token.ThrowIfCancellationRequested(); if (generation != _licenseInputRevision) return;
            // This flag is raised before the update, so if the update fails, a later clear still
            // counts as requiring an update.
            _leaseActivationAttempted |= lease.Length != 0;
            _lastSubmittedAccessRevision = current.AccessRevision;
            var updated = await _productAccessGateway.UpdateAsync(current.AccessRevision, lease, timeout.Token).ConfigureAwait(true);
            token.ThrowIfCancellationRequested(); if (generation != _licenseInputRevision) return;
            // After success the flag reflects exactly whether a non-empty lease is now active.
            _activeEntitlement = lease; _leaseActivationAttempted = lease.Length != 0;
            _accessUpdatePending = false; CanRetryProductAccess = false; ApplyProductAccessSnapshot(updated);
            // With an empty lease the pending status is restored. For example, bad hex submits an
            // empty lease and then shows `BadHex` again.
            if (lease.Length == 0) { LicenseStatus = _pendingLicenseStatus; return; }
            var description = await _productAccessGateway.DescribeAsync(lease, timeout.Token).ConfigureAwait(true);
            // The description is applied only if this generation is still current and not
            // cancelled.
            if (generation == _licenseInputRevision && !token.IsCancellationRequested)
                LicenseStatus = LicenseStatus.FromDescription(description, _accessTime.GetUtcNow().ToUnixTimeMilliseconds());
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { /* A newer editor generation owns status. */ }
        catch (SoldaZaServiceException failure)
        {
            // Service failures from a superseded generation are ignored.
            if (generation != _licenseInputRevision || token.IsCancellationRequested) return;
            LicenseStatus = LicenseStatus.Rejected(failure.Code);
            // For replay or failed precondition, the pending bytes are dropped so later retries
            // submit an empty lease, and the rejection becomes the status restored afterwards.
            // `_accessUpdatePending` stays true.
            if (_pendingEntitlement.Length != 0 && failure.Code is ErrorCode.ReplayDetected or ErrorCode.FailedPrecondition)
            {
                _pendingEntitlement = []; _pendingLicenseStatus = LicenseStatus;
            }
            SetStatus("Freemium.AccessUpdatePending");
        }
        catch (Exception)
        {
            // Other failures, including the 5-second timeout, record a read failure only if the
            // read never completed.
            if (generation == _licenseInputRevision && !token.IsCancellationRequested)
            {
                _accessReadFailed |= !readSucceeded;
                // `Unreachable` is shown only when license bytes were being submitted.
                if (_pendingEntitlement.Length != 0) LicenseStatus = LicenseStatus.Unreachable;
                SetStatus("Freemium.AccessUpdatePending");
            }
        }
    }

    /// <summary>Effective product-neutral access policy; exact Pro only unlocks brand purchase management.</summary>
    public ProductAccessPolicy ProductAccess => _onlineLicenseGateway is null ? _accessCoordinator.Current : _onlineAccess;
    /// <summary>Whether paid boost preparation and gameplay-tied work may begin.</summary>
    public bool CanUseRealtimeBoost => !IsAppUpdateBlocking && ProductAccess.CanUseRealtimeBoost;
    /// <summary>Whether the backend-verified Pro plan may open NetAccel.</summary>
    public bool CanUseSmartRoute => !IsAppUpdateBlocking && ProductAccess.CanUseSmartRoute;
    /// <summary>Whether the shell badge reflects Pro/Team membership, independent of premium feature access.</summary>
    public bool ShowProBadge => Account?.IsProPlan ?? ProductAccess.HasPremiumFeatures;
    /// <summary>Whether the welcome promotion is offered to free-plan users once its delay has elapsed.</summary>
    public bool ShowWelcomePromotion => _promotionDelayElapsed && (Account?.IsFreePlan ?? !ProductAccess.HasPremiumFeatures);
    /// <summary>Whether automatic revert or cleanup for a previous effective authority is waiting.</summary>
    public bool IsAccessRecoveryPending => ProductAccess.RecoveryPending;
    /// <summary>Specific localized state for pending process cleanup and resource revert.</summary>
    public string AccessRecoveryText => AccessRecoveryDisplay.Describe(ResourceProtection.State, _onlineLicenseGateway is null ? [] : _onlineStatus.CleanupPending.Select(c => c.Kind));
    /// <summary>
    /// Both transition tasks are exposed so they can be awaited.
    /// </summary>
    internal Task AccessTransitionTask => _accessTransitionTask;
    internal Task AccessExpiryTask => _accessExpiryTask;

    [RelayCommand]
    async Task RetryProductAccessAsync()
    {
        // A retry is allowed only while an update is pending and no check is running. It resets
        // the attempt count so the refresh loop may try three more times.
        if (!_accessUpdatePending || !_licenseCheckTask.IsCompleted) return;
        _accessUpdateAttempts = 0; CanRetryProductAccess = false;
        // Reuses the current generation and the last restart's token, falling back to
        // `CancellationToken.None` if none exists.
        _licenseCheckTask = UpdateLicenseAsync(_licenseInputRevision, _licenseCheckCts?.Token ?? CancellationToken.None);
        await _licenseCheckTask.ConfigureAwait(true);
    }

    /// <summary>Raised only on the explicit one-shot prototype promotion action.</summary>
    public event EventHandler? PromotionRequested;

    [RelayCommand]
    void ShowUpgrade(string? feature)
    {
        // A null feature becomes an empty name.
        UpgradeFeatureName = feature ?? string.Empty; IsUpgradePromptOpen = true;
    }
    [RelayCommand] void CloseUpgrade() => IsUpgradePromptOpen = false;
    [RelayCommand] void OpenPromotion() => PromotionRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// The coordinator accepts or rejects the snapshot against the current time. A rejected
    /// snapshot changes nothing: no client context, no publish, no expiry scheduling.
    /// </summary>
    internal void ApplyProductAccessSnapshot(ProductAccessResult result)
    {
        var before = ProductAccess; var oldRevision = _accessCoordinator.AccessRevision;
        if (!_accessCoordinator.Accept(new(result.AccessRevision, result.ExpiresAtMs, result.Features.ToArray(),
            result.RecoveryPending, result.Expired), _accessTime.GetUtcNow().ToUnixTimeMilliseconds())) return;
        // The client context pairs the accepted revision with the active entitlement, which is
        // empty until an update succeeds.
        _client.SetProductAccessContext(result.AccessRevision, _activeEntitlement);
        PublishProductAccess(before, oldRevision != result.AccessRevision);
        ScheduleAccessExpiry();
    }

    /// <summary>
    /// Applies a transition from `previous` to the current `ProductAccess`. Paid-work cancellation
    /// and cleanup react immediately, while the service-side reconciliation is chained
    /// asynchronously.
    /// </summary>
    void PublishProductAccess(ProductAccessPolicy previous, bool revisionChanged = false, bool featureRevisionChanged = false)
    {
        // `_proWorkCts` is replaced on a revision change or a realtime-boost flip. If realtime
        // boost is not permitted, the new source is cancelled at once so work linked to it stops.
        if (revisionChanged || previous.CanUseRealtimeBoost != ProductAccess.CanUseRealtimeBoost)
        {
            _proWorkCts.Cancel(); _proWorkCts.Dispose(); _proWorkCts = new();
            if (!ProductAccess.CanUseRealtimeBoost) _proWorkCts.Cancel();
        }
        // Losing realtime boost requests cleanup if any paid work might be active. It also disarms
        // the engine, queues its revert and clears pending batches.
        if (previous.CanUseRealtimeBoost && !ProductAccess.CanUseRealtimeBoost)
        {
            _proCleanupRequested |= IsBoostOn || _boostEngine.IsArmed || Monitor.IsEnabled || Memory.HasAutomaticWork ||
                _restoreMonitoringOffAfterBoost || _resourceProtectionOnAttempted;
            if (_boostEngine.Disarm() is { } revert) QueueBoostRevert(revert);
            _pendingBoostBatches.Clear();
            ResetCoreTrade(null);
            UpdateBoostSessionState();
        }
        // These notifications are raised on every call, whether or not access changed.
        OnPropertyChanged(nameof(ProductAccess));
        OnPropertyChanged(nameof(CanUseRealtimeBoost));
        OnPropertyChanged(nameof(CanUseSystemOptimization));
        OnPropertyChanged(nameof(CanUseSmartRoute));
        OnPropertyChanged(nameof(ShowWelcomePromotion));
        OnPropertyChanged(nameof(ShowProBadge));
        _assistant?.RefreshAccess();
        OnPropertyChanged(nameof(IsAccessRecoveryPending));
        OnPropertyChanged(nameof(AccessRecoveryText));
        OnPropertyChanged(nameof(HasGameDetectionConsumer));
        // NetAccel/Monitor apply only capabilities their service reports. The
        // explicit availability-changed guard restores Premium/cleanup entries.
        if (previous != ProductAccess || revisionChanged || featureRevisionChanged)
        {
            // NetAccel and Monitor refresh only on a real change. A state query is then scheduled
            // if there is a connection or any existing NetAccel or Monitor state.
            NetAccel.RefreshProductAccess(); Monitor.RefreshProductAccess();
            _refreshPaidFeatureState |= _client.IsConnected || NetAccel.HasState || NetAccel.RequestedEnabled ||
                Monitor.HasState;
        }
        Memory.RefreshProductAccess(); ReconcileUltraBoost(); PublishUltraBoost();
        // Gaining premium features closes any open upgrade prompt.
        if (ProductAccess.HasPremiumFeatures) IsUpgradePromptOpen = false;
        // Each reconciliation awaits the previous one, so transitions are applied in publication
        // order.
        if (previous != ProductAccess || revisionChanged || featureRevisionChanged)
            _accessTransitionTask = ReconcileProductAccessAsync(_accessTransitionTask);
    }

    async Task ReconcileProductAccessAsync(Task preceding)
    {
        try
        {
            // The preceding reconciliation catches its own failures, so awaiting it does not throw
            // from earlier work.
            await preceding.ConfigureAwait(true);
        // Pending cleanup runs before any resumption. Memory automation and resource protection
        // stop only when system optimization is lost; the boost session stops only when realtime
        // boost is lost.
        if (_proCleanupRequested)
        {
            // The flag is cleared before the awaits, so a request raised during cleanup survives
            // for the next reconciliation.
            _proCleanupRequested = false;
            if (!ProductAccess.CanUseSystemOptimization) await RunBoostCleanupAsync(Memory.StopAutomaticAsync, "Status.BoostModeFailed").ConfigureAwait(true);
            if (!ProductAccess.CanUseRealtimeBoost) await RunBoostCleanupAsync(StopBoostSessionAsync, "Status.BoostModeFailed").ConfigureAwait(true);
            if (!ProductAccess.CanUseSystemOptimization) await RestoreResourceProtectionAsync().ConfigureAwait(true);
        }
        if (_refreshPaidFeatureState)
        {
            // The flag is cleared before querying, so later transitions can schedule another
            // query.
            _refreshPaidFeatureState = false;
            // One upstream capability/status transition yields one state query.
            await NetAccel.RefreshAccessStateAsync(default).ConfigureAwait(true);
            await Monitor.RefreshAccessStateAsync().ConfigureAwait(true);
        }
        // Protection is reapplied when basic boost is on, system optimization is allowed and no
        // attempt has been made yet.
        if (_basicBoostEnabled && CanUseSystemOptimization && !_resourceProtectionOnAttempted)
        {
            using var cancellation = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            await ApplyResourceProtectionAsync(cancellation.Token).ConfigureAwait(true);
        }
        if (_basicBoostEnabled && CanUseRealtimeBoost && !_boostEngine.IsArmed)
        {
            // Linking to `_proWorkCts` lets a later access transition cancel the resumption; it is
            // also bounded to 5 seconds.
            using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_proWorkCts.Token);
            cancellation.CancelAfter(TimeSpan.FromSeconds(5));
            // Runtime authority gain must receive one serialized protection
            // attempt; the idempotency latch otherwise suppresses it rather than
            // leaving Pro work but no CPU protection.
            if (CanUseSystemOptimization) await ApplyResourceProtectionAsync(cancellation.Token).ConfigureAwait(true);
            // Initial apply and runtime license recovery share this resumption.
            if (_basicBoostEnabled && CanUseRealtimeBoost) await StartBoostSessionAsync(cancellation.Token).ConfigureAwait(true);
        }
    }
        catch (OperationCanceledException) { }
        catch (Exception failure) { SetStatus("Status.BoostModeFailed", failure.Message); }
    }

    async Task FlushProBoostRevertsAsync(CancellationToken token)
    {
        // Reverts are de-duplicated by pid and start time. The queue is cleared before the loop,
        // so reverts requeued during the loop wait for the next flush.
        var reverts = _pendingBoostReverts.DistinctBy(game => (game.Pid, game.StartTime)).ToArray(); _pendingBoostReverts.Clear();
        foreach (var game in reverts)
        {
            // Each game gets its own 3-second budget linked to the caller's token.
            using var cleanup = CancellationTokenSource.CreateLinkedTokenSource(token); cleanup.CancelAfter(TimeSpan.FromSeconds(3));
            _proBoostRevertsInFlight++;
            try
            {
                await EnsureConnectedAsync(cleanup.Token).ConfigureAwait(true);
                await _client.RevertProBoostAsync(game.Pid, game.StartTime, cleanup.Token).ConfigureAwait(true);
                // If the watcher still reports a plan affinity, plan priority or performance-mode
                // effect for this game with `BoostScope` other than 1, the revert did not take
                // hold and is requeued.
                if ((await _client.GetWatcherStateAsync(cleanup.Token).ConfigureAwait(true)).Effects.Any(effect =>
                    effect.SentinelPid == game.Pid && effect.SentinelStartTime == game.StartTime && effect.BoostScope != 1 &&
                    effect.Kind is WatchedEffectKind.PlanAffinity or WatchedEffectKind.PlanPriority
                    or WatchedEffectKind.PerformanceMode))
                { QueueBoostRevert(game); SetStatus("Freemium.RecoveryPending"); }
            }
            catch (Exception) { QueueBoostRevert(game); SetStatus("Freemium.RecoveryPending"); }
            finally { _proBoostRevertsInFlight--; }
        }
        // The boost-plan optimization source is cleared whenever any revert was attempted, even
        // when some were requeued.
        if (reverts.Length != 0) _optimizations.ClearSource(OptimizationSource.BoostPlan);
    }

    /// <summary>Refresh service-computed product access without opening the trusted connection on a 60-second tick.</summary>
    internal async Task RefreshProductAccessAsync(CancellationToken cancellationToken)
    {
        // Online mode delegates entirely to the online refresh.
        if (_onlineLicenseGateway is not null) { await RefreshOnlineAccessAsync(cancellationToken).ConfigureAwait(true); return; }
        if (_accessUpdatePending)
        {
            // While an update is pending, no plain read occurs: the update is relaunched up to
            // three attempts, and after that the pending update is reconciled.
            if (_licenseCheckTask.IsCompleted && _accessUpdateAttempts < 3)
                _licenseCheckTask = UpdateLicenseAsync(_licenseInputRevision, _licenseCheckCts?.Token ?? cancellationToken);
            else if (_licenseCheckTask.IsCompleted)
                await ReconcilePendingAccessUpdateAsync(cancellationToken).ConfigureAwait(true);
            return;
        }
        // The generation is captured so a read that finishes after a new license entry is
        // discarded.
        var generation = _licenseInputRevision;
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken); timeout.CancelAfter(TimeSpan.FromSeconds(3));
        try
        {
            var result = await _productAccessGateway.ReadAsync(timeout.Token).ConfigureAwait(true);
            // The read is also discarded if an update became pending meanwhile.
            if (generation == _licenseInputRevision && !_accessUpdatePending) ApplyProductAccessSnapshot(result);
        }
        catch (Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // Errors are reported, including the 3-second timeout; only cancellation of the
            // caller's own token is silent.
            if (generation == _licenseInputRevision) SetStatus("Freemium.AccessUnavailable");
        }
    }
}
