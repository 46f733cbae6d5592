using System.Text.Json;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Accounts;

namespace SoldaZa.Presentation.GameTelemetry;

/// <summary>The one authenticated identity a telemetry loop may use.</summary>
public sealed record GameTelemetryOwner(
    GameTelemetryOwnerKind Kind,
    GameTelemetrySession? Account)
{
    /// <summary>The restore and extension authorities are not ready yet.</summary>
    public static GameTelemetryOwner Restoring { get; } = new(
        GameTelemetryOwnerKind.Restoring,
        null);

    /// <summary>The app has no account and the extension has no install ID.</summary>
    public static GameTelemetryOwner Guest { get; } = new(
        GameTelemetryOwnerKind.Guest,
        null);

    /// <summary>Returns the identity represented by one restored email account.</summary>
    public static GameTelemetryOwner For(GameTelemetrySession session) =>
        new(GameTelemetryOwnerKind.Account, session);

    /// <summary>Returns the identity for the account coordinator's current restore result.</summary>
    public static GameTelemetryOwner FromAccount(AccountSessionCoordinator? account, bool restoreRequested)
    {
        // An attached account session always wins over the guest and restoring outcomes.
        if (GameTelemetrySession.FromAccount(account) is { } session) return For(session);
        // Guest needs a finished restore that positively found no account; a null coordinator or
        // an unrequested restore stays Restoring.
        var guest = account != null && restoreRequested &&
            account.Absence is AccountAbsence.LoggedOut or AccountAbsence.NoAccount;
        return guest ? Guest : Restoring;
    }
}

/// <summary>Presentation authority for the global game telemetry website.</summary>
/// <remarks>
/// The extension owns its install ID, collection, partition, batching,
/// sparse-work back-off, and authenticated origin HTTP. The desktop process
/// owns only consent, the account identity, refresh recovery, and service
/// control.
/// </remarks>
public sealed class GameTelemetryCoordinator : IAsyncDisposable
{
    /// <summary>
    /// Failures up to this count retry after a short linear delay; later ones switch to the sparse
    /// schedule or wait for a wake.
    /// </summary>
    private const int FastRetries = 2;
    private readonly Func<GameTelemetryOwner> _getOwner;
    private readonly Func<IGameTelemetryGateway> _gateway;
    private readonly Func<Uri, IGameTelemetryApi> _api;
    private readonly Func<GameTelemetrySession, System.Threading.Tasks.Task> _refresh;
    private readonly string _version;
    private readonly TimeProvider _time;
    private readonly CancellationTokenSource _stop = new();
    /// <summary>
    /// Capacity one coalesces any number of Invalidate calls into a single pending wake for the
    /// loop.
    /// </summary>
    private readonly SemaphoreSlim _wake = new(0, 1);
    private GameTelemetryOwner _owner = GameTelemetryOwner.Restoring;
    /// <summary>
    /// Keyed by the lowercased origin authority, so one guest origin's rest period never delays
    /// another origin.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> _guestUnavailable = new(StringComparer.Ordinal);
    private GameTelemetryGuest? _guest;
    private ProcessRef? _selected;
    private CancellationTokenSource _epochStop = new();
    private Task _revocation = Task.CompletedTask;
    private Task _loop = Task.CompletedTask;
    private bool? _preference;
    private long _epoch;
    private string? _rejectedToken;
    private bool _authRefreshUsed;
    private bool _authBlocked;
    private long _connectionGeneration;
    private DateTimeOffset _lastSend = DateTimeOffset.MinValue;
    private bool _started;
    private bool _awaitingService;

    /// <summary>A current service decision exists for the restored owner.</summary>
    public bool Ready { get; private set; }

    /// <summary>Consent owned by the accessible website.</summary>
    public bool Enabled { get; private set; } = true;

    /// <summary>Service-owned state, last applied in full.</summary>
    public GameTelemetryState State { get; private set; } = new();

    /// <summary>A local control or transport failure, separate from collection.</summary>
    public string LocalFailure { get; private set; } = string.Empty;

