/*
 * Turns the telemetry coordinator's state into bindable settings properties: the Enabled switch
 * passes through to the coordinator, and StatusText and ErrorText pick one localized status key in
 * a fixed order of precedence. The coordinator's Changed event and the language's LanguageChanged
 * event both refresh all three properties, until StopAsync detaches them and disposes the
 * coordinator.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.GameTelemetry;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.ViewModels;

/// <summary>Opt-in and service status for game telemetry.</summary>
public sealed class GameTelemetryViewModel : ObservableObject
{
    public GameTelemetryCoordinator Coordinator { get; }

    public bool Enabled
    {
        get => Coordinator.Enabled;
        // Setting the same value is ignored unless a restored preference is still pending;
        // otherwise the coordinator raises Changed.
        set => Coordinator.SetEnabled(value);
    }

    /// <summary>
    /// For a guest owner, AuthRequired, Unavailable and RetryExhausted are hidden as None; an
    /// account owner sees the service failure unchanged.
    /// </summary>
    private GameTelemetryFailure VisibleFailure => Coordinator.Guest &&
        Coordinator.State.Failure is GameTelemetryFailure.AuthRequired
            or GameTelemetryFailure.Unavailable
            or GameTelemetryFailure.RetryExhausted
        ? GameTelemetryFailure.None
        : Coordinator.State.Failure;

    public string ErrorText
    {
        get
        {
            // Precedence is local failure, then visible service failure, then guest storage; an
            // empty code yields empty text.
            var code = Coordinator.LocalFailure.Length > 0
                ? Coordinator.LocalFailure
                : VisibleFailure != GameTelemetryFailure.None
                    ? VisibleFailure.ToString()
                    : Coordinator.GuestStorageFailed
                        ? nameof(GameTelemetryFailure.Storage)
                    : string.Empty;
            return code.Length > 0 ? Loc.Instance["GameTelemetry.Status." + code] : string.Empty;
        }
    }

    public string StatusText
    {
        get
        {
            var state = Coordinator.State;
            // The first matching case wins, so a ready enabled account with 2 pending sessions
            // that is also collecting shows Pending.
            var status = Coordinator.LocalFailure.Length > 0
                ? Coordinator.LocalFailure
                : !Coordinator.Ready
                    ? nameof(GameTelemetryCollectionStatus.Starting)
                    : !Enabled
                        ? nameof(GameTelemetryCollectionStatus.Off)
                        : Coordinator.Restoring
                            ? "Restoring"
                        : Coordinator.GuestStorageFailed
                            ? nameof(GameTelemetryFailure.Storage)
                        : Coordinator.GuestUnavailable
                            ? nameof(GameTelemetryCollectionStatus.Unavailable)
                            : VisibleFailure != GameTelemetryFailure.None
                                ? VisibleFailure.ToString()
                        : state.PendingSessions > 0
                            ? nameof(GameTelemetryCollectionStatus.Pending)
                            : state.Collecting
                                ? nameof(GameTelemetryCollectionStatus.Collecting)
                                : nameof(GameTelemetryCollectionStatus.Ready);
            return Loc.Instance["GameTelemetry.Status." + status];
        }
    }

    public GameTelemetryViewModel(GameTelemetryCoordinator coordinator)
    {
        Coordinator = coordinator;
        coordinator.Changed += OnChanged;
        Loc.Instance.LanguageChanged += OnChanged;
    }

    private void OnChanged(object? sender, EventArgs args)
    {
        OnPropertyChanged(nameof(Enabled));
        OnPropertyChanged(nameof(StatusText));
        OnPropertyChanged(nameof(ErrorText));
    }

    /// <summary>
    /// The handlers are detached before disposal, which cancels the loop and revokes the identity
    /// within a bounded wait.
    /// </summary>
    public Task StopAsync()
    {
        Coordinator.Changed -= OnChanged;
        Loc.Instance.LanguageChanged -= OnChanged;
        return Coordinator.DisposeAsync().AsTask();
    }
}
