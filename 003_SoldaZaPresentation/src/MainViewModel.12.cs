using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Controls;
using SoldaZa.Presentation.Models;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Shell;
using SoldaZa.Presentation.Tweaks;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Hardware;
using SoldaZa.Presentation.Widget;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel : ObservableObject
{
    [ObservableProperty] private string _startupLaunchError = string.Empty;
    [ObservableProperty] private string _statusText = Loc.Instance["App.Starting"];
    [ObservableProperty] private bool _isBusy;

    /// <summary>
    /// The toolbar backup command depends on IsBusy for CanExecute, so it must be re-evaluated on
    /// every change.
    /// </summary>
    partial void OnIsBusyChanged(bool value) => BackupToolbarCommand.NotifyCanExecuteChanged();
    [ObservableProperty] private ProcessRow? _selectedProcess;

    partial void OnSelectedProcessChanged(ProcessRow? value)
        => TerminateCommand.NotifyCanExecuteChanged();

    [ObservableProperty] private PriorityClass _selectedPriority = PriorityClass.Normal;

    partial void OnSelectedPriorityChanged(PriorityClass value)
        => SetPriorityCommand.NotifyCanExecuteChanged();

    [ObservableProperty] private IoPriority _selectedIoPriority = IoPriority.Normal;

    partial void OnSelectedIoPriorityChanged(IoPriority value)
        => SetIoPriorityCommand.NotifyCanExecuteChanged();

    [ObservableProperty] private MemoryPriority _selectedMemoryPriority = MemoryPriority.Normal;

    partial void OnSelectedMemoryPriorityChanged(MemoryPriority value)
        => SetMemoryPriorityCommand.NotifyCanExecuteChanged();

    [ObservableProperty] private GpuPriority _selectedGpuPriority = GpuPriority.Normal;

    partial void OnSelectedGpuPriorityChanged(GpuPriority value)
        => SetGpuPriorityCommand.NotifyCanExecuteChanged();

    [ObservableProperty] private bool _isEfficiencyModeRequested;

    partial void OnIsEfficiencyModeRequestedChanged(bool value)
        => SetEfficiencyCommand.NotifyCanExecuteChanged();

    [ObservableProperty] private bool _isTerminateConfirmOpen;

    [ObservableProperty] private bool _isRestartConfirmOpen;
    [ObservableProperty] private bool _isRestartElevatedConfirmOpen;

    [ObservableProperty] private bool _isRemoveRulesConfirmOpen;

    [ObservableProperty] private BoostDuration _selectedBoostDuration = BoostDuration.Minutes30;

    [ObservableProperty] private PriorityClass _selectedBoostPriority = PriorityClass.High;

    [ObservableProperty] private bool _isPreventSleepRequested;

    partial void OnIsPreventSleepRequestedChanged(bool value)
        => SetPreventSleepCommand.NotifyCanExecuteChanged();

    [ObservableProperty] private bool _isPerformanceModeRequested;
    [ObservableProperty] private bool _isPerformanceModeConfirmOpen;
    [ObservableProperty] private bool _isPowerProfileConfirmOpen;

    /// <summary>
    /// Both the apply and request commands depend on a selected profile, so each must be notified
    /// when the selection changes.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ApplyPowerProfileCommand))]
    [NotifyCanExecuteChangedFor(nameof(RequestPowerProfileCommand))]
    private PowerSchemeRow? _selectedPowerProfile;

    [ObservableProperty] private string _activePowerProfileText = Loc.Instance["Tweaks.Power.NoProfileLoaded"];
    [ObservableProperty] private string _activeEffectsSummary = Loc.Instance["Tweaks.Effects.NoneLoaded"];

    [ObservableProperty] private GpuPreferenceMode _selectedGpuPreference = GpuPreferenceMode.Default;

    partial void OnSelectedGpuPreferenceChanged(GpuPreferenceMode value)
        => SetGpuPreferenceCommand.NotifyCanExecuteChanged();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReadGpuPreferenceText))]
    private GpuPreferenceMode? _readGpuPreference;

    [ObservableProperty] private bool _isExcludeFromAutoBalanceRequested;

    partial void OnIsExcludeFromAutoBalanceRequestedChanged(bool value)
    {
        AddExclusionCommand.NotifyCanExecuteChanged();
        RemoveExclusionCommand.NotifyCanExecuteChanged();
    }

    [ObservableProperty] private string _entitlementHex = string.Empty;

    /// <summary>
    /// Activation is enabled or disabled from the entered text, so the command re-checks on each
    /// edit.
    /// </summary>
    partial void OnEntitlementHexChanged(string value)
        => ActivateCommand.NotifyCanExecuteChanged();

    [ObservableProperty] private LicenseStatus _licenseStatus = NoLicense();

    [ObservableProperty] private string _openRouterApiKey = string.Empty;

    [ObservableProperty] private string _aiModel = AssistantChatService.DefaultModel;

    public bool UpdateWidgetContext()
    {
        Widget.CpuName = Hardware.Cpu.ModelName;
        // A running boost session's game takes precedence over the detector's current selection,
        // so the widget keeps showing the boosted game while a session is active.
        var game = _boostEngine.SessionGame ?? _gameDetector.Selection;
        var next = game == null ? null : new ProcessRef { Pid = game.Pid, ProcessStartTime = game.StartTime };
        // Returns true only when the game identity (pid plus start time) changes, so a reused pid
        // with a new start time still counts as a new game.
        var changed = !Equals(_widgetGame, next);
        _widgetGame = next;
        _desktopTelemetry?.SetGame(next);
        Widget.GameName = game?.Name ?? string.Empty;
        var runningState = BoostWidgetStatePolicy.For(_boostEngine);
        // Recovery is pending when the basic session has unrestored changes or any boost revert is
        // still queued; either one shows the widget as an error until it clears.
        var hasRecovery = _basicBoostSession.RecoveryPending || _pendingBoostReverts.Count > 0;
        // Order matters: pending recovery outranks in-flight reverts, which outrank the basic and
        // realtime states. Basic boost state is shown only when it is enabled and realtime boost
        // is unavailable or reports disabled or unknown.
        var state = hasRecovery ? BoostWidgetState.Error
            : _proBoostRevertsInFlight > 0 ? BoostWidgetState.Unknown
            : _basicBoostEnabled && (!CanUseRealtimeBoost || runningState is BoostWidgetState.Disabled or BoostWidgetState.Unknown)
            ? BoostWidgetStatePolicy.For(_basicBoostSession, _basicBoostEnabled, game != null)
            : runningState;
        Widget.BoostState = state;
        // The detail text follows the same precedence as the state: restore pending first, then
        // the entitlement latch, the capacity latch and failed game actions. An empty string means
        // nothing to report.
        Widget.BoostDetail = hasRecovery || _proBoostRevertsInFlight > 0
            ? Loc.Instance["Widget.Boost.RestorePending"]
            : _boostEngine.IsEntitlementLatched ? Loc.Instance["Widget.Boost.AuthorizationBlocked"]
            : _boostEngine.IsCapacityLatched ? Loc.Instance["Status.BoostCapacityFull"]
            : _boostEngine.HasFailedGameActions ? Loc.Instance["Widget.Boost.ActionFailed"] : string.Empty;
        return changed;
    }

    public WidgetSettingsViewModel? WidgetSettings { get; private set; }
    public WidgetViewModel Widget { get; } = new();

    /// <summary>
    /// Needs the UI settings store to be assigned before this runs; WidgetSettings stays null until
    /// then.
    /// </summary>
    private void InitializeWidgetPresentation() =>
        WidgetSettings = new WidgetSettingsViewModel(_uiSettingsStore);
}
