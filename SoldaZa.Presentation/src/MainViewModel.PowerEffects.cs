/*
 * Implements the power-related commands of the main view model: per-process performance mode, the
 * single Boost switch, GPU overclock sessions, Windows power profiles and the service's list of
 * active effects. Every command marks IsBusy, calls the service client, and turns a
 * SoldaZaServiceException into a coded status and any other exception into a message status. Boost
 * work shares state across these methods: an intent revision, an Off flag and a cancellable
 * pro-work source let StartBoostSessionAsync abandon itself once an Off or an account change
 * arrives. SyncBoostFromWatcherAsync rebuilds the toggle and engine state at startup from the
 * service's watcher journal.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel
{
    /// <summary>
    /// The generated command is enabled through CanActOnSelected and targets the selected process
    /// by its (Pid, StartTime) pair. The requested state comes from IsPerformanceModeRequested, and
    /// the status reports the state the service actually applied.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanActOnSelected))]
    private async Task SetPerformanceModeAsync(CancellationToken cancellationToken)
    {
        // The selection is read once, so the target and the name in the status stay fixed even if
        // the selection changes during the awaits.
        var target = SelectedProcess;
        if (target is null) { return; }

        // IsBusy also gates CanReadPower and CanApplyPowerProfile, so those commands are disabled
        // until the finally below clears it.
        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            var baselineScheme = ReadOnlyMemory<byte>.Empty;
            var requested = IsPerformanceModeRequested
                ? PowerEffectState.On
                : PowerEffectState.Off;
            var response = await _client
                .SetPerformanceModeAsync(target.Pid, target.StartTime, requested, baselineScheme, cancellationToken)
                .ConfigureAwait(true);
            // The confirmation closes only after the service accepts the request; on an exception
            // it keeps its current state.
            IsPerformanceModeConfirmOpen = false;
            var activeName = SchemeText(response.Active);
            ActivePowerProfileText = activeName;
            SetStatus("Status.PerformanceModeSet", target.Name, target.Pid, StateText(response.Applied), activeName);
            AppendActionLog(target.Name, "Log.ActionPerformanceMode", activeName);
            // An exception thrown by this refresh reaches the catch blocks below, and the failure
            // status replaces the success status set just above.
            await RefreshActiveEffectsAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (SoldaZaServiceException exception)
        {
            SetStatusError("Status.PerformanceModeFailed", exception.Code, exception.Detail);
        }
        catch (Exception exception)
        {
            SetStatus("Status.PerformanceModeFailed", exception.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Drives the Boost switch. The toggle's value at entry is the intent: On applies performance
    /// mode to the shell and then starts the GPU, access, ultra-boost, resource-protection and
    /// realtime legs in that order. Off applies performance mode Off, then runs every cleanup step
    /// in the finally block, even when an earlier step failed.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanReadPower))]
    private async Task SetBoostModeAsync(CancellationToken cancellationToken)
    {
        var requested = IsBoostOn ? PowerEffectState.On : PowerEffectState.Off;
        // The GPU calibration offer is consumed here, so it applies to this invocation only,
        // whatever the outcome.
        var offerGpuCalibration = _offerGpuCalibrationForBoost;
        _offerGpuCalibrationForBoost = false;
        // Bumping the revision makes StillCurrentBoostWork false for any session start that
        // captured the earlier value.
        _boostIntentRevision++;
        // This flag makes StartBoostSessionAsync return at once, and SyncBoostFromWatcherAsync
        // reads it to keep basic boost disabled.
        _boostOffRequested = requested == PowerEffectState.Off;
        if (_boostOffRequested)
        {
            RememberFeaturePreference(boost: false);
            _basicBoostEnabled = false;
            // Cancels every linked proWork token created below, so a pending session start stops
            // at its next await.
            _proWorkCts.Cancel();
        }
        else if (CanUseRealtimeBoost && _proWorkCts.IsCancellationRequested)
        {
            // Fresh work token for this On intent so an earlier Off's cancellation cannot
            // starve the session started below. Pending work holds the old, cancelled one.
            _proWorkCts.Dispose();
            _proWorkCts = new CancellationTokenSource();
        }
        // The Idle benchmark case refuses On locally: the toggle is reset to off and the method
        // returns before IsBusy is set or the service is contacted.
        if (BenchmarkCase == SoldaZa.Presentation.Boost.BoostBenchmarkCase.Idle &&
            requested == PowerEffectState.On)
        {
            SeedBoostToggle(false);
            return;
        }
        RetryAccountConnectionForFeatureIntent();

        // Off is the recovery path: it must still reach the service after the caller's token is
        // cancelled, but only within a finite cleanup window.
        using var powerCleanup = requested == PowerEffectState.Off
            ? new CancellationTokenSource(System.TimeSpan.FromSeconds(5))
            : null;
        // From here on, every await on the Off path shares this one five-second budget; the
        // cleanups in the finally block create their own tokens.
        if (powerCleanup is not null) { cancellationToken = powerCleanup.Token; }
        // Separates failures before the service accepted the mode, which roll the toggle back,
        // from failures after it, when the toggle already shows the service's answer.
        var powerApplied = false;
        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            // A false result ends an On request before the service call; the toggle is not rolled
            // back here, and the finally only clears IsBusy.
            if (requested == PowerEffectState.On && !await PrepareGpuForBoostAsync(cancellationToken, offerGpuCalibration).ConfigureAwait(true)) { return; }
            var target = await ResolveShellIdentityAsync(cancellationToken).ConfigureAwait(true);
            if (target is null)
            {
                // Without the shell's (Pid, StartTime) identity the service cannot apply the
                // mode: roll the toggle back and report the state as unknown.
                SeedBoostToggle(!(requested == PowerEffectState.On));
                var unknownState = Loc.Instance["Drawer.StateUnknown"];
                SetStatus("Status.BoostModeFailed", unknownState);
                return;
            }

            var response = await _client
                .SetPerformanceModeAsync(target.Value.Pid, target.Value.StartTime, requested,
                    ReadOnlyMemory<byte>.Empty, cancellationToken)
                .ConfigureAwait(true);
            powerApplied = true;
            // The toggle follows response.Applied, not the request: if an On request comes back
            // Off or unknown, the toggle shows off.
            SeedBoostToggle(response.Applied == PowerEffectState.On);
            var activeName = SchemeText(response.Active);
            ActivePowerProfileText = activeName;
            SetStatus("Status.BoostModeSet", StateText(response.Applied), activeName);
            AppendActionLog(Loc.Instance["Drawer.GroupPower"], "Log.ActionBoostMode", activeName);
            if (requested == PowerEffectState.On && response.Applied == PowerEffectState.On)
            {
                RememberFeaturePreference(boost: true);
            }

            // Access is refreshed and its transition awaited before CanUseSystemOptimization and
            // CanUseRealtimeBoost are read below, and the ultra-boost work is awaited before
            // either leg starts.
            if (requested == PowerEffectState.On && response.Applied == PowerEffectState.On)
            {
                _basicBoostEnabled = true;
                // Clears the suppression flag, which would otherwise make StartBoostSessionAsync
                // skip turning recording on.
                _monitoringSuppressedDuringBoost = false;
                await ReconcileBasicBoostAsync(cancellationToken).ConfigureAwait(true);
                await ApplyGpuOverclockAsync(PowerEffectState.On, cancellationToken).ConfigureAwait(true);
                await RefreshProductAccessAsync(cancellationToken).ConfigureAwait(true);
                await _accessTransitionTask.WaitAsync(cancellationToken).ConfigureAwait(true);
                await RefreshUltraBoostAsync(true, cancellationToken).ConfigureAwait(true);
                await _ultraBoostSession.Work.WaitAsync(cancellationToken).ConfigureAwait(true);
                // The attempted flag keeps resource protection from being applied twice;
                // SyncBoostFromWatcherAsync can set it for a session recovered after a relaunch.
                if (CanUseSystemOptimization && !_resourceProtectionOnAttempted)
                {
                    await ApplyResourceProtectionAsync(cancellationToken).ConfigureAwait(true);
                }
                if (CanUseRealtimeBoost && !_boostEngine.IsArmed)
                {
                    // Bounded: a restore must never hold the switch forever while the account
                    // service is unreachable. An Off cancels this work through _proWorkCts.
                    using var proWork = CancellationTokenSource.CreateLinkedTokenSource(
                        cancellationToken,
                        _proWorkCts.Token);
                    // The linked token fires on whichever comes first: the caller's cancellation,
                    // an Off cancelling _proWorkCts, or five seconds passing.
                    proWork.CancelAfter(System.TimeSpan.FromSeconds(5));
                    await StartBoostSessionAsync(proWork.Token).ConfigureAwait(true);
                }
            }
            // Observation, not caching: even a rejected/unknown result must show whether an
            // earlier successful Apply left an active claim behind.
            if (requested == PowerEffectState.On)
            {
                await RefreshActiveEffectsAsync(cancellationToken).ConfigureAwait(true);
            }
        }
        catch (SoldaZaServiceException exception)
        {
            // Example: On is requested and EnsureConnectedAsync throws, so powerApplied is still
            // false and the toggle is reset to off.
            if (!powerApplied)
            {
                SeedBoostToggle(!(requested == PowerEffectState.On));
            }
            SetStatusError("Status.BoostModeFailed", exception.Code, exception.Detail);
        }
        catch (Exception exception)
        {
            if (!powerApplied)
            {
                SeedBoostToggle(!(requested == PowerEffectState.On));
            }
            SetStatus("Status.BoostModeFailed", exception.Message);
        }
        finally
        {
            // The inner try/finally clears IsBusy even when a cleanup step that is not wrapped
            // throws.
            try
            {
                // An Off must attempt cleanup on every path.
                if (requested == PowerEffectState.Off)
                {
                    // Each step is wrapped, so one failure cannot skip the rest. The order is GPU
                    // overclock off, automatic memory stop, session stop with its lease reverts
                    // and recording restore, basic boost stop, resource protection restore, and a
                    // final effects refresh.
                    await RunBoostCleanupAsync(ct => ApplyGpuOverclockAsync(PowerEffectState.Off, ct),
                                               "Status.GpuOverclockFailed").ConfigureAwait(true);
                    await RunBoostCleanupAsync(Memory.StopAutomaticAsync, "Status.BoostModeFailed").ConfigureAwait(true);
                    await RunBoostCleanupAsync(StopBoostSessionAsync, "Status.BoostModeFailed").ConfigureAwait(true);
                    await RunBoostCleanupAsync(StopBasicBoostAsync, "Status.BoostModeFailed").ConfigureAwait(true);
                    // Unlike its neighbours, this step is awaited directly and gets no cleanup
                    // token; if it throws, the final refresh is skipped and the inner finally
                    // still clears IsBusy.
                    await RestoreResourceProtectionAsync().ConfigureAwait(true);
                    await RunBoostCleanupAsync(RefreshActiveEffectsAsync, "Status.BoostModeFailed").ConfigureAwait(true);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }
    }

    /// <summary>
    /// Each cleanup step gets its own fresh five-second token, independent of the command's token.
    /// Every exception, including the timeout's cancellation, becomes a status, so the next step
    /// still runs; a later failure overwrites an earlier status.
    /// </summary>
    private async Task RunBoostCleanupAsync(Func<CancellationToken, Task> action, string errorKey)
    {
        using var cleanup = new CancellationTokenSource(System.TimeSpan.FromSeconds(5));
        try
        {
            await action(cleanup.Token).ConfigureAwait(true);
        }
        catch (SoldaZaServiceException exception)
        {
            SetStatusError(errorKey, exception.Code, exception.Detail);
        }
        catch (Exception exception)
        {
            SetStatus(errorKey, exception.Message);
        }
    }

    /// <summary>
    /// Both directions end with ReconcileAsync on the caller's token; On first begins a session and
    /// Off stops it.
    /// </summary>
    private async Task ApplyGpuOverclockAsync(PowerEffectState state, CancellationToken cancellationToken)
    {
        if (state == PowerEffectState.On)
        {
            // The crash-reduction setting is captured into a session field when the session
            // begins, and that captured value is passed to Begin.
            _reduceGpuAfterGameCrashForBoostSession = ReduceGpuAfterGameCrash;
            // The first argument is true when a benchmark case is set, SkipGpuTuning is on, or
            // _skipGpuForBoostSession is set.
            _gpuBoostSession.Begin(
                BenchmarkCase.HasValue || SkipGpuTuning || _skipGpuForBoostSession,
                ActiveGameIdentity,
                _reduceGpuAfterGameCrashForBoostSession);
        }
        else
        {
            _gpuBoostSession.Stop();
        }
        await _gpuBoostSession.ReconcileAsync(cancellationToken).ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task ReconcileGpuSessionAsync(CancellationToken cancellationToken)
    {
        // Game validation runs only while a GPU profile is awaited, Boost is on, a game is
        // identified and no calibration command is already running; the last check keeps two
        // calibration commands from overlapping.
        if (_waitingForGpuProfile && IsBoostOn && ActiveGameIdentity.HasValue && !_gpuCalibrationCommandRunning)
        {
            await RunGpuCalibrationCommandAsync(GpuCalibrationAction.ValidateGame, cancellationToken).ConfigureAwait(true);
        }
        await _gpuBoostSession.ReconcileAsync(cancellationToken).ConfigureAwait(true);
    }

    /// <summary>
    /// Returns true when the service reports Applied, Idle, Unsupported or Disabled. It returns
    /// false for any other status, when the shell's identity cannot be resolved, or when a
    /// non-cancellation error occurs. Cancellation propagates to the caller. A null sentinel is
    /// sent as zero Pid and zero StartTime.
    /// </summary>
    private async Task<bool> SendGpuOverclockAsync(PowerEffectState state, (uint Pid, long StartTime)? sentinel,
        bool reduceAfterGameCrash, CancellationToken cancellationToken)
    {
        try
        {
            var resolved = await ResolveShellIdentityAsync(cancellationToken).ConfigureAwait(true);
            if (resolved is null)
            {
                return false;
            }

            var target = resolved.Value;
            var gpu = await _client
                .SetGpuOverclockAsync(
                    target.Pid,
                    target.StartTime,
                    state,
                    sentinel?.Pid ?? 0,
                    sentinel?.StartTime ?? 0,
                    ReadOnlyMemory<byte>.Empty,
                    cancellationToken,
                    reduceAfterGameCrash)
                .ConfigureAwait(true);
            // GpuOverclock is updated before the status is checked, so a rejected result is still
            // published to the UI.
            GpuOverclock = GpuOverclockInfo.From(gpu);
            return gpu.Status is GpuOverclockStatus.Applied
                or GpuOverclockStatus.Idle
                or GpuOverclockStatus.Unsupported
                or GpuOverclockStatus.Disabled;
        }
        catch (SoldaZaServiceException exception)
        {
            SetStatusError("Status.GpuOverclockFailed", exception.Code, exception.Detail);
            return false;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            SetStatus("Status.GpuOverclockFailed", exception.Message);
            return false;
        }
    }

    [RelayCommand]
    private Task RevertGpuOverclockAsync(CancellationToken cancellationToken)
        => ApplyGpuOverclockAsync(PowerEffectState.Off, cancellationToken);

    /// <summary>
    /// Loads the full settings object and saves it back with one field changed, so the other stored
    /// settings keep their values.
    /// </summary>
    private void PersistSkipGpuTuning(bool value)
    {
        try
        {
            var settings = _uiSettingsStore.Load();
            settings.SkipGpuTuning = value;
            _uiSettingsStore.Save(settings);
        }
        catch
        {
            // Display preference only; a write failure never blocks the switch.
        }
    }

    /// <summary>(Pid, StartTime) of the shell process — the only target identity the
    /// service accepts on the single-switch performance-mode verb. Resolves from the
    /// current snapshot, then a one-off probe; null when the shell is not found.</summary>
    private async Task<(uint Pid, long StartTime)?> ResolveShellIdentityAsync(CancellationToken cancellationToken)
    {
        // The shell is this process, so its PID comes from the runtime rather than the service.
        var shellPid = (uint)Environment.ProcessId;
        // The current Processes snapshot is tried first and needs no service call; the full
        // process list is fetched only when the shell is missing from it.
        var row = Processes.FirstOrDefault(item => item.Pid == shellPid);
        if (row is not null)
        {
            return (shellPid, row.StartTime);
        }

        var processes = await _client.ListProcessesAsync(cancellationToken).ConfigureAwait(true);
        var probe = processes.Processes.FirstOrDefault(item => item.Pid == shellPid);
        return probe is not null
            ? (shellPid, probe.StartTime)
            : null;
    }

    /// <summary>Programmatic seed of the toggle: mirrors it for the UI but
    /// never crosses into the apply path (mirrors SeedGameBenchmarkEnabled).</summary>
    internal void SeedBoostToggle(bool value)
    {
        // The flag stays raised for the whole assignment and is reset in the finally even if a
        // property-change handler throws.
        _isSyncingSelectedState = true;
        try
        {
            IsBoostOn = value;
        }
        finally
        {
            _isSyncingSelectedState = false;
        }
    }

    /// <summary>Startup reconcile: an Apply survives a crash/relaunch
    /// in the service effect journal, so the shell's toggle reflects the live state
    /// instead of always showing off. Ownership, timeout, and the revert
    /// still belong to the service; this only mirrors what it already guarantees.</summary>
    private async Task SyncBoostFromWatcherAsync(CancellationToken cancellationToken)
    {
        // The same watcher call that fills the effects list here decides whether this shell still
        // owns a performance-mode effect.
        var state = await _client.GetWatcherStateAsync(cancellationToken).ConfigureAwait(true);
        NoteJournalState(state);
        ResourceProtection.Capture(state.ResourceProtection);
        var shellPid = (uint)System.Environment.ProcessId;
        // Recovery counts only a PerformanceMode effect owned by this process's PID; effects owned
        // by other processes are ignored.
        var recovered = state.Effects.Any(effect =>
            effect.Kind == WatchedEffectKind.PerformanceMode && effect.Pid == shellPid);
        // Stays true only for a recovered session, and then only if it was already true or the
        // service reports client-owned protection that is not restoring. Example: recovered false
        // gives false.
        _resourceProtectionOnAttempted = recovered &&
            (_resourceProtectionOnAttempted ||
             (state.ResourceProtection is { OwnedByClient: true, Phase: not ResourceProtectionPhase.Restoring }));
        SeedBoostToggle(recovered);
        // A pending Off keeps basic boost disabled even when the journal still shows the effect.
        _basicBoostEnabled = recovered && !_boostOffRequested;
        if (_basicBoostEnabled && CanUseRealtimeBoost && !_boostEngine.IsArmed)
        {
            // Re-arms the engine from stored profiles and reseeds the recovered game's applied
            // state from the same watcher snapshot.
            _boostEngine.Arm(_boostProfileStore.Load());
            _knownBoostGames.Update(_boostEngine.Profiles);
            NotifyBoostGameBinding();
            if (_boostEngine.SessionGame is { } recoveredGame)
            {
                _boostEngine.SeedApplied(state, recoveredGame);
            }
        }
        else if (!recovered || !ProductAccess.CanUseRealtimeBoost)
        {
            // Reached when the effect was not recovered or realtime access is missing. A recovered
            // session with access and an engine that is already armed takes neither branch.
            if (_boostEngine.IsArmed)
            {
                _boostEngine.Disarm();
            }
        }
        UpdateBoostSessionState();

        if (!recovered)
        {
            if (_restoreMonitoringOffAfterBoost)
            {
                // A restart/recovery landing means "relaunch = OFF". The recovery
                // path never runs StopBoostSessionAsync, so the persisted restore flag must be
                // cleared here too — otherwise the next Pro boot arms recording against a game
                // this session no longer owns.
                _restoreMonitoringOffAfterBoost = false;
                PersistRestoreMonitoringFlag(false);
                await Monitor.SetEnabledForBoostAsync(false, cancellationToken).ConfigureAwait(true);
            }
            // GPU overclock effects are grouped by sentinel identity, so one revert is queued per
            // sentinel. Example: three effects across two sentinels queue two reverts.
            foreach (var group in state.Effects
                .Where(effect => effect.Kind is WatchedEffectKind.GpuOverclock)
                .GroupBy(effect => (effect.SentinelPid, effect.SentinelStartTime)))
            {
                QueueBoostRevert(new BoostTarget(group.Key.SentinelPid, group.Key.SentinelStartTime, string.Empty));
            }
        }
    }

    /// <summary>Payload-free localization key matching the service's startup record
    /// (`EffectJournalHealth`). NotFound is first boot and needs no notice.</summary>
    private void NoteJournalState(WatcherStateResult state)
        => _pendingJournalNotice = DescribeJournalState(state);

    /// <summary>Copy rule shared by both call sites. Health takes precedence over the
    /// orphan count when both occur.</summary>
    internal static (string Key, object[] Args)? DescribeJournalState(WatcherStateResult state)
        => state.JournalHealth switch
        {
            EffectJournalHealth.Quarantined
                => ("Status.BoostJournalQuarantined", System.Array.Empty<object>()),
            EffectJournalHealth.Unwritable
                => ("Status.BoostJournalUnwritable", System.Array.Empty<object>()),
            _ when state.RecoveredOrphanCount > 0
                => ("Status.BoostOrphansRecovered", new object[] { state.RecoveredOrphanCount }),
            _ => null,
        };

    /// <summary>Arms the realtime binding engine and enables recording
    /// (when not already on) for the session. Each leg degrades independently: the
    /// binding leg needs live accounting, the recording leg toggles the same setting
    /// as the Monitor tab.</summary>
    private async Task StartBoostSessionAsync(CancellationToken cancellationToken)
    {
        // PRO binding and recording are one product entitlement. A direct caller or an overlapping
        // Pro→non-Pro transition cannot start either workload.
        if (!CanUseRealtimeBoost || _boostOffRequested) { return; }

        // Both revisions are captured before any await so StillCurrentBoostWork can detect an Off
        // or an account change that happens during the monitor refresh.
        var intentRevision = _boostIntentRevision;
        // The account session is part of ownership: an Off or a later account change while the
        // monitor refresh below is awaited abandons the start entirely.
        var accessRevision = CurrentGameAccessRevision;
        // The binding leg is armed before the first await, so it stays armed even if the recording
        // leg below gives up.
        _boostEngine.Arm(_boostProfileStore.Load());
        _knownBoostGames.Update(_boostEngine.Profiles);
        NotifyBoostGameBinding();
        UpdateBoostSessionState();
        try
        {
            // A non-cancellation failure of the refresh ends only the recording leg; cancellation
            // propagates to the caller.
            await Monitor.RefreshAsync(cancellationToken, bypassRetentionGuard: true).ConfigureAwait(true);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            return;
        }
        // Recording is turned on only while the work is still current, recording is off, and
        // monitoring is not suppressed, so a recording the user already enabled is never taken
        // over.
        if (!StillCurrentBoostWork(
                intentRevision,
                (uint)Environment.ProcessId,
                accessRevision,
                cancellationToken) ||
            cancellationToken.IsCancellationRequested ||
            Monitor.IsEnabled ||
            _monitoringSuppressedDuringBoost)
        {
            return;
        }
        // The flag is set and persisted before the enable request, so StopBoostSessionAsync still
        // tries to turn recording off even if that request returns false.
        _restoreMonitoringOffAfterBoost = true;
        PersistRestoreMonitoringFlag(true);
        // The started status is shown only if the enable succeeded and no Off or account change
        // arrived during it.
        if (await Monitor.SetEnabledForBoostAsync(true, cancellationToken).ConfigureAwait(true) &&
            StillCurrentBoostWork(intentRevision, (uint)Environment.ProcessId, accessRevision, cancellationToken))
        {
            SetStatus("Status.BoostRecordingStarted");
        }
    }

    private async Task StopBoostSessionAsync(CancellationToken cancellationToken)
    {
        // Bumping the revision makes any session start still awaiting abandon its remaining steps.
        _boostIntentRevision++;
        // Disarm returns the applied target when one exists, and that target is queued for revert.
        if (_boostEngine.Disarm() is { } applied)
        {
            // Binding priority is an Apply-only lease: ending the session releases every
            // active process's service-owned lease through its canonical managed Revert.
            QueueBoostRevert(applied);
        }

        // Pending batches are dropped before the queued reverts are flushed, so no new Apply
        // follows the teardown.
        _pendingBoostBatches.Clear();
        await FlushProBoostRevertsAsync(cancellationToken).ConfigureAwait(true);
        _optimizations.ClearSource(OptimizationSource.BoostPlan);
        ResetCoreTrade(null);
        UpdateBoostSessionState();
        // Recording only goes back off when this session's Boost start was what turned it on —
        // never a user's own recording.
        if (_restoreMonitoringOffAfterBoost)
        {
            // Three seconds, so quit-time teardown never stalls. A request that does not
            // succeed leaves the flag set for the next startup to honor.
            using var recordingCleanup = new CancellationTokenSource(System.TimeSpan.FromSeconds(3));
            if (await Monitor.SetEnabledForBoostAsync(false, recordingCleanup.Token).ConfigureAwait(true))
            {
                _restoreMonitoringOffAfterBoost = false;
                PersistRestoreMonitoringFlag(false);
            }
        }
    }

    /// <summary>
    /// Load-modify-save like PersistSkipGpuTuning, but without the catch, so a store exception
    /// reaches the caller.
    /// </summary>
    private void PersistRestoreMonitoringFlag(bool value)
    {
        var settings = _uiSettingsStore.Load();
        settings.RestoreMonitoringOffAfterBoost = value;
        _uiSettingsStore.Save(settings);
    }

    /// <summary>
    /// Rebuilds the profile list from the service and marks the profile whose Guid matches the
    /// active one exactly (ordinal comparison). The previous selection is kept by Guid; otherwise
    /// the active profile is selected. With no active profile, the active text shows unknown and
    /// the selection can become null.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanReadPower))]
    private async Task LoadPowerProfilesAsync(CancellationToken cancellationToken)
    {
        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            var result = await _client.ListPowerProfilesAsync(cancellationToken).ConfigureAwait(true);
            var previousGuid = SelectedPowerProfile?.Guid;
            PowerProfiles.Clear();
            foreach (var scheme in result.Schemes)
            {
                PowerProfiles.Add(new PowerSchemeRow(
                    scheme.Guid,
                    scheme.FriendlyName,
                    string.Equals(scheme.Guid, result.ActiveSchemeGuid, System.StringComparison.Ordinal)));
            }

            var active = PowerProfiles.FirstOrDefault(row => row.IsActive);
            ActivePowerProfileText = active?.DisplayText ?? Loc.Instance["Drawer.StateUnknown"];
            SelectedPowerProfile = PowerProfiles.FirstOrDefault(row => row.Guid == previousGuid) ?? active;
            SetStatus("Status.PowerProfilesLoaded", PowerProfiles.Count, ActivePowerProfileText);
        }
        catch (SoldaZaServiceException exception)
        {
            SetStatusError("Status.PowerProfilesFailed", exception.Code, exception.Detail);
        }
        catch (Exception exception)
        {
            SetStatus("Status.PowerProfilesFailed", exception.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanApplyPowerProfile))]
    private void RequestPowerProfile()
    {
        // Other confirmations are closed first so only this one is open; the change itself happens
        // in ApplyPowerProfileAsync.
        CloseConfirmations();
        IsPowerProfileConfirmOpen = true;
    }

    [RelayCommand]
    private void CancelPowerProfile()
    {
        IsPowerProfileConfirmOpen = false;
    }

    [RelayCommand(CanExecute = nameof(CanApplyPowerProfile))]
    private async Task ApplyPowerProfileAsync(CancellationToken cancellationToken)
    {
        var scheme = SelectedPowerProfile;
        if (scheme is null) { return; }

        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            var response = await _client
                .SetPowerProfileAsync(scheme.Guid, ReadOnlyMemory<byte>.Empty, cancellationToken)
                .ConfigureAwait(true);
            // As with performance mode, the confirmation closes only after the service accepts the
            // profile.
            IsPowerProfileConfirmOpen = false;
            var activeName = SchemeText(response.Active);
            ActivePowerProfileText = activeName;
            SetStatus("Status.PowerProfileSet", activeName);
            AppendActionLog(Loc.Instance["Drawer.GroupPower"], "Log.ActionPowerProfile", activeName);
            await RefreshActiveEffectsAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (SoldaZaServiceException exception)
        {
            SetStatusError("Status.PowerProfileFailed", exception.Code, exception.Detail);
        }
        catch (Exception exception)
        {
            SetStatus("Status.PowerProfileFailed", exception.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanReadPower))]
    private async Task LoadWatcherStateAsync(CancellationToken cancellationToken)
    {
        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            await RefreshActiveEffectsAsync(cancellationToken).ConfigureAwait(true);
            // Zero effects selects the empty key; any other count selects the loaded key, and the
            // count is passed to both.
            SetStatus(ActiveEffects.Count == 0 ? "Status.EffectsEmpty" : "Status.EffectsLoaded", ActiveEffects.Count);
        }
        catch (SoldaZaServiceException exception)
        {
            SetStatusError("Status.EffectsFailed", exception.Code, exception.Detail);
        }
        catch (Exception exception)
        {
            SetStatus("Status.EffectsFailed", exception.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Replaces the whole list with the service's current effects and shows the count against
    /// capacity, for example two effects and capacity eight give "2 / 8". It does not connect
    /// first, so callers either connect beforehand or let the failure surface.
    /// </summary>
    private async Task RefreshActiveEffectsAsync(CancellationToken cancellationToken)
    {
        var result = await _client.GetWatcherStateAsync(cancellationToken).ConfigureAwait(true);
        ActiveEffects.Clear();
        foreach (var effect in result.Effects)
        {
            ActiveEffects.Add(new ActiveEffectRow(
                effect.Kind,
                effect.Pid,
                effect.ExpiresAtMs,
                effect.PreviousPriority,
                effect.PreviousSchemeGuid));
        }

        ActiveEffectsSummary = $"{ActiveEffects.Count} / {result.Capacity}";
    }

    private bool CanReadPower() => !IsBusy;

    private bool CanApplyPowerProfile() => SelectedPowerProfile is not null && !IsBusy;

    /// <summary>
    /// Any value other than Off or On, including unknown service values, is shown as unknown.
    /// </summary>
    private static string StateText(PowerEffectState state) => state switch
    {
        PowerEffectState.Off => Loc.Instance["Drawer.StateOff"],
        PowerEffectState.On => Loc.Instance["Drawer.StateOn"],
        _ => Loc.Instance["Drawer.StateUnknown"],
    };

    /// <summary>Publishes the boost engine's and the basic session's state to the bound flags.</summary>
    private void UpdateBoostSessionState()
    {
        IsBoostArmed = _boostEngine.IsArmed;
        HasActiveBoostSession = _boostEngine.HasActiveSession || _basicBoostSession.HasAppliedGame;
        HasAppliedGameBoost = _boostEngine.HasAppliedGameActions || _basicBoostSession.HasAppliedGame;
        RefreshSessionGameName();
    }

    /// <summary>Boost work started under an intent and access revision may continue only while
    /// both are still current and the work was not cancelled.</summary>
    private bool StillCurrentBoostWork(long intentRevision, uint ownerPid, ulong accessRevision, CancellationToken cancellationToken)
        => intentRevision == _boostIntentRevision && !_boostOffRequested && CanUseRealtimeBoost
            && accessRevision == CurrentGameAccessRevision && ownerPid == (uint)Environment.ProcessId
            && !cancellationToken.IsCancellationRequested;
}
