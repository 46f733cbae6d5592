/*
 * Implements the relay commands (remove, load demo configs, retry setup), error-text formatting,
 * the overview panel's properties and the smart-route preparation state machine for the network
 * acceleration view model. Each command holds IsWorking and a host busy scope while it runs,
 * captures _stateEpoch, and hands each state returned by the gateway to ApplyState with that
 * epoch. Once _stateReadFailed is set, the overview properties show an unknown value instead of
 * live readings. Step is derived from BaseStep and then adjusted for suspended observation and
 * wait timeouts, and the preparation stage, texts and progress are all computed from Step. Because
 * every displayed value here is computed, RaiseDerived and RaiseOverviewPanel must be called after
 * changes so the bindings re-read them.
 */
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Localization;
using Google.Protobuf.WellKnownTypes;

namespace SoldaZa.Presentation.Network;

public sealed partial class NetAccelViewModel : ObservableObject
{
    /// <summary>
    /// Retry is offered only when no command is running, the gateway and smart route are usable,
    /// and the selected relay is active and either awaits recovery, reports a setup error, or sits
    /// in the handshake stage with its tunnel down.
    /// </summary>
    public bool CanRetryRelaySetup =>
        !IsWorking
        && _gateway.IsAvailable
        && _host.CanUseSmartRoute
        && SelectedRelay is { Active: true } relay
        && (relay.RecoveryPending
            || relay.SetupError != ErrorCode.Unspecified
            || (relay.SetupStage == NetAccelSetupStage.Handshake && !relay.TunnelUp));

    internal void InvalidateRouteReadback() => MarkStateReadFailed();

    /// <summary>
    /// Runs only once: the first call sets the flag, refreshes continuity and re-raises the
    /// overview panel, and later calls return at once. Nothing here clears the flag.
    /// </summary>
    private void MarkStateReadFailed()
    {
        if (_stateReadFailed) return;
        _stateReadFailed = true;
        RefreshContinuity();
        RaiseOverviewPanel();
    }

    [RelayCommand(CanExecute = nameof(CanRemoveRelay))]
    private async Task RemoveRelayAsync(NetAccelRelayRow? relay, CancellationToken cancellationToken)
    {
        // The epoch is read before the await, so the state returned after removal is applied with
        // the epoch that was current when the command started.
        var epoch = _stateEpoch;
        if (relay is null) return;
        // The log text is built from the row before the call, so the same name and endpoint reach
        // the action log after the relay is gone.
        var described = Loc.Instance.Format("NetAccel.RelayLogFormat", relay.NameText, relay.EndpointText);
        IsWorking = true;
        using var busy = _host.BeginBusy();
        try
        {
            ErrorText = string.Empty;
            _host.SetStatus("Status.NetAccelRemoving", relay.NameText);
            // ConfigureAwait(true) resumes on the captured context, because ApplyState and the
            // status updates that follow touch bound state.
            var state = await _gateway.RemoveRelayAsync(relay.RelayId, cancellationToken).ConfigureAwait(true); ApplyState(state, epoch);
            _host.SetStatus("Status.NetAccelRemoved", relay.NameText);
            _host.AppendActionLog(Loc.Instance["NetAccel.ModuleTitle"], "NetAccel.Log.RelayRemoved", described);
        }
        catch (SoldaZaServiceException ex)
        {
            SetError(ex);
            _host.SetStatusError(
                "Status.NetAccelRemoveFailed",
                ex.Code,
                NetAccelFormat.MaskAddressesInText(ex.Detail));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The filter lets cancellation propagate to the command instead of becoming error
            // text; the finally block still clears IsWorking.
            SetError(ex);
        }
        finally
        {
            IsWorking = false;
        }
    }

