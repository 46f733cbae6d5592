using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SoldaZa.Presentation.LocalAlerts;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel
{
    /// <summary>
    /// The probe step of <see cref="HiddenGameDetectionCoordinator"/>: the foreground window's
    /// process as a game observation. Stops when discovery is not allowed or a game is already
    /// bound; an unreadable foreground or a process not listed yet is retried.
    /// </summary>
    public async Task<HiddenGameProbe> ProbeHiddenGameAsync(CancellationToken cancellationToken)
    {
        if (!Monitor.CanDiscoverHiddenGame || _gameDetector.Selection is not null) return HiddenGameProbe.Stop;
        var foreground = _foregroundWindowProbe.Read();
        if (!foreground.HasProcess)
            return foreground.Kind == ForegroundKind.Unreadable ? HiddenGameProbe.Pending : HiddenGameProbe.Stop;
        var listed = await _client.ListProcessesAsync(cancellationToken).ConfigureAwait(false);
        if (listed.Processes.FirstOrDefault(process => process.Pid == foreground.Pid) is not { } found)
            return HiddenGameProbe.Pending;
        return HiddenGameProbe.Candidate(new GameObservation(found.Pid, found.StartTime, found.Name, found.ImagePath,
            foreground.CoversMonitor, null, null, _knownBoostGames.Matches(found.Name, found.ImagePath)));
    }

    /// <summary>
    /// The bind step: the detector holds the candidate as a pending binding while the monitor binds
    /// it in the service; afterwards the detector follows what the monitor reports.
    /// </summary>
    public async Task BindHiddenGameAsync(GameObservation observation, CancellationToken cancellationToken)
    {
        _pendingGameBinding = new SelectedGame(observation.Pid, observation.StartTime, observation.Name);
        if (_gameDetector.Synchronize(_pendingGameBinding)) ResetBoundGameDependents();
        try { await Monitor.BindDiscoveredGameAsync(observation, cancellationToken).ConfigureAwait(true); }
        finally
        {
            _pendingGameBinding = null;
            SynchronizeGameBinding();
        }
    }

    /// <summary>Tells the service this client leaves; bounded at 3 s, and a failure is ignored.</summary>
    public async Task ClientShutdownBestEffortAsync()
    {
        using var bound = new CancellationTokenSource(TimeSpan.FromSeconds(3));
        try { await _client.ClientShutdownAsync(bound.Token).ConfigureAwait(false); }
        catch (Exception error) when (error is not OutOfMemoryException) { }
    }

    /// <summary>Joins the window's alert coordinator with the update, subscription, display and settings facts.</summary>
    public void ConfigureLocalAlerts(LocalAlertCoordinator coordinator, AppUpdateViewModel update, Func<bool> windowVisible)
    {
        if (_localAlertUpdate is { } previous) previous.PropertyChanged -= OnLocalAlertUpdateChanged;
        LocalAlertCoordinator = coordinator;
        _localAlertUpdate = update;
        _localAlertWindowVisible = windowVisible;
        update.PropertyChanged += OnLocalAlertUpdateChanged;
        LocalAlerts.Attach(coordinator);
        coordinator.SetDisplays(Hardware.Displays);
        PublishLocalAlertUpdate();
        PublishLocalAlertSubscription();
        PublishLocalAlertDisplayWork();
    }

    /// <summary>The gate input of a local alert: the desktop as read, with the game, update, modal and assistant state of this view model.</summary>
    public AlertGateInput LocalAlertGate(DesktopSafetySnapshot desktop, bool foregroundWatched) => new(
        desktop, _localAlertGameActive, _localAlertUpdate is { } update && IsLocalAlertUpdateBusy(update),
        IsLocalAlertUpdateVisible, foregroundWatched)
    { AssistantConfirmOpen = _localAlertAssistantConfirm };
}
