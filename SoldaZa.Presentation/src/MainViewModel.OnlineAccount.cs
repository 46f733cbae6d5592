/*
 * Drives GPU calibration commands over the IPC client, feeds update, subscription and display-work
 * facts to the local alert coordinator, wires the notification center, and configures the online
 * account session. Once account configuration has run, each session change fans out to route
 * acceleration, notifications, feedback and telemetry, and marks online-context work as pending.
 * That work runs in a single loop that cannot re-enter itself. The loop repeats while the pending
 * flag is set and then schedules the next context retry from the earliest pending attempt. GPU
 * calibration calls are serialized by their own gate, and the displayed state changes only after
 * the service answers.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Accounts;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Feedback;
using SoldaZa.Presentation.GameTelemetry;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.LocalAlerts;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Notifications;
using SoldaZa.Presentation.Tweaks;
using Google.Protobuf;
using System.Net.Http;

namespace SoldaZa.Presentation;

/// <summary>Root shell: sidebar + navigation. Orchestrates boost/clear flow.</summary>
public sealed partial class MainViewModel : ObservableObject, IAssistantAppContext, IAssistantHost, ITweakHost, INetAccelHost, IMonitorHost, IAiChatHost
{
    /// <summary>
    /// Returns the new calibration state, or null when a cancel is refused, the shell identity
    /// cannot be resolved, or the call fails. OperationCanceledException is not caught and reaches
    /// the caller, but the finally block still clears the running flag and releases the gate.
    /// </summary>
    private async Task<GpuCalibrationState?> RunGpuCalibrationCommandAsync(GpuCalibrationAction action, CancellationToken cancellationToken)
    {
        // The flags are set only after the gate is held, so a second caller waits here instead of
        // seeing a half-updated state.
        await _gpuCalibrationGate.WaitAsync(cancellationToken).ConfigureAwait(true);
        _gpuCalibrationCommandRunning = true;
        _gpuCalibrationReadAttempted = true;
        // Called once here after the flags are set, and again in finally after they are cleared.
        NotifyGpuCalibrationCommands();
        try
        {
            if (action == GpuCalibrationAction.Cancel)
            {
                // A cancel is refused while boost is on or a game is active. The status asks the
                // user to close the game, and nothing is sent to the service.
                if (IsBoostOn || ActiveGameIdentity is not null)
                {
                    SetStatus("GpuCalibration.CloseGame");
                    return null;
                }
                // A running CPU calibration is stopped first. The flag marks the stop as a cancel,
                // and awaiting the task (ignoring its cancellation) makes sure the CPU work has
                // ended before the GPU cancel request is sent.
                var cpuTask = _cpuCalibrationTask;
                if (cpuTask is { IsCompleted: false })
                {
                    _cpuCalibrationCancelled = true;
                    _cpuCalibration?.Cancel();
                    try { await _cpuCalibrationTask!.ConfigureAwait(true); } catch (OperationCanceledException) { }
                }
            }
            var identity = await ResolveShellIdentityAsync(cancellationToken).ConfigureAwait(true);
            // When there is no identity, the method returns null without touching the displayed
            // state.
            if (identity is null) return null;
            // Captured before the service call and handed to ObserveGpuFailures once the new state
            // has been applied.
            var diagnostics = Feedback?.Coordinator.CaptureDiagnosticScope();
            // The pid together with the process start time identifies the shell process in the
            // request.
            var state = await _client.GpuCalibrationAsync(new GpuCalibrationRequest
            {
                Action = action,
                Pid = identity.Value.Pid,
                ProcessStartTime = identity.Value.StartTime
            }, ParseEntitlement(), cancellationToken).ConfigureAwait(true);
            GpuCalibrationText = GpuCalibrationDisplay.Format(state);
            // Read from the previous state before it is overwritten, so RecordGpuCalibration can
            // see a transition. For example, if the previous state was running and the new state
            // is finished, wasRunning is true.
            var wasRunning = _gpuCalibrationState is not null && GpuCalibrationDisplay.IsRunning(_gpuCalibrationState);
            _gpuCalibrationState = state;
            RecordGpuCalibration(action, state, wasRunning);
            GpuCalibrationButtonText = GpuCalibrationDisplay.ButtonText(state);
            IsGpuCalibrationRunning = GpuCalibrationDisplay.IsRunning(state);
            GpuCalibrationProgress = GpuCalibrationDisplay.Progress(state);
            GpuCalibrationRemainingText = GpuCalibrationDisplay.RemainingText(state);
            NotifyGpuAttention();
            ObserveGpuFailures(diagnostics);
            // When boost is waiting for a GPU profile and calibration now reports ready with no
            // benchmark case, the missing-profile flags are cleared. The GPU boost session then
            // begins with the crash-reduction setting and is reconciled.
            if (_waitingForGpuProfile && IsBoostOn && !SkipGpuTuning)
            {
                if (BenchmarkCase is null && GpuCalibrationDisplay.IsReady(state))
                {
                    _waitingForGpuProfile = false;
                    _skipGpuForBoostSession = false;
                    IsGpuProfileMissingForBoost = false;
                    _gpuBoostSession.Begin(false, ActiveGameIdentity, _reduceGpuAfterGameCrashForBoostSession);
                    await _gpuBoostSession.ReconcileAsync(cancellationToken).ConfigureAwait(true);
                }
            }
            // The report writer is optional. Only AccessDenied and IoError produce a status; the
            // state is returned whatever the write result.
            if (_gpuCalibrationReportWriter is not null &&
                await _gpuCalibrationReportWriter.UpdateAsync(state, cancellationToken).ConfigureAwait(true) is GpuCalibrationReportWriteResult.AccessDenied or GpuCalibrationReportWriteResult.IoError)
            {
                SetStatus("GpuCalibration.ReportWriteFailed");
            }
            return state;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Preserve the known prior state/progress when the service remains reachable.
            if (action != GpuCalibrationAction.Status)
            {
                // Failed actions other than Status are logged with the lowercased action name,
                // such as "cancel".
                SetStatus("GpuCalibration.ActionFailed");
                AppendActionLog(Loc.Instance["GpuCalibration.Title"], "Log.ActionGpuCalibration", Loc.Instance["Log.GpuCalibration.Failed"],
                    new ActivityEvent("gpu_calibration", "manual", "failed") { At = DateTimeOffset.Now, Values = new Dictionary<string, object> { ["action"] = action.ToString().ToLowerInvariant() } });
            }
            // A failed Status read leaves no known state, so every GPU display field is reset to
            // the unknown text, zero or empty.
            if (action == GpuCalibrationAction.Status)
            {
                _gpuCalibrationState = null;
                GpuCalibrationButtonText = Loc.Instance["GpuCalibration.Unknown"];
                IsGpuCalibrationRunning = false;
                GpuCalibrationText = string.Empty;
                GpuCalibrationProgress = 0;
                GpuCalibrationRemainingText = string.Empty;
                NotifyGpuAttention();
            }
            return null;
        }
        finally
        {
            // The running flag is cleared before the gate is released, so the next holder starts
            // from a clean flag.
            _gpuCalibrationCommandRunning = false;
            _gpuCalibrationGate.Release();
            NotifyGpuCalibrationCommands();
        }
    }

    /// <summary>
    /// True only when the update view is open and the window visibility callback also returns true.
    /// </summary>
    private bool IsLocalAlertUpdateVisible => _localAlertUpdate?.IsOpen == true && _localAlertWindowVisible();
    /// <summary>
    /// These phases mean an update is already in progress past the point of offering it.
    /// </summary>
    private static bool IsLocalAlertUpdateBusy(AppUpdateViewModel update) =>
        update.Status.Phase is AppUpdatePhase.Installing or AppUpdatePhase.RestartRequired or AppUpdatePhase.PreparingCleanup or AppUpdatePhase.RollbackRequired;

    public LocalAlertSettingsViewModel LocalAlerts { get; } = new();
    public LocalAlertCoordinator? LocalAlertCoordinator { get; private set; }
    /// <summary>
    /// The first argument says whether an optional update may be offered. It requires resolved
    /// startup, an available new version, neither required nor recovery-blocked, no forced
    /// background install, and an Available, Registered or Ready phase. Available drops the
    /// required and phase checks.
    /// </summary>
    public static UpdateAlertFacts LocalAlertUpdateFacts(AppUpdateViewModel update, bool modalVisible) => new(
        update.StartupResolved && !update.Unavailable && update.HasNewVersion &&
        !update.Required && !update.RecoveryBlocked && !update.Status.ForceBackgroundInstall &&
        update.Status.Phase is AppUpdatePhase.Available or AppUpdatePhase.Registered or AppUpdatePhase.Ready,
        update.Status.FirstDetectedAtUnixMs,
        update.Status.LatestVersion,
        modalVisible && update.IsOpen)
    { Busy = IsLocalAlertUpdateBusy(update), Available = update.StartupResolved && !update.Unavailable && update.HasNewVersion };
    public void PublishLocalAlertUpdate()
    {
        // Does nothing until both the coordinator and the update view model exist.
        if (LocalAlertCoordinator is not { } coordinator || _localAlertUpdate is not { } update) return;
        coordinator.SetUpdateFacts(LocalAlertUpdateFacts(update, _localAlertWindowVisible()));
    }
    public void RefreshDisplaysForLocalAlerts()
    {
        try
        {
            // Cached display data is invalidated first when the provider supports it, so Describe
            // reports the current monitors. Any failure other than OutOfMemoryException falls back
            // to the empty snapshot.
            if (_systemHardwareProvider is IDisplayChangeAware changes) changes.InvalidateDisplays();
            Hardware = _systemHardwareProvider.Describe();
        }
        catch (Exception ex) when (ex is not OutOfMemoryException) { Hardware = SystemHardwareSnapshot.Empty; }
    }
    public void LogLocalAlert(LocalAlertLogEvent item)
    {
        // For rule "r1" with result "shown", an empty reason gives "r1 · shown", and reason
        // "quiet" gives "r1 · shown (quiet)".
        var detail = item.Reason.Length > 0
            ? $"{item.RuleId} · {item.Result} ({item.Reason})"
            : $"{item.RuleId} · {item.Result}";
        AppendActionLog("SoldaZa", "Log.Action.LocalAlert", detail,
            new ActivityEvent("local_alert", item.RuleId, item.Result) { At = DateTimeOffset.Now, Values = new Dictionary<string, object> { ["reason"] = item.Reason } });
    }
    private void OnLocalAlertUpdateChanged(object? sender, PropertyChangedEventArgs e) => PublishLocalAlertUpdate();
    private void PublishLocalAlertSubscription() => LocalAlertCoordinator?.SetSubscription(Account?.ExpiryAlertFacts);
    private void OnAssistantPropertyChangedForLocalAlerts(object? sender, PropertyChangedEventArgs e)
    {
        // A null or empty property name means every property changed, so it also triggers a
        // re-check.
        if (e.PropertyName is "IsAwaitingDecision" or null or "") SignalLocalAlertGate();
    }
    private void PublishLocalAlertDisplayWork()
    {
        if (LocalAlertCoordinator is not { } coordinator) return;
        var state = _ultraBoostSession.State;
        // Display work counts as active while ultra boost recovery is pending or the phase is
        // discovering, preparing or ready.
        coordinator.SetDisplayWorkActive(state.RecoveryPending ||
            state.Phase is UltraBoostPhase.UltraBoostDiscovering or UltraBoostPhase.UltraBoostPreparing or UltraBoostPhase.UltraBoostReady);
    }

    // ---- 通知中心 -----------------------------------------------------------------

    public NotificationCenterViewModel? Notifications { get; private set; }
    private void ConfigureNotifications(AccountSessionCoordinator session, IAccountBrowser browser, TimeProvider time, Func<Uri, INotificationApi> apiFactory)
    {
        // The session delegate reads the coordinator each time it is called. It yields a session
        // only when tokens, the API origin and the site origin are all present, and null
        // otherwise.
        Notifications = new NotificationCenterViewModel(
            () => session.Session is { } tokens && session.ApiOrigin is { } api && session.SiteOrigin is { } site
                ? new NotificationSession(tokens.DesktopSessionId, session.OperationGeneration,
                    tokens.AccessToken, tokens.ExpiresAt, api, site) : null,
            apiFactory, browser.Open, time);
        OnPropertyChanged(nameof(Notifications));
        UpdateNotificationPanel();
    }
    public void UpdateNotificationVisibility(bool visible, bool foreground)
    {
        _notificationShellVisible = visible; _notificationShellForeground = foreground;
        UpdateNotificationPanel();
    }
    /// <summary>
    /// Passes the shell visibility and foreground state, plus whether the Notifications or the
    /// Settings section is selected.
    /// </summary>
    private void UpdateNotificationPanel() => Notifications?.SetVisibility(
        _notificationShellVisible, _notificationShellForeground, SelectedSection == AppSection.Notifications,
        SelectedSection == AppSection.Settings);
    /// <summary>
    /// The pulse is started without being awaited.
    /// </summary>
    public void TickNotifications() { _ = Notifications?.PulseAsync(); }

    /// <summary>
    /// Without a gateway the revision comes from the access coordinator. With one, it comes from
    /// the verified system policy, and is 0 when none has been verified yet.
    /// </summary>
    private ulong CurrentSystemAccessRevision => _onlineLicenseGateway is null
        ? _accessCoordinator.AccessRevision
        : _verifiedSystemPolicy?.AccessRevision ?? 0; // Offline seed cannot authorize work.
    /// <summary>
    /// Picks the cancellation source that matches the offline or online mode used by
    /// CurrentSystemAccessRevision.
    /// </summary>
    private CancellationToken SystemWorkToken => _onlineLicenseGateway is null ? _proWorkCts!.Token : _systemWorkCts!.Token;
    /// <summary>
    /// Clamped so that a clock reading earlier than the observation point gives 0 rather than a
    /// negative value.
    /// </summary>
    private double OnlineElapsedMs => Math.Max(0, _onlineTime.GetElapsedTime(_onlineStatusObserved).TotalMilliseconds);

    public AccountViewModel? Account { get; private set; }

    public bool CanUseSystemOptimization =>
        !IsAppUpdateBlocking && ProductAccess.CanUseSystemOptimization;

    private ulong CurrentGameAccessRevision => _onlineLicenseGateway is null
        ? _accessCoordinator.AccessRevision
        : _verifiedGamePolicy?.AccessRevision ?? 0; // Offline seed cannot start game optimization.

    /// <summary>
    /// Public entry point; it uses the system clock and the default notification API.
    /// </summary>
    public void ConfigureOnlineAccount(IOnlineLicenseGateway gateway, IAccountSessionStore store, IAccountBrowser browser, Func<Uri, IDesktopAccountApi>? apiFactory = null)
        => ConfigureOnlineAccount(gateway, store, browser, apiFactory, TimeProvider.System);

    internal void ConfigureOnlineAccount(IOnlineLicenseGateway gateway, IAccountSessionStore store, IAccountBrowser browser, Func<Uri, IDesktopAccountApi>? apiFactory, TimeProvider time, Func<Uri, INotificationApi>? notificationApiFactory = null)
    {
        // Configuration is allowed only once; a second call throws before any state is changed.
        if (Account is not null) throw new InvalidOperationException("Account already configured.");
        _onlineLicenseGateway = gateway;
        _onlineTime = time;
        var session = new AccountSessionCoordinator(gateway, store, browser, apiFactory, time);
        Account = new AccountViewModel(session, time);
        ConfigureNotifications(session, browser, time, notificationApiFactory ?? (origin => new NotificationApi(origin)));
        Account.RetryRequested += (_, _) => RetryOnlineContexts();
        // A due retry only marks context work as pending; ResumeOnlineContextWork then decides
        // whether a loop starts.
        session.ContextRetryDue += (_, _) =>
        {
            _onlineContextPending = true;
            ResumeOnlineContextWork();
        };
        Account.PropertyChanged += (_, args) =>
        {
            // Plan changes refresh the badge and promotion bindings and close the upgrade prompt
            // once the badge shows. They also refresh assistant access and monitor discovery
            // eligibility.
            if (string.IsNullOrEmpty(args.PropertyName) || args.PropertyName is nameof(AccountViewModel.IsProPlan) or nameof(AccountViewModel.IsFreePlan))
            {
                OnPropertyChanged(nameof(ShowProBadge));
                OnPropertyChanged(nameof(ShowWelcomePromotion));
                if (ShowProBadge) IsUpgradePromptOpen = false;
                _assistant?.RefreshAccess();
                Monitor.RefreshDiscoveryEligibility();
            }
        };
        session.Changed += (_, _) =>
        {
            // Because && binds tighter than ||, the flag is true in three cases: no session and
            // not busy, a revoked or expired status, or a connected free plan that is not busy.
            NetAccel.SynchronizeAccountIntent(session.OperationGeneration,
                !session.HasSession && !session.IsBusy ||
                session.NativeStatus.StatusCode is "revoked" or "session_expired" ||
                !session.IsBusy && session.NativeStatus.Connected && Account.IsFreePlan);
            Notifications?.SessionChanged();
            Feedback?.Coordinator.SessionChanged();
            GameTelemetry?.Coordinator.SessionChanged();
            if (_client.IsConnected)
                GameTelemetry?.Coordinator.ConnectionRestored(_client.ConnectionGeneration);
            // A relay authorization is dropped when it was granted for a different operation
            // generation, or when smart-route authorization can no longer be requested.
            if (_relayAuthorizationGeneration is { } authorizedGeneration &&
                (authorizedGeneration != session.OperationGeneration || !CanRequestSmartRouteAuthorization))
            { NetAccel.ResetAuthorization(); _relayAuthorizationGeneration = null; _relayAuthorizationNeedsConnectionRecovery = false; }
            // The comparison is by reference, so each status object the session publishes is
            // accepted once, even if its values repeat.
            if (!ReferenceEquals(_lastOnlineStatus, session.NativeStatus))
            {
                _lastOnlineStatus = session.NativeStatus;
                AcceptOnlineStatus(session.NativeStatus);
                // Route, game, and assistant consumers must see a new entitlement
                // revision after every queued auth/status trigger.
                _onlineContextPending = true;
            }
            TryPendingFeatureConnectionRetry();
            PublishLocalAlertSubscription();
            ResumeFeatureStartup();
            // Context work resumes at once only when status watching is supported and the session
            // is idle. Otherwise the pending flag waits for a later trigger.
            if (session.NativeStatus.StatusWatchSupported && !session.IsBusy) ResumeOnlineContextWork();
        };
        // The client starts from an empty revisions result until online contexts have been
        // advanced.
        _client.SetOnlineContextRevisions(new OnlineLicenseStatusResult());
        OnPropertyChanged(nameof(Account));
        PublishProductAccess(_accessCoordinator.Current, true);
    }

    /// <summary>
    /// Records that a restore was requested and keeps the task. Without an account, it returns a
    /// completed task.
    /// </summary>
    public Task RestoreAccountAsync()
    {
        _accountRestoreRequested = true;
        return _accountStartupTask = Account?.Session.RestoreAsync() ?? Task.CompletedTask;
    }

    /// <summary>
    /// Calls are merged: while a verification is still running, callers receive that same task
    /// instead of starting a new one. _routeResumeTask must already be set before the first call.
    /// </summary>
    public Task VerifyOnlineRouteAfterResumeAsync(string trigger = "resume")
        => _routeResumeTask!.IsCompleted
            ? _routeResumeTask = VerifyOnlineRouteAfterResumeCoreAsync(trigger)
            : _routeResumeTask;

    internal TimeSpan AccountWakeObservation { get; set; } = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Tells the account that connectivity is back, waiting at most AccountWakeObservation. The
    /// account work keeps running after a timeout, but the route readback goes ahead. Readback is
    /// bounded by RouteWakeRead and by the online-context lifetime.
    /// </summary>
    private async Task VerifyOnlineRouteAfterResumeCoreAsync(string trigger)
    {
        if (_onlineContextLifetime.IsCancellationRequested) return;
        NetAccel.InvalidateRouteReadback();
        if (Account is { } account)
        {
            try
            {
                await account.Session.NotifyConnectivityRestoredAsync(trigger)
                    .WaitAsync(AccountWakeObservation, _onlineContextLifetime.Token)
                    .ConfigureAwait(true);
            }
            catch (OperationCanceledException) when (_onlineContextLifetime.IsCancellationRequested) { return; }
            catch (TimeoutException)
            { DiagnosticTrail.Note("account", "wake still running trigger=" + trigger + "; route read continues"); }
            catch (Exception ex) { _ = ex; /* Already encoded in account status. */ }
        }
        using var routeReadback = CancellationTokenSource.CreateLinkedTokenSource(_onlineContextLifetime.Token);
        routeReadback.CancelAfter(RouteWakeRead);
        try
        {
            await NetAccel.RefreshAsync(routeReadback.Token).WaitAsync(routeReadback.Token).ConfigureAwait(true);
        }
        catch (OperationCanceledException) { return; }
        catch (Exception ex) { _ = ex; /* Already encoded in module status. */ }
    }

    [RelayCommand] private void ShowAccount()
    {
        IsAccountOpen = true;
    }

    [RelayCommand] private void CloseAccount()
    {
        // Any login in progress is cancelled before the panel closes.
        Account?.Session.CancelLogin();
        IsAccountOpen = false;
    }
    private async Task RefreshOnlineAccessAsync(CancellationToken token)
    {
        if (Account is null || _onlineLicenseGateway is null) return;
        // The session is refreshed first, so that advancing the contexts sees the refreshed
        // status.
        await Account.Session.RefreshAsync(token).ConfigureAwait(true);
        await AdvanceOnlineContextsAsync(token).ConfigureAwait(true);
    }
    private void ResumeOnlineContextWork()
    {
        // A new loop starts only when none is running, work is pending, and the lifetime has not
        // been cancelled.
        if (_onlineContextRunning || !_onlineContextPending || _onlineContextLifetime.IsCancellationRequested) return;
        _onlineContextRunning = true;
        _onlineContextTask = RunOnlineContextWorkAsync();
    }
    private async Task RunOnlineContextWorkAsync()
    {
        // Never run online state work re
        // entrant on session change, and contain asynchronous context failures.
        await Task.Yield();
        try
        {
            while (_onlineContextPending && !_onlineContextLifetime.IsCancellationRequested)
            {
                // The pending flag is cleared before each pass, so a trigger that arrives during a
                // pass causes one more pass.
                _onlineContextPending = false;
                await AdvanceOnlineContextsAsync(_onlineContextLifetime.Token).ConfigureAwait(true);
                await NetAccel.RefreshAccessStateAsync(_onlineContextLifetime.Token).ConfigureAwait(true);
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { _ = ex; /* Feature states carry tracked failures. */ }
        finally { _onlineContextRunning = false; }
    }
    private async Task AdvanceOnlineContextsAsync(CancellationToken token)
    {
        // The gate keeps this loop and RefreshOnlineAccessAsync from advancing contexts at the
        // same time.
        await _onlineContextGate.WaitAsync(token).ConfigureAwait(true);
        try { await AdvanceOnlineContextsCoreAsync(token).ConfigureAwait(true); }
        finally { Account?.Session.ScheduleContextRetry(_contextAttempts.Values.Where(a => a.Pending && a.NotBefore is not null).Select(a => a.NotBefore).Append(NetAccel.AutomaticRecoveryAt).Min()); _onlineContextGate.Release(); }
    }

    /// <summary>Re-evaluates local alerts when the game or the assistant confirmation changed.</summary>
    private void SignalLocalAlertGate()
    {
        var gameActive = ActiveGameIdentity is not null;
        var assistantConfirm = _assistant?.IsAwaitingDecision == true;
        // Re-evaluation happens only when the game-active or awaiting-confirmation value actually
        // changed, so repeated notifications do not cause extra re-evaluations.
        if (gameActive == _localAlertGameActive && assistantConfirm == _localAlertAssistantConfirm) return;
        _localAlertGameActive = gameActive;
        _localAlertAssistantConfirm = assistantConfirm;
        LocalAlertCoordinator?.RequestReevaluate();
    }
}