    /// <summary>
    /// A null row, an unavailable gateway or a running command disables removal.
    /// </summary>
    private bool CanRemoveRelay(NetAccelRelayRow? relay) =>
        relay is not null && _gateway.IsAvailable && !IsWorking;
    [RelayCommand(CanExecute = nameof(CanLoadDemoRelays))]
    private async Task LoadDemoRelaysAsync(CancellationToken cancellationToken)
    {
        var epoch = _stateEpoch;
        // An empty demo folder sets error text naming the folder and returns before IsWorking is
        // set, so no busy state is entered.
        var configs = _demoRelays.Load();
        if (configs.Count == 0)
        {
            ErrorText = Loc.Instance.Format("NetAccel.DemoFolderEmptyFormat", _demoRelays.FolderPath);
            return;
        }

        IsWorking = true;
        using var busy = _host.BeginBusy();
        try
        {
            ErrorText = string.Empty;
            _host.SetStatus("Status.NetAccelDemoLoading");
            var loaded = 0;
            var failed = new List<string>();
            SoldaZaServiceException? lastServiceError = null;
            // Configs are imported one at a time, and each success is applied at once. A service
            // error on one config is recorded and the loop moves on. Any other exception leaves
            // the loop, skips the remaining configs and is handled by the outer catch.
            foreach (var config in configs)
            {
                try
                {
                    var result = await _gateway.ImportConfigAsync(
                        _host.Entitlement,
                        config.WgQuickConf,
                        config.Name,
                        cancellationToken).ConfigureAwait(true);
                    ApplyState(result, epoch);
                    loaded++;
                }
                catch (SoldaZaServiceException ex)
                {
                    lastServiceError = ex;
                    failed.Add(config.Name);
                }
            }

            // For example, with three configs of which two import and one named "b" fails, the
            // summary reports 2 of 3 and the error text adds "b"; several failures are joined with
            // commas.
            var summary = Loc.Instance.Format("NetAccel.DemoLoadedFormat", loaded, configs.Count);
            if (failed.Count != 0)
            {
                ErrorText = Loc.Instance.Format(
                    "NetAccel.DemoFailedFormat",
                    summary,
                    string.Join(", ", failed));
            }

            // The status bar shows an error only when nothing was imported, using the last service
            // error's code and masked detail. Any partial success shows the summary instead, even
            // though the error text still lists the failures.
            if (loaded == 0 && lastServiceError is not null)
            {
                _host.SetStatusError(
                    "Status.NetAccelDemoFailed",
                    lastServiceError.Code,
                    NetAccelFormat.MaskAddressesInText(lastServiceError.Detail));
            }
            else
            {
                _host.SetStatus("Status.NetAccelDemoLoaded", summary);
            }
            // The action log gets the summary in every case, including when no config was
            // imported.
            _host.AppendActionLog(Loc.Instance["NetAccel.ModuleTitle"], "NetAccel.Log.DemoLoaded", summary);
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
    /// Demo loading is limited to dev builds and also needs an available gateway and no running
    /// command.
    /// </summary>
    private bool CanLoadDemoRelays() => IsDevBuild && _gateway.IsAvailable && !IsWorking;

    [RelayCommand(CanExecute = nameof(CanRetryRelaySetup))]
    private async Task RetryRelaySetupAsync(CancellationToken cancellationToken)
    {
        // The guard is checked again at run time, since state can change between the CanExecute
        // check and execution.
        if (!CanRetryRelaySetup || SelectedRelay is not { } relay) return;
        // Incrementing the epoch invalidates older operations. After the await, the result,
        // cancellation text and error are applied only if no other code has raised the epoch in
        // the meantime.
        var epoch = ++_stateEpoch;
        IsChangingEnabled = true;
        IsWorking = true;
        using var busy = _host.BeginBusy();
        // The linked source ends the call on caller cancellation or after 8 seconds. It is
        // published in _pendingEnableCancellation while the call runs.
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        operation.CancelAfter(TimeSpan.FromSeconds(8));
        _pendingEnableCancellation = operation;
        try
        {
            ErrorText = string.Empty;
            // WaitAsync stops the wait on the same token even if the gateway task does not observe
            // it, so the timeout always surfaces here as an OperationCanceledException.
            var result = await _gateway.RetryRelayAsync(_host.Entitlement, relay.RelayId, operation.Token)
                .WaitAsync(operation.Token)
                .ConfigureAwait(true);
            // The result is also dropped if smart routing became unusable while the call was
            // pending.
            if (epoch == _stateEpoch && _host.CanUseSmartRoute) ApplyState(result, epoch);
        }
        catch (OperationCanceledException)
        {
            // Both caller cancellation and the 8-second timeout end here, and the text reports the
            // outcome as unconfirmed rather than as a failure.
            if (epoch == _stateEpoch) ErrorText = Loc.Instance["Freemium.OperationUnconfirmed"];
        }
        catch (Exception ex)
        {
            if (epoch == _stateEpoch) SetError(ex);
        }
        finally
        {
            // The field is cleared only if it still holds this source, so a source stored by a
            // newer operation is kept.
            if (ReferenceEquals(_pendingEnableCancellation, operation)) _pendingEnableCancellation = null;
            IsChangingEnabled = false;
            IsWorking = false;
            // The command and its guard are re-notified after IsWorking is cleared, so the retry
            // button re-evaluates with the final state.
            RetryRelaySetupCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(CanRetryRelaySetup));
        }
    }

    /// <summary>
    /// Refreshes the workspace first and then raises change notifications for each computed
    /// property that depends on the current state, including the retry command's CanExecute.
    /// </summary>
    private void RaiseDerived()
    {
        RefreshWorkspace();
        OnPropertyChanged(nameof(AuthorizationStatusText));
        OnPropertyChanged(nameof(StatusText));
        OnPropertyChanged(nameof(ReasonText));
        OnPropertyChanged(nameof(IsRouting));
        OnPropertyChanged(nameof(NeedsAttention));
        OnPropertyChanged(nameof(GameProcessText));
        OnPropertyChanged(nameof(GameStateText));
        RetryRelaySetupCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(CanRetryRelaySetup));
        OnPropertyChanged(nameof(CanToggleEnabled));
        OnPropertyChanged(nameof(CanToggleOptions));
        OnPropertyChanged(nameof(IsDebugRelaxed));
        OnPropertyChanged(nameof(RouteCountText));
        OnPropertyChanged(nameof(RelayLegText));
        OnPropertyChanged(nameof(HandshakeText));
        OnPropertyChanged(nameof(EndpointText));
        OnPropertyChanged(nameof(IsPinned));
        OnPropertyChanged(nameof(HasPinnedFlow));
        OnPropertyChanged(nameof(HasChartTarget));
        OnPropertyChanged(nameof(ChartTargetText));
        OnPropertyChanged(nameof(ChartComparisonText));
        OnPropertyChanged(nameof(ChartMeasurementNoteText));
        OnPropertyChanged(nameof(ChartGainText));
        OnPropertyChanged(nameof(IsChartGainPositive));
        OnPropertyChanged(nameof(AutoHintText));
        OnPropertyChanged(nameof(IsAutoHintVisible));
        OnPropertyChanged(nameof(PrimaryFlow));
        OnPropertyChanged(nameof(HasPrimaryFlow));
        OnPropertyChanged(nameof(PrimaryGainText));
        OnPropertyChanged(nameof(PrimaryDirectText));
        OnPropertyChanged(nameof(PrimaryRelayText));
        OnPropertyChanged(nameof(IsPrimaryGainPositive));
    }

