/*
 * Checks the pure rules behind monitoring, each through small hand-built inputs: game detection by
 * repeated looks, where the hidden detection coordinator stops, the advisor and line capacity,
 * speed-test arithmetic, the session retrospective and its recommendations, and the chat client
 * with history trimming. The analysis parameters here are shared with the job tests.
 */
using System.Net;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Tests.Feedback;

namespace SoldaZa.Tests.Monitoring;

/// <summary>The rules the monitoring jobs rest on: detection, advice, retrospective, recommendations, speed-test math, chat.</summary>
public class MonitoringRuleTests
{
    /// <summary>
    /// Neighbours need 2 sustained samples, memory pressure counts at 90 percent for 2 samples, and
    /// the downloader floor is 10 &lt;&lt; 20, which is 10 MiB.
    /// </summary>
    internal static SessionAnalysisParameters Policy { get; } = new(
        CpuRivalPermilleCore: 500, MemoryRivalPermille: 50, GpuRivalPercent: 10, NeighborSustainSamples: 2,
        MaxTargetsPerRule: 2, StutterPeakSingleCorePercent: 80, DownloaderNetBytesFloor: 10 << 20,
        PressurePercent: 90, PressureSustainSamples: 2);

    private static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    [Fact]
    public void Detection_needs_three_looks_of_one_process_run_and_a_full_screen_browser_never_qualifies()
    {
        var detector = new GameDetector();
        var browser = new GameObservation(5, 50, "chrome.exe", @"C:\Apps\chrome.exe", true, 50, 0);
        var game = new GameObservation(9, 90, "x.exe", @"D:\steamapps\common\x\x.exe", true, 0, 0);
        // Same pid and name but another start time, so it counts as a different process run.
        var reused = game with { StartTime = 91 };

        // Three full-screen browser looks never admit. The game's single look is cut short by the
        // reused run, whose third look admits on the seventh call.
        var admitted = new[] { browser, browser, browser, game, reused, reused, reused }.Select(detector.Observe).ToArray();
        // Once a selection exists, a later known game is not admitted and the selection stays at
        // start time 91. A fresh detector admits a known game on its first look, but a browser
        // marked as known still fails.
        var laterKnownGame = detector.Observe(new GameObservation(1, 10, "y.exe", "", null, null, null, IsKnownGame: true));

        Assert.Equal([false, false, false, false, false, false, true], admitted);
        Assert.False(laterKnownGame);
        Assert.Equal(new SelectedGame(9, 91, "x.exe"), detector.Selection);
        Assert.True(new GameDetector().Observe(new GameObservation(1, 10, "y.exe", "", null, null, null, IsKnownGame: true)));
        Assert.False(new GameDetector().Observe(browser with { IsKnownGame = true }));
    }

    [Theory]
    [InlineData(@"C:\Apps\x.exe", 90L, HiddenGameDetectionResult.Rejected)]
    [InlineData(@"D:\Games\x.exe", 91L, HiddenGameDetectionResult.IdentityChanged)]
    public async Task Hidden_detection_rejects_a_path_outside_the_libraries_and_stops_when_the_process_changes(
        string path, long secondStart, HiddenGameDetectionResult expected)
    {
        var looks = 0;
        var bound = false;
        // The first look reports start 90 and later looks the theory's start. The bind callback
        // only sets a flag that must stay false.
        await using var detection = new HiddenGameDetectionCoordinator(
            _ => Task.FromResult<GameObservation?>(new(9, looks++ == 0 ? 90 : secondStart, "x.exe", path, false, null, null)),
            (_, _) => { bound = true; return Task.CompletedTask; },
            TimeSpan.FromMilliseconds(1));

        detection.SetEnabled(true);
        for (var wait = 0; wait < 500 && detection.LastResult is HiddenGameDetectionResult.Signaled; wait++)
        {
            await Task.Delay(10);
        }

        Assert.Equal(expected, detection.LastResult);
        Assert.False(bound);
    }

