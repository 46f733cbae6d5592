/*
 * Reads and changes the selected process's scheduling and power state through the IPC client, and
 * formats monitoring text for the view. Each write command copies SelectedProcess, sets IsBusy,
 * connects, and calls _client with the process's Pid, StartTime and ParseEntitlement(). On success
 * it records the change in _optimizations, sets a status line and appends an action log; on
 * failure it sets an error status; it clears IsBusy in finally. LoadSelectedStateAsync copies
 * service state into the Read* and Selected* properties while _isSyncingSelectedState is set,
 * which AutoApply checks. AutoApply reloads that state once an async command's task ends.
 */
using System.Collections;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Tweaks;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel : ObservableObject, IAssistantAppContext, IAssistantHost, ITweakHost, INetAccelHost, IMonitorHost, IAiChatHost
{
    /// <summary>
    /// Builds the frame-rate detail line from up to two " · "-joined parts: a window part and a
    /// stall part. For example, a null window and 3 gaps give only the stall text, and a valid
    /// window, a formattable low FPS, a 0 threshold and 0 gaps give only the window part holding
    /// the low text.
    /// </summary>
    internal static string BuildFrameDetailText(
        double onePercentLowFps,
        uint stutterCount,
        double stutterThresholdMs,
        ulong measurementGaps,
        uint windowMilliseconds)
    {
        // Capacity 2 because at most the window part and the stall part are added.
        var parts = new List<string>(2);
        var window = FrameRateMath.FormatWindowSeconds(windowMilliseconds);
        // When the window can't be formatted, the low-FPS and stutter values are dropped even if
        // they are valid.
        if (window is not null)
        {
            var windowParts = new List<string>(2);
            var low = FrameRateMath.Format(onePercentLowFps);
            if (low is not null)
            {
                windowParts.Add(Loc.Instance.Format("Monitor.Boost.FrameRate.LowFormat", low));
            }

            // A threshold of zero or less leaves out the stutter text whatever stutterCount is;
            // the threshold is shown with two decimals in the UI culture, so 16.6667 prints as
            // 16.67.
            if (stutterThresholdMs > 0.0)
            {
                windowParts.Add(Loc.Instance.Format(
                    "Monitor.Boost.FrameRate.StutterFormat",
                    stutterCount,
                    stutterThresholdMs.ToString("0.00", Loc.Instance.Culture)));
            }

            // Skipped when neither inner value was added, so no window label appears with nothing
            // after it.
            if (windowParts.Count > 0)
            {
                parts.Add(Loc.Instance.Format(
                    "Monitor.Boost.FrameRate.WindowFormat",
                    window,
                    string.Join(" · ", windowParts)));
            }
        }

        // The stall count is reported whether or not the window part exists.
        if (measurementGaps > 0)
        {
            parts.Add(Loc.Instance.Format("Monitor.Boost.FrameRate.StallFormat", measurementGaps));
        }

        // Returns an empty string when no part qualified.
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Pushes the latest per-core readings into whichever tiles the CPU busyness card already
    /// built.
    /// </summary>
    private void UpdateCoreUsageTiles()
    {
        // Only pairs that exist on both sides get a reading: with 8 tiles and 6 readings, tiles 0
        // to 5 are updated and tiles 6 and 7 fall to the next loop.
        var readings = Math.Min(CoreUsages.Count, _latestProcessorUsages.Count);
        for (var index = 0; index < readings; index++)
        {
            CoreUsages[index].Update(_latestProcessorUsages[index]);
        }

        for (var index = readings; index < CoreUsages.Count; index++)
        {
            // Tiles with no matching reading get null rather than keeping a stale value.
            CoreUsages[index].Update(null);
        }

        // Temperatures run over their own array length, so a tile past the end of
        // _wireCoreTemperatures gets null while its usage may still be set.
        for (var index = 0; index < CoreUsages.Count; index++)
        {
            CoreUsages[index].UpdateTemperature(index < _wireCoreTemperatures.Length ? _wireCoreTemperatures[index] : null);
        }
    }

    /// <summary>
    /// Right-aligns the buffer in an array of TimelineSampleCount values, leaving the leading slots
    /// at 0. With a count of 60 and 10 buffered samples, copying starts at index 50. The buffer
    /// must not hold more than TimelineSampleCount values, or CopyTo throws.
    /// </summary>
    private static double[] PadToWindow(List<double> buffer)
    {
        var values = new double[TimelineSampleCount];
        buffer.CopyTo(values, TimelineSampleCount - buffer.Count);
        return values;
    }

    private string FormatCpuSets(IEnumerable<uint> cpuSetIds)
    {
        // Maps each core's CPU set id to its logical index; ToDictionary throws if two cores share
        // a CpuSetId.
        return FormatCpuSets(
            cpuSetIds,
            Cores.ToDictionary(core => core.CpuSetId, core => core.LogicalIndex));
    }

    private static string FormatCpuSets(IEnumerable<uint> cpuSetIds, Dictionary<uint, uint> coreIndexBySetId)
    {
        // Known ids print as logical indices and unknown ids as "#id": ids {256, 999} with 256
        // mapped to 0 give "0,#999".
        var parts = cpuSetIds
            .Select(id => coreIndexBySetId.TryGetValue(id, out var index) ? index.ToString() : $"#{id}")
            .ToList();
        // An empty id list prints a dash instead of an empty string.
        return parts.Count == 0 ? "—" : string.Join(",", parts);
    }

    /// <summary>
    /// Adds the read, write and other I/O byte counts and stops at ulong.MaxValue instead of
    /// wrapping around.
    /// </summary>
    private static ulong TotalIoBytes(ProcessInfo info)
    {
        var total = info.IoReadBytes;
        // Each check compares against MaxValue minus the addend before adding: a read count of
        // MaxValue − 5 plus a write count of 10 gives MaxValue.
        total = total > ulong.MaxValue - info.IoWriteBytes ? ulong.MaxValue : total + info.IoWriteBytes;
        return total > ulong.MaxValue - info.IoOtherBytes ? ulong.MaxValue : total + info.IoOtherBytes;
    }

    /// <summary>
    /// Runs a command only outside a state sync and only when it can execute. The sync check keeps
    /// values that LoadSelectedStateAsync copies into the selection properties from being sent back
    /// to the service as writes.
    /// </summary>
    private void AutoApply(IRelayCommand command)
    {
        if (_isSyncingSelectedState || !command.CanExecute(null))
        {
            return;
        }

        command.Execute(null);
        // Only async relay commands expose ExecutionTask; for those, the state is read again once
        // the write finishes, so the view shows what the service applied. The task is discarded on
        // purpose.
        if (command is IAsyncRelayCommand { ExecutionTask: { } executionTask })
        {
            _ = ResyncSelectedStateAsync(executionTask);
        }
    }

    /// <summary>
    /// Waits for a write and then reloads the selected process's state.
    /// </summary>
    private async Task ResyncSelectedStateAsync(Task write)
    {
        try
        {
            // ConfigureAwait(true) resumes on the captured context before the reload touches
            // view-model properties.
            await write.ConfigureAwait(true);
        }
        catch (Exception)
        {
        }

        // The write's finally has already cleared IsBusy, so LoadSelectedStateAsync passes its own
        // busy check.
        if (LoadSelectedStateCommand.CanExecute(null))
        {
            LoadSelectedStateCommand.Execute(null);
        }
    }

    /// <summary>
    /// Makes every listed command re-query its CanExecute, whose checks here depend on
    /// SelectedProcess and IsBusy. A command left out of this array keeps its old enabled state
    /// until something else notifies it.
    /// </summary>
    private void NotifyActionCommandsCanExecute()
    {
        foreach (var command in new IRelayCommand[]
                 {
                     SetPriorityCommand,
                     SetCpuSetsCommand,
                     SetAffinityCommand,
                     SetIoPriorityCommand,
                     SetMemoryPriorityCommand,
                     SetEfficiencyModeCommand,
                     SetGpuPriorityCommand,
                     TrimMemoryCommand,
                     RequestTerminateCommand,
                     TerminateProcessCommand,
                     RevealInExplorerCommand,
                     CopyProcessNameCommand,
                     CopyProcessPidCommand,
                     CopyProcessPathCommand,
                     CopyProcessSummaryCommand,
                     ApplyGpuPreferenceCommand,
                     CloseProcessWindowsCommand,
                     BoostProcessCommand,
                     SetPreventSleepCommand,
                     RequestPerformanceModeCommand,
                     SetPerformanceModeCommand,
                     SetBoostModeCommand,
                     LoadPowerProfilesCommand,
                     RequestPowerProfileCommand,
                     ApplyPowerProfileCommand,
                     LoadWatcherStateCommand,
                     RequestRestartCommand,
                     RestartProcessCommand,
                     RequestRestartElevatedCommand,
                     RestartProcessElevatedCommand,
                     NewRuleFromSelectedCommand,
                     SetExcludeFromAutoBalanceCommand,
                     CopyRulesForSelectedCommand,
                     PasteRulesCommand,
                     RequestRemoveRulesCommand,
                     RemoveRulesForSelectedCommand,
                     LoadRulesCommand,
                     NewRuleCommand,
                     SaveRuleCommand,
                     DeleteRuleCommand,
                     ApplyRulesCommand
                 })
        {
            command.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Clears every value read from the service and closes all confirmation prompts. The user's
    /// Selected* choices are left as they were.
    /// </summary>
    internal void ResetSelectedProcessState()
    {
        SelectedImagePath = string.Empty;
        SelectedCommandLine = string.Empty;
        ReadAffinityMask = 0;
        ReadSystemAffinityMask = 0;
        ReadIoPriority = IoPriority.Unspecified;
        ReadMemoryPriority = MemoryPriority.Unspecified;
        ReadEfficiencyMode = EfficiencyMode.Unspecified;
        ReadGpuPriority = GpuPriority.Unspecified;
        ReadGpuPreference = null;
        IsTerminateConfirmOpen = false;
        IsRestartConfirmOpen = false;
        IsRestartElevatedConfirmOpen = false;
        IsRemoveRulesConfirmOpen = false;
        IsPerformanceModeConfirmOpen = false;
        IsPowerProfileConfirmOpen = false;
    }

    /// <summary>
    /// Reads the service's view of the selected process and shows it. The Read* properties always
    /// take the reported values, while the Selected* choices change only when the service reports a
    /// known value.
    /// </summary>
    [RelayCommand]
    private async Task LoadSelectedStateAsync(CancellationToken cancellationToken)
    {
        // The selection is copied once so that a selection change during the awaits doesn't mix
        // two processes.
        var target = SelectedProcess;
        // Returns when another operation is running, so reads and writes never overlap.
        if (target is null || IsBusy)
        {
            return;
        }

        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            // Pid and StartTime are passed together so the request names this instance of the
            // process.
            var state = await _client.GetProcessStateAsync(target.Pid, target.StartTime, cancellationToken)
                .ConfigureAwait(true);
            // The flag is set only after the reply arrives and is cleared in finally, even if an
            // assignment throws.
            _isSyncingSelectedState = true;
            HashSet<uint> appliedSelection;
            try
            {
                SelectedImagePath = state.ImagePath;
                SelectedCommandLine = state.CommandLine;
                ReadGpuPreference = _gpuPreferenceStore.Read(state.ImagePath);
                // A stored GPU preference replaces the user's choice; with none stored, the
                // current choice stays.
                if (ReadGpuPreference is { } preferredGpu)
                {
                    SelectedGpuPreference = preferredGpu;
                }
                ReadAffinityMask = state.AffinityMask;
                ReadSystemAffinityMask = state.SystemAffinityMask;
                ReadIoPriority = state.IoPriority;
                ReadMemoryPriority = state.MemoryPriority;
                ReadEfficiencyMode = state.EfficiencyMode;
                ReadGpuPriority = state.GpuPriority;
                // Unspecified means the value couldn't be read, so the user's existing choice is
                // kept.
                if (state.Priority != PriorityClass.Unspecified)
                {
                    SelectedPriority = state.Priority;
                }
                // Critical is skipped as well as Unspecified, so the selector never takes Critical
                // from the read state, though ReadIoPriority still holds it.
                if (state.IoPriority is not (IoPriority.Unspecified or IoPriority.Critical))
                {
                    SelectedIoPriority = state.IoPriority;
                }

                if (state.MemoryPriority != MemoryPriority.Unspecified)
                {
                    SelectedMemoryPriority = state.MemoryPriority;
                }
                if (state.GpuPriority != GpuPriority.Unspecified)
                {
                    SelectedGpuPriority = state.GpuPriority;
                }
                if (state.EfficiencyMode != EfficiencyMode.Unspecified)
                {
                    // Maps the three-state mode onto a flag: On gives true and any other known
                    // value gives false.
                    IsEfficiencyModeRequested = state.EfficiencyMode == EfficiencyMode.On;
                }

                // A core is ticked for CPU sets when its CpuSetId is in the reply. It is ticked
                // for affinity when the bit at its LogicalIndex is set in the affinity mask.
                var appliedCpuSets = state.CpuSetIds.ToHashSet();
                foreach (var core in Cores)
                {
                    core.IsSelected = appliedCpuSets.Contains(core.CpuSetId);
                    core.IsAffinitySelected = IsInAffinityMask(state.AffinityMask, core.LogicalIndex);
                }

                // Assigned inside the try so it has a value on the only path that reaches the
                // status code below.
                appliedSelection = appliedCpuSets;
            }
            finally
            {
                _isSyncingSelectedState = false;
            }

            var priorityText = state.Priority == PriorityClass.Unspecified
                ? Loc.Instance["Status.SelectedStateUnknownPriority"]
                : state.Priority.ToString();
            // An empty set means the process runs on the default cores. Otherwise the raw CPU set
            // ids are listed, not logical indices: [256, 257] shows as "256, 257".
            var cpuSetsText = appliedSelection.Count == 0
                ? Loc.Instance["Status.SelectedStateDefaultCores"]
                : string.Join(", ", state.CpuSetIds);
            SetStatus("Status.SelectedState", target.Name, target.Pid, priorityText, cpuSetsText);
        }
        catch (SoldaZaServiceException ex)
        {
            // Service errors carry a code and detail; any other exception shows only its message.
            SetStatusError("Status.StateReadFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetStatus("Status.StateReadFailed", ex.Message);
        }
        finally
        {
            // Runs on every path after IsBusy was set, including early exceptions from
            // EnsureConnectedAsync.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Enabled only with a process selected and no operation running.
    /// </summary>
    private bool CanSetPriority()
    {
        return SelectedProcess is not null && !IsBusy;
    }

    [RelayCommand(CanExecute = nameof(CanSetPriority))]
    private async Task SetPriorityAsync(CancellationToken cancellationToken)
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        // Captured before the call so the optimization record keeps the value shown before the
        // change.
        var previousPriority = target.PriorityText;
        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            var result = await _client.SetPriorityAsync(
                target.Pid,
                target.StartTime,
                SelectedPriority,
                ParseEntitlement(), cancellationToken).ConfigureAwait(true);
            // Records the priority the service reports as applied, which may differ from
            // SelectedPriority.
            _optimizations.RecordPriority(
                target.Pid,
                target.StartTime,
                OptimizationSource.Manual,
                previousPriority,
                result.Applied);
            SetStatus("Status.PrioritySet", target.Name, target.Pid, result.Applied);
            AppendActionLog(target.Name, "Log.ActionPriority", result.Applied.ToString());
        }
        catch (SoldaZaServiceException ex)
        {
            SetStatusError("Status.PriorityFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetStatus("Status.PriorityFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private bool CanSetCpuSets()
    {
        return SelectedProcess is not null && !IsBusy;
    }

    /// <summary>
    /// Sends the ticked cores' CPU set ids in Cores order. An empty selection is sent as-is, and an
    /// empty reply is reported as a reset rather than rejected.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSetCpuSets))]
    private async Task SetCpuSetsAsync(CancellationToken cancellationToken)
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        var previousCpuSets = target.CpuSetsText;
        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            var selected = Cores.Where(core => core.IsSelected).Select(core => core.CpuSetId).ToArray();
            var result = await _client.SetCpuSetsAsync(
                target.Pid,
                target.StartTime,
                selected,
                ParseEntitlement(), cancellationToken).ConfigureAwait(true);
            var appliedText = result.EffectiveCpuSetIds.Count == 0
                ? Loc.Instance["Status.CpuSetsReset"]
                : string.Join(", ", result.EffectiveCpuSetIds);
            // Stores the result both as raw ids and as logical indices through FormatCpuSets.
            _optimizations.RecordCpuSets(
                target.Pid,
                target.StartTime,
                OptimizationSource.Manual,
                previousCpuSets,
                result.EffectiveCpuSetIds,
                FormatCpuSets(result.EffectiveCpuSetIds));
            SetStatus("Status.CpuSetsSet", target.Name, target.Pid, appliedText);
            AppendActionLog(target.Name, "Log.ActionCpuSets", appliedText);
        }
        catch (SoldaZaServiceException ex)
        {
            SetStatusError("Status.CpuSetsFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetStatus("Status.CpuSetsFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Changes only the local tick marks, with no service call; SetCpuSetsCommand sends them. Each
    /// core is ticked exactly when IsPerformance is set.
    /// </summary>
    [RelayCommand]
    private void SelectPerformanceCores()
    {
        foreach (var core in Cores)
        {
            core.IsSelected = core.IsPerformance;
        }
    }

    /// <summary>
    /// On a non-hybrid CPU every core is unticked, because IsHybrid is false.
    /// </summary>
    [RelayCommand]
    private void SelectEfficiencyCores()
    {
        foreach (var core in Cores)
        {
            core.IsSelected = IsHybrid && !core.IsPerformance;
        }
    }

    [RelayCommand]
    private void ClearCoreSelection()
    {
        foreach (var core in Cores)
        {
            core.IsSelected = false;
        }
    }

    /// <summary>
    /// Affinity counterpart of SelectPerformanceCores; it only changes IsAffinitySelected.
    /// </summary>
    [RelayCommand]
    private void SelectPerformanceAffinity()
    {
        foreach (var core in Cores)
        {
            core.IsAffinitySelected = core.IsPerformance;
        }
    }

    /// <summary>
    /// As with the CPU-set version, a non-hybrid CPU leaves no core ticked.
    /// </summary>
    [RelayCommand]
    private void SelectEfficiencyAffinity()
    {
        foreach (var core in Cores)
        {
            core.IsAffinitySelected = IsHybrid && !core.IsPerformance;
        }
    }

    /// <summary>
    /// Ticks every core for affinity, locally only.
    /// </summary>
    [RelayCommand]
    private void SelectAllAffinity()
    {
        foreach (var core in Cores)
        {
            core.IsAffinitySelected = true;
        }
    }

    /// <summary>
    /// Same rule as the other predicates here: a selection exists and no operation is running.
    /// </summary>
    private bool CanActOnSelected()
    {
        return SelectedProcess is not null && !IsBusy;
    }

    [RelayCommand(CanExecute = nameof(CanActOnSelected))]
    private async Task SetAffinityAsync(CancellationToken cancellationToken)
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        // A zero mask is rejected before IsBusy is set and before any service call.
        var mask = BuildAffinityMask();
        if (mask == 0)
        {
            SetStatus("Status.AffinityEmpty");
            return;
        }

        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            var result = await _client.SetAffinityAsync(
                target.Pid,
                target.StartTime,
                mask,
                ParseEntitlement(), cancellationToken).ConfigureAwait(true);
            // Keeps the mask the service reports as effective rather than the requested one.
            ReadAffinityMask = result.EffectiveAffinityMask;
            var maskText = FormatAffinityMask(result.EffectiveAffinityMask);
            // No previous affinity text is recorded, only the applied mask and its text.
            _optimizations.RecordAffinity(
                target.Pid,
                target.StartTime,
                OptimizationSource.Manual,
                previousText: null,
                appliedText: maskText,
                appliedMask: result.EffectiveAffinityMask);
            SetStatus("Status.AffinitySet", target.Name, target.Pid, maskText);
            AppendActionLog(target.Name, "Log.ActionAffinity", maskText);
        }
        catch (SoldaZaServiceException ex)
        {
            SetStatusError("Status.AffinityFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetStatus("Status.AffinityFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanActOnSelected))]
    private async Task SetIoPriorityAsync(CancellationToken cancellationToken)
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        var previousIoPriority = target.IoPriorityText;
        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            var result = await _client.SetIoPriorityAsync(
                target.Pid,
                target.StartTime,
                SelectedIoPriority,
                ParseEntitlement(), cancellationToken).ConfigureAwait(true);
            // Stores the applied I/O priority as the new read value, so the read state matches
            // without a reload.
            ReadIoPriority = result.Applied;
            _optimizations.RecordIoPriority(
                target.Pid,
                target.StartTime,
                OptimizationSource.Manual,
                previousIoPriority,
                result.Applied);
            SetStatus("Status.IoPrioritySet", target.Name, target.Pid, result.Applied);
            AppendActionLog(target.Name, "Log.ActionIoPriority", result.Applied.ToString());
        }
        catch (SoldaZaServiceException ex)
        {
            SetStatusError("Status.IoPriorityFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetStatus("Status.IoPriorityFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanActOnSelected))]
    private async Task SetMemoryPriorityAsync(CancellationToken cancellationToken)
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        var previousMemoryPriority = target.MemoryPriorityText;
        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            var result = await _client.SetMemoryPriorityAsync(
                target.Pid,
                target.StartTime,
                SelectedMemoryPriority,
                ParseEntitlement(), cancellationToken).ConfigureAwait(true);
            // Stores the applied memory priority as the new read value.
            ReadMemoryPriority = result.Applied;
            _optimizations.RecordMemoryPriority(
                target.Pid,
                target.StartTime,
                OptimizationSource.Manual,
                previousMemoryPriority,
                result.Applied);
            SetStatus("Status.MemoryPrioritySet", target.Name, target.Pid, result.Applied);
            AppendActionLog(target.Name, "Log.ActionMemoryPriority", result.Applied.ToString());
        }
        catch (SoldaZaServiceException ex)
        {
            SetStatusError("Status.MemoryPriorityFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetStatus("Status.MemoryPriorityFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanActOnSelected))]
    private async Task SetEfficiencyModeAsync(CancellationToken cancellationToken)
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        // The checkbox maps to On or Off; Unspecified is never requested.
        var requested = IsEfficiencyModeRequested ? EfficiencyMode.On : EfficiencyMode.Off;
        // Previous text comes from the last read mode, not from the process row.
        var previousEfficiency = ProcessValueText.EfficiencyText(ReadEfficiencyMode);
        var previousPriority = target.PriorityText;
        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            var result = await _client.SetEfficiencyModeAsync(
                target.Pid,
                target.StartTime,
                requested,
                ParseEntitlement(), cancellationToken).ConfigureAwait(true);
            ReadEfficiencyMode = result.Applied;
            _optimizations.RecordEfficiency(
                target.Pid,
                target.StartTime,
                OptimizationSource.Manual,
                previousEfficiency,
                ProcessValueText.EfficiencyText(result.Applied));
            // The service may also change priority alongside efficiency mode; that change is
            // recorded only when the reply names a priority.
            if (result.AppliedPriority != PriorityClass.Unspecified)
            {
                _optimizations.RecordPriority(
                    target.Pid,
                    target.StartTime,
                    OptimizationSource.Manual,
                    previousPriority,
                    result.AppliedPriority);
            }
            // Status and log show an "unchanged" text when no priority came back.
            var priorityText = result.AppliedPriority == PriorityClass.Unspecified
                ? Loc.Instance["Status.EfficiencyPriorityUnchanged"]
                : result.AppliedPriority.ToString();
            SetStatus("Status.EfficiencyModeSet", target.Name, target.Pid, result.Applied, priorityText);
            AppendActionLog(target.Name, "Log.ActionEfficiencyMode", $"{result.Applied} ({priorityText})");
        }
        catch (SoldaZaServiceException ex)
        {
            SetStatusError("Status.EfficiencyModeFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetStatus("Status.EfficiencyModeFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanActOnSelected))]
    private async Task SetGpuPriorityAsync(CancellationToken cancellationToken)
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        // Taken from the last read value before the call, because ReadGpuPriority is overwritten
        // after the record below.
        var previousGpuPriority = ReadGpuPriority;
        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            var result = await _client.SetGpuPriorityAsync(
                target.Pid,
                target.StartTime,
                SelectedGpuPriority,
                ParseEntitlement(), cancellationToken).ConfigureAwait(true);
            _optimizations.RecordGpuPriority(
                target.Pid,
                target.StartTime,
                OptimizationSource.Manual,
                ProcessValueText.GpuPriorityText(previousGpuPriority),
                result.Applied);
            ReadGpuPriority = result.Applied;
            SetStatus("Status.GpuPrioritySet", target.Name, target.Pid, result.Applied);
            AppendActionLog(target.Name, "Log.ActionGpuPriority", result.Applied.ToString());
        }
        catch (SoldaZaServiceException ex)
        {
            SetStatusError("Status.GpuPriorityFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetStatus("Status.GpuPriorityFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanActOnSelected))]
    private async Task TrimMemoryAsync(CancellationToken cancellationToken)
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            // The call returns nothing to check, so success is assumed once it completes; the log
            // detail is a fixed label.
            await _client.TrimMemoryAsync(target.Pid, target.StartTime, ParseEntitlement(), cancellationToken)
                .ConfigureAwait(true);
            SetStatus("Status.TrimMemoryDone", target.Name, target.Pid);
            AppendActionLog(target.Name, "Log.ActionTrimMemory", "EmptyWorkingSet");
        }
        catch (SoldaZaServiceException ex)
        {
            SetStatusError("Status.TrimMemoryFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetStatus("Status.TrimMemoryFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanActOnSelected))]
    private async Task BoostProcessAsync(CancellationToken cancellationToken)
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            // The boost length comes from the chosen duration; status and log show the
            // DurationSeconds reported back.
            var durationSeconds = SelectedBoostDuration.ToSeconds();
            var result = await _client.BoostProcessAsync(
                target.Pid,
                target.StartTime,
                SelectedBoostPriority,
                durationSeconds,
                ParseEntitlement(), cancellationToken).ConfigureAwait(true);
            // The previous priority text comes from the service reply, not from the process row.
            _optimizations.RecordPriority(
                target.Pid,
                target.StartTime,
                OptimizationSource.Manual,
                ProcessValueText.PriorityText(result.Previous),
                result.Applied);
            SetStatus("Status.BoostApplied", target.Name, target.Pid, result.Applied, result.DurationSeconds, result.Previous);
            AppendActionLog(target.Name, "Log.ActionBoost", $"{result.Applied} / {result.DurationSeconds}s → {result.Previous}");
            // The refresh runs inside the same try, so an exception from it is reported under
            // Status.BoostFailed after the boost was applied.
            await RefreshActiveEffectsAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (SoldaZaServiceException ex)
        {
            SetStatusError("Status.BoostFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetStatus("Status.BoostFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanActOnSelected))]
    private async Task SetPreventSleepAsync(CancellationToken cancellationToken)
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            // The checkbox maps to On or Off for the service request.
            var desired = IsPreventSleepRequested
                ? PowerEffectState.On
                : PowerEffectState.Off;
            var result = await _client.SetPreventSleepAsync(
                target.Pid,
                target.StartTime,
                desired,
                ParseEntitlement(), cancellationToken).ConfigureAwait(true);
            var appliedText = StateText(result.Applied);
            SetStatus("Status.PreventSleepSet", target.Name, target.Pid, appliedText);
            AppendActionLog(target.Name, "Log.ActionPreventSleep", appliedText);
            // The active-effects list is refreshed after the status is set; as with boosting, an
            // exception from the refresh reaches the failure status.
            await RefreshActiveEffectsAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (SoldaZaServiceException ex)
        {
            SetStatusError("Status.PreventSleepFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetStatus("Status.PreventSleepFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Closes any other open confirmation before opening this one.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanActOnSelected))]
    private void RequestPerformanceMode()
    {
        CloseConfirmations();
        IsPerformanceModeConfirmOpen = true;
    }

    /// <summary>
    /// Has no CanExecute check, so the prompt can always be dismissed.
    /// </summary>
    [RelayCommand]
    private void CancelPerformanceMode()
    {
        IsPerformanceModeConfirmOpen = false;
    }
}
