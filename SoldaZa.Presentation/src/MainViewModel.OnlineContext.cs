/*
 * Requests online context grants (system, game and relay) from the license gateway and keeps the
 * cached online status and its expiry timers current. AdvanceOnlineContextsCoreAsync works out
 * which grants are missing and removes attempt records for keys no longer needed. While
 * disconnected it only pushes retry times out; otherwise it sends at most two requests per pass
 * and drops results that arrive after the account generation, license session, connection or
 * service instance moved on. Each _contextAttempts entry holds an attempt count, a retry time
 * (null means stopped), the first-attempt timestamp and a pending flag. AcceptOnlineStatus
 * replaces the status snapshot and restarts ExpireOnlineDisplayAsync, which republishes policy as
 * grants lapse.
 */
using System.Threading;
using System.Threading.Channels;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Accounts;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Tweaks;
using SoldaZa.Contracts.V1;

#pragma warning disable MVVMTK0045

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel : ObservableObject, IAssistantAppContext, IAssistantHost, ITweakHost, INetAccelHost, IMonitorHost, IAiChatHost
{
    private async Task AdvanceOnlineContextsCoreAsync(CancellationToken token)
    {
        // Without an account or gateway nothing is requested, and net acceleration authorization
        // is not advanced either.
        if (Account is null || _onlineLicenseGateway is null) return;
        Account.RefreshDisplay();
        PublishOnlinePolicy();
        // Authorization is advanced here and again at the end of the pass, so the second call sees
        // the attempt state this pass produced.
        var accelOperation = NetAccel.AdvanceAuthorizationAsync(token).ConfigureAwait(true);
        await accelOperation;
        if (Account.IsBusy || !Account.HasSession) return;
        var accountGeneration = Account.Session.OperationGeneration;
        // Any change of account generation, license session id, gateway connection generation or
        // preferences revision yields a new key, e.g. "4:abc:2:7" becoming "4:abc:3:7" after a
        // reconnect; that clears all attempts below and makes in-flight results be dropped.
        var sessionKey = $"{accountGeneration}:{_onlineStatus.LicenseSessionId}:{_onlineLicenseGateway.ConnectionGeneration}:{_onlinePreferencesRevision}";
        // A new account generation discards every attempt record and resets the offline backoff
        // counter.
        if (_contextAccountGeneration != accountGeneration)
        {
            _contextAttempts.Clear();
            _contextAccountGeneration = accountGeneration;
            _offlineContextFailures = 1;
        }
        var requests = new List<(string Key, RequestOnlineContextRequest Request)>();
        if (_verifiedSystemPolicy is null)
            requests.Add(("system", new() { Kind = OnlineContextKind.System, PreferencesRevision = _onlinePreferencesRevision }));
        var selection = _gameDetector.Selection;
        // The key carries pid and start time, so a restarted process with the same name gets a
        // fresh attempt record.
        if (selection is not null && (_verifiedGamePolicy is null || !_verifiedGamePolicy.Matches(new BoostTarget(selection.Pid, selection.StartTime, selection.Name))))
            requests.Add(($"game:{selection.Pid}:{selection.StartTime}", new()
            {
                Kind = OnlineContextKind.Game, Game = new ProcessRef { Pid = selection.Pid, ProcessStartTime = selection.StartTime },
                GameCatalogId = OnlineContextInputs.GameCatalogHint(selection.Name),
                PreferencesRevision = _onlinePreferencesRevision
            }));
        // The Where predicate ignores the relay itself, so either none or the first 12 relays are
        // considered; a relay is requested only when no relay policy for its id has time
        // remaining.
        foreach (var relay in _onlineStatus.Relays.Where(_ => NetAccel.RequiresRelayAuthority).Take(12))
            if (!_onlineStatus.Policies.Any(p => p.Kind == OnlineContextKind.Relay && p.RelayId == relay.Id && Remaining(p) > 0))
                requests.Add(($"relay:{relay.Id}", new()
                {
                    Kind = OnlineContextKind.Relay,
                    RelayId = relay.Id,
                    PreferencesRevision = _onlinePreferencesRevision
                }));
        var requestedKeys = requests.Select(r => r.Key).ToHashSet();
        // Pruning means a target that was satisfied or deselected leaves no scheduled retry
        // behind.
        foreach (var key in _contextAttempts.Keys.Where(key => !requestedKeys.Contains(key)).ToArray()) _contextAttempts.Remove(key);
        // Offline, nothing is sent: each due pending attempt is rescheduled with the shared
        // offline counter (capped at 32) as its backoff count, and persistent=true guarantees a
        // retry time rather than a stop.
        if (!_onlineStatus.Connected)
        {
            var offline = _contextAttempts.Where(a => a.Value.Pending && a.Value.NotBefore <= _onlineTime.GetUtcNow()).ToArray();
            if (offline.Length > 0) _offlineContextFailures = Math.Min(_offlineContextFailures + 1, 32);
            foreach (var (key, attempt) in offline)
                _contextAttempts[key] = (attempt.Attempts, ContextRetryAt(_offlineContextFailures, attempt.StartedAt, true, true), attempt.StartedAt, true);
            return;
        }
        _offlineContextFailures = 1;
        if (_contextSession != sessionKey) { _contextAttempts.Clear(); _contextSession = sessionKey; }
        // Eligible keys are ones never attempted or pending with their retry time reached; stopped
        // records (null retry time) and in-flight ones are skipped.
        foreach (var (key, request) in requests
            .Where(r => !_contextAttempts.TryGetValue(r.Key, out var a) || (a.Pending && a.NotBefore <= _onlineTime.GetUtcNow()))
            .Take(2))
        {
            // The count caps at 32 and startedAt is kept from the first attempt, so backoff sees
            // the whole series; e.g. previous Attempts 3 gives count 4 with the original
            // timestamp.
            var count = _contextAttempts.TryGetValue(key, out var previous) ? Math.Min(previous.Attempts + 1, 32) : 1;
            var startedAt = count == 1 ? _onlineTime.GetTimestamp() : previous.StartedAt;
            // Marking the key not pending makes later passes skip it until this request's outcome
            // is recorded.
            _contextAttempts[key] = (count, null, startedAt, false);
            OnlineContextInputs.AddMeasurements(request, _rawCpuCalibration);
            // These values are captured before the await so changes during the call can be
            // detected afterwards.
            var observedInstance = _onlineStatus.ServiceInstanceId;
            var observedConnection = _onlineLicenseGateway.ConnectionGeneration;
            var observedLicenseSession = _onlineStatus.LicenseSessionId;
            try
            {
                var operation = _onlineLicenseGateway.RequestContextAsync(request, token).ConfigureAwait(true);
                var result = await operation;
                // A superseded session or account generation ends the whole pass without touching
                // the record.
                if (_contextSession != sessionKey || !Account.HasSession || accountGeneration != Account.Session.OperationGeneration) return;
                // An instance change during the call is tolerated only when the result itself
                // reports the new instance.
                if (observedConnection != _onlineLicenseGateway.ConnectionGeneration
                    || observedLicenseSession != _onlineStatus.LicenseSessionId
                    || _onlineStatus.ServiceInstanceId != observedInstance && result.ServiceInstanceId != _onlineStatus.ServiceInstanceId)
                    return;
                AcceptOnlineStatus(result);
                // When the reply did not grant, the gateway only acknowledged; the retry waits for
                // the longer of the connection backoff and ContextGrantGrace.
                if (ContextSatisfied(request)) { _contextAttempts.Remove(key); continue; }
                var delay = AccountSessionCoordinator.ConnectionRetryDelay(count, _onlineTime.GetElapsedTime(startedAt));
                _contextAttempts[key] = (count, _onlineTime.GetUtcNow() + (delay > ContextGrantGrace ? delay : ContextGrantGrace), startedAt, true);
                DiagnosticTrail.Note("context", $"ack without grant kind={request.Kind} attempt={count}");
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // On caller cancellation the record is removed, if still for the same session, so
                // the next run starts fresh.
                if (_contextSession == sessionKey && accountGeneration == Account.Session.OperationGeneration) _contextAttempts.Remove(key);
                throw;
            }
            catch (Exception exception) when (exception is not OperationCanceledException || !token.IsCancellationRequested)
            {
                if (_contextSession != sessionKey || accountGeneration != Account.Session.OperationGeneration) return;
                // Failures that are not AccountException, including cancellations not caused by
                // the token, count as ServiceUnavailable.
                var op = exception is AccountException account ? account.Failure : AccountFailure.ServiceUnavailable;
                var transient = AccountSessionCoordinator.IsTransient(op);
                // Network and ServiceUnavailable always get a scheduled retry; other failures
                // retry only when transient, otherwise retryAt is null and the key stops.
                var automatic = op is AccountFailure.Network or AccountFailure.ServiceUnavailable;
                var retryAt = ContextRetryAt(count, startedAt, automatic, transient);
                DiagnosticTrail.Note("context", $"request failed kind={request.Kind} failure={op} attempt={count} retry={(retryAt is null ? "stop" : "scheduled")}");
                _contextAttempts[key] = (count, retryAt, startedAt, true);
                // A stopped system request flags a context failure on the session, and continue
                // skips the game message.
                if (retryAt is null && request.Kind == OnlineContextKind.System)
                {
                    Account.Session.SetContextFailure(true);
                    SetStatus("Account.ContextUnavailable");
                    continue;
                }
                if (retryAt is null && request.Kind == OnlineContextKind.Game)
                    SetStatus("Account.GameContextUnavailable");
            }
        }
        // The failure flag is cleared unless the system record is stopped, so the flag set above
        // survives this check.
        if (!_contextAttempts.TryGetValue("system", out var system) || !system.Pending || system.NotBefore is not null)
            Account.Session.SetContextFailure(false);
        var relays = _contextAttempts.Where(a => a.Key.StartsWith("relay:", StringComparison.Ordinal)).ToArray();
        // Relay authorization is reported unavailable only when every relay requested this pass
        // has a stopped record.
        if (relays.Length > 0 && relays.Length == requests.Count(r => r.Request.Kind == OnlineContextKind.Relay) && relays.All(a => a.Value.Pending && a.Value.NotBefore is null))
            NetAccel.ReportAuthorizationUnavailable(true);
        accelOperation = NetAccel.AdvanceAuthorizationAsync(token).ConfigureAwait(true);
        await accelOperation;
    }
    /// <summary>
    /// Persistent retries use the connection backoff. Otherwise a non-transient failure stops, and
    /// a transient one retries after 2 s on attempt 1 and 5 s on attempt 2. From attempt 3 it uses
    /// the backoff, but never less than SparseContextFloor.
    /// </summary>
    private DateTimeOffset? ContextRetryAt(int count, long startedAt, bool persistent, bool transient)
    {
        var connection = AccountSessionCoordinator.ConnectionRetryDelay(count, _onlineTime.GetElapsedTime(startedAt));
        if (!persistent)
            return transient ? _onlineTime.GetUtcNow() + (count >= 3
                ? (connection > SparseContextFloor ? connection : SparseContextFloor)
                : TimeSpan.FromSeconds(count == 1 ? 2 : 5)) : null;
        return _onlineTime.GetUtcNow() + connection;
    }
    /// <summary>
    /// Mirrors the conditions used to build requests, so a grant counts as satisfied exactly when
    /// that key would no longer be requested.
    /// </summary>
    private bool ContextSatisfied(RequestOnlineContextRequest request) => request.Kind switch
    {
        OnlineContextKind.System => _verifiedSystemPolicy is not null,
        OnlineContextKind.Game => _gameDetector.Selection is { } selected && _verifiedGamePolicy?.Matches(new BoostTarget(selected.Pid, selected.StartTime, selected.Name)) == true,
        OnlineContextKind.Relay => _onlineStatus.Policies.Any(p => p.Kind == OnlineContextKind.Relay && p.RelayId == request.RelayId && Remaining(p) > 0),
        _ => true
    };
    /// <summary>
    /// The anchor changes when the service instance or the highest relay AccessRevision changes;
    /// with no relay policies the revision part is 0.
    /// </summary>
    string INetAccelHost.SmartRouteAuthorityAnchor => _onlineStatus.ServiceInstanceId + ":" + _onlineStatus.Policies.Where(p => p.Kind == OnlineContextKind.Relay).Select(p => p.AccessRevision).DefaultIfEmpty(0UL).Max();
    private void RequestGameContextForBinding()
    {
        // Only a session holding a selected game without a matching verified policy triggers an
        // immediate pass.
        if (Account?.HasSession != true || _gameDetector.Selection is not { } selected) return;
        if (_verifiedGamePolicy?.Matches(new BoostTarget(selected.Pid, selected.StartTime, selected.Name)) == true) return;
        _onlineContextPending = true;
        ResumeOnlineContextWork();
    }
    public void RetryOnlineContexts()
    {
        // Clearing also removes stopped records, so every missing grant becomes eligible again on
        // the scheduled retry.
        _contextAttempts.Clear();
        Account?.Session.ScheduleContextRetry(null);
    }
    private void RetryAccountConnectionForFeatureIntent()
    {
        if (!IsAccountConnectionRetryAvailable || Account.RetryCommand.IsRunning) return;
        // Records which account generation wanted the retry; TryPendingFeatureConnectionRetry runs
        // it now or on a later call once the account is idle.
        _featureConnectionRetryGeneration = Account.Session.OperationGeneration;
        TryPendingFeatureConnectionRetry();
    }
    /// <summary>
    /// Retry is offered only when the display shows RetryAvailable or a pending reconnect. The
    /// failure must be none or connection-related. Reconnect must also be exhausted, schedulable in
    /// the background, or blocked by a network or service failure.
    /// </summary>
    private bool IsAccountConnectionRetryAvailable => Account is { } account
        && (account.DisplayState == AccountDisplayState.RetryAvailable
            || (account.DisplayState == AccountDisplayState.Reconnecting
                && (account.Session.IsAutomaticRetryPending || account.Session.NativeStatus.BackgroundReconnectSupported && account.Session.NativeStatus.HasReconnectAfterMs)))
        && account.Session.Failure is AccountFailure.None or AccountFailure.Network or AccountFailure.ServiceUnavailable
        && (account.Session.NativeStatus.ReconnectState == OnlineReconnectState.OnlineReconnectExhausted
            || account.Session.NativeStatus.BackgroundReconnectSupported && account.Session.NativeStatus.HasReconnectAfterMs
            || account.Session.Failure is AccountFailure.Network or AccountFailure.ServiceUnavailable);
    private void TryPendingFeatureConnectionRetry()
    {
        if (_featureConnectionRetryGeneration is not { } generation || Account is not { } account) return;
        // An intent from an older generation is discarded; a busy account keeps it for a later
        // call, otherwise it is consumed once.
        if (generation != account.Session.OperationGeneration)
        {
            _featureConnectionRetryGeneration = null;
            return;
        }
        if (account.IsBusy) return;
        _featureConnectionRetryGeneration = null;
        if (!IsAccountConnectionRetryAvailable || account.RetryCommand.IsRunning) return;
        ((ICommand)account.RetryCommand).Execute(null);
    }
    void INetAccelHost.RetryAccountConnectionForFeatureIntent() => RetryAccountConnectionForFeatureIntent();
    /// <summary>
    /// Authorization may be requested on a paid session, when connection retry is available, or
    /// when a pending authorization from this generation needed recovery and the account is
    /// restoring or reconnecting.
    /// </summary>
    private bool CanRequestSmartRouteAuthorization => _onlineLicenseGateway is not null && Account is { } account
        && (account.HasSession && !account.IsFreePlan || IsAccountConnectionRetryAvailable
            || NetAccel.IsAuthorizationPending && _relayAuthorizationGeneration == account.Session.OperationGeneration
                && _relayAuthorizationNeedsConnectionRecovery
                && account.DisplayState is AccountDisplayState.Restoring or AccountDisplayState.Reconnecting);
    bool INetAccelHost.CanRequestSmartRouteAuthorization => CanRequestSmartRouteAuthorization;
    /// <summary>
    /// Intent is kept for a paid session that is not revoked or expired and whose failure, if any,
    /// is transient.
    /// </summary>
    bool INetAccelHost.CanPreserveSmartRouteIntent => Account is { HasSession: true } account
        && !account.IsFreePlan && account.Session.NativeStatus.StatusCode is not ("revoked" or "session_expired")
        && (account.Session.Failure == AccountFailure.None || AccountSessionCoordinator.IsTransient(account.Session.Failure));
    void INetAccelHost.RequestSmartRouteAuthorization()
    {
        _relayAuthorizationGeneration = Account?.Session.OperationGeneration;
        _relayAuthorizationNeedsConnectionRecovery = IsAccountConnectionRetryAvailable;
        // Dropping relay records makes every relay eligible for an immediate request on the next
        // pass.
        foreach (var key in _contextAttempts.Keys.Where(key => key.StartsWith("relay:", StringComparison.Ordinal)).ToArray())
            _contextAttempts.Remove(key);
    }
    /// <summary>
    /// An integrity stop is a disconnected status with reconnect exhausted and a status code
    /// classified as integrity-stopping.
    /// </summary>
    internal static bool IsAuthorityIntegrityStopped(OnlineLicenseStatusResult status)
        => !status.Connected && status.ReconnectState == OnlineReconnectState.OnlineReconnectExhausted
            && AccountSessionCoordinator.IsIntegrityStop(status.StatusCode);
    /// <summary>
    /// Remaining time is capped at 900,000 ms before elapsed time is subtracted; e.g. RemainingMs
    /// 1,200,000 with OnlineElapsedMs 60,000 gives 840,000, never below 0.
    /// </summary>
    private double Remaining(VerifiedOnlinePolicy policy)
        => Math.Max(0, Math.Min(policy.RemainingMs, 900_000) - OnlineElapsedMs);
    private void AcceptOnlineStatus(OnlineLicenseStatusResult status)
    {
        // With status watch supported, an older revision from the same instance is ignored so
        // out-of-order replies cannot roll the snapshot back.
        if (status.StatusWatchSupported && status.ServiceInstanceId == _onlineStatus.ServiceInstanceId && status.StatusRevision < _onlineStatus.StatusRevision) return;
        var oldInstance = _onlineStatus.ServiceInstanceId;
        _onlineStatus = status.Clone();
        _basicBoostSession.ObserveServiceInstance(status.ServiceInstanceId);
        // A resync is requested only when both instance ids are non-empty and differ, not on the
        // first status.
        if (oldInstance.Length != 0 && status.ServiceInstanceId.Length != 0 && oldInstance != status.ServiceInstanceId)
            RequestServiceResync(status.ServiceInstanceId);
        NetAccel.ObserveAuthorityRevision(status.StatusRevision);
        _onlineStatusObserved = _onlineTime.GetTimestamp();
        PublishOnlinePolicy();
        OnPropertyChanged(nameof(AccessRecoveryText));
        NetAccel.ObserveAuthorityStop();
        // The previous expiry timer is cancelled and disposed before a new one is started for the
        // new snapshot.
        _onlineDeadline?.Cancel();
        _onlineDeadline?.Dispose();
        _onlineDeadline = new();
        _onlineDeadlineTask = ExpireOnlineDisplayAsync(_onlineDeadline.Token);
    }
    private async Task ExpireOnlineDisplayAsync(CancellationToken token)
    {
        try
        {
            // Each distinct non-zero capped remaining time, in ascending order, marks when at
            // least one policy lapses.
            foreach (var deadline in _onlineStatus.Policies.Select(p => Math.Min(p.RemainingMs, 900_000UL)).Where(p => p != 0).Distinct().Order())
            {
                // The loop rewaits if the delay ends early; the +1 ms puts the wake-up past the
                // deadline, e.g. deadline 300,000 at elapsed 299,500 waits 501 ms.
                while ((ulong)OnlineElapsedMs < deadline)
                    await Task.Delay(TimeSpan.FromMilliseconds(Math.Max(1, deadline - OnlineElapsedMs + 1)), _onlineTime, token).ConfigureAwait(true);
                token.ThrowIfCancellationRequested();
                PublishOnlinePolicy();
                Account?.RefreshDisplay();
            }
        }
        catch (OperationCanceledException) { }
    }
}
#pragma warning restore MVVMTK0045
