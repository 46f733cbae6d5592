/*
 * Sends one chat turn to the assistant service and returns either a checked AssistantReply or an
 * AssistantException that carries a failure kind. ChatAsync first requires an https origin, or a
 * bare loopback http origin when built by ForDevelopment. It then posts the locale and messages
 * with a bearer token and reads the whole body under a deadline linked to the caller's token. On a
 * non-success status it reads the body's error code with ErrorCode and maps it through Classify.
 * On success it parses the reply and checks its tool calls.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace SoldaZa.Presentation.Assistant;

public sealed class AssistantApi : IAssistantApi, IDisposable
{
    public const int ResponseLimit = 256 * 1024;
    private readonly HttpClient _http;
    private readonly TimeSpan _timeout;
    private readonly bool _allowLoopbackHttp;
    private static readonly JsonSerializerOptions Json = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>
    /// Redirects are not followed, so a 3xx reply reaches the status check; with no known code
    /// Classify maps it to InvalidResponse.
    /// </summary>
    public AssistantApi() : this(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { }
    internal AssistantApi(HttpMessageHandler handler, TimeSpan? timeout = null, bool allowLoopbackHttp = false)
    {
        // The client's own timeout is switched off, so the only deadline is the per-call linked
        // token in ChatAsync, 60 seconds unless one is given.
        _http = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan, MaxResponseContentBufferSize = ResponseLimit };
        _timeout = timeout ?? TimeSpan.FromSeconds(60);
        _allowLoopbackHttp = allowLoopbackHttp;
    }

    public static AssistantApi ForDevelopment() =>
        new(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }, allowLoopbackHttp: true);
    internal static bool IsLoopbackHttp(Uri origin) =>
        origin is not null && origin.Scheme == "http" && origin.IsLoopback &&
        origin.AbsolutePath == "/" && origin.Query.Length == 0 && origin.Fragment.Length == 0 &&
        origin.UserInfo.Length == 0;

    public async Task<AssistantReply> ChatAsync(AssistantSession session, AssistantChatRequest request, CancellationToken token)
    {
        // The linked source fires on the caller's cancel or after _timeout; the catch below tells
        // the two apart by checking the caller's token.
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
        timeout.CancelAfter(_timeout);
        var linked = timeout.Token;
        // The scheme is checked before any request is built, and a rejected origin is reported as
        // InvalidResponse with no code.
        if (session.ApiOrigin.Scheme != Uri.UriSchemeHttps && !(_allowLoopbackHttp && IsLoopbackHttp(session.ApiOrigin)))
            throw new AssistantException(AssistantFailure.InvalidResponse, null);
        var body = new JsonObject
        {
            ["locale"] = request.Locale,
            ["messages"] = JsonSerializer.SerializeToNode(request.Messages, Json)!.AsArray(),
        };
        // The leading slash makes this path replace any path on the origin rather than append to
        // it.
        var endpoint = new Uri(session.ApiOrigin, "/api/v1/assistant/chat");
        using var message = new HttpRequestMessage(HttpMethod.Post, endpoint) { Content = JsonContent.Create(body, options: Json) };
        message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", session.AccessToken);
        message.Headers.Accept.ParseAdd("application/json");
        HttpResponseMessage? response = null;
        byte[] bytes;
        try
        {
            // Only headers are awaited here; the body read below uses the same linked token, so
            // the deadline covers both steps.
            response = await _http.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, linked).ConfigureAwait(false);
            bytes = await response.Content.ReadAsByteArrayAsync(linked).ConfigureAwait(false);
        }
        // A transport failure, or the timeout rather than the caller's own cancel, is a network
        // failure.
        catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException && !token.IsCancellationRequested)
        {
            response?.Dispose();
            throw new AssistantException(AssistantFailure.Network, null);
        }
        // From here on, the response is disposed when the method leaves on every path, including
        // the throws below.
        using var _ = response;
        if (!response.IsSuccessStatusCode)
        {
            string? code = ErrorCode(bytes);
            throw new AssistantException(Classify(response.StatusCode, code), code);
        }
        try
        {
            // Nesting deeper than 16 throws JsonException, which the catch maps to
            // InvalidResponse.
            using var document = JsonDocument.Parse(bytes, new JsonDocumentOptions { MaxDepth = 16 });
            // The reply must match the protocol's shape: a missing type or tool_calls, or a value of
            // the wrong kind, is rejected.
            var reply = document.RootElement.Deserialize<AssistantReply>(Json)
                ?? throw new AssistantException(AssistantFailure.InvalidResponse, null);
            // A null list is rejected, and so is any reply with more than four tool calls.
            if (reply.ToolCalls is null || reply.ToolCalls.Count > 4) throw new AssistantException(AssistantFailure.InvalidResponse, null);
            // Each call must hold an id up to 128 characters, a name up to 64 and arguments as a
            // JSON string. An empty id or name cannot be matched to a tool result, so it is
            // rejected.
            if (reply.ToolCalls.Any(call => call is not { Id: { Length: > 0 and <= 128 }, Name: { Length: > 0 and <= 64 }, Arguments: not null }))
                throw new AssistantException(AssistantFailure.InvalidResponse, null);
            return reply;
        }
        catch (JsonException) { throw new AssistantException(AssistantFailure.InvalidResponse, null); }
    }

    /// <summary>
    /// A 401 is always SessionExpired; otherwise a known code wins over the status. For example,
    /// 429 with "assistant.daily_quota_exceeded" gives QuotaExceeded, 429 without it gives
    /// RateLimited, 403 gives SessionExpired, 502 gives Upstream and 404 gives InvalidResponse.
    /// </summary>
    internal static AssistantFailure Classify(HttpStatusCode status, string? code) => status == HttpStatusCode.Unauthorized
        ? AssistantFailure.SessionExpired
        : code switch
        {
            "assistant.pro_required" => AssistantFailure.ProRequired,
            "assistant.disabled" => AssistantFailure.Disabled,
            "assistant.daily_quota_exceeded" => AssistantFailure.QuotaExceeded,
            "assistant.tool_round_limit" => AssistantFailure.RoundLimit,
            _ => status switch
            {
                HttpStatusCode.BadRequest => AssistantFailure.InvalidConversation,
                HttpStatusCode.Forbidden => AssistantFailure.SessionExpired,
                HttpStatusCode.TooManyRequests => AssistantFailure.RateLimited,
                _ => (int)status >= 500 ? AssistantFailure.Upstream : AssistantFailure.InvalidResponse
            }
        };

    /// <summary>
    /// Returns the root "code" only when it is a string of 1 to 64 characters; an empty or
    /// malformed body yields null.
    /// </summary>
    private static string? ErrorCode(byte[] body)
    {
        try
        {
            using var document = JsonDocument.Parse(body, new JsonDocumentOptions { MaxDepth = 8 });
            return document.RootElement.TryGetProperty("code", out var value) && value.ValueKind == JsonValueKind.String
                && value.GetString() is { Length: > 0 and <= 64 } code ? code : null;
        }
        catch (JsonException) { return null; }
    }
    public void Dispose() => _http.Dispose();
}
