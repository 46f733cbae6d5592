/*
 * Runs the desktop account session between a native license gateway, a persisted session store, a
 * browser and a per-origin HTTP account API: interactive login, restoring a remembered refresh
 * token, token rotation backed by device proofs, attaching a license ticket to native, and logout.
 * Each public action calls BeginOperation, which bumps a generation counter and cancels the
 * previous token, then RunAsync, which serializes work behind a one-slot gate, holds store
 * ownership and maps exceptions to Failure and a retry schedule. Publish recomputes the status
 * watch, re-arms a single maintenance timer and raises Changed. The timer and the watch call back
 * into RefreshCoreAsync, which chooses from native status and retry state whether to restore,
 * rotate, reattach or only publish. Check drops any continuation whose captured generation is no
 * longer current.
 */
using System.Security.Cryptography;
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Accounts;

/// <summary>Owns login, session restore, rotation, logout, and cleanup ordering.</summary>
public sealed partial class AccountSessionCoordinator : IAsyncDisposable
{
    /// <summary>
    /// Kinds of work a retry schedule can belong to: _retryWork is the work scheduled to run again,
    /// and _attemptWork is the work in flight when RecordRetryFailure classifies a failure.
    /// </summary>
    private enum RetryWork
    {
        None, Restore, Bootstrap, Refresh, Status
    }

    private readonly IOnlineLicenseGateway _native;
    private readonly IAccountSessionStore _store;
    private readonly IAccountBrowser _browser;
    private readonly Func<Uri, IDesktopAccountApi> _apiFactory;
    private readonly TimeProvider _time;
    /// <summary>
    /// One-slot gate so RunAsync bodies never overlap. DisposeAsync also takes it before disposing
    /// the API and the ownership handle.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Cancellation source for the current generation. BeginOperation replaces it and cancels the
    /// old one, so every run and watch linked to it stops.
    /// </summary>
    private CancellationTokenSource _operation = new();
    /// <summary>
    /// Incremented by each BeginOperation. Work captures it at start, and Check throws
    /// OperationCanceledException once it no longer matches, so late results from superseded work
    /// are discarded.
    /// </summary>
    private long _generation;
    /// <summary>
    /// Generation that was current when StopForExit ran. Cancellations in that generation skip the
    /// store cleanup in RotateRecoverablyAsync and AcceptTokensAsync, so a saved pending session
    /// survives app exit.
    /// </summary>
    private long? _exitGeneration;
    /// <summary>
    /// Generation of the interactive login in progress. IsInteractive is true only while it equals
    /// _generation.
    /// </summary>
    private long? _loginGeneration;
    private IDesktopAccountApi? _api;
    private OnlineIdentityResult? _identity;
    private DesktopTokens? _tokens;
    /// <summary>
    /// Remembered session carrying a pending refresh token, saved before a recoverable rotation.
    /// Later rotations reuse it so a lost response can be retried with the same pending token.
    /// AcceptTokensAsync clears it.
    /// </summary>
    private RememberedSession? _pendingRefresh;
    /// <summary>
    /// Identifiers native reported after the last successful attach. HoldsAttachedBinding compares
    /// each later status against it before adopting a new connection generation.
    /// </summary>
    private (string Service, string DesktopSession, string LicenseSession, string Device, string Subject)? _attachedBinding;
    /// <summary>
    /// Session and native connection generation of the last attach started. RefreshCoreAsync skips
    /// another background attach for the same key unless a retry is due or explicit.
    /// </summary>
    private (string Session, long Connection)? _bootstrapAttempt;
    private bool _closed;
    private bool _disposed;
    /// <summary>
    /// Ownership handle from the store, acquired by the first RunAsync. It is released once no runs
    /// are pending and no session or pending restore retry remains.
    /// </summary>
    private IDisposable? _sessionOwnership;
    /// <summary>
    /// Set when a run fails with SessionInUse. It blocks background refresh, maintenance and the
    /// status watch until BeginOperation or RetryAsync clears it.
    /// </summary>
    private bool _ownershipUnavailable;
    /// <summary>
    /// Number of RunAsync calls that have not yet reached their finally block. Ownership is
    /// released only when it drops to zero.
    /// </summary>
    private int _pendingRuns;
    private bool _maintenanceStarted;
    private DateTimeOffset? _maintenanceAt;
    private CancellationTokenSource? _maintenanceWait;
    private readonly CancellationTokenSource _maintenanceLifetime = new();
    private Task _maintenanceTask = Task.CompletedTask;
    /// <summary>
    /// Expiry instants that already triggered a maintenance wake. ScheduleMaintenance skips an end
    /// equal to its consumed value, so a passed expiry does not re-arm the timer in a tight loop.
    /// </summary>
    private DateTimeOffset? _consumedRefreshEnd;
    private DateTimeOffset? _consumedPendingEnd;
    private DateTimeOffset? _consumedAccessEnd;
    /// <summary>
    /// Monotonic timestamp of the last maintenance run, used with MaintenanceFloor to space runs at
    /// least a second apart.
    /// </summary>
    private long? _lastMaintenanceRun;
    /// <summary>
    /// Monotonic timestamp of the last accepted connectivity wake. Further wakes within 10 seconds
    /// are ignored.
    /// </summary>
    private long? _lastConnectivityWake;
    /// <summary>
    /// Native connection generation the current retry schedule belongs to. When native reports a
    /// different one, RefreshCoreAsync restarts a transient backoff from zero.
    /// </summary>
    private long _retryConnection = -1;
    private DateTimeOffset? _featureStatusAt;
    private DateTimeOffset? _contextRetryAt;
    /// <summary>
    /// _statusInterruptedWork keeps restore, bootstrap or refresh work that a failed Status read
    /// displaced, so AcceptStatusRead can put it back once a status read succeeds.
    /// </summary>
    private RetryWork _retryWork, _attemptWork, _statusInterruptedWork = RetryWork.None;
    /// <summary>
    /// Failure count driving the backoff. A terminal failure sets it to 3, and ResetRetry(true)
    /// clears it.
    /// </summary>
    private int _retryFailures;
    /// <summary>
    /// Monotonic start of the current failure streak. Once 15 minutes have elapsed, delays switch
    /// to the long schedule of about 900 seconds.
    /// </summary>
    private long? _retryStartedAt;
    private DateTimeOffset? _retryAt;
    /// <summary>
    /// _restorePending means a remembered session still needs restoring. _requiresLogin means a
    /// refresh was attempted and failed, so only interactive login can continue. _contextFailure is
    /// set from outside through SetContextFailure.
    /// </summary>
    private bool _restorePending, _requiresLogin, _contextFailure;
    /// <summary>
    /// Absolute time taken from a server Retry-After. Server work (restore, bootstrap, refresh) is
    /// held until then.
    /// </summary>
    private DateTimeOffset? _retryNotBefore;
    /// <summary>
    /// Number of ended-authority rotations tried since the last connected status. After the first,
    /// further checks wait for an explicit retry or a due backoff.
    /// </summary>
    private int _endedAuthorityChecks;
    private CancellationTokenSource? _statusWatchCancellation;
    private Task _statusWatchTask = Task.CompletedTask;
    /// <summary>
    /// Completed when the current run finishes, so the status watch can wait for an in-flight
    /// action before applying a status it observed.
    /// </summary>
    private TaskCompletionSource? _operationIdle;
    /// <summary>
    /// Connection generation on which native reported that it does not support status watching. The
    /// watch is not restarted for that generation.
    /// </summary>
    private long? _watchUnsupportedConnection;
    /// <summary>
    /// Set when a status change or connectivity wake arrives during a busy run. RunAsync's finally
    /// replays it as one forced feature-status read.
    /// </summary>
    private bool _statusRefreshPending;
    /// <summary>
    /// Last NativeStatus instance whose policy deadlines were computed. Deadlines are recomputed
    /// only when a new status object is published.
    /// </summary>
    private OnlineLicenseStatusResult? _deadlineStatus;
    /// <summary>
    /// Earliest policy expiry seen in native status, the time at which it should be verified, and
    /// the deadline already verified. Together they drive one maintenance wake shortly before a
    /// policy runs out.
    /// </summary>
    private DateTimeOffset? _authorityDeadline;
    private DateTimeOffset? _authorityVerifyAt;
    private DateTimeOffset? _authorityVerifiedThrough;
    /// <summary>
    /// Session and connection generation of the last AttachAsync call. A later status for that key
    /// that is connected or reconnecting completes the bootstrap without attaching again.
    /// </summary>
    private (string Session, long Connection)? _attachAttempt;
    /// <summary>
    /// Generation in which _tokens were accepted. RunAsync wipes the session on a terminal
    /// rejection only if the tokens came from the failing generation, or the run was background
    /// work.
    /// </summary>
    private long _tokensGeneration = -1;
    /// <summary>
    /// Native connection generation the App considers attached. A mismatch with the current
    /// generation marks the binding as needing attach.
    /// </summary>
    private long _attachedConnection = -1;
    private AccountAbsence _absence;
    /// <summary>Caller-owned Remember Me intent; changes affect only granted binding.</summary>
    public bool RememberMe { get; set; } = true;
    public DesktopProfile? Profile { get; private set; }
    /// <summary>
    /// Live token object. It is replaced as a whole on rotation and set to null whenever the
    /// session is cleared.
    /// </summary>
    public DesktopTokens? Session => _tokens;
    public OnlineLicenseStatusResult NativeStatus { get; private set; } = new() { StatusCode = "signed_out" };
    public Uri? ApiOrigin => _api?.ApiOrigin;
    /// <summary>
    /// Builds a new Uri from the prepared identity on each read, and returns null before
    /// PrepareAsync has run.
    /// </summary>
    public Uri? SiteOrigin => _identity is null ? null : new(_identity.SiteBaseUrl);
    public AccountFailure Failure { get; private set; }
    public bool IsBusy { get; private set; }
    /// <summary>
    /// True during a recoverable rotation even after _tokens was cleared, because the pending
    /// remembered session can still complete it.
    /// </summary>
    public bool HasSession => _tokens is not null || _pendingRefresh is not null;
    public long OperationGeneration => _generation;
    public event EventHandler? Changed;
    public AccountSessionCoordinator(IOnlineLicenseGateway native, IAccountSessionStore store,
        IAccountBrowser browser, Func<Uri, IDesktopAccountApi>? apiFactory = null)
        : this(native, store, browser, apiFactory, TimeProvider.System) { }
    internal AccountSessionCoordinator(IOnlineLicenseGateway native, IAccountSessionStore store,
        IAccountBrowser browser, Func<Uri, IDesktopAccountApi>? apiFactory, TimeProvider time)
    { _native = native; _store = store; _browser = browser;
      // Without a factory, each API origin gets a DesktopAccountApi. PrepareAsync calls the
      // factory again only when the origin changes.
      _apiFactory = apiFactory ?? (uri => new DesktopAccountApi(uri));
      _time = time; }