    /// <summary>Emailless website actions and visibility are available.</summary>
    public bool SignedIn => _owner.Kind == GameTelemetryOwnerKind.Account;

    /// <summary>The extension's anonymous guest instance is eligible.</summary>
    public bool Guest => _owner.Kind == GameTelemetryOwnerKind.Guest;

    /// <summary>The service reports that guest storage failed.</summary>
    public bool GuestStorageFailed => Guest && Ready && Enabled &&
        State.GuestFailure == GameTelemetryFailure.Storage;

    /// <summary>Guest state is authoritative but no usable guest context exists.</summary>
    public bool GuestUnavailable => Guest && Ready && Enabled && _guest is null && !GuestStorageFailed;

    /// <summary>Restoring is not an eligible website instance.</summary>
    public bool Restoring => _owner.Kind == GameTelemetryOwnerKind.Restoring;

    /// <summary>How long a guest origin rests after it reports no capability.</summary>
    public static readonly TimeSpan GuestCapabilityWait = TimeSpan.FromHours(1);

    /// <summary>
    /// A ready telemetry status worldview or a local telemetry operation still
    /// needs the browser instance.
    /// </summary>
    public bool WantsDiscovery => Ready && Enabled && (SignedIn || (Guest && _guest is not null)) &&
        _stop.IsCancellationRequested == false;

    /// <summary>
    /// Service recovery waits only for an attached identity or a bounded guest
    /// estimate after the mid-layer closes. Game rows alone never start it.
    /// </summary>
    public bool WantsServiceRecovery =>
        _awaitingService && Enabled && (SignedIn || Guest) && !_stop.IsCancellationRequested;

    public event EventHandler? Changed;

    public GameTelemetryCoordinator(
        Func<GameTelemetryOwner> owner,
        Func<IGameTelemetryGateway> gateway,
        string version,
        Func<GameTelemetrySession, Task> refresh,
        Func<Uri, IGameTelemetryApi>? api = null,
        TimeProvider? time = null)
    {
        _getOwner = owner;
        _gateway = gateway;
        _version = version;
        _refresh = refresh;
        _api = api ?? (origin => new GameTelemetryApi(origin));
        _time = time ?? TimeProvider.System;
    }

    /// <summary>Starts one serial service proxy after either restore result.</summary>
    public void Start()
    {
        if (_started) return;
        _started = true;
        _owner = _getOwner();
        _loop = RunAsync();
    }

    /// <summary>
    /// Starts one mutation for a new owner. A teardown owns the same revoke
    /// task until it is confirmed or restart times out.
    /// </summary>
    public void SessionChanged()
    {
        var next = _getOwner();
        // Record equality compares the kind and the session reference, so an identical owner
        // causes no restart.
        if (_owner == next || _stop.IsCancellationRequested) return;
        var previous = _owner.Account;
        var current = next.Account;
        // Auth retry flags survive only when every identity field matches; any change gives the
        // new identity a fresh refresh allowance.
        var continuing = _owner.Kind == next.Kind &&
            previous?.AccountId == current?.AccountId &&
            previous?.DeviceId == current?.DeviceId &&
            previous?.Origin == current?.Origin &&
            previous?.Generation == current?.Generation &&
            previous?.DesktopSessionId == current?.DesktopSessionId;
        if (!continuing)
        {
            _authRefreshUsed = false;
            _authBlocked = false;
            _rejectedToken = null;
        }
        _owner = next;
        // The guest context belongs to the previous owner and is found again by the loop for the
        // new one.
        _guest = null;
        Invalidate(revoke: true);
        Publish();
    }

    /// <summary>
    /// The serialized connector has dropped its old mid-layer and received
    /// the identity established by its current mutation.
    /// </summary>
    public void ConnectionRestored(long generation)
    {
        // Generations only move forward; a stale or repeated notification is ignored.
        if (_stop.IsCancellationRequested || generation <= _connectionGeneration) return;
        _connectionGeneration = generation;
        // The loop remains parked while its current service instance serves
        // another product. Restore only the desired capture proxy.
        if (_started && !Ready) Invalidate(revoke: false);
    }

