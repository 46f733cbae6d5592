/*
 * Tracks app-update state for the UI from status snapshots received over a connection, and decides
 * whether the update prompt is open and which actions are enabled. BeginConnection starts a new
 * generation. Accept filters snapshots by generation and revision, stores them and recomputes the
 * prompt. Failed marks the service unreachable. Every mutator ends in Refresh, so all derived
 * properties re-read Status together.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

public sealed class AppUpdateViewModel : ObservableObject
{
    /// <summary>
    /// Stays false until the current connection delivers its first snapshot, so that snapshot is
    /// accepted even if its Revision is lower than the previous connection's.
    /// </summary>
    private bool _hasConnectionRevision;
    public string CurrentVersion { get; set; } = "—";
    public AppUpdateStatus Status { get; private set; } = new();
    public long ConnectionGeneration { get; private set; }
    /// <summary>
    /// Call before each new connection; Accept then ignores snapshots tagged with an earlier
    /// generation.
    /// </summary>
    public long BeginConnection()
    {
        _hasConnectionRevision = false;
        return ++ConnectionGeneration;
    }
    public bool StartupResolved { get; private set; } public bool IsOpen { get; private set; }
    public bool IsBusy { get; private set; } public bool Unavailable { get; private set; }
    public bool Required => Status.Required;
    public bool RecoveryBlocked => Status.Error == AppUpdateError.RecoveryRequired;
    public bool ProductAllowed => StartupResolved && !Required && !RecoveryBlocked;
    public bool CanDismiss => StartupResolved && !Required && !RecoveryBlocked;
    public bool RestartRequired => Status.RestartRequired || Status.Phase == AppUpdatePhase.RestartRequired;
    public bool HasUpdate => Status.UpdateAvailable || Required || RestartRequired || RecoveryBlocked;
    public bool HasNewVersion => Status.UpdateAvailable && !RestartRequired && Status.Phase != AppUpdatePhase.Completed;
    /// <summary>
    /// Unavailable overrides the phase check so a retry stays possible after Failed.
    /// </summary>
    public bool CanCheck => StartupResolved && !IsBusy && (Unavailable || Status.Phase is not (AppUpdatePhase.Checking or AppUpdatePhase.Downloading or AppUpdatePhase.PreparingInstall or AppUpdatePhase.Installing or AppUpdatePhase.RollingBack));
    public bool CanUpdateNow => HasNewVersion && CanInstall && !Unavailable && !RecoveryBlocked;
    public bool CloseForInstall => Status.Phase is AppUpdatePhase.PreparingInstall or AppUpdatePhase.Installing;
    /// <summary>
    /// Stricter than CanCheck: it is also blocked while verifying or when a restart is pending,
    /// unless the service is unavailable or recovery is required.
    /// </summary>
    public bool CanInstall => StartupResolved && !IsBusy && (Unavailable || RecoveryBlocked ||
        (!RestartRequired && Status.Phase is not (AppUpdatePhase.Checking or AppUpdatePhase.Downloading or AppUpdatePhase.Verifying or AppUpdatePhase.PreparingInstall or AppUpdatePhase.Installing or AppUpdatePhase.RollingBack)));
    /// <summary>
    /// Returns zero while the total is unknown; for example, 50 of 200 bytes gives 25.
    /// </summary>
    public double Progress => Status.TotalBytes == 0 ? 0 :
        Math.Clamp(100.0 * Status.DownloadedBytes / Status.TotalBytes, 0, 100);
    public bool Indeterminate => Status.TotalBytes == 0 && Status.Phase == AppUpdatePhase.Downloading;
    public string Title => Loc.Instance[RecoveryBlocked ? "Update.Recovery" : Required ? "Update.Required" : "Update.Available"];
    public string Versions => string.Format(CultureInfo.CurrentCulture, Loc.Instance["Update.Versions"],
        string.IsNullOrEmpty(Status.CurrentVersion) ? CurrentVersion : Status.CurrentVersion,
        string.IsNullOrEmpty(Status.LatestVersion) ? "—" : Status.LatestVersion);
    /// <summary>
    /// Phase keys are built from the enum name, so each AppUpdatePhase member needs a matching
    /// Update.Phase string.
    /// </summary>
    public string PhaseText => Loc.Instance[!StartupResolved ? "Update.Loading" : RestartRequired ? "Update.Phase.RestartRequired" : Unavailable ? "Update.Unavailable" : "Update.Phase." + Status.Phase];
    public string ActionText => Loc.Instance[Unavailable || Status.Error != AppUpdateError.None ? "Update.Retry" : "Update.Install"];
    public string ErrorText => Status.Error == AppUpdateError.None ? string.Empty : Loc.Instance["Update.Error." + Status.Error];
    public string CurrentVersionText => string.Format(CultureInfo.CurrentCulture, Loc.Instance["Update.CurrentVersion"], CurrentVersion);
    public string AvailableVersionText => string.Format(CultureInfo.CurrentCulture, Loc.Instance["Update.NewVersion"], string.IsNullOrEmpty(Status.LatestVersion) ? "—" : Status.LatestVersion);
    public string SettingsNavigationLabel => Loc.Instance[HasNewVersion ? "Update.SettingsNotification" : "Nav.Settings"];
    /// <summary>
    /// Shows the not-checked text only once startup is resolved, the service is reachable, no
    /// restart is pending, the phase is Idle and no check time is recorded.
    /// </summary>
    public string SettingsStatusText => !StartupResolved || Unavailable || RestartRequired || Status.Phase != AppUpdatePhase.Idle || Status.LastCheckedAtUnixMs > 0 ? PhaseText : Loc.Instance["Update.NotChecked"];
    /// <summary>
    /// A null generation skips the stale-connection check.
    /// </summary>
    public void Accept(AppUpdateStatus status, long now, long? generation = null)
    {
        // An ownerless or stale connection must not poison the whole update state.
        if (generation is { } value && value != ConnectionGeneration)
        {
            return;
        }
        // A foreground response and a push can race. Never let an older
        // snapshot overwrite newer install progress or replay a prompt.
        if (_hasConnectionRevision && status.Revision < Status.Revision)
        {
            return;
        }
        _hasConnectionRevision = true;
        bool first = !StartupResolved;
        // Capture before assignment so a force-capable snapshot can replace an
        // ordinary update without being replayed. Recovery therefore has the
        // same always-open behavior as a forced update.
        bool wasUpdate = HasUpdate;
        bool wasForceBackground = Status.ForceBackgroundInstall;
        Status = status.Clone();
        StartupResolved = true;
        Unavailable = false;
        // Required and recovery states always open the prompt. Otherwise it opens only on the
        // first snapshot, when an update newly appears, or when force-background install newly
        // turns on, and then only if ShouldPromptOnOpen agrees.
        if (Required || RecoveryBlocked || ((first || !wasUpdate || (!wasForceBackground && Status.ForceBackgroundInstall)) && ShouldPromptOnOpen(now)))
        {
            IsOpen = true;
        }
        if (!HasUpdate && !Unavailable)
        {
            // Clear a stale reminder from another window when this authority
            // proves there is nothing to install.
            IsOpen = false;
        }
        Refresh();
    }
    /// <summary>
    /// Ordinary updates prompt only after 30 days (2,592,000,000 ms) since first detection; the now
    /// check stops a clock set backwards from passing early.
    /// </summary>
    public bool ShouldPromptOnOpen(long now) =>
        HasUpdate && (Required || RecoveryBlocked || RestartRequired || Status.ForceBackgroundInstall ||
        (Status.FirstDetectedAtUnixMs > 0 && now >= Status.FirstDetectedAtUnixMs &&
         now - Status.FirstDetectedAtUnixMs >= (long)TimeSpan.FromDays(30).TotalMilliseconds));
    /// <summary>
    /// True when no check is recorded or the last check is at least 15 minutes (900,000 ms) old.
    /// </summary>
    public bool NeedsCheck(long now) => Status.LastCheckedAtUnixMs <= 0 ||
        now - Status.LastCheckedAtUnixMs >= (long)TimeSpan.FromMinutes(15).TotalMilliseconds;
    public void Opened(long now) { if (ShouldPromptOnOpen(now)) IsOpen = true; Refresh(); }
    public void Show() { IsOpen = true; Refresh(); }
    /// <summary>
    /// Ignored while dismissal is not allowed, so required and recovery prompts stay open.
    /// </summary>
    public void Dismiss() { if (CanDismiss) IsOpen = false; Refresh(); }
    public void Failed() { StartupResolved = true; Unavailable = true; Refresh(); }
    public void SetBusy(bool value) { IsBusy = value; Refresh(); }
    /// <summary>
    /// An empty property name tells listeners that every property may have changed.
    /// </summary>
    public void Refresh() => OnPropertyChanged(string.Empty);
}
