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
    /// Redirects and cookies are turned off so the bearer token goes only to the configured origin.
    /// </summary>
    public AssistantApi() : this(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { }
    internal AssistantApi(HttpMessageHandler handler, TimeSpan? timeout = null, bool allowLoopbackHttp = false)
    {
        // HttpClient's own timeout is turned off; ChatAsync enforces _timeout on a linked token
        // instead. The buffer limit caps bodies at 256 KiB.
        _http = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan, MaxResponseContentBufferSize = ResponseLimit };
        _timeout = timeout ?? TimeSpan.FromSeconds(60);
        _allowLoopbackHttp = allowLoopbackHttp;
    }

    public static AssistantApi ForDevelopment() =>
        new(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }, allowLoopbackHttp: true);
    /// <summary>
    /// Plain http is accepted only for a loopback origin with an empty path, query, fragment and
    /// user info.
    /// </summary>
    internal static bool IsLoopbackHttp(Uri origin) =>
        origin is not null && origin.Scheme == "http" && origin.IsLoopback &&
        origin.AbsolutePath == "/" && origin.Query.Length == 0 && origin.Fragment.Length == 0 &&
        origin.UserInfo.Length == 0;

    public async Task<AssistantReply> ChatAsync(AssistantSession session, AssistantChatRequest request, CancellationToken token)
    {
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
        timeout.CancelAfter(_timeout);
        var linked = timeout.Token;
        // The scheme check runs before anything is sent, so the token never travels over plain
        // http to another host.
        if (session.Origin.Scheme != Uri.UriSchemeHttps && !(_allowLoopbackHttp && IsLoopbackHttp(session.Origin)))
            throw new AssistantFailureException(AssistantFailure.InvalidResponse);
        var tools = request.Tools.Select(tool => new JsonObject
        {
            ["type"] = "function",
            ["function"] = new JsonObject
            {
                ["name"] = tool.Name,
                ["description"] = tool.Description,
                ["parameters"] = JsonParser.Parse(tool.Parameters),
            },
        }).ToArray();
        var body = new JsonObject
        {
            ["model"] = request.Model,
            ["messages"] = JsonSerializer.SerializeToNode(request.Messages, Json)!.AsArray(),
            ["tools"] = new JsonArray(tools),
            ["tool_choice"] = "auto",
            ["max_tokens"] = request.MaxOutputTokens,
            ["temperature"] = request.Temperature,
            ["parallel_tool_calls"] = false,
        };
        // The absolute path replaces any path on the origin, so the endpoint is always origin plus
        // /api/v1/assistant/chat.
        var endpoint = new Uri(session.Origin, "/api/v1/assistant/chat");
        using var message = new HttpRequestMessage(HttpMethod.Post, endpoint) { Content = JsonContent.Create(body, options: Json) };
        message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", session.Token);
        message.Headers.Accept.ParseAdd("application/json");
        // Reading the body with the linked token keeps the whole exchange, download included,
        // inside the timeout.
        using var response = await _http.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, linked).ConfigureAwait(false);
        var bytes = await response.Content.ReadAsByteArrayAsync(linked).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            string? code = ErrorCode(bytes);
            string? retryRaw = response.Headers.TryGetValues("Retry-After", out var values) ? values.FirstOrDefault() : null;
            // A Retry-After that is missing, negative or not whole seconds becomes 60. An HTTP
            // date is also treated this way. The value is capped at 3600, so 7200 gives one hour.
            if (retryRaw is null || !int.TryParse(retryRaw, out var retryAfter) || retryAfter < 0) retryAfter = 60;
            throw new AssistantFailureException(Classify(response.StatusCode, code), TimeSpan.FromSeconds(Math.Min(retryAfter, 3600)));
        }
        try
        {
            using var document = JsonDocument.Parse(bytes, new JsonDocumentOptions { MaxDepth = 16 });
            var root = document.RootElement;
            // The reply must match the shape exactly: unknown keys, ok that is not true, or
            // content that is not a string are all rejected.
            if (root.ValueKind != JsonValueKind.Object || root.EnumerateObject().Any(p => p.Name is not ("ok" or "message" or "request_id"))
                || !root.TryGetProperty("ok", out var ok) || ok.ValueKind != JsonValueKind.True || !root.TryGetProperty("message", out var messageElement)
                || messageElement.ValueKind != JsonValueKind.Object || messageElement.EnumerateObject().Any(p => p.Name is not ("content" or "tool_calls"))
                || !messageElement.TryGetProperty("content", out var contentElement) || contentElement.ValueKind != JsonValueKind.String
                || messageElement.TryGetProperty("tool_calls", out var callsElement) && callsElement.ValueKind != JsonValueKind.Array
                || root.TryGetProperty("request_id", out var requestId) && requestId.ValueKind is not JsonValueKind.String and not JsonValueKind.Null)
                throw new AssistantFailureException(AssistantFailure.InvalidResponse);
            var messageCalls = messageElement.TryGetProperty("tool_calls", out var callsValue) ? callsValue : default;
            int callCount = messageCalls.ValueKind == JsonValueKind.Array ? messageCalls.GetArrayLength() : 0;
            // No more than 4 tool calls are accepted in one reply.
            if (callCount > 4) throw new AssistantFailureException(AssistantFailure.InvalidResponse);
            var wire = messageCalls.ValueKind != JsonValueKind.Array ? Array.Empty<AssistantWireToolCall>() : messageCalls.EnumerateArray().Select(call =>
            {
                // Each call must hold only id, name and arguments, with id up to 128 characters,
                // name up to 64, and arguments as a JSON string.
                if (call.ValueKind != JsonValueKind.Object || call.EnumerateObject().Any(p => p.Name is not ("id" or "name" or "arguments"))
                    || !call.TryGetProperty("id", out var id) || id.ValueKind != JsonValueKind.String || id.GetString() is not { Length: <= 128 } idText
                    || !call.TryGetProperty("name", out var name) || name.ValueKind != JsonValueKind.String || name.GetString() is not { Length: <= 64 } toolName
                    || !call.TryGetProperty("arguments", out var arguments) || arguments.ValueKind != JsonValueKind.String)
                    throw new AssistantFailureException(AssistantFailure.InvalidResponse);
                return new AssistantWireToolCall(idText, toolName, arguments.GetString()!);
            }).ToArray();
            // An empty id or name cannot be matched to a tool result, so it is rejected.
            if (wire.Any(call => string.IsNullOrEmpty(call.Id) || string.IsNullOrEmpty(call.Name)))
                throw new AssistantFailureException(AssistantFailure.InvalidResponse);
            var calls = wire.Select(call => new ToolCallRequest(call.Id, call.Name, ToolJson.Parse(call.Arguments))).ToArray();
            // The raw wire calls are kept so the assistant turn can be sent back in the history.
            // An empty list is sent as null.
            var messageObject = new AssistantWireMessage("assistant", contentElement.GetString()!, wire.Length == 0 ? null : wire, null);
            return new AssistantReply(contentElement.GetString()!, calls, messageObject);
        }
        catch (JsonException ex) { throw new AssistantFailureException(AssistantFailure.InvalidResponse, innerException: ex); }
    }

    /// <summary>
    /// 401 always means the session has expired. Known service codes win over the status; after
    /// that, 403 is also treated as expiry.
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
    /// Returns null for a body that is not JSON, a code that is not a string, or a code that is
    /// empty or longer than 64 characters, so unknown errors fall back to the status.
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
