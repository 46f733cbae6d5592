/*
 * Main window of the app. The constructor builds the samplers, IPC client, view model, telemetry
 * pipeline, tray and widget, then subscribes to window, system and network events. An update watch
 * long-polls the service over its own pipe client and feeds `AppUpdate`. `ApplyUpdatePresentation`
 * then gates the product and, the first time the product is allowed, starts account restore.
 * Browser setup, local alerts and UI scaling are separate subsystems, each with its own start and
 * stop path. UI scaling recomputes from the monitor work area and DPI when Windows messages report
 * moves or display changes. When `MainWindowDependencies` is supplied, it replaces OS-backed
 * pieces, and a null `AppUpdateConnect` disables the update watch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using Microsoft.Win32;
using SoldaZa.Campaigns;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Accounts;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Feedback;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Memory;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Startup;
using SoldaZa.Presentation.Telemetry;
using SoldaZa.Presentation.Tweaks;
using SoldaZa.Presentation.Widget;
using SoldaZa.App.Campaigns;
using SoldaZa.App.Startup;
using SoldaZa.App.Telemetry;
using SoldaZa.App.Views;
using SoldaZa.App.Widget;
using SoldaZa.IpcClient;

namespace SoldaZa.App;

public partial class MainWindow : Window {
    /// <summary>
    /// `StartLocalAlertDemo` reads this variable in dev builds.
    /// </summary>
    internal const string AlertDemoVariable = "SOLDAZA_ALERT_DEMO";

    /// <summary>
    /// Windows message ids, and the work-area `wParam` value, matched by `UiScaleMessage`.
    /// </summary>
    private const int WmMove = 0x0003;
    private const int WmSettingChange = 0x001A;
    private const int WmDisplayChange = 0x007E;
    private const int WmDpiChanged = 0x02E0;
    private const int WmEnterSizeMove = 0x0231;
    private const int WmExitSizeMove = 0x0232;
    private const nint SpiSetWorkArea = 47;
    /// <summary>
    /// Unscaled chrome sizes in DIPs. `ApplyUiScale` multiplies the caption height and corner
    /// radius by the scale but leaves the resize border unscaled.
    /// </summary>
    private const double ChromeCaptionHeight = 72d;
    private const double ChromeCornerRadius = 16d;
    private const double ChromeResizeBorder = 6d;

    private readonly CancellationTokenSource _updateLifetime = new();
    /// <summary>
    /// Token source of the connection currently polling. Cancelling it ends that connection so the
    /// loop reconnects and resends `UiVisible`. It is null between connections.
    /// </summary>
    private CancellationTokenSource? _updatePoll;
    /// <summary>
    /// Completed whenever no watch loop runs. Callers check this before starting another loop.
    /// </summary>
    private Task _updateWatchTask = Task.CompletedTask;
    private bool _updateStarted;
    private bool _accountRestoreStarted;
    private bool _updateModalWasOpen;
    /// <summary>
    /// Set when the service refuses access or reports unsupported or unauthenticated; only a new
    /// service connection clears it.
    /// </summary>
    private bool _updateWatchTerminal;
    private readonly CancellationTokenSource _browserSetupLifetime = new();
    private bool _browserSetupStarted;
    /// <summary>
    /// Once set, browser setup never starts again.
    /// </summary>
    private bool _browserSetupStopped;
    private Presentation.LocalAlerts.LocalAlertCoordinator? _localAlerts;
    private UiScaleInput? _uiWorkArea;
    private UiScaleDecision? _uiScale;
    private nint _uiMonitor;
    private bool? _navPreference;
    /// <summary>
    /// True between the enter and exit size-move messages, so scale refreshes wait until a drag
    /// ends.
    /// </summary>
    private bool _uiSizeMove;
    /// <summary>
    /// Coalesces scale refresh requests into one queued `RefreshUiScale`.
    /// </summary>
    private bool _uiRefreshQueued;
    private HwndSource? _uiSource;
    private readonly UiSettingsStore _windowSettings;
    /// <summary>
    /// Null until the user picks a target; the first minimize then asks.
    /// </summary>
    private MinimizeTarget? _minimizeTarget;
    private bool _minimizeTransition;
    private WindowState _lastVisibleWindowState;
    private readonly DispatcherTimer _refreshTimer;
    private readonly ISystemTelemetrySampler _systemTelemetrySampler;
    private readonly IGpuClockSampler _gpuClockSampler;
    private readonly INetworkCountersSampler _networkCountersSampler;
    private readonly SoldaZaPipeClient _client;
    private readonly MainWindowDependencies? _dependencies;
    private readonly DesktopTelemetryState _telemetryState = new();
    private readonly DesktopTelemetryCoordinator _telemetryCoordinator;
    private readonly WindowsDesktopTelemetryBackend _telemetryBackend;
    private readonly DesktopTelemetryPump _telemetryPump;
    private readonly DesktopWidgetController _widgetController;
    private readonly WidgetRefreshPolicy _widgetRefresh = new();
    private bool _sessionLocked;
    private bool _suspended;
    private bool _trayTransition;
    private bool _trayFailed;
    private Task? _exitTask;
    private readonly WindowsGpuProcessUsageSampler _gpuProcessUsageSampler;
    private readonly WindowsForegroundWindowProbe _foregroundWindowProbe;
    private readonly HiddenGameDetectionCoordinator _hiddenGameDetection;
    private readonly ITrayIconService _tray;
    private IDisposable? _foregroundHook;
    private bool _hiddenDetectionArmed;
    /// <summary>
    /// `_exitRequested` lets `Closing` proceed, and `_exitInProgress` makes most handlers return
    /// early.
    /// </summary>
    private bool _exitRequested;
    private bool _exitInProgress;
    private readonly CloudflareSpeedTestClient _speedTestClient;
    private readonly IAiChatClient? _aiChatClient;
    private readonly IBrowserMemoryOptimizer _browserMemoryBridge;
    private readonly PromotionCoordinator _promotions;
    private bool _ultraTrayWarning;
    private readonly DesktopFeedbackReporter? _feedbackReporter;
    private readonly NetworkWakeFilter _networkWake;
    private readonly PowerResumeSource? _powerResume;

    public AppUpdateViewModel AppUpdate { get; } = new() { CurrentVersion = ApplicationVersion.Current };

    /// <summary>
    /// Starts the update machinery once. With dependencies but no connector, it only presents the
    /// pre-accepted status. Otherwise the watch loop is stored, not awaited.
    /// </summary>
    private async Task StartUpdatesAsync() {
        if (_updateStarted) {
            return;
        }
        _updateStarted = true;
        if (_dependencies is { AppUpdateConnect: null }) {
            ApplyUpdatePresentation();
            return;
        }

        _updateWatchTask = WatchUpdatesAsync();
        await Task.CompletedTask;
    }

    /// <summary>
    /// Each outer iteration is one connection with a new client and a new generation. It connects
    /// and registers the UI, runs a check if one is due, then long-polls. Consecutive failures
    /// count up and a success resets them: three failures in a row, with 1 s pauses between, end
    /// the loop.
    /// </summary>
    private async Task WatchUpdatesAsync() {
        var failures = 0;
        while (!_updateLifetime.IsCancellationRequested) {
            using var poll = CancellationTokenSource.CreateLinkedTokenSource(_updateLifetime.Token);
            _updatePoll = poll;
            // The generation is passed with every accepted status, so `AppUpdate` can tell
            // statuses from this connection apart from older ones.
            var generation = AppUpdate.BeginConnection();
            var client = new SoldaZaPipeClient();
            try {
                try {
                    using (var startup = CancellationTokenSource.CreateLinkedTokenSource(poll.Token)) {
                        // The 4 s limit covers both the 3 s connect and the first status request.
                        startup.CancelAfter(TimeSpan.FromSeconds(4));
                        await ConnectUpdateClientAsync(client, startup.Token);
                        var status = await client.GetAppUpdateStatusAsync(new GetAppUpdateStatusRequest {
                            RegisterUi = true,
                            UiVisible = IsVisible
                        }, startup.Token);
                        failures = 0;
                        AppUpdate.Accept(status, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), generation);
                        ApplyUpdatePresentation();
                        // An install needs the app to close. `break` leaves the loop so no new
                        // connection is opened.
                        if (AppUpdate.CloseForInstall) {
                            _ = ExitCompletelyAsync();
                            break;
                        }
                    }
                    if (AppUpdate.NeedsCheck(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())) {
                        await RunUpdateActionAsync(false);
                    }

                    // Long-poll phase: ask for revisions after the one held and repeat until the
                    // connection is cancelled.
                    while (!poll.IsCancellationRequested) {
                        using var wait = CancellationTokenSource.CreateLinkedTokenSource(poll.Token);
                        // The 30 s client limit exceeds the 25 s `WaitMs` asked of the service,
                        // leaving margin for a wait that runs its full length.
                        wait.CancelAfter(TimeSpan.FromSeconds(30));
                        var status = await client.GetAppUpdateStatusAsync(new GetAppUpdateStatusRequest {
                            AfterRevision = AppUpdate.Status.Revision,
                            WaitMs = 25_000,
                            RegisterUi = true,
                            UiVisible = IsVisible
                        }, wait.Token);
                        failures = 0;
                        AppUpdate.Accept(status, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), generation);
                        ApplyUpdatePresentation();
                        if (AppUpdate.CloseForInstall) {
                            _ = ExitCompletelyAsync();
                            return;
                        }
                    }
                } catch (OperationCanceledException) when (poll.IsCancellationRequested) {
                } catch (Exception error) when (error is IOException or UnauthorizedAccessException or TimeoutException or OperationCanceledException or SoldaZaServiceException) {
                    // Cancelling the poll itself is caught by the empty clause above and simply
                    // starts the next connection. Other cancellations, such as the 4 s or 30 s
                    // limits, count as failures here.
                    AppUpdate.Failed();
                    ApplyUpdatePresentation();
                    // Refusals are final: the loop stops and is marked terminal, so only
                    // `ReviveUpdateWatch(true)` restarts it.
                    if (error is UnauthorizedAccessException or SoldaZaServiceException {
                        Code: ErrorCode.Unsupported or ErrorCode.Unauthenticated
                    }) {
                        _updateWatchTerminal = true;
                        break;
                    }
                    if (++failures >= 3) {
                        break;
                    }
                    // A pause cancelled by exit ends the loop instead of retrying.
                    try { await Task.Delay(TimeSpan.FromSeconds(1), _updateLifetime.Token); }
                    catch (OperationCanceledException) { break; }
                }
            } finally {
                // Cleared only while the field still points at this connection's source.
                if (ReferenceEquals(_updatePoll, poll)) {
                    _updatePoll = null;
                }
                await client.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// While a connection is polling, cancelling it makes the loop reconnect with the current
    /// visibility. If the loop has ended, it is restarted and the terminal flag cleared. Between
    /// connections nothing is needed, because the next connection reads `IsVisible` itself.
    /// </summary>
    private void UpdateVisibilityRegistration() {
        if (!_updateStarted || _exitInProgress ||
            (_dependencies is { AppUpdateConnect: null })) return;
        if (_updatePoll is not null) {
            _updatePoll.Cancel();
        } else if (_updateWatchTask.IsCompleted) {
            _updateWatchTerminal = false;
            _updateWatchTask = WatchUpdatesAsync();
        }
    }

    /// <summary>
    /// Restarts only a finished watch. Without a new service connection, a terminal refusal is left
    /// alone, so resume or network wakes don't retry it.
    /// </summary>
    internal void ReviveUpdateWatch(bool newConnection) {
        if (!_updateStarted || _exitInProgress ||
            (_dependencies is { AppUpdateConnect: null }) ||
            !_updateWatchTask.IsCompleted) return;
        if (_updateWatchTerminal && !newConnection) return;
        _updateWatchTerminal = false;
        _updateWatchTask = WatchUpdatesAsync();
    }

    /// <summary>
    /// Uses its own short-lived client limited to 20 s. An install request becomes a plain check
    /// unless an update exists and is neither unavailable nor recovery-blocked. The generation is
    /// taken first, so a failure marks `AppUpdate` failed only if no newer connection has started.
    /// </summary>
    private async Task RunUpdateActionAsync(bool install) {
        if (AppUpdate.IsBusy || _exitInProgress) {
            return;
        }
        var generation = AppUpdate.ConnectionGeneration;
        AppUpdate.SetBusy(true);
        try {
            var client = new SoldaZaPipeClient();
            try {
                using var bound = CancellationTokenSource.CreateLinkedTokenSource(_updateLifetime.Token);
                bound.CancelAfter(TimeSpan.FromSeconds(20));
                await ConnectUpdateClientAsync(client, bound.Token);
                var status = install && AppUpdate.HasUpdate && !AppUpdate.Unavailable && !AppUpdate.RecoveryBlocked
                    ? await client.InstallAppUpdateAsync(bound.Token)
                    : await client.CheckForAppUpdateAsync(bound.Token);
                AppUpdate.Accept(status, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), generation);
                // A plain check while the window is shown also counts as the user opening the
                // update view.
                if (!install && IsVisible) {
                    AppUpdate.Opened(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                }
            } finally {
                await client.DisposeAsync();
            }
        } catch (Exception error) when (error is IOException or UnauthorizedAccessException or TimeoutException or OperationCanceledException or SoldaZaServiceException) {
            if (!_exitInProgress && generation == AppUpdate.ConnectionGeneration) {
                AppUpdate.Failed();
            }
        } finally {
            AppUpdate.SetBusy(false);
            if (!_exitInProgress) {
                ApplyUpdatePresentation();
            }
        }
        // Checked after the busy flag clears, so an install that needs the app closed exits even
        // after a failed presentation step.
        if (AppUpdate.CloseForInstall) {
            _ = ExitCompletelyAsync();
        }
    }

    /// <summary>
    /// The first time the product is allowed, it starts account background maintenance and restores
    /// account and feature state. The flag keeps that to once per window. Focus moves into the
    /// modal only on the transition from closed to open.
    /// </summary>
    private void ApplyUpdatePresentation() {
        if (_exitInProgress) {
            return;
        }
        ViewModel.SetAppUpdateBlocking(!AppUpdate.ProductAllowed);
        if (AppUpdate.ProductAllowed && !_accountRestoreStarted) {
            _accountRestoreStarted = true;
            ViewModel.Account?.Session.StartBackgroundMaintenance();
            ObserveLate(ViewModel.RestoreAccountAsync());
            ObserveLate(ViewModel.RestoreFeatureStateAsync());
        }
        _tray.UpdateAvailable = AppUpdate.HasUpdate;
        _tray.WidgetAllowed = AppUpdate.ProductAllowed;
        _widgetController.SetSessionAvailable(SessionAvailable);
        UpdateWidgetDemand();
        UpdateMonitoring();
        if (AppUpdate.IsOpen && !_updateModalWasOpen) {
            FocusUpdateControl();
        }
        _updateModalWasOpen = AppUpdate.IsOpen;
    }

    private void OnAppUpdatePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
        // Requeries the routed commands' `CanExecute`, which depend on `AppUpdate`.
        CommandManager.InvalidateRequerySuggested();
        ProductBody.IsEnabled = AppUpdate.ProductAllowed && !AppUpdate.IsOpen;
        // The overlay shows while the startup update state is unresolved or the modal is open; the
        // product body is disabled under the modal.
        UpdateOverlay.Visibility = !AppUpdate.StartupResolved || AppUpdate.IsOpen
            ? Visibility.Visible : Visibility.Collapsed;
        UpdateIndicator.Visibility = AppUpdate.HasUpdate ? Visibility.Visible : Visibility.Collapsed;
        UpdateLater.Visibility = AppUpdate.CanDismiss ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Uses a 3 s connect timeout; an injected connector replaces the pipe connect.
    /// </summary>
    private Task ConnectUpdateClientAsync(SoldaZaPipeClient client, CancellationToken token) =>
        _dependencies?.AppUpdateConnect is { } connect
            ? connect(client, TimeSpan.FromSeconds(3), token)
            : client.ConnectAsync(TimeSpan.FromSeconds(3), token);
    private void FocusUpdateControl() {
        // If the buttons cannot take focus yet, one retry is queued at `Loaded` priority. It runs
        // only if the modal is still open and focus is not already inside it.
        if (TryFocusUpdateControl()) return;
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() => {
            if (!_exitInProgress && AppUpdate.IsOpen && !UpdateOverlay.IsKeyboardFocusWithin) {
                TryFocusUpdateControl();
            }
        }));
    }
    private bool TryFocusUpdateControl() {
        // Prefers the action button when an install is possible, falling back to the exit button;
        // the `&&` chains stop at the first unavailable condition.
        return AppUpdate.CanInstall && UpdateActionButton.IsEnabled && UpdateActionButton.IsVisible && UpdateActionButton.Focus() ||
            UpdateExitButton.IsEnabled && UpdateExitButton.IsVisible && UpdateExitButton.Focus();
    }
    private void OnUpdateShowClick(object sender, RoutedEventArgs e) {
        AppUpdate.Show();
        ApplyUpdatePresentation();
    }
    private void OnUpdateLaterClick(object sender, RoutedEventArgs e) {
        AppUpdate.Dismiss();
        // Syncing the flag after dismissing lets a later reopen count as a transition and focus
        // the modal again.
        _updateModalWasOpen = AppUpdate.IsOpen;
        ProductBody.Focus();
    }
    private async void OnUpdateActionClick(object sender, RoutedEventArgs e) => await RunRequestedUpdateAsync(true);
    private async Task RunRequestedUpdateAsync(bool install) {
        await RunUpdateActionAsync(install);
        // An action may follow a stopped watch, so the watch is restarted through
        // `UpdateVisibilityRegistration`.
        if (_updateWatchTask.IsCompleted) UpdateVisibilityRegistration();
    }
    private void OnUpdateCheckCanExecute(object sender, CanExecuteRoutedEventArgs e) {
        e.CanExecute = !_exitInProgress && AppUpdate.CanCheck;
        e.Handled = true;
    }
    private void OnUpdateInstallCanExecute(object sender, CanExecuteRoutedEventArgs e) {
        e.CanExecute = !_exitInProgress && AppUpdate.CanUpdateNow;
        e.Handled = true;
    }
    private async void OnUpdateCheckExecuted(object sender, ExecutedRoutedEventArgs e) {
        e.Handled = true;
        if (AppUpdate.CanCheck) await RunRequestedUpdateAsync(false);
    }
    private async void OnUpdateInstallExecuted(object sender, ExecutedRoutedEventArgs e) {
        e.Handled = true;
        if (!AppUpdate.CanUpdateNow) return;
        // Opens the modal first, so progress and result show in it during the install.
        AppUpdate.Show();
        ApplyUpdatePresentation();
        await RunRequestedUpdateAsync(true);
    }
    private async void OnUpdateExitClick(object sender, RoutedEventArgs e) => await ExitCompletelyAsync();
    private void OnTrayUpdateRequested(object? sender, EventArgs e) {
        ShowFromTray();
        AppUpdate.Show();
        ApplyUpdatePresentation();
    }
    private void OnUpdatePreviewKeyDown(object sender, KeyEventArgs e) {
        // Keys pass through once startup is resolved and the modal is closed. Otherwise Escape
        // dismisses, and any other key pulls focus into the overlay and is swallowed.
        if (!AppUpdate.IsOpen) {
            if (AppUpdate.StartupResolved) return;
        }
        if (e.Key == Key.Escape) {
            AppUpdate.Dismiss();
            _updateModalWasOpen = AppUpdate.IsOpen;
            e.Handled = true;
        } else if (!UpdateOverlay.IsKeyboardFocusWithin) {
            FocusUpdateControl();
            e.Handled = true;
        }
    }
    public BrowserSetupViewModel BrowserSetup { get; private set; } = null!;
    internal Task BrowserSetupInitialization { get; private set; } = Task.CompletedTask;

    private void InitializeBrowserSetup() {
        // The service comes from dependencies, otherwise the real browser bridge, otherwise the
        // stub. The callback enables browser memory in both the view model and the bridge.
        var setupService = _dependencies?.BrowserSetup
            ?? (_browserMemoryBridge is BrowserMemoryBridge bridge
                ? new WindowsBrowserSetupService(bridge)
                : new UnavailableBrowserSetup());
        BrowserSetup = new BrowserSetupViewModel(setupService, _windowSettings, () => {
            ViewModel.Memory.BrowserEnabled = true;
            _browserMemoryBridge.SetEnabled(true);
        });
        BrowserSetupOverlay.DataContext = BrowserSetup;
        if (_browserMemoryBridge is BrowserMemoryBridge concreteBridge) {
            concreteBridge.ConnectionChanged += OnBrowserConnectionChanged;
            concreteBridge.SetupRequested += OnBrowserSetupRequested;
        }
        BrowserSetup.PropertyChanged += OnBrowserSetupPropertyChanged;
        Loaded += OnBrowserSetupLoaded;
        IsVisibleChanged += OnBrowserSetupVisibilityChanged;
        StateChanged += OnBrowserSetupStateChanged;
    }
    private void EnsureBrowserSetupStarted() {
        // Called from `Start` and `Loaded`; setup starts at most once and never after
        // `StopBrowserSetup`.
        if (_browserSetupStarted || _browserSetupStopped) return;
        _browserSetupStarted = true;
        BrowserSetupInitialization = PrepareBrowserSetupAsync();
    }
    private async Task PrepareBrowserSetupAsync() {
        await BrowserSetup.InitializeAsync(_browserSetupLifetime.Token);
        if (!_exitInProgress) {
            // Setup is offered only when the window is shown and not minimized.
            BrowserSetup.OfferIfNeeded(IsVisible && WindowState != WindowState.Minimized);
        }
    }
    private void OnBrowserSetupLoaded(object sender, RoutedEventArgs e) {
        EnsureBrowserSetupStarted();
    }
    private void OnBrowserSetupVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e) {
        if (!_exitInProgress) BrowserSetup.OfferIfNeeded(IsVisible && WindowState != WindowState.Minimized);
    }
    private void OnBrowserSetupStateChanged(object? sender, EventArgs e) {
        if (!_exitInProgress) BrowserSetup.OfferIfNeeded(IsVisible && WindowState != WindowState.Minimized);
    }
    private void OnBrowserConnectionChanged(object? sender, EventArgs e) {
        // Bridge events may arrive on another thread. They are skipped once the dispatcher is
        // shutting down, and exit is checked again when the queued action runs.
        if (Dispatcher.HasShutdownStarted) return;
        _ = Dispatcher.InvokeAsync(() => {
            if (!_exitInProgress) BrowserSetup.RefreshConnection();
        });
    }
    private void OnBrowserSetupRequested(object? sender, EventArgs e) {
        if (Dispatcher.HasShutdownStarted) return;
        _ = Dispatcher.InvokeAsync(() => {
            if (!_exitInProgress) BrowserSetup.OpenCommand.Execute(null);
        });
    }
    private void OnBrowserSetupPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
        if (e.PropertyName is nameof(BrowserSetupViewModel.IsConnected)) {
            ViewModel.Memory.RefreshLanguage();
        }
    }
    private void StopBrowserSetup() {
        // Runs once. It cancels and disposes the setup lifetime, cancels running commands and
        // removes every subscription made in `InitializeBrowserSetup`.
        if (_browserSetupStopped) return;
        _browserSetupStopped = true;
        _browserSetupLifetime.Cancel();
        _browserSetupLifetime.Dispose();
        BrowserSetup.OpenCommand.Cancel();
        BrowserSetup.OpenStoreCommand.Cancel();
        BrowserSetup.PropertyChanged -= OnBrowserSetupPropertyChanged;
        Loaded -= OnBrowserSetupLoaded;
        IsVisibleChanged -= OnBrowserSetupVisibilityChanged;
        StateChanged -= OnBrowserSetupStateChanged;
        if (_browserMemoryBridge is BrowserMemoryBridge bridge) {
            bridge.ConnectionChanged -= OnBrowserConnectionChanged;
            bridge.SetupRequested -= OnBrowserSetupRequested;
        }
    }

    private void InitializeLocalAlerts() {
        // With dependencies but no store, local alerts stay off entirely.
        if (_dependencies is not null && _dependencies.LocalAlertStore is null) {
            return;
        }
        try {
            var timeProvider = _dependencies?.LocalAlertTime ?? TimeProvider.System;
            var store = _dependencies?.LocalAlertStore
                ?? new Presentation.LocalAlerts.LocalAlertFileStore(Presentation.LocalAlerts.LocalAlertFileStore.DefaultPath);
            var presenter = _dependencies?.LocalAlertPresenter
                ?? new LocalAlerts.DesktopAlertPresenter();
            Func<Presentation.LocalAlerts.AlertGateInput> gate = ReadLocalAlertGate;
            Func<Presentation.LocalAlerts.LocalAlertCandidate, bool> act = RunLocalAlertAction;
            Action<Presentation.LocalAlerts.LocalAlertLogEvent> log = ViewModel.LogLocalAlert;
            // Coordinator callbacks are queued at Background priority on the window's dispatcher.
            Action<Action> dispatch = action =>
                Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
            var coordinator = new Presentation.LocalAlerts.LocalAlertCoordinator(
                timeProvider, store, presenter, gate, act, log, dispatch, null,
                _dependencies?.LocalAlertOwnership ?? LocalAlerts.LocalAlertOwnership.ForCurrentUser());
            _localAlerts = coordinator;
            coordinator.Changed += OnLocalAlertsChanged;
            ViewModel.ConfigureLocalAlerts(coordinator, AppUpdate, () => IsVisible && WindowState != WindowState.Minimized);
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChangedForAlerts;
            SystemEvents.TimeChanged += OnTimeChangedForAlerts;
            ViewModel.RefreshDisplaysForLocalAlerts();
            StartLocalAlertDemo(coordinator);
        } catch (Exception error) when (error is InvalidOperationException or System.ComponentModel.Win32Exception or UnauthorizedAccessException) {
            // If construction fails part way, `DetachLocalAlerts` removes whatever was already
            // subscribed.
            DetachLocalAlerts();
        }
    }
    private void DetachLocalAlerts() {
        // Can run when nothing was attached: removing an unsubscribed handler or finding no
        // coordinator does nothing.
        SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChangedForAlerts;
        SystemEvents.TimeChanged -= OnTimeChangedForAlerts;
        if (_localAlerts is { } coordinator) {
            coordinator.Changed -= OnLocalAlertsChanged;
            coordinator.Dispose();
        }
        _localAlerts = null;
    }
    private bool LocalAlertsWantForeground => _localAlerts?.WantsForegroundEvents == true;
    private void OnLocalAlertsChanged(object? sender, EventArgs e) {
        if (!_exitInProgress) UpdateMonitoring();
    }
    private void NotifyLocalAlertsSessionChanged() {
        if (_localAlerts is null || _exitInProgress) return;
        // Displays are re-read only while unlocked and awake; the coordinator is reevaluated in
        // either case.
        if (!_sessionLocked && !_suspended) {
            ViewModel.RefreshDisplaysForLocalAlerts();
        }
        _localAlerts.Reevaluate();
    }
    private void SignalLocalAlertsForeground() {
        // Foreground changes are forwarded only when the coordinator asked for foreground events.
        if (LocalAlertsWantForeground) {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => _localAlerts?.Reevaluate()));
        }
    }
    private void OnDisplaySettingsChangedForAlerts(object? sender, EventArgs e) => Dispatcher.BeginInvoke(new Action(() => {
        if (_exitInProgress || _localAlerts is null) {
            return;
        }
        ViewModel.RefreshDisplaysForLocalAlerts();
        _localAlerts.Reevaluate();
    }));
    private void OnTimeChangedForAlerts(object? sender, EventArgs e) => Dispatcher.BeginInvoke(new Action(() => {
        if (!_exitInProgress) {
            _localAlerts?.Reevaluate();
        }
    }));
    private Presentation.LocalAlerts.AlertGateInput ReadLocalAlertGate() {
        // The snapshot comes from an injected probe, or from the Windows probe using the lock and
        // suspend flags. Reading the gate also starts the foreground hook, and the gate counts as
        // safe only if that hook runs.
        var snapshot = _dependencies?.DesktopSafety is { } safety
            ? safety()
            : LocalAlerts.WindowsDesktopSafetyProbe.Read(_foregroundWindowProbe, _sessionLocked, _suspended);
        var safe = !_exitInProgress && TryStartForegroundHook();
        return ViewModel.LocalAlertGate(snapshot, safe);
    }
    /// <summary>
    /// Returns whether the alert's action was carried out. Update alerts open the update modal, Pro
    /// expiry alerts open the account, and any other kind opens Settings.
    /// </summary>
    private bool RunLocalAlertAction(Presentation.LocalAlerts.LocalAlertCandidate candidate) {
        if (_exitInProgress) {
            return false;
        }
        switch (candidate.Kind) {
        case Presentation.LocalAlerts.LocalAlertKind.UpdatePending:
            ShowFromTray();
            AppUpdate.Show();
            ApplyUpdatePresentation();
            return true;
        case Presentation.LocalAlerts.LocalAlertKind.DisplayRefresh:
            try {
                // Opens the display settings page through the shell; a launch failure reports the
                // action as not done.
                using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                    "ms-settings:display-advanced") { UseShellExecute = true });
                return true;
            } catch (Exception error) when (error is System.ComponentModel.Win32Exception or InvalidOperationException) {
                return false;
            }
        case Presentation.LocalAlerts.LocalAlertKind.ProExpiry72h:
        case Presentation.LocalAlerts.LocalAlertKind.ProExpiry24h:
            ShowFromTray();
            ViewModel.IsAccountOpen = true;
            return true;
        default:
            ShowFromTray();
            ViewModel.SelectedSection = AppSection.Settings;
            return true;
        }
    }
    private void StartLocalAlertDemo(Presentation.LocalAlerts.LocalAlertCoordinator coordinator) {
        // Dev builds only. The variable holds comma-separated names, and unknown names are
        // ignored. For example, "pro-72h, sample" injects two candidates.
        if (!DevMode.IsDevBuild) {
            return;
        }
        var demo = Environment.GetEnvironmentVariable(AlertDemoVariable);
        if (string.IsNullOrWhiteSpace(demo)) {
            return;
        }
        var local = DateTimeOffset.UtcNow;
        // The time is cut to the whole hour. The demo expiries are 53 h and 20 h after it, inside
        // the 72 h and 24 h windows.
        var expiry = new DateTimeOffset(local.Year, local.Month, local.Day, local.Hour, 0, 0,
            local.Offset);
        var display = ViewModel.Hardware.Displays.FirstOrDefault();
        var candidates = new List<Presentation.LocalAlerts.LocalAlertCandidate>();
        foreach (var name in demo.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) {
            Presentation.LocalAlerts.LocalAlertCandidate? candidate = name switch {
                "update-14d" => new(Presentation.LocalAlerts.LocalAlertKind.UpdatePending, "demo:update") {
                    LatestVersion = "1.0.210"
                },
                "display-low-hz" => new(Presentation.LocalAlerts.LocalAlertKind.DisplayRefresh,
                    "demo:display") {
                    DisplayName = display?.NameText ?? "Display 1",
                    CurrentHz = 60,
                    MaxHz = display?.MaxRefreshHz is > 60 and var max ? max : 144
                },
                "pro-72h" => new(Presentation.LocalAlerts.LocalAlertKind.ProExpiry72h,
                    "demo:pro72") { ExpiresAt = expiry + TimeSpan.FromHours(53) },
                "pro-24h" => new(Presentation.LocalAlerts.LocalAlertKind.ProExpiry24h,
                    "demo:pro24") { ExpiresAt = expiry + TimeSpan.FromHours(20) },
                "sample" => new(Presentation.LocalAlerts.LocalAlertKind.Sample,
                    "demo:sample"),
                _ => null
            };
            if (candidate is not null) {
                candidates.Add(candidate);
            }
        }
        if (candidates.Count > 0) {
            coordinator.InjectDemo(candidates);
        }
    }
    internal UiScaleDecision? UiScaleDecision => _uiScale;
    private void InitializeUiScale(bool? navPreference, UiScaleInput? fixedWorkArea) {
        // A fixed work area is applied directly and no window-message hook is installed. Otherwise
        // the monitor under the cursor is used, falling back to the primary work area and the
        // window's DPI.
        _navPreference = navPreference;
        SizeChanged += OnUiScaleSizeChanged;
        if (fixedWorkArea is { } fixedInput) {
            ApplyWorkArea(
                fixedInput.WorkWidth, fixedInput.WorkHeight, fixedInput.DpiScale);
            return;
        } else if (MonitorInterop.TryAtCursor(out var work)) {
            _uiMonitor = work.Monitor;
            ApplyWorkArea(work.WorkWidthDip, work.WorkHeightDip, work.DpiScale);
        } else {
            var workArea = SystemParameters.WorkArea;
            ApplyWorkArea(
                workArea.Width, workArea.Height,
                VisualTreeHelper.GetDpi(this).DpiScaleX);
        }
        SourceInitialized += OnUiScaleSourceInitialized;
    }
    internal UiScaleDecision ApplyWorkArea(
        double workWidth, double workHeight, double dpiScale) {
        // The decision uses the work area plus the nav preference, and the startup size is derived
        // from the same inputs.
        _uiWorkArea = new UiScaleInput(workWidth, workHeight, dpiScale);
        var decision = UiScalePolicy.Decide(_uiWorkArea with { NavPreference = _navPreference });
        ApplyUiScale(decision);
        var (width, height) = UiScalePolicy.StartupSize(decision, _uiWorkArea);
        Width = width;
        Height = height;
        return decision;
    }
    private void ApplyUiScale(UiScaleDecision decision) {
        var scale = decision.Scale;
        _uiScale = decision;
        UiScale.SetFactor(ShellRoot, scale);
        UiScale.SetDensity(ShellRoot, decision.Density);
        UiScale.PublishShellFactor(scale);
        ShellRoot.LayoutTransform = UiScale.TransformFor(scale);
        NavColumn.Width = new GridLength(UiScalePolicy.NavWidth(decision.NavExpanded));
        ShellNavigation.SetIsExpanded(NavRail, decision.NavExpanded);
        // The chrome is rebuilt because its caption height and corner radius follow the scale.
        WindowChrome.SetWindowChrome(this, new WindowChrome {
            CaptionHeight = ChromeCaptionHeight * scale,
            CornerRadius = new CornerRadius(ChromeCornerRadius * scale),
            ResizeBorderThickness = new Thickness(ChromeResizeBorder),
            GlassFrameThickness = new Thickness(0d),
            UseAeroCaptionButtons = false
        });
        // Minimums are capped at the work area; `ValidOr` treats zero, negative or non-finite
        // sizes as no cap. For example, 1000 × 1.25 = 1250 against a 1200-wide work area gives
        // 1200.
        MinWidth = Math.Min(
            decision.MinWidth * scale, ValidOr(_uiWorkArea!.WorkWidth, double.PositiveInfinity));
        MinHeight = Math.Min(
            decision.MinHeight * scale, ValidOr(_uiWorkArea.WorkHeight, double.PositiveInfinity));
    }
    private static double ValidOr(double value, double fallback) =>
        value > 0 && double.IsFinite(value) ? value : fallback;
    private void OnUiScaleSourceInitialized(object? sender, EventArgs e) {
        _uiSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
        _uiSource?.AddHook(UiScaleMessage);
        QueueUiScaleRefresh();
    }
    /// <summary>
    /// Always returns 0 and never sets `handled`, so WPF still processes every message. A move
    /// queues a refresh only outside a drag and only after the window changes monitor.
    /// </summary>
    private nint UiScaleMessage(nint hwnd, int message, nint wParam, nint lParam, ref bool handled) {
        switch (message) {
        case WmEnterSizeMove:
            _uiSizeMove = true;
            break;
        case WmExitSizeMove:
            _uiSizeMove = false;
            QueueUiScaleRefresh();
            break;
        case WmDpiChanged:
        case WmDisplayChange:
            QueueUiScaleRefresh();
            break;
        case WmSettingChange when wParam == SpiSetWorkArea:
            QueueUiScaleRefresh();
            break;
        case WmMove when !_uiSizeMove && MonitorInterop.MonitorOf(hwnd) != _uiMonitor:
            QueueUiScaleRefresh();
            break;
        }
        return 0;
    }
    private void QueueUiScaleRefresh() {
        // Many messages can arrive in a burst; only one refresh is queued until it runs.
        if (_uiRefreshQueued) {
            return;
        }
        _uiRefreshQueued = true;
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(RefreshUiScale));
    }
    private void RefreshUiScale() {
        _uiRefreshQueued = false;
        // Skips the refresh during a drag, during exit, and before any scale exists; the flag was
        // cleared first so later messages can queue again.
        if (_uiSizeMove || _exitInProgress || _uiScale is not { } oldScale) {
            return;
        }
        if (!MonitorInterop.TryForWindow(
            new WindowInteropHelper(this).Handle, out var work)) {
            return;
        }
        _uiMonitor = work.Monitor;
        var monitorInput = new UiScaleInput(work.WorkWidthDip, work.WorkHeightDip, work.DpiScale);
        // An unchanged work area within tolerance leaves the scale untouched.
        if (SameWorkArea(monitorInput, _uiWorkArea!)) {
            return;
        }
        _uiWorkArea = monitorInput;
        // First pass: the relative scale on the new monitor. It estimates the window width after
        // rescaling, which the second pass uses to decide nav expansion. For example, old 1.0, new
        // 1.5, width 1000, work 1400 gives min(1500, 1400) = 1400.
        var relative = UiScalePolicy.Decide(monitorInput with {
            NavPreference = _navPreference
        }).Scale / oldScale.Scale;
        var normal = WindowState == WindowState.Normal;
        var fittedWidth = normal ? Math.Min(Width * relative, monitorInput.WorkWidth) : ActualWidth;
        var decision = UiScalePolicy.Decide(monitorInput with {
            NavPreference = _navPreference,
            WindowWidth = fittedWidth
        });
        // The factor is recomputed from the final decision, since width-dependent choices may
        // change the scale.
        relative = decision.Scale / oldScale.Scale;
        ApplyUiScale(decision);
        // Only a normal window is resized. Maximized and minimized windows keep their size.
        if (normal) {
            (Width, Height) = UiScalePolicy.FitSize(
                Width * relative, Height * relative, MinWidth, MinHeight,
                monitorInput.WorkWidth, monitorInput.WorkHeight);
        }
    }
    /// <summary>
    /// Widths within half a DIP and DPI within 0.001 count as the same.
    /// </summary>
    private static bool SameWorkArea(UiScaleInput monitor, UiScaleInput current) =>
        Math.Abs(monitor.WorkWidth - current.WorkWidth) < 0.5 &&
        Math.Abs(monitor.WorkHeight - current.WorkHeight) < 0.5 &&
        Math.Abs(monitor.DpiScale - current.DpiScale) < 0.001;
    private void OnUiScaleSizeChanged(object sender, SizeChangedEventArgs e) {
        // Automatic nav only applies without a saved preference, and the scale is reapplied only
        // when the expansion actually flips.
        if (_navPreference is null && e.WidthChanged && _uiScale is { } oldScale) {
            var decision = UiScalePolicy.Decide(_uiWorkArea! with {
                WindowWidth = ActualWidth
            });
            if (decision.NavExpanded != oldScale.NavExpanded) {
                ApplyUiScale(decision);
            }
        }
    }
    private void OnNavToggleClick(object sender, RoutedEventArgs e) {
        if (_uiScale is not { } current) {
            return;
        }
        var expanded = !current.NavExpanded;
        _navPreference = expanded;
        // The toggle applies even when saving fails; the failure only appears in the status text.
        var settings = _windowSettings.Load();
        settings.NavExpanded = expanded;
        if (!_windowSettings.TrySave(settings).Succeeded) {
            ViewModel.StatusText = Loc.Instance["Nav.SaveFailed"];
        }
        ApplyUiScale(UiScalePolicy.Decide(_uiWorkArea! with {
            NavPreference = expanded,
            WindowWidth = ActualWidth
        }));
    }
    private void DetachUiScale() {
        _uiSource?.RemoveHook(UiScaleMessage);
        _uiSource = null;
    }
    internal void ActivateFromLaunch() {
        if (_exitInProgress)
            throw new System.InvalidOperationException("WINDOW_EXITING");
        ShowFromTray();
    }
    internal void Start(bool startInTray) {
        EnsureBrowserSetupStarted();
        // A normal start shows the window, and its `Loaded` handler starts updates.
        if (!startInTray) {
            Show(); return;
        }
        // Creating the handle raises `SourceInitialized`, which installs the UI-scale hook without
        // showing the window. Updates are started here because `Loaded` does not come while the
        // window stays hidden.
        new WindowInteropHelper(this).EnsureHandle();
        HideToTray();
        _ = StartUpdatesAsync();
    }
    private void MinimizeWindow() {
        if (_minimizeTransition || _exitInProgress) {
            return;
        }
        _minimizeTransition = true;
        try {
            if (_minimizeTarget is null) {
                // Cancelling or choosing an undefined target returns with the window restored.
                if (WindowState == WindowState.Minimized) {
                    // 사용자가 선택을 묻는 동안 최소화된 창은 복귀할 기존 상태가 아니다.
                    WindowState = _lastVisibleWindowState;
                }
                var selected = _dependencies?.ChooseMinimizeTarget is { } choose
                    ? choose(this)
                    : MinimizeChoiceDialog.Choose(this);
                if (selected is not { } target || !Enum.IsDefined(target)) {
                    return;
                }
                var settings = _windowSettings.Load();
                settings.MinimizeTarget = target;
                // If the choice cannot be saved, it is not remembered: the window stays restored
                // and the next minimize asks again.
                if (!_windowSettings.TrySave(settings).Succeeded) {
                    ViewModel.StatusText = Loc.Instance["Window.MinimizeSaveFailed"];
                    return;
                }
                _minimizeTarget = target;
            }
            if (_minimizeTarget == MinimizeTarget.SystemTray) {
                HideToTray();
            } else {
                WindowState = WindowState.Minimized;
            }
        } finally {
            // Clears the flag after the state changes, so `OnWindowStateChanged` does not redirect
            // the minimize this method made itself.
            _minimizeTransition = false;
            UpdateMonitoring();
        }
    }
    internal Task TelemetryDisposal { get; private set; } = Task.CompletedTask;

    public MainWindow() : this(null) {
    }

    internal MainWindow(MainWindowDependencies? dependencies) {
        _dependencies = dependencies;
        // With updates disabled, an empty status is accepted before the UI binds to it.
        if (dependencies is { AppUpdateConnect: null }) {
            AppUpdate.Accept(new AppUpdateStatus(), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), null);
        }
        InitializeComponent();
        _client = dependencies?.Client ?? new SoldaZaPipeClient();
        var settingsStore = dependencies?.Settings ?? UiSettingsStore.Default;
        _windowSettings = settingsStore;
        var settings = settingsStore.Load();
        InitializeUiScale(settings.NavExpanded, dependencies?.WorkArea);
        // A stored target outside the enum is ignored, so the user is asked again.
        _minimizeTarget = settings.MinimizeTarget is { } target && Enum.IsDefined(target) ? target : null;
        ProcessTuningPage.UseSettingsStore(settingsStore);
        // Any dependencies give the unavailable optimizer, so browser setup also falls back to the
        // stub service.
        _browserMemoryBridge = dependencies is not null
            ? new UnavailableBrowserMemoryOptimizer()
            : new BrowserMemoryBridge();
        _systemTelemetrySampler = dependencies?.Cpu ?? new WindowsSystemTelemetrySampler(Dispatcher);
        _gpuClockSampler = dependencies?.Gpu ?? new CompositeGpuClockSampler(new IGpuClockSampler[] {
            new NvidiaGpuClockSampler(), new AmdGpuClockSampler(), new IntelGpuClockSampler()
        });
        _networkCountersSampler = dependencies?.Network ?? new WindowsNetworkCountersSampler();
        _gpuProcessUsageSampler = new WindowsGpuProcessUsageSampler();
        _foregroundWindowProbe = new WindowsForegroundWindowProbe();
        _speedTestClient = new CloudflareSpeedTestClient();
        // With dependencies, startup settings exist only when a registration is injected.
        StartupSettingsViewModel? startup = dependencies is not null
            ? dependencies.StartupRegistration is { } registration
                ? new StartupSettingsViewModel(registration, settingsStore) : null
            : new StartupSettingsViewModel(new WindowsStartupRegistration(), settingsStore);
        DataContext = new MainViewModel(
            _client,
            _systemTelemetrySampler,
            dependencies?.Hardware ?? new WindowsSystemHardwareProvider(),
            _gpuClockSampler,
            new WindowsShellActionProvider(),
            new RegistryGpuPreferenceStore(),
            new WindowsClipboardService(),
            new RegistryTweakStore(),
            null,
            FileTweakBackupStore.Default,
            null,
            _networkCountersSampler,
            new FolderDemoRelayConfigSource(Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData), "SoldaZa", "DemoRelays")),
            _foregroundWindowProbe,
            _gpuProcessUsageSampler,
            _speedTestClient,
            _aiChatClient,
            null,
            null,
            settingsStore,
            new WindowsInterruptLoadSampler(),
            new WindowsDisplayRefreshProbe(),
            dependencies is null ? new WindowsCpuCalibrationSampler() : null,
            null,
            null,
            null,
            (Application.Current as App)?.StartupBenchmarkCase,
            null,
            new GpuCalibrationReportWriter(AppContext.BaseDirectory),
            _browserMemoryBridge,
            null,
            null,
            startup,
            null);
        ViewModel.Startup?.Initialize();
        ViewModel.InitializePromotionDelay();
        ViewModel.SetAppUpdateBlocking(!AppUpdate.ProductAllowed);
        _promotions = new PromotionCoordinator(
            CapturePromotionAccount,
            PromotionClient.CreateDefault,
            link => System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(link.AbsoluteUri) { UseShellExecute = true }),
            () => MessageBox.Show(this, Loc.Instance["Freemium.OpenSiteFailed"], "SoldaZa",
                MessageBoxButton.OK, MessageBoxImage.Information));
        // Online account, game telemetry, feedback and IPC fault reporting are wired only without
        // dependencies.
        if (dependencies is null) {
            ViewModel.ConfigureOnlineAccount(
                new PipeOnlineLicenseGateway(_client),
                CurrentUserAccountSessionStore.Default,
                new SystemAccountBrowser(),
                origin => new DesktopAccountApi(origin, ApplicationVersion.Current));
            ViewModel.Account.Session.Changed += OnPromotionAccountChanged;
            ViewModel.ConfigureGameTelemetry(ApplicationVersion.Current);
            ViewModel.ConfigureFeedback(
                CurrentUserFeedbackOutboxStore.CreateDefault(),
                new FeedbackSystemInfo(ApplicationVersion.Current, "windows",
                    Environment.OSVersion.Version.ToString(),
                    RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "arm64" : "x64"),
                action => Dispatcher.BeginInvoke(action));
            _feedbackReporter = new DesktopFeedbackReporter(Dispatcher, ViewModel.Feedback.Coordinator);
            (Application.Current as App)?.SetFeedbackReporter(_feedbackReporter);
            _client.DiagnosticFault += OnIpcDiagnosticFault;
        }
        ViewModel.AttachTelemetry(_telemetryState);
        // The responsiveness sampler comes from dependencies, otherwise the system sampler itself.
        _telemetryBackend = new WindowsDesktopTelemetryBackend(
            _systemTelemetrySampler, _gpuClockSampler, _networkCountersSampler,
            dependencies?.Responsiveness ?? (IResponsivenessSampler)_systemTelemetrySampler,
            _client, new ConnectionOwner(this), null);
        _telemetryCoordinator = new DesktopTelemetryCoordinator(_telemetryBackend);
        _telemetryCoordinator.SourceUpdated += OnSourceUpdated;
        _telemetryPump = new DesktopTelemetryPump(_telemetryCoordinator, Dispatcher);
        _telemetryPump.Tick += OnWidgetTick;
        _telemetryPump.Failed += OnTelemetryFailure;
        ViewModel.ConfirmGpuCalibration = () => MessageBox.Show(this,
            Loc.Instance["GpuCalibration.ConsentBody"], Loc.Instance["GpuCalibration.ConsentTitle"],
            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;
        if (Application.Current is App app && !string.IsNullOrEmpty(app.StartupLeaseHex)) {
            ViewModel.EntitlementHex = app.StartupLeaseHex;
        }
        _hiddenGameDetection = new HiddenGameDetectionCoordinator(
            ViewModel.ProbeHiddenGameAsync,
            async (observation, cancellationToken) => {
                // Binding runs on the dispatcher, and `Unwrap` awaits the view model's task rather
                // than just its queuing.
                await Dispatcher.InvokeAsync(
                    () => ViewModel.BindHiddenGameAsync(observation, cancellationToken)).Task.Unwrap();
            },
            null);
        ViewModel.Monitor.PropertyChanged += OnMonitorPropertyChanged;
        ViewModel.NetAccel.PropertyChanged += OnNetAccelPropertyChanged;
        ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        ViewModel.PromotionRequested += OnPromotionRequested;
        ViewModel.UltraBoostNoticeRaised += OnUltraBoostNoticeRaised;
        ViewModel.UltraBoostNoticeCleared += OnUltraBoostNoticeCleared;
        ViewModel.UltraBoostFailuresObserved += OnUltraBoostFailuresObserved;
        ViewModel.GpuFailuresObserved += OnGpuFailuresObserved;
        // Starts at the foreground interval; `UpdateMonitoring` later sets the interval from the
        // budget.
        _refreshTimer = new DispatcherTimer { Interval = ShellResourcePolicy.ForegroundRefreshInterval };
        _refreshTimer.Tick += OnRefreshTimerTick;
        UpdateWindowLanguage();
        Loc.Instance.LanguageChanged += OnLocLanguageChanged;
        _tray = dependencies?.Tray ?? new TrayIconService(settingsStore, null);
        _tray.ShowRequested += OnTrayShowRequested;
        _tray.ExitRequested += OnTrayExitRequested;
        _tray.WidgetToggleRequested += OnWidgetToggleRequested;
        _tray.RegistrationFailed += OnTrayRegistrationFailed;
        _widgetController = dependencies?.InitializeWidget(ViewModel.WidgetSettings, ViewModel.Widget)
            ?? ((App)Application.Current).InitializeDesktopWidget(ViewModel.WidgetSettings, ViewModel.Widget);
        _widgetController.VisibleChanged += OnWidgetVisibilityChanged;
        _widgetController.OpenMainRequested += OnTrayShowRequested;
        _widgetController.ErrorChanged += OnWidgetErrorChanged;
        ViewModel.WidgetSettings.SettingsChanged += OnWidgetSettingsChanged;
        ViewModel.Memory.PropertyChanged += OnMemoryPropertyChanged;
        SystemEvents.SessionSwitch += OnSessionSwitch;
        SystemEvents.PowerModeChanged += OnPowerModeChanged;
        SystemEvents.TimeChanged += OnTimeChangedForAccount;
        _networkWake = new NetworkWakeFilter(
            () => Dispatcher.BeginInvoke(new Action(() => WakeAccountConnection("network"))),
            TimeProvider.System, null);
        // A restored service connection revives the update watch even after a terminal refusal.
        ViewModel.ServiceConnectionRestored += (_, _) => Dispatcher.BeginInvoke(new Action(() => {
            if (_exitInProgress) {
                return;
            }
            ReviveUpdateWatch(true);
            ViewModel.PulseNativeFeedback();
        }));
        NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
        try {
            // Resume notification is optional. If its creation fails, only the exception type is
            // noted and `_powerResume` stays null.
            _powerResume = new PowerResumeSource(
                () => Dispatcher.BeginInvoke(new Action(OnAutomaticResume)));
        } catch (Exception error) {
            DiagnosticTrail.Note("power", "resume source unavailable: " + error.GetType().Name);
        }
        AppUpdate.PropertyChanged += OnAppUpdatePropertyChanged;
        UpdateOverlay.DataContext = AppUpdate;
        _tray.UpdateRequested += OnTrayUpdateRequested;
        PreviewKeyDown += OnUpdatePreviewKeyDown;
        // An empty property name pushes the initial update state into the overlay controls.
        OnAppUpdatePropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(string.Empty));
        _widgetController.SetSessionAvailable(SessionAvailable);
        UpdateWidgetDemand();
        UpdateRuntimeError();
        InitializeBrowserSetup();
        InitializeLocalAlerts();
        Loaded += async (_, _) => await StartUpdatesAsync();
        StateChanged += OnWindowStateChanged;
        IsVisibleChanged += (_, _) => {
            UpdateMonitoring();
            UpdateVisibilityRegistration();
        };
        Activated += (_, _) => {
            ViewModel.Startup?.Refresh();
            UpdateMonitoring();
            // Activation wakes the account with "window", which skips update-watch revival.
            WakeAccountConnection("window");
            SignalLocalAlertsForeground();
        };
        Deactivated += (_, _) => UpdateMonitoring();
        Closing += OnClosing;
        Closed += OnClosed;
    }
    private void OnLocLanguageChanged(object? sender, EventArgs e) {
        AppUpdate.Refresh();
        BrowserSetup.RefreshLocalization();
        UpdateWindowLanguage();
        ViewModel.Memory.RefreshLanguage();
        ViewModel.WidgetSettings.RefreshLocalization();
        _widgetController.RefreshLocalization();
        UpdateRuntimeError();
        PublishWidget(Environment.TickCount64, true);
    }
    private PromotionAccountState CapturePromotionAccount() =>
        PromotionAccountState.Capture(ViewModel.Account?.Session);
    private void OnPromotionAccountChanged(object? sender, EventArgs e) {
        _ = _promotions.AccountChangedAsync();
    }
    private async void OnPromotionRequested(object? sender, EventArgs e) {
        await _promotions.OpenAsync(Loc.Instance.CurrentLanguage);
    }
    private void OnUltraBoostNoticeRaised(object? sender, string text) {
        // A tray warning is shown only when the window cannot be seen. The flag lets a later clear
        // remove only a warning this window raised.
        if (_exitInProgress || IsVisible && WindowState != WindowState.Minimized) {
            return;
        }
        _tray.ShowWarning("Ultra Boost", text);
        _ultraTrayWarning = true;
    }
    private void OnUltraBoostNoticeCleared(object? sender, EventArgs e) {
        if (!_ultraTrayWarning) {
            return;
        }
        _ultraTrayWarning = false;
        _tray.ClearWarning();
    }
    private void OnMonitorPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
        if (e.PropertyName is "IsEnabled" or "IsRecordingRequested") {
            UpdateMonitoring();
        }
    }
    private void OnNetAccelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
        if (e.PropertyName == "IsEnabled") {
            UpdateMonitoring();
        }
    }
    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
        if (e.PropertyName == "SelectedSection" && ViewModel.SelectedSection == AppSection.Settings) {
            ViewModel.Startup?.Refresh();
        }
        // Only properties that change the resource budget trigger a monitoring recompute.
        if (e.PropertyName is "HasActiveBoostSession" or "HasGameDetectionConsumer" or "HasPendingCleanup"
            or "IsBoostArmed" or "SelectedSection" or "IsPaused") {
            UpdateMonitoring();
        }
        if (e.PropertyName == "IsGpuCalibrationRunning") {
            ApplyCalibrationRenderMode(ViewModel.IsGpuCalibrationRunning);
        }
    }
    private void ApplyCalibrationRenderMode(bool running) {
        // Switches both the process default and this window's composition target to software
        // rendering while calibration runs, and back to default afterwards.
        var mode = running ? RenderMode.SoftwareOnly : RenderMode.Default;
        RenderOptions.ProcessRenderMode = mode;
        if (PresentationSource.FromVisual(this) is HwndSource { CompositionTarget: { } target }) {
            target.RenderMode = mode;
        }
    }
    private void UpdateWindowLanguage() {
        var tag = Loc.Instance.Culture.IetfLanguageTag;
        // An empty culture tag, as with the invariant culture, falls back to "en".
        Language = XmlLanguage.GetLanguage(tag.Length == 0 ? "en" : tag);
        if (ViewModel.BenchmarkCase is { } benchmark) {
            Title = $"SoldaZa [benchmark: {benchmark}]";
        }
    }
    internal MainViewModel ViewModel => (MainViewModel)DataContext;
    private async void OnRefreshTimerTick(object? sender, EventArgs e) {
        // A tick runs notifications and feedback first, awaits the auto refresh, then recomputes
        // the budget, which may change the interval or stop the timer.
        ViewModel.TickNotifications();
        ViewModel.TickFeedback();
        await ViewModel.AutoRefreshTickAsync();
        UpdateMonitoring();
    }
    private void OnClosing(object? sender, CancelEventArgs e) {
        if (_exitRequested) {
            return;
        }
        // An ordinary close is cancelled and becomes a hide to the tray; only the exit sequence
        // lets the window close.
        e.Cancel = true;
        HideToTray();
    }

    /// <summary>
    /// Browser setup used when no real bridge exists: never connected, preparation reports nothing
    /// to offer, and opening a store does nothing.
    /// </summary>
    private sealed class UnavailableBrowserSetup : IBrowserSetupService {
        public bool IsConnected => false;
        public Task<BrowserSetupPreparation> PrepareAsync(CancellationToken token) =>
            Task.FromResult(new BrowserSetupPreparation(false, null));
        public Task OpenStoreAsync(BrowserKind browser, CancellationToken token) => Task.CompletedTask;
    }

    private sealed class ConnectionOwner : IDesktopTelemetryConnectionOwner {
        private MainWindow _window;
        public ConnectionOwner(MainWindow window) {
            _window = window;
        }
        /// <summary>
        /// Reads the generation from the window's IPC client. Connecting runs on the dispatcher at
        /// Background priority, and the token can also cancel the queued call.
        /// </summary>
        public long ConnectionGeneration => _window._client.ConnectionGeneration;
        public Task EnsureConnectedAsync(CancellationToken token) =>
            _window.Dispatcher.InvokeAsync(() => _window.ViewModel.EnsureConnectedAsync(token),
                DispatcherPriority.Background, token).Task.Unwrap();
    }
}
