/*
 * Wires the floating assistant, the basic boost session and the resting cleanup tick into the
 * shared view model, and builds that view model with all its collaborators. The assistant chat and
 * its balloon are built on first access and then cached. The chat reads access, account session
 * and page context through delegates, so each send sees current state. The basic boost session is
 * given the send, revert and read methods below as callbacks, and each callback connects the pipe
 * client before it calls the service. A pending revert or a pending basic boost recovery keeps
 * `HasPendingCleanup` true. While it is true, the cleanup-only tick retries at most once per
 * hidden refresh interval.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Reflection.Metadata;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.IpcClient;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Memory;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Tweaks;
using SoldaZa.Presentation.Accounts;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Startup;
using IoPriority = SoldaZa.Contracts.V1.IoPriority;
using MemoryPriority = SoldaZa.Contracts.V1.MemoryPriority;
using PriorityClass = SoldaZa.Contracts.V1.PriorityClass;
namespace SoldaZa.Presentation;
public sealed partial class MainViewModel : ObservableObject, IAssistantAppContext, IAssistantHost, ITweakHost, INetAccelHost, IMonitorHost, IAiChatHost
{
    /// <summary>
    /// Turns modal blocking on or off to match the update state.
    /// </summary>
    public bool IsAppUpdateBlocking { get; private set; }

    /// <summary>
    /// Raises change notifications for the blocking flag and the three capability properties so
    /// bindings read them again, then refreshes the memory panel's product access.
    /// </summary>
    public void SetAppUpdateBlocking(bool value)
    {
        // Returning early on an unchanged value means repeated calls do not raise notifications
        // again or run feature startup a second time.
        if (IsAppUpdateBlocking == value) return;
        IsAppUpdateBlocking = value;
        OnPropertyChanged(nameof(IsAppUpdateBlocking));
        OnPropertyChanged(nameof(CanUseRealtimeBoost));
        OnPropertyChanged(nameof(CanUseSmartRoute));
        OnPropertyChanged(nameof(CanUseSystemOptimization));
        Memory.RefreshProductAccess();
        // Only the switch to unblocked resumes feature startup. Turning blocking on stops nothing
        // here.
        if (!value) ResumeFeatureStartup();
    }

    /// <summary>The floating chat. Built on first use: it opens only when asked.</summary>
    public AssistantViewModel Assistant => _assistant ??= CreateAssistant(AssistantApiOverride);

    /// <summary>The floating icon. Built on first use: it appears only when asked.</summary>
    public AssistantBalloonViewModel AssistantBalloon =>
        _assistantBalloon ??= CreateAssistantBalloon();

    /// <summary>
    /// Reading `Assistant` here builds the chat first if it does not exist yet. The balloon gets
    /// the page-context delegate, the section current at creation, the stored icon position and the
    /// save callback.
    /// </summary>
    private AssistantBalloonViewModel CreateAssistantBalloon()
    {
        var balloon = new AssistantBalloonViewModel(
            Assistant,
            AssistantPageContext,
            SelectedSection,
            _uiSettingsStore.Load().AssistantIcon,
            SaveAssistantIconPosition);
        // A request from the balloon to open the full page only switches the selected section.
        balloon.OpenPageRequested += (_, _) => SelectedSection = AppSection.Assistant;
        return balloon;
    }

    /// <summary>
    /// Persists the icon position. The store can refuse the write.
    /// Only the position is handled; the other UI settings round-trip untouched.
    /// </summary>
    private void SaveAssistantIconPosition(AssistantIconPositionSettings position)
    {
        // The settings are loaded again right before the write instead of reusing an older copy,
        // so the save carries whatever the store returns now.
        var settings = _uiSettingsStore.Load();
        settings.AssistantIcon = position;
        // A refused write only sets status text. No exception is thrown and the write is not
        // retried.
        if (!_uiSettingsStore.TrySave(settings).Succeeded)
            StatusText = Loc.Instance["Assistant.Balloon.PositionSaveFailed"];
    }

    /// <summary>The page context a request carries, read once per send.</summary>
    internal string AssistantPageContext()
    {
        // The description is always in English, whatever the UI language. Sections not listed, the
        // Assistant section among them, fall through to "Assistant page".
        string page = SelectedSection switch
        {
            AppSection.Overview => "System Boost page (BOOST, Ultra Boost, GPU calibration, Memory card, Smart Route panel)",
            AppSection.ProcessTuning => SelectedProcess is { } p
                ? $"Process Tuning page, selected process {p.Name}" : "Process Tuning page",
            AppSection.WindowsTuning => "Windows Tuning page",
            AppSection.NetworkTuning => "Smart Route page",
            AppSection.Monitoring => "Monitoring page",
            AppSection.Settings => "Settings page",
            AppSection.Widget => "Desktop widget page",
            AppSection.Notifications => "Notifications page",
            _ => "Assistant page",
        };
        // The whole sentence, including any process name, goes through the redactor that the
        // constructor seeded with the Windows user and machine names.
        return _assistantRedactor.Redact(
            $"The user is asking from the floating assistant panel on the {page}.", 300);
    }

    /// <summary>Replaces the assistant's HTTP transport when set.</summary>
    internal IAssistantApi? AssistantApiOverride { get; set; }

    /// <summary>Replaces the token source when set.</summary>
    internal Func<AssistantSession?>? AssistantSessionOverride { get; set; }

    /// <summary>
    /// Builds the conversation from the transport (the passed override, or a development or normal
    /// `AssistantApi`), a session factory called on each use, a token-refresh callback, the
    /// pipe-backed tool executor and a language picker.
    /// </summary>
    private AssistantViewModel CreateAssistant(IAssistantApi? api)
    {
        // The dev override is read once per assistant.
        bool devSession = AssistantDevOverride.IsActive;
        // `EnsureConnectedAsync` is passed in so that tool calls can reconnect the pipe client
        // before they use it.
        var gateway = new PipeAssistantSystemGateway(
            _client,
            EnsureConnectedAsync);
        var remoteExecutor = new AssistantToolExecutor(gateway, this, _assistantRedactor);
        // Session precedence is override, then development session, then the signed-in account's
        // session. The language picker sends "tr" as is and maps every other language to "en", so
        // "de" becomes "en".
        var conversation = new AssistantConversation(
            api ?? (devSession ? AssistantApi.ForDevelopment() : new AssistantApi()),
            () => AssistantSessionOverride is { } sessionOverride
                ? sessionOverride()
                : devSession ? AssistantDevOverride.Session() : AssistantSession.FromAccount(Account?.Session),
            devSession ? null : session => Account?.Session.RefreshRejectedAccessTokenAsync(
                session.AccessToken, session.Generation) ?? Task.CompletedTask,
            remoteExecutor,
            () => Loc.Instance.CurrentLanguage == "tr" ? "tr" : "en");
        // Because `Assistant` caches its result, this handler is attached once for each assistant
        // that is built.
        var assistant = new AssistantViewModel(conversation, this, null,
            CurrentAssistantAccessSnapshot);
        assistant.PropertyChanged += OnAssistantPropertyChangedForLocalAlerts;
        return assistant;
    }

    /// <summary>
    /// Pairs the access state with the session's operation generation and the Pro plan stamp. Both
    /// are 0 when there is no account.
    /// </summary>
    private AssistantAccessSnapshot CurrentAssistantAccessSnapshot() => new(CurrentAssistantAccess(),
        Account?.Session.OperationGeneration ?? 0,
        Account?.ProPlanStamp ?? 0);

    // The shell's single entitlement status, mapped to the assistant's.
    // Not Free is the client's eligibility rule; the worker decides Pro.
    private AssistantAccess CurrentAssistantAccess()
    {
        // Development mode, a session override or a shown Pro badge makes the assistant available
        // whatever the account state.
        if (AssistantDevOverride.IsActive || AssistantSessionOverride is not null || ShowProBadge)
            return AssistantAccess.Available;
        var account = Account;
        if (account is null)
            return AssistantAccess.ProRequired;
        // Transitional display states map to Checking before any session test.
        switch (account.DisplayState)
        {
            case AccountDisplayState.ActionRequired:
            case AccountDisplayState.Reconnecting:
            case AccountDisplayState.SigningOut:
                return AssistantAccess.Checking;
        }
        // With no session, SignInRequired needs both a finished restore and a restore that was
        // requested. Anything else waits as Checking.
        if (!account.HasSession)
        {
            // A pending session restore must not read as signed out.
            if (!account.Session.IsSessionRestorePending
                && _accountRestoreRequested)
                return AssistantAccess.SignInRequired;
            return AssistantAccess.Checking;
        }
        if (account.DisplayState is AccountDisplayState.RecoveryRequired)
            return AssistantAccess.SignInRequired;
        // Account state alone never yields Available. A signed-in non-free account without the Pro
        // badge gets Checking, and a free plan gets ProRequired.
        return account.IsFreePlan ? AssistantAccess.ProRequired : AssistantAccess.Checking;
    }

    // --- IAssistantAppContext (snapshots only) ---

    AssistantStatusSnapshot IAssistantAppContext.CaptureStatus()
    {
        bool gameMode = IsBoostOn;
        bool gameModeIntent = IsBoostArmed;
        // The game name prefers the boost engine's session game over the detector's current
        // selection.
        string? gameName = _boostEngine.SessionGame?.Name ?? _gameDetector.Selection?.Name;
        var status = new AssistantStatusSnapshot(
            gameMode,
            gameModeIntent,
            gameName,
            IsUltraBoostSelected,
            NetAccel.IsEnabled,
            SelectedPowerProfile?.Name,
            ShowProBadge ? "pro" : "free",
            SkipGpuTuning) { UltraBoostLocked = IsUltraBoostLocked };
        GpuCalibrationState? cal = _gpuCalibrationState;
        // When a calibration state exists, running takes priority over ready, and anything else is
        // "not_ready". With no state, the value is "unsupported" if that flag is set and null
        // otherwise.
        status = status with { GpuCalibration = cal is not null
            ? GpuCalibrationDisplay.IsRunning(cal)
                ? "running"
                : GpuCalibrationDisplay.IsReady(cal)
                    ? "ready"
                    : "not_ready"
            : IsGpuCalibrationUnsupported ? "unsupported" : null };
        status = status with { Memory = new AssistantMemoryState(
            Memory.WindowsEnabled,
            Memory.BrowserEnabled,
            Memory.BrowserConnected,
            Memory.AutomaticOptimizationAvailable,
            Memory.HasAutomaticWork,
            Memory.ProtectedApplicationCount,
            Memory.LastManual,
            Memory.LastAutomatic) };
        status = status with { WidgetEnabled = WidgetSettings?.Enabled };
        return status;
    }

    /// <summary>
    /// `ActionLog` is kept newest first, so `Take` returns the most recent entries. `ToList`
    /// returns a separate list, so entries logged later do not appear in it. A zero or negative
    /// limit gives an empty list.
    /// </summary>
    IReadOnlyList<ActionLogEntry> IAssistantAppContext.RecentActions(int limit) =>
        ActionLog.Take(limit).ToList();

    /// <summary>
    /// GPU preference is reported as unsupported while a benchmark case is configured.
    /// </summary>
    bool IAssistantAppContext.SupportsGpuPreference => !BenchmarkCase.HasValue;

    bool IAssistantAppContext.SkipGpuTuning
    {
        get => SkipGpuTuning;
        set => SkipGpuTuning = value;
    }

    void IAssistantAppContext.RecordAction(string processName, string actionKey, string detail) =>
        AppendActionLog(processName, actionKey, detail);

    /// <summary>
    /// When the command cannot execute, the change is not reloaded here and no error is raised.
    /// </summary>
    void IAssistantAppContext.RulesChanged()
    {
        if (LoadRulesCommand.CanExecute(null)) LoadRulesCommand.Execute(null);
    }

    void IAssistantHost.RequestAssistantUpgrade() =>
        ShowUpgrade(Loc.Instance["Assistant.FeatureName"]);

    void IAssistantHost.OpenAccount() => IsAccountOpen = true;

    /// <summary>
    /// A game is selected only while basic boost is enabled and the detector has a selection.
    /// Otherwise the session gets null as its target.
    /// </summary>
    [RelayCommand]
    private async Task ReconcileBasicBoostAsync(CancellationToken token)
    {
        var session = _basicBoostSession;
        session.SelectGame(_basicBoostEnabled && _gameDetector.Selection is { } game
            ? (game.Pid, game.StartTime)
            : null);
        // The linked source cancels either when the caller's token does or after 5 seconds. The
        // catch-all below also catches that cancellation and turns it into status text.
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
        timeout.CancelAfter(TimeSpan.FromSeconds(5));
        try { await _basicBoostSession.ReconcileAsync(timeout.Token).ConfigureAwait(true); }
        catch (Exception failure) { SetStatus("Status.BoostModeFailed", failure.Message); }
        // These calls run after a failure too, so the boost state and the pending-cleanup flag
        // always match the session after an attempt.
        UpdateBoostSessionState();
        NotePendingCleanup();
    }

    /// <summary>
    /// Succeeds only if the service returned at least one action and every action has
    /// `ErrorCode.Unspecified`, so an empty result counts as failure. With two actions where the
    /// second carries an error code, the status shows that code and the method returns false.
    /// </summary>
    private async Task<bool> SendBasicBoostAsync((uint Pid, long StartTime) game, CancellationToken token)
    {
        await EnsureConnectedAsync(token).ConfigureAwait(true);
        var result = await _client.ApplyBasicBoostAsync(game.Pid, game.StartTime, token).ConfigureAwait(true);
        var failure = result.Actions.FirstOrDefault(action => action.Code != ErrorCode.Unspecified);
        if (failure is not null) SetStatusError("Status.BoostModeFailed", failure.Code, string.Empty);
        return result.Actions.Count != 0 && result.Actions.All(action => action.Code == ErrorCode.Unspecified);
    }

    /// <summary>
    /// Presence is read from the watcher's effect list, not from the result of the last apply.
    /// </summary>
    private async Task<bool> ReadBasicBoostAsync((uint Pid, long StartTime) game, CancellationToken token)
    {
        await EnsureConnectedAsync(token).ConfigureAwait(true);
        return BasicBoostPresent(await _client.GetWatcherStateAsync(token).ConfigureAwait(true), game);
    }

    /// <summary>
    /// Both the priority effect and the affinity effect must exist with scope 1 for this game.
    /// Matching the start time as well as the pid means a later process that reuses the pid does
    /// not count. With only the priority effect present, the result is false.
    /// </summary>
    internal static bool BasicBoostPresent(
        WatcherStateResult state,
        (uint Pid, long StartTime) game)
    {
        bool Has(WatchedEffectKind kind) => state.Effects.Any(effect =>
            effect.SentinelPid == game.Pid
            && effect.SentinelStartTime == game.StartTime
            && effect.BoostScope == 1
            && effect.Kind == kind);
        return Has(WatchedEffectKind.PlanPriority) && Has(WatchedEffectKind.PlanAffinity);
    }

    /// <summary>
    /// After the revert request, the watcher state is read again. Success means no effect of any
    /// kind with scope 1 remains for this game, which is stricter than the two kinds the presence
    /// check looks for.
    /// </summary>
    private async Task<bool> RevertBasicBoostAsync((uint Pid, long StartTime) game, CancellationToken token)
    {
        await EnsureConnectedAsync(token).ConfigureAwait(true);
        await _client.RevertBoostPlanAsync(game.Pid, game.StartTime, token).ConfigureAwait(true);
        bool gone = !(await _client.GetWatcherStateAsync(token).ConfigureAwait(true)).Effects.Any(effect =>
            effect.SentinelPid == game.Pid
            && effect.SentinelStartTime == game.StartTime
            && effect.BoostScope == 1);
        if (!gone) SetStatus("Freemium.RecoveryPending");
        return gone;
    }

    /// <summary>
    /// The flag and the selection are cleared before reconciling, so the session has no target.
    /// Unlike `ReconcileBasicBoostAsync`, this method sets no timeout and does not catch
    /// exceptions, so they reach the caller.
    /// </summary>
    private async Task StopBasicBoostAsync(CancellationToken token)
    {
        _basicBoostEnabled = false;
        _basicBoostSession.SelectGame(null);
        await _basicBoostSession.ReconcileAsync(token).ConfigureAwait(true);
        UpdateBoostSessionState();
    }

    public StartupSettingsViewModel Startup { get; }

    /// <summary>
    /// Creates its own pipe client and uses no-op telemetry.
    /// </summary>
    public MainViewModel() : this(
        new SoldaZa.IpcClient.SoldaZaPipeClient(),
        NullSystemTelemetrySampler.Instance)
    { }

    public MainViewModel(SoldaZa.IpcClient.SoldaZaPipeClient client) : this(
        client,
        NullSystemTelemetrySampler.Instance)
    { }

    /// <summary>
    /// The hub every screen binds to. Anything left null falls back to its null stand-in, or to the
    /// pipe-backed gateway over <paramref name="client"/>.
    /// </summary>
    public MainViewModel(
        SoldaZa.IpcClient.SoldaZaPipeClient client,
        ISystemTelemetrySampler systemTelemetrySampler,
        ISystemHardwareProvider? systemHardwareProvider = null,
        IGpuClockSampler? gpuClockSampler = null,
        IShellActionProvider? shellActions = null,
        IGpuPreferenceStore? gpuPreferenceStore = null,
        IClipboardService? clipboard = null,
        ITweakStore? tweakStore = null,
        ITweakServiceGateway? tweakGateway = null,
        ITweakBackupStore? tweakBackups = null,
        INetAccelGateway? netAccelGateway = null,
        INetworkCountersSampler? networkCountersSampler = null,
        IDemoRelayConfigSource? demoRelays = null,
        IForegroundWindowProbe? foregroundWindowProbe = null,
        IGpuProcessUsageSampler? gpuProcessUsageSampler = null,
        ISpeedTestClient? speedTestClient = null,
        IAiChatClient? aiChatClient = null,
        IMonitorGateway? monitorGateway = null,
        IProductAccessGateway? productAccessGateway = null,
        UiSettingsStore? uiSettingsStore = null,
        IInterruptLoadSampler? interruptLoadSampler = null,
        IDisplayRefreshProbe? displayRefreshProbe = null,
        ICpuCalibrationSampler? cpuCalibrationSampler = null,
        CpuProfileStore? cpuProfileStore = null,
        BoostProfileStore? boostProfileStore = null,
        BoostSessionLog? boostLog = null,
        BoostBenchmarkCase? benchmarkCase = null,
        KnownBoostGames? knownBoostGames = null,
        GpuCalibrationReportWriter? gpuCalibrationReportWriter = null,
        IBrowserMemoryOptimizer? browserMemory = null,
        TimeProvider? accessTime = null,
        TimeSpan? connectTimeout = null,
        StartupSettingsViewModel? startup = null,
        bool? gamePlacementEnabled = null)
    {
        // Every optional dependency that is not supplied is replaced by its `Null…` instance or by
        // a pipe-backed gateway over `client`.
        _client = client;
        _systemTelemetrySampler = systemTelemetrySampler ?? NullSystemTelemetrySampler.Instance;
        _systemHardwareProvider = systemHardwareProvider ?? NullSystemHardwareProvider.Instance;
        _gpuClockSampler = gpuClockSampler ?? NullGpuClockSampler.Instance;
        _shellActions = shellActions ?? NullShellActionProvider.Instance;
        _gpuPreferenceStore = gpuPreferenceStore ?? NullGpuPreferenceStore.Instance;
        _clipboard = clipboard ?? NullClipboardService.Instance;
        _networkCountersSampler = networkCountersSampler ?? NullNetworkCountersSampler.Instance;
        _foregroundWindowProbe = foregroundWindowProbe ?? NullForegroundWindowProbe.Instance;
        _gpuProcessUsageSampler = gpuProcessUsageSampler ?? NullGpuProcessUsageSampler.Instance;
        // Records whether a real interrupt sampler was supplied, before the null fallback on the
        // next line replaces a missing one.
        _measuredQuarantine = interruptLoadSampler is not null;
        _interruptLoadSampler = interruptLoadSampler ?? NullInterruptLoadSampler.Instance;
        _displayRefreshProbe = displayRefreshProbe ?? NullDisplayRefreshProbe.Instance;
        _cpuCalibrationSampler = cpuCalibrationSampler ?? NullCpuCalibrationSampler.Instance;
        _uiSettingsStore = uiSettingsStore ?? UiSettingsStore.Default;
        _accessTime = accessTime ?? TimeProvider.System;
        _productAccessGateway = productAccessGateway ?? new PipeProductAccessGateway(client);
        _cpuProfileStore = cpuProfileStore ?? new CpuProfileStore(CpuProfileStore.DefaultPath);
        _boostProfileStore = boostProfileStore ?? new BoostProfileStore(BoostProfileStore.DefaultPath);
        // Boost logs go under the local application data folder, in SoldaZa\BoostLogs.
        _boostLog = boostLog ?? new BoostSessionLog(Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData), "SoldaZa", "BoostLogs"), true);
        _knownBoostGames = knownBoostGames ?? new KnownBoostGames();
        _gpuCalibrationReportWriter = gpuCalibrationReportWriter ?? new GpuCalibrationReportWriter(AppContext.BaseDirectory);
        BenchmarkCase = benchmarkCase;
        _boostEngine = new BoostSessionEngine(benchmarkCase, gamePlacementEnabled);
        // Uses the memory size the runtime reports to its garbage collector. `TotalPhysicalMb`
        // converts it later.
        _totalPhysicalBytes = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
        _assistantRedactor = new AssistantRedactor([Environment.UserName, Environment.MachineName]);
        _workSchedule = new ShellWorkSchedule();
        _listTiming = new FrameTiming();
        _cpuTemperatureHistory = new TemperatureHistory();
        _gpuTemperatureHistory = new TemperatureHistory();
        _networkThroughput = new NetworkThroughputTracker();
        _gameDetector = new GameDetector();
        _neighbors = new NeighborTracker();
        _watchList = new SessionWatchList();
        _optimizations = new OptimizationLedger();
        _frameCounters = new FrameMeasurementTracker();
        _boostProfilePaths = new BoostProfilePathResolver();
        _routeGameEnd = new RouteGameEndWatch();
        _ultraAnnounced = [];
        _ultraDismissed = [];
        // Both work token sources start out cancelled, so anything that checks them before work
        // begins sees a cancelled token, not a live one.
        _proWorkCts = new CancellationTokenSource();
        _proWorkCts.Cancel();
        _systemWorkCts = new CancellationTokenSource();
        _systemWorkCts.Cancel();
        _gpuBoostSession = new GpuBoostSession(SendGpuOverclockAsync);
        // The basic session receives the send, revert and read methods above and calls them when
        // it reconciles.
        _basicBoostSession = new BasicBoostSession(SendBasicBoostAsync, RevertBasicBoostAsync, ReadBasicBoostAsync, _accessTime);
        _ultraBoostSession = new SoldaZa.Presentation.Boost.UltraBoostSession(SendUltraBoostAsync, _accessTime);
        Processes = [];
        Cores = [];
        CoreUsages = [];
        Rules = [];
        PowerProfiles = [];
        ActiveEffects = [];
        ActionLog = [];
        Priorities = [PriorityClass.Idle, PriorityClass.BelowNormal, PriorityClass.Normal, PriorityClass.AboveNormal, PriorityClass.High];
        // Adds Unspecified in front of the same five classes, which gives rules six choices.
        RulePriorities = [PriorityClass.Unspecified, .. Priorities];
        IoPriorities = [IoPriority.VeryLow, IoPriority.Low, IoPriority.Normal, IoPriority.High];
        MemoryPriorities = [MemoryPriority.Lowest, MemoryPriority.VeryLow, MemoryPriority.Low, MemoryPriority.Medium,
            MemoryPriority.BelowNormal, MemoryPriority.Normal];
        GpuPriorities = [GpuPriority.Idle, GpuPriority.BelowNormal, GpuPriority.Normal, GpuPriority.AboveNormal, GpuPriority.High];
        BoostDurations = Enum.GetValues<BoostDuration>();
        // The default 2-second connect timeout is shared by the tweak, network and monitor pipe
        // gateways.
        var timeout = connectTimeout ?? TimeSpan.FromSeconds(2);
        Tweaks = new SystemTweaksViewModel(this, tweakStore, tweakGateway ?? new PipeTweakServiceGateway(client, timeout), null, tweakBackups);
        // The catalog client reads the account session and refreshes it on demand. It sends
        // catalog requests over the same pipe client with the parsed entitlement.
        NetAccel = new NetAccelViewModel(this, netAccelGateway ?? new PipeNetAccelGateway(client, timeout, new NetAccelCatalogClient(
            () => SoldaZa.Presentation.GameTelemetry.GameTelemetrySession.FromAccount(Account?.Session),
            _ => Account?.Session.RefreshAsync(CancellationToken.None) ?? Task.CompletedTask,
            (request, token) => client.NetAccelCatalogAsync(ParseEntitlement(), request, token))), demoRelays);
        Monitor = new MonitorViewModel(monitorGateway ?? new PipeMonitorGateway(client, timeout), this,
            speedTestClient, aiChatClient ?? new AiChatClient(), this);
        // The memory panel gets delegates, so it reads the current entitlement, foreground pid and
        // realtime-boost permission when it needs them, not the values at construction.
        Memory = new MemoryPanelViewModel(client, () => _activeEntitlement,
            browserMemory ?? new UnavailableBrowserMemoryOptimizer(), _uiSettingsStore,
            () => _foregroundWindowProbe.Read().Pid, () => CanUseRealtimeBoost);
        Startup = startup;
        RefreshDisplaysForLocalAlerts();
        _onlineStatus = new OnlineLicenseStatusResult();
        // These tasks start out completed, so awaiting them before any real work finishes at once.
        _accessTransitionTask = _routeResumeTask = _onlineContextTask = Task.CompletedTask;
        GpuCalibrationText = GpuCalibrationRemainingText = string.Empty;
        GpuCalibrationButtonText = Loc.Instance["GpuCalibration.Unknown"];
        Clocks = SystemClockSnapshot.Empty;
        Temperatures = SystemTemperatureSnapshot.Empty;
        GpuOverclock = GpuOverclockInfo.None;
        InitializeWidgetPresentation();
    }

    public SystemTweaksViewModel Tweaks { get; }

    public NetAccelViewModel NetAccel { get; }

    public MonitorViewModel Monitor { get; }

    public ObservableCollection<ProcessRow> Processes { get; }
    public ObservableCollection<CoreToggle> Cores { get; }
    public ObservableCollection<CoreUsageTile> CoreUsages { get; }
    public ObservableCollection<RuleRow> Rules { get; }
    public IReadOnlyList<PriorityClass> Priorities { get; }
    public IReadOnlyList<PriorityClass> RulePriorities { get; }
    public IReadOnlyList<IoPriority> IoPriorities { get; }
    public IReadOnlyList<MemoryPriority> MemoryPriorities { get; }
    public IReadOnlyList<GpuPriority> GpuPriorities { get; }
    public IReadOnlyList<BoostDuration> BoostDurations { get; }
    public ObservableCollection<PowerSchemeRow> PowerProfiles { get; }
    public ObservableCollection<ActiveEffectRow> ActiveEffects { get; }
    internal Task LicenseCheckTask => _licenseCheckTask;

    /// <summary>
    /// Odd-length input fails. Each pair of characters becomes one byte: the high nibble shifted
    /// left by 4, combined with the low nibble. For example, "1F" gives 1·16 + 15 = 31. On failure
    /// `bytes` stays empty.
    /// </summary>
    private static bool TryDecodeHex(string hex, out byte[] bytes)
    {
        bytes = [];
        if ((hex.Length & 1) != 0) return false;
        var decoded = new byte[hex.Length / 2];
        for (int index = 0; index < decoded.Length; index++)
        {
            if (!TryNibble(hex[index * 2], out int high)
                || !TryNibble(hex[index * 2 + 1], out int low))
                return false;
            decoded[index] = (byte)((high << 4) | low);
        }
        bytes = decoded;
        return true;
    }

    /// <summary>
    /// Accepts digits and either letter case. Any other character gives -1, which the final
    /// comparison turns into false.
    /// </summary>
    private static bool TryNibble(char digit, out int value)
    {
        value = digit switch
        {
            >= '0' and <= '9' => digit - '0',
            >= 'a' and <= 'f' => digit - 'a' + 10,
            >= 'A' and <= 'F' => digit - 'A' + 10,
            _ => -1,
        };
        return value >= 0;
    }
    public bool IsDevBuild => DevMode.IsDevBuild;
    public bool IsGpuOverclockVisible => DevMode.IsDevBuild && GpuOverclock.HasReport;
    public bool IsGpuRestorePending => GpuOverclock.Status == GpuOverclockStatus.RestorePending;
    public IReadOnlyList<LanguageInfo> Languages => Loc.Instance.AvailableLanguages;

    /// <summary>
    /// The floor is always stored. The schedule is rebased on the current tick count only when
    /// spread mode actually changes.
    /// </summary>
    public void ApplyWorkBudget(bool isWorkSpread, TimeSpan workPeriodFloor)
    {
        _workPeriodFloor = workPeriodFloor;
        if (_isWorkSpread == isWorkSpread) return;
        _isWorkSpread = isWorkSpread;
        _workSchedule.Rebase(Environment.TickCount64);
    }

    public uint? ActiveGamePid => ActiveGameIdentity?.Pid;

    /// <summary>
    /// Uses the same order as the status snapshot: the engine's session game first, then the
    /// detector's selection.
    /// </summary>
    private (uint Pid, long StartTime)? ActiveGameIdentity =>
        _boostEngine.SessionGame is { } session
            ? (session.Pid, session.StartTime)
            : _gameDetector.Selection is { } selected
                ? (selected.Pid, selected.StartTime)
                : null;

    public string ReadAffinityText => FormatAffinityMask(ReadAffinityMask);

    public string ReadIoPriorityText => ReadIoPriority == IoPriority.Unspecified
        ? Loc.Instance["Drawer.StateUnknown"]
        : ReadIoPriority.ToString();

    public string ReadMemoryPriorityText => ReadMemoryPriority == MemoryPriority.Unspecified
        ? Loc.Instance["Drawer.StateUnknown"]
        : ReadMemoryPriority.ToString();

    public string ReadEfficiencyModeText => ReadEfficiencyMode switch
    {
        EfficiencyMode.Off => Loc.Instance["Drawer.StateOff"],
        EfficiencyMode.On => Loc.Instance["Drawer.StateOn"],
        _ => Loc.Instance["Drawer.StateUnknown"],
    };

    public string ReadGpuPriorityText => ReadGpuPriority == GpuPriority.Unspecified
        ? Loc.Instance["Drawer.StateUnknown"]
        : ReadGpuPriority.ToString();

    public string ReadGpuPreferenceText => ReadGpuPreference is not { } preference
        ? Loc.Instance["Drawer.StateUnknown"]
        : Loc.Instance[LocKeys.ForGpuPreference(preference)];

    public string SelectedCommandLineText => SelectedCommandLine.Length == 0
        ? Loc.Instance["Drawer.CommandLineUnavailable"]
        : SelectedCommandLine;

    /// <summary>
    /// Newest entries are inserted at index 0, so the first entry holds the latest time. An empty
    /// log shows a dash.
    /// </summary>
    public string LastActionTime => ActionLog.Count > 0 ? ActionLog[0].Time : "—";

    /// <summary>
    /// Converts bytes to MiB. For example, 8,589,934,592 bytes gives 8192.
    /// </summary>
    private double TotalPhysicalMb => _totalPhysicalBytes / (1024.0 * 1024);

    public ObservableCollection<ActionLogEntry> ActionLog { get; }

    [RelayCommand]
    private void ClearActionLog()
    {
        ActionLog.Clear();
        OnPropertyChanged(nameof(LastActionTime));
    }

    /// <summary>
    /// The action key is localized when the entry is added, so entries already in the log keep
    /// their text after a language change. The time uses the local clock.
    /// </summary>
    private void AppendActionLog(string processName, string actionKey, string detail, ActivityEvent? activity = null)
    {
        ActionLog.Insert(0, new ActionLogEntry(DateTime.Now.ToString("HH:mm:ss"), processName,
            Loc.Instance[actionKey], detail) { Event = activity });
        while (ActionLog.Count > 100) ActionLog.RemoveAt(ActionLog.Count - 1);
        OnPropertyChanged(nameof(LastActionTime));
    }

    public BoostBenchmarkCase? BenchmarkCase { get; }

    public MemoryPanelViewModel Memory { get; }

    /// <summary>
    /// True while boost reverts are queued or the basic session still has a recovery to finish.
    /// </summary>
    public bool HasPendingCleanup => _pendingBoostReverts.Count != 0
        || _basicBoostSession.RecoveryPending;

    /// <summary>
    /// Queuing a revert publishes the pending-cleanup transition right away so the resting tick can
    /// pick it up.
    /// </summary>
    internal void QueueBoostRevert(BoostTarget game)
    {
        _pendingBoostReverts.Add(game);
        NotePendingCleanup();
    }

    /// Publish the transition that decides whether the per-second cleanup-only
    /// tick may drop out of the wakeup set.
    private void NotePendingCleanup()
    {
        // Only a change from the last published value raises a notification, so repeated calls
        // with no change are cheap.
        bool pending = HasPendingCleanup;
        if (pending == _pendingCleanupPublished) return;
        _pendingCleanupPublished = pending;
        // A fresh requirement is serviced on its own second rather than riding
        // whatever remains of a window the last attempt left behind.
        if (pending) _cleanupOnlyDue = null;
        OnPropertyChanged(nameof(HasPendingCleanup));
    }

    public bool IsCleanupOnlyTick
    {
        get => _isCleanupOnlyTick;
        // Setting the same value again leaves the current deadline in place. Only a switch from
        // false to true resets it.
        set
        {
            // Every cleanup attempt begins a fresh window. The first tick after
            // going to sleep must run rather than inherit an older deadline.
            if (value && !_isCleanupOnlyTick) _cleanupOnlyDue = null;
            _isCleanupOnlyTick = value;
        }
    }

    /// <summary>
    /// Uses timestamps from the injected `TimeProvider`. A null deadline always runs. For example,
    /// with a frequency of 10,000,000 ticks per second and a 5-second interval, the next run is due
    /// 50,000,000 ticks later.
    /// </summary>
    private bool CleanupOnlyTickDue()
    {
        long now = _accessTime.GetTimestamp();
        if (_cleanupOnlyDue is { } due && now < due) return false;
        // Back off to the hidden functional refresh cadence rather than
        // repeating every second.
        _cleanupOnlyDue = now + (long)(ShellResourcePolicy.HiddenFunctionalRefreshInterval.TotalSeconds
            * _accessTime.TimestampFrequency);
        return true;
    }

    /// Whether a resting tick still has work: a game detection consumer, an
    /// active boost session, or pending cleanup.
    internal bool PausedTickHasWork => HasGameDetectionConsumer
        || HasActiveBoostSession
        || HasPendingCleanup;

    /// The resting tick: flushes pending boost reverts and retries a pending
    /// basic boost recovery.
    private async Task RunCleanupOnlyTickAsync()
    {
        // The flag is cleared in `finally` even if flushing throws. In that case the exception
        // propagates and the pending-cleanup check below is skipped.
        _cleanupOnlyAttempt = true;
        try
        {
            // `CancellationToken.None` is passed, but the reconcile still applies its own 5-second
            // timeout.
            await FlushProBoostRevertsAsync(CancellationToken.None).ConfigureAwait(true);
            if (_basicBoostSession.RecoveryPending)
                await ReconcileBasicBoostAsync(CancellationToken.None).ConfigureAwait(true);
        }
        finally { _cleanupOnlyAttempt = false; }
        // Publishing again after the attempts lets `HasPendingCleanup` drop once both the queued
        // reverts and the recovery are finished.
        NotePendingCleanup();
    }
}
