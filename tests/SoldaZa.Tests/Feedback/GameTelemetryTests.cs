/*
 * End-to-end tests of game telemetry. GameTelemetryCoordinator watches this test process as the
 * game through a pipe gateway to StandInConnection, reads the recorded session from it, and
 * uploads it through GameTelemetryApi, whose HTTP traffic goes to a ScriptedHandler. A separate
 * test maps each HTTP answer to a delivery result and shows which batches and tokens are never
 * sent.
 */
using System.Diagnostics;
using System.Net;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.GameTelemetry;

namespace SoldaZa.Tests.Feedback;

public sealed class GameTelemetryTests
{
    private static readonly Uri Origin = new("https://telemetry.example.test/");

    /// <summary>
    /// The ids are new for each call, and token-t stays valid for an hour; that token is what the
    /// upload request's Authorization header is checked against.
    /// </summary>
    private static GameTelemetrySession Account() => new(Guid.NewGuid().ToString("D"), Guid.NewGuid().ToString("D"),
        "desktop-1", 1, "token-t", DateTimeOffset.UtcNow.AddHours(1), Origin);

    /// <summary>The coordinator observes this test process as the game, reads its session from the service and uploads it.</summary>
    private static async Task<(GameTelemetryCoordinator, ScriptedHandler)> ObserveSelfAsync(StandInConnection service, HttpStatusCode status, string result)
    {
        // Every upload receives the same status and the same result word.
        var handler = new ScriptedHandler((_, _) => ScriptedHandler.Json(status, "{\"result\":\"" + result + "\"}"));
        var owner = GameTelemetryOwner.For(Account());
        // Each gateway is a sibling of the StandInConnection client, so the coordinator and the
        // test both talk to the same service state.
        var coordinator = new GameTelemetryCoordinator(() => owner, () => new PipeGameTelemetryGateway(service.Client.CreateSibling()),
            "1.4.2", _ => Task.CompletedTask, origin => new GameTelemetryApi(origin, handler));
        using var self = Process.GetCurrentProcess();
        // The process is identified by pid plus its start time as a UTC FILETIME value.
        coordinator.SelectGame((uint)self.Id, self.StartTime.ToUniversalTime().ToFileTimeUtc());
        coordinator.Start();
        // The service keeps collection off until the user opts in.
        await Until.TrueAsync(() => coordinator.Ready);
        Assert.False(coordinator.Enabled);
        coordinator.SetEnabled(true);
        // The wait ends once at least one upload has been sent, the state revision has moved, and
        // no local failure is set.
        await Until.TrueAsync(() => handler.Requests.Count > 0 && coordinator.State.Revision > 0 && coordinator.LocalFailure.Length == 0);
        return (coordinator, handler);
    }

    [Fact]
    public async Task An_observed_game_session_is_read_uploaded_and_completed()
    {
        await using var service = await StandInConnection.StartAsync();
        var (coordinator, handler) = await ObserveSelfAsync(service, HttpStatusCode.OK, "recorded");
        // An accepted upload lets the service complete the session, which brings the pending count
        // to zero.
        await Until.TrueAsync(() => coordinator.State.PendingSessions == 0);
        await coordinator.DisposeAsync();

        var (request, body) = handler.Requests[0];
        // The upload goes to the game-telemetry path under Origin, with a bearer token.
        Assert.Equal(new Uri(Origin, "/api/v1/game-telemetry"), request.RequestUri);
        Assert.Equal("Bearer token-t", request.Headers.Authorization!.ToString());
        using var self = Process.GetCurrentProcess();
        // The process name is sent in lower case with an ".exe" suffix.
        Assert.Contains("\"process_name\":\"" + self.ProcessName.ToLowerInvariant() + ".exe\"", body);
        Assert.True(coordinator.Ready);
        Assert.Null(coordinator.State.Batch);
    }

    [Fact]
    public async Task A_refused_upload_keeps_the_session_pending_for_a_retry()
    {
        await using var service = await StandInConnection.StartAsync();
        // A 503 answer means the upload is not accepted.
        var (coordinator, _) = await ObserveSelfAsync(service, HttpStatusCode.ServiceUnavailable, "unavailable");
        // Reading straight from the service shows that the refused session is still pending, with
        // its batch still there.
        var pending = await service.Client.ReadGameTelemetryAsync(new ReadGameTelemetryRequest { ContextId = coordinator.State.ContextId }, CancellationToken.None);
        await coordinator.DisposeAsync();

        Assert.Equal(1u, pending.PendingSessions);
        Assert.NotNull(pending.Batch);
    }

    [Fact]
    public async Task Upload_answers_map_to_deliveries_and_an_invalid_batch_is_never_sent()
    {
        // Each send takes the next queued answer, and one that reached an empty queue would throw.
        var answers = new Queue<HttpResponseMessage>();
        var handler = new ScriptedHandler((_, _) => answers.Dequeue());
        using var api = new GameTelemetryApi(Origin, handler);
        var batch = new GameTelemetryBatch
        {
            ClientSessionId = Guid.NewGuid().ToString("D"), StartedAtUnixMs = 1_700_000_000_000, ProcessName = "game.exe",
            CatalogVersion = "2026.1", AppVersion = "1.4.2",
        };
        // A 429 with a 90-second Retry-After header is expected to become RateLimited with 90,000
        // milliseconds.
        var limited = ScriptedHandler.Json(HttpStatusCode.TooManyRequests, "{\"result\":\"rate_limited\"}");
        limited.Headers.RetryAfter = new(TimeSpan.FromSeconds(90));
        answers.Enqueue(ScriptedHandler.Json(HttpStatusCode.OK, "{\"result\":\"recorded\"}"));
        answers.Enqueue(limited);
        answers.Enqueue(ScriptedHandler.Json(HttpStatusCode.Unauthorized, "{\"result\":\"authentication_failed\"}"));
        // A 502 with a body that is not JSON maps to Unavailable.
        answers.Enqueue(ScriptedHandler.Json(HttpStatusCode.BadGateway, "<html>"));

        Assert.Equal(new GameTelemetryDeliveryResult(GameTelemetryDelivery.Accepted), await api.SendAsync("t", batch, default));
        Assert.Equal(new GameTelemetryDeliveryResult(GameTelemetryDelivery.RateLimited, 90_000), await api.SendAsync("t", batch, default));
        Assert.Equal(GameTelemetryDelivery.AuthRequired, (await api.SendAsync("t", batch, default)).Delivery);
        Assert.Equal(GameTelemetryDelivery.Unavailable, (await api.SendAsync("t", batch, default)).Delivery);
        // A token containing a space and a process name in mixed case are refused without any
        // request; the count of 4 at the end proves neither one reached the handler.
        Assert.Equal(GameTelemetryDelivery.AuthRequired, (await api.SendAsync("a token", batch, default)).Delivery);
        Assert.Equal(GameTelemetryDelivery.Rejected, (await api.SendAsync("t", new GameTelemetryBatch(batch) { ProcessName = "Game.EXE" }, default)).Delivery);
        Assert.Equal(4, handler.Requests.Count);
    }
}