    /// <summary>
    /// Catalog failures map to a localized key built from the failure name. Service errors show the
    /// localized error code, with the detail appended in masked form only when it is non-empty. Any
    /// other exception shows its raw message.
    /// </summary>
    private void SetError(Exception ex)
    {
        if (ex is NetAccelCatalogException catalog)
        {
            ErrorText = Loc.Instance["NetAccel.Catalog." + catalog.Failure];
            return;
        }
        if (ex is not SoldaZaServiceException serviceError)
        {
            ErrorText = ex.Message;
            return;
        }
        var code = Loc.Instance[LocKeys.ForErrorCode(serviceError.Code)];
        ErrorText = serviceError.Detail.Length == 0
            ? code
            : Loc.Instance.Format("NetAccel.ErrorFormat", code,
                NetAccelFormat.MaskAddressesInText(serviceError.Detail));
    }

    /// <summary>
    /// When the state read has failed, the overview properties below report unknown or empty values
    /// instead of stale live data.
    /// </summary>
    public bool IsOverviewReadLost => _stateReadFailed;
    private bool HasLiveTarget => !_stateReadFailed && HasChartTarget;
    public bool IsOverviewRouting => !_stateReadFailed && IsRouting;
    /// <summary>
    /// Shows the relay latency when the primary flow is routed and the direct latency otherwise,
    /// and unknown when there is no live target.
    /// </summary>
    public string CurrentPathLatencyText => HasLiveTarget
        ? (IsPrimaryRouted ? PrimaryRelayText : PrimaryDirectText)
        : Loc.Instance["NetAccel.Unknown"];
    public string OverviewDirectText => _stateReadFailed
        ? Loc.Instance["NetAccel.Unknown"]
        : ConnectionDirectText;
    public string OverviewRelayText => _stateReadFailed
        ? Loc.Instance["NetAccel.Unknown"]
        : ConnectionRelayText;
    public string OverviewGainText => _stateReadFailed
        ? Loc.Instance["NetAccel.Unknown"]
        : ChartGainText;
    public bool HasPrimaryGainMeasurement => HasLiveTarget && PrimaryFlow.HasMeasurement;
    /// <summary>
    /// The share of direct RTT saved by the relay. For example, a gain of 12000 us on a direct RTT
    /// of 40000 us gives 0.3. It is clamped to the range 0 to 1, and the DirectRttUs &gt; 0 check
    /// avoids division by zero. It is 0 when the read failed, the flow is not routed, there is no
    /// measurement or the gain is not positive.
    /// </summary>
    public double RouteImprovementRatio {
        get {
            if (!_stateReadFailed && IsPrimaryRouted && PrimaryFlow is { HasMeasurement: true } flow
                && flow.IsGainPositive && flow.DirectRttUs > 0)
            {
                return Math.Clamp((double)flow.GainUs / flow.DirectRttUs, 0d, 1d);
            }
            return 0;
        }
    }

