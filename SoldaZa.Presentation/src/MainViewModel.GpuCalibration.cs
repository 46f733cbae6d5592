/*
 * Handles three things: resyncing after the service instance changes, one timer for deferred work,
 * and GPU calibration before Boost. Each resync runs a watcher half and then an ultra half, each
 * under its own time budget tied to the feature-startup lifetime. Every resync ends by calling
 * ScheduleFeatureMaintenance. That method keeps one wait that fires at the earliest resync retry
 * or Boost restore retry. Feedback and game telemetry coordinators are created once and stopped
 * once. PrepareGpuForBoostAsync can hold Boost behind a measurement the user accepts, and the
 * watchdog, the visible poll and the calibration commands all release that hold through
 * ResumeBoostAfterGpuCalibration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Text.Json;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.IpcClient;
using SoldaZa.Contracts.V1;
using System.Security.Cryptography;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.GameTelemetry;
using SoldaZa.Presentation.ViewModels;
using SoldaZa.Presentation.Accounts;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Feedback;
using SoldaZa.Presentation.Telemetry;
using SoldaZa.Presentation.Tweaks;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel : ObservableObject, IAssistantAppContext, IAssistantHost, ITweakHost, INetAccelHost, IMonitorHost, IAiChatHost
{
    /// <summary>
    /// Runs one resync attempt for the service instance. The completion passed in is always
    /// resolved in the finally block, even when the attempt throws or the episode has moved on.
    /// </summary>
    private async Task ResyncServiceInstanceAsync(
        string instance,
        TaskCompletionSource completion)
    {
        // Capture the Boost intent before awaiting so a later local change is
        // not overridden by this resync.
        long intent = _boostIntentRevision;
        // Once the watcher half has succeeded in this episode, later attempts skip it and run only
        // the ultra half.
        bool watcherHalf = !_serviceResyncWatcherDone;
        _serviceResyncAttempts++;
        // The next retry time is set before any work starts, so a failed attempt already has a
        // schedule. The attempt count plus one is passed in, so after the first increment the
        // delay for attempt 2 is used.
        _serviceResyncRetryAt = _accessTime.GetUtcNow() + AccountSessionCoordinator.ConnectionRetryDelay(
            _serviceResyncAttempts + 1,
            TimeSpan.Zero);
        const string component = "service";
        DiagnosticTrail.Note(
            component,
            $"instance changed: {(watcherHalf ? "watcher" : "ultra")} resync attempt={_serviceResyncAttempts}");
        try
        {
            // When the watcher half is skipped, synced starts true and only the ultra result
            // decides the outcome.
            bool synced = !watcherHalf;
            UltraRead ultra = UltraRead.Failed;
            try
            {
                if (watcherHalf)
                {
                    // Each half gets its own budget, linked to the feature-startup lifetime so
                    // StopFeatureStartup aborts an in-flight read.
                    using var watcherBudget = new CancellationTokenSource(
                        ServiceResyncAttemptBudget,
                        _accessTime);
                    using var read = CancellationTokenSource.CreateLinkedTokenSource(
                        _featureStartupLifetime.Token,
                        watcherBudget.Token);
                    await EnsureConnectedAsync(read.Token).ConfigureAwait(true);
                    await SyncBoostFromWatcherAsync(read.Token).ConfigureAwait(true);
                    synced = true;
                }

                // The ultra half runs in the same attempt right after a successful watcher half. A
                // throw in either half leaves ultra as Failed.
                using var ultraBudget = new CancellationTokenSource(
                    ServiceResyncAttemptBudget,
                    _accessTime);
                using var ultraRead = CancellationTokenSource.CreateLinkedTokenSource(
                    _featureStartupLifetime.Token,
                    ultraBudget.Token);
                await EnsureConnectedAsync(ultraRead.Token).ConfigureAwait(true);
                ultra = await RefreshUltraBoostAsync(
                    true,
                    ultraRead.Token).ConfigureAwait(true);
            }
            catch (Exception exception) when (exception is not OutOfMemoryException)
            {
                // Only a watcher failure is logged here; an ultra failure is logged below.
                // "service_instance" marks the point where the attempts reach the maximum and
                // ScheduleFeatureMaintenance stops retrying, so only a new service instance starts
                // again.
                if (!synced)
                {
                    DiagnosticTrail.Note(
                        component,
                        $"watcher resync failed attempt={_serviceResyncAttempts}" +
                        (_serviceResyncAttempts < MaxServiceResyncAttempts
                            ? " retry=scheduled"
                            : " retry=service_instance"));
                }
            }

            // Results count only if this instance is still the active episode. A newer instance,
            // or StopFeatureStartup clearing the field during the awaits, discards them.
            if (synced && _serviceResyncInstance == instance)
            {
                if (watcherHalf)
                {
                    _serviceResyncWatcherDone = true;
                    // After the watcher half succeeds, the retry count restarts at 1 and the retry
                    // delay is reset, so the ultra half gets a fresh retry budget.
                    _serviceResyncAttempts = 1;
                    _serviceResyncRetryAt = _accessTime.GetUtcNow() +
                        AccountSessionCoordinator.ConnectionRetryDelay(2, TimeSpan.Zero);
                    // Boost is queued for restore only when it is off, no local Boost change
                    // happened since this attempt began (same intent revision), startup is still
                    // alive, and the saved choice is on.
                    if (!IsBoostOn &&
                        intent == _boostIntentRevision &&
                        !_featureStartupLifetime.IsCancellationRequested &&
                        SavedBoostChoice())
                    {
                        _restoreBoostOnStartup = true;
                        ResetBoostRestoreBudget();
                    }
                }

                // Any ultra read other than Failed ends the episode and clears all resync state.
                if (ultra != UltraRead.Failed)
                {
                    _serviceResyncInstance = null;
                    _serviceResyncWatcherDone = false;
                    _serviceResyncAttempts = 0;
                    _serviceResyncRetryAt = null;
                    return;
                }

                // A failed ultra half keeps the episode latched for a later retry.
                DiagnosticTrail.Note(
                    component,
                    $"ultra resync failed attempt={_serviceResyncAttempts}" +
                    (_serviceResyncAttempts < MaxServiceResyncAttempts
                        ? " retry=scheduled"
                        : " retry=service_instance"));
            }
        }
        finally
        {
            // The running flag is cleared before rescheduling; otherwise Consider would treat an
            // overdue retry as held and skip it.
            _serviceResyncRunning = false;
            ResumeFeatureStartup();
            ScheduleFeatureMaintenance();
            completion.TrySetResult();
        }
    }

    /// <summary>
    /// Computes the earliest due time across pending resync retries and Boost restore retries, then
    /// replaces the single wait if that time changed.
    /// </summary>
    private void ScheduleFeatureMaintenance()
    {
        DateTimeOffset? due = null;
        DateTimeOffset now = _accessTime.GetUtcNow();
        // An item that is already due but held by running work is skipped, because that work
        // reschedules when it finishes. Any other time is pushed to at least now plus
        // FeatureMaintenanceFloor.
        void Consider(DateTimeOffset at, bool held)
        {
            if (at <= now && held) return;
            if (at < now + FeatureMaintenanceFloor) at = now + FeatureMaintenanceFloor;
            if (due is null || at < due) due = at;
        }

        // Nothing is scheduled after startup stops or while an app update blocks, so due stays
        // null and any existing wait is cancelled below.
        if (!_featureStartupLifetime.IsCancellationRequested && !IsAppUpdateBlocking)
        {
            if (_serviceResyncInstance is not null &&
                _serviceResyncAttempts < MaxServiceResyncAttempts)
            {
                Consider(_serviceResyncRetryAt ?? now, _serviceResyncRunning);
            }

            if (_featureStartupStarted &&
                _restoreBoostOnStartup &&
                _boostRestoreAttempts < MaxBoostRestoreAttempts)
            {
                Consider(_boostRestoreRetryAt ?? now, _featureStartupRunning || IsBusy);
            }
        }

        // Returns without change when the due time is the same and a wait exists exactly when one
        // is due. This avoids restarting a timer that is already correct.
        if (due == FeatureMaintenanceAt && (due is null) == (_featureMaintenanceWait is null)) return;
        // Cancelling makes the old WaitFeatureMaintenanceAsync return through its
        // OperationCanceledException handler.
        _featureMaintenanceWait?.Cancel();
        _featureMaintenanceWait = null;
        FeatureMaintenanceAt = due;
        if (due is not { } wake) return;
        var wait = new CancellationTokenSource();
        _featureMaintenanceWait = wait;
        // Fire-and-forget; the task handles its own cancellation and checks whether it is stale.
        _ = WaitFeatureMaintenanceAsync(wake, wait);
    }

    private async Task WaitFeatureMaintenanceAsync(
        DateTimeOffset wake,
        CancellationTokenSource wait)
    {
        try
        {
            // The remaining time is rounded up and one millisecond is added, so the clock reads
            // past wake on resume. For example, 2.3 ms left becomes 3 and then a 4 ms delay.
            double delayMs = Math.Max(
                0d,
                Math.Ceiling((wake - _accessTime.GetUtcNow()).TotalMilliseconds));
            await Task.Delay(
                TimeSpan.FromMilliseconds(delayMs + 1d),
                _accessTime,
                wait.Token)
                .ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        // A wait that a later schedule replaced, or one that outlived startup, does nothing.
        if (!ReferenceEquals(_featureMaintenanceWait, wait) ||
            _featureStartupLifetime.IsCancellationRequested)
            return;

        _featureMaintenanceWait = null;
        FeatureMaintenanceAt = null;
        // Sleeping behind a temporarily occupied command must not strand a restored
        // Boost request.
        ResumeFeatureStartup();
        ScheduleFeatureMaintenance();
    }

    /// <summary>
    /// An unsaved in-memory preference takes priority over the stored settings.
    /// </summary>
    private bool SavedBoostChoice()
    {
        if (_unsavedBoostPreference is { } fallback) return fallback;
        try
        {
            return _uiSettingsStore.Load().BoostEnabled;
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            // Not restoring Boost is the safe fallback when settings cannot be read.
            return false;
        }
    }

    /// <summary>
    /// The lifetime is cancelled first so resync reads linked to it abort. Clearing
    /// _serviceResyncInstance makes a finishing resync fail its instance check.
    /// </summary>
    private void StopFeatureStartup()
    {
        _featureStartupLifetime.Cancel();
        _featureMaintenanceWait?.Cancel();
        _featureMaintenanceWait = null;
        FeatureMaintenanceAt = null;
        _serviceResyncInstance = null;
        _restoreBoostOnStartup = false;
        _restoreSmartRouteOnStartup = false;
        _startupRouteAuthorization = false;
        Account?.Session.CancelFeatureStatusRefresh();
        NetAccel.StopPendingEnable();
    }
    // ---- diagnostics and telemetry services ----

    public FeedbackViewModel? Feedback { get; private set; }

    /// <summary>
    /// May be called once; a second call throws. The account session is resolved through a lambda
    /// on each use, while the auto-feedback setting is read only once here.
    /// </summary>
    public void ConfigureFeedback(
        IFeedbackOutboxStore store,
        FeedbackSystemInfo system,
        Action<Action>? post = null)
    {
        if (Feedback is not null) throw new InvalidOperationException("Feedback already configured.");
        var coordinator = new FeedbackCoordinator(
            () => FeedbackSession.FromAccount(Account?.Session),
            store,
            system,
            _uiSettingsStore.Load().AutoFeedbackEnabled,
            post: post);
        Feedback = new FeedbackViewModel(coordinator, _uiSettingsStore);
        _nativeFeedback = new NativeFeedbackBridge(
            new PipeFeedbackDiagnosticsGateway(_client),
            coordinator,
            post: post);
        // The diagnostic scope is captured before subscribing to Changed.
        _ultraReportScope = coordinator.CaptureDiagnosticScope();
        coordinator.Changed += OnFeedbackScopeChanged;
        OnPropertyChanged(nameof(Feedback));
    }

    /// <summary>
    /// The returned pulse task is discarded.
    /// </summary>
    public void PulseNativeFeedback() => _nativeFeedback?.PulseAsync();

    public void TickFeedback()
    {
        _nativeFeedback?.PulseAsync();
        Feedback?.Coordinator.PulseAsync();
    }

    /// <summary>
    /// Runs once, guarded by _feedbackStopped. The native bridge's stop task is kept in
    /// _feedbackStop rather than awaited here.
    /// </summary>
    private void StopFeedback()
    {
        if (Feedback is null || _feedbackStopped) return;
        _feedbackStopped = true;
        _feedbackStop = _nativeFeedback?.StopAsync() ?? Task.CompletedTask;
        Feedback.Dispose();
    }

    public GameTelemetryViewModel? GameTelemetry { get; private set; }

    /// <summary>
    /// May be called once. Each gateway wraps a sibling of the client, and a rejected access token
    /// triggers a refresh for that token and session generation.
    /// </summary>
    public void ConfigureGameTelemetry(string appVersion)
    {
        if (GameTelemetry is not null) throw new InvalidOperationException("Game telemetry already configured.");
        var coordinator = new GameTelemetryCoordinator(
            () => GameTelemetryOwner.FromAccount(Account?.Session, _accountRestoreRequested),
            () => new PipeGameTelemetryGateway(_client.CreateSibling()),
            appVersion,
            session => Account?.Session.RefreshRejectedAccessTokenAsync(session.AccessToken, session.Generation) ?? Task.CompletedTask);
        GameTelemetry = new GameTelemetryViewModel(coordinator);
        coordinator.Changed += (_, _) => OnPropertyChanged(nameof(HasGameDetectionConsumer));
        // Any game already active is selected before Start, so the coordinator begins with it.
        if (ActiveGameIdentity is { } identity) coordinator.SelectGame(identity.Pid, identity.StartTime);
        OnPropertyChanged(nameof(GameTelemetry));
        coordinator.Start();
    }

    private void StopGameTelemetry()
    {
        if (_gameTelemetryStopped) return;
        _gameTelemetryStopped = true;
        _gameTelemetryStop = GameTelemetry?.StopAsync() ?? Task.CompletedTask;
    }

    /// <summary>
    /// Bounds how long Boost waits on a measurement and how often that wait
    /// reads the measurement's progress.
    /// </summary>
    internal TimeSpan GpuCalibrationWaitLimit { get; set; } = TimeSpan.FromMinutes(1);
    /// <summary>
    /// Default interval: one status read per second while Boost is held, so about 60 reads under
    /// the one-minute limit.
    /// </summary>
    internal TimeSpan GpuCalibrationWaitInterval { get; set; } = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Confirms the first measurement.
    /// </summary>
    public Func<bool>? ConfirmGpuCalibration { get; set; }

    /// <summary>
    /// False while a calibration command runs, while busy, or when no ready profile exists.
    /// </summary>
    public bool CanResetGpuCalibration =>
        !_gpuCalibrationCommandRunning &&
        !IsBusy &&
        _gpuCalibrationState is { } profile &&
        GpuCalibrationDisplay.IsReady(profile);

    public string GpuCalibrationHint => Loc.Instance[IsDevBuild
        ? "GpuCalibration.Hint"
        : "GpuCalibration.UserHint"];

    /// <summary>
    /// Checked means Boost profiles normally. Unchecked is an explicit
    /// no-tuning choice, committed through the ordinary autosave path.
    /// </summary>
    public bool IsGpuTuningEnabled
    {
        get => !SkipGpuTuning;
        set => SkipGpuTuning = !value;
    }

    public string GpuTuningHint => Loc.Instance[SkipGpuTuning
        ? "GpuCalibration.TuningOffHint"
        : "GpuCalibration.TuningOnHint"];

    /// <summary>
    /// One button covers both states: while Boost waits, it releases that same
    /// command; otherwise it cancels the running measurement.
    /// </summary>
    public string GpuCalibrationSkipText => Loc.Instance[IsBoostWaitingForGpuCalibration
        ? "GpuCalibration.SkipAndBoost"
        : "GpuCalibration.Skip"];

    /// <summary>A measurement is running, or Boost is waiting on one.</summary>
    public bool CanSkipGpuCalibration =>
        IsBoostWaitingForGpuCalibration ||
        IsGpuCalibrationRunning;

    /// <summary>
    /// True while a GPU restore is pending, an ultra restore is pending, or
    /// ultra boost waits for the GPU.
    /// </summary>
    public bool HasGpuAttention => GpuAttentionKey() is not null;

    /// <summary>Localized text for the current GPU attention, or empty.</summary>
    public string GpuAttentionText => GpuAttentionKey() is { } key
        ? Loc.Instance[key]
        : string.Empty;

    /// <summary>A pending restore, reported by the service or by the calibration phase.</summary>
    private bool IsGpuRestoreAttention =>
        IsGpuRestorePending ||
        _gpuCalibrationState?.Phase == GpuCalibrationPhase.RestorePending;

    /// <summary>A pending ultra restore, on the session or on any provider.</summary>
    private bool IsUltraRestoreAttention =>
        HasUltraBoostStatus &&
        _ultraBoostSession.State is { } ultra &&
        (ultra.RecoveryPending || ultra.Providers.Any(p => p.RecoveryPending));

    /// <summary>
    /// Ultra boost waits for the GPU while no measurement is running to explain why.
    /// </summary>
    private bool IsUltraGpuWaitAttention =>
        !IsGpuCalibrationRunning &&
        HasUltraBoostStatus &&
        UltraBoostDisplay.IsWaitingForGpu(_ultraBoostSession.State);

    /// <summary>
    /// The checks run in priority order: GPU restore, then ultra restore, then GPU wait. Only the
    /// first match supplies the key.
    /// </summary>
    private string? GpuAttentionKey()
    {
        if (IsGpuRestoreAttention) return "GpuCalibration.Attention.Restore";
        if (IsUltraRestoreAttention) return "GpuCalibration.Attention.UltraRestore";
        return IsUltraGpuWaitAttention ? "GpuCalibration.Attention.GpuWait" : null;
    }

    /// <summary>
    /// Fresh GPU failure codes observed in feedback's current scope.
    /// </summary>
    public event EventHandler<GpuFailureReport>? GpuFailuresObserved;

    /// <summary>
    /// Emits only codes that were not already reported while they stayed live.
    /// </summary>
    private void ObserveGpuFailures(FeedbackDiagnosticScope? scope)
    {
        try
        {
            // The current failure codes come from the latest calibration state and the
            // restore-pending flag.
            IReadOnlyList<FeedbackDiagnosticCode> live =
                FeedbackDiagnosticCodes.FromGpu(_gpuCalibrationState, IsGpuRestorePending);

            // A failure that leaves this scope and returns later is new again. Retaining
            // only live evidence keeps the de-duplication window bounded.
            _gpuReported.IntersectWith(live);
            // The set's Add returns false for codes already reported, so this keeps only new codes
            // and records them in the same pass. For example, reported {A} and live [A, B] gives
            // fresh [B] and reported {A, B}.
            List<FeedbackDiagnosticCode> fresh = live.Where(_gpuReported.Add).ToList();
            // With no scope, fresh codes are still marked reported and are never raised for this
            // occurrence.
            if (scope is not null && fresh.Count > 0)
                GpuFailuresObserved?.Invoke(this, new GpuFailureReport(scope, fresh));
        }
        catch (Exception) { }
    }

    /// <summary>
    /// These three properties derive from the same state, so they are raised together.
    /// </summary>
    private void NotifyGpuAttention()
    {
        OnPropertyChanged(nameof(HasGpuAttention));
        OnPropertyChanged(nameof(GpuAttentionText));
        OnPropertyChanged(nameof(IsGpuCalibrationUnsupported));
    }

    /// <summary>True when the calibration state marks this GPU as unsupported hardware.</summary>
    public bool IsGpuCalibrationUnsupported =>
        _gpuCalibrationState is { } state &&
        GpuCalibrationDisplay.IsAmdUnsupportedHardware(state);

    /// <summary>
    /// Retries whatever the GPU attention stands for: a pending GPU restore,
    /// then a pending ultra restore or GPU wait.
    /// </summary>
    [RelayCommand]
    private async Task RetryGpuAsync(CancellationToken cancellationToken)
    {
        // A pending restore first turns the GPU overclock off, then reads the status again so the
        // restore phase can clear.
        if (IsGpuRestoreAttention)
        {
            await ApplyGpuOverclockAsync(PowerEffectState.Off, cancellationToken).ConfigureAwait(true);
            await RunGpuCalibrationCommandAsync(GpuCalibrationAction.Status, cancellationToken)
                .ConfigureAwait(true);
        }

        if (IsUltraRestoreAttention || IsUltraGpuWaitAttention)
        {
            ReconcileUltraBoost();
            // The retry is skipped only when ultra would be active (enabled, basic Boost on, Boost
            // on, optimization allowed) and an app update blocks.
            if (!(UltraBoostEnabled && _basicBoostEnabled && IsBoostOn && ProductAccess.CanUseSystemOptimization) ||
                !IsAppUpdateBlocking)
            {
                // If ultra work is still running, this awaits that work instead of starting a
                // second retry.
                await (_ultraBoostSession.Work.IsCompleted
                    ? _ultraBoostSession.Retry()
                    : _ultraBoostSession.Work).ConfigureAwait(true);
            }
            PublishUltraBoost();
        }

        NotifyGpuAttention();
    }

    public bool IsGpuCalibrationReady =>
        _gpuCalibrationState is { } state &&
        GpuCalibrationDisplay.IsReady(state);

    /// <summary>
    /// Reads the GPU profile before Boost starts. Returns false only when Boost
    /// is now held behind a measurement the user just accepted.
    /// </summary>
    internal async Task<bool> PrepareGpuForBoostAsync(
        CancellationToken cancellationToken,
        bool offerCalibration = false)
    {
        // Per-call state is reset so an earlier session's skip or waiting flags do not carry over.
        _skipGpuForBoostSession = false;
        _waitingForGpuProfile = false;
        _gpuProfileStatusRetries = 0;
        IsGpuProfileMissingForBoost = false;

        // A benchmark case or disabled tuning needs no GPU profile, so Boost
        // starts normally with no wait.
        if (BenchmarkCase is not null || SkipGpuTuning) return true;

        GpuCalibrationState? state = await RunGpuCalibrationCommandAsync(
            GpuCalibrationAction.Status,
            cancellationToken).ConfigureAwait(true);
        // A null status means no reply. Boost goes on without GPU tuning, and the waiting flag
        // lets PollGpuCalibrationIfVisibleAsync read again later.
        if (state is null)
        {
            _skipGpuForBoostSession = true;
            _waitingForGpuProfile = true;
            return true;
        }
        if (GpuCalibrationDisplay.IsRunning(state) || state.Phase == GpuCalibrationPhase.RestorePending)
        {
            // An earlier measurement under this config still owns the result;
            // reporting ready here would overclock against a different policy.
            _skipGpuForBoostSession = true;
            _waitingForGpuProfile = true;
            // The wait status is shown only for a running measurement, not for a pending restore.
            if (state.Phase != GpuCalibrationPhase.RestorePending)
                SetStatus("GpuCalibration.WaitForMeasurement");
            return true;
        }
        // Unavailable hardware skips GPU tuning without marking a wait, because no result will
        // come.
        if (GpuCalibrationDisplay.IsAmdUnavailable(state))
        {
            _skipGpuForBoostSession = true;
            return true;
        }
        if (GpuCalibrationDisplay.IsReady(state))
            return true;
        // A measurement is offered only when the caller asks, no game is active, and the GPU has
        // never been calibrated.
        bool offerNow = offerCalibration
            && ActiveGameIdentity is null
            && GpuCalibrationDisplay.IsUncalibrated(state);
        if (offerNow &&
            await StartGpuCalibrationForBoostAsync(cancellationToken).ConfigureAwait(true))
        {
            return false;
        }

        // With no result the session goes on without GPU tuning.
        _skipGpuForBoostSession = true;
        _waitingForGpuProfile = true;
        // This flag marks a Boost running without its GPU profile.
        IsGpuProfileMissingForBoost = true;
        return true;
    }

    /// <summary>
    /// First-use opt-in: refusing (or a withdrawn confirmation) leaves the
    /// request exactly as it was so Boost presents unchanged, and an
    /// acceptance holds the request until the result is ready.
    /// </summary>
    private async Task<bool> StartGpuCalibrationForBoostAsync(CancellationToken cancellationToken)
    {
        // The toggle is turned off while the user decides, and turned back on below unless a
        // measurement actually starts.
        SeedBoostToggle(false);
        bool accepted;
        try
        {
            accepted = ConfirmGpuCalibration?.Invoke() == true;
        }
        catch (InvalidOperationException)
        {
            // Confirmation is gone because shutdown began; never start a new probe.
            accepted = false;
        }
        // Cancellation is checked only after the confirmation returns, so a cancelled request
        // never sends Start.
        cancellationToken.ThrowIfCancellationRequested();
        GpuCalibrationState? started = accepted
            ? await RunGpuCalibrationCommandAsync(GpuCalibrationAction.Start, cancellationToken)
                .ConfigureAwait(true)
            : null;
        // Boost is held only when the service reports the measurement as running. Any other reply
        // falls through to the unheld path.
        if (started is not null && GpuCalibrationDisplay.IsRunning(started))
        {
            IsBoostWaitingForGpuCalibration = true;
            ObserveHeldBoostCalibration();
            return true;
        }

        SeedBoostToggle(true);
        return false;
    }

    /// <summary>
    /// Starts one watchdog that reads the measurement while Boost is held and
    /// releases Boost once the wait limit passes.
    /// </summary>
    private void ObserveHeldBoostCalibration()
    {
        // Any earlier watchdog is cancelled and disposed, so only one observes the hold.
        _gpuCalibrationWaitCts?.Cancel();
        _gpuCalibrationWaitCts?.Dispose();
        var cts = new CancellationTokenSource();
        _gpuCalibrationWaitCts = cts;
        _ = ObserveHeldBoostCalibrationAsync(cts.Token);
    }

    private async Task ObserveHeldBoostCalibrationAsync(CancellationToken stopToken)
    {
        // Uses the monotonic tick count in milliseconds, not _accessTime. A one-minute limit
        // expires 60000 ms after this point.
        long expiresAt = Environment.TickCount64 +
            (long)GpuCalibrationWaitLimit.TotalMilliseconds;

        try
        {
            while (IsBoostWaitingForGpuCalibration)
            {
                await Task.Delay(GpuCalibrationWaitInterval, stopToken).ConfigureAwait(true);
                if (!IsBoostWaitingForGpuCalibration) return;

                if (Environment.TickCount64 >= expiresAt)
                {
                    // The cancel uses no token, so it reaches the service even if the watchdog's
                    // token is later cancelled.
                    await RunGpuCalibrationCommandAsync(
                        GpuCalibrationAction.Cancel,
                        CancellationToken.None).ConfigureAwait(true);
                    ReleaseHeldBoostAfterWatchdog();
                    return;
                }

                // Pushes the visible poll 5 s out so it does not repeat the status read the
                // watchdog is making.
                _gpuCalibrationNextRead = Environment.TickCount64 + 5000L;
                await RunGpuCalibrationCommandAsync(
                    GpuCalibrationAction.Status,
                    CancellationToken.None).ConfigureAwait(true);
                if (stopToken.IsCancellationRequested) return;
                // Releases Boost if that read shows the measurement has ended.
                ResumeBoostAfterGpuCalibration();
            }
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// Lets Boost take over once the wait limit passes; if Boost still cannot
    /// start, the hold is dropped and a status explains why.
    /// </summary>
    private void ReleaseHeldBoostAfterWatchdog()
    {
        // The hold may already have been released between the last read and now.
        if (!IsBoostWaitingForGpuCalibration)
            return;
        // overrideRunning lets Boost start even if the state still shows the measurement running
        // after the cancel.
        ResumeBoostAfterGpuCalibration(overrideRunning: true);
        if (!IsBoostWaitingForGpuCalibration)
            return;

        // Boost still could not start (for example, the command cannot execute), so the hold is
        // dropped rather than left stuck.
        IsBoostWaitingForGpuCalibration = false;
        SetStatus("GpuCalibration.BoostWaitExpired");
    }

    /// <summary>
    /// Releases a Boost request held behind the initial GPU measurement with the
    /// result treated as unavailable. Ignored while Boost never asked to hold.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSkipGpuCalibration))]
    private async Task SkipGpuCalibrationAsync(CancellationToken cancellationToken)
    {
        // Cancels first, then resumes with overrideRunning, because the cached state may still
        // show the cancelled run as running.
        await RunGpuCalibrationCommandAsync(
            GpuCalibrationAction.Cancel,
            cancellationToken).ConfigureAwait(true);
        ResumeBoostAfterGpuCalibration(overrideRunning: true);
    }

    /// <summary>
    /// The single place that releases a held Boost. It does nothing unless every guard passes, and
    /// a failed guard leaves the hold for the next poll or watchdog pass.
    /// </summary>
    private void ResumeBoostAfterGpuCalibration(bool overrideRunning = false)
    {
        // Never while a calibration command runs, while measuring, or with no request.
        if (!IsBoostWaitingForGpuCalibration ||
            _gpuCalibrationCommandRunning ||
            (!overrideRunning && _gpuCalibrationState is { } state && GpuCalibrationDisplay.IsRunning(state)) ||
            !SetBoostModeCommand.CanExecute(null)) return;

        // This is the one takeover path after calibration ends, is skipped, or
        // the watchdog fires.
        IsBoostWaitingForGpuCalibration = false;
        // The toggle is re-seeded on before the Boost command runs, undoing the off-seed from
        // StartGpuCalibrationForBoostAsync.
        SeedBoostToggle(true);
        AutoApply(SetBoostModeCommand);
    }

    [RelayCommand(CanExecute = nameof(CanResetGpuCalibration))]
    private async Task ResetGpuCalibrationAsync(CancellationToken cancellationToken)
    {
        // Rechecks the guard, because state may have changed between CanExecute and execution.
        if (!CanResetGpuCalibration) return;

        _waitingForGpuProfile = false;
        // The GPU boost session is stopped and reconciled before the reset, so no tuning stays
        // applied from the profile being discarded. The missing-profile flag is set only when
        // Boost is on and tuning is enabled.
        _skipGpuForBoostSession = true;
        IsGpuProfileMissingForBoost = IsBoostOn && !SkipGpuTuning;
        _gpuBoostSession.Stop();
        await _gpuBoostSession.ReconcileAsync(cancellationToken).ConfigureAwait(true);

        await RunGpuCalibrationCommandAsync(GpuCalibrationAction.Reset, cancellationToken)
            .ConfigureAwait(true);
    }

    /// <summary>
    /// Logs explicit Start, Cancel and Reset actions every time. A Status read is logged only when
    /// a run moves from running to not running, for example wasRunning true with a ready state
    /// gives "finished" and "profile_ready".
    /// </summary>
    private void RecordGpuCalibration(
        GpuCalibrationAction action,
        GpuCalibrationState state,
        bool wasRunning)
    {
        bool ready = GpuCalibrationDisplay.IsReady(state);
        (string? actionName, string? message) = action switch
        {
            GpuCalibrationAction.Start => ("start", "Log.GpuCalibration.Start"),
            GpuCalibrationAction.Cancel => ("cancel", "Log.GpuCalibration.Cancel"),
            GpuCalibrationAction.Reset => ("reset", "Log.GpuCalibration.Reset"),
            _ when wasRunning && !GpuCalibrationDisplay.IsRunning(state) => (
                "finished",
                ready ? "Log.GpuCalibration.Ready" : "Log.GpuCalibration.Ended"),
            _ => ((string?)null, (string?)null),
        };
        // Plain status reads with no transition are not logged.
        if (actionName is null || message is null) return;

        // A finished run reports profile_ready or no_ready_profile; any explicit action reports
        // ok.
        AppendActionLog(
            Loc.Instance["GpuCalibration.Title"],
            "Log.ActionGpuCalibration",
            Loc.Instance[message],
            new ActivityEvent("gpu_calibration", "manual", actionName == "finished"
                ? ready ? "profile_ready" : "no_ready_profile" : "ok")
            {
                At = DateTimeOffset.Now,
                // Never include the optional scenario text or raw GPU diagnostics.
                Values = new Dictionary<string, object?>
                {
                    ["action"] = actionName,
                    ["profile_ready"] = ready,
                },
            });
    }

    private void NotifyGpuCalibrationCommands()
    {
        OnPropertyChanged(nameof(CanResetGpuCalibration));
        ResetGpuCalibrationCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Throttled poll that also catches a missed completion event. It reads status only in the
    /// foreground, on the Overview section or while running, with no command in flight, and after
    /// the 5 s gate.
    /// </summary>
    private async Task PollGpuCalibrationIfVisibleAsync()
    {
        // A missed in-service completion event cannot leave Boost waiting forever.
        ResumeBoostAfterGpuCalibration();
        bool running = _gpuCalibrationState is { } state && GpuCalibrationDisplay.IsRunning(state);
        // While Boost waits for a profile, up to three extra status reads are allowed after the
        // first read has already been attempted.
        bool reconcileEvidence = _waitingForGpuProfile &&
            IsBoostOn &&
            _gpuProfileStatusRetries < 3;
        if (!IsForeground ||
            (SelectedSection != AppSection.Overview && !running) ||
            _gpuCalibrationCommandRunning ||
            (Environment.TickCount64 < _gpuCalibrationNextRead) ||
            (_gpuCalibrationReadAttempted && !running && !reconcileEvidence))
            return;

        // A refused/lost reply or an unexpected error must not loop every frame.
        _gpuCalibrationNextRead = Environment.TickCount64 + 5000L;
        // Only reads made while no measurement runs count against the three-retry limit.
        if (reconcileEvidence && !running)
            _gpuProfileStatusRetries++;
        await RunGpuCalibrationCommandAsync(GpuCalibrationAction.Status, CancellationToken.None)
            .ConfigureAwait(true);
        ResumeBoostAfterGpuCalibration();
    }

    [RelayCommand]
    private async Task MeasureGpuAsync(CancellationToken cancellationToken)
    {
        // Acts as a toggle: it cancels a running measurement or starts a new one, and does nothing
        // on unsupported hardware.
        if (IsGpuCalibrationUnsupported) return;
        GpuCalibrationAction action = _gpuCalibrationState is { } state &&
            GpuCalibrationDisplay.IsRunning(state)
                ? GpuCalibrationAction.Cancel
                : GpuCalibrationAction.Start;
        await RunGpuCalibrationCommandAsync(action, cancellationToken).ConfigureAwait(true);
        ResumeBoostAfterGpuCalibration();
    }

    /// <summary>
    /// Always sends Start and never releases a held Boost.
    /// </summary>
    [RelayCommand]
    private Task CalibrateGpuAsync(CancellationToken cancellationToken) =>
        RunGpuCalibrationCommandAsync(GpuCalibrationAction.Start, cancellationToken);

    [RelayCommand]
    private async Task RefreshGpuCalibrationAsync(CancellationToken cancellationToken)
    {
        // Refresh and cancel both try to release a held Boost once the command completes.
        await RunGpuCalibrationCommandAsync(GpuCalibrationAction.Status, cancellationToken)
            .ConfigureAwait(true);
        ResumeBoostAfterGpuCalibration();
    }

    [RelayCommand]
    private async Task CancelGpuCalibrationAsync(CancellationToken cancellationToken)
    {
        await RunGpuCalibrationCommandAsync(GpuCalibrationAction.Cancel, cancellationToken)
            .ConfigureAwait(true);
        ResumeBoostAfterGpuCalibration();
    }
}
