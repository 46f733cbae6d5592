using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Licensing;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Incremental reducer behind the session retrospective: every fleet sample is folded into advisory episodes,
/// series aggregates and per-process peaks. Series values are kept per evaluated sample so the report can
/// compute its percentiles.
/// </summary>
/// <remarks>
/// An episode is a maximal run of samples on which the ENGINE advertised the advisory active. When the engine
/// sent no evaluated set, the episodes are recomputed with the shared evaluators (`MonitorMath.*` + the live
/// `SessionAnalysisParameters.PressurePercent`). The recomputation counts a run of evaluated-and-over samples;
/// any under-cut sample resets the run, an unevaluable sample resets it too, and a sample is active once the
/// run reaches the policy's sustain count (two samples without a policy).
/// </remarks>
public sealed class SessionRetrospective
{
    /// <summary>
    /// The order of this table sets the order of EpisodeCodes, of the legs and so of the coverage
    /// rows in the report.
    /// </summary>
    private static readonly (AdvisoryCode Code, MonitorAdvisoryCode WireCode)[] LegDefinitions =
    [
        (AdvisoryCode.CpuPerformanceLimited, MonitorAdvisoryCode.CpuPerformanceLimited),
        (AdvisoryCode.MemoryPressure, MonitorAdvisoryCode.MemoryPressure),
        (AdvisoryCode.CommitNearLimit, MonitorAdvisoryCode.CommitNearLimit),
    ];

    /// <summary>
    /// Exposes the advisory codes that can produce episodes, in table order.
    /// </summary>
    public static IReadOnlyList<AdvisoryCode> EpisodeCodes { get; } =
        [.. LegDefinitions.Select(definition => definition.Code)];

    private readonly int _processorCount;
    private readonly LegState[] _legs;
    /// <summary>
    /// Keyed on pid plus start time, so a pid reused by a new process during the session gets its
    /// own row instead of merging with the old one.
    /// </summary>
    private readonly Dictionary<(uint Pid, long StartTime), ProcessAccumulator> _processes = [];

    // The series feed the session percentiles only; they grow with the evaluated samples of the session.
    private readonly List<double> _cpuPercents = [];
    private readonly List<double> _memoryPercents = [];
    private readonly List<double> _commitPercents = [];
    private readonly List<double> _packageCelsius = [];

    private readonly List<MonitorThrottleReason> _throttleReasons = [];

    private int _thermalTjMaxCelsius;
    private int _thermalSamples;
    private long _throttledMs;

    private int _sampleCount;
    private long _firstUnixMs;
    private long _lastUnixMs;
    private long _totalElapsedMs;
    private ulong _memoryTotalBytes;

    // The GLOBAL NIC byte total: the sum of the host counter deltas between consecutive samples, never a
    // per-process sum.
    private long? _previousIdle100Ns;
    private ulong? _previousNicRecv;
    private ulong? _previousNicSend;
    private ulong _nicRecvBytes;
    private ulong _nicSendBytes;
    private bool _nicMeasured;

    /// <summary>Logical CPU count the process CPU% denominator uses.</summary>
    public SessionRetrospective(int processorCount)
    {
        _processorCount = processorCount;
        _legs = LegDefinitions.Select(definition => new LegState(definition.Code, definition.WireCode)).ToArray();
    }

    /// <summary>
    /// Folds one fleet sample into the session bounds. A sample without system data is ignored; a sample whose
    /// ElapsedMs is zero or negative adds no process CPU time.
    /// </summary>
    /// <param name="policy">
    /// Live cut-lines for the recompute fallback. When the engine sent its evaluated set, the server's own
    /// evaluated/active sets win and this is unused.
    /// </param>
    public void Observe(MonitorSample sample, SessionAnalysisParameters? policy = null)
    {
        var system = sample.System;
        if (system is null)
        {
            return;
        }

        // Only samples that carry system data count. The sample count, first and last times and
        // elapsed total all skip the rest.
        _sampleCount++;
        if (_sampleCount == 1)
        {
            _firstUnixMs = system.AtUnixMs;
        }

        _lastUnixMs = system.AtUnixMs;
        // A zero or negative ElapsedMs adds nothing, so the session total can only grow.
        _totalElapsedMs += Math.Max(system.ElapsedMs, 0);
        // Keeps the largest total memory reported during the session.
        _memoryTotalBytes = Math.Max(_memoryTotalBytes, system.MemoryTotalBytes);

        ObserveSystemSeries(system);
        ObserveThermal(system);
        ObserveAdvisories(system, policy);
        ObserveNic(system);

        foreach (var row in sample.Processes)
        {
            // The raw ElapsedMs is passed through. The accumulator itself ignores CPU time for a
            // non-positive value.
            ObserveProcess(row, system.ElapsedMs);
        }
    }

