using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SoldaZa.Presentation.LocalAlerts;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel
{
    /// <summary>
    /// One pass of the window's refresh timer. A resting (cleanup-only) tick only flushes pending
    /// cleanup when due. Otherwise: connect, read the CPU layout and the rules once, list processes
    /// with what the open gates ask for, follow the monitor's game binding, merge the rows, refresh
    /// clocks and temperatures, flush queued boost work and poll calibration and NetAccel.
    /// Overlapping ticks are dropped; a failure is shown once until a tick reads normally again.
    /// </summary>
    public async Task AutoRefreshTickAsync()
    {
        if (_autoRefreshRunning) return;
        _autoRefreshRunning = true;
        try
        {
            if (IsCleanupOnlyTick)
            {
                if (HasPendingCleanup && CleanupOnlyTickDue())
                {
                    await EnsureConnectedAsync(CancellationToken.None).ConfigureAwait(true);
                    await RunCleanupOnlyTickAsync().ConfigureAwait(true);
                }
                return;
            }
            await EnsureConnectedAsync(CancellationToken.None).ConfigureAwait(true);
            if (!_firstRefreshDone) await EnsureTopologyAsync(CancellationToken.None).ConfigureAwait(true);
            _firstRefreshDone = true;
            if (!_rulesLoadedOnce) await LoadRulesAsync(CancellationToken.None).ConfigureAwait(true);
            _rulesLoadedOnce = true;
            var gpuSample = StartGpuUsageSampling();
            var listed = await _client.ListProcessesAsync(CancellationToken.None,
                ThermalGateOpen, GpuOverclockGateOpen, NetCountersGateOpen).ConfigureAwait(true);
            var gpuByPid = gpuSample is null ? null : await AwaitGpuUsageAsync(gpuSample).ConfigureAwait(true);
            var live = listed.Processes.Select(process => (process.Pid, process.StartTime)).ToHashSet();
            CaptureCpuThermal(listed);
            CaptureGpuOverclock(listed);
            SynchronizeGameBinding(live);
            CaptureFrames(listed);
            MergeObservedProcessRows(listed.Processes, listed.NetMonitorActive, listed.NetEventsDropped, gpuByPid,
                new ProcessSnapshotContext(DateTime.UtcNow.ToFileTimeUtc(), Stopwatch.GetTimestamp(), GameDetectionGateOpen, live));
            Memory.Observe([.. Processes], ActiveGameIdentity is { } game
                ? new SoldaZa.Contracts.V1.ProcessRef { Pid = game.Pid, ProcessStartTime = game.StartTime } : null);
            UpdateCpuCalibration();
            RefreshClocksAndTemperatures();
            await FlushBoostPlanAsync().ConfigureAwait(true);
            await PollGpuCalibrationIfVisibleAsync().ConfigureAwait(true);
            await ReadRouteAfterGameChangeAsync().ConfigureAwait(true);
            await PollNetAccelIfNeededAsync().ConfigureAwait(true);
            if (_lastAutoRefreshError is not null) SetStatus("Status.Reconnected");
            _lastAutoRefreshError = null;
        }
        catch (Exception error) when (error is not OutOfMemoryException)
        {
            if (_lastAutoRefreshError != error.Message) SetStatus("Status.AutoRefreshFailed", error.Message);
            _lastAutoRefreshError = error.Message;
        }
        finally { _autoRefreshRunning = false; }
    }

    /// <summary>
    /// The probe step of <see cref="HiddenGameDetectionCoordinator"/>: the foreground window's
    /// process as a game observation. Stops when discovery is not allowed or a game is already
    /// bound; an unreadable foreground or a process not listed yet is retried.
    /// </summary>
    public async Task<HiddenGameProbe> ProbeHiddenGameAsync(CancellationToken cancellationToken)
    {
        if (!Monitor.CanDiscoverHiddenGame || _gameDetector.Selection is not null) return HiddenGameProbe.Stop;
        var foreground = _foregroundWindowProbe.Read();
        if (!foreground.HasProcess)
            return foreground.Kind == ForegroundKind.Unreadable ? HiddenGameProbe.Pending : HiddenGameProbe.Stop;
        var listed = await _client.ListProcessesAsync(cancellationToken).ConfigureAwait(false);
        if (listed.Processes.FirstOrDefault(process => process.Pid == foreground.Pid) is not { } found)
            return HiddenGameProbe.Pending;
        return HiddenGameProbe.Candidate(new GameObservation(found.Pid, found.StartTime, found.Name, found.ImagePath,
            foreground.CoversMonitor, null, null, _knownBoostGames.Matches(found.Name, found.ImagePath)));
    }

    /// <summary>
    /// The bind step: the detector holds the candidate as a pending binding while the monitor binds
    /// it in the service; afterwards the detector follows what the monitor reports.
    /// </summary>
    public async Task BindHiddenGameAsync(GameObservation observation, CancellationToken cancellationToken)
    {
        _pendingGameBinding = new SelectedGame(observation.Pid, observation.StartTime, observation.Name);
        if (_gameDetector.Synchronize(_pendingGameBinding)) ResetBoundGameDependents();
        try { await Monitor.BindDiscoveredGameAsync(observation, cancellationToken).ConfigureAwait(true); }
        finally
        {
            _pendingGameBinding = null;
            SynchronizeGameBinding();
        }
    }

    /// <summary>Tells the service this client leaves; bounded at 3 s, and a failure is ignored.</summary>
    public async Task ClientShutdownBestEffortAsync()
    {
        using var bound = new CancellationTokenSource(TimeSpan.FromSeconds(3));
        try { await _client.ClientShutdownAsync(bound.Token).ConfigureAwait(false); }
        catch (Exception error) when (error is not OutOfMemoryException) { }
    }

    /// <summary>Joins the window's alert coordinator with the update, subscription, display and settings facts.</summary>
    public void ConfigureLocalAlerts(LocalAlertCoordinator coordinator, AppUpdateViewModel update, Func<bool> windowVisible)
    {
        if (_localAlertUpdate is { } previous) previous.PropertyChanged -= OnLocalAlertUpdateChanged;
        LocalAlertCoordinator = coordinator;
        _localAlertUpdate = update;
        _localAlertWindowVisible = windowVisible;
        update.PropertyChanged += OnLocalAlertUpdateChanged;
        LocalAlerts.Attach(coordinator);
        coordinator.SetDisplays(Hardware.Displays);
        PublishLocalAlertUpdate();
        PublishLocalAlertSubscription();
        PublishLocalAlertDisplayWork();
    }

    /// <summary>The gate input of a local alert: the desktop as read, with the game, update, modal and assistant state of this view model.</summary>
    public AlertGateInput LocalAlertGate(DesktopSafetySnapshot desktop, bool foregroundWatched) => new(
        desktop, _localAlertGameActive, _localAlertUpdate is { } update && IsLocalAlertUpdateBusy(update),
        IsLocalAlertUpdateVisible, foregroundWatched)
    { AssistantConfirmOpen = _localAlertAssistantConfirm };
}