    /// <summary>
    /// A ratio of 0.3 is formatted as 30. A ratio of 0 yields an empty string, so nothing is shown
    /// without a positive routed gain.
    /// </summary>
    public string RouteImprovementText => RouteImprovementRatio > 0
        ? Loc.Instance.Format(
            "NetAccel.Overview.ImprovementFormat",
            Math.Round(RouteImprovementRatio * 100))
        : string.Empty;
    public string PrimaryRegionText => HasChartTarget ? PrimaryFlow.EvidenceRegion : string.Empty;
    /// <summary>
    /// A prepared game name wins. Otherwise the game process is shown together with the primary
    /// region when one is known, or alone when it is not.
    /// </summary>
    public string OverviewTargetText => PreparedGameText.Length > 0
        ? PreparedGameText
        : PrimaryRegionText.Length > 0
            ? Loc.Instance.Format("NetAccel.Overview.TargetFormat", GameProcessText, PrimaryRegionText)
            : GameProcessText;
    /// <summary>
    /// Precedence: no service, then lost state read, then the connection status when non-empty, and
    /// finally the general status text.
    /// </summary>
    public string OverviewStageText => IsServiceAvailable
        ? (_stateReadFailed
            ? Loc.Instance["NetAccel.Overview.ReadLost"]
            : (ConnectionStatusText.Length > 0 ? ConnectionStatusText : StatusText))
        : Loc.Instance["NetAccel.Overview.NoService"];

    public string OverviewPathText => HasLiveTarget ? PrimaryFlow.PathRelayText : string.Empty;
    /// <summary>
    /// Kept separate from RaiseDerived so MarkStateReadFailed can refresh only the overview panel.
    /// </summary>
    private void RaiseOverviewPanel()
    {
        OnPropertyChanged(nameof(IsOverviewReadLost));
        OnPropertyChanged(nameof(IsOverviewRouting));
        OnPropertyChanged(nameof(CurrentPathLatencyText));
        OnPropertyChanged(nameof(OverviewDirectText));
        OnPropertyChanged(nameof(OverviewRelayText));
        OnPropertyChanged(nameof(OverviewGainText));
        OnPropertyChanged(nameof(HasPrimaryGainMeasurement));
        OnPropertyChanged(nameof(RouteImprovementRatio));
        OnPropertyChanged(nameof(RouteImprovementText));
        OnPropertyChanged(nameof(PrimaryRegionText));
        OnPropertyChanged(nameof(OverviewTargetText));
        OnPropertyChanged(nameof(OverviewStageText));
        OnPropertyChanged(nameof(OverviewPathText));
    }

