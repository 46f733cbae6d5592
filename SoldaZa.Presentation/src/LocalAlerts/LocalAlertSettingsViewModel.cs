/*
 * Backs the local-alert settings screen with a LocalAlertCoordinator that is supplied later
 * through Attach. Until then, getters return built-in defaults, setters do nothing and every
 * command's guard is false. Each setter sends its change through the coordinator's
 * UpdatePreferences and then calls Refresh. The coordinator's Changed event and
 * RefreshLocalization call the same Refresh. Refresh raises change notification for every property
 * at once and re-evaluates the can-execute state of all three commands.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.LocalAlerts;

public sealed class LocalAlertSettingsViewModel : ObservableObject
{
    private LocalAlertCoordinator? _coordinator;
    private string _sampleStatusKey = string.Empty;

    public LocalAlertSettingsViewModel()
    {
        // Index i holds hour i, so "09:00" sits at index 9 and the index matches the 0–23 range
        // that the hour setters clamp to.
        HourOptions = Enumerable.Range(0, 24).Select(hour => $"{hour:00}:00").ToArray();
        SendSampleCommand = new RelayCommand(SendSample, () => CanSendSample);
        ResetStoreCommand = new RelayCommand(() => _coordinator?.ResetStore(), () => CanResetStore);
        ClearMutedDisplaysCommand = new RelayCommand(() => _coordinator?.ClearMutedDisplays(),
            () => HasMutedDisplays);
    }

    public IReadOnlyList<string> HourOptions { get; }
    public IRelayCommand SendSampleCommand { get; }
    public IRelayCommand ResetStoreCommand { get; }
    public IRelayCommand ClearMutedDisplaysCommand { get; }
    /// <summary>
    /// Is false while no coordinator is attached, which also keeps CanSendSample false.
    /// </summary>
    public bool IsAvailable => _coordinator?.IsOwner == true;

    /// <summary>
    /// The fallbacks used when no coordinator is attached match the initial values in
    /// LocalAlertPreferences: true for the four toggles, false for quiet hours, and 23 and 9 for
    /// the hours.
    /// </summary>
    public bool Enabled
    {
        get => Preferences?.Enabled ?? true;
        set => Change(p => p.Enabled = value);
    }

    public bool Updates
    {
        get => Preferences?.Updates ?? true;
        set => Change(p => p.Updates = value);
    }

    public bool Display
    {
        get => Preferences?.Display ?? true;
        set => Change(p => p.Display = value);
    }

    public bool Membership
    {
        get => Preferences?.Membership ?? true;
        set => Change(p => p.Membership = value);
    }

    public bool QuietHoursEnabled
    {
        get => Preferences?.QuietHoursEnabled ?? false;
        set => Change(p => p.QuietHoursEnabled = value);
    }

    public int QuietStartHour
    {
        get => Preferences?.QuietStartHour ?? 23;
        // Clamps before storing, so 24 becomes 23 and -1 becomes 0, which keeps the value inside
        // the range that the document's IsValid accepts on load.
        set => Change(p => p.QuietStartHour = System.Math.Clamp(value, 0, 23));
    }

    public int QuietEndHour
    {
        get => Preferences?.QuietEndHour ?? 9;
        set => Change(p => p.QuietEndHour = System.Math.Clamp(value, 0, 23));
    }

    public bool CanSendSample => IsAvailable && Enabled && _coordinator?.IsFaulted != true;
    /// <summary>
    /// Stores a resource key rather than text, so a later Refresh re-translates the status after a
    /// language change.
    /// </summary>
    public string SampleStatusText => _sampleStatusKey.Length == 0 ? string.Empty : Loc.Instance[_sampleStatusKey];
    public bool HasMutedDisplays => (_coordinator?.MutedDisplayCount ?? 0) > 0;
    public string MutedDisplaysText => Loc.Instance.Format("Settings.LocalAlerts.MutedDisplays",
        _coordinator?.MutedDisplayCount ?? 0);
    /// <summary>
    /// Is false with no coordinator, because a null value matches none of the property patterns.
    /// </summary>
    public bool HasStoreError => _coordinator is { IsOwner: false } or { IsFaulted: true }
        or { StoreStatus: not LocalAlertStoreStatus.Ok };
    public bool CanResetStore => _coordinator?.IsOwner == true &&
                                 (_coordinator.IsFaulted || _coordinator.StoreStatus != LocalAlertStoreStatus.Ok);

    /// <summary>
    /// Arms are tried in order: not-owner wins over any store status, and Corrupt and WriteFailed
    /// win over a plain fault.
    /// </summary>
    public string StoreErrorText => _coordinator switch
    {
        null => string.Empty,
        { IsOwner: false } => Loc.Instance["Settings.LocalAlerts.NotOwner"],
        { StoreStatus: LocalAlertStoreStatus.Corrupt } current => Loc.Instance.Format(
            "Settings.LocalAlerts.StoreCorrupt", current.StoreReason),
        { StoreStatus: LocalAlertStoreStatus.WriteFailed } => Loc.Instance["Settings.LocalAlerts.StoreWriteFailed"],
        { IsFaulted: true } => Loc.Instance["Settings.LocalAlerts.Faulted"],
        _ => string.Empty,
    };

    private LocalAlertPreferences? Preferences => _coordinator?.Preferences;

    public void Attach(LocalAlertCoordinator coordinator)
    {
        // Unsubscribes the previous coordinator so it no longer refreshes this view model;
        // attaching the same instance again still leaves a single subscription.
        if (_coordinator != null) _coordinator.Changed -= OnCoordinatorChanged;
        _coordinator = coordinator;
        coordinator.Changed += OnCoordinatorChanged;
        Refresh();
    }

    public void RefreshLocalization() => Refresh();
    private void OnCoordinatorChanged(object? sender, System.EventArgs e) => Refresh();

    private void Change(System.Action<LocalAlertPreferences> change)
    {
        if (_coordinator == null) return;
        _coordinator.UpdatePreferences(change);
        Refresh();
    }

    private void SendSample()
    {
        if (_coordinator == null) return;
        // A true result from RequestSample shows the queued message and false shows the throttled
        // one; only SampleStatusText is notified here, not the commands.
        _sampleStatusKey = _coordinator.RequestSample()
            ? "Settings.LocalAlerts.SampleQueued"
            : "Settings.LocalAlerts.SampleThrottled";
        OnPropertyChanged(nameof(SampleStatusText));
    }

    private void Refresh()
    {
        // An empty property name tells INotifyPropertyChanged listeners that every property may
        // have changed.
        OnPropertyChanged(string.Empty);
        SendSampleCommand.NotifyCanExecuteChanged();
        ResetStoreCommand.NotifyCanExecuteChanged();
        ClearMutedDisplaysCommand.NotifyCanExecuteChanged();
    }
}
