/*
 * Holds the main view model's observable selections and status text, and feeds the overlay widget
 * from boost and game-detection state. UpdateWidgetContext chooses the current game, passes it to
 * the widget and desktop telemetry, and condenses several boost flags into one widget state and
 * detail line. It returns whether the tracked game changed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Tweaks;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Widget;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel : ObservableObject
{
    [ObservableProperty] private string _startupLaunchError = string.Empty;
    [ObservableProperty] private string _statusText = Loc.Instance["App.Starting"];

    [ObservableProperty] private PriorityClass _selectedPriority = PriorityClass.Normal;

    [ObservableProperty] private IoPriority _selectedIoPriority = IoPriority.Normal;

    [ObservableProperty] private MemoryPriority _selectedMemoryPriority = MemoryPriority.Normal;

    [ObservableProperty] private GpuPriority _selectedGpuPriority = GpuPriority.Normal;

    [ObservableProperty] private PriorityClass _selectedBoostPriority = PriorityClass.High;

    [ObservableProperty] private string _activePowerProfileText = Loc.Instance["Tweaks.Power.NoProfileLoaded"];
    [ObservableProperty] private string _activeEffectsSummary = Loc.Instance["Tweaks.Effects.NoneLoaded"];

    [ObservableProperty] private LicenseStatus _licenseStatus = LicenseStatus.Empty;

    public bool UpdateWidgetContext()
    {
        Widget.CpuName = Hardware.Cpu.ModelName;
        // The running boost session's game takes precedence over the detector's current selection.
        var game = _boostEngine.SessionGame ?? _gameDetector.Selection;
        var next = game == null ? null : new ProcessRef { Pid = game.Pid, ProcessStartTime = game.StartTime };
        // A null-to-null transition counts as unchanged, so repeated calls without a game return
        // false.
        var changed = !Equals(_widgetGame, next);
        _widgetGame = next;
        _desktopTelemetry?.SetGame(next);
        Widget.GameName = game?.Name ?? string.Empty;
        var runningState = BoostWidgetStatePolicy.For(_boostEngine);
        var hasRecovery = _basicBoostSession.RecoveryPending || _pendingBoostReverts.Count > 0;
        // Checks run in priority order: pending recovery gives Error, then in-flight pro reverts
        // give Unknown. Next, basic boost decides when realtime boost is unavailable or the engine
        // reports Off or Unknown. Otherwise the engine's own state is used. For example, with
        // basic boost enabled, realtime allowed and the engine Off, the basic-session policy
        // decides.
        var state = hasRecovery ? BoostWidgetState.Error
            : _proBoostRevertsInFlight > 0 ? BoostWidgetState.Unknown
            : _basicBoostEnabled && (!CanUseRealtimeBoost || runningState is BoostWidgetState.Off or BoostWidgetState.Unknown)
            ? BoostWidgetStatePolicy.For(_basicBoostSession, _basicBoostEnabled, game != null)
            : runningState;
        Widget.BoostState = state;
        // The first matching condition wins, so an entitlement latch hides a capacity latch.
        Widget.BoostDetail = hasRecovery || _proBoostRevertsInFlight > 0
            ? Loc.Instance["Widget.Boost.RestorePending"]
            : _boostEngine.IsEntitlementLatched ? Loc.Instance["Widget.Boost.AuthorizationBlocked"]
            : _boostEngine.IsCapacityLatched ? Loc.Instance["Status.BoostCapacityFull"]
            : _boostEngine.HasFailedGameActions ? Loc.Instance["Widget.Boost.ActionFailed"] : string.Empty;
        return changed;
    }

    /// <summary>
    /// Stays null until InitializeWidgetPresentation runs.
    /// </summary>
    public WidgetSettingsViewModel? WidgetSettings { get; private set; }
    public WidgetViewModel Widget { get; } = new();

    private void InitializeWidgetPresentation() =>
        WidgetSettings = new WidgetSettingsViewModel(_uiSettingsStore);
}
