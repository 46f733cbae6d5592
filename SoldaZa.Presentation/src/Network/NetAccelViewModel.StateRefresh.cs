/*
 * Pulls NetAccel state from the service gateway and folds each snapshot into the view model's
 * observable rosters, pickers, chart and session log. PollAsync throttles and serialises
 * background polls, and each poll runs RefreshAsync before RefreshCatalogAsync. RefreshAsync
 * captures _stateEpoch before the await and drops any snapshot that arrives after the epoch moved.
 * ApplyState writes scalar fields under the _isSyncingState guard, then merges relays, catalog,
 * region pin options, regions and flows in that order, so each later step reads rosters that are
 * already current. It finishes by appending a chart sample and logging what changed since the
 * previous snapshot.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Network;

/// <summary>
/// NetAccel panel: status telemetry, live relay RTT, sessions, route log and
/// quality charts. Authority-shaped work happens in the service; this view
/// model only issues intents and renders observed state.
/// </summary>
public sealed partial class NetAccelViewModel : ObservableObject
{
    /// <summary>Visible only while a pin redirects fresh routes — the user
    /// must always be able to tell the edge is overriding best-measured.</summary>
    public string AutoHintText
    {
        // Returns empty when nothing is pinned or the service has no automatic relay (id 0), so
        // the hint disappears. For example, with pinned relay 5, auto relay 3 and AutoVsPinnedUs
        // 4000, the hint names relay 3 with a signed 4 ms gain. If the auto relay equals the
        // pinned one, or the gain is zero or negative, the pinned-best text is shown instead.
        get
        {
            if (!IsPinned || AutoRelayId == 0)
                return string.Empty;
            if (AutoRelayId == PinnedRelayId || AutoVsPinnedUs <= 0)
                return Loc.Instance["NetAccel.RelayPinnedBestText"];
            // Positive AutoVsPinnedUs means the automatic route would be that
            // much faster than the pinned one (gain = pinned − auto).
            return Loc.Instance.Format(
                "NetAccel.RelayAutoHintFormat",
                RelayNameById(AutoRelayId),
                NetAccelFormat.SignedMilliseconds(AutoVsPinnedUs, true));
        }
    }

    /// <summary>
    /// Tied to the hint text length, so the hint is visible exactly when the getter above returns a
    /// non-empty string.
    /// </summary>
    public bool IsAutoHintVisible => AutoHintText.Length != 0;
    public bool HasChartData => ChartGeometry.HasData;
    /// <summary>
    /// Every chart text property below checks this first, so their null-forgiving uses of
    /// PrimaryFlow run only when a flow exists.
    /// </summary>
    public bool HasChartTarget => GameRunning && PrimaryFlow is not null;

    public string ChartTargetText => HasChartTarget
        ? Loc.Instance.Format(
            PrimaryFlow!.IsPinnedTarget ? "NetAccel.ChartPinnedTargetFormat" : "NetAccel.ChartAutoTargetFormat",
            PrimaryFlow.EndpointText)
        : Loc.Instance["NetAccel.RelayTargetNone"];

    public string ChartComparisonText => HasChartTarget
        ? Loc.Instance.Format("NetAccel.ChartComparisonFormat", PrimaryFlow!.RouteText, PrimaryFlow.RelayNameText)
        : string.Empty;

    public string ChartMeasurementNoteText => HasChartTarget
        ? PrimaryFlow!.MeasurementNoteText
        : string.Empty;

    public string ChartGainText => HasChartTarget
        ? PrimaryFlow!.GainText
        : Loc.Instance["NetAccel.Unknown"];

    public bool IsChartGainPositive => HasChartTarget && PrimaryFlow!.IsGainPositive;

    /// <summary>
    /// The second argument tells the formatter whether ChartGeometry currently holds data, so the
    /// min and max labels can differ when the chart is empty.
    /// </summary>
    public string ChartMinText => NetAccelFormat.Milliseconds(ChartGeometry.MinUs, HasChartData);
    public string ChartMaxText => NetAccelFormat.Milliseconds(ChartGeometry.MaxUs, HasChartData);

    /// <summary>
    /// Has a private setter, so only this class can replace the primary flow; the Primary*
    /// properties below fall back to the unknown text while it is null.
    /// </summary>
    public NetAccelFlowRow? PrimaryFlow { get; private set; }
    public bool HasPrimaryFlow => PrimaryFlow is not null;
    /// <summary>The detached exit-host gain.</summary>
    public string PrimaryGainText => PrimaryFlow?.GainText ?? Loc.Instance["NetAccel.Unknown"];
    /// <summary>Detached direct RTT from this machine to the server exit.</summary>
    public string PrimaryDirectText => PrimaryFlow?.DirectRttText ?? Loc.Instance["NetAccel.Unknown"];
    /// <summary>Detached relay route from the injector through the relay to the server exit.</summary>
    public string PrimaryRelayText => PrimaryFlow?.RelayRttText ?? Loc.Instance["NetAccel.Unknown"];
    /// <summary>Positive when the measured exit-host relay route beats the direct route.</summary>
    public bool IsPrimaryGainPositive => PrimaryFlow?.IsGainPositive == true;

    /// <summary>
    /// A skipped poll returns an already-completed task, so a timer can await PollAsync
    /// unconditionally.
    /// </summary>
    public Task PollAsync()
    {
        // At most one overlapping poll, and no refreshes faster than the poll interval.
        if (_pollRunning || IsWorking)
            return Task.CompletedTask;
        // A stopwatch that has never started does not block, so the first poll runs immediately.
        // Later polls wait until PollInterval has passed since the last poll or manual refresh
        // ended.
        if (_sincePoll.IsRunning && _sincePoll.Elapsed < PollInterval)
            return Task.CompletedTask;
        return PollCoreAsync();
    }

    private async Task PollCoreAsync()
    {
        // Set before the first await so that a PollAsync call arriving while this poll is
        // suspended sees the flag and skips.
        _pollRunning = true;
        try
        {
            // State owns the flow roster the catalog resolves against, so
            // refresh flow state first.
            await RefreshAsync(CancellationToken.None).ConfigureAwait(true);
            await RefreshCatalogAsync(CancellationToken.None).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            SetError(ex);
        }
        finally
        {
            // Restarted in finally, so a failed poll also waits a full interval before the next
            // attempt.
            _sincePoll.Restart();
            _pollRunning = false;
        }
    }

    /// <summary>
    /// Returns without reading or raising anything when the gateway is unavailable. Read failures
    /// are marked and rethrown to the caller.
    /// </summary>
    public async Task RefreshAsync(CancellationToken cancellationToken)
    {
        if (!_gateway.IsAvailable)
        {
            return;
        }

        // Captured before the await so the code can detect an epoch change made while the read is
        // in flight.
        var epoch = _stateEpoch;
        NetAccelStateResult? state;
        try
        {
            state = await _gateway.GetStateAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The failure is recorded before rethrowing, so callers only decide how to report it.
            MarkStateReadFailed();
            throw;
        }
        finally
        {
            // Records the attempt whether the read succeeded or threw, but only while the epoch is
            // still current.
            if (epoch == _stateEpoch)
            {
                RecordPreparationReadAttempt();
            }
        }

        if (epoch != _stateEpoch)
        {
            // The profile changed while this read was in flight. Applying the
            // old snapshot could destroy the isolation/readiness generation.
            return;
        }
        // Cleared only after a successful read whose epoch still matches.
        _preparationObservationSuspended = false;
        // ApplyState checks the epoch again, so any other path into it also ignores stale
        // snapshots.
        ApplyState(state, epoch);
    }

    /// <summary>
    /// Enabled only while the gateway is available and no other work is running. Service exceptions
    /// also post a status-bar error carrying the service's code and the detail with addresses
    /// masked.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRefresh))]
    private async Task RefreshNowAsync(CancellationToken cancellationToken)
    {
        try
        {
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (SoldaZaServiceException exception)
        {
            SetError(exception);
            _host.SetStatusError(
                "Status.NetAccelStateFailed",
                exception.Code,
                NetAccelFormat.MaskAddressesInText(exception.Detail));
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            SetError(exception);
        }
        finally
        {
            // Restarting the poll stopwatch here makes a manual refresh push back the next
            // automatic poll by a full interval.
            _sincePoll.Restart();
        }
    }

    private bool CanRefresh() => _gateway.IsAvailable && !IsWorking;

    /// <summary>
    /// The optional completedIntent is passed to AcceptServiceEnabled along with the service's
    /// enabled flag.
    /// </summary>
    private void ApplyState(NetAccelStateResult state, long epoch, bool? completedIntent = null)
    {
        if (epoch != _stateEpoch)
        {
            return;
        }

        // These values are captured before they are overwritten, so AppendStateTransitions can
        // compare old and new values.
        var hadState = HasState;
        var wasEnabled = IsEnabled;
        var previousPinned = PinnedRelayId;
        var previousPinnedFlow = PinnedFlowKey;
        var previousSelected = SelectedRelayId;
        // Snapshot old routes by flow identity: endpoint alone cannot tell a
        // new match on the same server apart from the previous one.
        var previousRoutes = new Dictionary<string, bool>(StringComparer.Ordinal);
        // The third element stores the row's GainText under the name RouteText, for use in the
        // match-ended log line once the row is gone.
        var previousRoutedRows = new Dictionary<string, (string Endpoint, uint RelayId, string RouteText)>(StringComparer.Ordinal);
        foreach (var row in Flows)
        {
            previousRoutes[row.Key] = row.RouteActive;
            if (row.RouteActive)
                previousRoutedRows[row.Key] = (row.EndpointText, row.RelayId, row.GainText);
        }

        // Reset in finally, so an exception from a setter cannot leave the guard stuck on.
        _isSyncingState = true;
        try
        {
            Status = state.Status;
            RecoveryPending = state.RecoveryPending;
            Reason = state.Reason;
            AcceptServiceEnabled(state.Enabled, completedIntent);
            ConfigPresent = state.ConfigPresent;
            GameProcess = state.GameProcess;
            GameRunning = state.GameRunning;
            ActiveRouteCount = state.ActiveRouteCount;
            RouteCapacity = state.RouteCapacity;
            LastHandshakeUnixMs = state.LastHandshakeUnixMs;
            RelayLegRttUs = state.RelayLegRttUs;
            Endpoint = state.Endpoint;
            SelectedRelayId = state.SelectedRelayId;

            // Profile defaults mirror the service; filling them never issues
            // an intent because the sync guard covers every owned setter.
            RouteAllTraffic = state.RouteAllTraffic;
            CaptureRunningGame = state.CaptureRunningGame;
            DebugJournal = state.DebugJournal;

            PinnedRelayId = state.PinnedRelayId;
            PinnedFlowIp = state.PinnedFlowIp;
            PinnedFlowPort = state.PinnedFlowPort;
            AutoRelayId = state.AutoRelayId;
            AutoVsPinnedUs = state.AutoVsPinnedUs;
            // The _applied* fields keep the service's latest values for these settings, separately
            // from the bindable properties.
            _appliedRouteAllTraffic = state.RouteAllTraffic;
            _appliedCaptureRunningGame = state.CaptureRunningGame;
            _appliedDebugJournal = state.DebugJournal;
            _appliedPinnedRelayId = state.PinnedRelayId;
        }
        finally
        {
            _isSyncingState = false;
        }

        // State rides the same relay/flow rosters the catalog overlay reads,
        // so merge them there before graphing the freshly pushed RTTs.
        MergeRelays(state.Relays, state.SelectedRelayId, ActiveServerFlow(state.Flows));
        // Assigned just before MergeCatalogPage runs.
        _catalogOverlay = state;
        MergeCatalogPage();
        // Runs before MergeRegions because each region row picks its pin option from this rebuilt
        // list through RegionPinOptionFor.
        RebuildRegionPinOptions();
        MergeRegions(state.Regions);
        _preparation = state.Preparation?.Clone();
        _targetDiscovery = state.TargetDiscovery;
        OnPropertyChanged(nameof(HasPreparation));
        OnPropertyChanged(nameof(PreparationSummaryText));
        OnPropertyChanged(nameof(PreparedGameText));
        // Flows are merged before RebuildRelayOptions and AppendChartSample, and the chart sample
        // and transition log read the merged rows.
        MergeFlows(state.Flows);
        RebuildRelayOptions();
        AppendChartSample();
        // Transitions are skipped on the first snapshot, so the initial state is not logged as a
        // burst of changes.
        if (hadState)
            AppendStateTransitions(wasEnabled, previousPinned, previousPinnedFlow, previousSelected, previousRoutes, previousRoutedRows);
        HasState = true;
        ErrorText = string.Empty;
        _stateReadFailed = false;
        RefreshContinuity();
        RaiseDerived();
    }

    /// <summary>
    /// Slot 0 is always the automatic option with RelayId 0. The remaining relays are ordered
    /// measured first, then by leg RTT, then by id. For example, A(id 7, measured, 20 ms), B(id 3,
    /// unmeasured) and C(id 5, measured, 12 ms) give the order C, A, B.
    /// </summary>
    private void RebuildRelayOptions()
    {
        // The automatic option names the applied relay only when nothing is pinned and the service
        // reports a selected relay.
        var selectedAutomatic = PinnedRelayId == 0 && SelectedRelayId != 0
            ? RelayRowById(SelectedRelayId)
            : null;
        var automaticText = selectedAutomatic is null
            ? Loc.Instance["NetAccel.RelayAutoOption"]
            : Loc.Instance.Format(
                "NetAccel.RelayAutoAppliedFormat",
                RelayNameById(SelectedRelayId));
        var automaticMeasurementText = selectedAutomatic is null
            ? string.Empty
            : RelayMetricsText(selectedAutomatic);
        if (RelayOptions.Count == 0)
        {
            RelayOptions.Add(new NetAccelRelayOption(0, automaticText, automaticMeasurementText));
        }
        else
        {
            RelayOptions[0].Text = automaticText;
            RelayOptions[0].MetricsText = automaticMeasurementText;
        }

        // Seeding with 0 keeps a relay whose id is 0 out of the relay slots, because slot 0 holds
        // the automatic option. Duplicate ids after the first are also skipped.
        var configured = new HashSet<uint> { 0 };
        var existing = new Dictionary<uint, NetAccelRelayOption>();
        for (var index = 1; index < RelayOptions.Count; index++)
        {
            existing[RelayOptions[index].RelayId] = RelayOptions[index];
        }

        var orderedRelays = Relays
            .OrderBy(relay => relay.HasMeasurement ? 0 : 1)
            .ThenBy(relay => relay.LegRttUs)
            .ThenBy(relay => relay.RelayId)
            .ToList();
        var pickerIndex = 1;
        foreach (var relay in orderedRelays)
        {
            if (!configured.Add(relay.RelayId))
                continue;

            var text = Loc.Instance.Format(
                "NetAccel.RelayOptionFormat",
                relay.NameText,
                relay.EndpointText);
            var measurementText = RelayMetricsText(relay);
            if (existing.TryGetValue(relay.RelayId, out var option))
            {
                option.Text = text;
                option.MetricsText = measurementText;
                // Reordering is held back while the picker is open so items do not shift under the
                // user. Text still updates and new relays are still inserted.
                if (!IsRelayPickerOpen)
                {
                    var currentIndex = RelayOptions.IndexOf(option);
                    if (currentIndex != pickerIndex)
                    {
                        RelayOptions.Move(currentIndex, pickerIndex);
                    }
                }
            }
            else
            {
                // Math.Min keeps the insertion index within the current count.
                RelayOptions.Insert(
                    Math.Min(pickerIndex, RelayOptions.Count),
                    new NetAccelRelayOption(relay.RelayId, text, measurementText));
            }
            pickerIndex++;
        }

        // Removal walks backwards so indices stay valid, and it stops before slot 0, so the
        // automatic option is never removed.
        for (var index = RelayOptions.Count - 1; index >= 1; index--)
        {
            if (!configured.Contains(RelayOptions[index].RelayId))
            {
                RelayOptions.RemoveAt(index);
            }
        }

        // The selection follows the pinned relay and falls back to the automatic option when the
        // pinned id has no entry.
        SyncSelectedOption(PinnedRelayId);
    }

    private void SyncSelectedOption(uint pinnedRelayId)
    {
        NetAccelRelayOption? target = null;
        foreach (var option in RelayOptions)
        {
            if (option.RelayId == pinnedRelayId)
            {
                target = option;
                break;
            }
        }

        target ??= RelayOptions.Count > 0 ? RelayOptions[0] : null;

        // The same guard as in ApplyState is set around this assignment, so setting
        // SelectedRelayOption here counts as state sync.
        _isSyncingState = true;
        try
        {
            SelectedRelayOption = target;
        }
        finally
        {
            _isSyncingState = false;
        }
    }

    /// <summary>
    /// Clears samples, identity and geometry when no game is running or there is no primary flow,
    /// so the chart starts fresh when one returns.
    /// </summary>
    private void AppendChartSample()
    {
        if (!GameRunning || PrimaryFlow is not { } row)
        {
            _chartSamples.Clear();
            _chartIdentity = null;
            ChartGeometry = NetAccelChartGeometry.Empty;
            return;
        }

        var timestamp = _timeProvider.GetUtcNow().ToUnixTimeMilliseconds();
        // An unrouted row (relay id 0) is identified by its best-measured relay, so a change in
        // that candidate also starts a new series.
        var identity = new ChartIdentity(
            GameProcess,
            row.Key,
            row.RelayId is 0 ? row.BestMeasuredRelayId : row.RelayId,
            row.RouteActive,
            row.Evidence,
            row.EvidenceRegion);
        // History is dropped when the identity changes or the clock moves behind the last sample,
        // which keeps timestamps ascending.
        if (_chartIdentity != identity ||
            (_chartSamples.Count > 0 && timestamp < _chartSamples[^1].TimestampMs))
        {
            _chartSamples.Clear();
        }

        _chartIdentity = identity;

        // As an example, with a 60-second history window and a timestamp of 100000 ms, the cutoff
        // is 40000 and earlier samples are removed.
        var oldest = timestamp - (long)ChartHistoryDuration.TotalMilliseconds;
        _chartSamples.RemoveAll(sample => sample.TimestampMs < oldest);

        // Without a measurement the sample stays a chart gap; never substitute zero.
        var hasMeasurement = row.HasMeasurement;
        _chartSamples.Add(new NetAccelChartSample(
            timestamp,
            hasMeasurement ? row.DirectRttUs : null,
            hasMeasurement ? NetAccelFormat.DisplayedRelayRttUs(row.RelayRttUs) : null));

        // After trimming by age, the count cap removes the oldest samples from the front.
        while (_chartSamples.Count > ChartSampleCount)
        {
            _chartSamples.RemoveAt(0);
        }

        ChartGeometry = NetAccelChartSeries.Build(_chartSamples);
    }

    /// <summary>
    /// Compares the pre-snapshot values captured in ApplyState with the freshly applied properties.
    /// Each detected change is logged through AppendSessionLog.
    /// </summary>
    private void AppendStateTransitions(
        bool previousEnabled,
        uint previousPinned,
        string previousPinnedFlow,
        uint previousSelected,
        Dictionary<string, bool> previousRoutes,
        Dictionary<string, (string Endpoint, uint RelayId, string RouteText)> previousRoutedRows)
    {
        if (previousEnabled != IsEnabled)
        {
            AppendSessionLog(Loc.Instance[
                IsEnabled ? "NetAccel.Session.Enabled" : "NetAccel.Session.Disabled"]);
        }

        if (previousPinned != PinnedRelayId)
        {
            AppendSessionLog(PinnedRelayId == 0
                ? Loc.Instance["NetAccel.Session.Unpinned"]
                : Loc.Instance.Format(
                    "NetAccel.Session.PinnedFormat",
                    RelayDisplay(PinnedRelayId)));
        }

        if (!string.Equals(previousPinnedFlow, PinnedFlowKey, StringComparison.Ordinal))
        {
            AppendSessionLog(PinnedFlowKey.Length == 0
                ? Loc.Instance["NetAccel.Session.TargetUnpinned"]
                : Loc.Instance.Format(
                    "NetAccel.Session.TargetPinnedFormat",
                    NetAccelFormat.MaskedFlowEndpoint(PinnedFlowIp, PinnedFlowPort)));
        }

        foreach (var row in Flows)
        {
            // A flow key that was absent before counts as not routed, so a new flow that is
            // already routed logs as routed.
            var wasRouted = previousRoutes.GetValueOrDefault(row.Key, false);
            if (!wasRouted && row.RouteActive)
            {
                AppendSessionLog(Loc.Instance.Format(
                    "NetAccel.Session.RoutedFormat",
                    row.EndpointText,
                    RelayDisplay(row.RelayId),
                    row.GainText));
            }
            else if (wasRouted && !row.RouteActive)
            {
                AppendSessionLog(Loc.Instance.Format(
                    "NetAccel.Session.RouteDroppedFormat",
                    row.EndpointText));
            }
        }

        // Covers routed flows whose rows vanished entirely. The saved endpoint, relay and gain
        // text are used because the row no longer exists.
        foreach (var entry in previousRoutedRows)
        {
            var (endpoint, relayId, routeText) = entry.Value;
            if (Flows.All(row => !string.Equals(row.Key, entry.Key, StringComparison.Ordinal)))
            {
                AppendSessionLog(Loc.Instance.Format(
                    "NetAccel.Session.MatchEndedFormat",
                    endpoint,
                    RelayDisplay(relayId),
                    routeText));
            }
        }

        // Only switches between two non-zero relays are logged; moving to or from no selection is
        // not logged.
        if (previousSelected != 0 && SelectedRelayId != 0 && previousSelected != SelectedRelayId)
        {
            AppendSessionLog(Loc.Instance.Format(
                "NetAccel.Session.SelectedFormat",
                RelayDisplay(SelectedRelayId)));
        }
    }

    /// <summary>
    /// Newest entries go to the top with a local HH:mm:ss stamp. Entries beyond SessionLogCap are
    /// trimmed from the bottom, which drops the oldest.
    /// </summary>
    private void AppendSessionLog(string message)
    {
        SessionLog.Insert(
            0,
            new NetAccelEventRow(DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture), message));

        while (SessionLog.Count > SessionLogCap)
        {
            SessionLog.RemoveAt(SessionLog.Count - 1);
        }
    }

    [RelayCommand]
    private void ClearSessionLog() => SessionLog.Clear();

    /// <summary>
    /// Falls back to "#" plus the id when the relay is not in the roster; for example, 42 gives
    /// "#42". RelayNameById below uses the same fallback.
    /// </summary>
    private string RelayDisplay(uint relayId)
    {
        foreach (var relay in Relays)
        {
            if (relay.RelayId == relayId)
            {
                return Loc.Instance.Format("NetAccel.RelayLogFormat", relay.NameText, relay.EndpointText);
            }
        }

        return "#" + relayId.ToString(CultureInfo.InvariantCulture);
    }

    private string RelayNameById(uint relayId)
    {
        foreach (var relay in Relays)
        {
            if (relay.RelayId == relayId)
            {
                return relay.NameText;
            }
        }

        return "#" + relayId.ToString(CultureInfo.InvariantCulture);
    }

    private NetAccelRelayRow? RelayRowById(uint relayId)
    {
        foreach (var relay in Relays)
        {
            if (relay.RelayId == relayId)
            {
                return relay;
            }
        }

        return null;
    }

    /// <summary>
    /// Shows the leg RTT alone, or the leg RTT with the target gain when the relay has one.
    /// </summary>
    private static string RelayMetricsText(NetAccelRelayRow relay) =>
        relay.HasTargetGain
            ? Loc.Instance.Format(
                "NetAccel.RelayOptionMetricsGainFormat",
                relay.LegRttText,
                relay.TargetGainText)
            : relay.LegRttText;

    /// <summary>
    /// The first flow in the list is treated as the active server flow; an empty list yields null.
    /// </summary>
    private static NetAccelFlow? ActiveServerFlow(IList<NetAccelFlow> flows) =>
        flows.Count > 0 ? flows[0] : null;

    /// <summary>Diff-based merge of relay rows against the service's relay and detached flow legs.</summary>
    private void MergeRelays(
        IList<NetAccelRelay> incoming,
        uint selectedRelayId,
        NetAccelFlow? target)
    {
        // The header masks the target endpoint and shows the none text when there is no target
        // flow.
        RelayTargetText = target is null
            ? Loc.Instance["NetAccel.RelayTargetNone"]
            : Loc.Instance.Format(
                "NetAccel.RelayTargetHeaderFormat",
                NetAccelFormat.MaskedFlowEndpoint(target.RemoteIp, target.RemotePort));

        // Duplicate incoming ids are skipped, so the first occurrence wins. Existing rows are
        // found by id so they can be updated in place rather than recreated.
        var seen = new HashSet<uint>();
        var rows = new Dictionary<uint, NetAccelRelayRow>();
        foreach (var row in Relays)
        {
            rows[row.RelayId] = row;
        }

        var legs = new Dictionary<uint, NetAccelFlowLeg>();
        if (target is not null)
        {
            foreach (var leg in target.Legs)
            {
                // If the target lists two legs for one relay, the later leg overwrites the earlier
                // one.
                legs[leg.RelayId] = leg;
            }
        }

        // When there is no target, rows get a direct RTT of 0 and Unspecified evidence.
        var directRttUs = target?.DirectRttUs ?? 0;
        var evidence = target?.Evidence ?? NetAccelEvidence.Unspecified;
        var evidenceRegion = target?.EvidenceRegion ?? string.Empty;
        foreach (var relay in incoming)
        {
            if (!seen.Add(relay.RelayId))
            {
                continue;
            }

            // Gets the type's default value when the target has no leg for this relay, including
            // when there is no target at all.
            var leg = legs.GetValueOrDefault(relay.RelayId);
            if (rows.TryGetValue(relay.RelayId, out var existing))
            {
                // The selected flag is recomputed on each merge against the service's
                // selectedRelayId.
                existing.Update(relay, relay.RelayId == selectedRelayId, leg, directRttUs, evidence, evidenceRegion);
            }
            else
            {
                Relays.Add(new NetAccelRelayRow(relay, relay.RelayId == selectedRelayId, leg, directRttUs, evidence, evidenceRegion));
            }
        }

        // Rows absent from the service's relay roster are removed.
        for (var index = Relays.Count - 1; index >= 0; index--)
        {
            if (!seen.Contains(Relays[index].RelayId))
            {
                Relays.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// Skips empty and duplicate region names. Existing rows are updated and moved into snapshot
    /// order, new rows are inserted at their snapshot position, and rows missing from the snapshot
    /// are removed.
    /// </summary>
    private void MergeRegions(IList<NetAccelRegionRow> incoming)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var rows = Regions.ToDictionary(row => row.Region, StringComparer.Ordinal);
        // Computed once before any moves, so rows are not reordered while any region's picker is
        // open, matching the relay picker's rule.
        var anyPickerOpen = Regions.Any(row => row.IsPickerOpen);
        var index = 0;
        foreach (var snapshot in incoming)
        {
            if (snapshot.Region.Length == 0 || !seen.Add(snapshot.Region))
            {
                continue;
            }

            var automaticRelayName = snapshot.BestRelayId == 0 ? string.Empty : RelayNameById(snapshot.BestRelayId);
            var userRelayName = snapshot.HasUserRelayId && snapshot.UserRelayId != 0
                ? RelayNameById(snapshot.UserRelayId)
                : string.Empty;
            if (rows.TryGetValue(snapshot.Region, out var row))
            {
                row.Update(snapshot, automaticRelayName, userRelayName, RelayNameById);
                var currentIndex = Regions.IndexOf(row);
                if (currentIndex != index && !anyPickerOpen)
                {
                    Regions.Move(currentIndex, index);
                }
            }
            else
            {
                // New entries get OnRegionPinRequested as their PinRequested callback.
                row = new NetAccelRegionEntry(snapshot, automaticRelayName, userRelayName, RelayNameById)
                {
                    PinRequested = OnRegionPinRequested
                };
                Regions.Insert(Math.Min(index, Regions.Count), row);
            }
            // Runs for both updated and new rows, so each row's shown pin choice matches the
            // rebuilt RegionPinOptions.
            row.SyncPinOption(RegionPinOptionFor(row.HasUserRelay, row.UserRelayId));
            index++;
        }

        for (var itemIndex = Regions.Count - 1; itemIndex >= 0; itemIndex--)
        {
            if (!seen.Contains(Regions[itemIndex].Region))
            {
                Regions.RemoveAt(itemIndex);
            }
        }
    }

    /// <summary>
    /// The region picker mirrors the relay picker shape — auto, then
    /// direct, then each known relay.
    /// </summary>
    private void RebuildRegionPinOptions()
    {
        // Slots 0 and 1 are fixed as Auto and Direct, and relay options start at index 2. Unlike
        // the relay picker, relays follow the Relays collection order without sorting.
        var automaticText = Loc.Instance["NetAccel.RegionPinAuto"];
        var directText = Loc.Instance["NetAccel.RegionPinDirect"];
        if (RegionPinOptions.Count == 0)
        {
            RegionPinOptions.Add(new NetAccelRegionPinOption(NetAccelRegionPinKind.Auto, 0, automaticText));
            RegionPinOptions.Add(new NetAccelRegionPinOption(NetAccelRegionPinKind.Direct, 0, directText));
        }
        else
        {
            RegionPinOptions[0].Text = automaticText;
            RegionPinOptions[1].Text = directText;
        }

        // Any open region picker holds back reordering of these shared options, while text and
        // insertions still apply.
        var anyPickerOpen = Regions.Any(row => row.IsPickerOpen);
        var existing = new Dictionary<uint, NetAccelRegionPinOption>();
        for (var index = 2; index < RegionPinOptions.Count; index++)
        {
            existing[RegionPinOptions[index].RelayId] = RegionPinOptions[index];
        }
        var seen = new HashSet<uint>();
        var pickerIndex = 2;
        foreach (var relay in Relays)
        {
            if (!seen.Add(relay.RelayId))
                continue;
            var text = Loc.Instance.Format(
                "NetAccel.RelayOptionFormat",
                relay.NameText,
                relay.EndpointText);
            if (existing.TryGetValue(relay.RelayId, out var option))
            {
                option.Text = text;
                if (!anyPickerOpen)
                {
                    var currentIndex = RegionPinOptions.IndexOf(option);
                    if (currentIndex != pickerIndex)
                    {
                        RegionPinOptions.Move(currentIndex, pickerIndex);
                    }
                }
            }
            else
            {
                RegionPinOptions.Insert(
                    Math.Min(pickerIndex, RegionPinOptions.Count),
                    new NetAccelRegionPinOption(NetAccelRegionPinKind.Relay, relay.RelayId, text));
            }
            pickerIndex++;
        }

        // Removal stops at index 2, so the Auto and Direct options are never removed.
        for (var index = RegionPinOptions.Count - 1; index >= 2; index--)
        {
            if (!seen.Contains(RegionPinOptions[index].RelayId))
            {
                RegionPinOptions.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// With no user relay this returns Auto, and with user relay 0 it returns Direct. Otherwise it
    /// returns the matching relay option, or null when that relay is no longer listed.
    /// </summary>
    private NetAccelRegionPinOption? RegionPinOptionFor(bool hasUserRelay, uint userRelayId)
    {
        if (!hasUserRelay)
        {
            return RegionPinOptions.FirstOrDefault(option => option.Kind == NetAccelRegionPinKind.Auto);
        }

        if (userRelayId == 0)
        {
            return RegionPinOptions.FirstOrDefault(option => option.Kind == NetAccelRegionPinKind.Direct);
        }

        return RegionPinOptions.FirstOrDefault(option =>
            option.Kind == NetAccelRegionPinKind.Relay && option.RelayId == userRelayId);
    }

    /// <summary>
    /// Routed through SetRegionPinCommand's CanExecute, so a pin request from a row is gated the
    /// same way as the command itself.
    /// </summary>
    private void OnRegionPinRequested(NetAccelRegionEntry row)
    {
        if (SetRegionPinCommand.CanExecute(row))
            SetRegionPinCommand.Execute(row);
    }
}