    [Fact]
    public void Advice_shows_after_two_ticks_and_judges_the_line_only_with_a_fresh_capacity_and_no_speed_test()
    {
        var capacity = new LineCapacity(100, 10, Now);
        // The inputs carry a power-cap GPU flag and a capacity measured just now. The asserts
        // expect CPU, GPU power cap, memory and download advisories.
        var inputs = new AdvisorInputs(true, GpuThrottleFlags.PowerCap | GpuThrottleFlags.Unspecified, 95, 50, false, 80, 1, capacity, Now, false);
        var tracker = new PerformanceAdvisorTracker();

        // The first tick shows nothing. The second lists four codes in order, with the power cap
        // at Info severity.
        Assert.False(tracker.Observe(inputs));
        Assert.True(tracker.Observe(inputs));
        Assert.Equal(
            [AdvisoryCode.CpuPerformanceLimited, AdvisoryCode.GpuPowerCap, AdvisoryCode.MemoryPressure, AdvisoryCode.NetworkDownloadNearCapacity],
            tracker.Advisories.Select(advisory => advisory.Code));
        Assert.Equal(AdvisorySeverity.Info, tracker.Advisories[1].Severity);
        // The download advisory is dropped while a speed test runs and when the capacity is 31
        // days old.
        Assert.DoesNotContain(AdvisoryCode.NetworkDownloadNearCapacity, PerformanceAdvisor.Evaluate(inputs with { SpeedTestRunning = true }));
        Assert.DoesNotContain(AdvisoryCode.NetworkDownloadNearCapacity,
            PerformanceAdvisor.Evaluate(inputs with { Capacity = capacity with { MeasuredAtUnixMs = Now - 31L * 86_400_000 } }));
    }

    [Fact]
    public void Line_capacity_is_usable_for_thirty_days_and_restores_only_positive_finite_values()
    {
        // 1.5 Mbps down at 1,000 ms: 1.5 × 1,000,000 gives 1,500,000 bits per second.
        var capacity = new LineCapacity(1.5, 5, 1_000);

        Assert.Equal(1_500_000UL, capacity.DownloadBitsPerSecond);
        // Usable through exactly 30 days after measurement, but not one millisecond later, not
        // before the measurement, and not with a NaN rate. Zero download or missing settings
        // restore to null.
        Assert.True(capacity.IsUsable(1_000 + 30L * 86_400_000));
        Assert.False(capacity.IsUsable(1_001 + 30L * 86_400_000));
        Assert.False(capacity.IsUsable(999));
        Assert.False((capacity with { UploadMbps = double.NaN }).IsUsable(1_000));
        Assert.Equal(capacity, LineCapacity.FromSettings(capacity.ToSettings()));
        Assert.Null(LineCapacity.FromSettings(new LineCapacitySettings { DownloadMbps = 0, UploadMbps = 5, MeasuredAtUnixMs = 1 }));
        Assert.Null(LineCapacity.FromSettings(null));
    }

    [Fact]
    public void Speed_test_rate_takes_the_better_of_average_and_final_window_and_the_ladder_steps_down_only_for_its_own_size()
    {
        // 10,000,000 bytes over 2 s is 40 Mbps, and the 5,000,000-byte final window over 0.5 s is
        // 80 Mbps, so 80 wins. A zero window falls back to 40, a zero total time uses the window's
        // 80, and all zeros give null.
        Assert.Equal(80d, SpeedTestMath.RateFromWindow(10_000_000, 2, 5_000_000, 0.5));
        Assert.Equal(40d, SpeedTestMath.RateFromWindow(10_000_000, 2, 0, 0.5));
        Assert.Equal(80d, SpeedTestMath.RateFromWindow(10_000_000, 0, 5_000_000, 0.5));
        Assert.Null(SpeedTestMath.RateFromWindow(0, 0, 0, 0));

        // From 25,000,000 the ladder moves to 90,000,000. Advancing with 90,000,000 and then
        // 25,000,000 still succeeds, but 10,000,000 fails and leaves the ladder exhausted.
        var ladder = new SpeedTestSizeLadder(SpeedTestSizeLadder.DownloadSizes);
        Assert.True(ladder.Advance(25_000_000));
        Assert.Equal(90_000_000, ladder.Current);
        Assert.True(ladder.Advance(90_000_000));
        Assert.True(ladder.Advance(25_000_000));
        Assert.False(ladder.Advance(10_000_000));
        Assert.True(ladder.IsExhausted);
    }

