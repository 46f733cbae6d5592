/*
 * Moves the main window to and from the tray and runs the whole exit sequence. `HideToTray`,
 * `ShowFromTray` and `MinimizeWindow` use transition flags so the window events they cause don't
 * re-enter them, and `OnClosing` turns an ordinary close into a hide. `ExitCompletelyAsync` keeps
 * one `ExitCoreAsync` task. That task sets the exit flags, detaches every subscription, then
 * awaits the shutdown steps in nested finally blocks. Each step is wrapped so its exception is
 * swallowed and the next step runs, ending in `Close` and application shutdown. The remaining
 * handlers route widget, telemetry, Ultra Boost, GPU and IPC events into widget publication,
 * runtime error text and the feedback reporter.
 */
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Feedback;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Memory;
using SoldaZa.Presentation.Telemetry;
using SoldaZa.Presentation.Widget;
using FeedbackComponent = SoldaZa.Presentation.Feedback.FeedbackComponent;
using FeedbackEventCode = SoldaZa.Presentation.Feedback.FeedbackEventCode;

namespace SoldaZa.App;

public partial class MainWindow {
    private void HideToTray() {
        // `Hide` and the monitoring update raise visibility and state events that can call back
        // in; the flag stops a nested hide.
        if (_trayTransition || _exitInProgress) {
            return;
        }
        _trayTransition = true;
        try {
            // If the tray icon cannot be shown, hiding would leave no icon to restore the window
            // from. The window is shown instead, and the failure appears as runtime error text.
            _trayFailed = _tray.TryEnsureVisible() != TrayVisibilityResult.Visible;
            UpdateRuntimeError();
            if (_trayFailed) {
                ShowFromTray();
            } else {
                Hide();
                _tray.ShowBalloonOnceIfNeeded();
                UpdateMonitoring();
            }
        } finally {
            // The flag is reset in `finally`, so a throwing `Hide` does not block later tray
            // transitions.
            _trayTransition = false;
        }
    }
    private void ShowFromTray() {
        // This is computed before `Show` or restore changes the state. Only a real reopen records
        // the open time and refreshes update presentation and visibility registration; activating
        // an already visible window just recomputes monitoring.
        var reopenedFromTray = !IsVisible || WindowState == WindowState.Minimized;
        if (!IsVisible) {
            Show();
        }
        if (WindowState == WindowState.Minimized) {
            // Restores the last non-minimized state kept by `OnWindowStateChanged`, so a maximized
            // window comes back maximized.
            WindowState = _lastVisibleWindowState;
        }
        Activate();
        if (reopenedFromTray) {
            AppUpdate.Opened(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            ApplyUpdatePresentation();
            UpdateVisibilityRegistration();
        }
        UpdateMonitoring();
    }
    /// <summary>
    /// Every caller after the first gets the same task, so the exit sequence runs at most once.
    /// </summary>
    internal Task ExitCompletelyAsync() => _exitTask ??= ExitCoreAsync();
    private async Task ExitCoreAsync() {
        // 종료 요청은 닫힘 이벤트보다 먼저 입력, 창 닫힘, 갱신 시계를 소유권 밖으로 밀어낸다.
        _exitInProgress = true;
        // Cancelling the update lifetime ends the `WatchUpdatesAsync` loop and bounds any running
        // `RunUpdateActionAsync`.
        _updateLifetime.Cancel();
        // With this set, `OnClosing` lets the final `Close` through instead of hiding to the tray.
        _exitRequested = true;
        _refreshTimer.Stop();
        DetachRuntimeEvents();
        ViewModel.StopAccountWorkForExit();

        // 드레인에 실패해도 수집기 정리는 계속 진행한다.
        var drain = _telemetryPump.StopAsync(CancellationToken.None);
        // Sampler disposal waits for the pump drain on the thread pool and is exposed as
        // `TelemetryDisposal`; exit does not wait for it.
        TelemetryDisposal = Task.Run(() => DisposeSamplersAfterDrainAsync(drain));

        try {
            // An injected shutdown is limited to 3 s. `ObserveLate` still catches a fault that
            // arrives after `WaitAsync` gives up.
            if (_dependencies?.ClientShutdown is { } shutdownOverride) {
                using var bound = new CancellationTokenSource(TimeSpan.FromSeconds(3));
                await ObserveCleanupAsync(async () => {
                    var shutdown = shutdownOverride(bound.Token);
                    ObserveLate(shutdown);
                    await shutdown.WaitAsync(bound.Token);
                });
            } else {
                await ObserveCleanupAsync(() => ViewModel.ClientShutdownBestEffortAsync());
            }
        } finally {
            // The update watch gets up to 3 s, and a later fault is caught through `ObserveLate`.
            await ObserveCleanupAsync(() => _updateWatchTask.WaitAsync(TimeSpan.FromSeconds(3)));
            ObserveLate(_updateWatchTask);
            await ObserveCleanupAsync(() => ViewModel.CloseAccountWorkAsync());
            try {
                // The IPC client is disposed only after account work has closed.
                await ObserveCleanupAsync(() => _client.DisposeAsync().AsTask());
            } finally {
                try {
                    // Each `finally` guarantees the next step runs even if the previous one throws
                    // past its own wrapper: widget, then tray, then other resources, then close
                    // and shutdown.
                    TryCleanup(_widgetController.CloseForExit);
                } finally {
                    try {
                        TryCleanup(_tray.Dispose);
                    } finally {
                        var otherCleanup = CleanupOtherResourcesAsync();
                        // The remaining resources get at most 2 s before the window closes anyway.
                        await ObserveCleanupAsync(() => otherCleanup.WaitAsync(TimeSpan.FromSeconds(2)));
                        ObserveLate(otherCleanup);
                        // `_exitRequested` is already true, so `OnClosing` does not cancel this
                        // close. `OnClosed` then sees `_exitInProgress` and does not start exit
                        // again.
                        TryCleanup(Close);
                        // Injected dependencies supply their own shutdown in place of
                        // `Application.Current.Shutdown`.
                        if (_dependencies is { } dependencies) {
                            dependencies.Shutdown();
                        } else {
                            Application.Current.Shutdown();
                        }
                    }
                }
            }
        }
    }
    private void OnClosed(object? sender, EventArgs e) {
        // Closing always disposes the promotion coordinator and drops its account subscription.
        // The constructor adds that subscription only without dependencies, and removing an absent
        // handler does nothing.
        _promotions.Dispose();
        var account = ViewModel.Account;
        if (account is not null) {
            account.Session.Changed -= OnPromotionAccountChanged;
        }
        // 비정상 Shutdown/탐색창 닫힘처럼 종료 작업을 거치지 않은 경로에서도 종료 정리를 시작한다.
        if (!_exitInProgress) {
            _ = ExitCompletelyAsync();
        }
    }
    /// <summary>
    /// Undoes the constructor's subscriptions and the browser-setup, local-alert and UI-scale
    /// hooks. It runs first in the exit sequence, so no handler reacts to the teardown that
    /// follows.
    /// </summary>
    private void DetachRuntimeEvents() {
        StopBrowserSetup();
        DetachLocalAlerts();
        DetachUiScale();
        (Application.Current as App)?.SetFeedbackReporter(null);
        _client.DiagnosticFault -= OnIpcDiagnosticFault;
        ShellBrandLogo.IsAnimationEnabled = false;
        _refreshTimer.Stop();
        _refreshTimer.Tick -= OnRefreshTimerTick;
        ViewModel.Monitor.PropertyChanged -= OnMonitorPropertyChanged;
        ViewModel.NetAccel.PropertyChanged -= OnNetAccelPropertyChanged;
        ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        ViewModel.Memory.PropertyChanged -= OnMemoryPropertyChanged;
        ViewModel.WidgetSettings.SettingsChanged -= OnWidgetSettingsChanged;
        _widgetController.VisibleChanged -= OnWidgetVisibilityChanged;
        _widgetController.OpenMainRequested -= OnTrayShowRequested;
        _widgetController.ErrorChanged -= OnWidgetErrorChanged;
        AppUpdate.PropertyChanged -= OnAppUpdatePropertyChanged;
        _tray.UpdateRequested -= OnTrayUpdateRequested;
        _tray.ShowRequested -= OnTrayShowRequested;
        _tray.ExitRequested -= OnTrayExitRequested;
        _tray.WidgetToggleRequested -= OnWidgetToggleRequested;
        _tray.RegistrationFailed -= OnTrayRegistrationFailed;
        _telemetryPump.Tick -= OnWidgetTick;
        _telemetryPump.Failed -= OnTelemetryFailure;
        _telemetryCoordinator.SourceUpdated -= OnSourceUpdated;
        SystemEvents.SessionSwitch -= OnSessionSwitch;
        SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        SystemEvents.TimeChanged -= OnTimeChangedForAccount;
        NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
        NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
        // The filter is disposed after the network events are unsubscribed, so no late network
        // signal reaches it.
        _networkWake.Dispose();
        // Disposal of the optional resume source is wrapped so a throwing `Dispose` doesn't stop
        // the remaining unsubscriptions.
        try { _powerResume?.Dispose(); }
        catch (Exception error) { ReportCleanup(error); }
        ViewModel.PromotionRequested -= OnPromotionRequested;
        ViewModel.UltraBoostNoticeRaised -= OnUltraBoostNoticeRaised;
        ViewModel.UltraBoostNoticeCleared -= OnUltraBoostNoticeCleared;
        ViewModel.UltraBoostFailuresObserved -= OnUltraBoostFailuresObserved;
        ViewModel.GpuFailuresObserved -= OnGpuFailuresObserved;
        Loc.Instance.LanguageChanged -= OnLocLanguageChanged;
    }
    /// <summary>
    /// A drain fault is reported, and the `finally` still disposes all three samplers in order.
    /// `DisposeOneAsync` isolates each one, so one failure does not skip the others.
    /// </summary>
    private async Task DisposeSamplersAfterDrainAsync(Task drain) {
        try {
            await drain.ConfigureAwait(false);
        } catch (Exception error) {
            ReportCleanup(error);
        } finally {
            await DisposeOneAsync(_systemTelemetrySampler).ConfigureAwait(false);
            await DisposeOneAsync(_gpuClockSampler).ConfigureAwait(false);
            await DisposeOneAsync(_networkCountersSampler).ConfigureAwait(false);
        }
    }
    private async Task CleanupOtherResourcesAsync() {
        TryCleanup(() => {
            // The field is cleared outside `TryCleanup`, so it is null even when `Dispose` throws.
            _foregroundHook?.Dispose();
        });
        _foregroundHook = null;
        TryCleanup(_gpuProcessUsageSampler.Dispose);
        TryCleanup(_speedTestClient.Dispose);
        TryCleanup(() => ((_aiChatClient as IDisposable))?.Dispose());
        // After the synchronous disposals, hidden-game detection and the browser bridge are
        // disposed concurrently and awaited together.
        var hiddenDetection = ObserveCleanupAsync(
            () => _hiddenGameDetection.DisposeAsync().AsTask());
        var browserBridge = DisposeOneAsync(_browserMemoryBridge);
        await Task.WhenAll(hiddenDetection, browserBridge)
            .ConfigureAwait(true);
    }
    /// <summary>
    /// Prefers asynchronous disposal when a resource offers both kinds; a resource with neither is
    /// left alone.
    /// </summary>
    private static async Task DisposeOneAsync(object resource) {
        await ObserveCleanupAsync(async () => {
            if (resource is IAsyncDisposable asyncDisposable) {
                await asyncDisposable.DisposeAsync().ConfigureAwait(false);
            } else if (resource is IDisposable disposable) {
                disposable.Dispose();
            }
        }).ConfigureAwait(false);
    }
    /// <summary>
    /// 종료 정리는 한 자원의 실패가 다른 자원 해제나 프로세스 종료를 막아서는 안 된다.
    /// 서비스가 이미 내려간 채 IPC 해제가 실패할 수 있으므로, 예외를 삼키고 다음 정리로 진행한다.
    /// </summary>
    private static async Task ObserveCleanupAsync(Func<Task> cleanup) {
        try {
            await cleanup().ConfigureAwait(false);
        } catch (Exception error) {
            ReportCleanup(error);
        }
    }
    /// <summary>
    /// Synchronous counterpart of `ObserveCleanupAsync`: the exception goes to `ReportCleanup` and
    /// the caller continues.
    /// </summary>
    private static void TryCleanup(Action cleanup) {
        try {
            cleanup();
        } catch (Exception error) {
            ReportCleanup(error);
        }
    }
    private static void ReportCleanup(Exception error) {}
    /// <summary>
    /// Wraps a fire-and-forget task so its exception is caught instead of surfacing as unobserved.
    /// </summary>
    private static void ObserveLate(Task task) => _ = ObserveCleanupAsync(() => task);
    private void OnMinimizeClick(object? sender, RoutedEventArgs e) => MinimizeWindow();
    private void OnMaximizeClick(object sender, RoutedEventArgs e) {
        if (WindowState == WindowState.Maximized)
            SystemCommands.RestoreWindow(this);
        else
            SystemCommands.MaximizeWindow(this);
    }
    /// <summary>
    /// Goes through the normal close path, which `OnClosing` turns into a hide to the tray.
    /// </summary>
    private void OnCloseClick(object? sender, RoutedEventArgs e) => SystemCommands.CloseWindow(this);
    private void OnWindowStateChanged(object? sender, EventArgs e) {
        // A minimize from the title bar or taskbar is redirected through `MinimizeWindow`. When
        // `MinimizeWindow` or `HideToTray` sets the state themselves, their flags let it pass, so
        // the redirect does not recurse.
        if (WindowState == WindowState.Minimized && !_trayTransition && !_minimizeTransition) {
            MinimizeWindow();
            return;
        }
        if (WindowState != WindowState.Minimized) {
            // Only non-minimized states are remembered, as the restore target for `ShowFromTray`
            // and `MinimizeWindow`.
            _lastVisibleWindowState = WindowState;
        }
        UpdateMonitoring();
    }
    private void OnTrayShowRequested(object? sender, EventArgs e) => ShowFromTray();
    private async void OnTrayExitRequested(object? sender, EventArgs e) => await ExitCompletelyAsync();
    private void OnWidgetToggleRequested(object? sender, EventArgs e) {
        // The tray toggle is ignored while updates block the product.
        if (AppUpdate.ProductAllowed) {
            ViewModel.WidgetSettings.SetEnabled(!ViewModel.WidgetSettings.Enabled);
        }
    }
    private void OnTrayRegistrationFailed(object? sender, EventArgs e) {
        // A late tray registration failure leaves no icon to restore the window from, so the
        // window is brought back into view.
        _trayFailed = true;
        UpdateRuntimeError();
        ShowFromTray();
    }
    private void OnWidgetErrorChanged(object? sender, EventArgs e) => UpdateRuntimeError();
    /// <summary>
    /// A tray failure takes precedence over the widget error. A non-empty error replaces the status
    /// text. When the error clears, the status is emptied only if it still shows the previous
    /// error. For example, status "Saved" with no previous error stays "Saved".
    /// </summary>
    private void UpdateRuntimeError() {
        var previous = ViewModel.WidgetSettings.RuntimeErrorText;
        ViewModel.WidgetSettings.RuntimeErrorText = _trayFailed
            ? Loc.Instance["Widget.TrayFailed"] : _widgetController.ErrorText;
        if (ViewModel.WidgetSettings.RuntimeErrorText.Length > 0) {
            ViewModel.StatusText = ViewModel.WidgetSettings.RuntimeErrorText;
        } else if (ViewModel.StatusText == previous) {
            ViewModel.StatusText = string.Empty;
        }
    }
    private void OnWidgetVisibilityChanged(object? sender, EventArgs e) {
        UpdateWidgetDemand();
        PublishWidget(Environment.TickCount64, true);
    }
    private void OnWidgetSettingsChanged(object? sender, EventArgs e) {
        // A settings change resets service failure counts, so newly chosen metrics are retried.
        _telemetryBackend.ResetServiceFailures();
        UpdateWidgetDemand();
        PublishWidget(Environment.TickCount64, true);
    }
    private void OnMemoryPropertyChanged(object? sender, PropertyChangedEventArgs e) {
        if (e.PropertyName == nameof(MemoryPanelViewModel.IsCardVisible)) UpdateMonitoring();
    }
    private void UpdateWidgetDemand() {
        if (_exitInProgress) {
            return;
        }
        // Publication is enabled only when the widget is visible, the session is available and at
        // least one metric is selected.
        var settings = ViewModel.WidgetSettings.Settings;
        _tray.WidgetEnabled = settings.Enabled;
        _telemetryCoordinator.UpdateDemand(TelemetryConsumer.Widget,
            TelemetryDemandPolicy.ForWidget(settings, _widgetController.IsVisible, SessionAvailable));
        _telemetryPump.SetWidgetPublicationEnabled(
            _widgetController.IsVisible && SessionAvailable &&
            settings.Metrics != WidgetMetric.None);
    }
    /// <summary>
    /// Each reading is stored with the current tick count, which `PublishWidget` later uses as its
    /// time base.
    /// </summary>
    private void OnSourceUpdated(SourceReading reading) =>
        _telemetryState.Accept(reading, Environment.TickCount64);
    private void OnWidgetTick(long now) => PublishWidget(now, false);
    private void PublishWidget(long now, bool immediate) {
        if (_exitInProgress || !_widgetController.IsVisible || !SessionAvailable) {
            return;
        }
        // The context is refreshed before the refresh policy decides whether this tick publishes.
        ViewModel.UpdateWidgetContext();
        if (!_widgetRefresh.ShouldPublish(now, immediate)) {
            return;
        }
        // The GPU name comes from the captured snapshot and is empty when no GPU reading exists.
        ViewModel.Widget.GpuName = _telemetryState.Capture(now).Gpu?.ModelName ?? string.Empty;
        ViewModel.Widget.Refresh(_telemetryState, ViewModel.WidgetSettings.Settings, now);
    }
    private void OnTelemetryFailure(Exception error) {
        _feedbackReporter?.Queue(
            FeedbackEventCode.UiOperationError,
            FeedbackComponent.Telemetry);
        ReportCleanup(error);
    }
    private void OnUltraBoostFailuresObserved(
        object? sender, UltraBoostFailureReport report) {
        // Queues one scoped feedback entry per diagnostic code; an empty report queues nothing.
        foreach (var diagnostic in report.Codes) {
            _feedbackReporter?.QueueScoped(
                report.Scope, FeedbackEventCode.NativeError,
                FeedbackComponent.Service, diagnostic);
        }
    }

    private void OnGpuFailuresObserved(object? sender, GpuFailureReport report) {
        foreach (var diagnostic in report.Codes) {
            _feedbackReporter?.QueueScoped(
                report.Scope, FeedbackEventCode.NativeError,
                FeedbackComponent.Service, diagnostic);
        }
    }

    private void OnIpcDiagnosticFault(ErrorCode? code) {
        _feedbackReporter?.Queue(
            code is ErrorCode.Unsupported or ErrorCode.Unauthenticated
                ? FeedbackEventCode.NativeError
                : FeedbackEventCode.IpcError,
            FeedbackComponent.Service,
            FeedbackDiagnosticCodes.FromIpc(code));
    }
}
