/*
 * Wraps the account service's notification routes in typed async calls. Each call builds a bearer
 * request against a validated origin and sends it through the single SendAsync path, with a
 * per-call deadline. A route-specific reader then turns the JSON answer into a result. SendAsync
 * checks the token, maps HTTP status codes, caps response size and JSON depth, and turns
 * transport, deadline and parse errors into NotificationException values. Cancellation requested
 * through the caller's own token is rethrown as is.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using SoldaZa.Presentation.Accounts;

namespace SoldaZa.Presentation.Notifications;

/// <summary>HTTPS client of the account service's notification routes; failures surface only as
/// <see cref="NotificationFailure"/> values.</summary>
public sealed class NotificationApi : INotificationApi
{
    /// <summary>
    /// 65,536 bytes; used as the client's buffer cap, for the Content-Length check and for
    /// LoadIntoBufferAsync.
    /// </summary>
    public const int ResponseLimit = 64 * 1024;
    private readonly Uri _origin;
    private readonly HttpClient _http;
    private readonly TimeSpan _timeout;

    /// <summary>Redirects are not followed, so the bearer token only reaches the validated origin.</summary>
    public NotificationApi(Uri origin) : this(origin, new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { }
    /// <summary>
    /// Lets a test supply the handler and deadline; without a timeout the deadline is 15 seconds.
    /// </summary>
    internal NotificationApi(Uri origin, HttpMessageHandler handler, TimeSpan? timeout = null)
    {
        _origin = DesktopAuthProtocol.ValidateOrigin(origin.AbsoluteUri);
        // The client's own timeout is disabled because SendAsync enforces the deadline through a
        // linked token; a deadline that fires therefore surfaces as Network, not as caller
        // cancellation.
        _http = new(handler) { Timeout = Timeout.InfiniteTimeSpan, MaxResponseContentBufferSize = ResponseLimit };
        _timeout = timeout ?? TimeSpan.FromSeconds(15);
    }

    public async Task<NotificationPage> ListAsync(string accessToken, int page, NotificationFilter filter, CancellationToken token)
    {
        // Page is clamped to at least 1 (page 0 gives "page=1"); All omits the filter, other
        // values send the lower-cased enum name, e.g. Unread gives "&filter=unread".
        var query = "/api/v1/notifications?page=" + Math.Max(1, page)
            + (filter == NotificationFilter.All ? "" : "&filter=" + filter.ToString().ToLowerInvariant());
        return await SendAsync(accessToken, HttpMethod.Get, query, null, root =>
        {
            // A null data array counts as malformed and becomes InvalidResponse.
            var items = root.GetProperty("data").Deserialize<AppNotification[]>() ?? throw new FormatException();
            var meta = root.GetProperty("meta");
            var current = meta.GetProperty("current_page").GetInt32();
            var last = meta.GetProperty("last_page").GetInt32();
            // A page outside 1..last, or a last page below 1, is a malformed answer.
            if (current < 1 || last < 1 || current > last) throw new FormatException();
            return new NotificationPage(items, current, last);
        }, token).ConfigureAwait(false);
    }

    public Task<int> UnreadCountAsync(string accessToken, CancellationToken token)
        => SendAsync(accessToken, HttpMethod.Get, "/api/v1/notifications/unread-count", null, root =>
        {
            var count = root.GetProperty("data").GetProperty("count").GetInt32();
            // A negative count is treated as malformed.
            return count >= 0 ? count : throw new FormatException();
        }, token);

    public async Task<AppNotification> MarkReadAsync(string accessToken, Guid id, CancellationToken token)
    {
        // The "D" format writes the id as hyphenated hex groups.
        var read = await SendAsync(accessToken, HttpMethod.Post, $"/api/v1/notifications/{id:D}/read", null,
            root => root.GetProperty("data").Deserialize<AppNotification>() ?? throw new FormatException(), token).ConfigureAwait(false);
        // The answer must be the same notification, now read.
        return read.Id == id && read.IsRead ? read : throw new NotificationException(NotificationFailure.InvalidResponse);
    }

    /// <summary>
    /// A null reader makes SendAsync skip the body and return default.
    /// </summary>
    public Task MarkAllReadAsync(string accessToken, CancellationToken token)
        => SendAsync<object?>(accessToken, HttpMethod.Post, "/api/v1/notifications/read-all", null, null, token);

    public Task<NotificationPreferences> PreferencesAsync(string accessToken, CancellationToken token)
        => SendAsync(accessToken, HttpMethod.Get, "/api/v1/notification-preferences", null,
            root => root.GetProperty("data").Deserialize<NotificationPreferences>() ?? throw new FormatException(), token);

    public Task<NotificationPreferences> SetInAppAsync(string accessToken, bool enabled, CancellationToken token)
        => SendAsync(accessToken, HttpMethod.Put, "/api/v1/notification-preferences", new { in_app = enabled },
            root => root.GetProperty("data").Deserialize<NotificationPreferences>() ?? throw new FormatException(), token);

    private async Task<T> SendAsync<T>(string accessToken, HttpMethod method, string path, object? body,
        Func<JsonElement, T>? read, CancellationToken token)
    {
        // A token that cannot form a bearer header is an expired session; nothing is sent.
        if (string.IsNullOrWhiteSpace(accessToken) || accessToken.Length > 8192 || accessToken.Any(char.IsWhiteSpace))
            throw new NotificationException(NotificationFailure.SessionExpired);
        // Either the caller's token or the deadline stops the request; the linked source is
        // disposed when the call ends.
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
        deadline.CancelAfter(_timeout);
        var ct = deadline.Token;
        try
        {
            using var request = new HttpRequestMessage(method, new Uri(_origin, path));
            request.Headers.Authorization = new("Bearer", accessToken);
            if (body is not null) request.Content = JsonContent.Create(body);
            // Only headers are awaited first, so status and declared length are checked before any
            // body is buffered.
            using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
            // 401 means expired session, 404 not found, 408, 429 and any 5xx unavailable; every
            // other non-success status is Rejected.
            if (!response.IsSuccessStatusCode)
                throw new NotificationException(response.StatusCode switch
                {
                    HttpStatusCode.Unauthorized => NotificationFailure.SessionExpired,
                    HttpStatusCode.NotFound => NotificationFailure.NotFound,
                    HttpStatusCode.RequestTimeout or HttpStatusCode.TooManyRequests => NotificationFailure.Unavailable,
                    _ when (int)response.StatusCode >= 500 => NotificationFailure.Unavailable,
                    _ => NotificationFailure.Rejected
                });
            if (read is null) return default!;
            // An oversized declared length is refused up front; a body without a declared length
            // is still held to the same limit while buffering.
            if (response.Content.Headers.ContentLength > ResponseLimit)
                throw new NotificationException(NotificationFailure.InvalidResponse);
            await response.Content.LoadIntoBufferAsync(ResponseLimit, ct).ConfigureAwait(false);
            // Nesting deeper than 16 levels throws JsonException, which becomes InvalidResponse.
            using var document = JsonDocument.Parse(await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false),
                new JsonDocumentOptions { MaxDepth = 16 });
            return read(document.RootElement);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
        catch (NotificationException) { throw; }
        catch (Exception ex) when (ex is HttpRequestException or IOException or OperationCanceledException)
        {
            // Reached for transport failures and for the deadline firing, since caller
            // cancellation was already rethrown by the first catch.
            throw new NotificationException(NotificationFailure.Network);
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException or FormatException or ArgumentException)
        {
            // Missing properties raise KeyNotFoundException and wrong value kinds
            // InvalidOperationException; the readers' FormatException also lands here.
            throw new NotificationException(NotificationFailure.InvalidResponse);
        }
    }

    /// <summary>
    /// Disposing the client also disposes the handler it was built with.
    /// </summary>
    public void Dispose() => _http.Dispose();
}
