/*
 * Tests for the smaller boost rules: how core lists are written, how the benchmark argument is
 * parsed, how a plan is cut down to one benchmark case, how per-game profiles are capped and
 * stored, when a cached CPU calibration can be reused, and when the GPU calibration report is
 * written. Every file-backed test works under a fresh temp path, so runs do not share state.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Tests.Boost;

public class BoostRuleTests
{
    /// <summary>
    /// Logical CPU i gets CPU set id 256+i and core i/2, the same numbering as the boost fixture.
    /// </summary>
    private static CpuLayout Layout(int logical) => CpuLayout.FromCores(Enumerable.Range(0, logical)
        .Select(i => new CpuCore((uint)(256 + i), (uint)i, (uint)(i / 2), 0, 0, 0)));

    [Fact]
    public void Core_lists_read_as_logical_ranges_with_unmapped_ids_last()
    {
        var layout = Layout(8);
        // The ids map to logical 6, 0, 2, 3, 4 and 7, and 9 is not in the layout. The output is
        // sorted by logical index, the run 2, 3, 4 collapses to an en-dash range while the pair 6,
        // 7 stays listed, and the unmapped id comes last with a '#' prefix.
        Assert.Equal("0, 2–4, 6, 7, #9", CoreListFormat.Describe([262, 256, 9, 258, 259, 260, 263], layout));
        Assert.Equal(string.Empty, CoreListFormat.Describe([], layout));
    }

    [Fact]
    public void Benchmark_argument_is_parsed_once_and_rejects_unknown_or_disabled_cases()
    {
        // When the argument is absent the result is null, meaning no benchmark is run.
        Assert.Null(BoostBenchmarkPolicy.Parse(["--other"]));
        // The argument may appear anywhere in the list; the value that follows it names the case.
        Assert.Equal(BoostBenchmarkCase.CpuPriority, BoostBenchmarkPolicy.Parse(["x", BoostBenchmarkPolicy.Argument, "C_CPU"]));
        // A missing value, a repeated argument, and the cases 'Z' and 'D' each throw
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => BoostBenchmarkPolicy.Parse([BoostBenchmarkPolicy.Argument]));
        Assert.Throws<ArgumentException>(() => BoostBenchmarkPolicy.Parse([BoostBenchmarkPolicy.Argument, "B", BoostBenchmarkPolicy.Argument, "B"]));
        Assert.Throws<ArgumentException>(() => BoostBenchmarkPolicy.Parse([BoostBenchmarkPolicy.Argument, "Z"]));
        Assert.Throws<ArgumentException>(() => BoostBenchmarkPolicy.Parse([BoostBenchmarkPolicy.Argument, "D"]));
    }

    [Fact]
    public void Benchmark_case_keeps_only_its_game_steps_and_leaves_side_apps()
    {
        var game = new BoostTarget(10, 100, "game.exe");
        var side = new BoostTarget(20, 200, "chat.exe");
        // The plan mixes a game CPU priority step, a game GPU priority step and a side-app step,
        // and its game target carries a GPU priority of High.
        var plan = new BoostPlan(
            [
                new BoostPlanStep(game, BoostStepKind.Priority, [], PriorityClass.High, BoostPlanReason.GamePriority),
                new BoostPlanStep(game, BoostStepKind.GpuPriority, [], PriorityClass.Normal, BoostPlanReason.GameGpuPriority) { GpuPriority = GpuPriority.High },
                new BoostPlanStep(side, BoostStepKind.EfficiencyOn, [], PriorityClass.Normal, BoostPlanReason.SideAppEfficiencyMode),
            ],
            [new BoostPlanTarget(game, SideAppCategory.Unknown, true, null, [], [], false, PriorityClass.High) { GpuPriority = GpuPriority.High }],
            [], BoostPlanEffect.None);

        var restricted = BoostBenchmarkPolicy.Restrict(plan, game, BoostBenchmarkCase.CpuPriority);

        // The CpuPriority case drops the game's GPU step, keeps the game's priority step, and
        // leaves the side-app step in place.
        Assert.Equal([BoostStepKind.Priority, BoostStepKind.EfficiencyOn], restricted.Steps.Select(s => s.Kind));
        // The GPU priority is also cleared on the game target, so nothing downstream reads it from
        // there either.
        Assert.Equal(GpuPriority.Unspecified, Assert.Single(restricted.Targets).GpuPriority);
        // With no game, or with the Idle case, the result is the shared Empty plan.
        Assert.Same(BoostPlan.Empty, BoostBenchmarkPolicy.Restrict(plan, null, BoostBenchmarkCase.CpuPriority));
        Assert.Same(BoostPlan.Empty, BoostBenchmarkPolicy.Restrict(plan, game, BoostBenchmarkCase.Idle));
    }

    [Fact]
    public void Profiles_find_a_game_by_name_and_path_and_drop_the_oldest_past_the_cap()
    {
        var profiles = new BoostProfiles();
        var start = new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // The loop inserts one more game than MaxGames, with rising timestamps; only the last
        // insert reports a drop, and the dropped game is the oldest one, g0.
        for (var i = 0; i <= BoostProfiles.MaxGames; i++)
        {
            var drops = profiles.Upsert(new BoostGameProfile($"g{i}.exe", $"/games/g{i}.exe", [], start.AddMinutes(i)));
            Assert.Equal(i == BoostProfiles.MaxGames ? ["g0.exe"] : [], drops.Select(d => d.GameName));
        }
        Assert.Null(profiles.FindGame("g0.exe", "/games/g0.exe"));
        // Both name and path are compared without regard to case, but the path must still match,
        // and an empty path never matches.
        Assert.NotNull(profiles.FindGame("G1.EXE", "/GAMES/g1.exe"));
        Assert.Null(profiles.FindGame("g1.exe", "/other/g1.exe"));
        Assert.Null(profiles.FindGame("g1.exe", ""));
    }

    [Fact]
    public void Profile_store_keeps_profiles_and_reads_a_damaged_file_as_none()
    {
        // A new GUID directory keeps this file apart from other runs; the store is relied on to
        // create that directory when it saves.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "boost-profiles.json");
        var store = new BoostProfileStore(path);
        var profiles = new BoostProfiles();
        profiles.Upsert(new BoostGameProfile("game.exe", "/games/game.exe",
            [new BoostProfileTarget("chat.exe", "/apps/chat.exe", SideAppCategory.VoiceChat, true, false, DateTime.UnixEpoch)], DateTime.UnixEpoch));

        store.Save(profiles);
        var target = Assert.Single(store.Load().FindGame("game.exe", "/games/game.exe")!.Targets);
        // After the save and load round trip, the target still matches, again ignoring the case of
        // the name.
        Assert.True(target.Matches("CHAT.exe", "/apps/chat.exe"));
        // A file that is not valid JSON loads as an empty profile set rather than throwing.
        File.WriteAllText(path, "{ not json");
        Assert.Empty(store.Load().Games);
        // Surrounding whitespace and quotes are stripped, so this input normalises to an empty
        // path.
        Assert.Equal(string.Empty, BoostProfileStore.NormalizePath("  \"\"  "));
    }

    [Fact]
    public void Cpu_calibration_is_reused_only_on_the_same_topology()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "cpu-profile.json");
        var store = new CpuProfileStore(path);
        var calibration = new CpuCalibration([new CoreFrequencyReading(0, 1, 5200)], [new LlcCacheSize(0, 0, 1 << 20)]);

        // The calibration is saved together with the 8-CPU topology, which later loads are checked
        // against.
        store.Save(Layout(8), calibration);

        var loaded = store.Load(Layout(8));
        Assert.Equal(5200, Assert.Single(loaded!.Frequencies).AchievedMhz);
        Assert.Equal(1UL << 20, Assert.Single(loaded.CacheSizes).SizeBytes);
        // A different topology gets null instead of the stale readings, and so does a damaged
        // file.
        Assert.Null(store.Load(Layout(4)));
        File.WriteAllText(path, "garbage");
        Assert.Null(store.Load(Layout(8)));
    }

    [Fact]
    public async Task Gpu_calibration_report_is_written_once_per_result_and_not_while_running()
    {
        var directory = Directory.CreateTempSubdirectory().FullName;
        var writer = new GpuCalibrationReportWriter(directory);
        var stopped = new GpuCalibrationState { Phase = GpuCalibrationPhase.Stopped, Reason = "CANCELLED" };

        // A calibration still warming up writes nothing and reports Unchanged.
        Assert.Equal(GpuCalibrationReportWriteResult.Unchanged,
            await writer.UpdateAsync(new GpuCalibrationState { Phase = GpuCalibrationPhase.Warmup }, CancellationToken.None));
        Assert.False(File.Exists(writer.FilePath));
        // The first Stopped state is written; a clone with equal contents counts as Unchanged, so
        // a rewrite depends on the content, not on the object instance.
        Assert.Equal(GpuCalibrationReportWriteResult.Written, await writer.UpdateAsync(stopped, CancellationToken.None));
        Assert.Equal(GpuCalibrationReportWriteResult.Unchanged, await writer.UpdateAsync(stopped.Clone(), CancellationToken.None));
        var report = File.ReadAllText(writer.FilePath);
        // The report is expected to hold the stop reason and a line saying the calibration is not
        // ready for BOOST.
        Assert.Contains("Neden: CANCELLED", report);
        Assert.Contains("BOOST ile kullanıma hazır: Hayır", report);
    }
}
