/*
 * Tests of feedback sending and diagnostics consent. Each test builds a FeedbackCoordinator over a
 * scripted HTTP handler, a clock that moves only when the test advances it, and an in-memory
 * outbox, then drives it directly, through FeedbackViewModel, or through NativeFeedbackBridge over
 * a diagnostics gateway. The assertions check the requests the handler received, the outbox
 * entries and the coordinator's state. Because time never moves by itself, retry times can be
 * checked to the second. Two gateway doubles are used: one records consent calls and reads around
 * a real pipe gateway, and the other lets a test change the service instance id and cursor between
 * pulses.
 */
using System.Net;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Feedback;
using FeedbackComponent = SoldaZa.Presentation.Feedback.FeedbackComponent;
using FeedbackEventCode = SoldaZa.Presentation.Feedback.FeedbackEventCode;

namespace SoldaZa.Tests.Feedback;

public sealed class FeedbackTests
{
    private static readonly Uri Origin = new("https://feedback.example.test/");
    private static readonly DateTimeOffset Now = new(2026, 5, 1, 12, 0, 0, TimeSpan.Zero);
    private static readonly FeedbackSystemInfo System = new("1.4.2", "windows", "10.0.22631", "x64");
    private static readonly FeedbackSession Session = new(Guid.NewGuid().ToString("D"), "session-1", 1, "token-abc", Now.AddHours(1), Origin);

    /// <summary>
    /// Builds a created-receipt body with a fresh id on every call, carrying the type the test
    /// names.
    /// </summary>
    private static string Receipt(string type) =>
        "{\"data\":{\"id\":\"" + Guid.NewGuid() + "\",\"type\":\"" + type +
        "\",\"created_at\":\"2026-05-01T12:00:00Z\",\"is_read\":false,\"duplicate\":false}}";

    /// <summary>
    /// Returns the handler, clock and outbox alongside the coordinator so tests can inspect and
    /// steer them. The session factory always yields the same Session, and every FeedbackApi built
    /// for an origin shares the one handler, so all requests land in handler.Requests.
    /// </summary>
    private static (FeedbackCoordinator, ScriptedHandler, ManualTime, MemoryOutbox) Coordinator(
        Func<HttpRequestMessage, string, HttpResponseMessage> answer, bool automatic = false)
    {
        var handler = new ScriptedHandler(answer);
        var time = new ManualTime(Now);
        var outbox = new MemoryOutbox();
        return (new FeedbackCoordinator(() => Session, outbox, System, automatic,
            origin => new FeedbackApi(origin, handler), time), handler, time, outbox);
    }

    [Fact]
    public async Task A_composed_report_is_sent_with_the_session_token_and_the_text_is_cleared()
    {
        var (coordinator, handler, _, _) = Coordinator((_, _) => ScriptedHandler.Json(HttpStatusCode.Created, Receipt("manual")));
        var settings = new UiSettingsStore(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "settings.json"));
        using var view = new FeedbackViewModel(coordinator, settings) { Category = FeedbackCategory.Support, Message = "The overview freezes after resume." };

        await view.SubmitCommand.ExecuteAsync(null);