    [Fact]
    public void Retrospective_episodes_follow_the_engine_sets_or_the_sustained_recompute_and_series_use_nearest_rank()
    {
        var engine = new SessionRetrospective(4);
        var recompute = new SessionRetrospective(4);
        // Free GB out of 16, one sample per second: 1 GB free is 93.75 percent used, above the 90
        // percent threshold, for the samples at 2,000 to 4,000 ms.
        ulong[] availableGb = [15, 1, 1, 1, 14];
        for (var index = 0; index < availableGb.Length; index++)
        {
            var sample = Sample(1_000 * (index + 1), availableGb[index]);
            recompute.Observe(sample, Policy);
            // The engine sets are filled only after the recompute has seen the sample. Pressure is
            // active only at 2,000 and 3,000.
            sample.System.AdvisoriesEvaluated.Add(MonitorAdvisoryCode.MemoryPressure);
            if (index is 1 or 2) sample.System.AdvisoriesActive.Add(MonitorAdvisoryCode.MemoryPressure);
            engine.Observe(sample);
        }

        var fromEngine = engine.Build();
        var recomputed = recompute.Build();

        // The engine episode spans its active samples, 2,000 to 3,000. The recompute needs two
        // sustained samples, so its episode opens at 3,000 and ends at 4,000, and coverage counts
        // 5 evaluated samples and 2 active.
        Assert.Equal(new AdvisoryEpisodeReport(AdvisoryCode.MemoryPressure, 2_000, 3_000, 2), Assert.Single(fromEngine.Episodes));
        Assert.Equal(new AdvisoryEpisodeReport(AdvisoryCode.MemoryPressure, 3_000, 4_000, 2), Assert.Single(recomputed.Episodes));
        Assert.Contains(new AdvisoryCoverage(AdvisoryCode.MemoryPressure, 5, 2), recomputed.Coverage);
        // Used percent runs 6.25, 93.75, 93.75, 93.75, 12.5, so the nearest-rank median and the
        // max are both 93.75. Receive bytes are 4,000, the rise from 1,000 to 5,000. One second of
        // CPU per 1,000 ms, over the 4 given to the constructor, gives 25 percent.
        Assert.Equal((93.75, 93.75, 5), (fromEngine.Memory.Median, fromEngine.Memory.Max, fromEngine.Memory.SampleCount));
        Assert.True(fromEngine.NicMeasured);
        Assert.Equal(4_000UL, fromEngine.NicRecvBytes);
        Assert.Equal(25, Assert.Single(fromEngine.Processes).AverageCpuPercent);
        Assert.Same(SessionRetrospectiveReport.Empty, new SessionRetrospective(4).Build());
    }

