/*
 * Drives the account view model end to end against the fakes. It covers sign-in, sign-out, cancel,
 * guided recovery, retry, a refused code exchange, restore after a restart, an expired plan and
 * the loopback listener's state check. Each test gets a fresh service, gateway and store, wired
 * together in the constructor. A test shapes failures before running a command, then checks the
 * calls the service saw, what the store holds and what the view model shows.
 */
using System.Net;
using System.Net.Http.Json;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Accounts;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Tests.Accounts;

/// <summary>
/// The account: the view model over the session coordinator, the loopback login and the
/// account HTTP client, with the native licence side faked.
/// </summary>
public sealed class AccountJobTests : IAsyncLifetime
{
    private readonly AccountService _service = new();
    private readonly FakeNative _native = new();
    private readonly MemoryStore _store = new();
    private readonly AccountSessionCoordinator _session;
    private readonly AccountViewModel _account;

    public AccountJobTests()
    {
        // The same AccountService is both the browser and the HTTP handler behind every
        // DesktopAccountApi the coordinator builds, so every call lands in one Paths list.
        _session = new AccountSessionCoordinator(_native, _store, _service, origin => new DesktopAccountApi(origin, _service));
        _account = new AccountViewModel(_session);
    }

    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>
    /// Only the coordinator is disposed after each test.
    /// </summary>
    public Task DisposeAsync() => _session.DisposeAsync().AsTask();

    [Fact]
    public async Task Sign_in_goes_through_the_browser_and_loopback_to_an_attached_pro_session()
    {
        // The command completes only after the whole flow ends, because Open answers the callback
        // by itself.
        await _account.LoginCommand.ExecuteAsync(null);

        // Sign-in makes exactly these six calls in this order: request, proof, token exchange,
        // session, challenge, then licence ticket.
        Assert.Equal(["requests", "proof", "token", "session", "challenges", "license-ticket"], _service.Paths);
        Assert.Equal(AccountDisplayState.SignedIn, _account.DisplayState);
        Assert.Equal("user@example.test", _account.AccountLabel);
        Assert.True(_account.IsProPlan);
        // The remembered session carries the desktop session id that the fake issued.
        Assert.Equal(_service.SessionId, _store.Saved?.DesktopSessionId);
    }

    [Fact]
    public async Task Sign_out_detaches_the_licence_clears_the_store_and_tells_the_service()
    {
        await _account.LoginCommand.ExecuteAsync(null);
        await _account.LogoutCommand.ExecuteAsync(null);

        // The logout call is the last one the service sees, and the licence is detached exactly
        // once.
        Assert.Equal("logout", _service.Paths[^1]);
        Assert.Equal(1, _native.Detached);
        Assert.Null(_store.Saved);
        Assert.Equal(AccountDisplayState.SignedOut, _account.DisplayState);
        Assert.False(_account.IsProPlan);
    }

    [Fact]
    public async Task Cancel_stops_a_sign_in_that_waits_for_the_browser()
    {
        // With no callback coming, the login stays pending at the browser step.
        _service.AnswerCallback = false;
        var login = _account.LoginCommand.ExecuteAsync(null);
        // Waiting on Opened makes cancel hit a login that is already waiting for the browser, not
        // one that has not yet started.
        await _service.Opened.Task;
        Assert.True(_account.CanCancel);

        _account.CancelCommand.Execute(null);
        await login;

        // After a cancel the status shows the localized cancelled text and login is offered again.
        Assert.Equal(Loc.Instance["Account.Error.Cancelled"], _account.StatusText);
        Assert.True(_account.CanLogin);
    }

    [Fact]
    public async Task Recover_starts_a_guided_recovery_sign_in()
    {
        // This failure is thrown only on the first prepare, so sign-in fails and offers recovery.
        // The prepare made during recovery then succeeds.
        _native.PrepareFailure = new AccountException(AccountFailure.RecoveryRequired);
        await _account.LoginCommand.ExecuteAsync(null);
        Assert.True(_account.CanRecover);

        await _account.RecoverCommand.ExecuteAsync(null);

        // There are two prepares: a normal one from the login and a guided recovery one from
        // Recover.
        Assert.Equal([OnlineIdentityIntent.OnlineIdentityNormal, OnlineIdentityIntent.OnlineIdentityBeginGuidedRecovery], _native.Prepared);
        Assert.Equal(AccountDisplayState.SignedIn, _account.DisplayState);
    }

