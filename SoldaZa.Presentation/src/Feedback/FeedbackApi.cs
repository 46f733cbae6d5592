/*
 * Posts a validated feedback report as JSON to the configured origin with a bearer token, then
 * turns the reply into a checked receipt. Failures leave SendAsync as a FeedbackException carrying
 * a FeedbackFailure. The one exception is cancellation the caller asked for, which surfaces as
 * OperationCanceledException. The per-call deadline is a linked token source rather than
 * HttpClient.Timeout, so the catch filters can tell caller cancellation apart from a timeout.
 */
using System.Net.Http.Json;
using System.Text.Json;
using SoldaZa.Presentation.Accounts;

namespace SoldaZa.Presentation.Feedback;

public sealed class FeedbackApi : IFeedbackApi, IDisposable
{
    /// <summary>
    /// Caps the response body at 16 KiB (16384 bytes), both for HttpClient buffering and for the
    /// explicit buffer load in SendAsync.
    /// </summary>
    public const int ResponseLimit = 16 * 1024;
    private readonly Uri _origin;
    private readonly HttpClient _http;
    private readonly TimeSpan _timeout;
    /// <summary>
    /// The public constructor does not follow redirects and keeps no cookie container.
    /// </summary>
    public FeedbackApi(Uri origin) : this(origin, new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { }
    internal FeedbackApi(Uri origin, HttpMessageHandler handler, TimeSpan? timeout = null)
    {
        _origin = DesktopAuthProtocol.ValidateOrigin(origin.AbsoluteUri);
        // An infinite client timeout leaves _timeout, applied per call, as the only deadline.
        _http = new(handler) { Timeout = Timeout.InfiniteTimeSpan, MaxResponseContentBufferSize = ResponseLimit };
        _timeout = timeout ?? TimeSpan.FromSeconds(15);
    }
    public async Task<FeedbackReceipt> SendAsync(string accessToken, FeedbackReport report, CancellationToken token)
    {
        report.Validate();
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
        // The deadline fires after _timeout (15 s by default) even if the caller's token never
        // cancels, and either one cancels ct.
        deadline.CancelAfter(_timeout);
        var ct = deadline.Token;
        try
        {
            // This check sits inside the try so that its FeedbackException passes through the
            // rethrow filter unchanged.
            if (string.IsNullOrWhiteSpace(accessToken) || accessToken.Length > 8192 || accessToken.Any(char.IsWhiteSpace))
                throw new FeedbackException(FeedbackFailure.SessionExpired);
            using var request = new HttpRequestMessage(HttpMethod.Post,
                new Uri(_origin, "/api/v1/feedback/" + report.Type));
            request.Headers.Authorization = new("Bearer", accessToken);
            request.Content = JsonContent.Create(report.WireBody());
            using var response = await _http
                .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                // For example, 401 gives SessionExpired, 429 gives RateLimited, 408 or 503 gives
                // Network, and 404 gives Rejected.
                var failure = response.StatusCode switch
                {
                    System.Net.HttpStatusCode.Unauthorized => FeedbackFailure.SessionExpired,
                    System.Net.HttpStatusCode.TooManyRequests => FeedbackFailure.RateLimited,
                    System.Net.HttpStatusCode.RequestTimeout => FeedbackFailure.Network,
                    _ when (int)response.StatusCode >= 500 => FeedbackFailure.Network,
                    _ => FeedbackFailure.Rejected
                };
                throw new FeedbackException(failure, RetryAfter(response));
            }
            // Rejects a declared oversize body before reading it, and bodies without
            // Content-Length are still bounded by the buffer load below.
            if (response.Content.Headers.ContentLength > ResponseLimit)
                throw new FeedbackException(FeedbackFailure.InvalidResponse);
            await response.Content.LoadIntoBufferAsync(ResponseLimit, ct).ConfigureAwait(false);
            using var document = JsonDocument.Parse(await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false),
                new JsonDocumentOptions { MaxDepth = 8 });
            var receipt = JsonSerializer.Deserialize<FeedbackReceipt>(document.RootElement.GetProperty("data"))!;
            ct.ThrowIfCancellationRequested();
            // The receipt must echo the report's type and carry a non-empty id and a set creation
            // time.
            if (receipt is null || receipt.Id == Guid.Empty || receipt.Type != report.Type ||
                receipt.CreatedAt == default) throw new FeedbackException(FeedbackFailure.InvalidResponse);
            return receipt;
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
        catch (FeedbackException) { throw; }
        catch (Exception ex) when (ex is HttpRequestException or IOException or OperationCanceledException)
        {
            // Reached for transport errors and for cancellation caused only by the deadline, since
            // caller cancellation was rethrown above.
            throw new FeedbackException(FeedbackFailure.Network);
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException or FormatException or ArgumentException)
        {
            // Covers malformed JSON, a missing "data" property and a body whose shape does not
            // deserialize.
            throw new FeedbackException(FeedbackFailure.InvalidResponse);
        }
    }
    private static TimeSpan? RetryAfter(HttpResponseMessage response)
    {
        var value = response.Headers.RetryAfter;
        // A relative delta wins, and otherwise the absolute date minus the current time is used.
        var delay = value?.Delta ?? (value?.Date - DateTimeOffset.UtcNow);
        // For example, a date 10 s in the past gives -10 and clamps to 1 s, and a delta of 2 h
        // clamps to 3600 s, while no header gives null.
        return delay is { } span ? TimeSpan.FromSeconds(Math.Clamp(span.TotalSeconds, 1, 3600)) : null;
    }
    public void Dispose() => _http.Dispose();
}
