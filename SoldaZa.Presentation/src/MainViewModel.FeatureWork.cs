/*
 * Runs the startup pass for features that need no command: a bounded attempt to restore boost
 * mode, then checks on the account, then restoring the saved smart route and advancing its
 * authorization under a 45-second deadline. The pass shares state with other members through
 * `_featureStartupLifetime`, `_startupRouteAttempt`, `_startupRouteSuperseded` and the restore and
 * authorization flags. Whatever the outcome, the finally block clears the running flag, schedules
 * maintenance and completes the caller's `TaskCompletionSource`.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Accounts;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Tweaks;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel : ObservableObject, IAssistantAppContext, IAssistantHost, ITweakHost, INetAccelHost, IMonitorHost, IAiChatHost
{
    private enum UltraRead
    {
        Answered,
        Unsupported,
        Failed,
    }

    /// <summary>Starts command-independent features from one ordered authority.</summary>
    private async Task StartFeatureWorkAsync(TaskCompletionSource completion)
    {
        // Marks that this pass consumed the saved smart-route intent, so the second cancellation
        // filter can treat a timeout as settled rather than a failure.
        var authorityRestored = false;
        try
        {
            if (BoostRestoreDue)
            {
                // The attempt is counted and the next retry time set before trying, so an attempt
                // that fails or is cancelled still leaves a later retry scheduled.
                _boostRestoreAttempts++;
                _boostRestoreRetryAt = _accessTime.GetUtcNow() +
                    AccountSessionCoordinator.ConnectionRetryDelay(
                        _boostRestoreAttempts + 1, TimeSpan.Zero);
                if (!IsBoostOn)
                {
                    // Linked to the startup lifetime so shutdown cancels it, and capped at 15
                    // seconds so a stuck boost call cannot hold up route restore.
                    using var boostRestoreCancel = CancellationTokenSource
                        .CreateLinkedTokenSource(_featureStartupLifetime.Token);
                    boostRestoreCancel.CancelAfter(TimeSpan.FromSeconds(15));
                    // `SetBoostModeAsync` receives only a token, so the toggle is seeded to on
                    // before the call.
                    SeedBoostToggle(true);
                    await SetBoostModeAsync(boostRestoreCancel.Token).ConfigureAwait(true);
                }
                // Checked again because the call can return without having turned boost on.
                if (IsBoostOn)
                {
                    _restoreBoostOnStartup = false;
                    ResetBoostRestoreBudget();
                }
                else
                {
                    // The note shows whether another retry is still within
                    // `MaxBoostRestoreAttempts`.
                    DiagnosticTrail.Note("startup",
                        $"boost restore unconfirmed attempt={_boostRestoreAttempts}" +
                        (_boostRestoreAttempts < MaxBoostRestoreAttempts
                            ? " retry=scheduled" : " retry=service_instance"));
                }
            }
            if (_featureStartupLifetime.IsCancellationRequested || IsAppUpdateBlocking)
            {
                return;
            }

            var startupAccount = Account;
            if (startupAccount is not null &&
                _startupAccountGeneration != startupAccount.Session.OperationGeneration)
            {
                _restoreSmartRouteOnStartup = false;
                _startupRouteAuthorization = false;
                return;
            }
            else if (startupAccount is not null &&
                     (startupAccount.IsBusy || startupAccount.Session.IsSessionRestorePending))
            {
                // The intent is kept, so a later pass scheduled from the finally block can try
                // again once the account settles.
                return;
            }
            else if (startupAccount is not null &&
                     (!startupAccount.HasSession || startupAccount.IsFreePlan))
            {
                _restoreSmartRouteOnStartup = false;
                return;
            }
            else if (startupAccount is not null &&
                     _restoreSmartRouteOnStartup && !CanUseSmartRoute &&
                     (startupAccount.Session.IsAutomaticRetryPending ||
                      startupAccount.Session.NativeStatus.ReconnectState ==
                          OnlineReconnectState.OnlineReconnectExhausted))
            {
                // The intent is cleared only when `NetAccel` reports that it kept the saved intent
                // itself.
                if (NetAccel.KeepSavedIntent())
                {
                    _restoreSmartRouteOnStartup = false;
                }
                return;
            }

            // Timed by `_onlineTime`, so all the route steps below share one 45-second deadline.
            using var authorityTimeout = new CancellationTokenSource(
                TimeSpan.FromSeconds(45), _onlineTime);
            using var startupRoute = CancellationTokenSource.CreateLinkedTokenSource(
                _featureStartupLifetime.Token, authorityTimeout.Token);
            // Published so other code can cancel this attempt. The superseded flag is reset so the
            // first catch filter only matches a cancellation made during this attempt.
            _startupRouteSuperseded = false;
            _startupRouteAttempt = startupRoute;
            if (_restoreSmartRouteOnStartup)
            {
                // Cleared before any await, so a failed restore is not repeated on the next pass.
                _restoreSmartRouteOnStartup = false;
                authorityRestored = true;
                if (!CanUseSmartRoute && !CanRequestSmartRouteAuthorization)
                {
                    return;
                }
                await _accessTransitionTask.WaitAsync(startupRoute.Token)
                    .ConfigureAwait(true);
                // `WaitAsync` abandons the refresh at cancellation even if the refresh does not
                // observe the token.
                await NetAccel.RefreshAsync(startupRoute.Token)
                    .WaitAsync(startupRoute.Token).ConfigureAwait(true);
                startupRoute.Token.ThrowIfCancellationRequested();
                _startupRouteAuthorization = true;
                await NetAccel.RestoreEnabledAsync(startupRoute.Token)
                    .ConfigureAwait(true);
            }
            // This also picks up an authorization left pending by an earlier pass.
            if (_startupRouteAuthorization && NetAccel.IsAuthorizationPending)
            {
                await RefreshOnlineAccessAsync(startupRoute.Token).ConfigureAwait(true);
                await _accessTransitionTask.WaitAsync(startupRoute.Token).ConfigureAwait(true);
                await NetAccel.AdvanceAuthorizationAsync(startupRoute.Token).ConfigureAwait(true);
                if (NetAccel.IsAuthorizationPending)
                {
                    // Still pending, so a status refresh is requested to move it forward later.
                    Account?.Session.RequestFeatureStatusRefresh(false);
                }
            }
            if (!NetAccel.IsAuthorizationPending)
            {
                _startupRouteAuthorization = false;
                Account?.Session.CancelFeatureStatusRefresh();
            }
        }
        catch (OperationCanceledException)
            when (_featureStartupLifetime.IsCancellationRequested ||
                  _startupRouteSuperseded)
        {
        }
        catch (OperationCanceledException)
            when (authorityRestored &&
                  !NetAccel.IsAuthorizationPending &&
                  StartupRouteIntentCurrent() &&
                  NetAccel.KeepSavedIntent())
        {
        }
        catch (Exception ex)
        {
            // Any other exception, including a deadline timeout that neither filter matched, is
            // shown as a failure status.
            SetStatus("Status.NetAccelEnableFailed", ex.Message);
        }
        finally
        {
            // Cleared first, so no cancellation is aimed at an attempt that has already ended.
            _startupRouteAttempt = null;
            _featureStartupRunning = false;
            ScheduleFeatureMaintenance();
            completion.TrySetResult();
        }
    }
}
