/*
 * Coordinates a retry of the smart-route preparation, tracks how far that preparation has got, and
 * derives the text shown on the connection tiles and detail panels. RetryPreparationCommand may
 * first stop a running service through StopForRetryAsync. It re-enables only if its intent
 * generation is still current. ObservePreparation turns the current step into shared timers, a
 * per-campaign progress high-water mark and a captured failure anchor, which
 * NeedsPreparationObservation, ContinueFailedStartAsync and the progress text read. Each state
 * change is published through RaisePreparation or RefreshWorkspace, which must run after the
 * fields they expose have been updated.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Network;

public sealed partial class NetAccelViewModel : ObservableObject
{
    [RelayCommand(CanExecute = nameof(CanRetryPreparation))]
    private async Task RetryPreparationAsync(CancellationToken cancellationToken)
    {
        // The command's CanExecute already checks this, but the flag is checked again because a
        // direct ExecuteAsync call, such as the one in ContinueFailedStartAsync, can arrive after
        // the state has changed.
        if (!CanRetryPreparation)
        {
            return;
        }

        // Each retry takes a new generation number, so any earlier retry or stop still awaiting
        // the gateway sees a mismatch and gives up instead of acting on this one's behalf.
        var intent = ++_intentGeneration;
        _explicitIntent = true;
        HoldAutomaticRecovery();
        // A service that is running or waiting on recovery is stopped first; if that stop fails,
        // is cancelled or is overtaken, the retry ends here and leaves ErrorText as set by the
        // stop.
        if ((ServiceEnabled || RecoveryPending)
            && !await StopForRetryAsync(intent, cancellationToken).ConfigureAwait(true))
        {
            return;
        }
        if (intent != _intentGeneration || !RequestedEnabled)
        {
            // The user restored another owner or turned the feature off. A
            // stale quick action must not retarget or start the other owner.
            return;
        }

        // Recovery is reset and the attempt's timers and progress are cleared before enabling, so
        // the new attempt starts its observation clock and progress high-water mark afresh.
        ResetAutomaticRecovery();
        ResetPreparationAttempt();
        await SetEnabledAsync(cancellationToken).ConfigureAwait(true);
        // The host's account connection is retried only after the enable request has completed,
        // whether or not it succeeded.
        _host.RetryAccountConnectionForFeatureIntent();
    }

    // Retry may replace a service running a different local-config campaign.
    // Turning that service off first prevents the new click or saved intent
    // from joining work the owner may never publish.
    private async Task<bool> StopForRetryAsync(long intent, CancellationToken cancellationToken)
    {
        // Advancing the epoch before the call means any state result stamped with the earlier
        // value is older than this stop; the result is then applied under a further epoch.
        ++_stateEpoch;
        // While this flag is set, ObservePreparation only republishes and leaves the attempt's
        // timers and progress untouched, because the stop would otherwise look like the feature
        // being switched off.
        _stoppingForPreparationRetry = true;
        IsChangingEnabled = true;
        IsWorking = true;
        var busy = _host.BeginBusy();
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The gateway call is given five seconds; WaitAsync also bounds the await itself, so a
        // gateway that ignores the token still ends up in the cancellation branch.
        operation.CancelAfter(TimeSpan.FromSeconds(5));
        try
        {
            ErrorText = string.Empty;
            var result = await _gateway
                .SetEnabledAsync(_host.Entitlement, false, operation.Token)
                .WaitAsync(operation.Token)
                .ConfigureAwait(true);
            // If the user retried again or turned the feature off while awaiting, the result is
            // not applied and the caller is told not to continue.
            if (intent != _intentGeneration || !RequestedEnabled)
            {
                return false;
            }
            ApplyState(result, ++_stateEpoch);
            // Success means the service reports both disabled and not recovery-pending; any other
            // result leaves the service state unclear, so the retry stops with a warning.
            if (!result.Enabled && !result.RecoveryPending)
            {
                return true;
            }
            ErrorText = Loc.Instance["Freemium.OperationUnconfirmed"];
            return false;
        }
        catch (OperationCanceledException)
        {
            // A stale stop does not overwrite the error text of a newer intent.
            if (intent == _intentGeneration)
            {
                ErrorText = Loc.Instance["Freemium.OperationUnconfirmed"];
            }
            return false;
        }
        catch (Exception ex)
        {
            if (intent == _intentGeneration)
            {
                SetError(ex);
            }
            return false;
        }
        finally
        {
            IsChangingEnabled = false;
            IsWorking = false;
            _stoppingForPreparationRetry = false;
            // Observation runs only after the stopping flag is cleared, so it sees the real step
            // again and can reset or restart timers for it.
            ObservePreparation();
            busy.Dispose();
            OnPropertyChanged(nameof(CanToggleEnabled));

            // An enable request queued while this stop held the toggle is replayed only if it
            // still matches the requested state. It uses no token, because the retry's token
            // belongs to a different operation.
            if (_queuedEnableIntent is { } queued)
            {
                _queuedEnableIntent = null;
                if (queued == RequestedEnabled)
                {
                    await SetEnabledAsync(CancellationToken.None).ConfigureAwait(true);
                }
            }
        }
    }

    private void ObservePreparation()
    {
        // This keeps the progress ratchet frozen across the retry's own stop.
        if (_stoppingForPreparationRetry && RequestedEnabled)
        {
            RaisePreparation();
            return;
        }

        var step = BaseStep();
        // The feature being off with no authorization pending, or a game running, ends the attempt
        // entirely. This reads as (off and not pending) or game running.
        if (!RequestedEnabled && !IsAuthorizationPending || GameRunning)
        {
            ResetPreparationAttempt();
        }
        else if (step is PreparationStep.Verifying)
        {
            // Verifying and awaiting authority are owned by other parts of the flow, so the
            // observation window and its final-read and suspension flags are cleared rather than
            // kept running.
            _preparationObservationStartedAt = null;
            _preparationFinalReadAttempted = false;
            _preparationObservationSuspended = false;
        }
        else if (step == PreparationStep.AwaitingAuthority)
        {
            _preparationObservationStartedAt = null;
            _preparationFinalReadAttempted = false;
            _preparationObservationSuspended = false;
        }
        else if (step is not (PreparationStep.None or PreparationStep.FailedAuthority))
        {
            // Any other active step starts the observation clock once and keeps the first
            // timestamp; None and FailedAuthority leave it as it is.
            _preparationObservationStartedAt ??= _timeProvider.GetTimestamp();
        }

        if (step == PreparationStep.None)
        {
            _progressCampaignId = 0;
            _progressHighWater = 0;
        }
        else
        {
            if (_preparation is { } observed)
            {
                // A new campaign id drops the high-water mark only when a previous campaign was
                // known. Example: high-water 0.6 under campaign 7, then campaign 8 arrives, so it
                // restarts at 0 before taking the staged value. Going from id 0 to campaign 5
                // keeps whatever was accumulated before the id appeared.
                if (observed.CampaignId != _progressCampaignId)
                {
                    // Reuse/discovery/measurement refinements inside one cycle
                    // are not regressions. A different cycle may legitimately
                    // measure less work than the last one.
                    if (_progressCampaignId != 0)
                    {
                        _progressHighWater = 0;
                    }
                    _progressCampaignId = observed.CampaignId;
                }
            }
            else if (_progressCampaignId != 0)
            {
                // Once the summary disappears, the campaign is forgotten, so the next summary
                // counts as a first campaign.
                _progressCampaignId = 0;
                _progressHighWater = 0;
            }
            // Progress only ratchets upward within a campaign, so a staged value that drops back
            // is never shown as a regression.
            _progressHighWater = Math.Max(_progressHighWater, StagedProgress(step));
        }

        if (step is PreparationStep.Discovering or PreparationStep.Connecting or PreparationStep.Measuring)
        {
            // The wait clock covers only the discovery, connecting and measuring steps; it keeps
            // its first timestamp across those steps and is cleared once the flow moves to
            // authority, opening or verifying.
            _preparationWaitStartedAt ??= _timeProvider.GetTimestamp();
        }
        else if (step is PreparationStep.AwaitingAuthority or PreparationStep.Opening or PreparationStep.Verifying)
        {
            _preparationWaitStartedAt = null;
        }

        // The authority anchor is captured once per attempt, on the first observation of a failed
        // start; ContinueFailedStartAsync compares later anchors against it.
        if (Step == PreparationStep.FailedStart && _failedStartAnchor is null)
        {
            _failedStartAnchor = _host.SmartRouteAuthorityAnchor;
        }
        RaisePreparation();
    }

    internal async Task ContinueFailedStartAsync()
    {
        // Scheduled recovery is session evidence, not authority that a start
        // failure was temporary. Manual Retry and benefit recovery already own
        // the next attempt through CanRetryPreparation.
        if (Step is not (PreparationStep.FailedStart or PreparationStep.ObservationStopped)
            || BaseStep() != PreparationStep.Verifying || GameRunning
            || AutomaticRecoveryAt is not null
            || !RetryPreparationCommand.CanExecute(null)
            || _failedStartAnchor is not { } anchor)
        {
            return;
        }
        var current = _host.SmartRouteAuthorityAnchor;
        // Only a nonempty anchor that differs from the one captured at failure and from the last
        // one already acted on starts a retry, so one authority change triggers at most one
        // automatic continue.
        if (current.Length == 0 || current == anchor || current == _autoContinuedAnchor)
        {
            return;
        }

        // This is recorded before awaiting and is not cleared by ResetPreparationAttempt, so
        // repeated calls during the retry cannot fire twice for the same anchor.
        _autoContinuedAnchor = current;
        // The anchor class is coarse on purpose: entitlement, instance, and
        // configuration. Never record the actual opaque string.
        DiagnosticTrail.Note(
            "smart_route",
            "failed start: automatic continue trigger=grant_or_service");
        await RetryPreparationCommand.ExecuteAsync(null).ConfigureAwait(true);
    }

    // Tokens are authority transitions, not data refreshes: grant, instance, or
    // config changes. Notifying here would convert a polling heartbeat into a
    // second polling loop; continuation runs only where failure evidence is.
    private void ResetPreparationAttempt()
    {
        // Only fields are cleared here; callers that need the UI updated must call
        // RaisePreparation or ObservePreparation afterwards.
        _failedStartAnchor = null;
        _preparationWaitStartedAt = null;
        _preparationObservationStartedAt = null;
        _preparationFinalReadAttempted = false;
        _preparationObservationSuspended = false;
        _progressCampaignId = 0;
        _progressHighWater = 0;
    }

    /// <summary>
    /// Observation is needed only while the clock runs. After PreparationObservationLimit has
    /// elapsed, one more read is allowed until RecordPreparationReadAttempt marks it done, and then
    /// this becomes false.
    /// </summary>
    internal bool NeedsPreparationObservation =>
        (RequestedEnabled || IsAuthorizationPending)
        && (_host.CanUseSmartRoute || _host.CanPreserveSmartRouteIntent || IsAuthorizationPending)
        && !GameRunning
        && !_host.IsSmartRouteAuthorityStopped
        && !IsReadyForGame
        && _preparationObservationStartedAt is { } started
        && (_timeProvider.GetElapsedTime(started) < PreparationObservationLimit
            || !_preparationFinalReadAttempted);

    // The UI clock only repaints when a real observation moves the visible step.
    internal void PublishPreparationClock()
    {
        // The published step is the one last recorded by RaisePreparation, so timer ticks that
        // leave the step unchanged raise nothing.
        if (_publishedPreparationStep != Step)
        {
            RaisePreparation();
        }
    }

    private void RecordPreparationReadAttempt()
    {
        // A read counts as the final one only when it happens after the observation limit has
        // passed; earlier reads leave the flag false.
        if (_preparationObservationStartedAt is { } started
            && _timeProvider.GetElapsedTime(started) >= PreparationObservationLimit)
        {
            _preparationFinalReadAttempted = true;
        }
    }

    internal void SuspendPreparationObservation()
    {
        // Suspension freezes the current ratchet rather than discarding it.
        // Engine timing must not buy readiness, and a later resumption must not
        // pretend the local work restarted from zero.
        if (!_preparationFinalReadAttempted || _preparationObservationSuspended || IsReadyForGame)
        {
            return;
        }

        _preparationObservationSuspended = true;
        RaisePreparation();
    }

    // One successful final snapshot covers discovery, measurement, and configuration.
    // Direct probes and fresh/reused relay outcomes share that same equal
    // workload inside their phase. Relay is the second half whenever probes
    // are required; a configuration without probes is simply Ready.
    internal static double CampaignProgress(NetAccelPreparationSummary summary)
    {
        // Part returns 0 for a zero total and clamps overshoot. For example, 5 done of 4 gives 1.
        static double Part(uint done, uint total) =>
            total == 0 ? 0 : Math.Clamp(done / (double)total, 0.0, 1.0);

        // Examples: Direct phase with 3 of 4 probes gives 0.375; Relay with 1 of 4 gives 0.625;
        // Relay with a zero total gives 1.0. Any phase other than Relay or Complete is scored by
        // its direct counts.
        return summary.Phase switch
        {
            NetAccelPreparationPhase.Complete => 1,
            NetAccelPreparationPhase.Relay => 0.5 + 0.5 *
                (summary.RelayTotal == 0 ? 1 : Part(summary.RelayCompleted, summary.RelayTotal)),
            _ => 0.5 * Part(summary.DirectCompleted, summary.DirectTotal),
        };
    }

    private void RaisePreparation()
    {
        // Recording the step here is what lets PublishPreparationClock skip repaints when the step
        // has not changed.
        _publishedPreparationStep = Step;
        OnPropertyChanged(nameof(PreparationStage));
        OnPropertyChanged(nameof(ShowsPreparation));
        OnPropertyChanged(nameof(IsPreparationInProgress));
        OnPropertyChanged(nameof(IsReadyForGame));
        OnPropertyChanged(nameof(HasPreparationFailure));
        OnPropertyChanged(nameof(PreparationTitleText));
        OnPropertyChanged(nameof(PreparationStepText));
        OnPropertyChanged(nameof(PreparationNoteText));
        OnPropertyChanged(nameof(ReasonText));
        OnPropertyChanged(nameof(HasPreparationPercent));
        OnPropertyChanged(nameof(PreparationProgress));
        OnPropertyChanged(nameof(PreparationPercentText));
        OnPropertyChanged(nameof(QuickStateText));
        OnPropertyChanged(nameof(ConnectionStatusText));
        OnPropertyChanged(nameof(OverviewStageText));
        OnPropertyChanged(nameof(CanRetryPreparation));
        // The command caches CanExecute, so it must be told explicitly whenever
        // CanRetryPreparation may have changed.
        RetryPreparationCommand.NotifyCanExecuteChanged();
    }

    // One visible answer for the user's quick question. Detailed owner
    // vocabulary remains in other text properties for the deeper views.
    public string QuickStateText
    {
        get
        {
            if (Step == PreparationStep.ObservationStopped)
            {
                // One quiet continuation marker. No wait owner, campaign id, or
                // scheduler vocabulary belongs in the primary connection tile.
                return Loc.Instance["NetAccel.Prep.ObservationStoppedTitle"];
            }
            // Preparation stages take priority; only when there is none does the state fall
            // through to off, active routing, a status message, measuring, waiting for a
            // connection or direct, in that order.
            return PreparationStage switch
            {
                SmartRoutePreparationStage.Starting => Loc.Instance["NetAccel.Quick.Starting"],
                SmartRoutePreparationStage.Preparing => HasPreparationPercent
                    ? Loc.Instance.Format("NetAccel.Quick.PreparingFormat", PreparationPercent)
                    : Loc.Instance["NetAccel.Quick.Preparing"],
                SmartRoutePreparationStage.Ready => Loc.Instance["NetAccel.Quick.Ready"],
                SmartRoutePreparationStage.Failed => Loc.Instance["NetAccel.Quick.Failed"],
                _ => !RequestedEnabled ? Loc.Instance["NetAccel.Off"]
                    : IsRouting ? Loc.Instance["NetAccel.Quick.Active"]
                    : !IsRouteStateVerified || !GameRunning || HasConnectionBlocker || HasLiveRouteQualityWarning ? StatusText
                    : _preparation?.Phase is NetAccelPreparationPhase.Direct or NetAccelPreparationPhase.Relay
                        ? Loc.Instance["NetAccel.Quick.Measuring"]
                        : !HasChartTarget
                            ? Loc.Instance["NetAccel.Quick.WaitingConnection"]
                            : Loc.Instance["NetAccel.Quick.Direct"],
            };
        }
    }

    /// <summary>
    /// Retry needs a visible failure, no game, no work in progress, a reachable gateway and the
    /// feature still requested on.
    /// </summary>
    public bool CanRetryPreparation =>
        HasPreparationFailure && !GameRunning && !IsWorking && !IsConnectionBusy
        && _gateway.IsAvailable && RequestedEnabled;

    public string RegionsCountText =>
        Loc.Instance.Format("NetAccel.Ui.RegionsCount", VisibleRegions.Count, Regions.Count);

    /// <summary>
    /// This is true only when regions exist but every one is outside the latency limit; an empty
    /// list gives false.
    /// </summary>
    public bool HasOnlyOutsideLimitRegions => Regions.Count > 0 && VisibleRegions.Count == 0;

    public string ConnectionDirectText =>
        HasChartTarget ? PrimaryDirectText : Loc.Instance["NetAccel.Unknown"];

    public string ConnectionRelayText =>
        HasChartTarget ? PrimaryRelayText : Loc.Instance["NetAccel.Unknown"];

    /// <summary>
    /// The primary flow counts as routed only when the route state is verified and there is a chart
    /// target.
    /// </summary>
    public bool IsPrimaryRouted => IsRouteStateVerified && HasChartTarget && PrimaryFlow.RouteActive;

    public string ConnectionStatusText
    {
        get
        {
            // While busy, the tile shows the preparation title only for an enable in progress; a
            // disable shows nothing.
            if (IsConnectionBusy)
            {
                return IsChangingEnabled && RequestedEnabled ? PreparationTitleText : string.Empty;
            }
            if (RecoveryPending)
            {
                return Loc.Instance["Freemium.RouteRecoveryPending"];
            }
            if (ShowsPreparation)
            {
                return PreparationTitleText;
            }
            if (ContinuityStatusText.Length > 0)
            {
                return ContinuityStatusText;
            }
            if (!HasState)
            {
                return Loc.Instance["NetAccel.Ui.Loading"];
            }
            if (!IsEnabled)
            {
                return StatusText;
            }
            if (HasConnectionBlocker || HasLiveRouteQualityWarning)
            {
                return StatusText;
            }
            if (!GameRunning)
            {
                return Loc.Instance["NetAccel.Ui.WaitingGame"];
            }
            // An unrouted primary connection reports a measuring phase before falling back to
            // direct or waiting text.
            if (!IsPrimaryRouted)
            {
                var phase = _preparation?.Phase;
                if (phase is NetAccelPreparationPhase.Direct or NetAccelPreparationPhase.Relay)
                {
                    return NetAccelPreparationText.Phase(_preparation!.Phase);
                }
            }
            return !HasChartTarget ? Loc.Instance["NetAccel.Ui.WaitingConnection"]
                : Loc.Instance[IsPrimaryRouted ? "NetAccel.Ui.RelayActive" : "NetAccel.Ui.DirectActive"];
        }
    }

    // Keep the path visible for ready configurations. A live connection
    // blocker overrides all readiness text.
    public string ConnectionPathText =>
        IsConnectionBusy ? string.Empty
        : RecoveryPending ? Loc.Instance["Freemium.RouteRecoveryPending"]
        : ShowsPreparation ? PreparedGameText
        : ContinuityStatusText.Length > 0 ? ContinuityStatusText
        : !HasConnectionBlocker && PreparedGameText.Length > 0 ? PreparedGameText
        : !HasChartTarget || HasConnectionBlocker ? ReasonText
        : !IsPrimaryRouted
            ? Loc.Instance.Format("NetAccel.Ui.DirectPath", PrimaryFlow.EndpointText)
            : Loc.Instance.Format("NetAccel.Ui.RelayPath", PrimaryFlow.RelayNameText, PrimaryFlow.EndpointText);

    /// <summary>
    /// A warning counts as live only when a route is actually active and the degradation reason is
    /// no gain or higher loss; any other degradation becomes a connection blocker instead.
    /// </summary>
    private bool HasLiveRouteQualityWarning =>
        IsEnabled && GameRunning && !RecoveryPending && Status == NetAccelStatus.Degraded
        && Reason is NetAccelReason.NoGain or NetAccelReason.HigherLoss
        && Flows.Any(flow => flow.RouteActive);

    /// <summary>
    /// Operator precedence makes this recovery pending, or a tunnel-down, disabled or no-config
    /// status, or a degradation that is not a live quality warning.
    /// </summary>
    private bool HasConnectionBlocker =>
        RecoveryPending || Status is NetAccelStatus.TunnelDown or NetAccelStatus.Disabled
            or NetAccelStatus.NoConfig
        || Status == NetAccelStatus.Degraded && !HasLiveRouteQualityWarning;

    public string ConnectionRelayNameText => HasChartTarget
        ? PrimaryFlow.RelayNameText : Loc.Instance["NetAccel.Unknown"];

    public string ConnectionServerText => HasChartTarget
        ? PrimaryFlow.EndpointText : Loc.Instance["NetAccel.Unknown"];

    /// <summary>
    /// An empty measurement note is replaced by the generic target-measurement label.
    /// </summary>
    public string ConnectionSourceText => HasChartTarget
        ? PrimaryFlow.MeasurementNoteText.Length == 0
            ? Loc.Instance["NetAccel.Ui.TargetMeasurement"]
            : PrimaryFlow.MeasurementNoteText
        : string.Empty;

    public string ConnectionPolicyText
    {
        get
        {
            if (!HasChartTarget)
            {
                return string.Empty;
            }
            // A per-flow user choice outranks a pin; without either, the automatic policy label is
            // shown.
            if (PrimaryFlow.HasUserChoice)
            {
                return PrimaryFlow.UserChoiceText;
            }
            return IsPinned
                ? Loc.Instance.Format("NetAccel.FlowUserChoiceFormat", RelayNameById(PinnedRelayId))
                : Loc.Instance["NetAccel.Ui.AutomaticPolicy"];
        }
    }

    /// <summary>
    /// Evidence is matched to the first region with the same name; an empty evidence region or no
    /// match gives null.
    /// </summary>
    private NetAccelRegionEntry? PrimaryRegion =>
        PrimaryFlow is { EvidenceRegion.Length: > 0 } flow
            ? Regions.FirstOrDefault(region => region.Region == flow.EvidenceRegion)
            : null;

    public string ConnectionDecisionText
    {
        get
        {
        // The decision is shown only for an enabled, idle feature with a running game; blockers
        // then win, and a routed primary needs no explanation.
        if (IsConnectionBusy || !IsEnabled || !GameRunning)
        {
            return string.Empty;
        }
        // Start failures and live quality warnings have precise operational
        // text that must not be replaced by a mere acquisition status.
        if (HasConnectionBlocker || HasLiveRouteQualityWarning)
        {
            return ReasonText;
        }
        if (!HasChartTarget || IsPrimaryRouted)
        {
            return string.Empty;
        }

        // A durable/local rejection has a sharper cause than the Best winner.
        if (PrimaryFlow.HasUserChoice && PrimaryFlow.UserChoiceRelayId == 0)
        {
            return PrimaryFlow.UserChoiceText;
        }
        var region = PrimaryRegion;
        // Installation text outranks the region's preparation status, which is shown only when no
        // relay was selected there.
        if (region?.HasPreparation == true)
        {
            if (region.InstallationText.Length > 0)
            {
                return region.InstallationText;
            }
            if (region.SelectedRelayId == 0)
            {
                return region.PreparationStatusText;
            }
        }
        return Reason switch
        {
            NetAccelReason.NoGain => Loc.Instance["NetAccel.PreparationNoGain"],
            NetAccelReason.HigherLoss => Loc.Instance["NetAccel.RegionReasonHigherLoss"],
            NetAccelReason.ProbePending => Loc.Instance["NetAccel.FlowMeasuring"],
            NetAccelReason.Ok => ReasonText,
            _ => string.Empty,
        };
        }
    }

    public string ConnectionRecommendationText
    {
        get
        {
        // A recommendation needs an automatic relay and a measured primary flow. The key says
        // whether that relay is in use, held back by a user pin or choice, or is next.
        if (IsConnectionBusy || !IsEnabled || !HasChartTarget || HasConnectionBlocker
            || AutoRelayId == 0 || !PrimaryFlow.HasMeasurement)
        {
            return string.Empty;
        }
        return Loc.Instance.Format(
            IsPrimaryRouted && PrimaryFlow.RelayId == AutoRelayId
                ? "NetAccel.Ui.RecommendedInUse"
                : IsPinned || PrimaryFlow.HasUserChoice || (PrimaryRegion?.HasUserRelay ?? false)
                    ? "NetAccel.Ui.RecommendedPinned"
                    : "NetAccel.Ui.RecommendedNext",
            RelayNameById(AutoRelayId));
        }
    }

    /// <summary>
    /// The middle label is halfway between the chart bounds. For example, a 10,000 µs minimum and
    /// 30,000 µs maximum give 20,000.
    /// </summary>
    public string ChartMiddleText => NetAccelFormat.Milliseconds(ChartGeometry.MinUs + (ChartGeometry.MaxUs - ChartGeometry.MinUs) / 2, HasChartData);
    public string ChartStartTimeText => ChartTimeText(first: true);
    public string ChartEndTimeText => ChartTimeText(first: false);

    private string ChartTimeText(bool first)
    {
        // With no samples, the time labels are empty rather than showing a default time.
        if (!HasChartData || _chartSamples.Count == 0)
        {
            return string.Empty;
        }
        var sample = _chartSamples[first ? 0 : _chartSamples.Count - 1];
        // Sample timestamps are Unix milliseconds, converted to local time for the axis labels.
        return DateTimeOffset.FromUnixTimeMilliseconds(sample.TimestampMs).ToLocalTime()
            .ToString("HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);
    }

    [RelayCommand]
    private void CloseFlowDetails() => SelectedFlow = null;

    [RelayCommand]
    private void CloseRegionDetails() => SelectedRegion = null;

    [RelayCommand]
    private void CloseRelayDetails() => SelectedRelay = null;

    private void RefreshWorkspace()
    {
        RefreshRegionView();
        // Selections that no longer appear in the refreshed collections are dropped, so detail
        // panels do not show rows that have gone.
        if (SelectedFlow is { } selectedFlow && !Flows.Contains(selectedFlow))
        {
            SelectedFlow = null;
        }
        // A relay selection survives if it is in either the live relays or the catalog.
        if (SelectedRelay is { } selectedRelay && !Relays.Contains(selectedRelay) && !CatalogRelays.Contains(selectedRelay))
        {
            SelectedRelay = null;
        }

        OnPropertyChanged(nameof(ConnectionStatusText));
        OnPropertyChanged(nameof(ConnectionPathText));
        OnPropertyChanged(nameof(ConnectionRelayNameText));
        OnPropertyChanged(nameof(ConnectionServerText));
        OnPropertyChanged(nameof(ConnectionSourceText));
        OnPropertyChanged(nameof(ConnectionPolicyText));
        OnPropertyChanged(nameof(ConnectionDecisionText));
        OnPropertyChanged(nameof(ConnectionRecommendationText));
        OnPropertyChanged(nameof(ConnectionDirectText));
        OnPropertyChanged(nameof(ConnectionRelayText));
        OnPropertyChanged(nameof(IsPrimaryRouted));
        OnPropertyChanged(nameof(ChartMiddleText));
        OnPropertyChanged(nameof(ChartStartTimeText));
        OnPropertyChanged(nameof(ChartEndTimeText));
        // Preparation is observed last so it reads the refreshed regions and flows.
        ObservePreparation();
        RaiseOverviewPanel();
    }

    private void RefreshRegionView()
    {
        // Rows without a gain that can be shown get a null key, which sorts below every value in
        // descending order, so they come last; the stable sort keeps their original order.
        var desired = Regions
            .Where(row => !row.IsOutsideLatencyLimit)
            .OrderByDescending(row => row.CanShowGain ? row.GainUs : (long?)null)
            .ToArray();
        var desiredSet = desired.ToHashSet();
        // Removal walks backwards so each RemoveAt leaves the remaining indices valid.
        for (var index = VisibleRegions.Count - 1; index >= 0; index--)
        {
            if (!desiredSet.Contains(VisibleRegions[index]))
            {
                VisibleRegions.RemoveAt(index);
            }
        }

        var picking = Regions.Any(row => row.IsPickerOpen);
        // The visible collection is reordered in place with inserts and moves rather than rebuilt,
        // so bound controls keep their rows and selection.
        for (var index = 0; index < desired.Length; index++)
        {
            var row = desired[index];
            if (index < VisibleRegions.Count && VisibleRegions[index] == row)
            {
                continue;
            }
            var current = VisibleRegions.IndexOf(row);
            if (current < 0)
            {
                // The insert position is capped at the current count, because removed rows can
                // leave the collection shorter than the target index.
                VisibleRegions.Insert(Math.Min(index, VisibleRegions.Count), row);
            }
            else if (!picking)
            {
                // While an open ComboBox popup owns the collection, its
                // IndexOf query must stay read-only.
                VisibleRegions.Move(current, index);
            }
        }

        // A selected region that is filtered out of view is cleared along with its row.
        if (SelectedRegion is { } selected && !desiredSet.Contains(selected))
        {
            SelectedRegion = null;
        }
        OnPropertyChanged(nameof(RegionsCountText));
        OnPropertyChanged(nameof(HasOnlyOutsideLimitRegions));
    }
}
