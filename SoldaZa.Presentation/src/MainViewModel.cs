/*
 * Holds the state of the application's main view model: observable fields that the
 * CommunityToolkit source generator turns into public properties raising change notifications, and
 * private fields for samplers, boost and GPU sessions, network counters, rule editing, licensing
 * and startup retry bookkeeping. Attributes on several observable fields chain notifications, so
 * setting one property also announces derived text or flag properties or re-queries a command's
 * CanExecute. The one object also implements the assistant, tweak, INetAccelHost, monitor and AI
 * chat host interfaces, so each of those components works against this same instance and its
 * shared state.
 */
using System.ComponentModel;
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Accounts;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Feedback;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Telemetry;
using SoldaZa.Presentation.Tweaks;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel : ObservableObject, IAssistantAppContext, IAssistantHost, ITweakHost, INetAccelHost, IMonitorHost, IAiChatHost
{
    /// <summary>
    /// Two fields share this line and, unlike most service fields here, are not readonly, so the
    /// assistant and its balloon view model can be replaced after construction.
    /// </summary>
    private AssistantViewModel _assistant; private AssistantBalloonViewModel _assistantBalloon;
    private readonly AssistantRedactor _assistantRedactor;
    private readonly BasicBoostSession _basicBoostSession;
    private bool _basicBoostEnabled;
    private bool _boostOffRequested;
    private readonly SoldaZaPipeClient _client;
    private readonly GpuBoostSession _gpuBoostSession;
    private readonly ISystemTelemetrySampler _systemTelemetrySampler;
    private readonly ISystemHardwareProvider _systemHardwareProvider;
    private readonly IGpuClockSampler _gpuClockSampler;
    private readonly INetworkCountersSampler _networkCountersSampler;
    private readonly IShellActionProvider _shellActions;
    private readonly IGpuPreferenceStore _gpuPreferenceStore;
    private readonly IClipboardService _clipboard;
    private readonly IForegroundWindowProbe _foregroundWindowProbe;
    private readonly IDisplayRefreshProbe _displayRefreshProbe;
    private readonly IGpuProcessUsageSampler _gpuProcessUsageSampler;
    /// <summary>
    /// Nullable so that holding no throttle flags at all is distinct from holding any
    /// GpuThrottleFlags value.
    /// </summary>
    private GpuThrottleFlags? _gpuThrottle;
    private readonly IInterruptLoadSampler _interruptLoadSampler;
    private readonly bool _measuredQuarantine;
    /// <summary>
    /// Each [ObservableProperty] field is read and written through a generated property named in
    /// PascalCase without the underscore (here IsBusy); the generated setter raises
    /// PropertyChanging and PropertyChanged only when the new value differs from the stored one.
    /// </summary>
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private ProcessRow? _selectedProcess;
    [ObservableProperty] private bool _isEfficiencyModeRequested;
    [ObservableProperty] private bool _isTerminateConfirmOpen;
    [ObservableProperty] private bool _isRestartConfirmOpen;
    [ObservableProperty] private bool _isRestartElevatedConfirmOpen;
    [ObservableProperty] private bool _isRemoveRulesConfirmOpen;
    [ObservableProperty] private BoostDuration _selectedBoostDuration;
    [ObservableProperty] private bool _isPreventSleepRequested;
    [ObservableProperty] private bool _isPerformanceModeRequested;
    [ObservableProperty] private bool _isPerformanceModeConfirmOpen;
    [ObservableProperty] private bool _isPowerProfileConfirmOpen;
    /// <summary>
    /// Changing the selected power profile raises CanExecuteChanged on both power-profile commands,
    /// so controls bound to them re-check whether they may run; the type also allows a null
    /// selection.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ApplyPowerProfileCommand))]
    [NotifyCanExecuteChangedFor(nameof(RequestPowerProfileCommand))]
    private PowerSchemeRow? _selectedPowerProfile;
    /// <summary>The per-app GPU preference being edited/applied.</summary>
    [ObservableProperty] private GpuPreferenceMode _selectedGpuPreference = GpuPreferenceMode.SystemDecides;
    /// <summary>
    /// Nullable, unlike SelectedGpuPreference above which always holds a value; each change also
    /// raises PropertyChanged for ReadGpuPreferenceText.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReadGpuPreferenceText))]
    private GpuPreferenceMode? _readGpuPreference;
    [ObservableProperty] private bool _isExcludeFromAutoBalanceRequested;
    [ObservableProperty] private string _entitlementHex = string.Empty;
    /// <summary>
    /// A cancellation source and a task kept side by side, so a running license check can be
    /// cancelled through the source and awaited through the task.
    /// </summary>
    private CancellationTokenSource? _licenseCheckCts;
    private Task? _licenseCheckTask;
    [ObservableProperty] private string _openRouterApiKey = string.Empty;
    /// <summary>
    /// Defaults to the GlmFlashId constant from AiModelOption until the generated property is set.
    /// </summary>
    [ObservableProperty] private string _aiModel = SoldaZa.Presentation.Monitoring.AiModelOption.GlmFlashId;
    [ObservableProperty] private bool _isHybrid;
    [ObservableProperty] private AppSection _selectedSection = AppSection.Overview;
    [ObservableProperty] private bool _isForeground;
    private bool _isWorkSpread;
    private TimeSpan _workPeriodFloor;
    private readonly ShellWorkSchedule _workSchedule;
    private readonly FrameTiming _listTiming;
    [ObservableProperty] private bool _isBoostOn;
    /// <summary>
    /// Toggling this also raises PropertyChanged for IsGpuTuningEnabled and GpuTuningHint, so views
    /// bound to those two properties refresh with it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsGpuTuningEnabled))]
    [NotifyPropertyChangedFor(nameof(GpuTuningHint))]
    private bool _skipGpuTuning;
    [ObservableProperty] private bool _reduceGpuAfterGameCrash;
    [ObservableProperty] private bool _isBoostArmed;
    [ObservableProperty] private bool _hasActiveBoostSession;
    [ObservableProperty] private bool _hasAppliedGameBoost;
    [ObservableProperty] private string _coreTradeText = "";
    [ObservableProperty] private string _gameFrameRateText = "";
    [ObservableProperty] private string _gameFrameDetailText = "";
    [ObservableProperty] private bool _isPaused;
    [ObservableProperty] private bool _isRulesPanelOpen;
    /// <summary>
    /// A 64-bit mask; each change also notifies ReadAffinityText so its displayed text refreshes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReadAffinityText))]
    private ulong _readAffinityMask;
    [ObservableProperty] private ulong _readSystemAffinityMask;
    /// <summary>
    /// The read-back priority and mode fields start at their Unspecified members, and each change
    /// notifies its own matching Text property, so those texts reflect Unspecified until a new
    /// value is stored.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReadIoPriorityText))]
    private IoPriority _readIoPriority = IoPriority.Unspecified;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReadMemoryPriorityText))]
    private MemoryPriority _readMemoryPriority = MemoryPriority.Unspecified;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReadEfficiencyModeText))]
    private EfficiencyMode _readEfficiencyMode = EfficiencyMode.Unspecified;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReadGpuPriorityText))]
    private GpuPriority _readGpuPriority = GpuPriority.Unspecified;
    /// <summary>
    /// Null is allowed, so the command line can be cleared; each change notifies
    /// SelectedCommandLineText.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedCommandLineText))]
    private string? _selectedCommandLine;
    /// <summary>How many boosted processes were actually optimized, for the overview card.</summary>
    [ObservableProperty] private int _optimizedProcessCount;
    /// <summary>Latest adaptive monitor summary.</summary>
    [ObservableProperty] private OverviewMetrics _overview = OverviewMetrics.Empty;
    /// <summary>Latest read-only static hardware identity/capability snapshot.</summary>
    [ObservableProperty] private SystemHardwareSnapshot? _hardware;
    /// <summary>Latest system clock snapshot.</summary>
    [ObservableProperty] private SystemClockSnapshot? _clocks;
    /// <summary>
    /// One change here fans out to four notifications, for overclock visibility, restore-pending
    /// state, the attention flag and the attention text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsGpuOverclockVisible))]
    [NotifyPropertyChangedFor(nameof(IsGpuRestorePending))]
    [NotifyPropertyChangedFor(nameof(HasGpuAttention))]
    [NotifyPropertyChangedFor(nameof(GpuAttentionText))]
    private GpuOverclockInfo? _gpuOverclock;
    /// <summary>Latest temperature snapshot.</summary>
    [ObservableProperty] private SystemTemperatureSnapshot? _temperatures;
    /// <summary>True while the monitor cannot re-read full telemetry.</summary>
    [ObservableProperty] private bool _isTelemetryStale;
    /// <summary>
    /// Exposed histories start as empty lists rather than null, so bindings can enumerate them
    /// before any value exists.
    /// </summary>
    [ObservableProperty] private IReadOnlyList<double> _cpuHistory = [];
    [ObservableProperty] private IReadOnlyList<double> _memoryHistory = [];
    /// <summary>
    /// Timeline axis labels start as "0 min" and "30 min" until replaced.
    /// </summary>
    [ObservableProperty] private string _timelineStartText = "0 min";
    [ObservableProperty] private string _timelineEndText = "30 min";
    private const int TimelineSampleCount = 90;
    private readonly long _totalPhysicalBytes;
    /// <summary>
    /// Private mutable lists alongside the exposed histories; being readonly, the list references
    /// never change, only their contents.
    /// </summary>
    private readonly List<double> _cpuHistoryBuffer = [];
    private readonly List<double> _memoryHistoryBuffer = [];
    private readonly List<DateTime> _historyTimestamps = [];
    private IReadOnlyList<double?> _latestProcessorUsages = [];
    private IReadOnlyList<double?> _latestProcessorPerformance = [];
    private double? _responsivenessPercent;
    private readonly TemperatureHistory _cpuTemperatureHistory;
    private readonly TemperatureHistory _gpuTemperatureHistory;
    private int? _wireCpuPackageCelsius;
    /// <summary>
    /// Per-core temperatures allow null entries, so one core can lack a reading while others have
    /// one; the array starts empty.
    /// </summary>
    private int?[] _wireCoreTemperatures = [];
    private bool _wireThermalIsHeld;
    private long? _telemetryHeldSinceMs;
    /// <summary>
    /// Starts on the language Loc has loaded.
    /// </summary>
    [ObservableProperty] private LanguageInfo _selectedLanguage = Loc.Instance.AvailableLanguages.FirstOrDefault(language => language.Code == Loc.Instance.CurrentLanguage);
    [ObservableProperty] private string? _selectedImagePath;
    /// <summary>
    /// Selecting or clearing a rule raises CanExecuteChanged on DeleteRuleCommand.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DeleteRuleCommand))]
    private RuleRow? _selectedRule;
    /// <summary>
    /// Each edit of the match name re-queries SaveRuleCommand's CanExecute, so the save control
    /// follows what is typed; the path field below has no such link.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveRuleCommand))]
    private string _ruleMatchName = "";
    [ObservableProperty] private string _ruleMatchPath = "";
    [ObservableProperty] private bool _ruleManageCpuSets;
    /// <summary>
    /// A new rule being edited starts enabled.
    /// </summary>
    [ObservableProperty] private bool _ruleEnabled = true;
    [ObservableProperty] private string _ruleStatusText = "";
    [ObservableProperty] private bool _ruleExcludeFromAutoBalance;
    private string? _editingRuleId;
    /// <summary>
    /// A set, so each CPU set id is held at most once however often it is added.
    /// </summary>
    private HashSet<uint> _ruleCpuSetIds = [];
    /// <summary>
    /// Keyed by PID plus creation time: if a PID is reused by a later process, its creation time
    /// differs, so the new process gets its own entry instead of being compared with the earlier
    /// process's counters; the I/O and network dictionaries below use the same key.
    /// </summary>
    private Dictionary<(uint Pid, long CreationTime), long>? _lastCpuTimes;
    private long _lastCpuSampleFiletime;
    private Dictionary<(uint Pid, long CreationTime), ulong>? _lastIoBytes;
    private bool _skipHistorySample;
    private Dictionary<(uint Pid, long CreationTime), NetCounterSnapshot>? _lastNetBytes;
    private long _lastNetSampleTicks;
    /// <summary>The service's monotonic count for the selected PID, replaced only from a
    /// valid snapshot. Null means the service cannot currently attest that count.</summary>
    private ulong? _netEventsDroppedTotal;
    private long _lastNetDropTicks;
    private bool _netMonitorActive;

    /// <summary>Whole-system byte rate since the previous sample.</summary>
    [ObservableProperty] private SystemNetworkThroughput? _systemNetwork;

    /// <summary>
    /// A change also notifies HasNetEventsDropped, so that flag refreshes together with the count.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNetEventsDropped))]
    private ulong _netEventsDropped;
    private readonly NetworkThroughputTracker _networkThroughput;
    private readonly GameDetector _gameDetector;
    private readonly NeighborTracker _neighbors;
    private readonly SessionWatchList _watchList;
    private IReadOnlyList<string>? _pendingWatchedNames;
    private SelectedGame? _pendingGameBinding;
    private CpuLayout _cpuLayout;
    private readonly List<BoostCandidate> _boostCandidates = [];
    private readonly BoostSessionEngine _boostEngine;
    private readonly KnownBoostGames _knownBoostGames;
    private readonly OptimizationLedger _optimizations;
    private readonly BoostProfileStore _boostProfileStore;
    private readonly BoostSessionLog _boostLog;
    private long _lastTickCostReportMs;
    private readonly UiSettingsStore _uiSettingsStore;
    private readonly List<BoostBatch> _pendingBoostBatches = [];
    private readonly List<BoostTarget> _pendingBoostReverts = [];
    private bool _pendingCleanupPublished;
    private bool _isCleanupOnlyTick;
    private long? _cleanupOnlyDue;
    private bool _cleanupOnlyAttempt;
    private CoreTradeExperiment _coreTrade;
    private CancellationTokenSource? _interruptScan;
    private Task<IReadOnlyList<InterruptLoadSample>>? _interruptScanTask;
    private CoreTradeDecision? _coreTradeDecision;
    private IReadOnlyList<uint>? _gameAssignedSetIds;
    private readonly ICpuCalibrationSampler _cpuCalibrationSampler;
    private readonly CpuProfileStore _cpuProfileStore;
    private CancellationTokenSource? _cpuCalibration;
    private Task<CpuCalibration>? _cpuCalibrationTask;
    private bool _cpuCalibrationSettled;
    private bool _cpuCalibrationCancelled;
    private readonly FrameMeasurementTracker _frameCounters;
    private FrameRateSample? _frameSample;
    private bool _restoreMonitoringOffAfterBoost;
    private bool _autoRefreshRunning;
    private bool _rulesLoadedOnce;
    private bool _firstRefreshDone;
    /// <summary>Last unsuccessful automatic refresh; null means the current connection has read normally.</summary>
    private string? _lastAutoRefreshError;
    private HiddenBindingProbe _hiddenBindingProbe;
    private ResolvedGameImage _resolvedGameImage;
    private readonly BoostProfilePathResolver _boostProfilePaths;
    private bool _isSyncingSelectedState;
    /// <summary>
    /// Nullable tuple of a resource key and its format arguments, or null when none is held.
    /// </summary>
    private (string Key, object[] Args)? _pendingJournalNotice;
    private const uint TerminateExitCode = 1u;
    private long _observedConnectionGeneration;
    private StatusMessage _lastStatus;
    private StatusMessage _lastRuleStatus;
    private bool _restoreBoostOnStartup, _restoreSmartRouteOnStartup;
    /// <summary>
    /// Internal so other code in the assembly reads the same limit; being const, its value 5 is
    /// copied into each use at compile time.
    /// </summary>
    internal const int MaxBoostRestoreAttempts = 5;
    private int _boostRestoreAttempts;
    private DateTimeOffset? _boostRestoreRetryAt;
    private bool _featureStartupStarted, _featureStartupRunning;
    private bool _startupRouteAuthorization;
    private long? _startupAccountGeneration;
    /// <summary>
    /// Created once with the instance and readonly, so the same source spans the object's whole
    /// life, unlike the nullable per-attempt source a few fields below.
    /// </summary>
    private readonly CancellationTokenSource _featureStartupLifetime = new();
    private CancellationTokenSource? _startupRouteAttempt;
    private bool _startupRouteSuperseded;
    /// <summary>
    /// Two nullable bools on one line, each with three states: true, false, or null for no value
    /// held.
    /// </summary>
    private bool? _unsavedBoostPreference, _unsavedSmartRoutePreference;
    /// <summary>
    /// Setting this also notifies FeaturePreferenceError.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FeaturePreferenceError))]
    private bool _featurePreferenceSaveFailed;
    /// <summary>
    /// Same shape as MaxBoostRestoreAttempts: an internal compile-time limit of 5, here next to its
    /// own attempt counter, retry time and running flag.
    /// </summary>
    internal const int MaxServiceResyncAttempts = 5;
    private string? _serviceResyncInstance;
    private bool _serviceResyncWatcherDone;
    private int _serviceResyncAttempts;
    private DateTimeOffset? _serviceResyncRetryAt;
    private bool _serviceResyncRunning;
    private CancellationTokenSource? _featureMaintenanceWait;

    private NativeFeedbackBridge? _nativeFeedback;
    private Task? _feedbackStop;
    private bool _feedbackStopped;
    private Task? _gameTelemetryStop;
    private bool _gameTelemetryStopped;
    /// <summary>
    /// The null! initializers only silence the nullable warning; at runtime these strings stay null
    /// until first assigned, so any read before that sees null.
    /// </summary>
    [ObservableProperty] private string _gpuCalibrationText = null!;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsGpuCalibrationReady))]
    private string _gpuCalibrationButtonText = null!;
    /// <summary>
    /// Starting or stopping calibration re-queries SkipGpuCalibrationCommand and refreshes
    /// HasGpuAttention and GpuAttentionText.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SkipGpuCalibrationCommand))]
    [NotifyPropertyChangedFor(nameof(HasGpuAttention))]
    [NotifyPropertyChangedFor(nameof(GpuAttentionText))]
    private bool _isGpuCalibrationRunning;
    private GpuCalibrationState? _gpuCalibrationState;
    private long _gpuCalibrationNextRead;
    private bool _gpuCalibrationCommandRunning;
    private bool _gpuCalibrationReadAttempted;
    /// <summary>
    /// Created with one free slot and a maximum of one, so at most one caller holds it at a time;
    /// WaitAsync lets async code queue for it without blocking a thread.
    /// </summary>
    private readonly SemaphoreSlim _gpuCalibrationGate = new(1, 1);
    private readonly GpuCalibrationReportWriter _gpuCalibrationReportWriter;
    private bool _skipGpuForBoostSession, _reduceGpuAfterGameCrashForBoostSession;
    private bool _waitingForGpuProfile;
    private int _gpuProfileStatusRetries;
    /// <summary>
    /// Like IsGpuCalibrationRunning, a change here re-queries SkipGpuCalibrationCommand and also
    /// notifies GpuCalibrationSkipText.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SkipGpuCalibrationCommand))]
    [NotifyPropertyChangedFor(nameof(GpuCalibrationSkipText))]
    private bool _isBoostWaitingForGpuCalibration;
    [ObservableProperty] private bool _isGpuProfileMissingForBoost;
    [ObservableProperty] private double _gpuCalibrationProgress;
    [ObservableProperty] private string _gpuCalibrationRemainingText = null!;
    private bool _offerGpuCalibrationForBoost;
    private CancellationTokenSource? _gpuCalibrationWaitCts;
    /// <summary>
    /// A HashSet, so Add returns false for a code already present, which lets callers act once per
    /// diagnostic code.
    /// </summary>
    private readonly HashSet<FeedbackDiagnosticCode> _gpuReported = [];
    private AppUpdateViewModel? _localAlertUpdate;
    private Func<bool>? _localAlertWindowVisible;
    private bool _localAlertGameActive;
    private bool _localAlertAssistantConfirm;
    private bool _notificationShellVisible, _notificationShellForeground;
    [ObservableProperty] private bool _isAccountOpen;

    private IOnlineLicenseGateway? _onlineLicenseGateway;
    /// <summary>
    /// Both verified policies start as null.
    /// </summary>
    private VerifiedBoostPolicy _verifiedGamePolicy = null;
    private VerifiedBoostPolicy _verifiedSystemPolicy = null;
    private CancellationTokenSource? _systemWorkCts;
    private string? _relayRevisionKey;
    private CpuCalibration? _rawCpuCalibration;
    private ulong _onlinePreferencesRevision;
    /// <summary>
    /// Starts at the Free policy until replaced.
    /// </summary>
    private ProductAccessPolicy _onlineAccess = ProductAccessPolicy.Free;
    private OnlineLicenseStatusResult? _lastOnlineStatus;
    private OnlineLicenseStatusResult? _onlineStatus;
    private long _onlineStatusObserved;
    private TimeProvider? _onlineTime;
    /// <summary>
    /// Keyed by string; each value bundles an attempt count, an optional not-before time, a start
    /// value and a pending flag, so one lookup yields all of that key's retry state.
    /// </summary>
    private readonly Dictionary<string, (int Attempts, DateTimeOffset? NotBefore, long StartedAt, bool Pending)> _contextAttempts = [];
    private int _offlineContextFailures;
    private long _contextAccountGeneration;
    private long? _relayAuthorizationGeneration;
    private bool _relayAuthorizationNeedsConnectionRecovery;
    private long? _featureConnectionRetryGeneration;
    private string? _contextSession;
    private CancellationTokenSource? _onlineDeadline;
    private Task? _onlineDeadlineTask, _accountStartupTask;
    private bool _accountRestoreRequested;
    private bool _onlineContextRunning, _onlineContextPending;
    private Task? _onlineContextTask;
    /// <summary>
    /// A readonly cancellation source and a one-slot semaphore, both created with the instance.
    /// </summary>
    private readonly CancellationTokenSource _onlineContextLifetime = new();
    private readonly SemaphoreSlim _onlineContextGate = new(1, 1);
    private Task? _routeResumeTask;
    private readonly RouteGameEndWatch _routeGameEnd;
    [ObservableProperty] private string? _sessionGameName;
    private readonly AccessTransitionCoordinator _accessCoordinator = new();
    private readonly IProductAccessGateway _productAccessGateway;
    private readonly TimeProvider _accessTime;
    /// <summary>
    /// A default ReadOnlyMemory&lt;byte&gt; has length zero, so this holds no bytes until assigned.
    /// </summary>
    private ReadOnlyMemory<byte> _activeEntitlement;
    private CancellationTokenSource? _proWorkCts;
    private CancellationTokenSource? _accessExpiryCts;
    private Task? _accessExpiryTask;
    private ulong? _scheduledAccessRevision;
    private Task? _accessTransitionTask;
    private long _licenseInputRevision;
    private bool _accessUpdatePending;
    private bool _proCleanupRequested;
    private bool _monitoringSuppressedDuringBoost;
    private bool _leaseActivationAttempted;
    private byte[]? _pendingEntitlement;
    private int _accessUpdateAttempts;
    private bool _accessReadFailed, _resourceProtectionOnAttempted;
    private ulong? _lastSubmittedAccessRevision;
    private bool _refreshPaidFeatureState;
    private long _boostIntentRevision;
    private int _proBoostRevertsInFlight;
    private LicenseStatus _pendingLicenseStatus;

    [ObservableProperty] private bool _isUpgradePromptOpen;
    [ObservableProperty] private string? _upgradeFeatureName;

    [ObservableProperty] private bool _canRetryProductAccess;

    private long? _promotionFirstSeenAtUnixMs;
    private bool _promotionDelayElapsed;

    private readonly SoldaZa.Presentation.Boost.UltraBoostSession _ultraBoostSession;
    private long _ultraObservedConnection;
    private string? _ultraNoticeKey;
    /// <summary>
    /// Two readonly string sets declared together with no initializer, so they can only be assigned
    /// during construction and are null otherwise.
    /// </summary>
    private readonly HashSet<string> _ultraAnnounced, _ultraDismissed;
    private FeedbackDiagnosticScope? _ultraReportScope;
    /// <summary>
    /// ConditionalWeakTable keeps each scope only while its UltraBoostState key is alive; once the
    /// state is collected the entry goes with it, so attaching a scope never keeps a state object
    /// in memory.
    /// </summary>
    private readonly ConditionalWeakTable<UltraBoostState, FeedbackDiagnosticScope> _ultraReplyScopes = [];
    [ObservableProperty] private bool _ultraBoostEnabled;
    private DesktopTelemetryState? _desktopTelemetry;
    private IReadOnlyDictionary<TelemetrySource, long>? _mainTelemetryAges;

    private ProcessRef? _widgetGame;
}
