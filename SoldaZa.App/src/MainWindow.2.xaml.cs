/*
 * Tracks whether the Windows session is usable and turns that into a resource budget for the main
 * window. Session switch, power and clock handlers marshal onto the dispatcher, update
 * `_sessionLocked` and `_suspended`, and then call `ApplySessionAvailability`. That pushes the
 * derived `SessionAvailable` into the widget and telemetry demand and runs `UpdateMonitoring`.
 * `UpdateMonitoring` builds a `ShellResourcePolicy` budget from visibility, window state, focus,
 * boost and game detection, and uses it to set animations, notification visibility, telemetry
 * demand, the foreground hook and the refresh timer. Wake triggers all go through
 * `WakeAccountConnection`, and foreground changes from the hook queue another `UpdateMonitoring`
 * pass.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Telemetry;

namespace SoldaZa.App;

public partial class MainWindow {
    /// <summary>
    /// True only when the session is unlocked, the machine is not suspended and the update state
    /// allows the product. For example, unlocked but suspended gives false.
    /// </summary>
    private bool SessionAvailable => !_sessionLocked && !_suspended && AppUpdate.ProductAllowed;
    private void OnSessionSwitch(object sender, SessionSwitchEventArgs e) {
        // Runs the handler on the window's dispatcher, so the flags, the timer and the view model
        // are only touched on the UI thread, whichever thread raised the event.
        Dispatcher.BeginInvoke(new Action(() => {
            if (e.Reason == SessionSwitchReason.SessionLock) {
                _sessionLocked = true;
            } else if (e.Reason == SessionSwitchReason.SessionUnlock) {
                _sessionLocked = false;
            }
            // The timer state is read before `ApplySessionAvailability`, which may start or stop
            // the timer. The extra tick runs only if the timer was running both before and after.
            // A timer that `UpdateMonitoring` has just started has already fired its own immediate
            // tick.
            var wasRefreshing = _refreshTimer.IsEnabled;
            ApplySessionAvailability();
            if (e.Reason == SessionSwitchReason.SessionUnlock
                && wasRefreshing && _refreshTimer.IsEnabled && !_exitInProgress) {
                _ = ViewModel.AutoRefreshTickAsync();
            }
            // Reevaluates local alerts after the availability update, so their gate sees the new
            // lock state.
            NotifyLocalAlertsSessionChanged();
            // Only connect-type reasons and unlock wake the account connection. Lock and
            // disconnect reasons only change flags and budgets.
            if (e.Reason is SessionSwitchReason.ConsoleConnect
                or SessionSwitchReason.RemoteConnect or SessionSwitchReason.SessionUnlock) {
                WakeAccountConnection(e.Reason == SessionSwitchReason.SessionUnlock
                    ? "unlock" : "session_connect");
            }
        }));
    }
    private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e) {
        Dispatcher.BeginInvoke(new Action(() => {
            // Other power modes, such as status changes, leave `_suspended` as it is but still
            // reapply availability.
            if (e.Mode == PowerModes.Suspend) {
                _suspended = true;
            } else if (e.Mode == PowerModes.Resume) {
                _suspended = false;
                WakeAccountConnection("resume");
            }
            ApplySessionAvailability();
            NotifyLocalAlertsSessionChanged();
        }));
    }
    /// <summary>
    /// Reached through the `PowerResumeSource` callback that the constructor marshals to the
    /// dispatcher. Clearing `_suspended` here and in `OnPowerModeChanged` gives the same result, so
    /// either resume path may come first or alone.
    /// </summary>
    private void OnAutomaticResume() {
        _suspended = false;
        ApplySessionAvailability();
        NotifyLocalAlertsSessionChanged();
        WakeAccountConnection("resume_automatic");
    }
    /// <summary>
    /// Network changes go through `_networkWake` instead of waking directly. The filter's callback
    /// dispatches `WakeAccountConnection("network")`.
    /// </summary>
    private void OnNetworkAvailabilityChanged(
        object? sender, NetworkAvailabilityEventArgs e) => _networkWake.Signal();
    private void OnNetworkAddressChanged(object? sender, EventArgs e) => _networkWake.Signal();
    private void OnTimeChangedForAccount(object? sender, EventArgs e) => Dispatcher.BeginInvoke(new Action(() =>
        WakeAccountConnection("time")));
    /// <summary>
    /// Window activation passes "window" and so skips update-watch revival. All other triggers try
    /// to restart a finished update watch. Online-route verification runs only after account
    /// restore has started, while the product is allowed and an account exists. `ObserveLate`
    /// catches its faults.
    /// </summary>
    private void WakeAccountConnection(string trigger) {
        if (trigger != "window") ReviveUpdateWatch(false);
        if (!_exitInProgress && _accountRestoreStarted &&
            AppUpdate.ProductAllowed && ViewModel.Account is not null) {
            ObserveLate(ViewModel.VerifyOnlineRouteAfterResumeAsync(trigger));
        }
    }
    private void ApplySessionAvailability() {
        if (_exitInProgress) {
            return;
        }
        // 세션 회복은 재시도 경계다.
        if (SessionAvailable) {
            // This runs on every call while the session is available, not only on the
            // locked-to-unlocked transition, so repeated calls reset the failure count again.
            _telemetryBackend.ResetServiceFailures();
            ViewModel.GameTelemetry?.Coordinator.SessionResumed();
        }
        _widgetController.SetSessionAvailable(SessionAvailable);
        UpdateWidgetDemand();
        UpdateMonitoring();
    }
    private void UpdateMonitoring() {
        if (_exitInProgress) {
            return;
        }
        // Local alert state is published even when the product is blocked.
        ViewModel.PublishLocalAlertUpdate();
        // While updates block the product, everything is idled: notifications hidden, timer
        // stopped, animations off, and main-window telemetry reduced to no fields at a 2 s
        // interval. The foreground hook survives only if local alerts need it.
        if (!AppUpdate.ProductAllowed) {
            ViewModel.UpdateNotificationVisibility(false, false);
            _refreshTimer.Stop(); ShellBrandLogo.IsAnimationEnabled = false;
            ShellNeuralMesh.IsAnimationSuspended = true;
            _telemetryCoordinator.UpdateDemand(TelemetryConsumer.MainWindow,
                new(TelemetryFields.None, TimeSpan.FromSeconds(2)));
            UpdateForegroundHook(false);
            return;
        }
        // The foreground window is probed only when a game process id is known; otherwise the
        // policy gets null for both.
        var gamePid = ViewModel.ActiveGamePid;
        var gameHoldsForeground = ShellResourcePolicy.GameHoldsForeground(
            gamePid is null ? null : _foregroundWindowProbe.Read(), gamePid);
        // Locked but not asleep. This feeds the cleanup-only and tick-allowed decisions below.
        var fullSuspend = _sessionLocked && !_suspended && AppUpdate.ProductAllowed;
        var budget = ShellResourcePolicy.For(
            IsVisible && !_sessionLocked,
            WindowState == WindowState.Minimized,
            IsActive,
            ViewModel.HasActiveBoostSession,
            gameHoldsForeground,
            ViewModel.HasGameDetectionConsumer || ViewModel.HasPendingCleanup);
        ShellNeuralMesh.IsAnimationSuspended = !budget.IsDecorativeAnimationEnabled;
        ShellBrandLogo.IsAnimationEnabled =
            budget.IsDecorativeAnimationEnabled && SessionAvailable;
        ViewModel.IsForeground = budget.IsForeground;
        // The shell counts as visible only when shown, not minimized and not behind a locked
        // session.
        ViewModel.IsShellVisible = IsVisible && WindowState != WindowState.Minimized && !_sessionLocked;
        // The network catalog is live only while the budget refreshes with full work, the session
        // is available and the Network tuning section is selected.
        ViewModel.NetAccel.UpdateCatalogVisibility(budget.IsRefreshing &&
            !budget.IsFunctionalOnly && SessionAvailable &&
            ViewModel.SelectedSection == AppSection.NetworkTuning);
        ViewModel.UpdateNotificationVisibility(
            IsVisible && WindowState != WindowState.Minimized && SessionAvailable,
            budget.IsForeground);
        ViewModel.ApplyWorkBudget(budget.IsWorkSpread, budget.WorkPeriodFloor);
        // While unavailable, the main window still declares demand at the budget's interval, but
        // with no fields.
        _telemetryCoordinator.UpdateDemand(TelemetryConsumer.MainWindow,
            SessionAvailable ? ViewModel.GetTelemetryDemand(budget)
                : new(TelemetryFields.None, budget.RefreshInterval));
        // `UpdateWidgetContext` reports a changed context, and an immediate widget publish
        // follows.
        if (ViewModel.UpdateWidgetContext()) {
            PublishWidget(Environment.TickCount64, true);
        }
        // A hook is wanted for game detection only under a full refreshing budget.
        // `UpdateForegroundHook` may still keep it for local alerts.
        UpdateForegroundHook(budget.IsRefreshing && !budget.IsFunctionalOnly);
        ViewModel.IsCleanupOnlyTick = ShellResourcePolicy.CleanupOnly(
            SessionAvailable, fullSuspend, ViewModel.HasActiveBoostSession);
        // The timer stops when the budget does not refresh or the policy forbids ticks. Otherwise
        // `Interval` is assigned only when it differs, so an unchanged budget leaves the running
        // timer's schedule alone.
        if (!budget.IsRefreshing || !ShellResourcePolicy.TickAllowed(
            SessionAvailable, fullSuspend,
            ViewModel.HasActiveBoostSession, ViewModel.HasPendingCleanup)) {
            _refreshTimer.Stop();
        } else {
            if (_refreshTimer.Interval != budget.RefreshInterval) {
                _refreshTimer.Interval = budget.RefreshInterval;
            }
            if (!_refreshTimer.IsEnabled) {
                // A freshly started timer gets one tick at once, instead of waiting a full
                // interval for data.
                _refreshTimer.Start();
                _ = ViewModel.AutoRefreshTickAsync();
            }
        }
    }
    /// <summary>
    /// Returns whether a hook is running and does nothing if one already exists. An injected
    /// factory takes precedence, and any failure from it other than out-of-memory leaves no hook.
    /// Otherwise the native WinEvent hook is tried. `ReadLocalAlertGate` also calls this.
    /// </summary>
    private bool TryStartForegroundHook() {
        if (_foregroundHook is not null) return true;
        if (_dependencies?.ForegroundHook is { } factory) {
            try { _foregroundHook = factory(OnForegroundChanged); }
            catch (Exception error) when (error is not OutOfMemoryException) { _foregroundHook = null; }
        } else if (ForegroundWinEventHook.TryStart(OnForegroundChanged, out var hook)) {
            _foregroundHook = hook;
        }
        return _foregroundHook is not null;
    }
    /// <summary>
    /// Runs the foreground hook while the budget refreshes and something detects games, or while
    /// local alerts wait for foreground changes; hidden-game detection is armed only in the first
    /// case and only while the hook runs.
    /// </summary>
    private void UpdateForegroundHook(bool wanted) {
        var detect = wanted && ViewModel.HasGameDetectionConsumer;
        if (detect || LocalAlertsWantForeground) {
            // Detection stays armed only if the hook actually started. The hook can also run for
            // local alerts alone with detection off.
            detect &= TryStartForegroundHook();
        } else {
            // When neither game detection nor local alerts need foreground events, the hook is
            // disposed and forgotten.
            _foregroundHook?.Dispose();
            _foregroundHook = null;
        }
        _hiddenDetectionArmed = detect;
        _hiddenGameDetection.SetEnabled(detect);
    }
    /// <summary>
    /// Signals hidden-game detection only while armed, then local alerts. The monitoring recompute
    /// is queued at Background priority instead of running inside the hook callback.
    /// </summary>
    private void OnForegroundChanged() {
        if (_hiddenDetectionArmed) _hiddenGameDetection.Signal();
        SignalLocalAlertsForeground();
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(UpdateMonitoring));
    }
}
