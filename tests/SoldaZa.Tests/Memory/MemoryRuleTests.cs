/*
 * Checks the memory rules with a manual clock driving the pressure policy, the candidate and
 * profile helpers as pure functions, and then the optimizer end to end. In that last test a
 * wrapper fakes high readings while trim requests reach a StandInConnection service over its pipe
 * client.
 */
using System.Diagnostics;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Memory;

namespace SoldaZa.Tests.Memory;

/// <summary>The memory rules: when pressure counts, what may be trimmed, and a trim the service refuses.</summary>
public sealed class MemoryRuleTests
{
    /// <summary>
    /// Timestamps are TimeSpan ticks starting at one day. Advance adds seconds and returns the new
    /// timestamp, so one call both moves and reads the clock.
    /// </summary>
    sealed class ManualClock : TimeProvider
    {
        long _now = TimeSpan.TicksPerDay;
        public override long TimestampFrequency => TimeSpan.TicksPerSecond;
        public override long GetTimestamp() => _now;
        public long Advance(double seconds) => _now += (long)(seconds * TimeSpan.TicksPerSecond);
    }

    /// <summary>
    /// Out of 100 bytes, Sample(95) leaves 5 available, so 95 percent is used. Commit percent is
    /// committed bytes against a limit of 100.
    /// </summary>
    static MemoryMeasurement Sample(ulong usedPercent, ulong commitPercent = 50, string source = "GetPerformanceInfo") => new()
    {
        TotalBytes = 100, AvailableBytes = 100 - usedPercent, CommitLimitBytes = 100, CommitTotalBytes = commitPercent, Source = source,
    };

    [Fact]
    public void Pressure_needs_two_samples_a_second_apart_to_turn_on_and_two_low_ones_to_turn_off()
    {
        var clock = new ManualClock();
        var policy = new MemoryPressurePolicy(clock);
        // Each call advances the clock first, so the argument is the gap since the previous
        // sample.
        void See(double seconds, ulong used, ulong commit = 50) => policy.Observe(Sample(used, commit), clock.Advance(seconds));

        // Samples at 1 s and 1.5 s are only half a second apart, so pressure stays off until the
        // third sample, one second later.
        See(1, 95); See(0.5, 95);
        Assert.False(policy.PhysicalPressure);
        See(1, 95);
        Assert.True(policy.PhysicalPressure);
        // 88 and one 80 do not clear pressure yet. Two more 80s do, while commit at 92 in both of
        // them turns commit pressure on by itself.
        See(1, 88); See(1, 80);
        Assert.True(policy.PhysicalPressure);
        See(1, 80, commit: 92); See(1, 80, commit: 92);
        Assert.Equal((false, true), (policy.PhysicalPressure, policy.CommitPressure));
    }

    [Fact]
    public void Pressure_streaks_break_on_a_gap_over_15_seconds_and_on_a_sample_from_another_source()
    {
        var clock = new ManualClock();
        var policy = new MemoryPressurePolicy(clock);
        policy.Observe(Sample(95), clock.Advance(1));
        // A 16 second gap exceeds 15 seconds, so this sample starts a new streak, which the next
        // sample one second later completes.
        policy.Observe(Sample(95), clock.Advance(16));
        Assert.False(policy.AnyPressure);
        policy.Observe(Sample(95), clock.Advance(1));
        Assert.True(policy.AnyPressure);
        // An equally high reading from another source resets the streak.
        policy.Observe(Sample(95, source: "gc-memory-info"), clock.Advance(1));
        Assert.False(policy.AnyPressure);
    }

    [Fact]
    public void Only_catalog_launchers_and_peripheral_suites_with_finite_readings_are_candidates()
    {
        // The readings are the same in each case but the verdicts differ: only the launcher
        // passes, while discord.exe, a protected target, and a null or NaN second argument all
        // fail.
        Assert.True(MemoryCandidatePolicy.Eligible("EpicGamesLauncher.exe", 0.2, 0, protectedTarget: false, excluded: false));
        Assert.False(MemoryCandidatePolicy.Eligible("discord.exe", 0.2, 0, false, false));
        Assert.False(MemoryCandidatePolicy.Eligible("lghub.exe", 0.2, 0, protectedTarget: true, excluded: false));
        Assert.False(MemoryCandidatePolicy.Eligible("lghub.exe", null, 0, false, false));
        Assert.False(MemoryCandidatePolicy.Eligible("lghub.exe", double.NaN, 0, false, false));
    }

    /// <summary>
    /// Only pid, parent pid and start time vary; the other row fields are fixed.
    /// </summary>
    static ProcessRow Row(uint pid, uint parent, long start) =>
        new(new ProcessInfo { Pid = pid, ParentPid = parent, StartTime = start, Name = "p.exe" }, 0, null, "", 0, false, null, null, null, []);

