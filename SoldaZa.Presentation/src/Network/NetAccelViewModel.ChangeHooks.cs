/*
 * These hooks react to generated property changes: they re-raise dependent computed properties,
 * refresh command availability, or turn a user edit into a host call or command. When
 * _isSyncingState is set, a change counts as a state sync and only notifications run. When it is
 * clear, the change counts as a user edit and may execute commands. A toggle made while another is
 * in flight is queued, and the pending one is cancelled.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.IpcClient;

namespace SoldaZa.Presentation.Network;

public sealed partial class NetAccelViewModel : ObservableObject
{
    partial void OnWorkspaceTabChanged(int value) => UpdateCatalogVisibility(_catalogShellVisible);

    partial void OnSelectedRelayChanged(NetAccelRelayRow? value)
    {
        NotifyCatalogCommands();
        RetryRelaySetupCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(CanRetryRelaySetup));
    }

    partial void OnErrorTextChanged(string value) => OnPropertyChanged(nameof(HasError));

    partial void OnAuthorizationStateChanged(NetAccelAuthorizationState value) => RefreshWorkspace();

    partial void OnIsChangingEnabledChanged(bool value) => RefreshWorkspace();

    partial void OnIsEnabledChanged(bool value)
    {
        OnPropertyChanged(nameof(RequestedEnabled));
        ObservePreparation();
        if (!_isSyncingState)
        {
            // Only user toggles count as explicit intent; turning off also drops the established
            // intent.
            _intentGeneration++;
            _explicitIntent = true;
            ResetAutomaticRecovery();
            _stoppedPendingIntent = false;
            if (!value)
            {
                _establishedIntent = false;
            }
        }

        OnPropertyChanged(nameof(CatalogNotice));
        if (!_isSyncingState)
        {
            _host.SmartRouteIntentChanged(value);
        }

        // While a change is in progress, only the latest requested value is kept and the pending
        // operation is cancelled rather than starting a second one.
        if (!_isSyncingState && IsChangingEnabled)
        {
            _stateEpoch++;
            _queuedEnableIntent = value;
            _pendingEnableCancellation?.Cancel();
            return;
        }

        // While authorization is pending, the toggle is undone instead of applied.
        if (!_isSyncingState && IsAuthorizationPending)
        {
            RevertToggle(false);
            return;
        }

        if (_isSyncingState || !SetEnabledCommand.CanExecute(null))
        {
            return;
        }

        SetEnabledCommand.Execute(null);
        _host.RetryAccountConnectionForFeatureIntent();
    }

    partial void OnGameRunningChanged(bool value)
    {
        // Recovery starts only once the game has stopped, the user still wants the feature on, the
        // service is off, and no earlier recovery task is running.
        if (value || _accessReadReconciles || !KeepEstablishedIntent || !RequestedEnabled || ServiceEnabled
            || !GameEndRecoveryTask.IsCompleted)
        {
            return;
        }

        GameEndRecoveryTask = RecoverAfterGameAsync();
    }

    partial void OnChartGeometryChanged(NetAccelChartGeometry? value)
    {
        OnPropertyChanged(nameof(HasChartData));
        OnPropertyChanged(nameof(ChartMinText));
        OnPropertyChanged(nameof(ChartMaxText));
    }

    partial void OnDebugJournalChanged(bool value) => PushOptions();

    partial void OnCaptureRunningGameChanged(bool value)
    {
        OnPropertyChanged(nameof(IsDebugRelaxed));
        if (_isSyncingState)
        {
            return;
        }

        if (value && !_appliedCaptureRunningGame)
        {
            // Never optimistic: hold closed and require the confirmation dialog.
            RevertCapture();
            IsCaptureConfirmOpen = true;
            return;
        }

        // Reached when capture is turned off or already matches the applied setting.
        IsCaptureConfirmOpen = false;
        PushOptions();
    }

    partial void OnSelectedRelayOptionChanged(NetAccelRelayOption? value)
    {
        OnPropertyChanged(nameof(IsPinned));
        // IsPinned is re-raised even for syncs and null selections.
        if (_isSyncingState || value is null || !SetPinnedRelayCommand.CanExecute(null))
        {
            return;
        }

        SetPinnedRelayCommand.Execute(null);
    }

}
