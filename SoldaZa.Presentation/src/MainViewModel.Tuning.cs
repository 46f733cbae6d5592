using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel
{
    /// <summary>
    /// Adopt interrupt-affinity advice from a finished interrupt scan. A scan that
    /// failed counts as no samples; without a game session the result is dropped.
    /// </summary>
    private void HarvestInterruptScan()
    {
        // Only a finished scan is consumed; one still running is looked at again on a later call.
        var scan = _interruptScanTask;
        if (scan is null || !scan.IsCompleted)
        {
            return;
        }

        // The task and its scan source are released before the session check, so a scan that lands
        // with no game session is still cleared and never adopted later.
        _interruptScanTask = null;
        _interruptScan?.Dispose();
        _interruptScan = null;

        if (_boostEngine.SessionGame is null)
        {
            return;
        }

        // A faulted or cancelled scan is treated as an empty sample list rather than rethrown, so
        // adoption still runs with no interrupt load data.
        var samples = scan.Status == TaskStatus.RanToCompletion
            ? scan.Result
            : (IReadOnlyList<InterruptLoadSample>)Array.Empty<InterruptLoadSample>();
        // One machine snapshot for this adoption.
        var profile = _boostEngine.MachineProfile;
        // The candidate sets come from the verified game policy and the profile from the snapshot
        // read just above, so both inputs reflect the same moment.
        _boostEngine.SetInterruptDecision(InterruptCorePolicy.Evaluate(
            _cpuLayout,
            samples,
            BoostPlanPolicy.GameCandidateSetIds(_verifiedGamePolicy),
            profile));
    }

    /// <summary>
    /// Seed the machine snapshot from a previous run's stored calibration, which also
    /// settles calibration for this session. Nothing stored leaves everything as is.
    /// </summary>
    private void SeedMachineProfileFromDisk()
    {
        var snapshot = _cpuProfileStore.Load(_cpuLayout);
        if (snapshot is null)
        {
            return;
        }

        // A stored calibration counts as settled, so UpdateCpuCalibration never starts a fresh run
        // in this session.
        _cpuCalibrationSettled = true;
        PublishMachineProfile(snapshot);
    }

    /// <summary>
    /// Adopt one calibration: keep a copy of its readings, stale the online projection,
    /// publish the machine profile to the engine and the monitor, and re-publish the
    /// online policy when the license gateway is present. Called from the harvest and
    /// from the disk seed.
    /// </summary>
    private void PublishMachineProfile(CpuCalibration calibration)
    {
        // The readings are copied into new arrays, so later changes to the caller's collections
        // cannot alter the kept calibration.
        _rawCpuCalibration = new CpuCalibration(
            calibration.Frequencies.ToArray(),
            calibration.CacheSizes.ToArray());
        // Bumping the revision marks any online projection built from the previous calibration as
        // stale; unchecked lets it wrap instead of throwing at the maximum.
        _onlinePreferencesRevision = unchecked(_onlinePreferencesRevision + 1);
        var profile = CpuMachineProfile.Unmeasured;
        // The engine and the monitor receive the same profile instance, so both work from one
        // snapshot.
        _boostEngine.SetMachineProfile(profile);
        Monitor.ApplyMachineProfile(profile);
        if (_onlineLicenseGateway is not null)
        {
            PublishOnlinePolicy();
        }
    }

    /// <summary>
    /// Start, poll and cancel the one-shot CPU calibration. It starts only once and only
    /// while the gate is open; a run whose gate closes is cancelled.
    /// </summary>
    private void UpdateCpuCalibration()
    {
        // A null task means no run is in progress; a non-null one is either still running or
        // waiting to be harvested.
        var calibrationTask = _cpuCalibrationTask;
        if (calibrationTask is null)
        {
            if (!_cpuCalibrationSettled && IsCpuCalibrationGateOpen)
            {
                // The cancel flag is reset before a new run, so a cancellation left over from an
                // earlier run cannot discard this one's result.
                _cpuCalibrationCancelled = false;
                _cpuCalibration = new CancellationTokenSource();
                _cpuCalibrationTask = _cpuCalibrationSampler.CalibrateAsync(
                    _cpuLayout,
                    _cpuCalibration.Token);
            }

            return;
        }

        if (!calibrationTask.IsCompleted)
        {
            if (IsCpuCalibrationGateOpen)
            {
                CoreTradeText = Loc.Instance["Monitor.Boost.CoreTrade.Calibrating"];
                return;
            }

            // The gate closed mid-run: cancel without settling, so a later open gate
            // may start it again.
            _cpuCalibrationCancelled = true;
            // Cancel only signals the token; the task is harvested on a later call once it
            // completes, and the flag set above keeps it from settling.
            _cpuCalibration?.Cancel();
            return;
        }

        // A completed task is harvested whether it succeeded, faulted or was cancelled.
        HarvestCpuCalibration(calibrationTask);
    }

    /// <summary>
    /// True while the calibration may run: no benchmark case, a known CPU layout, the
    /// shell in the foreground, no armed boost, no GPU calibration running and no
    /// active game.
    /// </summary>
    private bool IsCpuCalibrationGateOpen =>
        !BenchmarkCase.HasValue &&
        !_cpuLayout.IsEmpty &&
        IsForeground &&
        !_boostEngine.IsArmed &&
        !_gpuCalibrationCommandRunning &&
        (_gpuCalibrationState is null || !GpuCalibrationDisplay.IsRunning(_gpuCalibrationState)) &&
        ActiveGameIdentity is null;

    private void HarvestCpuCalibration(Task<CpuCalibration> calibration)
    {
        // The flag is read and cleared before the early return, so the next run starts with it
        // false.
        bool cancelled = _cpuCalibrationCancelled;
        _cpuCalibrationCancelled = false;
        _cpuCalibrationTask = null;
        // The token source is disposed only after its task completed, so the sampler no longer
        // observes it.
        _cpuCalibration?.Dispose();
        _cpuCalibration = null;
        CoreTradeText = string.Empty;
        if (cancelled)
        {
            return;
        }

        // Any run that was not cancelled by a closing gate settles calibration, including a
        // faulted one; a failed run is not retried in this session.
        _cpuCalibrationSettled = true;
        if (calibration.Status != TaskStatus.RanToCompletion)
        {
            return;
        }

        // Persist first, then publish the same result as the machine snapshot.
        _cpuProfileStore.Save(_cpuLayout, calibration.Result);
        PublishMachineProfile(calibration.Result);
    }

    /// <summary>
    /// Flush queued Boost batches to the Service and journal what they changed.
    /// Pending cleanup is noted however the flush ends.
    /// </summary>
    private async Task FlushBoostPlanAsync()
    {
        try
        {
            await FlushBoostPlanCoreAsync().ConfigureAwait(true);
        }
        finally
        {
            // Runs after success, failure or an exception from the core flush.
            NotePendingCleanup();
        }
    }

    private async Task FlushBoostPlanCoreAsync()
    {
        // An armed boost with monitoring off takes over the monitoring suppression;
        // the persisted restore flag is cleared.
        if (_restoreMonitoringOffAfterBoost && _boostEngine.IsArmed && Monitor.HasState &&
            !Monitor.IsEnabled && !Monitor.IsWorking)
        {
            _monitoringSuppressedDuringBoost = true;
            _restoreMonitoringOffAfterBoost = false;
            PersistRestoreMonitoringFlag(false);
        }

        // Pending reverts are flushed before any new batch is sent.
        await FlushProBoostRevertsAsync(CancellationToken.None).ConfigureAwait(true);

        WriteBoostThermalLine();

        // Without realtime boost the backlog is discarded rather than kept for later.
        if (!CanUseRealtimeBoost)
        {
            _pendingBoostBatches.Clear();
        }

        if (_pendingBoostBatches.Count == 0)
        {
            return;
        }

        // Take the whole backlog; each batch is its own Service call.
        var batches = _pendingBoostBatches.ToArray();
        _pendingBoostBatches.Clear();
        // The latch states are captured up front so the status below reports only a latch that
        // this flush turned on.
        bool capacityLatchedBefore = _boostEngine.IsCapacityLatched;
        bool entitlementLatchedBefore = _boostEngine.IsEntitlementLatched;
        var appliedTotal = 0;
        var failedTotal = 0;
        string? failureText = null;

        foreach (var batch in batches)
        {
            // The entitlement can change mid-flush, so it is checked per batch.
            if (!CanUseRealtimeBoost)
            {
                break;
            }

            // The game revision is taken before the call so a reply can be matched to the game it
            // was issued for.
            var issuedDuringGameRevision = CurrentGameAccessRevision;
            using var proFlushCts = CancellationTokenSource.CreateLinkedTokenSource(_proWorkCts.Token);
            // Each Service call is limited to 5 seconds and is also cancelled by the shared work
            // token.
            proFlushCts.CancelAfter(TimeSpan.FromSeconds(5));
            BoostBatchOutcome engineResult;
            try
            {
                var response = await _client.ApplyBoostPlanAsync(
                        batch.Sentinel.Pid,
                        batch.Sentinel.StartTime,
                        batch.Actions,
                        ParseEntitlement(),
                        proFlushCts.Token)
                    .ConfigureAwait(true);

                // A response that arrives after the entitlement was lost or the game
                // changed is not recorded.
                if (!CanUseRealtimeBoost || issuedDuringGameRevision != CurrentGameAccessRevision)
                {
                    // A stale reply stops the whole flush; this and the remaining batches are
                    // neither recorded nor dropped in the engine.
                    break;
                }

                engineResult = _boostEngine.OnBatchResult(
                    batch,
                    response,
                    requestError: null,
                    nowUtc: DateTime.UtcNow);
            }
            catch (SoldaZa.IpcClient.SoldaZaServiceException ex)
            {
                if (!CanUseRealtimeBoost || issuedDuringGameRevision != CurrentGameAccessRevision)
                {
                    break;
                }

                engineResult = _boostEngine.OnBatchResult(
                    batch,
                    result: null,
                    requestError: ex.Code,
                    nowUtc: DateTime.UtcNow,
                    requestDetail: ex.Detail);
                // Only the first failure's text is kept for the status.
                failureText ??= ex.Code.ToString();
            }
            catch (OperationCanceledException)
            {
                // Cancelled: drop this batch and the rest of the queue.
                _boostEngine.OnBatchDropped(batch);
                break;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // No response: drop the batch and go on with the next one.
                _boostEngine.OnBatchDropped(batch);
                failureText ??= ex.Message;
                continue;
            }

            appliedTotal += engineResult.AppliedCount;
            failedTotal += engineResult.FailedCount;
            UpdateBoostSessionState();
            RecordBoostPlanSteps(engineResult.AppliedSteps);

            foreach (var line in engineResult.ApplyLines)
            {
                _boostLog.AppendApply(batch.Sentinel.Name, line);
            }

            foreach (var line in engineResult.MonitoringLines)
            {
                _boostLog.AppendMonitoring(batch.Sentinel.Name, line);
            }

            // The engine changed a game profile; persist it and refresh the known-game list.
            if (engineResult.ProfileChanged)
            {
                _boostProfileStore.Save(_boostEngine.Profiles);
                _knownBoostGames.Update(_boostEngine.Profiles);
            }
        }

        if (appliedTotal > 0)
        {
            // The status and action log name the first batch's game even when several batches were
            // applied.
            var name = batches[0].Sentinel.Name;
            SetStatus("Status.BoostPlanApplied", name, appliedTotal);
            AppendActionLog(name, "Log.ActionBoostPlan", appliedTotal.ToString(), null);
        }
        // Status priority: capacity latch, then entitlement latch, then partial result, then
        // failure; only the first matching one is shown.
        if (!capacityLatchedBefore && _boostEngine.IsCapacityLatched)
        {
            SetStatus("Status.BoostCapacityFull");
        }
        else if (!entitlementLatchedBefore && _boostEngine.IsEntitlementLatched)
        {
            SetStatus("Status.BoostLeaseSuspended", failureText ?? string.Empty);
        }
        else if (appliedTotal > 0 && failedTotal > 0)
        {
            SetStatus("Status.BoostPlanPartial", appliedTotal, failedTotal);
        }
        else if (appliedTotal == 0 && (failedTotal > 0 || failureText is not null))
        {
            // With no applied steps, the first error text is preferred over the failed count.
            SetStatus("Status.BoostPlanFailed", failureText ?? failedTotal.ToString());
        }
    }

    /// <summary>
    /// Record each applied boost step in the optimization ledger with its previous value
    /// as the revert point.
    /// </summary>
    private void RecordBoostPlanSteps(IReadOnlyList<AppliedBoostStep> steps)
    {
        // Each entry pairs the requested step with the Service's result, which holds the value
        // before the change.
        foreach (var (step, result) in steps)
        {
            var pid = step.Target.Pid;
            var startTime = step.Target.StartTime;
            switch (step.Kind)
            {
                case BoostStepKind.Priority:
                    _optimizations.RecordPriority(
                        pid, startTime, OptimizationSource.BoostPlan,
                        ProcessValueText.PriorityText(result.PreviousPriority), step.Priority);
                    break;
                case BoostStepKind.CpuSets:
                    _optimizations.RecordCpuSets(
                        pid, startTime, OptimizationSource.BoostPlan,
                        result.PreviousCpuSets is { } previousSets ? FormatCpuSets(previousSets.CpuSetIds) : null,
                        step.CpuSetIds,
                        FormatCpuSets(step.CpuSetIds));
                    // CPU Sets placed on the session game are remembered as its assigned sets.
                    if (_boostEngine.SessionGame is { } placed && placed.Pid == pid && placed.StartTime == startTime)
                    {
                        _gameAssignedSetIds = step.CpuSetIds;
                    }
                    break;
                case BoostStepKind.EfficiencyOn:
                    _optimizations.RecordEfficiency(
                        pid, startTime, OptimizationSource.BoostPlan,
                        ProcessValueText.EfficiencyText(result.PreviousEfficiencyMode),
                        ProcessValueText.EfficiencyText(EfficiencyMode.On));
                    // The efficiency step also sets Normal priority; it is journaled when
                    // the Service reported a previous priority.
                    if (result.PreviousPriority != PriorityClass.Unspecified)
                    {
                        _optimizations.RecordPriority(
                            pid, startTime, OptimizationSource.BoostPlan,
                            ProcessValueText.PriorityText(result.PreviousPriority),
                            PriorityClass.Normal);
                    }

                    break;
                case BoostStepKind.GpuPriority:
                    _optimizations.RecordGpuPriority(
                        pid, startTime, OptimizationSource.BoostPlan,
                        ProcessValueText.GpuPriorityText(result.PreviousGpuPriority), step.GpuPriority);
                    break;
                case BoostStepKind.Affinity:
                    _optimizations.RecordAffinity(
                        pid, startTime, OptimizationSource.BoostPlan,
                        FormatAffinityMask(result.PreviousAffinityMask),
                        FormatAffinityMask(step.AffinityMask),
                        step.AffinityMask);
                    break;
            }
        }
    }

    /// <summary>
    /// Optimization kinds with no boost step, efficiency included, map to null.
    /// </summary>
    private static BoostStepKind? BoostStepFor(OptimizationKind kind) => kind switch
    {
        OptimizationKind.Priority => BoostStepKind.Priority,
        OptimizationKind.CpuSets => BoostStepKind.CpuSets,
        OptimizationKind.Affinity => BoostStepKind.Affinity,
        OptimizationKind.GpuPriority => BoostStepKind.GpuPriority,
        _ => null
    };

    /// <summary>
    /// Stamp the session game's temperatures onto its log. Dev builds only; skipped
    /// without an active session, with stale telemetry or without any reading.
    /// </summary>
    private void WriteBoostThermalLine()
    {
        // Telemetry marked stale is not written to the log, so held readings never appear as
        // current temperatures.
        if (!DevMode.IsDevBuild ||
            !_boostEngine.HasActiveSession ||
            _boostEngine.SessionGame is not { } game ||
            IsTelemetryStale)
        {
            return;
        }

        int? cpu = Temperatures.Cpu?.CurrentCelsius;
        int? gpu = Temperatures.Gpu?.CurrentCelsius;
        // A line is written when at least one reading exists; a missing side is shown as "-".
        if (cpu is null && gpu is null)
        {
            return;
        }

        _boostLog.AppendMonitoring(
            game.Name,
            FormattableString.Invariant($"temp: cpu={cpu?.ToString() ?? "-"}C gpu={gpu?.ToString() ?? "-"}C"));
    }

    /// <summary>Validation-only: the exact plan the live apply path would submit.</summary>
    private BoostPlan BuildBoostPreview()
    {
        var selection = _gameDetector.Selection;
        BoostTarget? foregroundTarget = selection is null
            ? null
            : new BoostTarget(selection.Pid, selection.StartTime, selection.Name);
        // The preview admits every confirmed neighbor with its confirmed category.
        var confirmed = new Dictionary<string, SideAppCategory>(StringComparer.OrdinalIgnoreCase);
        foreach (var neighbor in _neighbors.Snapshot.Confirmed)
        {
            confirmed[neighbor.Name] = neighbor.Category;
        }

        // Candidates without a confirmed neighbor are left out, and each kept candidate takes its
        // confirmed category.
        var validationCandidates = _boostCandidates
            .Where(candidate => confirmed.ContainsKey(candidate.Target.Name))
            .Select(candidate => candidate with { Category = confirmed[candidate.Target.Name] })
            .ToArray();
        return BoostBenchmarkPolicy.Restrict(
            BoostPlanPolicy.Build(new BoostPlanInputs(
                _cpuLayout,
                foregroundTarget,
                GameBoostMode.FullBoost,
                validationCandidates)
            {
                Policy = _verifiedGamePolicy,
                GamePlacementEnabled = _boostEngine.GamePlacementEnabled,
                Profile = _boostEngine.MachineProfile
            }),
            foregroundTarget,
            BenchmarkCase);
    }
}