    [Fact]
    public void The_game_family_covers_ancestors_and_descendants_but_not_reused_pids()
    {
        // Start times decide which parent links count. Pid 5 started at 500, after its child 10,
        // so the upward walk stops at 10. Pid 50 started at 150, before the game at 200, so it is
        // not a descendant. Pid 60 is unrelated.
        ProcessRow[] rows =
        [
            Row(5, 0, 500),     // reused pid: started after its "child" 10
            Row(10, 5, 100),    // the launcher that started the game
            Row(20, 10, 200),   // the game
            Row(30, 20, 300), Row(40, 30, 400),
            Row(50, 20, 150),   // reused pid: started before the game
            Row(60, 1, 100),
        ];
        var game = new ProcessRef { Pid = 20, ProcessStartTime = 200 };

        Assert.Equal([10u, 20, 30, 40], MemoryCandidatePolicy.ProtectedFamily(rows, game).Order().ToArray());
        Assert.Empty(MemoryCandidatePolicy.ProtectedFamily(rows, null));
    }

    /// <summary>
    /// Type 26 at 3168 of 3200 and 1400 mV reads as enabled, and 2400 of 3200 at 1200 mV as
    /// disabled. A configured speed above rated reads as unknown, and type 0 is unknown whatever
    /// the other values.
    /// </summary>
    [Theory]
    [InlineData(26, 3168u, 3200u, 1400u, MemoryProfileState.EstimatedEnabled)]
    [InlineData(26, 2400u, 3200u, 1200u, MemoryProfileState.EstimatedDisabled)]
    [InlineData(26, 3600u, 3200u, 1200u, MemoryProfileState.Unknown)]
    [InlineData(0, 3200u, 3200u, 1350u, MemoryProfileState.Unknown)]
    public void The_memory_profile_is_estimated_from_voltage_and_speed(byte type, uint configured, uint rated, uint mv, MemoryProfileState expected) =>
        Assert.Equal(expected, MemoryProfileEstimator.Estimate(type, configured, rated, mv));

    /// <summary>Readings under pressure; the trim itself goes to the service stand-in.</summary>
    sealed class PressuredReadings(IWindowsMemoryOptimizer service) : IWindowsMemoryOptimizer
    {
        /// <summary>
        /// Reads always report 95 percent used, so pressure builds regardless of the machine. Trim
        /// and stop calls pass through to the wrapped client.
        /// </summary>
        public Task<MemoryOptimizationResult> ReadAsync(CancellationToken token) =>
            Task.FromResult(new MemoryOptimizationResult { Before = Sample(95) });
        public Task<MemoryOptimizationResult> OptimizeAsync(OptimizeMemoryRequest request, CancellationToken token) =>
            service.OptimizeAsync(request, token);
        public Task<MemoryOptimizationResult> StopAsync(ProcessRef owner, CancellationToken token) => service.StopAsync(owner, token);
    }

    [Fact]
    public async Task An_automatic_trim_under_pressure_is_refused_by_the_service_without_a_licence()
    {
        await using var standIn = await StandInConnection.StartAsync();
        using var self = Process.GetCurrentProcess();
        // The test process serves as the game and as every protected ref, with its start time as
        // UTC file time.
        var me = new ProcessRef { Pid = (uint)self.Id, ProcessStartTime = self.StartTime.ToUniversalTime().ToFileTimeUtc() };
        var entitlementAsked = 0;
        var clock = new ManualClock();
        // The entitlement callback counts its calls and hands over empty bytes.
        var optimizer = new MemoryOptimizer(
            new PressuredReadings(new WindowsMemoryOptimizer(standIn.Client, () => { entitlementAsked++; return ReadOnlyMemory<byte>.Empty; })),
            new UnavailableBrowserMemoryOptimizer(), clock);
        MemoryContext Context() => new(me, me, me, [me], clock.GetTimestamp(), () => true);

        // One reading is no streak, so the first automatic call stops at NO_PRESSURE without
        // asking for entitlement. Six seconds later the second reading completes the streak and
        // the request reaches the service.
        Assert.Equal("NO_PRESSURE", (await optimizer.OptimizeMemory(MemoryScope.Windows, MemoryTrigger.Automatic, Context(), default)).Reason);
        clock.Advance(6);
        var status = await optimizer.OptimizeMemory(MemoryScope.Windows, MemoryTrigger.Automatic, Context(), default);

        Assert.True(status.PhysicalPressure);
        // Entitlement is fetched exactly once, and the FeatureNotLicensed refusal leaves no
        // outcomes.
        Assert.Equal(1, entitlementAsked);
        Assert.Equal(ErrorCode.FeatureNotLicensed.ToString(), status.Windows!.ReasonCode);
        Assert.Empty(status.Windows.Outcomes);
    }
}