    [Fact]
    public async Task Retry_attaches_again_after_the_service_was_unavailable()
    {
        // Only the first attach fails, so the login shows Reconnecting and offers a retry, and the
        // retried attach succeeds.
        _native.AttachFailure = new AccountException(AccountFailure.ServiceUnavailable);
        await _account.LoginCommand.ExecuteAsync(null);
        Assert.Equal(AccountDisplayState.Reconnecting, _account.DisplayState);
        Assert.True(_account.CanRetry);

        await _account.RetryCommand.ExecuteAsync(null);

        Assert.Equal(AccountDisplayState.SignedIn, _account.DisplayState);
        // After a successful retry, no failure is left on the coordinator.
        Assert.Equal(AccountFailure.None, _session.Failure);
    }

    [Fact]
    public async Task A_refused_code_exchange_shows_its_failure_and_keeps_no_session()
    {
        // Only the token exchange is refused, with a 403 and a terminal reason; every other path
        // replies normally.
        _service.Override = path => path == "token" ? AccountService.Problem(HttpStatusCode.Forbidden, "device_revoked") : null;

        await _account.LoginCommand.ExecuteAsync(null);

        Assert.Equal(Loc.Instance["Account.Error.SessionInvalid"], _account.StatusText);
        Assert.False(_account.HasSession);
        Assert.Null(_store.Saved);
        Assert.True(_account.CanLogin);
    }

    [Fact]
    public async Task A_failed_token_refresh_on_restore_ends_the_remembered_session()
    {
        // A session remembered from an earlier run, pointing at the fake origin, is ready to
        // restore.
        _store.Saved = new RememberedSession(DesktopAuthProtocol.RandomSecret(), _service.SessionId,
            DateTimeOffset.UtcNow.AddDays(30), AccountService.Origin.AbsoluteUri);
        _service.Override = path => path == "refresh" ? AccountService.Problem(HttpStatusCode.Unauthorized, "refresh_token_reused") : null;

        await _session.RestoreAsync();

        // Restore fetches a challenge and then tries the refresh. After the refusal it makes no
        // further call.
        Assert.Equal(["challenges", "refresh"], _service.Paths);
        // A terminal 401 on refresh clears the store and brings the login back.
        Assert.Null(_store.Saved);
        Assert.False(_account.HasSession);
        Assert.True(_account.ShowLogin);
        Assert.Equal(Loc.Instance["Account.Error.SessionInvalid"], _account.StatusText);
    }

    [Fact]
    public async Task A_server_error_on_token_refresh_is_a_network_failure_not_an_ended_account()
    {
        _store.Saved = new RememberedSession(DesktopAuthProtocol.RandomSecret(), _service.SessionId,
            DateTimeOffset.UtcNow.AddDays(30), AccountService.Origin.AbsoluteUri);
        // Unlike Problem, this body has no terminal flag and the status is 503. Restore must
        // report Network rather than end the account.
        _service.Override = path => path == "refresh" ? new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
            { Content = JsonContent.Create(new { details = new { reason = "maintenance" } }) } : null;

        await _session.RestoreAsync();

        Assert.Equal(AccountFailure.Network, _session.Failure);
    }

    [Fact]
    public async Task An_expired_pro_subscription_shows_as_the_free_plan()
    {
        // Sets the expiry to yesterday in Unix milliseconds. Attach still reports Pro as true, so
        // the displayed plan must follow the expiry.
        _native.SubscriptionExpiresAtMs = DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeMilliseconds();

        await _account.LoginCommand.ExecuteAsync(null);

        Assert.False(_account.IsProPlan);
        Assert.True(_account.IsFreePlan);
        // No expiry alert is shown for a subscription already past its end.
        Assert.Null(_account.ExpiryAlertFacts);
    }

    [Fact]
    public async Task The_loopback_login_rejects_a_callback_with_a_wrong_state()
    {
        using var login = new LoopbackLogin(CancellationToken.None);
        var code = DesktopAuthProtocol.RandomSecret();
        // The receive starts before any callback, so both callbacks reach a login that is already
        // listening.
        var received = login.ReceiveAsync();

        // A random state differs from login.State, so the listener answers 400 and keeps waiting.
        Assert.Equal(HttpStatusCode.BadRequest,
            await AccountService.Callback($"{login.RedirectUri}?state={DesktopAuthProtocol.RandomSecret()}&code={code}"));
        Assert.False(received.IsCompleted);
        // The matching state gets a 200 and completes the receive with the code that was sent.
        Assert.Equal(HttpStatusCode.OK, await AccountService.Callback($"{login.RedirectUri}?state={login.State}&code={code}"));
        Assert.Equal(code, await received);
    }
}