    /// <summary>Re-arms discovery after an idle consumer attaches.</summary>
    public void SessionResumed()
    {
        if (_started && !Ready && !_stop.IsCancellationRequested) Invalidate(revoke: false);
    }

    /// <summary>Keeps the selected row and tells the extension to observe it.</summary>
    public void SelectGame(uint pid, long startTime)
    {
        // A zero pid or non-positive start time is not a process, and reselecting the same process
        // does not restart the loop.
        if (_stop.IsCancellationRequested || pid == 0 || startTime <= 0 ||
            (_selected?.Pid == pid && _selected.ProcessStartTime == startTime)) return;
        _selected = new ProcessRef { Pid = pid, ProcessStartTime = startTime };
        Invalidate(revoke: false);
    }

    /// <summary>Applies the settings switch immediately and persists it.</summary>
    public void SetEnabled(bool value)
    {
        // A pending, unapplied preference still forces a reapply even when the value matches
        // Enabled.
        if (_stop.IsCancellationRequested || (Enabled == value && !_preference.HasValue)) return;
        Enabled = value;
        _preference = value;
        // Ready stays false until the service confirms the new setting, so the status shows
        // Starting meanwhile.
        Ready = false;
        // Turning off also revokes the service identity; turning on only restarts the loop.
        Invalidate(revoke: !value);
        Publish();
    }

    private void Invalidate(bool revoke)
    {
        // Bumping the epoch makes every in-flight step of the loop fail its Check and restart.
        _epoch++;
        if (revoke)
            _revocation = RevokeAsync(_revocation, _epoch, _preference is false ? false : null);
        _epochStop.Cancel();
        // Release only when empty; releasing a full semaphore of capacity one would throw.
        if (_wake.CurrentCount == 0) _wake.Release();
    }

    /// <summary>
    /// Removes the extension instance whose restored identity owns the state.
    /// Opt-in and service identity are disjoint.
    /// </summary>
    private async Task RevokeAsync(
        Task previous,
        long epoch,
        bool? enabled)
    {
        await previous;
        // A newer invalidation supersedes this revoke; only the latest epoch clears the identity.
        if (epoch != _epoch) return;
        try
        {
            using var deadline = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            await using var gateway = _gateway();
            // An empty owner key with guest false detaches any identity from the service.
            await gateway.ConfigureAsync(enabled, string.Empty, false, _version, deadline.Token);
        }
        catch (Exception)
        {
            // A failure from a superseded revoke is not shown, since a newer operation owns the
            // status.
            if (epoch == _epoch)
            {
                LocalFailure = "Service";
                Publish();
            }
        }
    }

    private void Check(long epoch, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // The owner is re-read each time so a session change seen before SessionChanged runs still
        // aborts this pass.
        if (epoch != _epoch || _owner != _getOwner())
            throw new OperationCanceledException(token);
    }

    private void Accept(GameTelemetryState state)
    {
        State = state;
        Enabled = state.Enabled;
        Ready = true;
        _awaitingService = false;
        // A blocked account keeps its AuthRequired status across service updates instead of being
        // cleared.
        LocalFailure = _authBlocked ? "AuthRequired" : string.Empty;
        Publish();
    }

    private void Publish() => Changed?.Invoke(this, EventArgs.Empty);

    private static string Scope(Uri origin) =>
        origin.GetLeftPart(UriPartial.Authority).ToLowerInvariant();

    private async Task<GameTelemetryState> ConfigureAsync(
        IGameTelemetryGateway gateway,
        bool? enabled,
        string owner,
        bool guest,
        CancellationToken token)
    {
        using var connect = CancellationTokenSource.CreateLinkedTokenSource(token);
        connect.CancelAfter(TimeSpan.FromSeconds(5));
        return await gateway.ConfigureAsync(
            enabled, owner, guest, _version, connect.Token);
    }

