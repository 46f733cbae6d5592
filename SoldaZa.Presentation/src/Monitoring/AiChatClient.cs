/*
 * Sends a chat conversation to an OpenAI-compatible completions endpoint and turns the answer into
 * an AiChatReply. CompleteAsync builds the request through Post, then either reads one JSON body
 * or, when a delta callback is given, hands the response to ReadStreamAsync, which forwards each
 * server-sent content fragment and joins them into the final text. Failed statuses go through
 * ErrorDetailAsync, which prefers the body's own error message over the numeric status. The
 * private records mirror only the JSON fields the client writes or reads; other fields in a
 * response are ignored on deserialization.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SoldaZa.Presentation.Monitoring;

public static class AiChatDefaults
{
    /// <summary>
    /// Used when the host supplies no model of its own.
    /// </summary>
    public const string Model = "openrouter/auto";

    /// <summary>
    /// The OpenAI-compatible chat service the <see cref="Model"/> names route through; requests go to
    /// <c>chat/completions</c> under it.
    /// </summary>
    public static Uri BaseAddress { get; } = new("https://openrouter.ai/api/v1/");
}

public static class AiChatRoles
{
    /// <summary>
    /// These strings go out on the wire as chat role names and must match exactly.
    /// </summary>
    public const string System = "system";
    public const string User = "user";
    public const string Assistant = "assistant";
}

public enum AiChatRowKind
{
    User,
    Assistant,
    Error
}

/// <summary>
/// The chat service client: one POST of the conversation to <c>chat/completions</c>, streamed as
/// server-sent events when a delta callback is given. Redirects are not followed, so the credential
/// never travels to a second host.
/// </summary>
public sealed class AiChatClient : IAiChatClient, IDisposable
{
    /// <summary>
    /// This HttpClient owns the handler it was built with, so Dispose also disposes that handler.
    /// </summary>
    private readonly HttpClient _http;

    /// <summary>
    /// With redirects off, any 3xx answer comes back as a non-success response and is reported as a
    /// Failure carrying its status code.
    /// </summary>
    public AiChatClient()
        : this(new SocketsHttpHandler { AllowAutoRedirect = false })
    {
    }

    /// <summary>
    /// The relative "chat/completions" in Post resolves against the base address, so the base needs
    /// its trailing slash to keep the /v1 segment.
    /// </summary>
    public AiChatClient(HttpMessageHandler primaryHandler, Uri? baseAddress = null)
    {
        _http = new HttpClient(primaryHandler)
        {
            BaseAddress = baseAddress ?? AiChatDefaults.BaseAddress,
            Timeout = TimeSpan.FromMinutes(2),
        };
    }

    public async Task<AiChatReply?> CompleteAsync(AiChatRequest request, string? apiKey,
        Func<string, CancellationToken, ValueTask>? onContentDelta, CancellationToken cancellationToken)
    {
        // A blank key returns null before any request, the same result as a cancellation; a
        // Failure reply always means a request was attempted.
        if (string.IsNullOrWhiteSpace(apiKey))
        {
            return null;
        }

        try
        {
            using var message = Post(request, apiKey, stream: onContentDelta is not null);
            // ResponseHeadersRead returns as soon as the headers arrive, so a streamed body is
            // read line by line instead of being buffered whole.
            using var response = await _http
                .SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                .ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return AiChatReply.Failure(await ErrorDetailAsync(response, cancellationToken).ConfigureAwait(false));
            }

            if (onContentDelta is null)
            {
                var body = await response.Content
                    .ReadFromJsonAsync<CompletionBody>(cancellationToken)
                    .ConfigureAwait(false);
                // Success needs a first choice whose message content is non-null, so a first
                // choice with empty content succeeds with empty text. With no usable choice, the
                // body's error message is used, then the numeric status.
                return body?.Choices is [{ Message.Content: { } content }, ..]
                    ? AiChatReply.Success(content)
                    : AiChatReply.Failure(body?.Error?.Message ?? StatusText(response));
            }

            return await ReadStreamAsync(response, onContentDelta, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // HttpClient's own timeout also surfaces as a cancellation, so a timed-out request
            // returns null just like a caller cancellation.
            return null;
        }
        catch (Exception exception) when (exception is HttpRequestException or JsonException or IOException)
        {
            // Only the exception type name is reported, such as "HttpRequestException", never its
            // message; other exception types propagate to the caller.
            return AiChatReply.Failure(exception.GetType().Name);
        }
    }

    public void Dispose() => _http.Dispose();

    /// <summary>The request as the completions endpoint takes it; roles pass through unchanged.</summary>
    internal static HttpRequestMessage Post(AiChatRequest request, string apiKey, bool stream)
    {
        // A blank model is replaced by the default; roles and contents are copied unchanged into
        // the wire form.
        var payload = new CompletionRequest(
            string.IsNullOrWhiteSpace(request.Model) ? AiChatDefaults.Model : request.Model,
            request.Messages.Select(message => new WireMessage(message.Role, message.Content)).ToArray(),
            stream);
        var message = new HttpRequestMessage(HttpMethod.Post, "chat/completions")
        {
            Content = JsonContent.Create(payload),
        };
        // The key is trimmed so surrounding whitespace does not end up in the header value.
        message.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", apiKey.Trim());
        return message;
    }

    private static async Task<AiChatReply> ReadStreamAsync(HttpResponseMessage response,
        Func<string, CancellationToken, ValueTask> onContentDelta, CancellationToken cancellationToken)
    {
        var content = new System.Text.StringBuilder();
        using var reader = new StreamReader(
            await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false));
        while (await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false) is { } line)
        {
            // Server-sent events: payload lines start with "data:"; comments and blank lines are skipped.
            if (!line.StartsWith("data:", StringComparison.Ordinal))
            {
                continue;
            }

            // line[5..] drops the "data:" prefix, so "data: [DONE]" yields "[DONE]" and ends the
            // stream.
            var data = line[5..].Trim();
            if (data == "[DONE]")
            {
                break;
            }

            // A malformed chunk throws JsonException, which CompleteAsync turns into a Failure
            // even though earlier fragments already reached the callback.
            var chunk = JsonSerializer.Deserialize<CompletionBody>(data);
            // An error object in the stream stops reading at once with that message, also after
            // fragments were forwarded.
            if (chunk?.Error?.Message is { } error)
            {
                return AiChatReply.Failure(error);
            }

            // Only non-empty delta content of the first choice is appended and forwarded; chunks
            // without content are skipped.
            if (chunk?.Choices is [{ Delta.Content: { Length: > 0 } delta }, ..])
            {
                content.Append(delta);
                await onContentDelta(delta, cancellationToken).ConfigureAwait(false);
            }
        }

        // A stream that ends without "[DONE]" still counts as success with whatever text arrived.
        return AiChatReply.Success(content.ToString());
    }

    /// <summary>The error body's own message when it carries one, else the status code.</summary>
    private static async Task<string> ErrorDetailAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        // A body that is not valid JSON is swallowed here, so the status code is reported instead.
        try
        {
            var body = await response.Content.ReadFromJsonAsync<CompletionBody>(cancellationToken).ConfigureAwait(false);
            if (body?.Error?.Message is { Length: > 0 } message)
            {
                return message;
            }
        }
        catch (JsonException)
        {
        }

        return StatusText(response);
    }

    /// <summary>
    /// Formatted with the invariant culture, so a 429 status becomes the text "429".
    /// </summary>
    private static string StatusText(HttpResponseMessage response) =>
        ((int)response.StatusCode).ToString(System.Globalization.CultureInfo.InvariantCulture);

    private sealed record CompletionRequest(
        [property: JsonPropertyName("model")] string Model,
        [property: JsonPropertyName("messages")] IReadOnlyList<WireMessage> Messages,
        [property: JsonPropertyName("stream")] bool Stream);

    private sealed record WireMessage(
        [property: JsonPropertyName("role")] string Role,
        [property: JsonPropertyName("content")] string Content);

    /// <summary>
    /// Shared by full responses and streamed chunks: a full response fills Message, a chunk fills
    /// Delta.
    /// </summary>
    private sealed record CompletionBody(
        [property: JsonPropertyName("choices")] IReadOnlyList<Choice>? Choices,
        [property: JsonPropertyName("error")] ErrorBody? Error);

    private sealed record Choice(
        [property: JsonPropertyName("message")] WireContent? Message,
        [property: JsonPropertyName("delta")] WireContent? Delta);

    private sealed record WireContent([property: JsonPropertyName("content")] string? Content);

    private sealed record ErrorBody([property: JsonPropertyName("message")] string? Message);
}