    /// <summary>Starts an interactive browser login, account switch, recovery, or device management.</summary>
    public Task LoginAsync(string locale, OnlineIdentityIntent intent = OnlineIdentityIntent.OnlineIdentityNormal)
    {
        // Starting a login cancels any running restore, refresh or logout through the generation
        // bump.
        var generation = BeginOperation();
        ResetRetry();
        _restorePending = false;
        _requiresLogin = false;
        // Any intent other than normal, including device management, is shown as Recovery.
        Operation = intent == OnlineIdentityIntent.OnlineIdentityNormal ? AccountOperation.Login : AccountOperation.Recovery;
        _loginGeneration = generation;
        return RunLoginAsync(generation, async token =>
        {
            // Guided recovery must consume and delete the only remembered session before
            // or as part of using native identity. A missing job safely rejects recovery.
            if (intent != OnlineIdentityIntent.OnlineIdentityNormal)
            {
                // Guided recovery first asks native whether it supports the flow. If not, the run
                // fails with ServiceUpdateRequired before any local state is cleared.
                if (intent == OnlineIdentityIntent.OnlineIdentityBeginGuidedRecovery &&
                    !(await Current(_native.StatusAsync(token), generation, token)).GuidedRecoverySupported)
                    throw new AccountException(AccountFailure.ServiceUpdateRequired);
                // Non-normal intents drop the in-memory session and the stored one before native
                // identity is prepared.
                ClearLocal(); await ClearStoreAsync(token);
            }
            // Only guided recovery retries PrepareAsync, and only on transient failures: the first
            // failure waits 2 s, the second waits 5 s, and a third failure propagates. Check after
            // each delay stops the loop if a newer operation started.
            for (var attempt = 0; ; attempt++)
                try { await PrepareAsync(intent, generation, token); break; }
                catch (AccountException error) when (intent == OnlineIdentityIntent.OnlineIdentityBeginGuidedRecovery &&
                    attempt < 2 && IsTransient(error.Failure))
                { await Task.Delay(attempt == 0 ? TimeSpan.FromSeconds(2) : TimeSpan.FromSeconds(5),
                      _time, token); Check(generation, token); }
            // Device management needs only the prepared identity and API, so it ends here without
            // a browser login.
            if (intent == OnlineIdentityIntent.OnlineIdentityManageDevices) return;
            // The loopback callback is disposed when the lambda ends, whether the flow succeeds or
            // fails.
            using var callback = new LoopbackLogin(token);
            var request = await Current(_api!.CreateAsync(_identity!, callback, locale, token), generation, token);
            // The authorization URL must match the site origin, the request id and the callback
            // state before the browser is given it.
            var authorization = DesktopAuthProtocol.ValidateAuthorizationUrl(
                DesktopAuthProtocol.ValidateOrigin(_identity!.SiteBaseUrl), request.AuthorizationUrl,
                request.RequestId, callback.State);
            // Any browser launch error becomes BrowserUnavailable.
            try { _browser.Open(authorization); } catch (Exception) { throw new AccountException(AccountFailure.BrowserUnavailable); }
            var code = await Current(callback.ReceiveAsync(), generation, token);
            // The code exchange is bound to a native device proof over the request id, redirect
            // URI, state and code challenge of this callback.
            var challenge = await Current(_api.CodeProofAsync(request.RequestId, callback, token), generation, token);
            var proof = await Current(_native.ProveAsync(new DeviceProofRequest
            {
                Purpose = DeviceProofPurpose.DeviceProofCodeExchange,
                ChallengeId = challenge.ChallengeId,
                Challenge = challenge.Challenge,
                RequestId = request.RequestId,
                RedirectUri = callback.RedirectUri,
                State = callback.State,
                CodeChallenge = callback.CodeChallenge
            }, token), generation, token);
            var tokens = await Current(_api.ExchangeAsync(request.RequestId, code, callback, proof,
                challenge.ChallengeId, token), generation, token);
            // Tokens are validated and persisted (when RememberMe) before the first attach, so a
            // failed attach still leaves a restorable session.
            await AcceptTokensAsync(tokens, generation, token);
            // Marks the following work as Bootstrap, so a failure during attach is scheduled as a
            // bootstrap retry rather than a login failure.
            _attemptWork = RetryWork.Bootstrap;
            await LoadAndAttachAsync(generation, token);
            AttachCompleted();
        });
    }
    private async Task RunLoginAsync(long generation,
        Func<CancellationToken, Task> action)
    {
        try
        {
            await RunAsync(generation, action);
        }
        finally
        {
            // Only the finishing login clears login state. If a newer login replaced it, that
            // login keeps its own state.
            if (_loginGeneration == generation)
            {
                _loginGeneration = null;
                Operation = AccountOperation.None;
                Publish();
            }
        }
    }
    /// <summary>Restores a remembered session without blocking launch, keeping its secret out of UI state.</summary>
    public Task RestoreAsync()
    {
        var generation = BeginOperation();
        ResetRetry();
        // While a restore is pending, RunAsync keeps store ownership across failures that have a
        // retry scheduled.
        _restorePending = true;
        _requiresLogin = false;
        Operation = AccountOperation.Restore;
        return RunAsync(generation, token => RestoreCoreAsync(generation, token));
    }
    private async Task RestoreCoreAsync(long generation, CancellationToken token)
    {
        _attemptWork = RetryWork.Restore;
        RememberedSession? remembered;
        // An in-memory pending session takes precedence over the store, so a recoverable rotation
        // that failed resumes with the same pending token.
        try { remembered = _pendingRefresh ??
            await Current(_store.LoadAsync(token), generation, token); }
        catch (OperationCanceledException) { throw; }
        catch (Exception) { throw new AccountException(AccountFailure.StorageUnavailable); }

        if (remembered is null)
        {
            _restorePending = false;
            ResetRetry();
            // An empty store means NoAccount only if absence is still unknown. An explicit logout
            // or lost state is kept.
            if (_tokens is null && _absence == AccountAbsence.Unknown) _absence = AccountAbsence.NoAccount;
            return;
        }
        // From here the store held a session, so any later failure reports the account as Lost
        // rather than absent.
        _absence = AccountAbsence.Lost;
        ValidateRememberedSession(remembered);
        await PrepareAsync(OnlineIdentityIntent.OnlineIdentityNormal, generation, token);
        // A remembered session for a different API origin is deleted and reported as Unconfigured
        // instead of being sent to the current origin.
        if (remembered.ApiOrigin != _api!.ApiOrigin.AbsoluteUri)
        {
            await ClearStoreAsync(token);
            throw new AccountException(AccountFailure.Unconfigured);
        }
        await RotateAsync(remembered, generation, token);
        _restorePending = false;
        _attemptWork = RetryWork.Bootstrap;
        await LoadAndAttachAsync(generation, token);
        AttachCompleted();
    }
    /// <summary>Rotates a verified session only when max age or explicit profile refresh needs it.</summary>
    public Task RefreshAsync(CancellationToken token) => RefreshCoreAsync(CancellationToken.None, false).WaitAsync(token);
    public Task RetryAsync(CancellationToken token)
    {
        // User retry is ignored while busy, during an interactive login, or after exit.
        if (IsBusy || IsInteractive || _closed) return Task.CompletedTask;
        _ownershipUnavailable = false;
        _retryFailures = 0;
        // A user retry runs now but keeps any server Retry-After hold as the next automatic wake.
        _retryAt = ServerRetryHeld ? _retryNotBefore : null;
        Trace("user", Classify(Failure), "user");
        return RefreshCoreAsync(token, true);
    }
    private Task RefreshCoreAsync(CancellationToken token, bool explicitRetry, bool connectivityWake = false,
        OnlineLicenseStatusResult? observedStatus = null)
    {
        // A login prompt or Session In Use request is intentionally stopped, so
        // background status reads cannot reactivate it or rotate credentials.
        // An in-flight status read may finish because its completion does not
        // dispatch a separate action. Logout owns the boundary and clears this.
        if (_closed || _ownershipUnavailable) return Task.CompletedTask;
        if (IsBusy)
        {
            // Do not relabel an in-flight action as a background refresh. Instead,
            // record the latest native status and run one ordered read afterward.
            _statusRefreshPending = true;
            return Task.CompletedTask;
        }
        // Reuses the current generation without BeginOperation, so background refresh never
        // cancels work already queued. If a newer operation starts first, RunAsync's Check rejects
        // this run.
        var generation = _generation;
        return RunAsync(generation, async operationToken =>
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(token, operationToken);
            var ct = linked.Token;
            // A new desktop connection generation re-permits prompting. Do not spam
            // on each status poll, and never let cancellation reset the backoff.
            if (_retryWork != RetryWork.None && IsTransient(Failure) && _retryConnection != _native.ConnectionGeneration)
            { _retryFailures = 0; _retryAt = _time.GetUtcNow(); _retryConnection = _native.ConnectionGeneration; }
            // After a failed refresh only interactive login can continue, so background work stops
            // here.
            if (_requiresLogin) return;
            // A pending restore with no tokens runs again on an explicit retry or a due backoff,
            // unless the server Retry-After is still in force.
            if (_tokens is null && _restorePending &&
                (explicitRetry || RetryDue) && !ServerRetryHeld)
            {
                Operation = AccountOperation.Restore;
                Publish();
                await RestoreCoreAsync(generation, ct);
                return;
            }
            if (!CanAttempt(RetryWork.Status, explicitRetry)) return;
            _attemptWork = RetryWork.Status;
            // A status pushed by the watch is used as is. Otherwise one native status read is
            // made.
            var status = observedStatus ??
                await Current(_native.StatusAsync(ct), generation, ct);
            // A status with an older revision from the same service instance is ignored.
            if (IsObsoleteStatus(status)) return;
            _attemptWork = RetryWork.None;
            AcceptStatusRead();
            // Without tokens, only the service instance and pending cleanup entries are kept, so
            // signed-out UI never shows another session's details.
            if (_tokens is null)
            {
                NativeStatus = new OnlineLicenseStatusResult
                {
                    StatusCode = "signed_out",
                    ServiceInstanceId = status.ServiceInstanceId
                };
                NativeStatus.CleanupPending.Add(status.CleanupPending);
                Publish();
                return;
            }
            NativeStatus = status;
            if (status.Connected)
            {
                // A connected status ends any ended-authority streak, and clears the retry
                // schedule only when no retry work is pending.
                _endedAuthorityChecks = 0;
                if (_retryWork == RetryWork.None) ResetRetry();
            }
            // bootstrap_required is turned into a Network failure tagged as Bootstrap, so
            // RecordRetryFailure schedules a bootstrap retry. Once that retry is scheduled this
            // check is skipped, and the attach logic below handles it.
            if (!IsEndedAuthority(status) && status.StatusCode == "bootstrap_required" &&
                _retryWork != RetryWork.Bootstrap)
            {
                _attemptWork = RetryWork.Bootstrap;
                throw new AccountException(AccountFailure.Network);
            }
            // For an unchanged binding, Native owns the missed-pong backoff. The
            // bounded wait is an explicit App Retry sent to that transport.
            if (!IsEndedAuthority(status) && explicitRetry &&
                status.BackgroundReconnectSupported && !status.Connected &&
                status.DesktopSessionId == _tokens.DesktopSessionId && status.HasReconnectAfterMs)
            { _attemptWork = RetryWork.Status;
              status = await Current(_native.RetryConnectionAsync(ct), generation, ct);
              NativeStatus = status; _attemptWork = RetryWork.None; }
            // Native status carries bounded product facts, not a local clock or token.
            if (IsEndedAuthority(status))
            {
                // A false result means the ended-authority check is deferred or held, so this pass
                // publishes and stops.
                if (!await VerifyEndedAuthorityAsync(generation, explicitRetry, ct))
                { Publish(); return; }
            }
            else if (_tokens is { } heartbeat &&
                (heartbeat.RefreshTokenExpiresAt <= _time.GetUtcNow() ||
                (heartbeat.ExpiresAt < heartbeat.RefreshTokenExpiresAt &&
                heartbeat.ExpiresAt <= _time.GetUtcNow().AddSeconds(45)))) // one bounded authorization clock-skew allowance
            {
                if (CanAttempt(RetryWork.Refresh, explicitRetry))
                {
                    // Rotation failures retain their class. Bootstrap Native Status
                    // after a successful provider switch must not consume the only
                    // refresh attempt or make a waiting-for-device grant look revoked.
                    var bootstrapFailure = Failure;
                    _attemptWork = RetryWork.Refresh;
                    await RotateAsync(_pendingRefresh ?? Remember(heartbeat), generation, ct);
                    // Only when this rotation was the scheduled refresh retry does success clear
                    // the schedule and the failure. A disconnected status also clears the
                    // bootstrap key so the attach below can run.
                    if (_retryWork == RetryWork.Refresh)
                    {
                        ResetRetry(); Failure = AccountFailure.None;
                        if (!status.Connected) _bootstrapAttempt = null;
                    }
                    else Failure = bootstrapFailure;
                }
            }
            // While the profile or tokens hold an admit-after time in the future, no attach is
            // tried and the state shows DevicePending.
            if (DeviceAvailableAt > _time.GetUtcNow())
            { Failure = AccountFailure.DevicePending; Publish(); return; }
            // Native gave up its own reconnect for a non-bootstrap reason. This path is not taken
            // for explicit retries other than connectivity wakes, which attach directly.
            if (status.BackgroundReconnectSupported &&
                status.ReconnectState == OnlineReconnectState.OnlineReconnectExhausted &&
                status.StatusCode != "bootstrap_required" &&
                (!explicitRetry || connectivityWake))
            {
                // A terminal native stop cannot be reattached. Any scheduled bootstrap retry with
                // a non-terminal failure is cleared without resetting the failure count, so the UI
                // stops waiting on it.
                if (!ScheduleReattach(status))
                {
                    if (_retryWork == RetryWork.Bootstrap && Classify(Failure) != RetryClass.Terminal)
                    { ResetRetry(false); Failure = AccountFailure.None; }
                    Publish(); return;
                }
                // A reattach is scheduled but not yet due, so this pass only publishes.
                if (!RetryDue) { Publish(); return; }
            }
            var tokens = _tokens!;
            var attachKey = (tokens.DesktopSessionId, _native.ConnectionGeneration);
            // A new connection generation that still shows exactly the attached binding is adopted
            // without a new ticket.
            if (_attachedConnection != attachKey.Item2 && HoldsAttachedBinding(status))
            { _attachedConnection = attachKey.Item2; DiagnosticTrail.Note("account",
                  $"transport adopted generation={attachKey.Item2} " +
                  $"native={status.ReconnectState}/{status.StatusCode}"); }
            // The status comes from the connection this App attached on. If it is connected or
            // still reconnecting, the attach stands and any bootstrap retry ends.
            if (_attachAttempt is { } attempt && attempt.Session == attachKey.Item1 &&
                attempt.Connection == attachKey.Item2 &&
                status.DesktopSessionId == tokens.DesktopSessionId)
            {
                if (status.Connected || status.ReconnectState == OnlineReconnectState.OnlineReconnectInProgress)
                {
                    _attachedConnection = attachKey.Item2;
                    if (_retryWork == RetryWork.Bootstrap) { ResetRetry(status.Connected); Failure = AccountFailure.None; }
                    Publish(); return;
                }
            }
            // A failed renewal supersedes same-generation native reconnect work.
            // Finish the bounded bootstrap policy instead of leaving a permanent,
            // adoption-only waiting state.
            if (_retryWork == RetryWork.Refresh) { Publish(); return; }
            // A generated session has a supervisor; the App observes it quietly.
            // This must happen for every settled generated status if no binding
            // is adopted yet, including the first lost-socket poll after launch.
            if (status.ReconnectState == OnlineReconnectState.OnlineReconnectInProgress &&
                status.DesktopSessionId == tokens.DesktopSessionId)
            { Publish(); return; }
            // Attach is needed when the connection generation changed, the session differs, or
            // native reports no usable binding.
            var needsAttach = _attachedConnection != attachKey.Item2 ||
                status.DesktopSessionId != tokens.DesktopSessionId ||
                status.StatusCode is "signed_out" or "identity_required" or "bootstrap_required";
            if (needsAttach || IsEndedAuthority(status) || Failure == AccountFailure.DevicePending ||
                _retryWork == RetryWork.Bootstrap ||
                (explicitRetry && !status.Connected))
            {
                // Each session and connection key is attached at most once in the background,
                // unless the retry is explicit or due.
                if (CanAttempt(RetryWork.Bootstrap, explicitRetry) &&
                    ((explicitRetry || RetryDue) ||
                    _bootstrapAttempt != attachKey))
                {
                    _bootstrapAttempt = attachKey;
                    DiagnosticTrail.Note("account",
                        $"attach reason={AttachReason(status, needsAttach, explicitRetry)} " +
                        $"generation={attachKey.Item2} native={status.ReconnectState}/{status.StatusCode}");
                    _attemptWork = RetryWork.Bootstrap;
                    await PrepareAsync(OnlineIdentityIntent.OnlineIdentityNormal, generation, ct);
                    // The key is taken again after PrepareAsync, because native may have moved to
                    // a new connection generation while preparing.
                    _bootstrapAttempt = (_tokens!.DesktopSessionId, _native.ConnectionGeneration);
                    await LoadAndAttachAsync(generation, ct);
                    AttachCompleted();
                }
            }
            Publish();
        }, resetFailure: false);
    }
    public async Task LogoutAsync()
    {
        // The access token and API are captured before ClearLocal, so provider logout can still be
        // sent after local state is gone.
        var access = _tokens?.AccessToken;
        var api = _api;
        var generation = BeginOperation();
        Operation = AccountOperation.Logout;
        _restorePending = false;
        _requiresLogin = false;
        ResetRetry();
        // Local state is cleared before the run is queued, so the UI shows signed-out at once even
        // if the gate is busy.
        ClearLocal();
        _absence = AccountAbsence.LoggedOut;
        Publish();
        await RunAsync(generation, async token =>
        {
            var local = AccountFailure.None;
            // Store, native and provider cleanup each run even if an earlier one failed. The first
            // local failure is the one reported.
            try { await ClearStoreAsync(token); } catch (AccountException) { local = AccountFailure.StorageUnavailable; }
            // Remove the native grant locally even when provider logout is uncertain.
            try { NativeStatus = await Current(_native.DetachAsync(token), generation, token); }
            catch (AccountException failure) { local = failure.Failure; }
            catch (Exception) { local = AccountFailure.ServiceUnavailable; }
            // Provider logout is limited to 15 s. A timeout or error only reports
            // RemoteLogoutUncertain when no local failure happened, while cancellation of the
            // operation itself is rethrown.
            if (access is not null && api is not null)
                 try { await api.LogoutAsync(access, token).WaitAsync(TimeSpan.FromSeconds(15), token);
                      // App session cleanup is idempotent. Native local ownership has
                      // already been released, so an expired cancellation timer cannot
                      // pretend that a completed provider request was locally unsafe.
                      Check(generation, token); }
                 catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
                 catch (Exception) { if (local == AccountFailure.None) local = AccountFailure.RemoteLogoutUncertain; }
            if (local != AccountFailure.None) throw new AccountException(local);
        }, resetFailure: true);
    }
    public void CancelLogin()
    {
        // Cancels only when the current generation is still the login's, so a later restore or
        // logout is not cancelled.
        if (_loginGeneration == _generation) Cancel();
    }
    public void Cancel()
    {
        // Bumping the generation makes every in-flight continuation fail its Check. IsBusy is
        // cleared here because the cancelled run's finally no longer matches the current
        // generation.
        BeginOperation();
        Operation = AccountOperation.None;
        ResetRetry();
        IsBusy = false;
        Failure = AccountFailure.Cancelled;
        Publish();
    }
    private long BeginOperation()
    {
        _statusRefreshPending = false;
        _endedAuthorityChecks = 0;
        _contextRetryAt = null;
        // Authority-deadline tracking restarts per operation, and UpdateStatusObservation rebuilds
        // it from the next status.
        _authorityDeadline = _authorityVerifyAt = _authorityVerifiedThrough = null;
        var old = _operation;
        _operation = new CancellationTokenSource();
        // The generation is bumped before the old source is cancelled, so continuations that run
        // synchronously on cancellation already see themselves as stale.
        var generation = ++_generation;
        _statusWatchCancellation?.Cancel();
        old.Cancel();
        old.Dispose();
        _ownershipUnavailable = false;
        return generation;
    }
    private async Task RunAsync(long generation, Func<CancellationToken, Task> action, bool resetFailure = true)
    {
        // The token is captured at call time. A BeginOperation while waiting for the gate cancels
        // it, and the run ends as cancelled.
        var token = _operation.Token;
        _pendingRuns++;
        var entered = false;
        try
        {
            await _gate.WaitAsync(token);
            entered = true;
            Check(generation, token);
            // Ownership is acquired once and kept across runs. A handle obtained after the
            // generation moved on is disposed at once.
            if (_sessionOwnership is null)
            {
                var ownership = await _store.AcquireOwnershipAsync(token);
                try { Check(generation, token); }
                catch { ownership.Dispose(); throw; }
                _sessionOwnership = ownership;
            }
            IsBusy = true;
            // Created per busy period. The finally completes it so the status watch can continue
            // after the run.
            _operationIdle ??= new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _attemptWork = RetryWork.None;
            // Background refresh and access-token refresh pass resetFailure false, so an earlier
            // failure stays visible until work actually succeeds.
            if (resetFailure) Failure = AccountFailure.None;
            Publish();
            await action(token);
            Check(generation, token);
        }
        catch (OperationCanceledException)
        {
            // Only the current generation reports Cancelled. A superseded run leaves its
            // successor's Failure untouched.
            if (generation == _generation) Failure = AccountFailure.Cancelled;
        }
        catch (Exception error)
        {
            if (generation == _generation)
            {
                // Non-account exceptions are reported as Network.
                Failure = error is AccountException account ? account.Failure : AccountFailure.Network;
                _ownershipUnavailable = Failure == AccountFailure.SessionInUse;
                // A server Retry-After becomes an absolute hold that later schedules and
                // CanAttempt respect.
                if (error is AccountException retryable && retryable.RetryAfter is { } retryAfter)
                    _retryNotBefore = _time.GetUtcNow() + retryAfter;
                RecordRetryFailure();
                // A terminal rejection wipes the session if there are no tokens, the tokens came
                // from this generation, or this was background work. The store is cleared with no
                // token so it completes after cancellation, then native is detached while
                // ownership is held.
                if (error is AccountException terminal && terminal.Rejection == AccountRejection.Terminal && (_tokens is null ||
                    _tokensGeneration == generation || !resetFailure))
                {
                    ClearLocal();
                    Publish();
                    try
                    {
                        await ClearStoreAsync(CancellationToken.None);
                    }
                    catch (AccountException)
                    {
                        if (generation == _generation) Failure = AccountFailure.StorageUnavailable;
                    }
                    if (generation == _generation && _sessionOwnership is not null)
                    {
                        try
                        {
                            NativeStatus = await Current(_native.DetachAsync(token), generation, token);
                        }
                        catch (Exception detachError)
                        {
                            if (generation == _generation)
                                Failure = detachError is AccountException detach ?
                                    detach.Failure : AccountFailure.ServiceUnavailable;
                        }
                    }
                }
            }
        }
        finally
        {
            _pendingRuns--;
            // Ownership stays while other runs are queued, a session exists, or a pending restore
            // has a retry scheduled. Otherwise the handle is released.
            if (_pendingRuns == 0 && !HasSession && !(_restorePending && _retryAt is not null))
            {
                _sessionOwnership?.Dispose();
                _sessionOwnership = null;
            }
            if (entered) _gate.Release();
            // Busy state, the idle signal and a deferred status read belong only to the current
            // generation. A superseded run skips them.
            if (generation == _generation)
            {
                IsBusy = false;
                _operationIdle?.TrySetResult();
                _operationIdle = null;
                if (!IsInteractive) Operation = AccountOperation.None;
                // A status change deferred during the run becomes one forced read about a second
                // later, rather than a nested refresh.
                if (_statusRefreshPending)
                {
                    _statusRefreshPending = false;
                    RequestFeatureStatusRefresh(true);
                }
                Publish();
            }
        }
    }
    private async Task PrepareAsync(OnlineIdentityIntent intent, long generation, CancellationToken token)
    {
        // Native prepares the identity. Both origins must pass validation, and the key, thumbprint
        // and boot nonce must have exact byte lengths before the identity is kept.
        var identity = await Current(_native.PrepareAsync(intent, token), generation, token);
        var api = DesktopAuthProtocol.ValidateOrigin(identity.ApiBaseUrl);
        DesktopAuthProtocol.ValidateOrigin(identity.SiteBaseUrl);
        if (identity.PublicKeySpki.Length != 91 || identity.DeviceKeyThumbprint.Length != 32 ||
            identity.ServiceBootNonce.Length != 32)
            throw new AccountException(AccountFailure.InvalidResponse);
        _identity = identity;
        // The API client is replaced only when the origin changes. The old client is disposed
        // first.
        if (_api?.ApiOrigin != api)
        {
            _api?.Dispose();
            _api = _apiFactory(api);
        }
    }
    private async Task RotateAsync(RememberedSession remembered, long generation, CancellationToken token)
    {
        ValidateRememberedSession(remembered);
        // Sessions that support recovery go through the pending-token path. Others use a
        // single-use refresh below.
        if (remembered.RefreshRecoverySupported)
        {
            await RotateRecoverablyAsync(remembered, generation, token);
            return;
        }
        var (refresh, sessionId, _, _) = remembered;
        var challenge = await Current(_api!.ChallengeAsync("refresh", sessionId, null, token), generation, token);
        var proof = await Current(_native.ProveAsync(new DeviceProofRequest
        {
            Purpose = DeviceProofPurpose.DeviceProofRefresh,
            ChallengeId = challenge.ChallengeId,
            Challenge = challenge.Challenge,
            DesktopSessionId = sessionId
        }, token), generation, token);
        // The store is cleared before the refresh token is spent. If the call fails,
        // _requiresLogin is set and the schedule cleared, so only a new login can continue.
        await ClearStoreAsync(token);
        Check(generation, token);
        _attemptWork = RetryWork.None;
        _tokens = null;
        DesktopTokens tokens;
        try { tokens = await Current(_api.RefreshAsync(refresh, challenge.ChallengeId, proof, token), generation,
                  token); }
        catch
        {
            if (generation == _generation)
            { _requiresLogin = true; _restorePending = false; ResetRetry(); }
            throw;
        }
        // The new tokens must keep the same desktop session and stay within the remembered
        // absolute session limit.
        if (tokens.DesktopSessionId != sessionId || !WithinSessionLimit(tokens, remembered))
            throw new AccountException(AccountFailure.InvalidResponse);
        await AcceptTokensAsync(tokens, generation, token);
    }
    private async Task RotateRecoverablyAsync(RememberedSession remembered, long generation,
        CancellationToken token)
    {
        // An existing pending token is reused, so a retry after a lost response sends the same
        // value. A new one is 32 random bytes encoded as unpadded base64url, 43 characters.
        var pending = remembered with
        {
            PendingRefreshToken = remembered.PendingRefreshToken is not null ? remembered.PendingRefreshToken :
                Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
                    .TrimEnd('=').Replace('+', '-').Replace('/', '_')
        };
        try
        {
            // The pending session is persisted before the network call, so after a crash or a lost
            // response the restore path can finish the same rotation. With RememberMe off, the
            // store is cleared instead.
            if (RememberMe) await _store.SaveAsync(pending, token);
            else await _store.ClearAsync(token);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception) { throw new AccountException(AccountFailure.StorageUnavailable); }
        try { Check(generation, token); }
        catch (OperationCanceledException)
        {
            // A cancellation here removes the stored pending session, except when cancelled by
            // exit in this generation.
            if (_exitGeneration != generation) await ClearStoreAsync(CancellationToken.None);
            throw;
        }
        _pendingRefresh = pending;
        var challenge = await Current(_api!.ChallengeAsync("refresh", pending.DesktopSessionId, null, token),
            generation, token);
        var proof = await Current(_native.ProveAsync(new DeviceProofRequest
        {
            Purpose = DeviceProofPurpose.DeviceProofRefresh,
            ChallengeId = challenge.ChallengeId,
            Challenge = challenge.Challenge,
            DesktopSessionId = pending.DesktopSessionId
        }, token), generation, token);
        // The current refresh token and the pending one are sent together. The response must adopt
        // exactly the pending token and the same session within the remembered limit.
        var tokens = await Current(_api.RefreshRecoverablyAsync(pending.RefreshToken,
            pending.PendingRefreshToken, challenge.ChallengeId, proof, token), generation, token);
        if (tokens.RefreshToken != pending.PendingRefreshToken || !tokens.RefreshRecoverySupported ||
            tokens.DesktopSessionId != pending.DesktopSessionId || !WithinSessionLimit(tokens, pending))
            throw new AccountException(AccountFailure.InvalidResponse);
        await AcceptTokensAsync(tokens, generation, token);
    }
    private async Task AcceptTokensAsync(DesktopTokens tokens, long generation, CancellationToken token)
    {
        // Tokens must have a secret-shaped refresh token, an access token of 1 to 8192 characters,
        // GUID session and device ids, both expiries in the future with access ending no later
        // than refresh, and a known device assurance value.
        if (!DesktopAuthProtocol.IsSecret(tokens.RefreshToken) ||
            tokens.AccessToken is not { Length: > 0 and <= 8192 } ||
            !Guid.TryParseExact(tokens.DesktopSessionId, "D", out _) ||
            !Guid.TryParseExact(tokens.DeviceId, "D", out _) ||
            tokens.ExpiresAt <= _time.GetUtcNow() || tokens.RefreshTokenExpiresAt <= _time.GetUtcNow() ||
            tokens.ExpiresAt > tokens.RefreshTokenExpiresAt ||
            tokens.DeviceAssurance is not ("software" or "tpm_attested"))
            throw new AccountException(AccountFailure.InvalidResponse);
        Check(generation, token);
        try
        {
            if (RememberMe) await _store.SaveAsync(Remember(tokens), token);
            else await _store.ClearAsync(token);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            // If saving fails, the store is cleared within 3 s, unless a pending session is
            // stored, which must remain for recovery. Either way StorageUnavailable is raised.
            if (_pendingRefresh is null)
            {
                try
                {
                    await _store.ClearAsync(CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(3));
                }
                catch (Exception)
                {
                }
            }
            throw new AccountException(AccountFailure.StorageUnavailable);
        }
        try { Check(generation, token); }
        catch (OperationCanceledException)
        {
            // Cancelled after a save, the stored session is cleared, except when exit cancelled
            // this generation.
            if (_exitGeneration != generation) await ClearStoreAsync(CancellationToken.None);
            throw;
        }
        // The tokens become live only after persistence and a current-generation check. The
        // pending session and the login requirement are dropped together.
        _tokens = tokens;
        _absence = AccountAbsence.Lost;
        _pendingRefresh = null;
        _requiresLogin = false;
        _tokensGeneration = generation;
        Failure = AccountFailure.None;
    }
    private async Task LoadAndAttachAsync(long generation, CancellationToken token)
    {
        var tokens = _tokens ?? throw new AccountException(AccountFailure.SessionExpired);
        // The bootstrap key is recorded only when the device is admitted. Otherwise the
        // DevicePending check below clears it.
        if (DeviceAvailableAt <= _time.GetUtcNow())
            _bootstrapAttempt = (tokens.DesktopSessionId, _native.ConnectionGeneration);
        // The profile must describe the same session and device as the tokens before it is
        // published.
        Profile = await WithAccessAsync(access => _api!.ProfileAsync(access, token), generation, token);
        if (Profile.DesktopSessionId != tokens.DesktopSessionId || Profile.DeviceId != tokens.DeviceId)
            throw new AccountException(AccountFailure.InvalidResponse);
        Publish();
        // Login may finish while an admit-after hold is still active; keep the
        // verified profile visible, but never attach a returned ticket early.
        if (DeviceAvailableAt > _time.GetUtcNow())
        {
            _bootstrapAttempt = null;
            throw new AccountException(AccountFailure.DevicePending);
        }
        // The boot nonce from the prepared identity is sent as base64 in both the bootstrap
        // challenge and the ticket request, tying the ticket to the prepared native identity.
        var nonce = Convert.ToBase64String(_identity!.ServiceBootNonce.Span);
        var challenge = await WithAccessAsync(_ => _api!.ChallengeAsync("bootstrap", tokens.DesktopSessionId,
            nonce, token), generation, token);
        var proof = await Current(_native.ProveAsync(new DeviceProofRequest
        {
            Purpose = DeviceProofPurpose.DeviceProofBootstrap,
            ChallengeId = challenge.ChallengeId,
            Challenge = challenge.Challenge,
            DesktopSessionId = tokens.DesktopSessionId
        }, token), generation, token);
        var ticket = await WithAccessAsync(access => _api!.TicketAsync(access, nonce, challenge.ChallengeId,
                      proof, token), generation, token);
        // The remote rotation triggered by a Native hint can replace these
        // immutable tokens while validation is still running. Attach only the
        // binding visible when that validation completes, even if its value is
        // byte-for-byte identical.
        tokens = _tokens ?? throw new AccountException(AccountFailure.SessionExpired);
        byte[] thumbprint;
        try { thumbprint = Convert.FromBase64String(ticket.DeviceKeyThumbprint); }
        catch (FormatException) { throw new AccountException(AccountFailure.InvalidResponse); }
        // The ticket must carry the identity's 32-byte thumbprint, a nonzero revision written only
        // with digits, and the same session, device and account subject.
        if (thumbprint.Length != 32 ||
            !_identity!.DeviceKeyThumbprint.Span.SequenceEqual(thumbprint) ||
            !ulong.TryParse(ticket.BusinessRevision, System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture, out var revision) || revision == 0 ||
            ticket.DesktopSessionId != tokens.DesktopSessionId ||
            ticket.DeviceId != tokens.DeviceId || ticket.Subject != Profile.AccountId)
            throw new AccountException(AccountFailure.InvalidResponse);
        // The attach key is recorded before the native call, so a status that arrives while it
        // runs can match it in RefreshCoreAsync.
        _attachAttempt = (tokens.DesktopSessionId, _native.ConnectionGeneration);
        var status = await Current(_native.AttachAsync(new AttachOnlineSessionRequest
        {
            LicenseSessionId = ticket.LicenseSessionId,
            Ticket = ticket.Ticket,
            DesktopSessionId = ticket.DesktopSessionId,
            DeviceId = ticket.DeviceId,
            Subject = ticket.Subject,
            DeviceKeyThumbprint = Google.Protobuf.ByteString.CopyFrom(thumbprint),
            BusinessRevision = revision,
            SessionExpiresAtMs = tokens.RefreshTokenExpiresAt.ToUnixTimeMilliseconds()
        }, token), generation, token);
        NativeStatus = status;
        _attachedConnection = _native.ConnectionGeneration;
        // The binding is remembered only when native names a service instance and reports the
        // ticket's session. Otherwise later adoption is not possible.
        _attachedBinding = status.ServiceInstanceId.Length > 0 && status.DesktopSessionId == ticket.DesktopSessionId
            ? (status.ServiceInstanceId, ticket.DesktopSessionId, ticket.LicenseSessionId,
                ticket.DeviceId, ticket.Subject) : null;
        Failure = AccountFailure.None;
        Publish();
    }
    /// <summary>
    /// True only when the status still names the attached service instance, session, license
    /// session, device and subject, that session is the live one, and native is connected or
    /// reconnecting without an ended or signed-out code.
    /// </summary>
    private bool HoldsAttachedBinding(OnlineLicenseStatusResult status) =>
        _attachedBinding is { } expected && _tokens is { } tokens &&
        status.ServiceInstanceId.Length > 0 &&
        status.ServiceInstanceId == expected.Service &&
        status.DesktopSessionId == expected.DesktopSession &&
        expected.DesktopSession == tokens.DesktopSessionId &&
        status.LicenseSessionId == expected.LicenseSession &&
        status.DeviceId == expected.Device && status.Subject == expected.Subject &&
        (status.Connected || status.ReconnectState == OnlineReconnectState.OnlineReconnectInProgress) &&
        !IsEndedAuthority(status) &&
        status.StatusCode is not ("signed_out" or "identity_required" or "bootstrap_required");

    /// <summary>
    /// Returns the first matching reason in this priority order, for the diagnostic note only.
    /// </summary>
    private string AttachReason(OnlineLicenseStatusResult status, bool needsAttach, bool explicitRetry) =>
        status.DesktopSessionId != _tokens?.DesktopSessionId ? "session" :
        status.StatusCode is "signed_out" or "identity_required" or "bootstrap_required" ? status.StatusCode :
        IsEndedAuthority(status) ? "ended_authority" :
        Failure == AccountFailure.DevicePending ? "device_pending" :
        needsAttach && _attachedBinding is { } binding && binding.Service != status.ServiceInstanceId
            ? "service_instance" :
        needsAttach ? "transport" :
        _retryWork == RetryWork.Bootstrap ? "retry" :
        explicitRetry ? "explicit" : "other";
    /// <summary>
    /// On an access rejection, rotates once and repeats the call with the new access token. A
    /// second access rejection becomes Network, so the loop never repeats.
    /// </summary>
    private async Task<T> WithAccessAsync<T>(Func<string, Task<T>> call, long generation, CancellationToken token)
    {
        var tokens = _tokens ?? throw new AccountException(AccountFailure.SessionExpired);
        try { return await Current(call(tokens.AccessToken), generation, token); }
        catch (AccountException failure) when (failure.Rejection == AccountRejection.Access) { }
        // A burned one-use ticket rotates once and then never races the response committed
        // by the first service instance. Clock/device/terminal reasons remain fail-closed.
        await RotateAsync(_pendingRefresh ?? Remember(tokens), generation, token);
        var renewed = _tokens?.AccessToken ?? throw new AccountException(AccountFailure.SessionExpired);
        try { return await Current(call(renewed), generation, token); }
        catch (AccountException failure) when (failure.Rejection == AccountRejection.Access)
            { throw new AccountException(AccountFailure.Network); }
    }
    private async Task ClearStoreAsync(CancellationToken token)
    {
        // Store clearing is limited to 3 s. Timeouts and store errors both become
        // StorageUnavailable, and cancellation passes through.
        try { await _store.ClearAsync(token).WaitAsync(TimeSpan.FromSeconds(3), token); }
        catch (OperationCanceledException) { throw; }
        catch (Exception) { throw new AccountException(AccountFailure.StorageUnavailable); }
    }
    private async Task<T> Current<T>(Task<T> task, long generation, CancellationToken token)
    {
        // Waits for the task or cancellation, then rejects the value if the generation changed
        // meanwhile.
        var value = await task.WaitAsync(token);
        Check(generation, token);
        return value;
    }
    private void Check(long generation, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // Exit and superseded generations are both reported as cancellation, using the operation's
        // token.
        if (_closed || generation != _generation) throw new OperationCanceledException(token);
    }
    /// <summary>Latest admit-after hold after profile onboarding may have released cached credentials.</summary>
    public DateTimeOffset DeviceAvailableAt => _tokens is not { } tokens ? DateTimeOffset.MinValue :
        Profile is { } profile && profile.DesktopSessionId == tokens.DesktopSessionId &&
        profile.DeviceAvailableAt > tokens.DeviceAvailableAt ? profile.DeviceAvailableAt : tokens.DeviceAvailableAt;
    /// <summary>
    /// Clears session, profile and attach tracking, and shows a fresh signed-out status. The retry
    /// schedule and the store are left to the caller.
    /// </summary>
    private void ClearLocal()
    {
        _endedAuthorityChecks = 0;
        _bootstrapAttempt = null;
        _attachAttempt = null;
        _contextFailure = false;
        _tokens = null;
        _pendingRefresh = null;
        Profile = null;
        NativeStatus = new OnlineLicenseStatusResult { StatusCode = "signed_out" };
        _attachedConnection = -1;
        _attachedBinding = null;
    }
    private void Publish()
    {
        // Deadlines and the watch are updated first, so the maintenance timer and Changed handlers
        // see current values.
        UpdateStatusObservation();
        ScheduleMaintenance();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void StopForExit()
    {
        if (_closed) return;
        // The generation is recorded before BeginOperation bumps it, so that generation's
        // cancellations keep the stored pending session.
        _exitGeneration = _generation;
        _closed = true;
        // Its task dispatches Retry through this coordinator's ordered gate.
        CancelMaintenanceWait(_maintenanceWait);
        _maintenanceLifetime.Cancel();
        BeginOperation();
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed) return;
        _disposed = true;
        StopForExit();
        // Timer and watch tasks are awaited before native and the API are disposed, so none of
        // them touches disposed objects. The gate is held while the last resources are released.
        await _maintenanceTask;
        await _statusWatchTask;
        if (_native is IOnlineStatusWatchGateway watch) await watch.DisposeAsync();
        await _gate.WaitAsync();
        try
        {
            _api?.Dispose();
            _tokens = null;
            _sessionOwnership?.Dispose();
            _sessionOwnership = null;
        }
        finally { _gate.Release(); }
        _operation.Dispose();
    }

    internal event EventHandler? ContextRetryDue;
    internal void ScheduleContextRetry(DateTimeOffset? at)
    {
        // A repeated or post-exit request leaves the timer alone.
        if (_closed || _contextRetryAt == at) return;
        _contextRetryAt = at;
        ScheduleMaintenance();
    }

    internal void RequestFeatureStatusRefresh(bool forceRead = false)
    {
        // Only one feature-status read can be pending at a time. An active watch makes unforced
        // requests unnecessary.
        if (_closed || _featureStatusAt is not null) return;
        // An established bidirectional watch supplies its own verified freshness
        // signal. Client monotonic-clock heartbeats are only the bounded fallback.
        if (!forceRead && _statusWatchCancellation is not null) return;
        // The read is scheduled about a second out, so a burst of requests becomes one maintenance
        // run.
        _featureStatusAt = _time.GetUtcNow().AddSeconds(1);
        ScheduleMaintenance();
    }

    internal void CancelFeatureStatusRefresh()
    {
        if (_featureStatusAt is null) return;
        _featureStatusAt = null;
        // Re-arms the timer without the cancelled read, unless closed.
        if (!_closed) ScheduleMaintenance();
    }

    /// <summary>Arms local background work only after the welcome shell's first
    /// status obligation has settled, preventing scheduler starvation.</summary>
    public void StartBackgroundMaintenance()
    {
        // Until this runs, ScheduleMaintenance does nothing and the status watch is not allowed.
        if (_closed) return;
        _maintenanceStarted = true;
        UpdateStatusObservation();
        ScheduleMaintenance();
    }

    /// <summary>Restores may already have a recoverable next wake. Connectivity returning must
    /// not wait for it, but one bounded event cannot push that wake later or run twice.</summary>
    public Task NotifyConnectivityRestoredAsync(string trigger = "connectivity")
    {
        // Connectivity does not interrupt login, a required login, or a device admit-after hold.
        if (_closed || IsInteractive || _requiresLogin || DeviceAvailableAt > _time.GetUtcNow())
            return Task.CompletedTask;
        // During a run, the wake is deferred into the single read performed after the run.
        if (IsBusy)
        {
            _statusRefreshPending = true;
            return Task.CompletedTask;
        }
        // A wake is worth handling only for a non-terminal pending automatic retry, or a session
        // without a terminal failure.
        var restore = IsAutomaticRetryPending && Classify(Failure) != RetryClass.Terminal;
        var session = HasSession && (Failure == AccountFailure.None ||
            Classify(Failure) != RetryClass.Terminal);
        if (!restore && !session) return Task.CompletedTask;
        // Wakes closer than 10 s to the previous one are dropped, so a flapping network causes one
        // run.
        if (_lastConnectivityWake is { } last &&
            _time.GetElapsedTime(last) < TimeSpan.FromSeconds(10)) return Task.CompletedTask;
        _lastConnectivityWake = _time.GetTimestamp();
        if (restore)
        {
            var now = _time.GetUtcNow();
            // A pending automatic retry is pulled forward to now, but never before an active
            // server Retry-After.
            _retryAt = _retryNotBefore is { } server && server > now ? server : now;
        }
        Trace("wake", Classify(Failure), trigger);
        // Runs as explicit and as a connectivity wake, so an exhausted native reconnect attaches
        // directly.
        return RefreshCoreAsync(CancellationToken.None, true, true);
    }
    /// <summary>
    /// Computes the earliest due time from the retry schedule, pending read, context retry,
    /// authority check and token ends, and keeps one timer for it. Nothing is armed while busy,
    /// interactive, requiring login, without ownership or closed.
    /// </summary>
    private void ScheduleMaintenance()
    {
        if (!_maintenanceStarted) return;
        DateTimeOffset? deadline = null;
        void Include(DateTimeOffset at)
        {
            if (deadline is not { } current || at < current) deadline = at;
        }
        void IncludeEnd(DateTimeOffset at, DateTimeOffset? consumed)
        {
            if (at != consumed) Include(at);
        }
        if (!_closed && !IsBusy && !IsInteractive && !_requiresLogin && !_ownershipUnavailable)
        {
            // A pending automatic wake may be rescheduled only to the server-provided
            // blackout. Do not move a retry due now to an older backoff, and never adopt
            // an older network wake deadline.
            if (_retryNotBefore is { } blackout && _retryAt is { } scheduled &&
                scheduled < blackout && IsServerWork(_retryWork)) _retryAt = blackout;
            deadline = _retryAt;
            if (_featureStatusAt is { } refresh) Include(refresh);
            // A native-reconnecting session is operated by that native supervisor. The
            // App still keeps its own in-flight get_status work and re-armed timers.
            // A verified recovery note keeps App maintenance enabled without asking
            // the waiting Native supervisor to schedule a generated retry.
            if (HasSession && NativeStatus.ReconnectState != OnlineReconnectState.OnlineReconnectExhausted &&
                Failure is AccountFailure.None or AccountFailure.Network or AccountFailure.ServiceUnavailable &&
                _contextRetryAt is { } context) Include(context);
            // An authority verification waits while any retry is scheduled, since that retry also
            // refreshes status.
            if (_authorityVerifyAt is { } authority && _retryAt is null) Include(authority);
            if (_pendingRefresh is { } pending) IncludeEnd(pending.AbsoluteExpiresAt, _consumedPendingEnd);
            if (_tokens is { } tokens)
            {
                IncludeEnd(tokens.RefreshTokenExpiresAt, _consumedRefreshEnd);
                // The access-token wake comes 45 s before expiry, matching the rotation allowance.
                // It is skipped while a refresh or status retry already owns the schedule.
                if (_retryWork is not (RetryWork.Refresh or RetryWork.Status) &&
                    tokens.ExpiresAt < tokens.RefreshTokenExpiresAt)
                    IncludeEnd(tokens.ExpiresAt.AddSeconds(-45), _consumedAccessEnd);
                if (DeviceAvailableAt > _time.GetUtcNow() && _retryWork == RetryWork.None) Include(DeviceAvailableAt);
            }
        }
        // An unchanged deadline keeps its running wait. Otherwise the old wait is cancelled and a
        // new one linked to the lifetime source starts.
        if (_maintenanceAt == deadline) return;
        CancelMaintenanceWait(_maintenanceWait);
        _maintenanceWait = null;
        _maintenanceAt = deadline;
        if (deadline is not { } at) return;
        var wait = CancellationTokenSource.CreateLinkedTokenSource(_maintenanceLifetime.Token);
        _maintenanceWait = wait;
        _maintenanceTask = WaitForMaintenanceAsync(at, wait);
    }
    private static void CancelMaintenanceWait(CancellationTokenSource? wait)
    {
        // A scheduler callback may do synchronous predecessor cleanup and then
        // observe that its source was disposed concurrently.
        try { wait?.Cancel(); }
        catch (ObjectDisposedException) { }
    }
    /// <summary>
    /// Minimum spacing between maintenance runs.
    /// </summary>
    internal static readonly TimeSpan MaintenanceFloor = TimeSpan.FromSeconds(1);
    private async Task WaitForMaintenanceAsync(DateTimeOffset at, CancellationTokenSource cancellation)
    {
        try
        {
            // Example of the floor: a deadline due now with the last run 300 ms ago gives a delay
            // of 0 against a floor of 700 ms, so the wait is 700 ms. Non-positive delays wait 1
            // ms.
            var delay = at - _time.GetUtcNow();
            if (_lastMaintenanceRun is { } last &&
                MaintenanceFloor - _time.GetElapsedTime(last) is var floor && floor > delay) delay = floor;
            await Task.Delay(delay > TimeSpan.Zero ? delay : TimeSpan.FromMilliseconds(1), _time, cancellation.Token);
            // A wait that a newer schedule replaced returns without work.
            if (_closed || _maintenanceWait != cancellation) return;
            _maintenanceAt = null;
            _maintenanceWait = null;
            _lastMaintenanceRun = _time.GetTimestamp();
            var now = _time.GetUtcNow();
            // Expiries that have passed are marked consumed, so ScheduleMaintenance does not
            // schedule them again.
            if (_tokens is { } expiringRefresh && expiringRefresh.RefreshTokenExpiresAt <= now)
                _consumedRefreshEnd = expiringRefresh.RefreshTokenExpiresAt;
            if (_tokens is { } expiringAccess && expiringAccess.ExpiresAt.AddSeconds(-45) <= now)
                _consumedAccessEnd = expiringAccess.ExpiresAt.AddSeconds(-45);
            if (_pendingRefresh is { } expiringPending && expiringPending.AbsoluteExpiresAt <= now)
                _consumedPendingEnd = expiringPending.AbsoluteExpiresAt;
            var generation = _generation;
            // A due context retry is cleared first and raised only after the refresh, and only if
            // the generation did not change and a session remains.
            var retryContext = _contextRetryAt is { } contextRetry && contextRetry <= _time.GetUtcNow();
            if (retryContext) _contextRetryAt = null;
            if (_featureStatusAt is { } refreshAt && refreshAt <= _time.GetUtcNow()) _featureStatusAt = null;
            // A passed verification time marks the current deadline as verified, so an unchanged
            // deadline is not checked again.
            if (_authorityVerifyAt is { } due && due <= _time.GetUtcNow())
            { _authorityVerifiedThrough = _authorityDeadline; _authorityVerifyAt = null; }
            await RefreshAsync(cancellation.Token);
            if (retryContext && !_closed && generation == _generation && HasSession)
                ContextRetryDue?.Invoke(this, EventArgs.Empty);
        }
        catch (OperationCanceledException) { }
        finally { cancellation.Dispose(); }
    }
    /// <summary>
    /// Builds the stored form of tokens for the current API origin. The absolute limit is stored
    /// only for sliding sessions.
    /// </summary>
    private RememberedSession Remember(DesktopTokens tokens) =>
        new(tokens.RefreshToken, tokens.DesktopSessionId, tokens.RefreshTokenExpiresAt, _api!.ApiOrigin.AbsoluteUri)
            {
                RefreshRecoverySupported = tokens.RefreshRecoverySupported,
                SessionPolicy = tokens.SessionPolicy,
                SessionAbsoluteLimit = tokens.IsSliding ? tokens.SessionAbsoluteExpiresAt : null
            };
    /// <summary>
    /// Non-sliding: the new refresh expiry may exceed the remembered absolute expiry by at most 1
    /// s. Sliding: the advertised absolute limit is required, must not exceed an inherited limit by
    /// over 1 s, and bounds the refresh expiry. Example: inherited 12:00:00, advertised 12:00:01,
    /// refresh 12:00:02 passes.
    /// </summary>
    internal static bool WithinSessionLimit(DesktopTokens tokens, RememberedSession remembered) =>
        !tokens.IsSliding ? tokens.RefreshTokenExpiresAt <= remembered.AbsoluteExpiresAt.AddSeconds(1) :
        tokens.SessionAbsoluteExpiresAt is not { } advertised ? false :
        remembered.SessionAbsoluteLimit is not { } inherited || advertised <= inherited.AddSeconds(1)
            ? tokens.RefreshTokenExpiresAt <= advertised.AddSeconds(1) : false;
    private static bool IsEndedAuthority(OnlineLicenseStatusResult status) =>
        status.StatusCode is "revoked" or "session_expired" or "license_session_ended";
    /// <summary>
    /// The first ended-authority status rotates immediately. Later ones within the same streak wait
    /// for an explicit retry or a due backoff, and a server hold always defers.
    /// </summary>
    private async Task<bool> VerifyEndedAuthorityAsync(long generation,
        bool explicitRetry, CancellationToken token)
    {
        if (ServerRetryHeld || _endedAuthorityChecks > 0 && !explicitRetry && !RetryDue)
        {
            // A deferred check arms one bootstrap retry using the connection backoff. With one
            // prior check, the delay is 2 s scaled to 1.8–2 s.
            if (_retryAt is null)
            {
                _retryWork = RetryWork.Bootstrap;
                _retryConnection = _native.ConnectionGeneration;
                _retryAt = _time.GetUtcNow() + ConnectionRetryDelay(_endedAuthorityChecks, TimeSpan.Zero);
            }
            return false;
        }
        _endedAuthorityChecks++;
        _attemptWork = RetryWork.Refresh;
        await RotateAsync(_pendingRefresh ?? Remember(_tokens!), generation, token);
        _attemptWork = RetryWork.None;
        // A successful rotation clears failure and the bootstrap key, so the attach logic after
        // this call attaches again on the same pass.
        if (_retryWork is RetryWork.Bootstrap or RetryWork.Refresh) ResetRetry(false);
        Failure = AccountFailure.None;
        _bootstrapAttempt = null;
        return true;
    }
    private static void ValidateRememberedSession(RememberedSession remembered)
    {
        // A remembered session needs a secret refresh token and a GUID session id. A pending token
        // is allowed only with recovery support, must be secret-shaped, and must differ from the
        // current token.
        if (!DesktopAuthProtocol.IsSecret(remembered.RefreshToken) ||
            !Guid.TryParseExact(remembered.DesktopSessionId, "D", out _) ||
            remembered.PendingRefreshToken is not null &&
            (!remembered.RefreshRecoverySupported || !DesktopAuthProtocol.IsSecret(remembered.PendingRefreshToken) ||
             remembered.PendingRefreshToken == remembered.RefreshToken))
            throw new AccountException(AccountFailure.InvalidResponse);
    }
    public AccountOperation Operation { get; private set; }
    public bool IsInteractive => _loginGeneration == _generation;
    public bool IsSessionRestorePending => _restorePending;
    public bool IsAutomaticRetryPending => _retryAt is not null;
    /// <summary>
    /// Absence is reported only when nothing is in progress or held. Otherwise it is Unknown.
    /// </summary>
    public AccountAbsence Absence => HasSession || _restorePending || IsBusy || IsInteractive ||
        Operation != AccountOperation.None ? AccountAbsence.Unknown : _absence;
    public AccountDisplayState DisplayState
    {
        get
        {
            // States are checked in priority order: the active flow, then failures needing action,
            // then sign-out, device hold, reconnecting, retry availability and connection.
            if (IsInteractive) return AccountDisplayState.SigningIn;
            if (Operation == AccountOperation.Restore) return AccountDisplayState.Restoring;
            if (Operation == AccountOperation.Logout) return AccountDisplayState.SigningOut;
            if (Failure == AccountFailure.RecoveryRequired) return AccountDisplayState.RecoveryRequired;
            if (Failure is AccountFailure.InvalidResponse or AccountFailure.StorageUnavailable or
                AccountFailure.ServiceUpdateRequired or AccountFailure.Unconfigured or
                AccountFailure.TenantUnavailable or AccountFailure.DeviceProofTimeInvalid or
                AccountFailure.RequestRejected) return AccountDisplayState.ActionRequired;
            if (_requiresLogin || Failure is AccountFailure.SessionExpired or AccountFailure.Revoked) return AccountDisplayState.SignedOut;
            if (DeviceAvailableAt > _time.GetUtcNow()) return AccountDisplayState.WaitingForDevice;
            // Controls may already disable, but an active reconnect is a Native fact.
            if (_retryAt is not null || HasSession &&
                NativeStatus.ReconnectState == OnlineReconnectState.OnlineReconnectInProgress) return AccountDisplayState.Reconnecting;
            if (_retryWork != RetryWork.None || _contextFailure || Failure == AccountFailure.SessionInUse ||
                HasSession && NativeStatus.ReconnectState == OnlineReconnectState.OnlineReconnectExhausted)
                return AccountDisplayState.RetryAvailable;
            if (!HasSession) return AccountDisplayState.SignedOut;
            return NativeStatus.Connected ? AccountDisplayState.SignedIn : AccountDisplayState.Reconnecting;
        }
    }
    public void SetContextFailure(bool failed)
    {
        // Publishes only on a real change.
        if (_contextFailure == failed) return;
        _contextFailure = failed;
        Publish();
    }
    private void ResetRetry(bool connectionRecovered = true)
    {
        // Always drops scheduled work and its wake. Only a recovered connection also clears the
        // failure count, the streak start and the server hold.
        _retryWork = _statusInterruptedWork = RetryWork.None; _retryAt = null;
        if (connectionRecovered)
        {
            _retryFailures = 0;
            _retryStartedAt = null;
            _retryNotBefore = null;
        }
        _retryConnection = _native.ConnectionGeneration;
    }
    internal enum RetryClass { Transient, Slow, Terminal }
    /// <summary>
    /// Transient failures use the connection backoff. Slow failures switch to about a minute after
    /// two attempts. Anything unlisted is terminal and stops automatic retries.
    /// </summary>
    internal static RetryClass Classify(AccountFailure failure) => failure switch
    {
        AccountFailure.Network or AccountFailure.StorageUnavailable or
            AccountFailure.ServiceUnavailable or AccountFailure.CleanupPending or
            AccountFailure.IdentityProviderUnavailable => RetryClass.Transient,
        AccountFailure.Cancelled or AccountFailure.InvalidResponse or
            AccountFailure.ServiceUpdateRequired or AccountFailure.DeviceProofTimeInvalid or
            AccountFailure.RequestRejected => RetryClass.Slow,
        _ => RetryClass.Terminal
    };
    /// <summary>
    /// A narrower set than the Transient class: StorageUnavailable is left out, so it does not
    /// drive the guided recovery retry or the connection reset in RefreshCoreAsync.
    /// </summary>
    internal static bool IsTransient(AccountFailure failure) => failure is
        AccountFailure.Network or AccountFailure.ServiceUnavailable or
        AccountFailure.CleanupPending or AccountFailure.IdentityProviderUnavailable;
    private void RecordRetryFailure()
    {
        // DevicePending already has a native native-authoritative runner-up and is no
        // longer governed by this App transport schedule or its deadline log.
        if (_requiresLogin || Failure == AccountFailure.DevicePending)
        {
            ResetRetry();
            return;
        }
        var retryClass = Classify(Failure);
        // Path-independent domain decisions still need the attempt that caused them,
        // but must remain terminal rather than inheriting the surrounding schedule.
        // SessionInUse keeps its native policy schedule; DevicePending keeps its
        // native Admit After hold. An explicit App retry should not discard either.
        if (retryClass == RetryClass.Terminal)
        {
            if (_attemptWork != RetryWork.None) _retryWork = _attemptWork;
            _statusInterruptedWork = RetryWork.None;
            _retryAt = null;
            _retryFailures = 3;
            Trace("stop", retryClass);
            return;
        }
        // Failures outside tracked work, such as login steps before the work is tagged, do not
        // schedule a retry.
        if (_attemptWork == RetryWork.None) return;
        // An established session may enter reconnect while a later status request
        // is still open. Preserve the already-settled restore/bootstrap/refresh
        // work rather than replacing it with diagnostic Status.
        if (_attemptWork == RetryWork.Status && _retryWork is not (RetryWork.None or RetryWork.Status))
            _statusInterruptedWork = _retryWork;
        _retryWork = _attemptWork;
        _retryConnection = _native.ConnectionGeneration;
        _retryFailures++;
        // With a session or pending restore, the delay follows RetryDelay with jitter. Without
        // one, retries come after 2 s, then 5 s, and the third failure stops.
        if (HasSession || _restorePending)
        {
            _retryStartedAt ??= _time.GetTimestamp();
            var elapsed = _time.GetElapsedTime(_retryStartedAt.Value);
            _retryAt = _time.GetUtcNow() +
                RetryDelay(retryClass, _retryFailures, elapsed, Random.Shared.NextDouble());
        }
        else _retryAt = _retryFailures > 2 ? null : _time.GetUtcNow().AddSeconds(_retryFailures == 1 ? 2 : 5);
        // No retry is scheduled before the server Retry-After.
        if (_retryNotBefore is { } blackout && _retryAt is { } scheduled && scheduled < blackout)
            _retryAt = blackout;
        Trace("retry", retryClass);
    }
    private void Trace(string what, RetryClass retryClass, string trigger = "") =>
        // Stored absolute times make this a cheap string-only trace. The timer
        // scheduler owns the independent device/Native work.
        DiagnosticTrail.Note("account",
            $"{what} class={retryClass} failure={Failure} work={_retryWork} failures={_retryFailures} " +
            $"retry_in={(_retryAt is { } scheduled ? $"{Math.Max(0, (scheduled - _time.GetUtcNow()).TotalSeconds):0}s" : "-")} " +
            $"native={NativeStatus.ReconnectState}/{NativeStatus.StatusCode}" +
            (trigger.Length > 0 ? " trigger=" + trigger : ""));
    /// <summary>
    /// Native status codes that automatic reattach never retries. Any device recovery code and any
    /// integrity code except integrity_temporary count as terminal.
    /// </summary>
    internal static bool IsNativeTerminal(string code) =>
        code is "revoked" or "session_mismatch" or "device_mismatch" or "proof_invalid" or
            "identity_required" or "unconfigured" or "signed_out" || IsIntegrityStop(code) ||
            code.StartsWith("device_recovery_", StringComparison.Ordinal);
    internal static bool IsIntegrityStop(string code) =>
        code != "integrity_temporary" && code.StartsWith("integrity_", StringComparison.Ordinal);
    private static bool IsReattachableStop(OnlineLicenseStatusResult status) =>
        status.BackgroundReconnectSupported &&
        status.ReconnectState == OnlineReconnectState.OnlineReconnectExhausted &&
        status.StatusCode != "bootstrap_required" &&
        !IsNativeTerminal(status.StatusCode);
    private bool ScheduleReattach(OnlineLicenseStatusResult status)
    {
        // A terminal or bootstrap-required stop, or no tokens, means nothing is scheduled. An
        // already scheduled bootstrap retry is kept as is.
        if (!IsReattachableStop(status) || _tokens is null) return false;
        if (_retryWork == RetryWork.Bootstrap && _retryAt is not null) return true;
        // Other pending retry work or a terminal App failure takes precedence over a reattach.
        if (_retryWork != RetryWork.None ||
            Failure != AccountFailure.None && Classify(Failure) == RetryClass.Terminal) return false;
        _retryStartedAt ??= _time.GetTimestamp();
        var elapsed = _time.GetElapsedTime(_retryStartedAt.Value);
        _retryWork = RetryWork.Bootstrap;
        _retryConnection = _native.ConnectionGeneration;
        // The native code picks the backoff class, and the failure count grows with each reattach.
        var retryClass = NativeRetryClass(status.StatusCode);
        _retryAt = _time.GetUtcNow() + RetryDelay(retryClass, ++_retryFailures, elapsed,
            Random.Shared.NextDouble());
        if (_retryNotBefore is { } blackout && _retryAt is { } pending && pending < blackout)
            _retryAt = blackout;
        Trace("reattach", retryClass);
        return true;
    }
    private void AttachCompleted()
    {
        if (NativeStatus.Connected) _endedAuthorityChecks = 0;
        // Failure counts reset only when the attach left native connected. An exhausted reconnect
        // then schedules a reattach straight away.
        ResetRetry(NativeStatus.Connected);
        ScheduleReattach(NativeStatus);
    }
    internal static TimeSpan ConnectionRetryDelay(int failures, TimeSpan elapsed) =>
        ConnectionRetryDelay(failures, elapsed, Random.Shared.NextDouble());
    /// <summary>
    /// Delays by failure count are 2, 5, 10, 20, 40 s, then 60 s at most, each scaled by 0.9–1.0
    /// with jitter. After 15 minutes of failures, each delay is 900 s scaled by 0.8–1.2, so
    /// 720–1080 s.
    /// </summary>
    internal static TimeSpan ConnectionRetryDelay(int failures, TimeSpan elapsed, double unit) =>
        elapsed >= LongRetryAfter ? TimeSpan.FromSeconds(900 * (0.8 + 0.4 * unit)) :
        TimeSpan.FromSeconds((failures == 1 ? 2 :
            Math.Min(60, 5 * Math.Pow(2, Math.Min(failures - 2, 4))))
            * (0.9 + 0.1 * unit));
    internal static TimeSpan SlowRetryDelay(TimeSpan elapsed, double unit) =>
        elapsed >= LongRetryAfter ? ConnectionRetryDelay(1, elapsed, unit) :
        TimeSpan.FromSeconds(60 * (1 + 0.1 * unit));
    private static readonly TimeSpan LongRetryAfter = TimeSpan.FromMinutes(15);
    internal static TimeSpan RetryDelay(RetryClass retryClass, int failures, TimeSpan elapsed, double unit) =>
        retryClass == RetryClass.Slow && failures > 2 ?
            SlowRetryDelay(elapsed, unit) : ConnectionRetryDelay(failures, elapsed, unit);
    /// <summary>
    /// Timeouts and unavailable transports are transient, terminal codes are terminal, and any
    /// other native code is slow.
    /// </summary>
    internal static RetryClass NativeRetryClass(string code) =>
        code is "connection_timeout" or "connection_unavailable" or "disconnected" or "send_timeout" or
            "response_timeout" or "proof_timeout" or "proof_busy" or "proof_unavailable" or
            "tls_roots_unavailable" or "identity_store_unavailable" ? RetryClass.Transient :
        IsNativeTerminal(code) ? RetryClass.Terminal : RetryClass.Slow;
    private bool RetryDue => _retryAt is { } retryAt && _time.GetUtcNow() >= retryAt;
    private void AcceptStatusRead()
    {
        // A successful status read ends a Status retry. Work it had displaced becomes due now,
        // otherwise the schedule and failure are cleared.
        if (_retryWork != RetryWork.Status) return;
        if (_statusInterruptedWork != RetryWork.None)
        { _retryWork = _statusInterruptedWork;
          _statusInterruptedWork = RetryWork.None;
          _retryAt = _time.GetUtcNow();
          return; }
        ResetRetry();
        Failure = AccountFailure.None;
    }
    private bool ServerRetryHeld => _retryNotBefore is { } blackout && blackout > _time.GetUtcNow();
    private static bool IsServerWork(RetryWork work) =>
        work is RetryWork.Restore or RetryWork.Bootstrap or RetryWork.Refresh;
    /// <summary>
    /// An attempt runs if it is not already the scheduled work, or the retry is explicit or due.
    /// Server work is also blocked by a server hold.
    /// </summary>
    private bool CanAttempt(RetryWork work, bool explicitRetry) =>
        (_retryWork != work || explicitRetry || RetryDue) &&
        (!IsServerWork(work) || !ServerRetryHeld);
    private void UpdateStatusObservation()
    {
        // Count down an observed service-absolute expiry without scheduling a
        // client network read. Visibility changes would otherwise wait for a
        // Native status push or the refresh/relaunch heartbeat.
        if (!ReferenceEquals(_deadlineStatus, NativeStatus))
        {
            _deadlineStatus = NativeStatus;
            // The nearest nonzero policy remaining time, capped at 900,000 ms, sets the deadline.
            // Example: 120,000 ms gives a deadline 120 s away, with verification 115 s away.
            var remaining = NativeStatus.Policies.Where(policy => policy.RemainingMs != 0)
                .Select(policy => Math.Min(policy.RemainingMs, 900_000UL))
                .DefaultIfEmpty(0UL).Min();
            var at = remaining == 0 ? (DateTimeOffset?)null :
                _time.GetUtcNow().AddMilliseconds(remaining);
            if (at is null)
            {
                _authorityDeadline = _authorityVerifyAt = null;
            }
            else if (_authorityDeadline is null ||
                Math.Abs((at.Value - _authorityDeadline.Value).TotalSeconds) > 1)
            {
                _authorityDeadline = at;
                if (_authorityVerifiedThrough is not { } verified || at.Value > verified.AddSeconds(1))
                    _authorityVerifyAt = at.Value.AddSeconds(-5);
            }
        }
        // The watch runs only for an established, non-failing session after maintenance started,
        // with no retry scheduled, and only when native supports watching on this connection.
        var watchAllowed = _maintenanceStarted && !_closed && HasSession && !_requiresLogin &&
            !_ownershipUnavailable && !IsInteractive && _retryAt is null &&
            Failure is AccountFailure.None or AccountFailure.Network or AccountFailure.ServiceUnavailable;
        if (!watchAllowed || !NativeStatus.StatusWatchSupported ||
            _watchUnsupportedConnection == _native.ConnectionGeneration)
        {
            _statusWatchCancellation?.Cancel();
            return;
        }
        if (_statusWatchCancellation is not null || _native is not IOnlineStatusWatchGateway gateway) return;
        // Linked to the operation token, so BeginOperation stops the watch together with the
        // current run.
        var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_operation.Token);
        _statusWatchCancellation = cancellation;
        _statusWatchTask = ObserveStatusAsync(gateway, _generation, cancellation);
    }
    private async Task ObserveStatusAsync(IOnlineStatusWatchGateway gateway, long generation,
        CancellationTokenSource cancellation)
    {
        var token = cancellation.Token;
        // Yielding lets the caller return before the first long poll starts.
        await Task.Yield();
        try
        {
            var watchTransportFailed = false;
            try
            {
                while (!token.IsCancellationRequested)
                {
                    var connection = _native.ConnectionGeneration;
                    var before = NativeStatus;
                    // Long poll of up to 25 s for a revision newer than the one shown, from the
                    // same service instance.
                    var status = await gateway.WaitStatusAsync(new GetOnlineLicenseStatusRequest
                    {
                        AfterRevision = before.StatusRevision,
                        ObservedServiceInstanceId = before.ServiceInstanceId,
                        WaitMs = 25_000
                    }, token).WaitAsync(token);
                    var observed = _time.GetTimestamp();
                    // A status observed during a run is applied only after that run finishes and
                    // the generation is still current.
                    if (IsBusy && _operationIdle is { } idle) await idle.Task.WaitAsync(token);
                    Check(generation, token);
                    // Results from a previous native connection are dropped and polling starts
                    // again.
                    if (connection != _native.ConnectionGeneration) continue;
                    if (!status.StatusWatchSupported)
                    {
                        _watchUnsupportedConnection = connection;
                        break;
                    }
                    // Ignores a status when the shown status moved to another service instance it
                    // does not match, or when it is older than the shown revision.
                    if (NativeStatus.ServiceInstanceId != before.ServiceInstanceId &&
                        status.ServiceInstanceId != NativeStatus.ServiceInstanceId ||
                        status.ServiceInstanceId == NativeStatus.ServiceInstanceId &&
                        status.StatusRevision < NativeStatus.StatusRevision) continue;
                    // Count down from the local monotonic observation. Wall time changes
                    // cannot extend policy, and a delayed in-process callback cannot
                    // compensate by charging network time twice.
                    status = status.Clone();
                    var aged = (ulong)Math.Max(0, _time.GetElapsedTime(observed).TotalMilliseconds);
                    foreach (var policy in status.Policies)
                        policy.RemainingMs = policy.RemainingMs > aged ? policy.RemainingMs - aged : 0;
                    // App Retry owns the only get_status while its request is open. This
                    // watch may observe a server stop, but its completion must not settle
                    // the app.retry request or append an unmatched client response.
                    await RefreshCoreAsync(_operation.Token, false, observedStatus: status);
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested) { }
            catch (Exception) { watchTransportFailed = true; }
            // Native emits this off-dispatcher; its terminal status may already have
            // completed an App Retry. Re-enter only unsettled work, and never let
            // scheduler disposal leak as a fire-and-forget protocol exception.
            if (watchTransportFailed && !_closed && generation == _generation)
            {
                if (IsBusy && _operationIdle is { } predecessor)
                {
                    try { await predecessor.Task.WaitAsync(token); }
                    catch (OperationCanceledException) { return; }
                }
                if (token.IsCancellationRequested || generation != _generation) return;
                Failure = AccountFailure.ServiceUnavailable;
                _attemptWork = RetryWork.Status;
                RecordRetryFailure();
                Publish();
            }
        }
        finally
        {
            // Clears the field only if it still refers to this watch, then re-evaluates whether a
            // new watch or timer is needed.
            if (ReferenceEquals(_statusWatchCancellation, cancellation)) _statusWatchCancellation = null;
            cancellation.Dispose();
            if (!_closed) UpdateStatusObservation();
            if (!_closed) ScheduleMaintenance();
        }
    }
    /// <summary>
    /// Applies only when watching is supported and the instance matches. A lower revision from the
    /// same service instance is stale.
    /// </summary>
    private bool IsObsoleteStatus(OnlineLicenseStatusResult status) =>
        status.StatusWatchSupported && NativeStatus.ServiceInstanceId == status.ServiceInstanceId &&
        status.StatusRevision < NativeStatus.StatusRevision;

    /// <summary>
    /// The caller passes the generation it observed, so a rejection from a superseded session is
    /// discarded by RunAsync.
    /// </summary>
    public Task RefreshRejectedAccessTokenAsync(string rejectedAccessToken, long generation) =>
        RunAsync(generation, async token =>
        {
            var tokens = _tokens;
            // Rotates only if the rejected token is still the live one, so concurrent rejections
            // of the same token cause one rotation.
            if (tokens is null || tokens.AccessToken != rejectedAccessToken || _api is null) return;
            if (!CanAttempt(RetryWork.Refresh, false)) return;
            _attemptWork = RetryWork.Refresh;
            await RotateAsync(_pendingRefresh ?? Remember(tokens), generation, token);
            ResetRetry();
        }, resetFailure: false);
}
