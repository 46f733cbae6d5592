/*
 * Gathers everything the main window depends on into one immutable record. The core services,
 * telemetry samplers, the tray and the lifecycle callbacks come through the constructor, and the
 * remaining collaborators are set with object initializers.
 */
using SoldaZa.IpcClient;
using SoldaZa.App.Widget;
using SoldaZa.Presentation;
using SoldaZa.Presentation.LocalAlerts;
using SoldaZa.Presentation.Memory;
using SoldaZa.Presentation.Startup;
using SoldaZa.Presentation.Telemetry;
using SoldaZa.Presentation.Widget;
using System.Windows;

namespace SoldaZa.App;

internal sealed record MainWindowDependencies(
    SoldaZaPipeClient Client,
    UiSettingsStore Settings,
    ISystemTelemetrySampler Cpu,
    IGpuClockSampler Gpu,
    INetworkCountersSampler Network,
    IResponsivenessSampler Responsiveness,
    ITrayIconService Tray,
    Func<WidgetSettingsViewModel, WidgetViewModel, DesktopWidgetController> InitializeWidget,
    Action Shutdown)
{
    /// <summary>
    /// Defaults to the shared null provider, so callers without hardware data can leave it unset.
    /// </summary>
    public ISystemHardwareProvider Hardware { get; init; } = NullSystemHardwareProvider.Instance;
    public Func<CancellationToken, Task>? ClientShutdown { get; init; }
    /// <summary>
    /// Receives the pipe client, a time span and a cancellation token.
    /// </summary>
    public Func<SoldaZaPipeClient, TimeSpan, CancellationToken, Task>? AppUpdateConnect { get; init; }
    /// <summary>
    /// Given a window, returns where it should minimize to, or null.
    /// </summary>
    public Func<Window, MinimizeTarget?>? ChooseMinimizeTarget { get; init; }
    public IStartupRegistration StartupRegistration { get; init; }
    public IBrowserSetupService BrowserSetup { get; init; }
    public UiScaleInput? WorkArea { get; init; }
    public ILocalAlertStore LocalAlertStore { get; init; }
    public IDesktopAlertPresenter LocalAlertPresenter { get; init; }
    public Func<DesktopSafetySnapshot> DesktopSafety { get; init; }
    public TimeProvider LocalAlertTime { get; init; }
    public ILocalAlertOwnership LocalAlertOwnership { get; init; }
    public Func<Action, IDisposable> ForegroundHook { get; init; }
}