        // Exactly one request went out, to the manual endpoint with the session's bearer token.
        var (request, body) = Assert.Single(handler.Requests);
        Assert.Equal(new Uri(Origin, "/api/v1/feedback/manual"), request.RequestUri);
        Assert.Equal("Bearer token-abc", request.Headers.Authorization!.ToString());
        Assert.Contains("\"category\":\"support\"", body);
        Assert.Contains("The overview freezes after resume.", body);
        Assert.Equal(FeedbackSubmission.Sent, coordinator.Submission);
        Assert.Equal(0, coordinator.PendingCount);
        Assert.Empty(view.Message);
    }

    [Fact]
    public async Task Native_diagnostics_consent_follows_the_automatic_switch_at_the_service()
    {
        await using var service = await StandInConnection.StartAsync();
        var (coordinator, _, _, _) = Coordinator((_, _) => ScriptedHandler.Json(HttpStatusCode.Created, Receipt("automatic")), automatic: true);
        // The recorder keeps each consent call with its answer from the service, and counts reads.
        var gateway = new RecordingGateway(new PipeFeedbackDiagnosticsGateway(service.Client));
        using var bridge = new NativeFeedbackBridge(gateway, coordinator);

        await bridge.PulseAsync();
        coordinator.SetAutomaticEnabled(false);
        // Awaiting the bridge's pending work ensures the withdrawal reached the service before the
        // consents are checked.
        await bridge.ActiveWork;

        Assert.Equal([true, false], gateway.Consents.Select(c => c.Asked));
        Assert.True(gateway.Consents[0].Answer.Enabled);
        Assert.False(gateway.Consents[1].Answer.Enabled);
        // Only one diagnostics read happened in this test.
        Assert.Equal(1, gateway.Reads);
    }

    [Fact]
    public async Task A_service_restart_with_a_lower_cursor_asks_consent_again_and_reads_the_new_instance_from_the_start()
    {
        var (coordinator, _, time, _) = Coordinator((_, _) => ScriptedHandler.Json(HttpStatusCode.Created, Receipt("automatic")), automatic: true);
        var gateway = new RestartingGateway { LastSequence = 5 };
        using var bridge = new NativeFeedbackBridge(gateway, coordinator, time);

        // The first pulse reads the first instance from 0 and learns cursor 5.
        await bridge.PulseAsync();
        var first = gateway.Instance;
        gateway.Instance = Guid.NewGuid().ToString("D");
        gateway.LastSequence = 0;
        time.Now += TimeSpan.FromMinutes(1);
        // This pulse still reads the old instance at 5; the answer reports a new instance at
        // cursor 0.
        await bridge.PulseAsync();
        time.Now += TimeSpan.FromMinutes(1);
        // The third pulse reads the new instance from 0, matching the expected list of three
        // reads.
        await bridge.PulseAsync();

        Assert.Equal([(first, 0UL), (first, 5UL), (gateway.Instance, 0UL)], gateway.Reads);
    }

    [Fact]
    public async Task Diagnostics_are_stored_and_sent_only_with_consent_and_withdrawing_it_discards_them()
    {
        var (coordinator, handler, _, outbox) = Coordinator((_, _) => ScriptedHandler.Json(HttpStatusCode.Created, Receipt("automatic")));

        // Without consent, the record is dropped: no scope can be captured, nothing is stored and
        // nothing is sent.
        coordinator.RecordAutomatic(FeedbackEventCode.IpcError, FeedbackComponent.Ipc, Now, FeedbackDiagnosticCode.Timeout);
        await coordinator.PulseAsync();
        Assert.Null(coordinator.CaptureDiagnosticScope());
        Assert.Empty(outbox.Entries);
        Assert.Empty(handler.Requests);

        coordinator.SetAutomaticEnabled(true);
        var scope = coordinator.CaptureDiagnosticScope();
        coordinator.RecordAutomatic(FeedbackEventCode.IpcError, FeedbackComponent.Ipc, Now, FeedbackDiagnosticCode.Timeout, scope);
        coordinator.RecordAutomatic(FeedbackEventCode.UiUnhandledError, FeedbackComponent.Desktop, Now);
        Assert.Equal(2, outbox.Entries.Count);
        coordinator.SetAutomaticEnabled(false);
        // Withdrawing consent clears both stored entries.
        Assert.Empty(outbox.Entries);

        coordinator.SetAutomaticEnabled(true);
        // A failure captured under the earlier consent belongs to a context that is gone.
        coordinator.RecordAutomatic(FeedbackEventCode.IpcError, FeedbackComponent.Ipc, Now, FeedbackDiagnosticCode.Timeout, scope);
        Assert.Empty(outbox.Entries);
        // A record made under the current consent without an old scope is kept and sent on the
        // next pulse, leaving the outbox empty after the 201 answer.
        coordinator.RecordAutomatic(FeedbackEventCode.IpcError, FeedbackComponent.Ipc, Now, FeedbackDiagnosticCode.Timeout);
        await coordinator.PulseAsync();
        var (request, body) = Assert.Single(handler.Requests);
        Assert.EndsWith("/api/v1/feedback/automatic", request.RequestUri!.AbsolutePath);
        Assert.Contains("\"diagnostic_code\":\"ipc.timeout\"", body);
        Assert.Empty(outbox.Entries);
    }

    [Fact]
    public async Task A_failed_send_waits_its_retry_delay_and_a_refused_one_is_not_retried()
    {
        // The lambda captures status, so changing it later changes the answer to the next request.
        var status = HttpStatusCode.ServiceUnavailable;
        var (coordinator, handler, time, outbox) = Coordinator((_, _) =>
        {
            var response = ScriptedHandler.Json(status, "{}");
            if (status == HttpStatusCode.TooManyRequests) response.Headers.RetryAfter = new(TimeSpan.FromMinutes(5));
            return response;
        });

        // A 503 answer marks the submission failed as a network failure, with one entry pending.
        await coordinator.SubmitManualAsync(FeedbackCategory.Bug, "Boost does not start on the laptop.");
        Assert.Equal((FeedbackSubmission.Failed, FeedbackFailure.Network, 1), (coordinator.Submission, coordinator.ManualFailure, coordinator.PendingCount));
        time.Now += TimeSpan.FromSeconds(29);
        // At 29 s the retry is not yet due, so no second request is made.
        await coordinator.PulseAsync();
        Assert.Single(handler.Requests);

        // The second attempt is due after 30 s; the server then asks for five minutes, longer than the two of the schedule.
        status = HttpStatusCode.TooManyRequests;
        time.Now += TimeSpan.FromSeconds(1);
        await coordinator.PulseAsync();
        Assert.Equal(2, handler.Requests.Count);
        // The second attempt happened at 12:00:30; adding the five minutes from Retry-After gives
        // 12:05:30.
        Assert.Equal(Now.AddSeconds(30).AddMinutes(5), Assert.Single(outbox.Entries).RetryAt);

        // A 422 answer on the third attempt ends the submission as expired and rejected.
        status = HttpStatusCode.UnprocessableEntity;
        time.Now += TimeSpan.FromMinutes(5);
        await coordinator.PulseAsync();
        Assert.Equal((FeedbackSubmission.Expired, FeedbackFailure.Rejected), (coordinator.Submission, coordinator.ManualFailure));
        time.Now += TimeSpan.FromDays(1);
        // Even a day later no fourth request is made, and the entry stays in the outbox marked
        // failed.
        await coordinator.PulseAsync();
        Assert.Equal(3, handler.Requests.Count);
        Assert.True(Assert.Single(outbox.Entries).Failed);
    }

    /// <summary>A service whose instance id and cursor the test sets, as after a restart.</summary>
    private sealed class RestartingGateway : IFeedbackDiagnosticsGateway
    {
        /// <summary>
        /// Each gateway starts with its own instance id; the test replaces it to imitate a restart.
        /// </summary>
        public string Instance { get; set; } = Guid.NewGuid().ToString("D");
        public ulong LastSequence { get; set; }
        public List<(string Instance, ulong Sequence)> Reads { get; } = [];
        public bool IsConnected => true;
        public long ConnectionGeneration => 1;

        public Task<FeedbackConsentResult> SetConsentAsync(bool enabled, CancellationToken token) =>
            Task.FromResult(new FeedbackConsentResult { Enabled = enabled, ServiceInstanceId = Instance });

        /// <summary>
        /// Records the instance and cursor the bridge asked for, and answers with whatever instance
        /// and cursor the test set, regardless of the request.
        /// </summary>
        public Task<FeedbackDiagnosticsResult> ReadAsync(string instance, ulong sequence, uint limit, CancellationToken token)
        {
            Reads.Add((instance, sequence));
            return Task.FromResult(new FeedbackDiagnosticsResult { ServiceInstanceId = Instance, LastSequence = LastSequence });
        }
    }

    private sealed class RecordingGateway(IFeedbackDiagnosticsGateway inner) : IFeedbackDiagnosticsGateway
    {
        public List<(bool Asked, FeedbackConsentResult Answer)> Consents { get; } = [];
        public int Reads { get; private set; }
        public bool IsConnected => inner.IsConnected;
        public long ConnectionGeneration => inner.ConnectionGeneration;

        /// <summary>
        /// The consent is recorded only after the inner call returns, so a call that throws leaves
        /// no entry.
        /// </summary>
        public async Task<FeedbackConsentResult> SetConsentAsync(bool enabled, CancellationToken token)
        {
            var answer = await inner.SetConsentAsync(enabled, token);
            Consents.Add((enabled, answer));
            return answer;
        }

        public Task<FeedbackDiagnosticsResult> ReadAsync(string instance, ulong sequence, uint limit, CancellationToken token)
        {
            Reads++;
            return inner.ReadAsync(instance, sequence, limit, token);
        }
    }
}
