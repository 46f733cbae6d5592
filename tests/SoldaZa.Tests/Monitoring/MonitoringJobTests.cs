/*
 * Drives the Monitoring view model through its commands against a real pipe gateway to a per-test
 * StandInConnection. A recording host captures status keys, upgrade requests and the saved line
 * capacity. Fake speed-test and chat handlers fix what a measurement and a streamed answer return.
 * The hidden detection test feeds its coordinator, on a 5 ms period, straight into the view
 * model's bind method.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Json;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Tests.Monitoring;

/// <summary>Monitoring and the speed test: the Monitoring page's view model over the pipe gateway and the service stand-in.</summary>
public sealed class MonitoringJobTests : IAsyncLifetime
{
    /// <summary>
    /// Realtime access starts granted; the upgrade test turns it off before building the view
    /// model.
    /// </summary>
    private readonly TestHost _host = new() { CanUseRealtimeBoost = true };
    private StandInConnection _service = null!;
    private SoldaZaPipeClient _client = null!;

    /// <summary>
    /// xUnit runs this on a fresh instance before each test, so every test gets its own service and
    /// client.
    /// </summary>
    public async Task InitializeAsync()
    {
        _service = await StandInConnection.StartAsync();
        _client = _service.Client;
    }

    public Task DisposeAsync() => _service.DisposeAsync().AsTask();

    /// <summary>
    /// The host is passed twice, as monitor host and as chat host. The speed and chat clients are
    /// optional.
    /// </summary>
    private MonitorViewModel Monitor(IAiChatClient? ai = null, ISpeedTestClient? speed = null) =>
        new(new PipeMonitorGateway(_client, TimeSpan.FromSeconds(10)), _host, speed, ai, _host);

    /// <summary>
    /// The running test process serves as a real game target, with its start time as UTC file time.
    /// </summary>
    private static (uint Pid, long Start, string Name) Self()
    {
        using var self = Process.GetCurrentProcess();
        return ((uint)self.Id, self.StartTime.ToUniversalTime().ToFileTimeUtc(), self.ProcessName);
    }

    [Fact]
    public async Task Recording_on_lists_a_session_whose_samples_bound_game_and_retrospective_come_back()
    {
        var monitor = Monitor();
        var (pid, start, name) = Self();

        // The commands run in page order: enable recording, load samples, bind the test process as
        // the game, then analyze. The asserts expect the single session selected, the last sample
        // selected and at least two samples in the report.
        await monitor.ToggleEnabledCommand.ExecuteAsync(null);
        await monitor.LoadSamplesCommand.ExecuteAsync(null);
        await monitor.ChooseGameCommand.ExecuteAsync(new MonitorGamePickerRow(pid, start, name, ""));
        await monitor.AnalyzeCommand.ExecuteAsync(null);

        Assert.True(monitor.IsEnabled);
        Assert.Equal(monitor.Sessions.Single(), monitor.SelectedSession);
        Assert.Same(monitor.Samples[^1], monitor.SelectedSample);
        Assert.Equal((pid, start, name), (monitor.GameBinding!.Target.Pid, monitor.GameBinding.Target.StartTime, monitor.GameBinding.Target.Name));
        Assert.True(monitor.Report!.SampleCount >= 2);
        Assert.Equal(name, monitor.ReportGameName);
        Assert.Contains("Status.MonitorEnabled", _host.Statuses);
    }

    [Fact]
    public async Task Without_realtime_access_recording_stays_off_and_the_upgrade_is_offered()
    {
        _host.CanUseRealtimeBoost = false;
        var monitor = Monitor();

        // Both the toggle and the boost-driven enable are refused, yet the host records only one
        // upgrade request. A refresh past the retention guard still shows state without recording.
        await monitor.ToggleEnabledCommand.ExecuteAsync(null);
        var boostLeg = await monitor.SetEnabledForBoostAsync(true, CancellationToken.None);
        await monitor.RefreshAsync(CancellationToken.None, bypassRetentionGuard: true);

        Assert.False(boostLeg);
        Assert.False(monitor.IsEnabled);
        Assert.True(monitor.HasState);
        Assert.Equal(1, _host.UpgradeRequests);
    }

    [Fact]
    public async Task A_hidden_full_screen_game_under_a_library_path_is_bound_after_three_looks()
    {
        var monitor = Monitor();
        var (pid, start, name) = Self();
        var looks = 0;
        // Every look reports the test process as full screen under a steamapps folder. A passing
        // check hands it to the view model's bind method.
        await using var detection = new HiddenGameDetectionCoordinator(
            _ => { looks++; return Task.FromResult<GameObservation?>(new(pid, start, name, @"D:\Games\steamapps\common\x\x.exe", true, 40, 0)); },
            monitor.BindDiscoveredGameAsync,
            TimeSpan.FromMilliseconds(5));

        detection.SetEnabled(true);
        // Polls for up to about five seconds (500 waits of 10 ms) until a binding attempt is
        // reported. Three looks are expected before binding.
        for (var wait = 0; wait < 500 && detection.LastResult != HiddenGameDetectionResult.BindingAttempted; wait++)
        {
            await Task.Delay(10);
        }

        Assert.Equal(HiddenGameDetectionResult.BindingAttempted, detection.LastResult);
        Assert.Equal(3, looks);
        Assert.Equal(pid, monitor.GameBinding?.Target.Pid);
    }

    [Fact]
    public void A_side_app_seen_for_the_sustain_count_shows_as_a_neighbour_with_its_reason()
    {
        var monitor = Monitor();
        var tracker = new NeighborTracker();
        // Two ticks match the policy's NeighborSustainSamples of 2. Discord at 25 exceeds the CPU
        // rival figure of 10, while the observation flagged as the game is never listed.
        for (var tick = 0; tick < 2; tick++)
        {
            tracker.BeginTick(cpuRivalPercent: 10, memoryRivalBytes: null, MonitoringRuleTests.Policy);
            tracker.Observe(new NeighborObservation(7, 70, "Discord.exe", 25, null, null), isTheGame: false);
            tracker.Observe(new NeighborObservation(8, 80, "game.exe", 90, null, null), isTheGame: true);
            tracker.EndTick();
        }

        monitor.ApplyNeighbors(tracker.Snapshot);

        var row = Assert.Single(monitor.Neighbors);
        Assert.Equal(("Discord.exe", SideAppCategory.VoiceChat, true), (row.Name, row.Category, row.CpuRival));
    }

    [Fact]
    public async Task The_session_summary_goes_to_the_chat_service_and_the_streamed_answer_carries_the_conversation_on()
    {
        var handler = new ChatHandler();
        using var ai = new AiChatClient(handler, new Uri("http://chat.test/v1/"));
        var monitor = Monitor(ai);
        await monitor.ToggleEnabledCommand.ExecuteAsync(null);
        await monitor.AnalyzeCommand.ExecuteAsync(null);

        // Interpret sends the system instruction and the session summary. Ask resends them with
        // the streamed reply and the new question, so from index 2 the second request's messages
        // are that reply and the question.
        await monitor.InterpretCommand.ExecuteAsync(null);
        monitor.AiQuestion = "Neden?";
        await monitor.AskCommand.ExecuteAsync(null);

        // The base address ends in a slash, so chat/completions lands under v1. The bearer key
        // comes from the host's ApiKey.
        Assert.Equal("http://chat.test/v1/chat/completions", handler.Requests[0].Uri);
        Assert.Equal("Bearer key-1", handler.Requests[0].Authorization);
        Assert.Equal(AiSessionSummary.SystemInstruction, handler.Requests[0].Contents[0]);
        Assert.StartsWith("SoldaZa oturum özeti", handler.Requests[0].Contents[1]);
        Assert.Equal(["Merhaba dünya", "Neden?"], handler.Requests[1].Contents[2..]);
        Assert.Equal(["User", "Assistant", "User", "Assistant"], monitor.AiConversation.Select(row => row.Kind.ToString()));
        Assert.Equal("Merhaba dünya", monitor.AiConversation[1].Text);
    }

    [Fact]
    public async Task A_measured_line_is_saved_as_the_capacity_and_a_failed_one_keeps_the_old()
    {
        // The second run returns null, which must leave the first saved capacity in place and
        // report MeasureFailed.
        var speed = new FixedSpeedTest(new SpeedTestResult(120, 20, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
        var monitor = Monitor(speed: speed);

        await monitor.MeasureLineCommand.ExecuteAsync(null);
        speed.Result = null;
        await monitor.MeasureLineCommand.ExecuteAsync(null);

        // Only the successful run was saved, and the view model holds that same instance. The
        // running flag is cleared after the failure.
        Assert.Equal((120, 20), (_host.Saved!.DownloadMbps, _host.Saved.UploadMbps));
        Assert.Same(_host.Saved, monitor.Capacity);
        Assert.Contains("Monitor.Line.MeasureFailed", _host.Statuses);
        Assert.False(monitor.IsSpeedTestRunning);
    }

    private sealed class TestHost : IMonitorHost, IAiChatHost
    {
        public bool CanUseRealtimeBoost { get; set; }
        public List<string> Statuses { get; } = [];
        public int UpgradeRequests { get; private set; }
        public LineCapacity? Saved { get; private set; }
        public string ApiKey => "key-1";
        public string Model => "test/model";
        /// <summary>
        /// BeginBusy returns any disposable, statuses record only the key, errors record key and
        /// detail, and the loaded capacity is null.
        /// </summary>
        public IDisposable BeginBusy() => new MemoryStream();
        public void SetStatus(string key, params object[] args) => Statuses.Add(key);
        public void SetStatusError(string key, ErrorCode code, string detail) => Statuses.Add(key + ":" + detail);
        public void AppendActionLog(string target, string actionKey, string detail) { }
        public LineCapacity LoadLineCapacity() => null!;
        public void SaveLineCapacity(LineCapacity capacity) => Saved = capacity;
        public void RequestRealtimeBoostUpgrade() => UpgradeRequests++;
    }

    /// <summary>
    /// Result is settable, so a test can switch from a measurement to a failed run between calls.
    /// </summary>
    private sealed class FixedSpeedTest(SpeedTestResult? result) : ISpeedTestClient
    {
        public SpeedTestResult? Result { get; set; } = result;

        public Task<SpeedTestResult?> RunAsync(IProgress<SpeedTestProgress>? progress, CancellationToken cancellationToken) =>
            Task.FromResult(Result);
    }

    /// <summary>An OpenAI-compatible completions endpoint that streams two deltas.</summary>
    private sealed class ChatHandler : HttpMessageHandler
    {
        public List<(string Uri, string? Authorization, string[] Contents)> Requests { get; } = [];

        /// <summary>
        /// Records the URL, the authorization header and every message content from the JSON body,
        /// then answers with a server-sent event stream.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            using var body = JsonDocument.Parse(await request.Content!.ReadAsStringAsync(cancellationToken));
            Requests.Add((request.RequestUri!.ToString(), request.Headers.Authorization?.ToString(),
                body.RootElement.GetProperty("messages").EnumerateArray().Select(m => m.GetProperty("content").GetString()!).ToArray()));
            // Two data events carry the deltas Merhaba and dünya. The keep-alive comment line has
            // to be skipped, and data [DONE] ends the stream.
            const string stream = "data: {\"choices\":[{\"delta\":{\"content\":\"Merhaba\"}}]}\n\n"
                + ": keep-alive\n\ndata: {\"choices\":[{\"delta\":{\"content\":\" dünya\"}}]}\n\ndata: [DONE]\n\n";
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(stream, Encoding.UTF8, "text/event-stream") };
        }
    }
}