    /// <summary>
    /// Closes the open episodes and builds the report. An empty session yields the empty report.
    /// </summary>
    public SessionRetrospectiveReport Build()
    {
        if (_sampleCount == 0)
        {
            return SessionRetrospectiveReport.Empty;
        }

        List<AdvisoryEpisodeReport> episodes = [];
        List<AdvisoryCoverage> coverage = [];
        foreach (var leg in _legs)
        {
            // Closing here makes Build report a still-open episode. Closing also clears it, so a
            // second Build does not duplicate it.
            leg.CloseOpenEpisode();
            episodes.AddRange(leg.Episodes);
            coverage.Add(new AdvisoryCoverage(leg.Code, leg.EvaluatedSamples, leg.ActiveSamples));
        }

        // List.Sort is not stable, so episodes of different advisories with the same start time
        // have no guaranteed relative order.
        episodes.Sort((first, second) => first.StartUnixMs.CompareTo(second.StartUnixMs));

        // A process with no average CPU sorts as if it were 0%. Ties fall to peak working set,
        // then to the name ignoring case.
        var processes = _processes
            .Select(entry => entry.Value.Build(entry.Key.Pid, entry.Key.StartTime, _totalElapsedMs, _processorCount))
            .OrderByDescending(row => row.AverageCpuPercent ?? 0)
            .ThenByDescending(row => row.PeakWorkingSetBytes)
            .ThenBy(row => row.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        return new SessionRetrospectiveReport(
            SampleCount: _sampleCount,
            FirstSampleUnixMs: _firstUnixMs,
            LastSampleUnixMs: _lastUnixMs,
            TotalElapsedMs: _totalElapsedMs,
            MemoryTotalBytes: _memoryTotalBytes,
            Cpu: SeriesStats(_cpuPercents),
            Memory: SeriesStats(_memoryPercents),
            Commit: SeriesStats(_commitPercents),
            Episodes: episodes,
            Coverage: coverage,
            Processes: processes,
            NicRecvBytes: _nicRecvBytes,
            NicSendBytes: _nicSendBytes,
            NicMeasured: _nicMeasured,
            Thermal: new ThermalRetrospective(
                Package: SeriesStats(_packageCelsius),
                TjMaxCelsius: _thermalTjMaxCelsius > 0 ? _thermalTjMaxCelsius : null,
                MeasuredSamples: _thermalSamples,
                ThrottledMs: _throttledMs,
                ThrottleReasons: _throttleReasons));
    }

    private void ObserveSystemSeries(MonitorSystemSample system)
    {
        // The first system sample only seeds the idle baseline, so the CPU series holds at most
        // SampleCount - 1 values.
        if (_previousIdle100Ns is { } previousIdle
            && MonitorMath.SystemCpuPercent(previousIdle, system.IdleTime100Ns, system.ElapsedMs, _processorCount) is { } cpuPercent)
        {
            _cpuPercents.Add(cpuPercent);
        }

        // The baseline moves on even when no percentage came out, so one bad sample costs a single
        // pair, not the rest of the session.
        _previousIdle100Ns = system.IdleTime100Ns;

        if (MonitorMath.MemoryUsedPercent(system.MemoryTotalBytes, system.MemoryAvailableBytes) is { } memoryPercent)
        {
            _memoryPercents.Add(memoryPercent);
        }

        if (MonitorMath.CommitUsedPercent(system.CommitTotalBytes, system.CommitLimitBytes) is { } commitPercent)
        {
            _commitPercents.Add(commitPercent);
        }
    }

    private void ObserveThermal(MonitorSystemSample system)
    {
        // Samples without active thermal data add nothing here, including throttle time and
        // reasons.
        if (!system.CpuThermalActive)
        {
            return;
        }

        if (MonitorMath.Celsius(system.CpuPackageCelsius, system.CpuThermalActive) is { } packageCelsius)
        {
            _packageCelsius.Add(packageCelsius);
            _thermalSamples++;
        }

        if (MonitorMath.Celsius(system.CpuTjmaxCelsius, system.CpuThermalActive) is { } tjMax)
        {
            // Keeps the highest TjMax seen.
            _thermalTjMaxCelsius = Math.Max(_thermalTjMaxCelsius, tjMax);
        }

        // Throttling is ANY non-zero reason on a thermally-known sample; throttled-ms accumulates engine
        // elapsed_ms of those samples only; reasons are the union of observed values.
        var sampleThrottled = false;
        foreach (var reason in system.CpuThrottleNow)
        {
            if (reason == MonitorThrottleReason.Unspecified)
            {
                continue;
            }

            sampleThrottled = true;
            // The reasons list keeps first-seen order without duplicates. The linear Contains scan
            // stays short because the enum is small.
            if (!_throttleReasons.Contains(reason))
            {
                _throttleReasons.Add(reason);
            }
        }

        if (sampleThrottled)
        {
            _throttledMs += Math.Max(system.ElapsedMs, 0);
        }
    }

    private void ObserveAdvisories(MonitorSystemSample system, SessionAnalysisParameters? policy)
    {
        // Per-SAMPLE evaluated decision, never session-global: a sample without the engine's evaluated set
        // falls back to the recomputation.
        var engineTravelled = system.AdvisoriesEvaluated.Count > 0;
        foreach (var leg in _legs)
        {
            bool evaluated;
            bool active;
            if (engineTravelled)
            {
                evaluated = system.AdvisoriesEvaluated.Contains(leg.WireCode);
                active = system.AdvisoriesActive.Contains(leg.WireCode);
            }
            else
            {
                (evaluated, active) = leg.Recompute(system, policy);
            }

            // Every leg sees every system sample, so an unevaluated one can close that leg's open
            // episode.
            leg.Observe(evaluated, active, system.AtUnixMs);
        }
    }

    private void ObserveNic(MonitorSystemSample system)
    {
        // NIC — the HOST's cumulative byte counters. For each consecutive pair of samples with an interface
        // count > 0 the deltas SUM into the session total; a pair whose delta is rejected contributes nothing,
        // and every sample re-baselines so the next pair can resume.
        if (system.NetInterfaceCount == 0)
        {
            _previousNicRecv = null;
            _previousNicSend = null;
            return;
        }

        if (_previousNicRecv is { } previousRecv && _previousNicSend is { } previousSend)
        {
            // Both directions must give an accepted delta. If either is rejected, the pair adds
            // nothing in both directions.
            if (MonitorMath.Delta(previousRecv, system.NetRecvBytes) is { } recvDelta
                && MonitorMath.Delta(previousSend, system.NetSendBytes) is { } sendDelta)
            {
                _nicRecvBytes += recvDelta;
                _nicSendBytes += sendDelta;
                // Set only after at least one accepted pair, so zero totals with NicMeasured false
                // mean "not measured", not "no traffic".
                _nicMeasured = true;
            }
        }

        _previousNicRecv = system.NetRecvBytes;
        _previousNicSend = system.NetSendBytes;
    }

    private void ObserveProcess(MonitorProcessSample row, long elapsedMs)
    {
        // The first name seen for a key stays the process name for the session.
        var key = (row.Pid, row.StartTime);
        if (!_processes.TryGetValue(key, out var accumulator))
        {
            accumulator = new ProcessAccumulator(row.Name);
            _processes[key] = accumulator;
        }

        accumulator.Observe(row, elapsedMs);
    }

    // Median, 95th percentile, maximum, count and mean of one collected series; null when it is empty.
    private static SystemSeriesStats? SeriesStats(List<double> values)
    {
        if (values.Count == 0)
        {
            return null;
        }

        // Sorts a copy, so the live series keeps its arrival order and can keep growing after a
        // Build.
        var sorted = values.ToArray();
        Array.Sort(sorted);
        var sum = 0d;
        foreach (var value in sorted)
        {
            sum += value;
        }

        return new SystemSeriesStats(
            Percentile(sorted, 0.5),
            Percentile(sorted, 0.95),
            sorted[^1],
            sorted.Length,
            sum / sorted.Length);
    }

    // Nearest rank over the collected samples.
    private static double Percentile(double[] sorted, double quantile)
    {
        // Nearest rank: with 4 values the median is ceil(0.5*4)-1 = index 1, the second smallest.
        // The clamp keeps the index inside the array.
        var rank = (int)Math.Ceiling(quantile * sorted.Length) - 1;
        return sorted[Math.Clamp(rank, 0, sorted.Length - 1)];
    }

    /// <summary>Per-process session bounds: average CPU% over the session window, single-core peak, memory peaks, NET.</summary>
    private sealed class ProcessAccumulator(string name)
    {
        private long _cpuTimeDeltaSum100Ns;
        private double _peakSingleCorePercent;
        private bool _hasWindow;
        private ulong _peakWorkingSetBytes;
        private ulong _peakPrivateBytes;
        private uint _peakThreadCount;
        private ulong _netBytes;
        private ulong _netUdpBytes;
        private int _sampleCount;

        public void Observe(MonitorProcessSample row, long elapsedMs)
        {
            _sampleCount++;
            _peakWorkingSetBytes = Math.Max(_peakWorkingSetBytes, row.WorkingSetBytes);
            _peakPrivateBytes = Math.Max(_peakPrivateBytes, row.PrivateBytes);
            _peakThreadCount = Math.Max(_peakThreadCount, row.ThreadCount);

            // Only samples with a positive interval feed CPU time. Memory, thread and network
            // peaks are kept for every sample.
            if (elapsedMs > 0)
            {
                // The raw CPU-time deltas are summed, so the session average is computed from the total
                // rather than from per-sample percentages.
                _cpuTimeDeltaSum100Ns += Math.Max(row.CpuTimeDelta100Ns, 0);
                _hasWindow = true;
                // Uses one core as the denominator, so this peak is measured against a single
                // core, not the whole machine.
                if (MonitorMath.ProcessCpuPercent(row.CpuTimeDelta100Ns, elapsedMs, 1) is { } singleCore)
                {
                    _peakSingleCorePercent = Math.Max(_peakSingleCorePercent, singleCore);
                }
            }

            // Network deltas add up per sample, with no baseline. A sample that lists a process
            // adds its deltas even when the interval was not positive.
            _netBytes += row.NetRecvDeltaBytes + row.NetSendDeltaBytes;
            _netUdpBytes += row.NetUdpRecvDeltaBytes + row.NetUdpSendDeltaBytes;
        }

        public ProcessRetrospective Build(uint pid, long startTime, long totalElapsedMs, int processorCount)
        {
            // Σ cpu-time-delta over the SESSION window / elapsed_ms_total / logical CPUs — the same
            // `MonitorMath.ProcessCpuPercent` function used per sample.
            var average = totalElapsedMs > 0 && _hasWindow
                ? MonitorMath.ProcessCpuPercent(_cpuTimeDeltaSum100Ns, totalElapsedMs, processorCount)
                : null;

            return new ProcessRetrospective(
                Name: name,
                Pid: pid,
                StartTime: startTime,
                SampleCount: _sampleCount,
                AverageCpuPercent: average,
                PeakSingleCorePercent: _hasWindow ? _peakSingleCorePercent : null,
                PeakWorkingSetBytes: _peakWorkingSetBytes,
                PeakPrivateBytes: _peakPrivateBytes,
                PeakThreadCount: _peakThreadCount,
                NetBytes: _netBytes,
                NetUdpBytes: _netUdpBytes);
        }
    }

    /// <summary>
    /// One advisory's accumulation state: the episode currently open, completed runs, and the coverage counters.
    /// Recomputation keeps a run counter that advances on a sample that IS evaluated and over the cut, resets to
    /// zero on an evaluated under-cut sample AND on an unevaluable one, and marks a sample active once the run
    /// reaches the sustain count.
    /// </summary>
    private sealed class LegState(AdvisoryCode code, MonitorAdvisoryCode wireCode)
    {
        private readonly List<AdvisoryEpisodeReport> _episodes = [];
        private long _episodeStartMs;
        private int _episodeSamples;
        private long _lastActiveMs;
        private int _recomputeStreak;

        public AdvisoryCode Code { get; } = code;

        public MonitorAdvisoryCode WireCode { get; } = wireCode;

        public int EvaluatedSamples { get; private set; }

        public int ActiveSamples { get; private set; }

        public IReadOnlyList<AdvisoryEpisodeReport> Episodes => _episodes;

        /// <summary>Records one folded sample for this advisory.</summary>
        public void Observe(bool evaluated, bool active, long atUnixMs)
        {
            // An unevaluated sample is not counted in EvaluatedSamples, and it still ends any open
            // run.
            if (!evaluated)
            {
                // An unevaluable sample ends the open episode.
                CloseOpenEpisode();
                return;
            }

            EvaluatedSamples++;
            if (!active)
            {
                CloseOpenEpisode();
                return;
            }

            ActiveSamples++;
            // A new episode starts at the first active sample after a close.
            if (_episodeSamples == 0)
            {
                _episodeStartMs = atUnixMs;
            }

            _episodeSamples++;
            _lastActiveMs = atUnixMs;
        }

        /// <summary>Closes the episode still open, if any, and records it.</summary>
        public void CloseOpenEpisode()
        {
            if (_episodeSamples == 0)
            {
                return;
            }

            // An episode ends at its last active sample's time, not at the time of the sample that
            // closed it.
            _episodes.Add(new AdvisoryEpisodeReport(Code, _episodeStartMs, _lastActiveMs, _episodeSamples));
            _episodeSamples = 0;
        }

        /// <summary>Recomputes this advisory for one sample when the engine sent no evaluated set.</summary>
        public (bool Evaluated, bool Active) Recompute(MonitorSystemSample system, SessionAnalysisParameters? policy)
        {
            // An unmapped value maps to no leg; the pressure legs are unevaluable without a policy.
            bool? isOver = WireCode switch
            {
                MonitorAdvisoryCode.CpuPerformanceLimited
                    => MonitorMath.IsPerformanceLimited(
                        system.CpuPerformanceLimitPermille,
                        system.CpuPerfCountersActive),
                MonitorAdvisoryCode.MemoryPressure
                    => MonitorMath.MemoryUsedPercent(system.MemoryTotalBytes, system.MemoryAvailableBytes)
                        is { } memoryPercent
                            ? policy is { } pressure ? memoryPercent >= pressure.PressurePercent : null
                            : null,
                MonitorAdvisoryCode.CommitNearLimit
                    => MonitorMath.CommitUsedPercent(system.CommitTotalBytes, system.CommitLimitBytes)
                        is { } commitPercent
                            ? policy is { } pressure ? commitPercent >= pressure.PressurePercent : null
                            : null,
                _ => null,
            };
            if (isOver is not { } over)
            {
                // An unmapped leg or an unevaluable sample resets the streak.
                _recomputeStreak = 0;
                return (false, false);
            }

            // Example with sustain 2: over, over gives inactive then active. Over, under, over
            // never becomes active, because the under sample resets the run.
            _recomputeStreak = over ? _recomputeStreak + 1 : 0;
            // With no policy the sustain count is 2. A policy sustain of 0 makes every evaluated
            // sample active, even an under-cut one.
            var sustain = policy?.PressureSustainSamples ?? 2u;
            return (true, _recomputeStreak >= sustain);
        }
    }
}
