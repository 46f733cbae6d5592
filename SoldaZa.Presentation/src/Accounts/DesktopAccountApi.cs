/*
 * Sends JSON POST requests to /api/desktop/ paths on a validated origin and turns every outcome
 * into a typed result or an AccountException. Each public method builds a body and passes it to
 * SendAsync with a scope. Request creation, code proof, token exchange, refresh and refresh
 * challenges are refresh-family calls and can report terminal rejections. Profile, license ticket,
 * logout and non-refresh challenges are access calls: their HTTP rejections and transport failures
 * become a Network failure tagged Access. SendAsync applies a per-request timeout, refuses
 * redirects, caps response bodies at 65536 bytes, and maps status codes and problem bodies through
 * Rejected.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Accounts;

/// <summary>HTTPS client of the desktop account service. Failures surface only as fixed
/// <see cref="AccountFailure"/> values.</summary>
public sealed class DesktopAccountApi : IDesktopAccountApi, IDisposable
{
    internal const string ClientHeader = "X-SoldaZa-Desktop";
    /// <summary>
    /// Advertised in the client header of every request.
    /// </summary>
    internal const string Capabilities = "session-sliding-1,typed-terminal-1";
    private readonly HttpClient _http;
    private readonly TimeSpan _requestTimeout;
    private enum Scope { RefreshFamily, Access }

    public Uri ApiOrigin { get; }

    /// <summary>
    /// Automatic redirects and cookies are disabled on the handler. A 3xx response therefore
    /// reaches SendAsync, which rejects it as a network failure.
    /// </summary>
    public DesktopAccountApi(Uri origin, string? clientVersion = null)
        : this(origin, new HttpClientHandler
        { AllowAutoRedirect = false, UseCookies = false }, null, clientVersion) { }
    internal DesktopAccountApi(Uri origin, HttpMessageHandler handler,
        TimeSpan? requestTimeout = null, string? clientVersion = null)
    {
        ApiOrigin = DesktopAuthProtocol.ValidateOrigin(origin.AbsoluteUri);
        // Without an explicit value, each request gets 15 seconds.
        _requestTimeout = requestTimeout ?? TimeSpan.FromSeconds(15);
        _http = new HttpClient(handler)
        {
            // Every request applies its own budget, covering headers and the bounded body.
            Timeout = Timeout.InfiniteTimeSpan,
            MaxResponseContentBufferSize = 65536,
        };
        // The version is kept only as three dot-separated parts of 1 to 5 ASCII digits. "2.10.3"
        // is accepted, but "2.10" or "2.10.3-beta" is dropped. A dropped version leaves the header
        // as "1; caps=..." and the User-Agent product without a version.
        var version = clientVersion is not null && IsVersion(clientVersion) ? clientVersion : null;
        _http.DefaultRequestHeaders.TryAddWithoutValidation(ClientHeader,
            version is null
                ? "1; caps=" + Capabilities
                : "1; app=" + version + "; caps=" + Capabilities);
        _http.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("SoldaZa", version));
    }
    private static bool IsVersion(string value)
    { var part = value.Split('.'); return part is { Length: 3 } && part.All(v => v is { Length: > 0 and <= 5 } && v.All(char.IsAsciiDigit)); }

    /// <summary>
    /// The device public key is sent as Base64 SPKI, and the machine name is cut to 80 characters.
    /// Only this call passes a locale, which SendAsync adds as a language header.
    /// </summary>
    public Task<DesktopRequest> CreateAsync(OnlineIdentityResult identity,
        LoopbackLogin callback, string locale, CancellationToken token) =>
        SendAsync<DesktopRequest>("requests", new
        {
            redirect_uri = callback.RedirectUri, state = callback.State,
            code_challenge = callback.CodeChallenge,
            devicePublicKey = Convert.ToBase64String(identity.PublicKeySpki.Span),
            deviceName = Environment.MachineName[..Math.Min(Environment.MachineName.Length, 80)],
        }, null, token, locale, Scope.RefreshFamily);

    public Task<DesktopChallenge> CodeProofAsync(
        string requestId, LoopbackLogin callback, CancellationToken token)
    {
        // The id must be a hyphenated GUID before it is put into the path. Anything else fails as
        // InvalidResponse without a request being sent.
        if (!Guid.TryParseExact(requestId, "D", out _))
            throw new AccountException(AccountFailure.InvalidResponse);
        return SendAsync<DesktopChallenge>($"requests/{requestId}/proof", new
        {
            state = callback.State,
            verifier = callback.Verifier,
        }, null, token, null, Scope.RefreshFamily);
    }

    public Task<DesktopTokens> ExchangeAsync(string requestId, string code,
        LoopbackLogin callback, DeviceProofResult proof, string challengeId, CancellationToken token)
    {
        var body = new Dictionary<string, object?>
        {
            ["request_id"] = requestId, ["code"] = code,
            ["code_verifier"] = callback.Verifier, ["state"] = callback.State,
            ["redirect_uri"] = callback.RedirectUri, ["challenge_id"] = challengeId,
            ["signature"] = Signature(proof),
        };
        // Attestation is included only when non-empty and at most 32768 characters long. It is
        // parsed into a JsonElement so it is embedded as nested JSON, not as a string. Malformed
        // JSON fails as InvalidResponse before sending.
        if (proof.AttestationJson.Length > 0)
        {
            if (proof.AttestationJson.Length > 32 * 1024)
                throw new AccountException(AccountFailure.InvalidResponse);
            try { body["attestation"] = JsonSerializer.Deserialize<JsonElement>(proof.AttestationJson); }
            catch (JsonException) { throw new AccountException(AccountFailure.InvalidResponse); }
        }
        return SendAsync<DesktopTokens>("token", body, null, token, null,
            Scope.RefreshFamily);
    }

    public Task<DesktopChallenge> ChallengeAsync(string purpose, string sessionId,
        string? bootNonce, CancellationToken token)
    {
        var body = new Dictionary<string, object?> { ["purpose"] = purpose, ["session_id"] = sessionId };
        if (bootNonce is not null) body["service_boot_nonce"] = bootNonce;
        // Only the "refresh" purpose belongs to the refresh family. Every other purpose is
        // access-scoped, so its rejections are never terminal.
        return SendAsync<DesktopChallenge>("challenges", body,
            null, token, null, purpose == "refresh" ? Scope.RefreshFamily : Scope.Access);
    }

    public Task<DesktopTokens> RefreshAsync(string refreshToken,
        string challengeId, DeviceProofResult proof, CancellationToken token) =>
        SendAsync<DesktopTokens>("refresh", new
        {
            refreshToken, challengeId,
            signature = Signature(proof),
        }, null, token, null, Scope.RefreshFamily);

    // Rotates the refresh token to a caller-chosen successor, so a lost response can be recovered.
    public Task<DesktopTokens> RefreshRecoverablyAsync(string refreshToken,
        string nextRefreshToken, string challengeId, DeviceProofResult proof, CancellationToken token) =>
        SendAsync<DesktopTokens>("refresh", new
        {
            refreshToken, nextRefreshToken, challengeId,
            signature = Signature(proof),
        }, null, token, null, Scope.RefreshFamily);
    public Task<DesktopProfile> ProfileAsync(string accessToken,
        CancellationToken token) =>
        SendAsync<DesktopProfile>("session", null, accessToken, token, null, Scope.Access);

    public Task<LicenseTicket> TicketAsync(string accessToken, string bootNonce,
        string challengeId, DeviceProofResult proof, CancellationToken token) =>
        SendAsync<LicenseTicket>("license-ticket", new
        {
            serviceBootNonce = bootNonce, challengeId,
            signature = Signature(proof),
        }, accessToken, token, null, Scope.Access);

    /// <summary>
    /// The response is parsed as a JsonElement and discarded. Only the failure mapping matters to
    /// callers.
    /// </summary>
    public async Task LogoutAsync(string accessToken, CancellationToken token) =>
        await SendAsync<JsonElement>("logout", new { }, accessToken, token, null, Scope.Access)
            .ConfigureAwait(false);

    /// <summary>The 64-byte P-256 device proof signature, Base64-encoded.</summary>
    private static string Signature(DeviceProofResult proof)
    {
        // A signature must be exactly 64 bytes. Any other length fails before anything is sent.
        if (proof.Signature.Length != 64) throw new AccountException(AccountFailure.InvalidResponse);
        return Convert.ToBase64String(proof.Signature.Span);
    }

    private async Task<T> SendAsync<T>(string path, object? body,
        string? access, CancellationToken token, string? locale = null,
        Scope scope = Scope.RefreshFamily)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post,
            new Uri(ApiOrigin, new Uri("/api/desktop/" + path, UriKind.Relative)));
        if (locale is not null)
            DesktopAuthProtocol.AddLanguage(request.Headers, locale);
        if (access is not null)
        {
            request.Content = JsonContent.Create(body);
            // Authenticated calls use the CMAuth scheme with the access token.
            request.Headers.Authorization = new AuthenticationHeaderValue("CMAuth", access);
        }
        else if (body is null)
        {
            // Unauthenticated calls without a body still send an empty JSON object.
            request.Content = new StringContent("{}", Encoding.UTF8, "application/json");
        }
        else
        {
            request.Content = JsonContent.Create(body);
        }
        // Connection, TLS, response headers and the bounded body read count against one budget.
        using var connect = CancellationTokenSource.CreateLinkedTokenSource(token);
        connect.CancelAfter(_requestTimeout);
        var budget = connect.Token;
        // This rejection tag goes on timeouts, transport errors and HTTP 429: Access for
        // access-scoped calls, None otherwise.
        var transport = scope == Scope.Access ? AccountRejection.Access : AccountRejection.None;
        // If the caller's own token is cancelled, the OperationCanceledException escapes
        // unchanged. Only the internal budget expiry is converted.
        try
        {
            // Reading only the headers first lets the status and Content-Length be checked before
            // any body is buffered.
            using var response = await _http.SendAsync(request,
                HttpCompletionOption.ResponseHeadersRead, budget).ConfigureAwait(false);
            if (response.StatusCode is HttpStatusCode.Moved or HttpStatusCode.Redirect
                or HttpStatusCode.RedirectMethod or HttpStatusCode.RedirectKeepVerb
                or HttpStatusCode.PermanentRedirect) throw new AccountException(AccountFailure.Network);
            if (response.StatusCode == HttpStatusCode.RequestEntityTooLarge)
                throw new AccountException(AccountFailure.PayloadTooLarge);
            // A declared length over the cap is rejected up front. LoadIntoBufferAsync applies the
            // same limit when the length is undeclared or chunked.
            if (response.Content.Headers.ContentLength is > 65536)
                throw new AccountException(AccountFailure.InvalidResponse);
            await response.Content.LoadIntoBufferAsync(65536, budget).ConfigureAwait(false);
            var bytes = await response.Content.ReadAsByteArrayAsync(budget).ConfigureAwait(false);
            // The body is drained before the 429 check. Retry-After is only set from a delta
            // value.
            if (response.StatusCode == HttpStatusCode.TooManyRequests)
                throw new AccountException(AccountFailure.Network, transport)
                { RetryAfter = BoundedRetryAfter(response) };
            JsonElement root;
            try
            {
                using var document = JsonDocument.Parse(bytes);
                // Clone keeps the root usable after the document is disposed.
                root = document.RootElement.Clone();
            }
            catch (JsonException)
            {
                // An unparseable body counts as a network failure on an error status, and as an
                // invalid response on success.
                if (!response.IsSuccessStatusCode) throw new AccountException(AccountFailure.Network);
                throw new AccountException(AccountFailure.InvalidResponse);
            }
            if (!response.IsSuccessStatusCode)
            {
                // An error status with an object body goes to Rejected. Access scope yields
                // Network tagged Access. Otherwise 403 gives a non-terminal AccountNotReady and
                // any other status gives Network.
                if (root.ValueKind == JsonValueKind.Object) throw Rejected(response.StatusCode, root, scope);
                throw scope == Scope.Access
                    ? new AccountException(AccountFailure.Network, AccountRejection.Access)
                    : new AccountException(response.StatusCode == HttpStatusCode.Forbidden ?
                        AccountFailure.AccountNotReady : AccountFailure.Network);
            }
            // A success status whose body says "ok": false is terminal AccountNotReady for
            // refresh-family calls. For access calls it is Network tagged Access.
            if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("ok",
                    out var success) && success.ValueKind == JsonValueKind.False)
                throw scope == Scope.Access
                    ? new AccountException(
                        AccountFailure.Network, AccountRejection.Access)
                    : new AccountException(AccountFailure.AccountNotReady,
                        AccountRejection.Terminal);
            try
            {
                // A literal JSON null deserializes to null and is reported as InvalidResponse.
                T? value = JsonSerializer.Deserialize<T>(root);
                return value ?? throw new AccountException(AccountFailure.InvalidResponse);
            }
            catch (JsonException)
            {
                throw new AccountException(AccountFailure.InvalidResponse);
            }
        }
        catch (OperationCanceledException) when (!token.IsCancellationRequested)
        {
            // The request budget expired; the caller did not cancel.
            throw new AccountException(AccountFailure.Network, transport);
        }
        catch (HttpRequestException)
        {
            // Connection, DNS and TLS failures arrive here.
            throw new AccountException(AccountFailure.Network, transport);
        }
    }

    /// <summary>
    /// The date form of Retry-After is ignored. A delta is clamped into range, so 0 becomes 1 s and
    /// 7200 becomes 3600 s.
    /// </summary>
    private static TimeSpan? BoundedRetryAfter(HttpResponseMessage response) =>
        response.Headers.RetryAfter?.Delta is { } delay
            ? TimeSpan.FromSeconds(Math.Clamp(delay.TotalSeconds, 1, 3600))
            : null;

    // Maps a problem body by status, domain reason and terminal flag. Access-scoped
    // rejections are treated as ordinary network failures and never revoke.
    private static AccountException Rejected(HttpStatusCode status, JsonElement root, Scope scope)
    {
        if (scope == Scope.Access) return new AccountException(AccountFailure.Network, AccountRejection.Access);
        string? reason = null; bool? terminal = null;
        if (root.TryGetProperty("details", out var d) && d.ValueKind == JsonValueKind.Object)
        {
            if (d.TryGetProperty("reason", out var r) && r.ValueKind == JsonValueKind.String)
                reason = r.GetString();
            if (d.TryGetProperty("terminal", out var t) &&
                t.ValueKind is JsonValueKind.True or JsonValueKind.False)
                terminal = t.GetBoolean();
        }
        // A server that marks the rejection non-terminal is always treated as a transient failure,
        // whatever the status. A server error status without the flag is transient as well.
        if (terminal == false || (terminal is null && (int)status >= 500)) return new(AccountFailure.Network);
        // Terminal rejections map 403 or a listed reason to SessionInvalid, and everything else to
        // AccountNotReady. For example, 401 with reason "refresh_token_reused" and no flag gives
        // terminal SessionInvalid, while 503 flagged terminal true gives terminal AccountNotReady.
        return new(status == HttpStatusCode.Forbidden || reason is
                "session_revoked" or "device_revoked" or "account_inactive" or "refresh_token_reused"
                    ? AccountFailure.SessionInvalid : AccountFailure.AccountNotReady,
                AccountRejection.Terminal);
    }

    /// <summary>
    /// The client was built with the handler and also disposes it.
    /// </summary>
    public void Dispose() => _http.Dispose();

}
