/*
 * Sends one telemetry batch to the server, either with a bearer token or as a guest keyed by an
 * install ID, and turns every outcome into a GameTelemetryDelivery plus an optional retry delay.
 * SendAsync and SendGuestAsync check their credential, then hand off to PostAsync, which builds
 * the JSON body with WireBody, posts it under a 15-second limit, and classifies the response. The
 * server's "result" string is matched together with the status code first, and the status code
 * alone decides only when that match fails. Most failures return a delivery value instead of
 * throwing, so callers mainly see exceptions when they cancel.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Accounts;

namespace SoldaZa.Presentation.GameTelemetry;

/// <summary>
/// RetryAfterMs is zero when the response had no usable Retry-After header or when no response was
/// read.
/// </summary>
public readonly record struct GameTelemetryDeliveryResult(
    GameTelemetryDelivery Delivery,
    ulong RetryAfterMs = 0);

public sealed class GameTelemetryApi : IGameTelemetryApi, IDisposable
{
    /// <summary>
    /// Responses whose declared or actual size is above this many bytes are not parsed as JSON.
    /// </summary>
    private const int ResponseLimit = 16 * 1024;
    private readonly Uri _origin;
    private readonly HttpClient _http;

    public GameTelemetryApi(Uri origin) : this(origin, new HttpClientHandler
    {
        AllowAutoRedirect = false,
        UseCookies = false,
    })
    {
    }

    internal GameTelemetryApi(Uri origin, HttpMessageHandler handler)
    {
        // The stored origin is whatever ValidateOrigin returns, and all request URIs and the
        // Origin header are built from it.
        _origin = DesktopAuthProtocol.ValidateOrigin(origin.AbsoluteUri);
        // The client-wide timeout is infinite because each request sets its own 15-second deadline
        // through a linked token.
        _http = new HttpClient(handler)
        {
            Timeout = Timeout.InfiniteTimeSpan,
            MaxResponseContentBufferSize = ResponseLimit,
        };
    }

    public Task<GameTelemetryDeliveryResult> SendAsync(
        string accessToken,
        GameTelemetryBatch batch,
        CancellationToken token)
    {
        // Malformed tokens (empty, all whitespace, containing any whitespace, or longer than 8192
        // characters) return AuthRequired at once, without a network call.
        if (string.IsNullOrWhiteSpace(accessToken) || accessToken.Length > 8192 ||
            accessToken.Any(char.IsWhiteSpace))
        {
            return Task.FromResult(new GameTelemetryDeliveryResult(
                GameTelemetryDelivery.AuthRequired));
        }
        return PostAsync("/api/v1/game-telemetry", accessToken, null, batch, token);
    }

    public Task<GameTelemetryDeliveryResult> SendGuestAsync(
        string installId,
        GameTelemetryBatch batch,
        CancellationToken token)
    {
        // A malformed install ID returns Rejected without sending anything.
        return IsInstallId(installId)
            ? PostAsync("/api/v1/game-telemetry/guest", null, installId, batch, token)
            : Task.FromResult(new GameTelemetryDeliveryResult(
                GameTelemetryDelivery.Rejected));
    }

    /// <summary>
    /// Accepts only lowercase version-4 UUIDs in the 8-4-4-4-12 layout, with the variant digit 8,
    /// 9, a or b; uppercase or braced forms fail.
    /// </summary>
    public static bool IsInstallId(string value) =>
        Regex.IsMatch(
            value,
            "^[0-9a-f]{8}-[0-9a-f]{4}-4[0-9a-f]{3}-[89ab][0-9a-f]{3}-[0-9a-f]{12}$",
            RegexOptions.CultureInvariant);

    private async Task<GameTelemetryDeliveryResult> PostAsync(
        string path,
        string? accessToken,
        string? installId,
        GameTelemetryBatch batch,
        CancellationToken token)
    {
        Dictionary<string, object?> body;
        try
        {
            // Any ArgumentException from validation, including an out-of-range timestamp passed to
            // Utc, means the batch cannot be sent, so it maps to Rejected.
            body = WireBody(batch);
        }
        catch (ArgumentException)
        {
            return new GameTelemetryDeliveryResult(GameTelemetryDelivery.Rejected);
        }
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(token);
        // The deadline covers both sending and reading the body, because the same linked token is
        // passed to both.
        linked.CancelAfter(TimeSpan.FromSeconds(15));
        using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(_origin, path))
        {
            Content = JsonContent.Create(body),
        };
        request.Headers.TryAddWithoutValidation("User-Agent", "SoldaZa");
        // Sends only the scheme, host and port of the origin, with no path.
        request.Headers.TryAddWithoutValidation("Origin", _origin.GetLeftPart(UriPartial.Authority));
        if (accessToken is not null)
        {
            request.Headers.Authorization =
                new AuthenticationHeaderValue("Bearer", accessToken);
        }
        else
        {
            // Exactly one of accessToken and installId is non-null, given how the two public
            // senders call this method.
            request.Headers.TryAddWithoutValidation(
                "X-SoldaZa-Install-Id",
                installId!);
        }

        HttpResponseMessage response;
        try
        {
            response = await _http.SendAsync(
                request,
                HttpCompletionOption.ResponseHeadersRead,
                linked.Token).ConfigureAwait(false);
        }
        catch (HttpRequestException error) when (error.HttpRequestError is
            HttpRequestError.ConnectionError or HttpRequestError.NameResolutionError)
        {
            return new GameTelemetryDeliveryResult(GameTelemetryDelivery.Transient);
        }
        catch (OperationCanceledException) when (!token.IsCancellationRequested)
        {
            return new GameTelemetryDeliveryResult(GameTelemetryDelivery.Transient);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception) when (!token.IsCancellationRequested)
        {
            return new GameTelemetryDeliveryResult(GameTelemetryDelivery.Transient);
        }

        using (response)
        {
            ulong retryAfter = RetryAfter(response);
            // Checked before reading, so a declared oversized body is never downloaded and the
            // result is Unavailable.
            if (response.Content.Headers.ContentLength > ResponseLimit)
            {
                return new GameTelemetryDeliveryResult(GameTelemetryDelivery.Unavailable);
            }
            byte[] raw;
            try
            {
                raw = await response.Content.ReadAsByteArrayAsync(linked.Token)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                return new GameTelemetryDeliveryResult(GameTelemetryDelivery.Transient);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception) when (!token.IsCancellationRequested)
            {
                return new GameTelemetryDeliveryResult(GameTelemetryDelivery.Transient);
            }
            GameTelemetryDelivery? delivery = null;
            // A body that turns out larger than the limit is not parsed, and the status code alone
            // decides the outcome.
            if (raw.Length <= ResponseLimit)
            {
                try
                {
                    using var json = JsonDocument.Parse(Encoding.UTF8.GetString(raw));
                    if (json.RootElement.ValueKind == JsonValueKind.Object)
                    {
                        // A missing or non-string "result" is replaced with a marker string that
                        // matches none of the cases below, so only the status-code fallback
                        // applies.
                        var result = json.RootElement.TryGetProperty("result", out var found)
                            ? found.ValueKind == JsonValueKind.String && found.GetString() is { } value
                                ? value
                                : "__invalid__"
                            : "__missing__";
                        // For example, 403 with "csrf_failed" gives Unavailable, while 403 with an
                        // unrecognised body falls back to AuthRequired.
                        delivery = (int)response.StatusCode switch
                        {
                            200 when result == "recorded" => GameTelemetryDelivery.Accepted,
                            429 when result == "rate_limited" => GameTelemetryDelivery.RateLimited,
                            (401 or 419 or 428) when
                                result is "invalid_request" or "authentication_failed" or
                                    "origin_forbidden" or "authentication_unavailable"
                                => GameTelemetryDelivery.AuthRequired,
                            403 when result == "origin_forbidden" => GameTelemetryDelivery.AuthRequired,
                            403 when result is "missing_origin" or "csrf_failed" =>
                                GameTelemetryDelivery.Unavailable,
                            _ => null,
                        };
                    }
                }
                catch (JsonException)
                {
                }
            }
            return new GameTelemetryDeliveryResult(
                delivery ?? (response.StatusCode switch
                {
                    HttpStatusCode.TooManyRequests => GameTelemetryDelivery.RateLimited,
                    HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden or
                        (HttpStatusCode)419 or (HttpStatusCode)428
                        => GameTelemetryDelivery.AuthRequired,
                    >= HttpStatusCode.InternalServerError => GameTelemetryDelivery.Unavailable,
                    _ => GameTelemetryDelivery.Transient,
                }),
                retryAfter);
        }
    }

    internal static Dictionary<string, object?> WireBody(GameTelemetryBatch batch)
    {
        // Every check throws ArgumentException, so a batch with any invalid field is rejected as a
        // whole rather than sent in part.
        if (!Regex.IsMatch(
                batch.ClientSessionId,
                "^[0-9a-f]{8}-[0-9a-f]{4}-4[0-9a-f]{3}-[89ab][0-9a-f]{3}-[0-9a-f]{12}$",
                RegexOptions.CultureInvariant) ||
            batch.ProcessName is not { Length: >= 5 and <= 128 } ||
            batch.ProcessName != batch.ProcessName.ToLowerInvariant() ||
            !batch.ProcessName.EndsWith(".exe", StringComparison.Ordinal) ||
            batch.ProcessName.IndexOfAny(['\\', '/', ':', '*', '?', '"', '<', '>', '|']) >= 0 ||
            batch.ProcessName.Any(char.IsControl) ||
            batch.CatalogVersion is not { Length: >= 1 and <= 256 } ||
            batch.AppVersion is not { Length: >= 1 and <= 40 } ||
            batch.GameName.Length > 200 ||
            batch.CatalogGameName.Length > 200 ||
            batch.CatalogKnown && batch.CatalogGameName.Length == 0 ||
            batch.UdpEndpoints.Count > 50)
        {
            throw new ArgumentException("Invalid telemetry metadata.");
        }
        // Duplicates are found by parsed address, so "::1" and "0:0:0:0:0:0:0:1" with the same
        // port count as the same endpoint.
        var seen = new HashSet<(IPAddress, uint)>();
        foreach (var ep in batch.UdpEndpoints)
        {
            if (!IPAddress.TryParse(ep.RemoteIp, out var ip) ||
                ep.RemoteIp.Contains('%') ||
                ep.RemotePort is < 1 or > 65535 ||
                !seen.Add((ip, ep.RemotePort)) ||
                ep.FirstSeenUnixMs < batch.StartedAtUnixMs ||
                ep.LastSeenUnixMs < ep.FirstSeenUnixMs)
            {
                throw new ArgumentException("Invalid telemetry observation.");
            }
        }
        var body = new Dictionary<string, object?>
        {
            ["client_session_id"] = batch.ClientSessionId,
            ["started_at"] = Utc(batch.StartedAtUnixMs),
            ["process_name"] = batch.ProcessName,
            ["catalog_match"] = batch.CatalogKnown ? "known" : "unknown",
            ["catalog_version"] = batch.CatalogVersion,
            ["app_version"] = batch.AppVersion,
            ["udp_endpoints"] = batch.UdpEndpoints.Select(e => new
            {
                remote_ip = e.RemoteIp,
                remote_port = e.RemotePort,
                first_seen_at = Utc(e.FirstSeenUnixMs),
                last_seen_at = Utc(e.LastSeenUnixMs),
            }).ToArray(),
        };
        // An empty game name is left out of the body instead of being sent as an empty string.
        if (batch.GameName.Length != 0) body["game_name"] = batch.GameName;
        if (batch.CatalogKnown) body["catalog_game_name"] = batch.CatalogGameName;
        return body;
    }

    /// <summary>
    /// Formats as UTC with millisecond precision, for example 0 becomes "1970-01-01T00:00:00.000Z";
    /// values outside the DateTimeOffset range throw ArgumentOutOfRangeException.
    /// </summary>
    private static string Utc(long ms) =>
        DateTimeOffset.FromUnixTimeMilliseconds(ms)
            .UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

    private static ulong RetryAfter(HttpResponseMessage response)
    {
        var value = response.Headers.RetryAfter;
        // Uses the delta form if present, otherwise the time left until the given date.
        var delay = value?.Delta
            ?? (value?.Date is { } date ? date - DateTimeOffset.UtcNow : null);
        if (delay is not { } found)
        {
            return 0;
        }
        // Rounds up and clamps to 0 through 7 days: "120" gives 120000, and a date already in the
        // past gives 0.
        return (ulong)Math.Clamp(
            Math.Ceiling(found.TotalMilliseconds),
            0,
            TimeSpan.FromDays(7).TotalMilliseconds);
    }

    public void Dispose() => _http.Dispose();
}
