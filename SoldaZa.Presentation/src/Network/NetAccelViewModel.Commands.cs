/*
 * Handles the network-acceleration view model's commands. Most async commands follow one shape:
 * snapshot _stateEpoch and the user's inputs, set IsWorking and open a host busy scope, call one
 * _gateway method with _host.Entitlement, pass the returned state to ApplyState, then report
 * status and an action-log entry. On failure they put the UI back to the last applied values and
 * record the error. The enable toggle adds authorization and access checks, a linked timeout,
 * _intentGeneration checks that drop superseded results, and a replay of a queued intent.
 * StopPendingEnable and RefreshProductAccess invalidate in-flight work by bumping counters and
 * cancelling the stored token source.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Network;

public sealed partial class NetAccelViewModel : ObservableObject
{
    /// <summary>
    /// Applies the pin held in the row's SelectedPinOption to that region. A null row, or a row
    /// with no selected option, returns without touching IsWorking or the service.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSetRegionPin))]
    private async Task SetRegionPinAsync(
        NetAccelRegionEntry row,
        CancellationToken cancellationToken)
    {
        // Taken before any await. StopPendingEnable, RefreshProductAccess and SetEnabledAsync all
        // increment _stateEpoch, so a reply arriving after one of them reaches ApplyState with an
        // epoch older than the current one.
        var epoch = _stateEpoch;
        if (row?.SelectedPinOption is not { } option)
        {
            return;
        }

        // Built from the row's stored user-relay fields before the call, so a failure can put the
        // dropdown back with SyncPinOption to what the row held, not to what the user just picked.
        var applied = RegionPinOptionFor(
            row.HasUserRelay,
            row.UserRelayId);
        // Relay id is 0 for any non-relay option; Auto clears the pin, and Direct pins relay 0.
        var relayId = option.Kind == NetAccelRegionPinKind.Relay
            ? option.RelayId
            : 0u;
        var clearPin = option.Kind == NetAccelRegionPinKind.Auto;
        IsWorking = true;
        // The busy scope is disposed when the method returns, after the finally block has already
        // cleared IsWorking.
        using var busy = _host.BeginBusy();
        try
        {
            ErrorText = string.Empty;
            _host.SetStatus(
                "Status.NetAccelRegionPinning",
                row.Region);
            var state = await _gateway.SetRegionRelayAsync(
                    _host.Entitlement,
                    row.Region,
                    relayId,
                    clearPin,
                    cancellationToken)
                .ConfigureAwait(true);
            ApplyState(state, epoch);
            // The description reads the row's HasUserRelay, IsUserDirect and UserRelayId after
            // ApplyState has run, rather than the option that was sent.
            var described = RegionPinDescribed(row);
            _host.SetStatus(
                "Status.NetAccelRegionPinned",
                row.Region,
                described);
            _host.AppendActionLog(
                Loc.Instance["NetAccel.ModuleTitle"],
                "NetAccel.Log.RegionPinned",
                row.Region + " → " + described);
        }
        catch (SoldaZaServiceException ex)
        {
            // Restores the row's selection to the pre-call option. A cancellation is not caught
            // here, so on cancel the selection is left as picked and only IsWorking is cleared.
            row.SyncPinOption(applied);
            SetError(ex);
            _host.SetStatusError(
                "Status.NetAccelRegionPinFailed",
                ex.Code,
                NetAccelFormat.MaskAddressesInText(ex.Detail));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            row.SyncPinOption(applied);
            SetError(ex);
        }
        finally
        {
            IsWorking = false;
        }
    }

    /// <summary>
    /// A null row disables the command, matching the early return in SetRegionPinAsync.
    /// </summary>
    private bool CanSetRegionPin(NetAccelRegionEntry row)
    {
        return _gateway.IsAvailable && !IsWorking && row is not null;
    }

    /// <summary>
    /// No user relay gives the Auto label; otherwise the row shows either the direct label or the
    /// relay's display name.
    /// </summary>
    private string RegionPinDescribed(NetAccelRegionEntry row)
    {
        if (!row.HasUserRelay)
        {
            return Loc.Instance["NetAccel.RegionPinAuto"];
        }

        return row.IsUserDirect
            ? Loc.Instance["NetAccel.FlowUserChoiceDirect"]
            : RelayDisplay(row.UserRelayId);
    }

    /// <summary>
    /// Reconciles Flows in place with the incoming list, keeping existing row objects, ordering
    /// rows as in incoming, skipping repeated keys and removing rows whose key is absent. Example:
    /// Flows [A,B,C] and incoming [C,A,D,A]: C moves from 2 to 0 giving [C,A,B]; A is already at 1;
    /// D is inserted at 2 giving [C,A,D,B]; the second A is skipped; B is then removed, leaving
    /// [C,A,D].
    /// </summary>
    private void MergeFlows(IList<NetAccelFlow> incoming)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var existing = Flows.ToDictionary(
            row => row.Key,
            StringComparer.Ordinal);
        // Relay id to name lookup. A repeated RelayId keeps the last name, and ids not in Relays
        // resolve to an empty string below.
        var relayNames = new Dictionary<uint, string>();
        foreach (var relay in Relays)
        {
            relayNames[relay.RelayId] = relay.NameText;
        }

        var targetIndex = 0;
        foreach (var flow in incoming)
        {
            var key = NetAccelFlowRow.FlowKey(flow);
            // The first occurrence of a key wins. targetIndex is not advanced for skipped
            // duplicates, so no gaps appear.
            if (!seen.Add(key))
            {
                continue;
            }

            var relayName = relayNames.GetValueOrDefault(flow.RelayId, string.Empty);
            var bestRelayName = relayNames.GetValueOrDefault(
                flow.BestMeasuredRelayId,
                string.Empty);
            // A user-choice relay id of 0 is treated like no choice and yields an empty name.
            var userChoiceRelayName = flow.HasUserChoiceRelayId &&
                flow.UserChoiceRelayId != 0
                    ? relayNames.GetValueOrDefault(
                        flow.UserChoiceRelayId,
                        string.Empty)
                    : string.Empty;
            // Only the first unique flow in incoming order is marked recommended.
            var recommended = targetIndex == 0;
            // A row is the pinned target only when a pinned IP is set and both the IP (ordinal
            // compare) and the port match.
            var targeted = PinnedFlowIp.Length != 0 &&
                string.Equals(flow.RemoteIp, PinnedFlowIp, StringComparison.Ordinal) &&
                flow.RemotePort == PinnedFlowPort;
            if (existing.TryGetValue(key, out var row))
            {
                row.Update(
                    flow,
                    relayName,
                    bestRelayName,
                    recommended,
                    targeted,
                    userChoiceRelayName,
                    RecoveryPending);
                // Positions below targetIndex already hold processed rows, so an unprocessed
                // existing row is found at or after targetIndex and is only ever moved forward
                // into place.
                var currentIndex = Flows.IndexOf(row);
                if (currentIndex != targetIndex)
                {
                    Flows.Move(currentIndex, targetIndex);
                }
            }
            else
            {
                // New rows go in at targetIndex, clamped to the current count.
                Flows.Insert(
                    Math.Min(targetIndex, Flows.Count),
                    new NetAccelFlowRow(
                        flow,
                        relayName,
                        bestRelayName,
                        recommended,
                        targeted,
                        userChoiceRelayName,
                        RecoveryPending));
            }

            targetIndex++;
        }

        // Walks backwards so each RemoveAt leaves the indices still to be visited unchanged.
        for (var index = Flows.Count - 1; index >= 0; index--)
        {
            if (!seen.Contains(Flows[index].Key))
            {
                Flows.RemoveAt(index);
            }
        }

        // PrimaryFlow becomes null when no flows remain.
        PrimaryFlow = Flows.FirstOrDefault();
    }

    /// <summary>
    /// Runs after the toggle has already changed IsEnabled, so requested is the new toggle value.
    /// Missing authorization or product access sends the toggle back and starts the matching host
    /// flow instead of calling the service.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSetEnabled))]
    private async Task SetEnabledAsync(CancellationToken cancellationToken)
    {
        // While authorization is pending, the toggle is forced off and nothing is sent.
        if (IsAuthorizationPending)
        {
            RevertToggle(false);
            return;
        }

        _stoppedPendingIntent = false;
        var requested = IsEnabled;
        // Bumping the epoch here makes epoch snapshots taken by other in-flight commands stale.
        ++_stateEpoch;
        // StopPendingEnable and RefreshProductAccess increment _intentGeneration, so after either
        // one this call discards its result or error.
        var intentGeneration = _intentGeneration;
        // When authorization can be requested but smart-route access, the gateway or the config is
        // missing, the toggle is reverted off and authorization begins instead.
        if (requested &&
            _host.CanRequestSmartRouteAuthorization)
        {
            if (!_host.CanUseSmartRoute ||
                !_gateway.IsAvailable ||
                !ConfigPresent)
            {
                RevertToggle(false);
                BeginAuthorization();
                return;
            }
        }

        // Enabling without smart-route access asks the host for an upgrade instead.
        if (requested && !_host.CanUseSmartRoute)
        {
            RevertToggle(false);
            _host.RequestSmartRouteUpgrade();
            return;
        }

        IsChangingEnabled = true;
        ResetAuthorization();
        IsWorking = true;
        // Not a using declaration: the busy scope is disposed explicitly in finally, so it ends
        // before a queued intent re-runs this method with its own scope.
        var busy = _host.BeginBusy();
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // Enabling gets 45 seconds and disabling 5. The source is linked, so the caller's token
        // also cancels it.
        operation.CancelAfter(TimeSpan.FromSeconds(requested ? 45 : 5));
        if (requested)
        {
            // Only an enable call stores its source, which lets StopPendingEnable and
            // RefreshProductAccess cancel it.
            _pendingEnableCancellation = operation;
        }

        OnPropertyChanged(nameof(CanToggleEnabled));
        try
        {
            ErrorText = string.Empty;
            // WaitAsync ends the await at the deadline even if the gateway task does not observe
            // the token itself.
            var state = await _gateway.SetEnabledAsync(
                    _host.Entitlement,
                    requested,
                    operation.Token)
                .WaitAsync(operation.Token)
                .ConfigureAwait(true);
            // A superseded intent, or access lost during the wait, drops the reply without
            // applying it; finally still runs.
            if (intentGeneration != _intentGeneration ||
                (requested && !_host.CanUseSmartRoute))
            {
                return;
            }

            // Uses a freshly incremented epoch, newer than any earlier snapshot, and passes the
            // requested value along with the state.
            ApplyState(state, ++_stateEpoch, requested);
            OnPropertyChanged(nameof(CatalogNotice));
            _host.AppendActionLog(
                Loc.Instance["NetAccel.ModuleTitle"],
                requested ? "NetAccel.Log.Enabled" : "NetAccel.Log.Disabled",
                Loc.Instance[LocKeys.ForNetAccelStatus(Status)]);

            // A disable is always remembered. An enable is remembered only when the returned state
            // reports Enabled.
            if (!requested || state.Enabled)
            {
                _host.RememberSmartRouteEnabled(requested);
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation caused by StopPendingEnable or RefreshProductAccess returns silently
            // because both bump the generation first.
            if (intentGeneration != _intentGeneration)
            {
                return;
            }

            if (requested && !_establishedIntent)
            {
                KeepSavedIntent();
            }

            // After a timeout the toggle stays on only for an enable with KeepEstablishedIntent;
            // otherwise it goes off.
            RevertToggle(requested && KeepEstablishedIntent);
            ErrorText = Loc.Instance["Freemium.OperationUnconfirmed"];
            if (requested && KeepEstablishedIntent)
            {
                // Checks the service's actual state with its own 3-second budget instead of
                // leaving the outcome unknown.
                await ReadBackUnansweredOnAsync(intentGeneration)
                    .ConfigureAwait(true);
            }
        }
        catch (SoldaZaServiceException ex)
        {
            if (intentGeneration != _intentGeneration)
            {
                return;
            }

            RevertToggle(requested && KeepEstablishedIntent);
            SetError(ex);
            _host.SetStatusError(
                "Status.NetAccelEnableFailed",
                ex.Code,
                NetAccelFormat.MaskAddressesInText(ex.Detail));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            if (intentGeneration != _intentGeneration)
            {
                return;
            }

            RevertToggle(requested && KeepEstablishedIntent);
            SetError(ex);
        }
        finally
        {
            // Cleared only if the field still holds this call's source.
            if (ReferenceEquals(_pendingEnableCancellation, operation))
            {
                _pendingEnableCancellation = null;
            }

            IsChangingEnabled = false;
            IsWorking = false;
            // Ends the busy scope before the possible re-run below starts its own.
            busy.Dispose();
            OnPropertyChanged(nameof(CanToggleEnabled));
            if (_queuedEnableIntent is { } queued)
            {
                // The queued intent is cleared before the re-run so that call does not pick it up
                // again. It replays only if it still matches RequestedEnabled.
                _queuedEnableIntent = null;
                if (queued == RequestedEnabled)
                {
                    await SetEnabledAsync(CancellationToken.None)
                        .ConfigureAwait(true);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes state with a 3-second limit. A timeout bumps the epoch and marks the read as
    /// failed without checking the generation. Other errors are shown only if the intent is still
    /// current.
    /// </summary>
    private async Task ReadBackUnansweredOnAsync(long intentGeneration)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(3));
        try
        {
            await RefreshAsync(timeout.Token)
                .WaitAsync(timeout.Token)
                .ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            ++_stateEpoch;
            MarkStateReadFailed();
        }
        catch (Exception ex)
        {
            if (intentGeneration == _intentGeneration)
            {
                SetError(ex);
            }
        }
    }

    /// <summary>
    /// Also true without smart-route access or when authorization can be requested, so the upgrade
    /// or authorization paths in SetEnabledAsync can run. With the gateway up, turning off needs no
    /// config because IsEnabled alone suffices.
    /// </summary>
    private bool CanSetEnabled()
    {
        return !IsWorking &&
            !IsAuthorizationPending &&
            (!_host.CanUseSmartRoute ||
                _host.CanRequestSmartRouteAuthorization ||
                (_gateway.IsAvailable && (ConfigPresent || IsEnabled)));
    }

    /// <summary>
    /// Does nothing when already on, pending authorization or busy. Otherwise it sets the toggle on
    /// without side effects, so SetEnabledAsync reads true as the request.
    /// </summary>
    internal async Task RestoreEnabledAsync(CancellationToken token)
    {
        if (IsEnabled || IsAuthorizationPending || IsWorking)
        {
            return;
        }

        RevertToggle(true);
        await SetEnabledAsync(token).ConfigureAwait(true);
    }

    /// <summary>
    /// Supersedes any enable in flight: the generation bump makes its handlers return early, the
    /// queued intent is dropped, and the stored source is cancelled.
    /// </summary>
    internal void StopPendingEnable()
    {
        ++_intentGeneration;
        _stoppedPendingIntent = false;
        _queuedEnableIntent = null;
        ++_stateEpoch;
        _pendingEnableCancellation?.Cancel();
        ResetAuthorization();
    }

    /// <summary>
    /// When there is no license and no keep flag, the current intent is abandoned. It is first
    /// marked explicit if it was on or established, then the toggle goes off. The command and
    /// property notifications then re-evaluate the UI.
    /// </summary>
    public void RefreshProductAccess()
    {
        ++_stateEpoch;
        if (!_host.CanRequestSmartRouteAuthorization)
        {
            ResetAuthorization();
        }

        if (!_host.HasSmartRouteLicense &&
            !KeepEstablishedIntent &&
            !KeepStoppedPendingIntent)
        {
            ++_intentGeneration;
            _pendingEnableCancellation?.Cancel();
            if (_establishedIntent || IsEnabled)
            {
                _explicitIntent = true;
            }

            _establishedIntent = false;
            _stoppedPendingIntent = false;
            RevertToggle(false);
        }

        RefreshContinuity();
        SetEnabledCommand.NotifyCanExecuteChanged();
        RetryRelaySetupCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(CanRetryRelaySetup));
        OnPropertyChanged(nameof(CanToggleEnabled));
    }

    /// <summary>
    /// Runs a refresh bounded by a 3-second linked timeout, then recovery steps. The recovery steps
    /// use the caller's token, not the timeout. Any exception, including cancellation, goes to
    /// SetError.
    /// </summary>
    public async Task RefreshAccessStateAsync(
        CancellationToken cancellationToken = default)
    {
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(
            cancellationToken);
        timeout.CancelAfter(TimeSpan.FromSeconds(3));
        try
        {
            // The flag is reset by the inner finally even when RefreshAsync throws, so it is true
            // only during this read.
            _accessReadReconciles = true;
            try
            {
                await RefreshAsync(timeout.Token).ConfigureAwait(true);
            }
            finally
            {
                _accessReadReconciles = false;
            }
            await RecoverEstablishedIntentAsync(cancellationToken)
                .ConfigureAwait(true);
            await ContinueFailedStartAsync().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            SetError(ex);
        }
    }


    /// <summary>Вернуть переключатель, не вызывая команду.</summary>
    private void RevertToggle(bool value)
    {
        // While _isSyncingState is set, change handlers that check it, as PushOptions does, skip
        // sending.
        _isSyncingState = true;
        try
        {
            IsEnabled = value;
        }
        finally
        {
            _isSyncingState = false;
        }
    }

    /// <summary>Вернуть галочку отладки без отправки команды.</summary>
    private void RevertCapture()
    {
        _isSyncingState = true;
        try
        {
            // Puts the checkbox back to the last applied value, then raises IsDebugRelaxed after
            // the flag is cleared.
            CaptureRunningGame = _appliedCaptureRunningGame;
        }
        finally
        {
            _isSyncingState = false;
            OnPropertyChanged(nameof(IsDebugRelaxed));
        }
    }

    /// <summary>
    /// Closes the dialog and sets capture on under the sync flag, so no automatic send fires. It
    /// then runs SetOptions once explicitly, if that command can execute.
    /// </summary>
    [RelayCommand]
    private void ConfirmCapture()
    {
        IsCaptureConfirmOpen = false;
        _isSyncingState = true;
        try
        {
            CaptureRunningGame = true;
        }
        finally
        {
            _isSyncingState = false;
        }

        OnPropertyChanged(nameof(IsDebugRelaxed));
        if (SetOptionsCommand.CanExecute(null))
        {
            SetOptionsCommand.Execute(null);
        }
    }

    /// <summary>
    /// Only closes the dialog; CaptureRunningGame is left unchanged.
    /// </summary>
    [RelayCommand]
    private void CancelCapture() => IsCaptureConfirmOpen = false;

    /// <summary>
    /// Raises IsDebugRelaxed first, then sends the options unless a sync is in progress or the
    /// command is disabled.
    /// </summary>
    private void PushOptions()
    {
        OnPropertyChanged(nameof(IsDebugRelaxed));
        if (_isSyncingState || !SetOptionsCommand.CanExecute(null))
        {
            return;
        }

        SetOptionsCommand.Execute(null);
    }

    [RelayCommand(CanExecute = nameof(CanSetOptions))]
    private async Task SetOptionsAsync(CancellationToken cancellationToken)
    {
        // The three flags are captured before the await, so the request carries the values present
        // when the command started.
        var epoch = _stateEpoch;
        var routeAllTraffic = RouteAllTraffic;
        var captureRunningGame = CaptureRunningGame;
        var debugJournal = DebugJournal;
        IsWorking = true;
        using var busy = _host.BeginBusy();
        try
        {
            ErrorText = string.Empty;
            _host.SetStatus("Status.NetAccelOptionsApplying");
            var state = await _gateway.SetOptionsAsync(
                    _host.Entitlement,
                    routeAllTraffic,
                    captureRunningGame,
                    debugJournal,
                    cancellationToken)
                .ConfigureAwait(true);
            ApplyState(state, epoch);
            _host.SetStatus("Status.NetAccelOptionsApplied", DebugOptionsSummary());
            _host.AppendActionLog(
                Loc.Instance["NetAccel.ModuleTitle"],
                "NetAccel.Log.Options",
                DebugOptionsSummary());
        }
        catch (SoldaZaServiceException ex)
        {
            // On failure all three flags go back to the last applied values.
            RevertOptions();
            SetError(ex);
            _host.SetStatusError(
                "Status.NetAccelOptionsFailed",
                ex.Code,
                NetAccelFormat.MaskAddressesInText(ex.Detail));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            RevertOptions();
            SetError(ex);
        }
        finally
        {
            IsWorking = false;
        }
    }

    private bool CanSetOptions() => _gateway.IsAvailable && !IsWorking;

    /// <summary>Вернуть все флаги к тому, что помощник фактически применил.</summary>
    private void RevertOptions()
    {
        _isSyncingState = true;
        try
        {
            RouteAllTraffic = _appliedRouteAllTraffic;
            CaptureRunningGame = _appliedCaptureRunningGame;
            DebugJournal = _appliedDebugJournal;
        }
        finally
        {
            _isSyncingState = false;
            OnPropertyChanged(nameof(IsDebugRelaxed));
        }
    }

    /// <summary>
    /// Reads the current properties, which ApplyState has already updated when called after a
    /// successful reply.
    /// </summary>
    private string DebugOptionsSummary()
    {
        return Loc.Instance.Format(
            "NetAccel.OptionsSummaryFormat",
            Loc.Instance[RouteAllTraffic ? "NetAccel.On" : "NetAccel.Off"],
            Loc.Instance[CaptureRunningGame ? "NetAccel.On" : "NetAccel.Off"],
            Loc.Instance[DebugJournal ? "NetAccel.On" : "NetAccel.Off"]);
    }

    /// <summary>
    /// Pins one relay for new traffic with migrateLiveFlows false. Moving live flows goes through
    /// ConfirmSwitchAsync instead.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSetPinnedRelay))]
    private async Task SetPinnedRelayAsync(CancellationToken cancellationToken)
    {
        var epoch = _stateEpoch;
        var pinnedRelayOption = SelectedRelayOption;
        if (pinnedRelayOption is null)
        {
            return;
        }

        var relayId = pinnedRelayOption.RelayId;
        IsWorking = true;
        using var busy = _host.BeginBusy();
        try
        {
            ErrorText = string.Empty;
            _host.SetStatus("Status.NetAccelPinning");
            var state = await _gateway.SetPinnedRelayAsync(
                    _host.Entitlement,
                    relayId,
                    cancellationToken,
                    migrateLiveFlows: false)
                .ConfigureAwait(true);
            ApplyState(state, epoch);
            // Uses PinnedRelayId after ApplyState; 0 is shown as the automatic option.
            var described = PinnedRelayId == 0
                ? Loc.Instance["NetAccel.RelayAutoOption"]
                : RelayDisplay(PinnedRelayId);
            _host.SetStatus("Status.NetAccelPinned", described);
            _host.AppendActionLog(
                Loc.Instance["NetAccel.ModuleTitle"],
                "NetAccel.Log.Pinned",
                described);
        }
        catch (SoldaZaServiceException ex)
        {
            // Restores the dropdown to the relay id last applied.
            SyncSelectedOption(_appliedPinnedRelayId);
            SetError(ex);
            _host.SetStatusError(
                "Status.NetAccelPinFailed",
                ex.Code,
                NetAccelFormat.MaskAddressesInText(ex.Detail));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            SyncSelectedOption(_appliedPinnedRelayId);
            SetError(ex);
        }
        finally
        {
            IsWorking = false;
        }
    }

    private bool CanSetPinnedRelay() => _gateway.IsAvailable && !IsWorking;

    /// <summary>Pin the exact selected flow as a per-flow exit target.</summary>
    /// <remarks>A <see langword="null"/> row clears the target (automatic)
    /// through the same command, the same IPC and the same core path.</remarks>
    [RelayCommand(CanExecute = nameof(CanSetPinnedFlow))]
    private async Task SetPinnedFlowAsync(
        NetAccelFlowRow row,
        CancellationToken cancellationToken)
    {
        // Invoking the command on the row that is already the target clears the pin, so it acts as
        // a toggle. Clearing sends an empty IP and port 0.
        var epoch = _stateEpoch;
        var clearing = row is null || row.IsPinnedTarget;
        var ip = clearing ? string.Empty : row!.RemoteIp;
        var port = clearing ? 0u : row!.RemotePort;
        IsWorking = true;
        using var busy = _host.BeginBusy();
        try
        {
            ErrorText = string.Empty;
            _host.SetStatus("Status.NetAccelTargetPinning");
            var state = await _gateway.SetPinnedFlowAsync(
                    _host.Entitlement,
                    ip,
                    port,
                    cancellationToken)
                .ConfigureAwait(true);
            ApplyState(state, epoch);
            // An empty PinnedFlowKey after ApplyState is shown as the automatic target.
            var described = PinnedFlowKey.Length == 0
                ? Loc.Instance["NetAccel.FlowAutoTarget"]
                : PinnedFlowKey;
            _host.SetStatus("Status.NetAccelTargetPinned", described);
            _host.AppendActionLog(
                Loc.Instance["NetAccel.ModuleTitle"],
                "NetAccel.Log.TargetPinned",
                described);
        }
        catch (SoldaZaServiceException ex)
        {
            // Unlike the other pin commands, failure here does not restore any selection.
            SetError(ex);
            _host.SetStatusError(
                "Status.NetAccelTargetPinFailed",
                ex.Code,
                NetAccelFormat.MaskAddressesInText(ex.Detail));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            SetError(ex);
        }
        finally
        {
            IsWorking = false;
        }
    }

    private bool CanSetPinnedFlow(NetAccelFlowRow row) =>
        _gateway.IsAvailable && !IsWorking;

    [RelayCommand(CanExecute = nameof(CanRequestFlowSwitch))]
    private void RequestSwitchFlow(NetAccelFlowRow row)
    {
        // Only rows reporting CanSwitch start a switch. Nothing is sent until ConfirmSwitchAsync
        // runs.
        if (row is not { CanSwitch: true })
        {
            return;
        }

        var relayId = row.SwitchTargetRelayId;
        var describe = row.IsSwitchToDirect
            ? Loc.Instance.Format("NetAccel.SwitchTargetDirectFormat", row.EndpointText)
            : Loc.Instance.Format(
                "NetAccel.SwitchTargetRelayFormat",
                row.EndpointText,
                RelayDisplay(relayId));
        // A single-flow switch carries the row's endpoint with the all-flows flag false.
        _pendingSwitch = new PendingSwitch(
            row.RemoteIp,
            row.RemotePort,
            relayId,
            false,
            describe);
        SwitchConfirmTarget = describe;
        IsSwitchConfirmOpen = true;
    }

    [RelayCommand(CanExecute = nameof(CanRequestRelaySwitch))]
    private void RequestSwitchRelay(NetAccelRelayRow row)
    {
        if (row is not { CanSwitch: true })
        {
            return;
        }

        var describe = Loc.Instance.Format(
            "NetAccel.SwitchTargetAllFlowsFormat",
            RelayDisplay(row.RelayId));
        // An all-flows switch carries no endpoint (empty IP, port 0) and sets the flag to true.
        _pendingSwitch = new PendingSwitch(
            string.Empty,
            0,
            row.RelayId,
            true,
            describe);
        SwitchConfirmTarget = describe;
        IsSwitchConfirmOpen = true;
    }

    private bool CanRequestFlowSwitch(NetAccelFlowRow row) => _gateway.IsAvailable && !IsWorking;
    private bool CanRequestRelaySwitch(NetAccelRelayRow row) => _gateway.IsAvailable && !IsWorking;

    [RelayCommand]
    private void CancelSwitch()
    {
        // Drops the pending request so a later confirm has nothing to act on.
        _pendingSwitch = null;
        SwitchConfirmTarget = string.Empty;
        IsSwitchConfirmOpen = false;
    }

    [RelayCommand(CanExecute = nameof(CanConfirmSwitch))]
    private async Task ConfirmSwitchAsync(CancellationToken cancellationToken)
    {
        var epoch = _stateEpoch;
        // With nothing pending, confirming just resets the dialog.
        if (_pendingSwitch is not { } pending)
        {
            CancelSwitch();
            return;
        }

        // Cleared before the await, so a repeated confirm finds nothing to send.
        _pendingSwitch = null;
        IsSwitchConfirmOpen = false;
        IsWorking = true;
        using var busy = _host.BeginBusy();
        try
        {
            ErrorText = string.Empty;
            _host.SetStatus("Status.NetAccelSwitching", pending.Describe);
            NetAccelStateResult state;
            // All-flows switches reuse SetPinnedRelayAsync with migrateLiveFlows true; a single
            // flow uses SwitchFlowAsync.
            if (pending.MigrateAllFlows)
            {
                state = await _gateway.SetPinnedRelayAsync(
                        _host.Entitlement,
                        pending.RelayId,
                        cancellationToken,
                        migrateLiveFlows: true)
                    .ConfigureAwait(true);
            }
            else
            {
                state = await _gateway.SwitchFlowAsync(
                        _host.Entitlement,
                        pending.RemoteIp,
                        pending.RemotePort,
                        pending.RelayId,
                        cancellationToken)
                    .ConfigureAwait(true);
            }

            ApplyState(state, epoch);
            _host.SetStatus("Status.NetAccelSwitchAccepted", pending.Describe);
            _host.AppendActionLog(
                Loc.Instance["NetAccel.ModuleTitle"],
                "NetAccel.Log.SwitchRequested",
                pending.Describe);
        }
        catch (SoldaZaServiceException ex)
        {
            SetError(ex);
            _host.SetStatusError(
                "Status.NetAccelSwitchFailed",
                ex.Code,
                NetAccelFormat.MaskAddressesInText(ex.Detail));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            SetError(ex);
        }
        finally
        {
            IsWorking = false;
            // The confirm text is cleared on every outcome, including cancellation.
            SwitchConfirmTarget = string.Empty;
        }
    }

    private bool CanConfirmSwitch() => _gateway.IsAvailable && !IsWorking;

    [RelayCommand(CanExecute = nameof(CanClearFlowChoice))]
    private async Task ClearFlowChoiceAsync(
        NetAccelFlowRow row,
        CancellationToken cancellationToken)
    {
        var epoch = _stateEpoch;
        // Rows without CanClearUserChoice return without a call, as CanClearFlowChoice also
        // requires.
        if (row is not { CanClearUserChoice: true })
        {
            return;
        }

        IsWorking = true;
        using var busy = _host.BeginBusy();
        try
        {
            ErrorText = string.Empty;
            // The cleared status is shown before the service replies; a failure replaces it with
            // the switch-failed error.
            _host.SetStatus("Status.NetAccelChoiceCleared", row.EndpointText);
            var state = await _gateway.ClearFlowChoiceAsync(
                    _host.Entitlement,
                    row.RemoteIp,
                    row.RemotePort,
                    cancellationToken)
                .ConfigureAwait(true);
            ApplyState(state, epoch);
            _host.AppendActionLog(
                Loc.Instance["NetAccel.ModuleTitle"],
                "NetAccel.Log.ChoiceCleared",
                row.EndpointText);
        }
        catch (SoldaZaServiceException ex)
        {
            SetError(ex);
            _host.SetStatusError(
                "Status.NetAccelSwitchFailed",
                ex.Code,
                NetAccelFormat.MaskAddressesInText(ex.Detail));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            SetError(ex);
        }
        finally
        {
            IsWorking = false;
        }
    }

    private bool CanClearFlowChoice(NetAccelFlowRow row) =>
        _gateway.IsAvailable &&
        !IsWorking &&
        row is { CanClearUserChoice: true };

    [RelayCommand(CanExecute = nameof(CanImportConfig))]
    private async Task ImportConfigAsync(CancellationToken cancellationToken)
    {
        var epoch = _stateEpoch;
        var wgQuickConf = ConfigDraft;
        // The display name is trimmed but the config text is sent as typed; drafts are cleared only after
        // a successful import.
        var displayName = DisplayNameDraft.Trim();
        IsWorking = true;
        using var busy = _host.BeginBusy();
        try
        {
            ErrorText = string.Empty;
            _host.SetStatus("Status.NetAccelImporting");
            var state = await _gateway.ImportConfigAsync(
                    _host.Entitlement,
                    wgQuickConf,
                    displayName,
                    cancellationToken)
                .ConfigureAwait(true);
            ApplyState(state, epoch);
            ConfigDraft = string.Empty;
            DisplayNameDraft = string.Empty;
            // EndpointText is read after ApplyState, so it reflects the imported config.
            _host.SetStatus("Status.NetAccelImported", EndpointText);
            _host.AppendActionLog(
                Loc.Instance["NetAccel.ModuleTitle"],
                "NetAccel.Log.Imported",
                EndpointText);
        }
        catch (SoldaZaServiceException ex)
        {
            SetError(ex);
            _host.SetStatusError(
                "Status.NetAccelImportFailed",
                ex.Code,
                NetAccelFormat.MaskAddressesInText(ex.Detail));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            SetError(ex);
        }
        finally
        {
            IsWorking = false;
        }
    }

    /// <summary>
    /// A whitespace-only draft disables import, though the untrimmed text is what gets sent.
    /// </summary>
    private bool CanImportConfig() =>
        _gateway.IsAvailable &&
        !IsWorking &&
        ConfigDraft.Trim().Length != 0;
}
