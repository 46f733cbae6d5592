/*
 * Mirrors the service's monitoring state into observable collections for the Monitoring page and
 * runs the page's commands against the gateway. Each state reply goes through ApplyState, which
 * rebuilds the session list and keeps the selection. Choosing a session resets the sample paging,
 * and LoadSamplesAsync then pages the timeline forward with the service's cursor and time mark.
 * AnalyzeAsync re-reads the whole session into a retrospective that feeds the recommendations and
 * the AI conversation. Detection, neighbour, boost-preview and layout snapshots are pushed in from
 * outside through the Apply methods. Gateway work runs inside a WorkScope that sets IsWorking,
 * which the command gates read.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// The Monitoring page: the service's recording switch and sessions, the sample timeline, the
/// live detection/neighbour/boost-preview snapshots MainViewModel hands in, live advice, the line
/// capacity speed test, the session retrospective and the AI reading of it.
/// Recording is realtime-boost work: enabling it stays behind <see cref="IMonitorHost.CanUseRealtimeBoost"/>.
/// </summary>
public sealed partial class MonitorViewModel : ObservableObject
{
    /// <summary>Samples one read asks for; the timeline pages on with the service's cursor.</summary>
    public const uint SamplePageSize = 500;

    /// <summary>A plain refresh inside this span keeps the state already held.</summary>
    public static readonly TimeSpan RetentionGuard = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Injected collaborators; the optional ones are replaced by null-object instances in the
    /// constructor, so later calls never need a null check.
    /// </summary>
    private readonly IMonitorGateway _gateway;
    private readonly IMonitorHost _host;
    private readonly ISpeedTestClient _speedTest;
    private readonly IAiChatClient _aiClient;
    private readonly IAiChatHost _aiHost;
    /// <summary>
    /// Keeps advisories across samples; Observe reports whether the advisory list changed, which
    /// decides whether the rows are rebuilt.
    /// </summary>
    private readonly PerformanceAdvisorTracker _advisor = new();
    /// <summary>
    /// The messages actually sent to the model, starting with the system instruction;
    /// AiConversation is only what the page shows, so the two lists differ (the summary appears
    /// there only as a length).
    /// </summary>
    private readonly List<AiChatMessage> _aiTranscript = [];
    /// <summary>
    /// The last state reply and the TickCount64 at which it arrived; together they drive the
    /// retention guard in RefreshAsync.
    /// </summary>
    private MonitorStateResult? _state;
    private long _stateAtTicks;
    /// <summary>
    /// The previous sample handed to each new row, so a row can compare with the one before it,
    /// even across page boundaries.
    /// </summary>
    private MonitorSample? _lastSample;
    /// <summary>
    /// Paging position for the timeline; both are reset whenever the selected session changes, so
    /// the next read starts at time 0 with no cursor.
    /// </summary>
    private MonitorReadCursor? _cursor;
    private long _nextFromUnixMs;
    /// <summary>
    /// Starts at the process's view of the machine and is replaced by the CPU layout's logical
    /// count once a non-empty layout arrives.
    /// </summary>
    private int _processorCount = Environment.ProcessorCount;
    private CpuLayout _cpuLayout = CpuLayout.Empty;
    /// <summary>
    /// Analysis thresholds of the verified policy; null when none has been applied.
    /// </summary>
    private SessionAnalysisParameters? _analysis;
    /// <summary>
    /// The source of the AI send in progress, or null; CancelAi cancels through it.
    /// </summary>
    private CancellationTokenSource? _aiCancellation;
    private bool _isEnabled;
    private bool _isWorking;

    public MonitorViewModel(
        IMonitorGateway gateway,
        IMonitorHost host,
        ISpeedTestClient? speedTest = null,
        IAiChatClient? aiClient = null,
        IAiChatHost? aiHost = null)
    {
        _gateway = gateway;
        _host = host;
        _speedTest = speedTest ?? NullSpeedTestClient.Instance;
        _aiClient = aiClient ?? NullAiChatClient.Instance;
        _aiHost = aiHost ?? NullAiChatHost.Instance;
        // The saved line capacity is loaded once here, so LineText and IsLineStale have a value
        // before any speed test runs.
        Capacity = host.LoadLineCapacity();
    }

    public ObservableCollection<MonitorSessionRow> Sessions { get; } = [];
    public ObservableCollection<MonitorSampleRow> Samples { get; } = [];
    public ObservableCollection<NeighborRow> Neighbors { get; } = [];
    public ObservableCollection<AdvisoryRow> Advisories { get; } = [];
    public ObservableCollection<BoostPreviewRow> BoostRows { get; } = [];
    public ObservableCollection<BoostDeclineRow> BoostDeclines { get; } = [];
    public ObservableCollection<AiChatRow> AiConversation { get; } = [];

    /// <summary>The service's recording state, as last reported.</summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        private set => SetProperty(ref _isEnabled, value);
    }

    /// <summary>The user's own recording choice (the toggle), apart from Boost's recording leg.</summary>
    [ObservableProperty]
    private bool _isRecordingRequested;

    public bool IsWorking
    {
        get => _isWorking;
        private set
        {
            // Command gates are re-evaluated only on an actual change, so nested or repeated sets
            // do not notify.
            if (SetProperty(ref _isWorking, value))
            {
                RefreshCommandGates();
            }
        }
    }

    public bool HasState => _state is not null;
    public bool IsServiceAvailable => _gateway.IsAvailable;
    public MonitorStoreHealth Health => _state?.Health ?? MonitorStoreHealth.Unspecified;
    /// <summary>
    /// Only Quarantined and Unwritable count as warnings; Unspecified, the value before any state,
    /// does not.
    /// </summary>
    public bool IsHealthWarning => Health is MonitorStoreHealth.Quarantined or MonitorStoreHealth.Unwritable;
    /// <summary>
    /// An empty list until the first state reply, so bindings and the watched-name set never see
    /// null.
    /// </summary>
    public IReadOnlyList<string> WatchedNames => _state is { } state ? state.WatchedNames : [];
    public uint WatchedNameCapacity => _state?.WatchedNameCapacity ?? 0;
    public MonitorGameBinding? GameBinding => _state?.GameBinding;
    public bool CanUseRealtimeBoost => _host.CanUseRealtimeBoost;
    public bool CanDiscoverHiddenGame => _host.MayDiscoverForRecordingIntent;

    [ObservableProperty]
    private MonitorSessionRow? _selectedSession;

    [ObservableProperty]
    private MonitorSampleRow? _selectedSample;

    /// <summary>While on, each page of samples selects its newest one (the view scrolls to it).</summary>
    [ObservableProperty]
    private bool _followLatest = true;

    [ObservableProperty]
    private bool _hasMoreSamples;

    public GameDetectionSnapshot Detection { get; private set; } = GameDetectionSnapshot.Empty;
    public double? ActiveGameGpuPercent { get; private set; }
    public NeighborSnapshot NeighborSnapshot { get; private set; } = NeighborSnapshot.Empty;
    public BoostPlan? BoostPreview { get; private set; }
    public CpuMachineProfile? MachineProfile { get; private set; }

    /// <summary>
    /// Three cases: no selected game gives the "none" text; a known GPU share gives name plus
    /// percent; otherwise the bare name.
    /// </summary>
    public string ActiveGameText => Detection.SelectedGame is not { } game
        ? Loc.Instance["Monitor.ActiveGame.None"]
        : ActiveGameGpuPercent is { } gpu
            ? Loc.Instance.Format("Monitor.ActiveGame.GpuFormat", game.Name, MonitorFormat.Percent(gpu))
            : game.Name;

    public LineCapacity? Capacity { get; private set; }

    [ObservableProperty]
    private bool _isSpeedTestRunning;

    [ObservableProperty]
    private string _linePhaseText = string.Empty;

    public string LineText => Capacity is { } capacity
        ? Loc.Instance.Format("Monitor.Line.Format", MonitorFormat.Mbps(capacity.DownloadMbps), MonitorFormat.Mbps(capacity.UploadMbps))
        : Loc.Instance["Monitor.Line.None"];

    /// <summary>
    /// False when no capacity was ever saved; true only when a capacity exists but is no longer
    /// usable at the current time.
    /// </summary>
    public bool IsLineStale => Capacity is { } capacity && !capacity.IsUsable(NowUnixMs);

    public SessionRetrospectiveReport? Report { get; private set; }
    public IReadOnlyList<SessionRecommendation> Recommendations { get; private set; } = [];
    public string? ReportGameName { get; private set; }

    [ObservableProperty]
    private string _aiQuestion = string.Empty;

    [ObservableProperty]
    private bool _isAiBusy;

    /// <summary>
    /// Read afresh on each access, so staleness and advice use the wall clock at that moment.
    /// </summary>
    private static long NowUnixMs => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    // ---- state -------------------------------------------------------------

    /// <summary>Reads the service state; within <see cref="RetentionGuard"/> of the last read the held state stays unless bypassed.</summary>
    public async Task RefreshAsync(CancellationToken cancellationToken, bool bypassRetentionGuard = false)
    {
        // Example: state read at tick 10000, refresh at tick 11500 gives 1500 < 2000, so the held
        // state stays. With no state held, the service is always queried.
        if (!bypassRetentionGuard && _state is not null
            && Environment.TickCount64 - _stateAtTicks < (long)RetentionGuard.TotalMilliseconds)
        {
            return;
        }

        ApplyState(await _gateway.GetStateAsync(cancellationToken).ConfigureAwait(true));
    }

    /// <summary>After a product-access change: one state query; a failure leaves the held state.</summary>
    public async Task RefreshAccessStateAsync()
    {
        try
        {
            // An access change can alter what the service reports, so the guard is bypassed.
            await RefreshAsync(CancellationToken.None, bypassRetentionGuard: true).ConfigureAwait(true);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _host.SetStatusError("Monitor.ErrorFormat", ErrorCodeOf(exception), exception.Message);
        }
    }

    [RelayCommand(CanExecute = nameof(CanRefresh))]
    private async Task RefreshStateAsync()
    {
        using var busy = BeginWork();
        try
        {
            await RefreshAsync(CancellationToken.None, bypassRetentionGuard: true).ConfigureAwait(true);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _host.SetStatusError("Monitor.ErrorFormat", ErrorCodeOf(exception), exception.Message);
        }
    }

    private bool CanRefresh() => !IsWorking;

    /// <summary>The recording toggle. Enabling needs realtime-boost access; without it the upgrade is offered instead.</summary>
    [RelayCommand(CanExecute = nameof(CanRefresh))]
    private async Task ToggleEnabledAsync()
    {
        // The direction comes from the service-reported state, not from the toggle's requested
        // flag.
        var enable = !IsEnabled;
        if (enable && !_host.CanUseRealtimeBoost)
        {
            // Without access the requested flag and host preference stay untouched and no busy
            // scope is opened.
            _host.RequestRealtimeBoostUpgrade();
            return;
        }

        // The request is recorded before the service call, so it stands even if the call fails.
        IsRecordingRequested = enable;
        _host.RecordingPreferenceRequested(enable);
        using var busy = BeginWork();
        _host.SetStatus(enable ? "Status.MonitorEnabling" : "Status.MonitorDisabling");
        try
        {
            ApplyState(await _gateway.SetEnabledAsync(enable, CancellationToken.None).ConfigureAwait(true));
            // Status and log follow what the service now reports, which can differ from what was
            // asked.
            _host.SetStatus(IsEnabled ? "Status.MonitorEnabled" : "Status.MonitorDisabled");
            _host.AppendActionLog("Monitor", IsEnabled ? "Monitor.Log.Enabled" : "Monitor.Log.Disabled", string.Empty);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _host.SetStatusError("Status.MonitorEnableFailed", ErrorCodeOf(exception), exception.Message);
        }
    }

    /// <summary>
    /// Boost's recording leg: turns recording on or off for a boost session. True when the service
    /// now reports the asked state; failures come back as false, never as an exception.
    /// </summary>
    public async Task<bool> SetEnabledForBoostAsync(bool enabled, CancellationToken cancellationToken)
    {
        // Turning recording off needs no access; only enabling is refused.
        if (enabled && !_host.CanUseRealtimeBoost)
        {
            return false;
        }

        try
        {
            ApplyState(await _gateway.SetEnabledAsync(enabled, cancellationToken).ConfigureAwait(true));
            // False when the service answered but reports a different state than asked.
            return IsEnabled == enabled;
        }
        catch (Exception exception) when (exception is not OperationCanceledException || cancellationToken.IsCancellationRequested)
        {
            return false;
        }
    }

    /// <summary>The game picker's choice.</summary>
    [RelayCommand]
    private async Task ChooseGameAsync(MonitorGamePickerRow? row)
    {
        if (row is null)
        {
            return;
        }

        using var busy = BeginWork();
        try
        {
            await BindGameAsync(row.Name, row.Pid, row.StartTime, CancellationToken.None).ConfigureAwait(true);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _host.SetStatusError("Monitor.ErrorFormat", ErrorCodeOf(exception), exception.Message);
        }
    }

    /// <summary>The bind step of <see cref="HiddenGameDetectionCoordinator"/>: binds a verified hidden game.</summary>
    public Task BindDiscoveredGameAsync(GameObservation observation, CancellationToken cancellationToken) =>
        _host.MayDiscoverForRecordingIntent
            ? BindGameAsync(observation.Name, observation.Pid, observation.StartTime, cancellationToken)
            : Task.CompletedTask;

    private async Task BindGameAsync(string name, uint pid, long startTime, CancellationToken cancellationToken)
    {
        var target = new MonitorGameTarget { Name = name, Pid = pid, StartTime = startTime };
        // The service replies with its new state, so the binding shows up through ApplyState.
        ApplyState(await _gateway.SetGameAsync(target, cancellationToken).ConfigureAwait(true));
    }

    private void ApplyState(MonitorStateResult state)
    {
        _state = state;
        // Stamps the reply time that the retention guard compares against.
        _stateAtTicks = Environment.TickCount64;
        IsEnabled = state.Enabled;
        // The user's current selection wins; the service's active session is only the fallback
        // when nothing is selected.
        var selectedId = SelectedSession?.SessionId ?? state.ActiveSessionId;
        // Existing rows are reused by session id, so bound views keep the same row objects;
        // sessions the service no longer reports are dropped.
        var rows = Sessions.ToDictionary(row => row.SessionId);
        Sessions.Clear();
        // Newest session first.
        foreach (var info in state.Sessions.OrderByDescending(info => info.StartedAtUnixMs))
        {
            if (rows.TryGetValue(info.SessionId, out var row))
            {
                row.Update(info);
            }
            else
            {
                row = new MonitorSessionRow(info);
            }

            Sessions.Add(row);
        }

        // If the kept id is gone, the first (newest) row is chosen; a change of selected row runs
        // OnSelectedSessionChanged, which resets the timeline.
        SelectedSession = Sessions.FirstOrDefault(row => row.SessionId == selectedId) ?? Sessions.FirstOrDefault();
        // These properties read _state directly, so their changes are raised by hand.
        OnPropertyChanged(nameof(HasState));
        OnPropertyChanged(nameof(Health));
        OnPropertyChanged(nameof(IsHealthWarning));
        OnPropertyChanged(nameof(WatchedNames));
        OnPropertyChanged(nameof(WatchedNameCapacity));
        OnPropertyChanged(nameof(GameBinding));
    }

    // ---- samples -----------------------------------------------------------

    partial void OnSelectedSessionChanged(MonitorSessionRow? value)
    {
        // The timeline belongs to one session; clearing the previous sample also keeps the first
        // new row from comparing with another session.
        Samples.Clear();
        _lastSample = null;
        _cursor = null;
        _nextFromUnixMs = 0;
        // Marks the first page as available when the row reports samples; a null selection gives
        // false.
        HasMoreSamples = value?.HasSamples == true;
    }

    /// <summary>Reads the next page of the selected session's samples onto the timeline.</summary>
    [RelayCommand(CanExecute = nameof(CanRefresh))]
    private async Task LoadSamplesAsync()
    {
        // No selected session means nothing to read.
        if (SelectedSession is not { } session)
        {
            return;
        }

        using var busy = BeginWork();
        try
        {
            var page = await _gateway
                .ReadSamplesAsync(session.SessionId, _nextFromUnixMs, SamplePageSize, _cursor, CancellationToken.None)
                .ConfigureAwait(true);
            // Watched names match case-insensitively and are taken from the state held at this
            // read.
            var watched = new HashSet<string>(WatchedNames, StringComparer.OrdinalIgnoreCase);
            foreach (var sample in page.Samples)
            {
                // Each row gets the sample before it; the first row of a later page compares with
                // the last row of the page before.
                Samples.Add(new MonitorSampleRow(sample, _lastSample, _processorCount, watched));
                _lastSample = sample;
            }

            _cursor = page.NextCursor;
            _nextFromUnixMs = page.NextFromUnixMs;
            // Truncated means the service holds more samples beyond this page.
            HasMoreSamples = page.Truncated;
            if (FollowLatest && Samples.Count > 0)
            {
                // Selects the newest row so the view scrolls to it; with following off, the user's
                // selection stays.
                SelectedSample = Samples[^1];
            }

            // Advice is observed from the newest row, even when this page added nothing but
            // earlier pages did.
            if (_lastSample is not null && Samples.Count > 0)
            {
                ObserveAdvice(Samples[^1]);
            }
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _host.SetStatusError("Monitor.ErrorFormat", ErrorCodeOf(exception), exception.Message);
        }
    }

    // ---- live snapshots ----------------------------------------------------

    public void ApplyDetection(GameDetectionSnapshot snapshot, double? selectedGameGpuPercent)
    {
        Detection = snapshot;
        ActiveGameGpuPercent = selectedGameGpuPercent;
        OnPropertyChanged(nameof(Detection));
        OnPropertyChanged(nameof(ActiveGameGpuPercent));
        OnPropertyChanged(nameof(ActiveGameText));
    }

    public void ApplyNeighbors(NeighborSnapshot snapshot)
    {
        // Only the same instance is skipped; a new snapshot with equal content still rebuilds the
        // rows.
        if (ReferenceEquals(snapshot, NeighborSnapshot))
        {
            return;
        }

        NeighborSnapshot = snapshot;
        Neighbors.Clear();
        // Only confirmed neighbours become rows.
        foreach (var neighbor in snapshot.Confirmed)
        {
            Neighbors.Add(new NeighborRow(neighbor));
        }

        OnPropertyChanged(nameof(NeighborSnapshot));
    }

    public void ApplyBoostPreview(BoostPlan? preview)
    {
        BoostPreview = preview;
        BoostRows.Clear();
        BoostDeclines.Clear();
        // A null preview clears both lists.
        foreach (var target in preview?.Targets ?? [])
        {
            // Core lists are described with the layout held now; a later ApplyCpuLayout does not
            // redescribe existing rows, and an empty layout marks placement as unknown.
            BoostRows.Add(new BoostPreviewRow(
                target,
                CoreListFormat.Describe(target.CurrentCpuSetIds, _cpuLayout),
                CoreListFormat.Describe(target.TargetCpuSetIds, _cpuLayout),
                placementKnown: !_cpuLayout.IsEmpty));
        }

        foreach (var decline in preview?.Declines ?? [])
        {
            BoostDeclines.Add(new BoostDeclineRow(decline));
        }

        OnPropertyChanged(nameof(BoostPreview));
    }

    public void ApplyCpuLayout(CpuLayout layout)
    {
        _cpuLayout = layout;
        // A layout with no logical processors keeps the previous count, so per-core figures never
        // divide by zero from here.
        if (layout.LogicalCount > 0)
        {
            _processorCount = layout.LogicalCount;
        }
    }

    public void ApplyMachineProfile(CpuMachineProfile profile)
    {
        MachineProfile = profile;
        OnPropertyChanged(nameof(MachineProfile));
    }

    /// <summary>The verified policy's analysis thresholds drive the retrospective; none means no recommendations.</summary>
    public void ApplyVerifiedPolicy(VerifiedBoostPolicy? policy)
    {
        // A null policy clears the thresholds, so later analyses run without them.
        _analysis = policy?.Analysis;
    }

    public void RefreshProductAccess()
    {
        OnPropertyChanged(nameof(CanUseRealtimeBoost));
        // Access can change both hidden-game discovery and the command gates, so both are
        // re-raised.
        RefreshDiscoveryEligibility();
        RefreshCommandGates();
    }

    public void RefreshDiscoveryEligibility() => OnPropertyChanged(nameof(CanDiscoverHiddenGame));

    /// <summary>Live advice from the newest sample and the line capacity.</summary>
    private void ObserveAdvice(MonitorSampleRow sample)
    {
        // GPU throttle and display refresh are not known from a sample and go in as null and
        // false; a running speed test is passed so its traffic can be told apart.
        var changed = _advisor.Observe(new AdvisorInputs(
            sample.IsCpuPerformanceLimited,
            GpuThrottle: null,
            sample.MemoryUsedPercent,
            sample.CommitUsedPercent,
            DisplayBelowMaxRefresh: false,
            sample.NetRecvMbps,
            sample.NetSendMbps,
            Capacity,
            NowUnixMs,
            IsSpeedTestRunning));
        // Rows are rebuilt only when the advisor reports a change.
        if (!changed)
        {
            return;
        }

        Advisories.Clear();
        foreach (var advisory in _advisor.Advisories)
        {
            Advisories.Add(new AdvisoryRow(advisory));
        }
    }

    // ---- line capacity -----------------------------------------------------

    /// <summary>Measures the line; a result becomes the saved capacity the network advice divides by.</summary>
    [RelayCommand(CanExecute = nameof(CanMeasureLine))]
    private async Task MeasureLineAsync(CancellationToken cancellationToken)
    {
        // Setting this disables the command through OnIsSpeedTestRunningChanged until the finally
        // block clears it.
        IsSpeedTestRunning = true;
        try
        {
            // Progress reports arrive on the captured context; phases other than download and
            // upload blank the text.
            var progress = new Progress<SpeedTestProgress>(report => LinePhaseText = report.Phase switch
            {
                SpeedTestPhase.Download => Loc.Instance.Format("Monitor.Line.PhaseFormat", Loc.Instance["Monitor.Line.PhaseDownload"], MonitorFormat.Mbps(report.Rate)),
                SpeedTestPhase.Upload => Loc.Instance.Format("Monitor.Line.PhaseFormat", Loc.Instance["Monitor.Line.PhaseUpload"], MonitorFormat.Mbps(report.Rate)),
                _ => string.Empty,
            });
            var result = await _speedTest.RunAsync(progress, cancellationToken).ConfigureAwait(true);
            // A null result, or one that is not usable even now, keeps the previous capacity.
            if (result?.ToCapacity() is not { } capacity || !capacity.IsUsable(NowUnixMs))
            {
                _host.SetStatus("Monitor.Line.MeasureFailed");
                return;
            }

            Capacity = capacity;
            // The capacity is persisted through the host, so the constructor loads it next time.
            _host.SaveLineCapacity(capacity);
            _host.AppendActionLog("Monitor", "Monitor.Log.LineMeasured", LineText);
            OnPropertyChanged(nameof(Capacity));
            OnPropertyChanged(nameof(LineText));
            OnPropertyChanged(nameof(IsLineStale));
        }
        finally
        {
            // Runs on success, failure and cancellation alike; exceptions themselves are not
            // caught here and propagate.
            IsSpeedTestRunning = false;
            LinePhaseText = string.Empty;
        }
    }

    private bool CanMeasureLine() => !IsSpeedTestRunning;

    partial void OnIsSpeedTestRunningChanged(bool value) => MeasureLineCommand.NotifyCanExecuteChanged();

    // ---- retrospective -----------------------------------------------------

    /// <summary>Reads the whole selected session and folds it into the retrospective and its recommendations.</summary>
    [RelayCommand(CanExecute = nameof(CanRefresh))]
    private async Task AnalyzeAsync(CancellationToken cancellationToken)
    {
        if (SelectedSession is not { } session)
        {
            return;
        }

        using var busy = BeginWork();
        try
        {
            // A fresh retrospective per run, independent of the timeline's paging state, so it
            // always covers the session from its start.
            var retrospective = new SessionRetrospective(_processorCount);
            MonitorReadCursor? cursor = null;
            long from = 0;
            while (true)
            {
                var page = await _gateway
                    .ReadSamplesAsync(session.SessionId, from, SamplePageSize, cursor, cancellationToken)
                    .ConfigureAwait(true);
                foreach (var sample in page.Samples)
                {
                    retrospective.Observe(sample, _analysis);
                }

                // A page that moves neither the time nor the cursor would repeat forever.
                if (!page.Truncated || page.Samples.Count == 0
                    || (page.NextFromUnixMs == from && Equals(page.NextCursor, cursor)))
                {
                    // Example: a page of 500 samples with Truncated set and a new time mark goes
                    // on; a page with Truncated clear, no samples, or the same mark and cursor
                    // ends the read.
                    break;
                }

                from = page.NextFromUnixMs;
                cursor = page.NextCursor;
            }

            Report = retrospective.Build();
            // The session's own game name first, else the game detected now, else null.
            ReportGameName = session.GameName.Length > 0 ? session.GameName : Detection.SelectedGame?.Name;
            // A null game name becomes an empty string for the recommendation inputs.
            Recommendations = SessionRecommendationEngine.Evaluate(
                new SessionRecommendationInputs(Report, ReportGameName ?? string.Empty, _processorCount, _host.CanUseRealtimeBoost)
                {
                    Policy = _analysis,
                });
            OnPropertyChanged(nameof(Report));
            OnPropertyChanged(nameof(ReportGameName));
            OnPropertyChanged(nameof(Recommendations));
            // A new report can enable Interpret, so the AI gates are re-evaluated.
            RefreshAiCommandGates();
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _host.SetStatusError("Monitor.ErrorFormat", ErrorCodeOf(exception), exception.Message);
        }
    }

    // ---- AI ----------------------------------------------------------------

    /// <summary>Starts a conversation with the retrospective summary as its first question.</summary>
    [RelayCommand(CanExecute = nameof(CanInterpret))]
    private Task InterpretAsync()
    {
        // CanInterpret guarantees a report with samples, so the null-forgiving access holds while
        // the gate is respected.
        var summary = AiSessionSummary.Build(Report!, ReportGameName, Recommendations, _processorCount);
        // Starting an interpretation discards any earlier conversation; the transcript restarts
        // with the system instruction.
        _aiTranscript.Clear();
        AiConversation.Clear();
        _aiTranscript.Add(new AiChatMessage(AiChatRoles.System, AiSessionSummary.SystemInstruction));
        AiConversation.Add(new AiChatRow(AiChatRowKind.User,
            Loc.Instance.Format("Monitor.Ai.SummarySentFormat", summary.Length)));
        // The summary text itself is sent as the first user message.
        return SendAsync(summary);
    }

    private bool CanInterpret() => Report is { SampleCount: > 0 } && CanAsk();

    /// <summary>A follow-up question in the running conversation.</summary>
    [RelayCommand(CanExecute = nameof(CanAskQuestion))]
    private Task AskAsync()
    {
        // The box is cleared before sending, and OnAiQuestionChanged then disables Ask until new
        // text is typed.
        var question = AiQuestion.Trim();
        AiQuestion = string.Empty;
        AiConversation.Add(new AiChatRow(AiChatRowKind.User, question));
        return SendAsync(question);
    }

    /// <summary>
    /// Needs a non-empty transcript, which only exists after Interpret started a conversation.
    /// </summary>
    private bool CanAskQuestion() => AiQuestion.Trim().Length > 0 && _aiTranscript.Count > 0 && CanAsk();

    /// <summary>
    /// No request is offered without an API key or while a reply is streaming.
    /// </summary>
    private bool CanAsk() => !IsAiBusy && _aiHost.ApiKey.Length > 0;

    [RelayCommand]
    private void CancelAi() => _aiCancellation?.Cancel();

    partial void OnAiQuestionChanged(string value) => AskCommand.NotifyCanExecuteChanged();

    partial void OnIsAiBusyChanged(bool value) => RefreshAiCommandGates();

    /// <summary>Re-evaluates the AI buttons (the key, the model or the report changed).</summary>
    public void RefreshAiCommandGates()
    {
        InterpretCommand.NotifyCanExecuteChanged();
        AskCommand.NotifyCanExecuteChanged();
    }

    private async Task SendAsync(string content)
    {
        _aiTranscript.Add(new AiChatMessage(AiChatRoles.User, content));
        // The history policy may shorten the transcript before it is sent.
        AiChatHistoryPolicy.Trim(_aiTranscript);
        // An empty assistant row is shown at once and filled as deltas stream in.
        var answer = new AiChatRow(AiChatRowKind.Assistant, string.Empty);
        AiConversation.Add(answer);
        using var cancellation = new CancellationTokenSource();
        _aiCancellation = cancellation;
        IsAiBusy = true;
        try
        {
            // An empty configured model falls back to the default model.
            var model = _aiHost.Model is { Length: > 0 } name ? name : AiChatDefaults.Model;
            var reply = await _aiClient.CompleteAsync(
                new AiChatRequest(model, _aiTranscript.ToArray()),
                _aiHost.ApiKey,
                (delta, _) =>
                {
                    answer.Append(delta);
                    return ValueTask.CompletedTask;
                },
                cancellation.Token).ConfigureAwait(true);
            if (reply?.Content is { } text)
            {
                // The final content replaces the streamed text, so the row shows exactly what the
                // transcript keeps.
                answer.Replace(text);
                _aiTranscript.Add(new AiChatMessage(AiChatRoles.Assistant, text));
            }
            else
            {
                // No content: the placeholder row and the last transcript entry are dropped, and
                // an error row appears only when the reply carries a detail.
                AiConversation.Remove(answer);
                _aiTranscript.RemoveAt(_aiTranscript.Count - 1);
                if (reply?.ErrorDetail is { } detail)
                {
                    AiConversation.Add(new AiChatRow(AiChatRowKind.Error, Loc.Instance.Format("Monitor.ErrorFormat", detail)));
                }
            }
        }
        finally
        {
            // Cleared before the using declaration disposes the source at method end, so CancelAi
            // never reaches a disposed source; exceptions from the client pass on after this
            // reset.
            _aiCancellation = null;
            IsAiBusy = false;
        }
    }

    // ---- language and helpers ----------------------------------------------

    public void RefreshLocalization()
    {
        // Rows format their text from the current language, so each raises its derived properties.
        foreach (var row in Sessions) row.RaiseDerived();
        foreach (var row in Samples) row.RefreshLocalization();
        foreach (var row in Neighbors) row.RaiseDerived();
        foreach (var row in Advisories) row.RaiseDerived();
        foreach (var row in BoostRows) row.RaiseDerived();
        foreach (var row in BoostDeclines) row.RaiseDerived();
        foreach (var row in AiConversation) row.RaiseDerived();
        OnPropertyChanged(nameof(ActiveGameText));
        OnPropertyChanged(nameof(LineText));
    }

    private void RefreshCommandGates()
    {
        // All four commands share the IsWorking gate.
        RefreshStateCommand.NotifyCanExecuteChanged();
        ToggleEnabledCommand.NotifyCanExecuteChanged();
        LoadSamplesCommand.NotifyCanExecuteChanged();
        AnalyzeCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Pairs the page's IsWorking flag with the host's busy token; disposing the scope releases
    /// both.
    /// </summary>
    private IDisposable BeginWork() => new WorkScope(this, _host.BeginBusy());

    /// <summary>
    /// Only service exceptions carry a code; everything else reports Unspecified.
    /// </summary>
    private static ErrorCode ErrorCodeOf(Exception exception) =>
        exception is SoldaZaServiceException service ? service.Code : ErrorCode.Unspecified;

    private sealed class WorkScope : IDisposable
    {
        private readonly MonitorViewModel _owner;
        private readonly IDisposable _busy;

        public WorkScope(MonitorViewModel owner, IDisposable busy)
        {
            _owner = owner;
            _busy = busy;
            // Set on creation and cleared on Dispose, so each using block in the commands brackets
            // exactly one piece of work.
            owner.IsWorking = true;
        }

        public void Dispose()
        {
            _owner.IsWorking = false;
            _busy.Dispose();
        }
    }
}