    [Fact]
    public void Recommendations_never_target_the_game_and_need_a_policy_and_memory_pressure_for_a_memory_hog()
    {
        ProcessRetrospective Row(string name, double cpu, ulong privateBytes, ulong net) =>
            new(name, 1, 1, 5, cpu, cpu, 0, privateBytes, 1, net, 0);
        // There is one memory pressure episode. x.exe is the game, chrome.exe holds 2 GiB of 16,
        // Discord.exe uses 30 CPU, steam.exe moved 50 MiB against the 10 MiB floor, and lsass.exe
        // uses 60 CPU.
        var report = SessionRetrospectiveReport.Empty with
        {
            SampleCount = 5,
            MemoryTotalBytes = 16UL << 30,
            Episodes = [new AdvisoryEpisodeReport(AdvisoryCode.MemoryPressure, 1, 2, 2)],
            Processes = [Row("x.exe", 90, 4UL << 30, 0), Row("Discord.exe", 30, 0, 0), Row("chrome.exe", 1, 2UL << 30, 0),
                Row("steam.exe", 1, 0, 50 << 20), Row("lsass.exe", 60, 0, 0)],
        };
        var inputs = new SessionRecommendationInputs(report, "x.exe", 4, BoostPlanAvailable: true) { Policy = Policy };

        var all = SessionRecommendationEngine.Evaluate(inputs);

        // Neither lsass.exe nor the game appears as a close target. With BoostPlanAvailable set,
        // the boost plan item targets the game.
        Assert.Equal(
            [(SessionRecommendationCode.CloseMemoryHog, "chrome.exe"), (SessionRecommendationCode.SustainedCpuRival, "Discord.exe"),
                (SessionRecommendationCode.PauseDownloader, "steam.exe"), (SessionRecommendationCode.EnableBoostPlan, "x.exe")],
            all.Select(item => (item.Code, item.TargetName)));
        // Without a pressure episode the memory hog drops out, and with no policy nothing is
        // recommended.
        Assert.DoesNotContain(SessionRecommendationEngine.Evaluate(inputs with { Report = report with { Episodes = [] } }),
            item => item.Code == SessionRecommendationCode.CloseMemoryHog);
        Assert.Empty(SessionRecommendationEngine.Evaluate(inputs with { Policy = null }));
    }

    [Fact]
    public async Task The_chat_client_returns_the_error_body_message_and_sends_nothing_without_a_key()
    {
        var handler = new ScriptedHandler((_, _) => ScriptedHandler.Json(HttpStatusCode.TooManyRequests, "{\"error\":{\"message\":\"Rate limited\"}}"));
        using var client = new AiChatClient(handler, new Uri("http://chat.test/v1/"));
        var request = new AiChatRequest("m", [new AiChatMessage(AiChatRoles.User, "hi")]);

        // The error message from a 429 body becomes the failure text. A whitespace key returns
        // null before sending, so the handler sees only one request.
        var limited = await client.CompleteAsync(request, "k", null, CancellationToken.None);
        var keyless = await client.CompleteAsync(request, " ", null, CancellationToken.None);

        Assert.Equal(AiChatReply.Failure("Rate limited"), limited);
        Assert.Null(keyless);
        Assert.Single(handler.Requests);
    }

    [Fact]
    public void Chat_history_keeps_the_system_turn_and_drops_the_oldest_turns_past_either_cap()
    {
        var transcript = new List<AiChatMessage> { new(AiChatRoles.System, "s") };
        transcript.AddRange(Enumerable.Range(0, 30).Select(index => new AiChatMessage(AiChatRoles.User, index.ToString())));
        // A system turn plus 30 user turns trims to 25, keeping the system turn and dropping users
        // 0 to 5. A single 40,000-character turn is kept on its own.
        AiChatHistoryPolicy.Trim(transcript);
        var oversized = new List<AiChatMessage> { new(AiChatRoles.User, new string('a', 40_000)) };
        AiChatHistoryPolicy.Trim(oversized);

        Assert.Equal(25, transcript.Count);
        Assert.Equal(("s", "6"), (transcript[0].Content, transcript[1].Content));
        Assert.Single(oversized);
    }

    /// <summary>
    /// 16 GiB total with free memory given in GB, and a receive counter equal to the sample time.
    /// One process uses 10,000,000 × 100 ns, one second of CPU, per sample.
    /// </summary>
    private static MonitorSample Sample(long at, ulong availableGb) => new()
    {
        System = new MonitorSystemSample
        {
            AtUnixMs = at, ElapsedMs = 1_000, MemoryTotalBytes = 16UL << 30, MemoryAvailableBytes = availableGb << 30,
            NetInterfaceCount = 1, NetRecvBytes = (ulong)at, NetSendBytes = 0,
        },
        Processes = { new MonitorProcessSample { Pid = 3, StartTime = 30, Name = "x.exe", CpuTimeDelta100Ns = 10_000_000 } },
    };
}
