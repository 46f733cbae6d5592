/*
 * Holds the state behind the networking workspace and drives two asynchronous flows: Smart Route
 * authorization and relay catalog paging. BeginAuthorization marks authorization Pending, starts a
 * 30-second expiry and asks the host for permission. AdvanceAuthorizationAsync is then called
 * repeatedly: it refreshes state, applies any queued catalog pin, clears authorization and enables
 * routing. RefreshCatalogAsync reads one page at a time while the catalog is shown. Both flows
 * capture a version counter before awaiting and drop their results if the counter has moved, so
 * late completions from an abandoned attempt or hidden view change nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using DataErrorCode = SoldaZa.Contracts.V1.ErrorCode;

namespace SoldaZa.Presentation.Network;

/// <summary>Networking workspace state.</summary>
public sealed partial class NetAccelViewModel : ObservableObject
{
    public const int SessionLogCap = 100;
    public const int ChartSampleCount = 90;
    private readonly INetAccelHost _host;
    private readonly INetAccelGateway _gateway;
    private readonly IDemoRelayConfigSource _demoRelays;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Timestamp from the injected TimeProvider, compared through GetElapsedTime against a
    /// 30-second limit, so tests can control the clock.
    /// </summary>
    private long _authorizationStarted;
    /// <summary>
    /// Incremented by BeginAuthorization, ResetAuthorization and each pending-state unavailable
    /// report; async work compares its captured copy after awaits and gives up if it differs.
    /// </summary>
    private long _authorizationVersion;
    /// <summary>
    /// Stops overlapping AdvanceAuthorizationAsync runs; it is set before the first await and
    /// cleared in finally.
    /// </summary>
    private bool _authorizationProgressRunning;
    /// <summary>
    /// Cancellation source for the current 30-second expiry; StopAuthorizationDeadline cancels and
    /// disposes it before any replacement.
    /// </summary>
    private CancellationTokenSource? _authorizationDeadline;
    private bool _pollRunning;
    private RelayCatalogResult? _catalogPage;
    private NetAccelStateResult? _catalogOverlay;
    private bool _catalogVisible;
    private bool _catalogShellVisible;
    /// <summary>
    /// Relay id chosen from the catalog during authorization, with 0 meaning none; it is pinned
    /// after authorization succeeds and cleared by ResetAuthorization.
    /// </summary>
    private uint _pendingCatalogSelection;
    private bool _catalogRunning;
    private DateTimeOffset? _catalogLastRead;
    private uint _catalogCursor;
    /// <summary>
    /// Bumped only when effective catalog visibility flips; a catalog read that finishes under a
    /// different value discards its page.
    /// </summary>
    private long _catalogViewVersion;
    private bool _establishedIntent, _stoppedPendingIntent, _explicitIntent;
    private bool _recoveryAttempted, _accessReadReconciles;
    private bool _savedIntentWaiting;
    private bool? _queuedEnableIntent;
    private int _recoveryCount;
    private long _recoveryStartedAt;
    private DateTimeOffset? _recoveryRetryAt;
    private DateTimeOffset _recoveryLastAt;
    private long _intentGeneration;
    private long? _intentAccountGeneration;
    private ulong _authorityStatusRevision;
    private bool _authorityStopped;
    private bool _isSyncingState;
    private long _stateEpoch;
    private CancellationTokenSource? _pendingEnableCancellation;
    private bool _appliedRouteAllTraffic, _appliedCaptureRunningGame, _appliedDebugJournal;
    private uint _appliedPinnedRelayId;
    private ChartIdentity? _chartIdentity;
    private NetAccelPreparationSummary? _preparation;
    private NetAccelTargetDiscovery? _targetDiscovery;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAuthorizationPending),
        nameof(HasAuthorizationStatus), nameof(HasAuthorizationError),
        nameof(AuthorizationStatusText), nameof(CanToggleEnabled),
        nameof(IsConnectionBusy))]
    [NotifyCanExecuteChangedFor(nameof(CancelAuthorizationCommand))]
    [NotifyCanExecuteChangedFor(nameof(SetEnabledCommand))]
    private NetAccelAuthorizationState _authorizationState = NetAccelAuthorizationState.None;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsConnectionBusy))]
    private bool _isChangingEnabled;

    /// <summary>Private authority indicates whether the service presently wants
    /// Smart Route enabled. It may diverge from the visible toggle while an
    /// asynchronous command is in progress.</summary>
    [ObservableProperty] private bool _serviceEnabled;

    [ObservableProperty]
    private NetAccelStatus _status = NetAccelStatus.Disabled;

    [ObservableProperty]
    private NetAccelReason _reason = NetAccelReason.Disabled;

    [ObservableProperty]
    private bool _isEnabled;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanToggleEnabled))]
    [NotifyCanExecuteChangedFor(nameof(SetEnabledCommand))]
    private bool _configPresent;

    [ObservableProperty]
    private bool _gameRunning;

    [ObservableProperty]
    private uint _activeRouteCount;

    [ObservableProperty]
    private uint _routeCapacity;

    [ObservableProperty]
    private long _lastHandshakeUnixMs;

    [ObservableProperty]
    private uint _relayLegRttUs;

    [ObservableProperty]
    private bool _routeAllTraffic;

    [ObservableProperty]
    private bool _captureRunningGame;

    /// <summary>Drives the confirmation popup over the dashboard.</summary>
    [ObservableProperty]
    private bool _isCaptureConfirmOpen;

    /// <summary>Drives the Route Tester switch confirmation popup.</summary>
    [ObservableProperty]
    private bool _isSwitchConfirmOpen;

    /// <summary>Flow/relay awaiting confirmation (when Route Tester present).</summary>
    private PendingSwitch? _pendingSwitch;

    [ObservableProperty]
    private uint _pinnedRelayId;

    [ObservableProperty]
    private uint _pinnedFlowPort;

    [ObservableProperty]
    private uint _autoRelayId;

    [ObservableProperty]
    private long _autoVsPinnedUs;

    [ObservableProperty]
    private NetAccelRelayOption? _selectedRelayOption;

    [ObservableProperty]
    private bool _isRelayPickerOpen;

    [ObservableProperty]
    private bool _debugJournal;

    [ObservableProperty]
    private uint _selectedRelayId;

    [ObservableProperty]
    private bool _hasState;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanToggleEnabled),
        nameof(CanRetryRelaySetup), nameof(CanToggleOptions))]
    [NotifyCanExecuteChangedFor(nameof(ImportConfigCommand), nameof(SetEnabledCommand),
        nameof(SetOptionsCommand), nameof(RefreshNowCommand),
        nameof(RetryRelaySetupCommand), nameof(RemoveRelayCommand),
        nameof(LoadDemoRelaysCommand),
        nameof(SetPinnedRelayCommand), nameof(SetPinnedFlowCommand),
        nameof(SetRegionPinCommand), nameof(RequestSwitchFlowCommand),
        nameof(RequestSwitchRelayCommand), nameof(ConfirmSwitchCommand),
        nameof(ClearFlowChoiceCommand))]
    private bool _isWorking;

    [ObservableProperty]
    private bool _recoveryPending;

    private bool _stateReadFailed;
    private long? _preparationWaitStartedAt;
    private long? _preparationObservationStartedAt;
    private bool _preparationFinalReadAttempted;
    private bool _preparationObservationSuspended;
    private bool _stoppingForPreparationRetry;
    private PreparationStep _publishedPreparationStep;
    private ulong _progressCampaignId;
    private double _progressHighWater;
    private const double MaxUnfinishedProgress = 0.99;
    private const double MeasuringStart = 0.2;
    private string? _failedStartAnchor;
    private string? _autoContinuedAnchor;

    [ObservableProperty]
    private int _workspaceTab;

    [ObservableProperty]
    private NetAccelFlowRow? _selectedFlow;

    [ObservableProperty]
    private NetAccelRegionEntry? _selectedRegion;

    [ObservableProperty]
    private NetAccelRelayRow? _selectedRelay;

    /// <summary>
    /// The catalog counts as visible only when the shell is visible and tab 3 is selected, e.g.
    /// shell visible on tab 1 gives false. The version bumps only on a real change, so repeating
    /// the same value keeps an in-flight read valid.
    /// </summary>
    public void UpdateCatalogVisibility(bool visible)
    {
        _catalogShellVisible = visible;
        visible = visible && WorkspaceTab == 3;
        if (_catalogVisible == visible) return;
        _catalogVisible = visible;
        _catalogViewVersion++;
    }

    public bool IsAuthorizationPending => AuthorizationState == NetAccelAuthorizationState.Pending;
    public bool HasAuthorizationStatus => AuthorizationState != NetAccelAuthorizationState.None;
    public bool HasAuthorizationError => AuthorizationState == NetAccelAuthorizationState.Unavailable;
    /// <summary>
    /// True while authorization is pending or an enable change runs, so the UI can show one busy
    /// indicator for both.
    /// </summary>
    public bool IsConnectionBusy => IsAuthorizationPending || IsChangingEnabled;
    public string AuthorizationStatusText => AuthorizationState == NetAccelAuthorizationState.Unavailable
        ? SoldaZa.Presentation.Localization.Loc.Instance["NetAccel.Authorization.Unavailable"]
        : string.Empty;
    /// <summary>
    /// Relay actions need authority both when routing is on and while permission is still being
    /// sought.
    /// </summary>
    internal bool RequiresRelayAuthority => IsAuthorizationPending || IsEnabled;

    /// <summary>
    /// The version bumps first so the previous expiry task no longer matches, the old deadline is
    /// torn down before the new one, and the host is asked last so the state is already Pending
    /// when it reacts.
    /// </summary>
    private void BeginAuthorization()
    {
        _authorizationVersion++;
        _authorizationStarted = _timeProvider.GetTimestamp();
        ErrorText = string.Empty;
        AuthorizationState = NetAccelAuthorizationState.Pending;
        StopAuthorizationDeadline();
        _authorizationDeadline = new();
        AuthorizationDeadlineTask = ExpireAuthorizationAsync(_authorizationVersion,
            _authorizationDeadline.Token);
        _host.RequestSmartRouteAuthorization();
    }

    /// <summary>
    /// Only executable while pending; it records an explicit off intent under a new intent
    /// generation, turns the toggle off and tells the host before clearing authorization.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsAuthorizationPending))]
    private void CancelAuthorization()
    {
        _intentGeneration++;
        _explicitIntent = true;
        _establishedIntent = false;
        _stoppedPendingIntent = false;
        RevertToggle(false);
        _host.SmartRouteIntentChanged(false);
        ResetAuthorization();
    }

    internal void ResetAuthorization()
    {
        _pendingCatalogSelection = 0;
        _authorizationVersion++;
        StopAuthorizationDeadline();
        AuthorizationState = NetAccelAuthorizationState.None;
    }

    /// <summary>
    /// Outside a pending attempt it acts only on a rejection of a saved, established, non-explicit
    /// intent while the service is not enabled: that intent is dropped, the toggle turns off and
    /// Unavailable is shown. During a pending attempt it ends the attempt; the state returns to
    /// None only when not rejected, the host preserves intent and KeepSavedIntent agrees, which is
    /// called only in that case.
    /// </summary>
    internal void ReportAuthorizationUnavailable(bool rejected = false)
    {
        if (!IsAuthorizationPending)
        {
            if (!rejected || !_savedIntentWaiting || !_establishedIntent || _explicitIntent
                || ServiceEnabled) return;
            _establishedIntent = false;
            _savedIntentWaiting = false;
            RevertToggle(false);
            AuthorizationState = NetAccelAuthorizationState.Unavailable;
            RefreshContinuity();
            return;
        }
        _authorizationVersion++;
        StopAuthorizationDeadline();
        var retainIntent = !rejected && _host.PreserveSmartRouteIntentAfterAuthorization();
        AuthorizationState = retainIntent && KeepSavedIntent()
            ? NetAccelAuthorizationState.None
            : NetAccelAuthorizationState.Unavailable;
    }

    private void StopAuthorizationDeadline()
    {
        _authorizationDeadline?.Cancel();
        _authorizationDeadline?.Dispose();
        _authorizationDeadline = null;
    }

    /// <summary>
    /// The delay uses the injected TimeProvider and resumes on the captured context; only the
    /// deadline's own cancellation is swallowed. The version check keeps an expiry from a
    /// superseded attempt silent.
    /// </summary>
    private async Task ExpireAuthorizationAsync(long version, CancellationToken token)
    {
        try
        {
            await Task.Delay(TimeSpan.FromSeconds(30),
                _timeProvider, token).ConfigureAwait(true);
            if (version == _authorizationVersion) ReportAuthorizationUnavailable();
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
    }

    /// <summary>
    /// Callers poll this; most exits leave the attempt pending so a later call can proceed.
    /// </summary>
    internal async Task AdvanceAuthorizationAsync(CancellationToken token)
    {
        if (!IsAuthorizationPending || _authorizationProgressRunning) return;
        if (!_host.CanRequestSmartRouteAuthorization)
        {
            ResetAuthorization();
            return;
        }
        if (_timeProvider.GetElapsedTime(_authorizationStarted) >=
            TimeSpan.FromSeconds(30))
        {
            ReportAuthorizationUnavailable();
            return;
        }
        if (!_host.CanUseSmartRoute || IsWorking) return;
        var version = _authorizationVersion;
        _authorizationProgressRunning = true;
        try
        {
            // A 3-second limit linked to the caller's token bounds the refresh and the pin;
            // WaitAsync ends the await at the limit even if the inner task ignores the token.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(TimeSpan.FromSeconds(3));
            await RefreshAsync(timeout.Token).WaitAsync(timeout.Token).ConfigureAwait(true);
            // The availability, 30-second and config checks repeat after the refresh because state
            // may have changed during the await.
            if (version != _authorizationVersion || !IsAuthorizationPending) return;
            if (!_host.CanRequestSmartRouteAuthorization)
            {
                ResetAuthorization();
                return;
            }
            if (_timeProvider.GetElapsedTime(_authorizationStarted) >=
                TimeSpan.FromSeconds(30))
            {
                ReportAuthorizationUnavailable();
                return;
            }
            if (!_host.CanUseSmartRoute || !ConfigPresent || IsWorking) return;
            if (_pendingCatalogSelection > 0)
            {
                // If the chosen relay is not yet in Relays the attempt stays pending and the pin
                // is retried on a later call.
                if (!Relays.Any(row => row.RelayId == _pendingCatalogSelection)) return;
                var selected = await _gateway
                    .SetPinnedRelayAsync(_host.Entitlement, _pendingCatalogSelection,
                        timeout.Token, false)
                    .WaitAsync(timeout.Token).ConfigureAwait(true);
                if (version != _authorizationVersion || !IsAuthorizationPending) return;
                ApplyState(selected, _stateEpoch);
                _pendingCatalogSelection = 0;
            }
            ResetAuthorization();
            if (IsEnabled) return;
            RevertToggle(true);
            // Enabling uses the caller's token, not the 3-second limit, so the toggle change is
            // not cut short by it.
            await SetEnabledAsync(token).ConfigureAwait(true);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception)
        {
            if (version == _authorizationVersion) ReportAuthorizationUnavailable();
        }
        finally { _authorizationProgressRunning = false; }
    }

    public bool CanNextCatalogPage => !_catalogRunning && _catalogPage?.HasNextCursor == true;
    public bool CanPreviousCatalogPage => !_catalogRunning && _catalogPrevious.Count > 0;

    /// <summary>
    /// Selecting a catalog relay is allowed when routing is usable or authorization could still be
    /// requested, since a pick made before authorization is queued.
    /// </summary>
    public bool CanSelectCatalogRelay => !IsWorking && SelectedRelay is not null
        && _gateway.IsAvailable && (_host.CanUseSmartRoute
        || _host.CanRequestSmartRouteAuthorization);

    /// <summary>
    /// Every call refreshes row freshness even when throttled; a read happens at most once per 10
    /// seconds, e.g. last read at t, a call at t+4s returns early and one at t+10s reads. The read
    /// time is stored before the request, so a failed read also waits 10 seconds.
    /// </summary>
    public async Task RefreshCatalogAsync(CancellationToken token)
    {
        if (!_catalogVisible || !_gateway.IsAvailable || !_catalogSupported
            || _catalogRunning) return;
        var now = _timeProvider.GetUtcNow();
        foreach (var row in CatalogRelays) row.RefreshCatalogFreshness(now);
        if (_catalogLastRead is { } last && now - last < TimeSpan.FromSeconds(10)) return;
        _catalogLastRead = now;
        _catalogRunning = true;
        var version = _catalogViewVersion;
        try
        {
            using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
            deadline.CancelAfter(TimeSpan.FromSeconds(3));
            var page = await _gateway.GetCatalogAsync(new GetRelayCatalogRequest
            {
                Cursor = _catalogCursor, Limit = 12,
                CatalogRevision = _catalogPage?.CatalogRevision ?? string.Empty,
                RefreshLoad = true
            }, deadline.Token).WaitAsync(deadline.Token).ConfigureAwait(true);
            // Results are ignored when the catalog was hidden or its visibility changed during the
            // read.
            if (!_catalogVisible || version != _catalogViewVersion) return;
            // A new catalog revision invalidates earlier page cursors, so the back history is
            // cleared and the cursor returns to 0.
            if (_catalogPage is { } previous
                && previous.CatalogRevision != page.CatalogRevision)
            {
                _catalogPrevious.Clear();
                _catalogCursor = 0;
            }
            _catalogPage = page.Clone();
            MergeCatalogPage();
        }
        catch (NotSupportedException) { _catalogSupported = false; MergeCatalogPage(); }
        catch (SoldaZaServiceException ex) when (ex.Code is DataErrorCode.Timeout
            or DataErrorCode.PermissionDenied)
        { _catalogSupported = false; MergeCatalogPage(); }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception ex) when (_catalogVisible && version == _catalogViewVersion)
        { SetError(ex); }
        finally
        {
            // Clearing the running flag and notifying commands lets the next and previous page
            // buttons re-evaluate, since both depend on it.
            _catalogRunning = false;
            NotifyCatalogCommands();
        }
    }
}