    private async Task RunAsync()
    {
        var failures = 0;
        while (!_stop.IsCancellationRequested)
        {
            var epoch = _epoch;
            // Each pass gets a fresh epoch token; the previous one may already be cancelled by
            // Invalidate.
            _epochStop.Dispose();
            _epochStop = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token);
            var token = _epochStop.Token;
            var demand = false;
            try
            {
                // Configuring before a pending revoke finishes could have the revoke erase the new
                // identity.
                await _revocation;
                Check(epoch, token);
                var owner = _owner;
                var session = owner.Account;
                await using var gateway = _gateway();
                var state = await ConfigureAsync(
                    gateway, _preference, session?.OwnerKey ?? string.Empty, false, token);
                Check(epoch, token);
                // The restored value is only a preselection hint. The service
                // decision cannot erase a deliberate newer popup choice.
                _preference = null;
                _guest = null;
                Accept(state);
                // Extension authority is not part of this fallible app owner.
                demand = state.Enabled && session != null;

                // A restored desktop account and an anonymous Chrome install
                // can coexist. Only a guest owner may continue to guest below.
                GameTelemetryGuest? guest = null;
                // A guest context is attached only for a guest owner, never alongside a restored
                // account.
                if (state.Enabled && owner.Kind == GameTelemetryOwnerKind.Guest)
                {
                    if (GameTelemetryGuest.From(state) is { } anonymous)
                    {
                        demand = true;
                        state = await ConfigureAsync(
                            gateway, null, anonymous.OwnerKey, true, token);
                        Check(epoch, token);
                        // The anonymous guest is kept only when the service actually returned a
                        // context for it.
                        if (state.Enabled && !string.IsNullOrEmpty(state.ContextId))
                            _guest = guest = anonymous;
                        Accept(state);
                    }
                }

                // With nothing to upload the loop parks until Invalidate wakes it or the epoch is
                // cancelled.
                if (!state.Enabled || (session == null && guest == null) ||
                    string.IsNullOrEmpty(state.ContextId))
                {
                    await _wake.WaitAsync(token);
                    continue;
                }
                var context = state.ContextId!;
                // Observation failure for a gone or unsupported target is reported but does not
                // stop uploads.
                if (_selected is { } target)
                {
                    try
                    {
                        using var observe = CancellationTokenSource.CreateLinkedTokenSource(token);
                        observe.CancelAfter(TimeSpan.FromSeconds(5));
                        state = await gateway.ObserveAsync(context, target, observe.Token);
                        Check(epoch, token);
                        Accept(state);
                    }
                    catch (SoldaZaServiceException exception) when (
                        exception.Code is ErrorCode.ProcessNotFound or ErrorCode.Unsupported)
                    {
                        LocalFailure = "Collector";
                        Publish();
                    }
                }

                // Exactly one of session and guest is non-null here, checked by the park condition
                // above.
                var origin = session?.Origin ?? guest!.Origin;
                using var api = _api(origin);
                var firstRead = true;
                while (true)
                {
                    // A guest origin that reported no capability sleeps until its rest period ends
                    // before reading again.
                    if (guest is not null && _guestUnavailable.TryGetValue(Scope(origin), out var unavailableUntil))
                    {
                        var delay = unavailableUntil - _time.GetUtcNow();
                        if (delay > TimeSpan.Zero)
                        {
                            await Task.Delay(delay, _time, token);
                            Check(epoch, token);
                        }
                    }
                    using (var observe = CancellationTokenSource.CreateLinkedTokenSource(token))
                    {
                        observe.CancelAfter(TimeSpan.FromSeconds(30));
                        state = await gateway.ReadAsync(
                            context, state.Revision, (uint)(firstRead ? 0 : 25000), observe.Token);
                        firstRead = false;
                    }
                    Check(epoch, token);
                    Accept(state);
                    // A successful read proves the service is reachable, so the failure count
                    // resets.
                    failures = 0;
                    if (state.Batch is not { } batch) continue;
                    // An account whose token was rejected or whose auth is blocked skips uploads
                    // until a new session arrives.
                    if (guest == null && (_authBlocked || _rejectedToken == session!.AccessToken)) continue;
                    // Uploads are spaced at least two seconds apart; e.g. a send at 10:00:00
                    // delays the next to 10:00:02.
                    var wait = _lastSend.AddSeconds(2) - _time.GetUtcNow();
                    if (wait > TimeSpan.Zero)
                        await Task.Delay(wait, _time, token);
                    Check(epoch, token);

                    // Do not let a single opaque pipe request outlive the
                    // uploader's own production authentication deadline.
                    if (session != null && session.ExpiresAt <= _time.GetUtcNow().AddSeconds(15))
                    {
                        _rejectedToken = session.AccessToken;
                        // RefreshAsync ends in SessionChanged, which bumps the epoch so the next
                        // Check restarts this pass.
                        await RefreshAsync(session);
                        Check(epoch, token);
                        continue;
                    }

                    _lastSend = _time.GetUtcNow();
                    var result = guest != null
                        ? await api.SendGuestAsync(guest.InstallId, batch, token)
                        : await api.SendAsync(session!.AccessToken, batch, token);
                    Check(epoch, token);
                    // One offline or outdated extension instance never starves
                    // another install or an authenticated account.
                    if (guest != null &&
                        result.Delivery is GameTelemetryDelivery.AuthRequired or GameTelemetryDelivery.Unavailable)
                    {
                        // The guest batch is not completed, so it stays pending in the service
                        // until the origin rests an hour.
                        _guestUnavailable[Scope(origin)] = _time.GetUtcNow() + GuestCapabilityWait;
                        continue;
                    }
                    if (guest != null)
                        _guestUnavailable.Remove(Scope(origin));
                    using (var ack = CancellationTokenSource.CreateLinkedTokenSource(token))
                    {
                        ack.CancelAfter(TimeSpan.FromSeconds(5));
                        state = await gateway.CompleteAsync(context, batch, result, ack.Token);
                    }
                    Check(epoch, token);
                    Accept(state);
                    // Only one refresh is tried per identity; a second rejection blocks uploads
                    // until the identity changes.
                    if (session != null && result.Delivery == GameTelemetryDelivery.AuthRequired)
                    {
                        _rejectedToken = session.AccessToken;
                        if (_authRefreshUsed)
                        {
                            _authBlocked = true;
                            LocalFailure = "AuthRequired";
                            Publish();
                            continue;
                        }
                        _authRefreshUsed = true;
                        await RefreshAsync(session);
                        Check(epoch, token);
                        continue;
                    }
                    // A successful upload re-arms the single refresh allowance.
                    if (result.Delivery == GameTelemetryDelivery.Accepted) _authRefreshUsed = false;
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested || epoch != _epoch)
            {
                // Cancellation from an invalidation is a normal restart, not a failure.
                failures = 0;
            }
            catch (Exception exception)
            {
                if (epoch == _epoch)
                {
                    // A cancellation reaching here came from an internal timeout, not the epoch,
                    // so it counts as transport.
                    var transport = exception is IOException or TimeoutException or OperationCanceledException;
                    // Recovery waiting stays set once raised, until a service state is accepted
                    // again.
                    _awaitingService = transport && (WantsDiscovery || _awaitingService || demand);
                    Ready = false;
                    LocalFailure = "Service";
                    Publish();
                    try
                    {
                        // The guard keeps the counter from overflowing during an indefinite
                        // outage.
                        if (failures < int.MaxValue) failures++;
                        var delay = RetryDelay(failures, transport);
                        if (delay is { } value) await Task.Delay(value, _time, token);
                        else await _wake.WaitAsync(token);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    // A failure cut short by an invalidation starts the new epoch with a clean
                    // count.
                    if (epoch != _epoch) failures = 0;
                }
            }
        }
    }

    internal static readonly TimeSpan SparseRetryStart = TimeSpan.FromMinutes(1);

    internal static readonly TimeSpan SparseRetryCap = TimeSpan.FromMinutes(15);

    /// <summary>
    /// A mid-layer crash can remove demand without another user action. Only
    /// transport failure may continue a bounded background recovery schedule.
    /// </summary>
    internal const double SparseRetryJitter = 0.2;

    private TimeSpan? RetryDelay(int failures, bool transport)
    {
        // Fast retries wait 5 and then 10 seconds.
        if (failures <= FastRetries) return TimeSpan.FromSeconds(failures * 5);
        // Non-transport failures, a disabled switch or a restoring owner wait for a wake instead
        // of polling.
        if (!transport || !Enabled || _owner.Kind == GameTelemetryOwnerKind.Restoring) return null;

        // Failures 3, 4, 5 give 1, 2, 4 minutes; the exponent limit keeps Math.Pow finite.
        var exponent = Math.Min(failures - FastRetries - 1, 10);
        var sparse = SparseRetryStart * Math.Pow(2, exponent);
        if (sparse < SparseRetryCap) return sparse;
        // At the cap the delay is 15 minutes plus or minus 20%, i.e. 12 to 18 minutes, spreading
        // retries.
        return SparseRetryCap * (1 + ((Random.Shared.NextDouble() * 2) - 1) * SparseRetryJitter);
    }

    private async Task RefreshAsync(GameTelemetrySession session)
    {
        try
        {
            await _refresh(session);
        }
        catch (Exception)
        {
            // The captured desktop session is replaced by restore/logout
            // notification. A failed refresh alone does not invalidate it.
            LocalFailure = "AuthRequired";
            Publish();
        }
        // The owner is always re-read after a refresh attempt, so a successful refresh restarts
        // the loop with the new token.
        SessionChanged();
    }

    /// <summary>Stops the identity-bound poll, including in-flight capture.</summary>
    public async ValueTask DisposeAsync()
    {
        if (_stop.IsCancellationRequested) return;
        _stop.Cancel();
        // The epoch bump stops the loop and supersedes any queued revoke in favour of this final
        // one.
        _epoch++;
        _epochStop.Cancel();
        _revocation = RevokeAsync(_revocation, _epoch, null);
        try
        {
            // The wait is bounded a little past the five-second revoke deadline; a timeout only
            // records a failure.
            await Task.WhenAll(_loop, _revocation).WaitAsync(TimeSpan.FromSeconds(6));
        }
        catch (Exception)
        {
            LocalFailure = "Service";
        }
    }
}

/// <summary>Game telemetry gateway over the service pipe client.</summary>
public sealed class PipeGameTelemetryGateway(SoldaZaPipeClient client) : IGameTelemetryGateway
{
    public async Task<GameTelemetryState> ConfigureAsync(
        bool? enabled, string owner, bool guest, string version, CancellationToken token)
    {
        // Every configure connects first; the three-second connect must fit inside the caller's
        // five-second deadline.
        await client.ConnectAsync(TimeSpan.FromSeconds(3), token).ConfigureAwait(false);
        var request = new ConfigureGameTelemetryRequest { OwnerKey = owner, AppVersion = version, Guest = guest };
        // An unset Enabled field leaves the service's stored consent unchanged.
        if (enabled.HasValue) request.Enabled = enabled.Value;
        return await client.ConfigureGameTelemetryAsync(request, token).ConfigureAwait(false);
    }

    public Task<GameTelemetryState> ObserveAsync(
        string context, ProcessRef process, CancellationToken token) =>
        client.ObserveGameTelemetryAsync(new ObserveGameTelemetryRequest
        {
            ContextId = context,
            Process = process,
        }, token);

    public Task<GameTelemetryState> ReadAsync(
        string context, ulong revision, uint waitMs, CancellationToken token) =>
        client.ReadGameTelemetryAsync(new ReadGameTelemetryRequest
        {
            ContextId = context,
            AfterRevision = revision,
            WaitMs = waitMs,
        }, token);

    public Task<GameTelemetryState> CompleteAsync(
        string context,
        GameTelemetryBatch batch,
        GameTelemetryDeliveryResult result,
        CancellationToken token) =>
        client.CompleteGameTelemetryAsync(new CompleteGameTelemetryRequest
        {
            ContextId = context,
            ClientSessionId = batch.ClientSessionId,
            BatchRevision = batch.Revision,
            Delivery = result.Delivery,
            RetryAfterMs = result.RetryAfterMs,
        }, token);

    public ValueTask DisposeAsync() => client.DisposeAsync();
}
