/*
 * Fakes for the account tests. AccountService answers the desktop account HTTP API in memory and
 * also acts as the browser. FakeNative acts as the native licence gateway, and MemoryStore keeps
 * the remembered session in a field. A sign-in runs through them in order: the requests call
 * stores the loopback redirect and state, Open calls that redirect back with them, the later calls
 * get token, profile and ticket replies, and the gateway attaches the session. Tests steer
 * failures through Override, AnswerCallback and the one-shot failure fields.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Google.Protobuf;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Accounts;

namespace SoldaZa.Tests.Accounts;

/// <summary>
/// The account service answered through an HttpMessageHandler, and the browser that follows its
/// authorization link back to the app's loopback listener.
/// </summary>
internal sealed class AccountService : HttpMessageHandler, IAccountBrowser
{
    /// <summary>
    /// FakeNative's PrepareAsync returns this as ApiBaseUrl.
    /// </summary>
    public static readonly Uri Origin = new("https://account.test/");
    /// <summary>
    /// Holds the last path segment of each request, in arrival order, so tests can compare it with
    /// an expected call sequence.
    /// </summary>
    public readonly List<string> Paths = [];
    public readonly string SessionId = Guid.NewGuid().ToString("D"), DeviceId = Guid.NewGuid().ToString("D"),
        AccountId = Guid.NewGuid().ToString("D");
    /// <summary>
    /// RunContinuationsAsynchronously keeps a test that awaits Opened from resuming inside Open
    /// itself.
    /// </summary>
    public readonly TaskCompletionSource Opened = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Returning a response for a path replaces the normal reply, and null keeps the normal reply.
    /// It runs after the path is recorded and the body parsed, so overridden calls still appear in
    /// Paths.
    /// </summary>
    public Func<string, HttpResponseMessage?> Override = _ => null;
    /// <summary>
    /// Setting this to false leaves a sign-in waiting for a callback that never arrives.
    /// </summary>
    public bool AnswerCallback = true;
    private string _redirect = "", _state = "";

    /// <summary>
    /// Builds an error reply whose JSON body is details with the given reason and terminal set to
    /// true.
    /// </summary>
    public static HttpResponseMessage Problem(HttpStatusCode status, string reason) =>
        new(status) { Content = JsonContent.Create(new { details = new { reason, terminal = true } }) };

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
    {
        // Paths are taken relative to /api/desktop/; for example, /api/desktop/token becomes
        // token.
        var path = request.RequestUri!.AbsolutePath["/api/desktop/".Length..];
        Paths.Add(path.Split('/')[^1]);
        // Every request must carry a JSON body, because it is parsed before any reply is chosen.
        var body = JsonDocument.Parse(await request.Content!.ReadAsStringAsync(token)).RootElement;
        if (Override(path) is { } custom) return custom;
        var now = DateTimeOffset.UtcNow;
        // Any other path, such as proof or challenges, falls to the last arm and gets a challenge
        // that expires in five minutes. Each token or refresh reply carries a new random secret,
        // and the ticket carries FakeNative.Thumbprint in Base64.
        object reply = path switch
        {
            "requests" => Request(body),
            "token" or "refresh" => new DesktopTokens("access-1", DesktopAuthProtocol.RandomSecret(), now.AddHours(1),
                now.AddDays(30), SessionId, DeviceId, now.AddMinutes(-1), "software"),
            "session" => new DesktopProfile(AccountId, "user@example.test", true, SessionId, DeviceId,
                now.AddMinutes(-1), now.AddDays(30), now.AddHours(1)),
            "license-ticket" => new LicenseTicket("ticket", "licence-1", SessionId, DeviceId, AccountId,
                Convert.ToBase64String(FakeNative.Thumbprint), "1"),
            "logout" => new { ok = true },
            _ => new DesktopChallenge("challenge-1", "challenge", now.AddMinutes(5)),
        };
        return new HttpResponseMessage(HttpStatusCode.OK) { Content = JsonContent.Create(reply) };
    }

    /// <summary>
    /// Remembers the loopback redirect and state from the request body so Open can answer them. The
    /// returned link carries the same state.
    /// </summary>
    private DesktopRequest Request(JsonElement body)
    {
        _redirect = body.GetProperty("redirect_uri").GetString()!;
        _state = body.GetProperty("state").GetString()!;
        var id = Guid.NewGuid().ToString("D");
        return new DesktopRequest(id, $"https://site.test/en/desktop-login?request_id={id}&state={_state}");
    }

    /// <summary>
    /// Open depends on Request having run first, since before that the redirect and state are
    /// empty. TrySetResult lets repeated opens pass without throwing. The callback task is not
    /// awaited, so Open returns at once while the GET is still running.
    /// </summary>
    public void Open(Uri authorizationUri)
    {
        Opened.TrySetResult();
        if (AnswerCallback)
            _ = Callback($"{_redirect}?state={_state}&code={DesktopAuthProtocol.RandomSecret()}");
    }

    public static async Task<HttpStatusCode> Callback(string uri)
    {
        // Proxy use is turned off so the GET goes straight to the local listener.
        using var browser = new HttpClient(new SocketsHttpHandler { UseProxy = false });
        return (await browser.GetAsync(uri)).StatusCode;
    }
}

/// <summary>The native side of the licence: a prepared device identity, proofs and attach.</summary>
internal sealed class FakeNative : IOnlineLicenseGateway
{
    /// <summary>
    /// The bytes 1 to 32. The service's license-ticket reply encodes this same array.
    /// </summary>
    public static readonly byte[] Thumbprint = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
    /// <summary>
    /// Records every intent, including those from calls that then throw.
    /// </summary>
    public readonly List<OnlineIdentityIntent> Prepared = [];
    /// <summary>
    /// Each failure is thrown by the next matching call only and then cleared.
    /// </summary>
    public Exception? PrepareFailure, AttachFailure;
    /// <summary>
    /// Defaults to 30 days ahead. Setting a past value lets a test check an expired subscription.
    /// </summary>
    public long SubscriptionExpiresAtMs = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeMilliseconds();
    public int Detached;
    public long ConnectionGeneration => 1;

    public Task<OnlineIdentityResult> PrepareAsync(OnlineIdentityIntent intent, CancellationToken token)
    {
        Prepared.Add(intent);
        ThrowOnce(ref PrepareFailure);
        return Task.FromResult(new OnlineIdentityResult
        {
            ApiBaseUrl = AccountService.Origin.AbsoluteUri, SiteBaseUrl = "https://site.test/",
            PublicKeySpki = ByteString.CopyFrom(new byte[91]), DeviceKeyThumbprint = ByteString.CopyFrom(Thumbprint),
            ServiceBootNonce = ByteString.CopyFrom(new byte[32]),
        });
    }

    public Task<DeviceProofResult> ProveAsync(DeviceProofRequest request, CancellationToken token) =>
        Task.FromResult(new DeviceProofResult { Signature = ByteString.CopyFrom(new byte[64]) });

    /// <summary>
    /// Echoes the request's session, device and subject ids and reports a Pro subscription ending
    /// at SubscriptionExpiresAtMs.
    /// </summary>
    public Task<OnlineLicenseStatusResult> AttachAsync(AttachOnlineSessionRequest request, CancellationToken token)
    {
        ThrowOnce(ref AttachFailure);
        return Task.FromResult(new OnlineLicenseStatusResult
        {
            StatusCode = "connected", Connected = true, ServiceInstanceId = "native-1",
            DesktopSessionId = request.DesktopSessionId, LicenseSessionId = request.LicenseSessionId,
            DeviceId = request.DeviceId, Subject = request.Subject,
            Subscription = new OnlineAccountSubscription { Pro = true, ExpiresAtMs = SubscriptionExpiresAtMs },
        });
    }

    /// <summary>
    /// Counts calls so tests can check that sign-out detached exactly once.
    /// </summary>
    public Task<OnlineLicenseStatusResult> DetachAsync(CancellationToken token)
    {
        Detached++;
        return Task.FromResult(new OnlineLicenseStatusResult { StatusCode = "signed_out" });
    }

    public Task<OnlineLicenseStatusResult> StatusAsync(CancellationToken token) =>
        Task.FromResult(new OnlineLicenseStatusResult { StatusCode = "signed_out", GuidedRecoverySupported = true });

    public Task<OnlineLicenseStatusResult> RequestContextAsync(RequestOnlineContextRequest request, CancellationToken token) =>
        throw new NotSupportedException();

    /// <summary>
    /// The field is cleared before the throw, so the next call succeeds. This lets the retry and
    /// recovery flows continue after one failure.
    /// </summary>
    private static void ThrowOnce(ref Exception? failure)
    {
        var pending = failure;
        failure = null;
        if (pending is not null) throw pending;
    }
}

internal sealed class MemoryStore : IAccountSessionStore
{
    public RememberedSession? Saved;
    /// <summary>
    /// The MemoryStream serves only as a disposable token, so ownership here never conflicts.
    /// </summary>
    public Task<IDisposable> AcquireOwnershipAsync(CancellationToken token) => Task.FromResult<IDisposable>(new MemoryStream());
    /// <summary>
    /// Tests can preset Saved to simulate a session remembered from an earlier run.
    /// </summary>
    public Task<RememberedSession?> LoadAsync(CancellationToken token) => Task.FromResult(Saved);
    public Task SaveAsync(RememberedSession session, CancellationToken token) { Saved = session; return Task.CompletedTask; }
    public Task ClearAsync(CancellationToken token) { Saved = null; return Task.CompletedTask; }
}
