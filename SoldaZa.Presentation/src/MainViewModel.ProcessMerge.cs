/*
 * Merges each process snapshot into the observable Processes table and computes per-instance CPU,
 * I/O, network and GPU figures from baselines kept since the previous snapshot, then replaces
 * those baselines. While game detection is open and realtime boost is allowed, each process also
 * goes to the neighbor tracker and the boost engine between their BeginTick calls here and their
 * EndTick calls in UpdateSessionDetection. A change of game binding runs through
 * SynchronizeGameBinding and NotifyBoostGameBinding, which reset dependent state and restart the
 * core-trade experiment in ResetCoreTrade. UpdateCoreTrade then advances that experiment each
 * tick, and the text builders render its state for the Monitor page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Tweaks;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel : ObservableObject, IAssistantAppContext, IAssistantHost, ITweakHost, INetAccelHost, IMonitorHost, IAiChatHost
{
    /// <summary>
    /// Handles one snapshot. A process instance is identified by (Pid, StartTime), so a reused PID
    /// with a new start time counts as a new row with no baselines. Metrics, boost observation and
    /// optimization checks run for every unique incoming process, even while the table is paused.
    /// Baselines are rebuilt at the end, so the order of the steps matters.
    /// </summary>
    private void MergeObservedProcessRows(
        IList<ProcessInfo> incoming,
        bool netMonitorActive,
        ulong netEventsDropped,
        IReadOnlyDictionary<uint, double>? gpuByPid,
        ProcessSnapshotContext snapshot)
    {
        UpdateNetEventsDropped(netMonitorActive, netEventsDropped, snapshot.Ticks);
        var now = snapshot.Filetime;
        var logicalCpus = Environment.ProcessorCount;
        // Maps each CPU set id to its logical core index for the core column; ToDictionary throws
        // if two cores share a CpuSetId.
        var cpuSetsByIndex = Cores.ToDictionary(core => core.CpuSetId, core => core.LogicalIndex);
        _netMonitorActive = netMonitorActive;
        var snapshotTicks = snapshot.Ticks;
        // Null when there is no previous network sample, either on the first snapshot or after the
        // monitor was off, which zeroes the ticks below; no network rate is computed then.
        double? netElapsedSeconds = _lastNetSampleTicks == 0L
            ? null
            : System.Diagnostics.Stopwatch.GetElapsedTime(_lastNetSampleTicks, snapshotTicks).TotalSeconds;
        // Existing rows keyed by identity; this needs unique identities in Processes, which the
        // seenIdentities check below keeps by never adding a second row for one identity.
        var rowsByIdentity = Processes.ToDictionary(row => (row.Pid, row.StartTime));
        var seenIdentities = new HashSet<(uint, long)>();
        var paused = IsPaused;
        // Detection needs both the gate captured with the snapshot and the current gate, so
        // closing either one stops detection for this tick.
        var detectionActive = snapshot.DetectionGateOpen && GameDetectionGateOpen;
        double? selectedGameGpuPercent = null;
        var boostPreviewActive = BoostPreviewGateOpen;
        // Candidates are rebuilt from scratch, so the boost preview only reflects processes in
        // this snapshot.
        _boostCandidates.Clear();
        // BeginTick must come before the per-process Observe calls below; the matching EndTick
        // calls happen in UpdateSessionDetection under the same two conditions.
        if (detectionActive && CanUseRealtimeBoost)
        {
            _neighbors.BeginTick(
                _verifiedGamePolicy?.Analysis.CpuRivalPercent(logicalCpus),
                _verifiedGamePolicy?.Analysis.MemoryRivalBytes(_totalPhysicalBytes),
                _verifiedGamePolicy?.Analysis);
            _boostEngine.BeginTick(_cpuLayout);
        }
        var selectedGame = _gameDetector.Selection;
        // image names of enabled rules
        var ruleReservedNames = Rules
            .Where(rule => rule.Enabled && rule.MatchName.Length > 0)
            .Select(rule => rule.MatchName)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // On the first fill the rows are added largest working set first. Later snapshots keep
        // input order, because existing rows update in place and only new ones are appended.
        var observationRows = Processes.Count == 0
            ? incoming.OrderByDescending(process => process.WorkingSetBytes).ToList()
            : (IReadOnlyList<ProcessInfo>)incoming;
        foreach (var process in observationRows)
        {
            var identity = (process.Pid, process.StartTime);
            // A repeated identity in the same snapshot is skipped, so the first occurrence wins.
            if (!seenIdentities.Add(identity))
            {
                continue;
            }
            // per-snapshot delta, not since-birth average (short bursts must show)
            var cpuPercent = InstantCpuPercent(process, now);
            var lifetimeCpuPercent = CpuUsage.LifetimeAveragePercent(
                process.CpuTime100Ns,
                process.StartTime,
                now,
                logicalCpus);
            var coreText = FormatCpuSets(process.CpuSetIds, cpuSetsByIndex);
            var totalIoBytes = TotalIoBytes(process);
            // KiB moved since the previous snapshot, not a per-second rate; a counter that went
            // backwards gives 0. Example: baseline 10240 bytes, now 30720, gives 20.0. Stays null
            // for a process with no baseline.
            double? ioDeltaKb = null;
            if (_lastIoBytes is not null && _lastIoBytes.TryGetValue(identity, out var previousIoBytes))
            {
                ioDeltaKb = (totalIoBytes > previousIoBytes
                    ? totalIoBytes - previousIoBytes
                    : 0) / 1024.0;
            }
            double? networkInMegabitsPerSecond = null;
            double? networkOutMegabitsPerSecond = null;
            // A rate needs an active monitor, a known elapsed time and a baseline for this
            // identity; otherwise both directions stay null.
            if (_netMonitorActive && netElapsedSeconds is { } networkElapsedSeconds
                && _lastNetBytes.TryGetValue(identity, out var previousNet))
            {
                networkInMegabitsPerSecond = NetworkThroughputMath.MegabitsPerSecond(
                    previousNet.Recv, process.NetRecvBytes, networkElapsedSeconds);
                networkOutMegabitsPerSecond = NetworkThroughputMath.MegabitsPerSecond(
                    previousNet.Send, process.NetSendBytes, networkElapsedSeconds);
            }
            // GPU usage is looked up by Pid alone, without the start time.
            double? processGpuPercent = gpuByPid is not null
                && gpuByPid.TryGetValue(process.Pid, out var observedGpuPercent)
                ? observedGpuPercent
                : null;
            // The selected game must match on both Pid and StartTime, so a new process reusing the
            // game's PID is not treated as the game.
            var selected = selectedGame is not null && selectedGame.Pid == process.Pid
                && selectedGame.StartTime == process.StartTime;
            if (detectionActive && CanUseRealtimeBoost)
            {
                // Values above long.MaxValue are clamped before the cast so the working set cannot
                // turn negative.
                var eligible = _neighbors.Observe(
                    new NeighborObservation(
                        process.Pid,
                        process.StartTime,
                        process.Name,
                        cpuPercent,
                        (long)Math.Min(process.WorkingSetBytes, long.MaxValue),
                        processGpuPercent),
                    selected);
                // The app's own process joins the preview even when the neighbor tracker did not
                // mark it eligible.
                if (boostPreviewActive && (eligible || SideAppCatalog.IsSelfProcess(process.Name)))
                {
                    _boostCandidates.Add(new BoostCandidate(
                        new BoostTarget(process.Pid, process.StartTime, process.Name),
                        SideAppCatalog.Classify(process.Name),
                        cpuPercent,
                        (long)Math.Min(process.WorkingSetBytes, long.MaxValue),
                        process.CpuSetIds));
                }
                // The boost engine sees every process in this branch and gets the eligibility
                // flag, not only the eligible ones.
                _boostEngine.Observe(
                    process.Pid,
                    process.StartTime,
                    process.Name,
                    process.ImagePath,
                    cpuPercent,
                    (long)Math.Min(process.WorkingSetBytes, long.MaxValue),
                    process.CpuSetIds,
                    eligible);
            }
            // Rule rows are flagged by case-insensitive image-name match against enabled rules
            // with a non-empty name.
            var isRule = ruleReservedNames.Contains(process.Name);
            if (selected)
            {
                selectedGameGpuPercent = processGpuPercent;
                // A true result means the game priority step needs another attempt, and that is
                // written to the monitoring log.
                if (CanUseRealtimeBoost && _boostEngine.ReconcileGamePriority(
                    process.Pid, process.StartTime, process.Priority, DateTime.UtcNow))
                {
                    _boostLog.AppendMonitoring(
                        process.Name,
                        "priority: başarısız veya düşen oyun adımı sınırlı bütçeyle yeniden denenecek");
                }
            }
            IReadOnlyList<ProcessOptimization> rowOptimizations;
            // Reconcile is skipped when nothing has been optimized.
            if (_optimizations.IsEmpty)
            {
                rowOptimizations = Array.Empty<ProcessOptimization>();
            }
            else
            {
                IReadOnlyList<ProcessOptimization>? refuted;
                // Refuted entries are optimizations that no longer hold on the process. Each one
                // is logged, and for the selected game, a kind that maps to a boost step asks the
                // engine to reapply that step.
                rowOptimizations = _optimizations.Reconcile(process, out refuted);
                if (refuted is not null)
                {
                    foreach (var optimization in refuted)
                    {
                        AppendActionLog(
                            process.Name,
                            "Log.ActionDrift",
                            optimization.Label + ": " + optimization.AppliedText);
                        // live game drift recovery
                        if (selected && BoostStepFor(optimization.Kind) is {} driftStep
                            && _boostEngine.RequestGameReapply(driftStep, DateTime.UtcNow))
                        {
                            _boostLog.AppendMonitoring(
                                process.Name,
                                $"drift: {driftStep} yeniden yazılacak");
                        }
                    }
                }
            }
            if (paused)
            {
                continue; // background maintenance continues while the table freezes
            }
            // Updating the existing row in place keeps the same row object, and any binding to it,
            // across snapshots.
            if (rowsByIdentity.TryGetValue(identity, out var existing))
            {
                existing.Update(
                    process,
                    cpuPercent,
                    lifetimeCpuPercent,
                    coreText,
                    ioDeltaKb,
                    isRule,
                    networkInMegabitsPerSecond,
                    networkOutMegabitsPerSecond,
                    processGpuPercent,
                    rowOptimizations);
            }
            else
            {
                Processes.Add(new ProcessRow(
                    process,
                    cpuPercent,
                    lifetimeCpuPercent,
                    coreText,
                    ioDeltaKb,
                    isRule,
                    networkInMegabitsPerSecond,
                    networkOutMegabitsPerSecond,
                    processGpuPercent,
                    rowOptimizations));
            }
        }
        // Optimization state for vanished identities is dropped, even while paused.
        _optimizations.PruneTo(seenIdentities);
        // Walks backwards so RemoveAt does not shift rows not yet checked; the whole loop is
        // skipped while paused, so the frozen table keeps dead rows until it resumes.
        for (var index = Processes.Count - 1; index >= 0 && !paused; index--)
        {
            var row = Processes[index];
            if (!seenIdentities.Contains((row.Pid, row.StartTime)))
            {
                Processes.RemoveAt(index);
            }
        }
        // Baselines are replaced by this snapshot as a whole, so a process that is missing now has
        // no delta next time and gets a null rate instead. A duplicate identity keeps its first
        // entry, as in the loop above.
        var baselineRows = observationRows.DistinctBy(process => (process.Pid, process.StartTime)).ToList();
        // CPU baseline stored in 100-ns units, keyed by identity, for InstantCpuPercent on the
        // next snapshot.
        _lastCpuTimes = baselineRows.ToDictionary(
            process => (process.Pid, process.StartTime),
            process => process.CpuTime100Ns);
        _lastIoBytes = baselineRows.ToDictionary(
            process => (process.Pid, process.StartTime),
            TotalIoBytes);
        // Becomes the denominator start for the next instant CPU share.
        _lastCpuSampleFiletime = now;
        // Network baselines exist only while the monitor runs. Turning it off clears them and
        // zeroes the ticks, so the first snapshot after it is turned back on gives null rates
        // rather than a delta over the gap.
        if (netMonitorActive)
        {
            _lastNetBytes = baselineRows.ToDictionary(
                process => (process.Pid, process.StartTime),
                process => new NetCounterSnapshot(
                    process.NetRecvBytes, process.NetSendBytes,
                    process.NetUdpRecvBytes, process.NetUdpSendBytes));
            _lastNetSampleTicks = snapshotTicks;
        }
        else
        {
            _lastNetBytes?.Clear();
            _lastNetSampleTicks = 0;
        }
        // If the selection was cleared during this tick, no GPU figure is reported for a game.
        if (_gameDetector.Selection is null)
        {
            selectedGameGpuPercent = null;
        }
        UpdateSessionDetection(detectionActive, boostPreviewActive, selectedGameGpuPercent);
        // Counted after stale rows are removed, so only current rows are included.
        OptimizedProcessCount = Processes.Count(row => row.IsOptimized);
        UpdateOverview();
    }

    /// <summary>
    /// Combined UDP receive and send bytes per second since the baseline, with each counter delta
    /// clamped to 0 and a non-positive interval giving 0. Example: receive 1000 to 3000 and send
    /// 500 to 1500 over 2 s gives (2000 + 1000) / 2 = 1500.
    /// </summary>
    private static double UdpBytesPerSecond(
        NetCounterSnapshot previous, ProcessInfo info, double elapsedSeconds)
    {
        if (elapsedSeconds <= 0)
        {
            return 0;
        }
        var recv = info.NetUdpRecvBytes > previous.UdpRecv ? info.NetUdpRecvBytes - previous.UdpRecv : 0UL;
        var send = info.NetUdpSendBytes > previous.UdpSend ? info.NetUdpSendBytes - previous.UdpSend : 0UL;
        return (recv + send) / elapsedSeconds;
    }

    /// <summary>
    /// Ends the detection tick in one of three ways. With the gate closed, everything is suspended
    /// and the Monitor gets no GPU figure or preview. With detection but no realtime boost, only
    /// detection is reported. Otherwise the neighbor and boost ticks are closed and their results
    /// are published and logged.
    /// </summary>
    private void UpdateSessionDetection(
        bool gateOpen,
        bool boostGateOpen,
        double? selectedGameGpuPercent)
    {
        if (!gateOpen)
        {
            _gameDetector.Suspend();
            _neighbors.Suspend();
            Monitor.ApplyDetection(_gameDetector.Snapshot, null);
            Monitor.ApplyNeighbors(_neighbors.Snapshot);
            Monitor.ApplyBoostPreview(null);
            return;
        }
        // BeginTick was not called in this case, so neither EndTick is called; pending watch names
        // are cleared.
        if (!CanUseRealtimeBoost)
        {
            _neighbors.Suspend();
            _pendingWatchedNames = null;
            Monitor.ApplyDetection(_gameDetector.Snapshot, selectedGameGpuPercent);
            Monitor.ApplyNeighbors(_neighbors.Snapshot);
            Monitor.ApplyBoostPreview(null);
            return;
        }
        // The watch list takes the Monitor's current capacity and names before pending names are
        // composed from the neighbors confirmed by EndTick, so that step has to run afterwards.
        _watchList.SetCapacity(Monitor.WatchedNameCapacity);
        _watchList.Synchronize(Monitor.WatchedNames);
        var rivalsChanged = _neighbors.EndTick();
        _pendingWatchedNames = _watchList.ComposePending(_neighbors.ConfirmedNames);
        Monitor.ApplyDetection(_gameDetector.Snapshot, selectedGameGpuPercent);
        Monitor.ApplyNeighbors(_neighbors.Snapshot);
        Monitor.ApplyBoostPreview(boostGateOpen ? BuildBoostPreview() : null);
        // Core trade advances once per detection tick, using the monotonic millisecond clock.
        UpdateCoreTrade(Environment.TickCount64);
        // Batches from the engine are queued rather than applied here.
        var boostTick = _boostEngine.EndTick(_neighbors.Snapshot.Confirmed);
        _pendingBoostBatches.AddRange(boostTick.Batches);
        // Monitoring lines and rival changes are logged only while the engine has a session game;
        // with no confirmed rivals, a placeholder is logged instead of names.
        if (_boostEngine.SessionGame is { } boostGame)
        {
            foreach (var line in boostTick.MonitoringLines)
            {
                _boostLog.AppendMonitoring(boostGame.Name, line);
            }
            if (rivalsChanged)
            {
                var names = string.Join(", ", _neighbors.Snapshot.Confirmed.Select(
                    neighbor => neighbor.Name));
                _boostLog.AppendMonitoring(
                    boostGame.Name,
                    "rivals: " + (names.Length == 0 ? "(yok)" : names));
            }
        }
    }

    /// <summary>
    /// Reconciles the detector's selection with the Monitor's bound target. liveIdentities, when
    /// given, is the identity set of a successful snapshot and is used to drop a bound target that
    /// is no longer running.
    /// </summary>
    private void SynchronizeGameBinding(
        IReadOnlySet<(uint Pid, long StartTime)>? liveIdentities = null)
    {
        var boundTarget = Monitor.GameBinding?.Target;
        // No bound target yet, but a pending binding already equals the detector's selection:
        // leave the detector as it is rather than pushing a null binding over it.
        if (boundTarget is null && _pendingGameBinding is { } pending
            && _gameDetector.Selection == pending)
        {
            return;
        }
        if (boundTarget is not null && liveIdentities is not null
            && !liveIdentities.Contains((boundTarget.Pid, boundTarget.StartTime)))
        {
            // an identity missing from a successful snapshot is stale
            boundTarget = null;
        }
        var bound = boundTarget is null
            ? null
            : new SelectedGame(
                boundTarget.Pid,
                boundTarget.StartTime,
                boundTarget.Name);
        // Synchronize reports a change, and only then is dependent state reset and the binding
        // re-announced.
        if (_gameDetector.Synchronize(bound))
        {
            ResetBoundGameDependents();
        }
    }

    /// <summary>
    /// Clears the neighbor, watch-list and candidate state that belonged to the previous game, then
    /// tells boost and telemetry consumers about the new binding.
    /// </summary>
    private void ResetBoundGameDependents()
    {
        _neighbors.Reset();
        _watchList.Reset();
        _pendingWatchedNames = null;
        _boostCandidates.Clear();
        NotifyBoostGameBinding();
    }

    /// <summary>
    /// Pushes the current game identity to alerts, telemetry, online policy and the basic and GPU
    /// boost sessions. Once the boost engine is armed, it also moves the engine's session to the
    /// new selection, queues any revert it returns, and restarts core trade when the session game
    /// changes.
    /// </summary>
    private void NotifyBoostGameBinding()
    {
        SignalLocalAlertGate();
        if (ActiveGameIdentity is { } gameIdentity)
        {
            GameTelemetry?.Coordinator.SelectGame(gameIdentity.Pid, gameIdentity.StartTime);
        }
        if (_onlineLicenseGateway is not null)
        {
            PublishOnlinePolicy();
            RequestGameContextForBinding();
        }
        // The basic session gets the game only while basic boost is enabled; otherwise it gets
        // null.
        _basicBoostSession.SelectGame(_basicBoostEnabled ? ActiveGameIdentity : null);
        if (IsBoostOn)
        {
            _gpuBoostSession.SelectGame(ActiveGameIdentity);
            if (ReconcileBasicBoostCommand.CanExecute(null))
            {
                ReconcileBasicBoostCommand.Execute(null);
            }
            if (ReconcileGpuSessionCommand.CanExecute(null))
            {
                ReconcileGpuSessionCommand.Execute(null);
            }
        }
        // An unarmed engine holds no session to move, so only the displayed name is refreshed.
        if (!_boostEngine.IsArmed)
        {
            RefreshSessionGameName();
            return;
        }
        var previousGame = _boostEngine.SessionGame;
        var reverted = _boostEngine.OnGameBindingChanged(_gameDetector.Selection);
        if (reverted.HasValue)
        {
            QueueBoostRevert(reverted.Value);
        }
        var currentGame = _boostEngine.SessionGame;
        // True when the Pid differs, including a change to or from no game, or when both exist but
        // the start time differs. Example: pid 100 with start 5 becoming pid 100 with start 9
        // fails the first test and passes the second.
        var gameChanged = previousGame?.Pid != currentGame?.Pid
            || previousGame is not null && currentGame is not null
                && (previousGame.Pid != currentGame.Pid
                    || previousGame.StartTime != currentGame.StartTime);
        // Session start is announced only when a non-null game replaces nothing or a different
        // instance.
        if (currentGame is not null && (previousGame is null
            || previousGame.Pid != currentGame.Pid
                || previousGame.StartTime != currentGame.StartTime))
        {
            SetStatus("Status.BoostSessionStarted", currentGame.Name, currentGame.Pid);
            _boostLog.AppendApply(
                currentGame.Name,
                $"session start | game={currentGame.Name} pid={currentGame.Pid}");
        }
        // Core-trade state and the GPU session follow the new game; ResetCoreTrade with null
        // leaves the interrupt decision unmeasured.
        if (gameChanged)
        {
            ResetCoreTrade(currentGame);
            _gpuBoostSession.SelectGame(
                currentGame is null ? null : (currentGame.Pid, currentGame.StartTime));
            if (ReconcileGpuSessionCommand.CanExecute(null))
            {
                ReconcileGpuSessionCommand.Execute(null);
            }
        }
        UpdateBoostSessionState();
    }

    /// <summary>
    /// Throws away any running interrupt scan and all experiment, frame and display state, then
    /// picks a starting interrupt decision. No game or placement disabled gives Unmeasured and no
    /// experiment. A benchmark case gives an unmeasured plan with no experiment. Without measured
    /// quarantine it gives an unmeasured plan with a non-measuring experiment. Otherwise the
    /// decision is Pending and a background scan starts.
    /// </summary>
    private void ResetCoreTrade(SelectedGame? game)
    {
        // The old scan is cancelled before its token source is disposed, and its task is dropped
        // without being awaited.
        _interruptScan?.Cancel();
        _interruptScan?.Dispose();
        _interruptScan = null;
        _interruptScanTask = null;
        _coreTrade = null;
        _coreTradeDecision = CoreTradeDecision.Inactive;
        _gameAssignedSetIds = Array.Empty<uint>();
        _frameCounters.Reset();
        _frameSample = null;
        CoreTradeText = string.Empty;
        GameFrameRateText = string.Empty;
        GameFrameDetailText = string.Empty;
        if (game is null || !_boostEngine.GamePlacementEnabled)
        {
            _boostEngine.SetInterruptDecision(InterruptCoreDecision.Unmeasured);
            return;
        }
        if (BenchmarkCase is not null)
        {
            var plan = InterruptCorePolicy.EvaluateWithoutMeasurement(
                _cpuLayout,
                BoostPlanPolicy.GameCandidateSetIds(_verifiedGamePolicy),
                _boostEngine.MachineProfile);
            _boostEngine.SetInterruptDecision(plan);
            return;
        }
        if (!_measuredQuarantine)
        {
            var plan = InterruptCorePolicy.EvaluateWithoutMeasurement(
                _cpuLayout,
                BoostPlanPolicy.GameCandidateSetIds(_verifiedGamePolicy),
                _boostEngine.MachineProfile);
            _boostEngine.SetInterruptDecision(plan);
            _coreTrade = new CoreTradeExperiment(false);
            return;
        }
        // Pending until HarvestInterruptScan in UpdateCoreTrade collects the scan result.
        _boostEngine.SetInterruptDecision(InterruptCoreDecision.Pending);
        _coreTrade = new CoreTradeExperiment(true);
        _interruptScan = new CancellationTokenSource();
        _interruptScanTask = _interruptLoadSampler.ScanAsync(_interruptScan.Token);
    }

    /// <summary>
    /// Advances the core-trade experiment one step and applies any release or reclaim of the
    /// interrupt core to the game's CPU sets. If the engine refuses, the experiment is marked
    /// abandoned and the log says why.
    /// </summary>
    private void UpdateCoreTrade(long nowMilliseconds)
    {
        if (!_boostEngine.GamePlacementEnabled)
        {
            return;
        }
        // The scan result is collected before the early exits, so a finished scan is picked up
        // even while no experiment or session game exists.
        HarvestInterruptScan();
        if (_coreTrade is null || _boostEngine.SessionGame is not { } game)
        {
            return;
        }
        var frames = _frameSample;
        // A quarantine counts only when the interrupt core is quarantined and the game already
        // has CPU sets assigned.
        var hasQuarantine = _boostEngine.Interrupt.IsQuarantined
            && _gameAssignedSetIds.Count > 0;
        // Mean and peak load across the game's assigned CPU sets, taken from the latest
        // per-processor usage sample.
        var assignedMeanLoad = CoreTradeExperiment.MeanAssignedCoreLoad(
            _cpuLayout, _gameAssignedSetIds, _latestProcessorUsages);
        var assignedMaxLoad = CoreTradeExperiment.MaxAssignedCoreLoad(
            _cpuLayout, _gameAssignedSetIds, _latestProcessorUsages);
        var decision = _coreTrade.Tick(
            nowMilliseconds,
            hasQuarantine: hasQuarantine,
            assignedLoadPercent: assignedMeanLoad,
            peakAssignedCoreLoadPercent: assignedMaxLoad,
            sample: frames);
        _coreTradeDecision = decision;
        CoreTradeText = BuildCoreTradeText(decision, _boostEngine.Interrupt);
        // No action means nothing to apply; the updated text is already set.
        if (decision.Action == CoreTradeAction.None)
        {
            return;
        }
        if (_boostEngine.ReviseGameCpuSets(decision.IsCoreReleased))
        {
            _boostLog.AppendMonitoring(
                game.Name,
                decision.Action == CoreTradeAction.Release
                    ? "core trade: releasing the interrupt core to the game"
                    : "core trade: taking the interrupt core back from the game");
        }
        else
        {
            // The experiment is told the real released state so its decision matches what the
            // engine holds; latched sessions and an exhausted revision budget are logged
            // differently.
            _coreTradeDecision = _coreTrade.AbandonUnapplied(
                _boostEngine.IsInterruptCoreReleased);
            CoreTradeText = BuildCoreTradeText(_coreTradeDecision, _boostEngine.Interrupt);
            _boostLog.AppendMonitoring(
                game.Name,
                _boostEngine.IsCapacityLatched || _boostEngine.IsEntitlementLatched
                    ? "core trade: abandoned, session is latched"
                    : "core trade: abandoned, revision budget exhausted");
        }
    }

    /// <summary>
    /// Joins a quarantine status part and an experiment-state part with " · ", or returns the
    /// quarantine part alone when the state adds nothing.
    /// </summary>
    private static string BuildCoreTradeText(
        CoreTradeDecision decision, InterruptCoreDecision interrupt)
    {
        // Pending shows scanning and Declined shows its reason. Other statuses show the released
        // core, or the quarantined core with its measured load to one decimal in the UI culture
        // (42.76 gives 42.8), or without a load when it was not measured.
        var quarantine = interrupt.Status switch
        {
            InterruptQuarantineStatus.Pending =>
                Loc.Instance["Monitor.Boost.CoreTrade.Scanning"],
            InterruptQuarantineStatus.Declined => Loc.Instance.Format(
                "Monitor.Boost.CoreTrade.DeclinedFormat",
                Loc.Instance[interrupt.Decline switch
                {
                    InterruptQuarantineDecline.NotHot =>
                        "Monitor.Boost.CoreTrade.Decline.NotHot",
                    InterruptQuarantineDecline.TooFewCores =>
                        "Monitor.Boost.CoreTrade.Decline.TooFewCores",
                    InterruptQuarantineDecline.FrequencyFavored =>
                        "Monitor.Boost.CoreTrade.Decline.FrequencyFavored",
                    _ => "Monitor.Boost.CoreTrade.Decline.Unmeasured",
                }]),
            _ => decision.IsCoreReleased
                ? Loc.Instance.Format(
                    "Monitor.Boost.CoreTrade.ReleasedFormat", interrupt.CoreIndex)
                : interrupt.Origin == InterruptQuarantineOrigin.Measured
                  && interrupt.LoadPercent is { } loadPercent
                    ? Loc.Instance.Format(
                        "Monitor.Boost.CoreTrade.QuarantinedFormat",
                        interrupt.CoreIndex,
                        loadPercent.ToString(
                            "F1", Loc.Instance.Culture))
                    : Loc.Instance.Format(
                        "Monitor.Boost.CoreTrade.QuarantinedDefaultFormat",
                        interrupt.CoreIndex),
        };
        var trade = decision.State switch
        {
            CoreTradeState.MeasuringQuarantined =>
                Loc.Instance["Monitor.Boost.CoreTrade.ArmQuarantined"],
            CoreTradeState.MeasuringReleased =>
                Loc.Instance["Monitor.Boost.CoreTrade.ArmReleased"],
            CoreTradeState.Locked =>
                BuildCoreTradeOutcomeText(decision),
            _ => string.Empty,
        };
        return trade.Length == 0 ? quarantine : quarantine + " · " + trade;
    }

    /// <summary>
    /// Maps the locked outcome to a verdict; average frame rates for both arms are appended only
    /// when both can be formatted.
    /// </summary>
    private static string BuildCoreTradeOutcomeText(CoreTradeDecision decision)
    {
        var loc = Loc.Instance;
        var verdict = loc[decision.Outcome switch
        {
            CoreTradeOutcome.QuarantineWonOnFrameRate =>
                "Monitor.Boost.CoreTrade.WonQuarantine",
            CoreTradeOutcome.ReleaseWonOnFrameRate =>
                "Monitor.Boost.CoreTrade.WonRelease",
            CoreTradeOutcome.ReleasedWithoutFrameRate =>
                "Monitor.Boost.CoreTrade.NoFrameRate",
            CoreTradeOutcome.ReleasedOnLoadWithoutExperiment =>
                "Monitor.Boost.CoreTrade.ReleasedOnLoad",
            CoreTradeOutcome.NotAppliedByEngine =>
                "Monitor.Boost.CoreTrade.NotApplied",
            _ => "Monitor.Boost.CoreTrade.NoSaturation",
        }];
        var quarantinedFps = FrameRateMath.Format(decision.Quarantined.AverageFps);
        var releasedFps = FrameRateMath.Format(decision.Released.AverageFps);
        return quarantinedFps is null || releasedFps is null
            ? verdict
            : verdict + " (" + loc.Format(
                "Monitor.Boost.CoreTrade.ArmsFormat", quarantinedFps, releasedFps) + ")";
    }

    /// <summary>Something needs the game detector: boost, recording, or game telemetry discovery.</summary>
    public bool HasGameDetectionConsumer => IsBoostOn || Monitor.IsEnabled
        || GameTelemetry?.Coordinator.WantsDiscovery == true;

    /// <summary>Detection runs for a consumer, or while the Monitoring page shows it.</summary>
    internal bool GameDetectionGateOpen => HasGameDetectionConsumer || MonitoringPageGateOpen;

    /// <summary>CPU share since the previous snapshot of the same process instance; null without one.</summary>
    private double? InstantCpuPercent(ProcessInfo process, long now)
        => _lastCpuTimes is not null && _lastCpuTimes.TryGetValue((process.Pid, process.StartTime), out var previous)
            ? CpuUsage.InstantPercent(process.CpuTime100Ns - previous, now - _lastCpuSampleFiletime, Environment.ProcessorCount)
            : null;
}
