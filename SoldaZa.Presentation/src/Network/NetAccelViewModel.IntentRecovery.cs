/*
 * Keeps the relay catalog view and the Smart Route "keep me on" intent in step with the service.
 * MergeCatalogPage folds the current catalog page, or the plain relay list when no page is loaded,
 * into reusable CatalogRelays rows and overlays live relay and flow data on them. The paging
 * commands move a cursor stack and then reload and re-announce the viewed candidates.
 * AcceptServiceEnabled, SynchronizeAccountIntent, KeepSavedIntent and ObserveAuthorityStop decide
 * whether the toggle stays on, while RecoverEstablishedIntentAsync retries enabling with backoff
 * when the intent is held but the service is off. RefreshContinuity recomputes the derived status
 * properties and logs reason changes, and these methods share fields such as _establishedIntent,
 * _explicitIntent and the _recovery* values.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Accounts;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Startup;
namespace SoldaZa.Presentation.Network;
public sealed partial class NetAccelViewModel : ObservableObject
{
    /// <summary>
    /// Rows are kept and updated in place, matched by RelayId, so bound selections survive a
    /// refresh; rows whose id is absent from the merged catalog are removed.
    /// </summary>
    public ObservableCollection<NetAccelRelayRow> CatalogRelays { get; } = [];
    /// <summary>
    /// Does nothing while the catalog is hidden. Each catalog entry gets a row carrying its overlay
    /// relay, whether it is the selected relay, its leg in the active flow, and that flow's direct
    /// RTT and evidence.
    /// </summary>
    private void MergeCatalogPage()
    {
        if (!_catalogVisible) return;
        // With no page loaded, every existing Relays row becomes a candidate entry that has only
        // its id and name.
        var catalog = (_catalogPage?.Relays ?? Relays
            .Select(row => new RelayCatalogRow { RelayId = row.RelayId, Name = row.Name, Candidate = true }))
            .ToArray();
        var identities = catalog.Select(row => row.RelayId).ToHashSet();
        // Keyed by RelayId; ToDictionary throws on duplicate ids in the overlay. With no overlay
        // the dictionary is empty, so every entry gets a bare relay with only id and name.
        var overlays = _catalogOverlay?.Relays.ToDictionary(row => row.RelayId) ?? [];
        // Stays null without an overlay, so legs come out null, RTT 0 and evidence Unspecified.
        var activeFlow = _catalogOverlay is null ? null : ActiveServerFlow(_catalogOverlay.Flows);
        foreach (var entry in catalog)
        {
            var row = CatalogRelays.FirstOrDefault(row => row.RelayId == entry.RelayId);
            var overlay = overlays.GetValueOrDefault(entry.RelayId) ?? new NetAccelRelay
            {
                RelayId = entry.RelayId,
                Name = entry.Name,
            };
            var leg = activeFlow?.Legs.FirstOrDefault(leg => leg.RelayId == entry.RelayId);
            // A new row starts with no leg and zero RTT and is then filled by the same Update call
            // used for existing rows.
            if (row is null)
            {
                row = new NetAccelRelayRow(
                    overlay,
                    _catalogOverlay?.SelectedRelayId == entry.RelayId, null, 0);
                CatalogRelays.Add(row);
            }
            row.Update(
                overlay,
                _catalogOverlay?.SelectedRelayId == entry.RelayId,
                leg,
                activeFlow?.DirectRttUs ?? 0,
                activeFlow?.Evidence ?? NetAccelEvidence.Unspecified,
                activeFlow?.EvidenceRegion ?? string.Empty);
            // The last argument tells the row whether live overlay data existed, as opposed to the
            // synthesized relay.
            row.UpdateCatalog(entry, _timeProvider.GetUtcNow(), overlays.ContainsKey(entry.RelayId));
        }
        // Walks backwards so RemoveAt never shifts an index still to be visited.
        for (var index = CatalogRelays.Count - 1; index >= 0; index--)
        {
            if (!identities.Contains(CatalogRelays[index].RelayId)) CatalogRelays.RemoveAt(index);
        }
        var selected = SelectedRelay;
        // A selection survives if it still lives in either CatalogRelays or Relays; only a row
        // gone from both is cleared.
        if (selected is not null && !CatalogRelays.Contains(selected) && !Relays.Contains(selected))
        {
            SelectedRelay = null;
        }
        NotifyCatalogCommands();
    }
    /// <summary>
    /// Raises both the Can* properties and each command's CanExecuteChanged, because the generated
    /// commands read those properties as their CanExecute.
    /// </summary>
    private void NotifyCatalogCommands()
    {
        OnPropertyChanged(nameof(CanNextCatalogPage));
        OnPropertyChanged(nameof(CanPreviousCatalogPage));
        OnPropertyChanged(nameof(CanSelectCatalogRelay));
        NextCatalogPageCommand.NotifyCanExecuteChanged();
        PreviousCatalogPageCommand.NotifyCanExecuteChanged();
        SelectCatalogRelayCommand.NotifyCanExecuteChanged();
    }
    [RelayCommand(CanExecute = nameof(CanNextCatalogPage))]
    private async Task NextCatalogPageAsync(CancellationToken token)
    {
        // Also returns when no page is loaded, since the null-conditional yields null, not true.
        if (_catalogPage?.HasNextCursor != true) return;
        // The current cursor is saved so PreviousCatalogPageAsync can return to exactly this page.
        _catalogPrevious.Push(_catalogCursor);
        _catalogCursor = _catalogPage.NextCursor;
        _catalogViewVersion++;
        _catalogLastRead = null;
        // Refresh runs first so _catalogPage holds the new page before its relays are announced as
        // candidates.
        await RefreshCatalogAsync(token).ConfigureAwait(true);
        await PrepareViewedCandidatesAsync(token).ConfigureAwait(true);
    }
    [RelayCommand(CanExecute = nameof(CanPreviousCatalogPage))]
    private async Task PreviousCatalogPageAsync(CancellationToken token)
    {
        // An empty stack means the first page is shown, so nothing changes.
        if (!_catalogPrevious.TryPop(out var cursor)) return;
        _catalogCursor = cursor;
        _catalogViewVersion++;
        _catalogLastRead = null;
        await RefreshCatalogAsync(token).ConfigureAwait(true);
        await PrepareViewedCandidatesAsync(token).ConfigureAwait(true);
    }
    private async Task PrepareViewedCandidatesAsync(CancellationToken token)
    {
        // Candidates are only announced for a visible, loaded page while no game runs and the host
        // allows requesting authorization.
        if (!_catalogVisible || GameRunning || !_host.CanRequestSmartRouteAuthorization || _catalogPage is null)
        {
            return;
        }
        try
        {
            // The linked source adds a 3-second deadline to the caller's token; WaitAsync on the
            // same token bounds the wait even if the gateway call does not observe it.
            using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
            deadline.CancelAfter(TimeSpan.FromSeconds(3));
            var request = new SelectRelayCandidateRequest();
            request.CandidateIds.AddRange(_catalogPage.Relays.Select(row => row.RelayId));
            await _gateway.SelectCandidateAsync(request, deadline.Token)
                .WaitAsync(deadline.Token)
                .ConfigureAwait(true);
            // Authorization is requested only after the gateway accepted the candidate list.
            _host.RequestSmartRouteAuthorization();
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            SetError(exception);
        }
    }
    /// <summary>
    /// Sends a request naming only the selected relay, then starts authorization and records the
    /// relay as pending. IsWorking brackets the call, and the finally block re-evaluates all
    /// catalog commands.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSelectCatalogRelay))]
    private async Task SelectCatalogRelayAsync(CancellationToken token)
    {
        var row = SelectedRelay;
        if (row is null) return;
        IsWorking = true;
        try
        {
            using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
            deadline.CancelAfter(TimeSpan.FromSeconds(3));
            await _gateway.SelectCandidateAsync(
                new SelectRelayCandidateRequest { RelayId = row.RelayId }, deadline.Token)
                .WaitAsync(deadline.Token)
                .ConfigureAwait(true);
            BeginAuthorization();
            _pendingCatalogSelection = row.RelayId;
            // ErrorText doubles as the status line here, showing that the choice waits for
            // authority.
            ErrorText = Loc.Instance["Account.RelayWaitingAuthority"];
            _catalogLastRead = null;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            SetError(exception);
        }
        finally
        {
            IsWorking = false;
            NotifyCatalogCommands();
        }
    }
    private bool _catalogSupported = true;
    private readonly Stack<uint> _catalogPrevious = [];
    /// <summary>
    /// Yields the scheduled retry time only after an attempt was made while the intent is held,
    /// requested on, and the service is still off; otherwise null.
    /// </summary>
    internal DateTimeOffset? AutomaticRecoveryAt =>
        _recoveryAttempted && KeepEstablishedIntent && RequestedEnabled && !ServiceEnabled
            ? _recoveryRetryAt : null;
    private void ResetAutomaticRecovery()
    {
        _recoveryAttempted = false;
        _recoveryCount = 0;
        _recoveryRetryAt = null;
    }
    /// <summary>
    /// The same conditions as a pending recovery, but with a game running, which
    /// RecoverEstablishedIntentAsync refuses to act on.
    /// </summary>
    internal bool AwaitsGameEnd =>
        GameRunning && KeepEstablishedIntent && RequestedEnabled && !ServiceEnabled;
    /// <summary>
    /// The authority anchor seen at the last attempt; a different anchor lets the next attempt come
    /// after only RecoveryRetryFloor instead of the full backoff.
    /// </summary>
    private string _recoveryAnchor = "";
    internal Task GameEndRecoveryTask { get; private set; } = Task.CompletedTask;
    /// <summary>
    /// Task.Yield lets the caller continue before recovery runs. The call is not cancellable, and
    /// any exception, cancellation included, is routed to SetError.
    /// </summary>
    private async Task RecoverAfterGameAsync()
    {
        await Task.Yield();
        try
        {
            await RecoverEstablishedIntentAsync(CancellationToken.None).ConfigureAwait(true);
        }
        catch (Exception exception)
        {
            SetError(exception);
        }
    }
    /// <summary>
    /// Marks recovery as attempted with no retry time, so RecoverEstablishedIntentAsync stops at
    /// the retry check until ResetAutomaticRecovery runs.
    /// </summary>
    private void HoldAutomaticRecovery()
    {
        _recoveryAttempted = true;
        _recoveryRetryAt = null;
    }
    internal void ObserveAuthorityRevision(ulong revision)
    {
        _authorityStatusRevision = revision;
    }
    /// <summary>
    /// Acts when the stopped flag changes, or when authority stopped without a license while
    /// authorization was pending. In that case the pending intent is kept as stopped-pending,
    /// authorization is reset and the toggle stays on.
    /// </summary>
    internal void ObserveAuthorityStop()
    {
        var stopped = _host.IsSmartRouteAuthorityStopped;
        var preservedIntent = stopped && !_host.HasSmartRouteLicense
            && IsAuthorizationPending;
        if (stopped == _authorityStopped && !preservedIntent) return;
        _authorityStopped = stopped;
        if (preservedIntent)
        {
            _stoppedPendingIntent = true;
            ResetAuthorization();
            RevertToggle(true);
        }
        RefreshContinuity();
        ObservePreparation();
    }
    /// <summary>
    /// Both Keep* flags count only while the host allows preserving Smart Route intent.
    /// </summary>
    private bool KeepEstablishedIntent =>
        _establishedIntent && _host.CanPreserveSmartRouteIntent;
    private bool KeepStoppedPendingIntent =>
        _stoppedPendingIntent && _host.CanPreserveSmartRouteIntent;
    internal Task AuthorizationDeadlineTask { get; private set; } = Task.CompletedTask;
    public bool RequestedEnabled { get => IsEnabled; set => IsEnabled = value; }
    /// <summary>
    /// Verified only with a successfully read state, service on, a license, and no cleanup pending.
    /// </summary>
    public bool IsRouteStateVerified => HasState && !_stateReadFailed
        && ServiceEnabled && _host.HasSmartRouteLicense && !RecoveryPending;
    /// <summary>
    /// Precedence: an explicit off that the service has not yet honored shows "unconfirmed";
    /// otherwise, when requested on, an unknown state shows verifying, a missing license shows
    /// authority (stopped or waiting), and an off service or pending cleanup shows recovering.
    /// </summary>
    public string ContinuityStatusText =>
        _explicitIntent && !RequestedEnabled && ServiceEnabled
            ? Loc.Instance["Freemium.OperationUnconfirmed"]
            : RequestedEnabled
                ? !HasState || _stateReadFailed
                    ? Loc.Instance["NetAccel.Continuity.Verifying"]
                    : !_host.HasSmartRouteLicense
                        ? Loc.Instance[_host.IsSmartRouteAuthorityStopped
                            ? "NetAccel.Continuity.AuthorityStopped"
                            : "NetAccel.Continuity.Authority"]
                        : RecoveryPending || !ServiceEnabled
                            ? Loc.Instance["NetAccel.Continuity.Recovering"]
                            : string.Empty
                : string.Empty;
    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, a terminal call alone clears the intent, as does a
    /// generation different from the recorded one. The first call with no recorded generation only
    /// stores it.
    /// </summary>
    internal void SynchronizeAccountIntent(long generation, bool terminal)
    {
        if (_intentAccountGeneration is { } previous && previous != generation || terminal)
        {
            var hadIntent = _establishedIntent || IsEnabled || IsAuthorizationPending;
            StopPendingEnable();
            _establishedIntent = false;
            // Marking the intent explicit keeps AcceptServiceEnabled from switching the toggle
            // back on from service state.
            if (hadIntent) _explicitIntent = true;
            RevertToggle(false);
        }
        _intentAccountGeneration = generation;
        RefreshContinuity();
    }
    /// <summary>
    /// Order of authority: an explicit off wins, then a preserved intent forces on, then a
    /// completed operation's result, then, only without explicit intent or pending authorization,
    /// plain service-and-license state.
    /// </summary>
    private void AcceptServiceEnabled(bool enabled, bool? completedIntent)
    {
        ServiceEnabled = enabled;
        // A concrete rollback, disable, or unconfirmed transport case owns
        // the visible intent.
        if (_explicitIntent && !RequestedEnabled) return;
        if (KeepEstablishedIntent || KeepStoppedPendingIntent)
        {
            IsEnabled = true;
        }
        else if (completedIntent is { } intent)
        {
            IsEnabled = intent && _host.HasSmartRouteLicense && enabled;
        }
        else if (!_explicitIntent && !IsAuthorizationPending)
        {
            IsEnabled = _host.HasSmartRouteLicense && enabled;
        }
        // Intent becomes established when on, licensed and service on, unless an explicit request
        // has not completed successfully; this also clears saved-intent waiting and the recovery
        // backoff.
        if (IsEnabled && enabled && _host.HasSmartRouteLicense
            && (!_explicitIntent || completedIntent == true))
        {
            _establishedIntent = true;
            _savedIntentWaiting = false;
            ResetAutomaticRecovery();
        }
    }
    private string _lastContinuityReason = string.Empty;
    /// <summary>
    /// Raises change notifications for all continuity-derived properties, then reduces state to one
    /// reason code and logs only transitions.
    /// </summary>
    private void RefreshContinuity()
    {
        OnPropertyChanged(nameof(RequestedEnabled));
        OnPropertyChanged(nameof(IsRouteStateVerified));
        OnPropertyChanged(nameof(ContinuityStatusText));
        OnPropertyChanged(nameof(IsRouting));
        OnPropertyChanged(nameof(StatusText));
        RefreshWorkspace();
        var reason = !RequestedEnabled ? "off"
            : RecoveryPending ? "cleanup_pending"
            : _stateReadFailed || !HasState ? "status_unknown"
            : !_host.HasSmartRouteLicense ? _host.IsSmartRouteAuthorityStopped
                ? "authority_stopped" : "authority_wait"
            : !ServiceEnabled ? "recovering" : "service_enabled";
        if (_lastContinuityReason == reason) return;
        var previous = _lastContinuityReason;
        _lastContinuityReason = reason;
        // The first computed reason is not logged, nor is a direct move between "off" and
        // "service_enabled"; for example "recovering" to "service_enabled" is logged, while "off"
        // to "service_enabled" is not.
        if (previous.Length == 0 || reason is ("off" or "service_enabled")
            && previous is ("off" or "service_enabled")) return;
        AppendSessionLog($"Smart Route: {reason}; revision={_authorityStatusRevision}; intent={_intentGeneration}; cleanup={RecoveryPending}");
    }
    /// <summary>
    /// Restores a saved intent only when no explicit user choice exists and the host allows
    /// preservation; the intent is then marked as waiting.
    /// </summary>
    internal bool KeepSavedIntent()
    {
        if (_explicitIntent || !_host.CanPreserveSmartRouteIntent) return false;
        _establishedIntent = true;
        _savedIntentWaiting = true;
        RevertToggle(true);
        RefreshContinuity();
        return true;
    }
    /// <summary>
    /// Returns unless every precondition for a silent re-enable holds. After a first attempt,
    /// retries wait until _recoveryRetryAt when the authority anchor is unchanged, or only
    /// RecoveryRetryFloor after the last attempt when it changed.
    /// </summary>
    internal async Task RecoverEstablishedIntentAsync(CancellationToken token)
    {
        if (!KeepEstablishedIntent || !RequestedEnabled
            || !_host.CanUseSmartRoute || IsWorking || IsAuthorizationPending
            || RecoveryPending || !HasState || _stateReadFailed || GameRunning
            || !ConfigPresent || !_gateway.IsAvailable || ServiceEnabled) return;
        var anchor = _host.SmartRouteAuthorityAnchor;
        if (_recoveryAttempted)
        {
            // A null retry time, set by HoldAutomaticRecovery, blocks further attempts.
            if (_recoveryRetryAt is not { } retryAt) return;
            var now = _timeProvider.GetUtcNow();
            if (anchor == _recoveryAnchor ? now < retryAt
                : now < _recoveryLastAt + RecoveryRetryFloor) return;
        }
        _recoveryAttempted = true;
        // The elapsed-time clock starts only on the first attempt of a series and feeds the
        // backoff calculation.
        if (_recoveryCount == 0) _recoveryStartedAt = _timeProvider.GetTimestamp();
        // Capped at 32 so the attempt number passed to the delay calculation stays bounded.
        _recoveryCount = Math.Min(_recoveryCount + 1, 32);
        var trigger = _recoveryCount == 1 ? "first" : anchor != _recoveryAnchor
            ? "grant_or_service" : "timer";
        _recoveryAnchor = anchor;
        _recoveryLastAt = _timeProvider.GetUtcNow();
        // The next retry time is set before enabling, so a failed attempt still has a schedule; it
        // is never sooner than RecoveryRetryFloor.
        var delay = AccountSessionCoordinator.ConnectionRetryDelay(
            _recoveryCount + 1, _timeProvider.GetElapsedTime(_recoveryStartedAt));
        _recoveryRetryAt = _timeProvider.GetUtcNow() + (delay > RecoveryRetryFloor
            ? delay : RecoveryRetryFloor);
        DiagnosticTrail.Note("smart_route",
            $"automatic ON attempt={_recoveryCount} trigger={trigger}");
        var failedBefore = HasPreparationFailure;
        await SetEnabledAsync(token).ConfigureAwait(true);
        // A preparation failure recorded before this attempt is cleared once the service came on.
        if (failedBefore && ServiceEnabled) { ResetPreparationAttempt(); ObservePreparation(); }
    }
    /// <summary>
    /// Stays true while an enable can still be cancelled, so the toggle can abort it.
    /// </summary>
    public bool CanToggleEnabled => _pendingEnableCancellation is not null || CanSetEnabled();
    public string CatalogNotice => IsEnabled && _gateway.UsingCachedCatalog
        ? Loc.Instance["NetAccel.Catalog.Cached"]
        : string.Empty;
    public bool CanToggleOptions => CanSetOptions();
    public bool IsDebugRelaxed => CaptureRunningGame;
    public string DemoFolderPath => _demoRelays.FolderPath;
    public ObservableCollection<NetAccelFlowRow> Flows { get; } = [];
    public ObservableCollection<NetAccelRelayRow> Relays { get; } = [];
    public ObservableCollection<NetAccelRegionEntry> Regions { get; } = [];
    public ObservableCollection<NetAccelRegionPinOption> RegionPinOptions { get; } = [];
    public ObservableCollection<NetAccelRelayOption> RelayOptions { get; } = [];
    public ObservableCollection<NetAccelEventRow> SessionLog { get; } = [];
    [ObservableProperty]
    private string _gameProcess = string.Empty;
    [ObservableProperty]
    private string _endpoint = string.Empty;
    [ObservableProperty]
    private string _switchConfirmTarget = string.Empty;
    [ObservableProperty]
    private string _pinnedFlowIp = string.Empty;
    [ObservableProperty]
    private NetAccelChartGeometry _chartGeometry = NetAccelChartGeometry.Empty;
    [ObservableProperty]
    private string _relayTargetText = string.Empty;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ImportConfigCommand))]
    private string _configDraft = string.Empty;
    [ObservableProperty]
    private string _displayNameDraft = string.Empty;
    [ObservableProperty]
    private string _errorText = string.Empty;
    private readonly Stopwatch _sincePoll = new();
    private readonly List<NetAccelChartSample> _chartSamples = new(92);
    /// <summary>
    /// Missing dependencies fall back to null implementations and the system clock, so the view
    /// model can be constructed with no arguments.
    /// </summary>
    public NetAccelViewModel(
        INetAccelHost? host = null, INetAccelGateway? gateway = null,
        IDemoRelayConfigSource? demoRelays = null, TimeProvider? timeProvider = null)
    {
        _host = host ?? NullNetAccelHost.Instance;
        _gateway = gateway ?? NullNetAccelGateway.Instance;
        _demoRelays = demoRelays ?? NullDemoRelayConfigSource.Instance;
        _timeProvider = timeProvider ?? TimeProvider.System;
    }
    public ObservableCollection<NetAccelRegionEntry> VisibleRegions { get; } = [];
    public bool HasPreparation => _preparation is not null;
    /// <summary>
    /// True only outside a game, for a learned or discovered target with a non-empty game name.
    /// </summary>
    private bool HasPregamePreparation => !GameRunning
        && _preparation is { Target: SoldaZa.Contracts.V1.NetAccelPreparationTarget.LearnedGame
            or SoldaZa.Contracts.V1.NetAccelPreparationTarget.DiscoveredGame,
            GameName.Length: > 0 };
    public string PreparedGameText => HasPregamePreparation
        ? Loc.Instance.Format("NetAccel.Ui.PreparedGameFormat", _preparation!.GameName)
        : string.Empty;
    /// <summary>
    /// A completed preparation shows its completion reason instead of its phase; elapsed
    /// milliseconds are shown as seconds, so 2500 becomes 2.5.
    /// </summary>
    public string PreparationSummaryText => _preparation is { } summary
        ? Loc.Instance.Format(
            "NetAccel.PreparationSummaryFormat",
            summary.Phase == NetAccelPreparationPhase.Complete
                ? NetAccelPreparationText.Reason(summary.CompletionReason)
                : NetAccelPreparationText.Phase(summary.Phase),
            summary.DirectCompleted,
            summary.DirectTotal,
            summary.RelayCompleted,
            summary.RelayTotal,
            summary.RegionsCompleted,
            summary.RegionsTotal,
            summary.ElapsedMs / 1000d)
        : string.Empty;
    public bool IsDevBuild => DevMode.IsDevBuild;
    public bool IsServiceAvailable => _gateway.IsAvailable;
    public bool HasError => ErrorText.Length != 0;
    /// <summary>
    /// Pending cleanup outranks continuity text; an Active status that is not yet verified shows
    /// verifying, and a routing view shows as Active whatever the raw status.
    /// </summary>
    public string StatusText => RecoveryPending
        ? Loc.Instance["Freemium.RouteRecoveryPending"]
        : ContinuityStatusText.Length > 0
            ? ContinuityStatusText
            : Status == NetAccelStatus.Active && !IsRouteStateVerified
                ? Loc.Instance["NetAccel.Continuity.Verifying"]
                : Loc.Instance[LocKeys.ForNetAccelStatus(
                    IsRouting ? NetAccelStatus.Active : Status)];
    /// <summary>
    /// A live quality warning picks the no-gain or probe-loss text; a failed-authority step with a
    /// waiting-type reason shows the authority failure.
    /// </summary>
    public string ReasonText => Loc.Instance[
        HasLiveRouteQualityWarning
            ? Reason == NetAccelReason.NoGain
                ? "NetAccel.Ui.LiveRouteNoGain"
                : "NetAccel.Ui.LiveRouteProbeLoss"
        : Step == PreparationStep.FailedAuthority && IsWaitReason(Reason)
            ? "NetAccel.Prep.FailedAuthority"
            : LocKeys.ForNetAccelReason(Reason)];

    private static bool IsWaitReason(NetAccelReason reason) =>
        reason is NetAccelReason.Unspecified or NetAccelReason.ChoiceChanged
            or NetAccelReason.TimedOut;
    /// <summary>
    /// Needs verified state and either an Active status, or service on in a running game with no
    /// cleanup, an Armed or Degraded status or a quality warning, and at least one flow that is
    /// route-active with positive gain.
    /// </summary>
    public bool IsRouting =>
        IsRouteStateVerified && (Status == NetAccelStatus.Active
        || ServiceEnabled && GameRunning && !RecoveryPending
        && (Status is NetAccelStatus.Armed or NetAccelStatus.Degraded
            || HasLiveRouteQualityWarning)
        && Flows.Any(flow => flow.RouteActive && flow.IsGainPositive));
    public bool NeedsAttention => !IsRouting
        && Status is NetAccelStatus.WaitingRestart
            or NetAccelStatus.Degraded or NetAccelStatus.BypassedNoGain;
    public string GameProcessText => GameProcess.Length == 0
        ? Loc.Instance["NetAccel.Unknown"] : GameProcess;
    public string GameStateText =>
        Loc.Instance[GameRunning ? "NetAccel.GameRunning" : "NetAccel.GameStopped"];
    public string RouteCountText => Loc.Instance.Format(
        "NetAccel.RouteCountFormat", ActiveRouteCount, RouteCapacity);
    public string RelayLegText => NetAccelFormat.Milliseconds(
        RelayLegRttUs, RelayLegRttUs != 0);
    /// <summary>
    /// The handshake age is measured against the system clock each time the property is read.
    /// </summary>
    public string HandshakeText => NetAccelFormat.HandshakeAge(
        LastHandshakeUnixMs, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    public string EndpointText => Endpoint.Length == 0
        ? Loc.Instance["NetAccel.Unknown"] : NetAccelFormat.MaskedEndpoint(Endpoint);
    public bool IsPinned => PinnedRelayId != 0u;
    /// <summary>
    /// Builds "ip:port" with the port formatted in invariant culture, or empty when no flow is
    /// pinned.
    /// </summary>
    public string PinnedFlowKey => PinnedFlowIp.Length == 0
        ? string.Empty
        : PinnedFlowIp + ":" + PinnedFlowPort.ToString(
            System.Globalization.CultureInfo.InvariantCulture);
    public bool HasPinnedFlow => PinnedFlowIp.Length != 0;
}