    /// <summary>
    /// Starts from BaseStep and applies two overrides. While observation is suspended, any step
    /// outside the listed neutral, ready and authority-failure steps becomes ObservationStopped.
    /// Verifying, Discovering and Connecting turn into their failure steps once the wait start is
    /// known and PreparationWaitLimit has elapsed; Measuring never times out. A timed-out
    /// Connecting counts as a measurement failure if a relay tunnel is up and as a connection
    /// failure otherwise.
    /// </summary>
    private PreparationStep Step
    {
        get
        {
            var step = BaseStep();
            if (_preparationObservationSuspended
                && step is not (PreparationStep.None or PreparationStep.Opening
                    or PreparationStep.AwaitingAuthority or PreparationStep.Ready
                    or PreparationStep.ReadyWithoutTarget or PreparationStep.FailedAuthority))
                return PreparationStep.ObservationStopped;
            if (step is PreparationStep.Verifying or PreparationStep.Discovering or PreparationStep.Connecting &&
                _preparationWaitStartedAt is { } startedAt &&
                _timeProvider.GetElapsedTime(startedAt) >= PreparationWaitLimit)
                return step switch
                {
                    PreparationStep.Verifying => PreparationStep.FailedStart,
                    PreparationStep.Discovering => PreparationStep.FailedDiscovery,
                    _ => HasRelayTunnel ? PreparationStep.FailedMeasurement : PreparationStep.FailedConnection
                };
            return step;
        }
    }
    /// <summary>
    /// The TunnelDown status counts as having no tunnel, even if a relay row still reports its tunnel
    /// as up.
    /// </summary>
    private bool HasRelayTunnel => Status != NetAccelStatus.TunnelDown
        && Relays.Any(relay => relay.Active && relay.TunnelUp);
    /// <summary>
    /// The checks run in order, and the first match wins. For example, a pending authorization with
    /// no license while authority is stopped gives FailedAuthority rather than Opening. A running
    /// game or an Active or Degraded status gives None, which hides the preparation panel.
    /// </summary>
    private PreparationStep BaseStep()
    {
        if (!_gateway.IsAvailable) return PreparationStep.None;
        if ((RequestedEnabled || IsAuthorizationPending) && !_host.HasSmartRouteLicense
            && _host.IsSmartRouteAuthorityStopped) return PreparationStep.FailedAuthority;
        if (IsAuthorizationPending) return PreparationStep.Opening;
        if (!RequestedEnabled) return PreparationStep.None;
        if (IsChangingEnabled) return PreparationStep.Opening;
        if (!HasState || _stateReadFailed || RecoveryPending) return PreparationStep.None;
        if (!_host.HasSmartRouteLicense) return PreparationStep.AwaitingAuthority;
        if (!ServiceEnabled) return PreparationStep.Verifying;
        if (GameRunning || Status is NetAccelStatus.Active or NetAccelStatus.Degraded) return PreparationStep.None;
        var continuity = Status is not NetAccelStatus.TunnelDown;
        // A completed preparation counts as Ready only while the status is not TunnelDown; otherwise
        // it drops back to Connecting.
        if (_preparation is { Phase: not NetAccelPreparationPhase.Unspecified and var phase })
            return phase is NetAccelPreparationPhase.Complete
                ? continuity ? PreparationStep.Ready : PreparationStep.Connecting
                : PreparationStep.Measuring;
        // Used only when no preparation campaign phase is known. NoneFound counts as ready only
        // while a relay tunnel is up. Without a tunnel, and for every other discovery value, the
        // step stays Connecting.
        return _targetDiscovery switch
        {
            NetAccelTargetDiscovery.Failed => PreparationStep.FailedDiscovery,
            NetAccelTargetDiscovery.Running => PreparationStep.Discovering,
            NetAccelTargetDiscovery.NoneFound when HasRelayTunnel => PreparationStep.ReadyWithoutTarget,
            _ => PreparationStep.Connecting
        };
    }
    /// <summary>
    /// Groups the steps into the stages shown by the UI. ObservationStopped and every failure step
    /// map to Failed, and None maps to None.
    /// </summary>
    public SmartRoutePreparationStage PreparationStage => Step switch
    {
        PreparationStep.Opening or PreparationStep.AwaitingAuthority or PreparationStep.Verifying
            => SmartRoutePreparationStage.Starting,
        PreparationStep.Discovering or PreparationStep.Connecting or PreparationStep.Measuring
            => SmartRoutePreparationStage.Preparing,
        PreparationStep.Ready or PreparationStep.ReadyWithoutTarget => SmartRoutePreparationStage.Ready,
        PreparationStep.FailedStart or PreparationStep.FailedDiscovery or PreparationStep.FailedConnection
            or PreparationStep.FailedMeasurement or PreparationStep.FailedAuthority
            or PreparationStep.ObservationStopped => SmartRoutePreparationStage.Failed,
        _ => SmartRoutePreparationStage.None
    };
    /// <summary>
    /// These flags read PreparationStage, so they follow the timeout and suspension overrides in
    /// Step.
    /// </summary>
    public bool ShowsPreparation => PreparationStage != SmartRoutePreparationStage.None;
    public bool IsPreparationInProgress => PreparationStage is SmartRoutePreparationStage.Starting or SmartRoutePreparationStage.Preparing;
    public bool IsReadyForGame => PreparationStage == SmartRoutePreparationStage.Ready;
    public bool HasPreparationFailure => PreparationStage == SmartRoutePreparationStage.Failed;
    /// <summary>
    /// ObservationStopped has its own title, while every other step uses the title of its stage.
    /// </summary>
    public string PreparationTitleText => Step == PreparationStep.ObservationStopped
        ? Loc.Instance["NetAccel.Prep.ObservationStoppedTitle"]
        : PreparationStage switch
        {
            SmartRoutePreparationStage.Starting or SmartRoutePreparationStage.Preparing => Loc.Instance["NetAccel.Prep.Preparing"],
            SmartRoutePreparationStage.Ready => Loc.Instance["NetAccel.Prep.Ready"],
            SmartRoutePreparationStage.Failed => Loc.Instance["NetAccel.Prep.Failed"],
            _ => string.Empty
        };
    /// <summary>
    /// Verifying shows the continuity status when it is non-empty and the generic starting text
    /// otherwise. Connecting tells apart waiting for a tunnel from starting measurement once a
    /// tunnel is up.
    /// </summary>
    public string PreparationStepText => Step switch
    {
        PreparationStep.Opening => Loc.Instance["NetAccel.Prep.Starting"],
        PreparationStep.AwaitingAuthority => Loc.Instance["NetAccel.Prep.AwaitingAuthority"],
        PreparationStep.Verifying => ContinuityStatusText is { Length: > 0 } s ? s : Loc.Instance["NetAccel.Prep.Starting"],
        PreparationStep.Discovering => Loc.Instance["NetAccel.Prep.Discovering"],
        PreparationStep.Connecting => Loc.Instance[HasRelayTunnel ? "NetAccel.Prep.StartingMeasurement" : "NetAccel.Prep.Connecting"],
        PreparationStep.Measuring => HasPregamePreparation
            ? Loc.Instance.Format("NetAccel.Prep.MeasuringFormat", _preparation!.GameName)
            : Loc.Instance["NetAccel.Prep.Measuring"],
        PreparationStep.Ready or PreparationStep.ReadyWithoutTarget => Loc.Instance["NetAccel.Prep.StartGame"],
        PreparationStep.FailedStart => Loc.Instance["NetAccel.Prep.FailedStart"],
        PreparationStep.FailedDiscovery => Loc.Instance["NetAccel.Prep.FailedDiscovery"],
        PreparationStep.FailedConnection => Loc.Instance["NetAccel.Prep.FailedConnection"],
        PreparationStep.FailedMeasurement => Loc.Instance["NetAccel.Prep.FailedMeasurement"],
        PreparationStep.FailedAuthority => Loc.Instance["NetAccel.Prep.FailedAuthority"],
        PreparationStep.ObservationStopped => Loc.Instance["NetAccel.Prep.ObservationStopped"],
        _ => string.Empty
    };
    /// <summary>
    /// A Ready step whose campaign ended on its deadline gets the partial note. Otherwise it gets
    /// the relay note if any region favoured the relay, and the direct note if none did.
    /// </summary>
    public string PreparationNoteText => Step switch
    {
        PreparationStep.Opening or PreparationStep.AwaitingAuthority or PreparationStep.Verifying or PreparationStep.Discovering or PreparationStep.Connecting or PreparationStep.Measuring => Loc.Instance["NetAccel.Prep.NotReadyYet"],
        PreparationStep.Ready => Loc.Instance[_preparation is
            { CompletionReason: NetAccelPreparationReason.Deadline }
            ? "NetAccel.Prep.ReadyPartialNote"
            : _preparation is { RelayAdvantageRegions: > 0 }
                ? "NetAccel.Prep.ReadyRelayNote"
                : "NetAccel.Prep.ReadyDirectNote"],
        PreparationStep.ReadyWithoutTarget => Loc.Instance["NetAccel.Prep.ReadyNoTargetNote"],
        PreparationStep.FailedStart or PreparationStep.FailedDiscovery or PreparationStep.FailedConnection or PreparationStep.FailedMeasurement => Loc.Instance["NetAccel.Prep.FailedNote"],
        PreparationStep.FailedAuthority => Loc.Instance["NetAccel.Prep.FailedAuthorityNote"],
        PreparationStep.ObservationStopped => Loc.Instance["NetAccel.Prep.ObservationStoppedNote"],
        _ => string.Empty
    };
    public bool HasPreparationPercent => Step == PreparationStep.Measuring;
    /// <summary>
    /// Unfinished steps read the high-water mark capped at MaxUnfinishedProgress, so the bar never
    /// shows complete until a Ready step sets it to 1. Failure and None steps show 0.
    /// </summary>
    public double PreparationProgress => Step switch
    {
        PreparationStep.Opening or PreparationStep.AwaitingAuthority or PreparationStep.Verifying or PreparationStep.Discovering or PreparationStep.Connecting or PreparationStep.Measuring => Math.Min(MaxUnfinishedProgress, _progressHighWater),
        PreparationStep.Ready or PreparationStep.ReadyWithoutTarget => 1,
        _ => 0
    };
    public string PreparationPercentText => HasPreparationPercent
        ? Loc.Instance.Format("NetAccel.Prep.PercentFormat", PreparationPercent)
        : string.Empty;
    /// <summary>
    /// The tiny offset guards against floating-point error before Floor. For example, 0.29 * 100
    /// evaluates to 28.999999999999996, which would floor to 28 instead of 29.
    /// </summary>
    private int PreparationPercent => (int)Math.Floor(
        (Math.Min(MaxUnfinishedProgress, _progressHighWater) * 100) + 0.000000001);
    /// <summary>
    /// Fixed fractions for the early steps. While a campaign phase is known, Connecting and
    /// Measuring advance from MeasuringStart by up to 0.80 of campaign progress; for example,
    /// campaign progress of 0.5 gives MeasuringStart + 0.4.
    /// </summary>
    private double StagedProgress(PreparationStep step) => step switch
    {
        PreparationStep.Opening or PreparationStep.AwaitingAuthority => 0.05,
        PreparationStep.Verifying => 0.10,
        PreparationStep.Discovering => 0.15,
        PreparationStep.Connecting or PreparationStep.Measuring => _preparation is
            { Phase: not NetAccelPreparationPhase.Unspecified and var phase }
            ? MeasuringStart + (0.80 * CampaignProgress(_preparation))
            : MeasuringStart,
        PreparationStep.Ready or PreparationStep.ReadyWithoutTarget => 1,
        _ => 0
    };
}
