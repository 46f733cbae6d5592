using System.Diagnostics;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Tweaks;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel
{
    private void UpdateOverview()
    {
        RecomputeOverviewMetrics();
        // After a skip request the metrics are still recomputed but no history point is added, and
        // the flag lasts for a single tick.
        if (_skipHistorySample)
        {
            _skipHistorySample = false;
            return;
        }
        var now = DateTime.Now;
        _cpuHistoryBuffer.Add(Overview.TotalCpuPercent);
        _memoryHistoryBuffer.Add(Overview.MemoryPercent);
        _historyTimestamps.Add(now);
        // The three buffers grow and shrink together, so one index points to the same sample in
        // each; this also keeps _historyTimestamps[0] valid below.
        while (_cpuHistoryBuffer.Count > TimelineSampleCount)
        {
            _cpuHistoryBuffer.RemoveAt(0);
            _memoryHistoryBuffer.RemoveAt(0);
            _historyTimestamps.RemoveAt(0);
        }

        CpuHistory = PadToWindow(_cpuHistoryBuffer);
        MemoryHistory = PadToWindow(_memoryHistoryBuffer);
        TimelineEndText = now.ToString("HH:mm:ss");
        // The start label is the oldest sample kept in the window, not the oldest one ever taken.
        TimelineStartText = _historyTimestamps[0].ToString("HH:mm:ss");
    }

    private void RecomputeOverviewMetrics()
    {
        Overview = OverviewMetrics.Compute(
            Processes,
            TotalPhysicalMb,
            _responsivenessPercent,
            SystemNetwork);
    }

    /// <summary>
    /// Burst hold for the NetEventsDropped signal: a counter advance lights the hold
    /// window, and once it ages out the value snaps to zero entirely. The counter
    /// never resets; the visible value is deliberately not cumulative.
    /// </summary>
    private void UpdateNetEventsDropped(bool netMonitorActive, ulong total, long nowTicks)
    {
        var previousTotal = _netEventsDroppedTotal;
        // The stored total is cleared while the monitor is off, so the next active sample counts
        // as a first sample rather than a delta.
        _netEventsDroppedTotal = netMonitorActive ? total : null;

        // Fail closed: monitor off, the first sample, or a counter that went backwards
        // all zero the visible value and the hold timer.
        if (!netMonitorActive || previousTotal is not { } prior || total < prior)
        {
            _lastNetDropTicks = 0;
            NetEventsDropped = 0;
            return;
        }

        // Zero ticks means no hold is active.
        bool holding = _lastNetDropTicks != 0 &&
                       Stopwatch.GetElapsedTime(_lastNetDropTicks, nowTicks) < NetEventsDroppedHold;
        if (total > prior)
        {
            // Inside the hold window increases add up, e.g. deltas of 3 and then 2 show 5; after
            // the window has lapsed a new delta starts again from 0.
            NetEventsDropped = (holding ? NetEventsDropped : 0ul) + (total - prior);
            _lastNetDropTicks = nowTicks;
        }
        else if (!holding)
        {
            _lastNetDropTicks = 0;
            NetEventsDropped = 0;
        }
    }

    /// <summary>Any datagram loss within the current hold window.</summary>
    public bool HasNetEventsDropped => NetEventsDropped != 0;

    private void UpdateNetworkThroughput(NetworkCountersSnapshot snapshot)
    {
        SystemNetwork = _networkThroughput.Accept(snapshot);
        RecomputeOverviewMetrics();
    }

    private void UpdateSystemTelemetry(SystemTelemetrySnapshot snapshot)
    {
        _latestProcessorUsages = snapshot.ProcessorUsagePercent;
        _latestProcessorPerformance = snapshot.ProcessorPerformancePercent;
        _responsivenessPercent = SystemTelemetryMath.ResponsivenessPercent(
            snapshot.UiDispatchLatencyMilliseconds);
        UpdateCoreUsageTiles();
        RecomputeOverviewMetrics();
    }

    /// <summary>
    /// &amp;&amp; binds more tightly than ||, so a dev build with an active boost session opens the
    /// gate whatever the page or visibility.
    /// </summary>
    internal bool ThermalGateOpen => IsShellVisible &&
        SelectedSection switch
        {
            AppSection.Overview => IsForeground,
            AppSection.Monitoring => true,
            _ => false
        } ||
        DevMode.IsDevBuild && HasActiveBoostSession;

    private bool GpuOverclockGateOpen => DevMode.IsDevBuild && SelectedSection == AppSection.Overview;

    internal bool NetCountersGateOpen => IsShellVisible && SelectedSection == AppSection.ProcessTuning;

    internal bool BoostPreviewGateOpen => CanUseRealtimeBoost &&
        IsShellVisible && SelectedSection == AppSection.Monitoring;

    /// <summary>The Monitoring page is on screen.</summary>
    internal bool MonitoringPageGateOpen => IsShellVisible && SelectedSection == AppSection.Monitoring;

    private void RefreshClocksAndTemperatures()
    {
        // With shared desktop telemetry present, it supplies clocks and temperatures.
        if (_desktopTelemetry is not null)
        {
            // Shared telemetry wins over local sampling, and the thermal gate is not checked on
            // this path.
            RefreshSharedTelemetry(Environment.TickCount64);
            return;
        }

        if (!ThermalGateOpen)
        {
            HoldTelemetry(Environment.TickCount64);
            return;
        }

        IsTelemetryStale = false;
        _telemetryHeldSinceMs = null;
        // If sampling fails the readings are blanked instead of left showing old values.
        try
        {
            var gpu = _gpuClockSampler.Sample();
            Clocks = SampleClocks(gpu);
            Temperatures = SampleTemperatures(gpu);
            _gpuThrottle = gpu?.Throttle;
        }
        catch
        {
            Clocks = Clocks.Blanked();
            Temperatures = Temperatures.Blanked();
            _gpuThrottle = null;
        }
    }

    private void HoldTelemetry(long nowMilliseconds)
    {
        _gpuThrottle = null;
        IsTelemetryStale = true;
        // The wire CPU temperature is held as well.
        _wireThermalIsHeld = true;
        // ??= keeps the first hold time, so the stale reading's age is measured from when the hold
        // began.
        _telemetryHeldSinceMs ??= nowMilliseconds;
        // Held readings are blanked only after the policy's limit on how long a stale reading may
        // stay.
        if (!ShellResourcePolicy.HoldsStaleReading(
                nowMilliseconds,
                _telemetryHeldSinceMs.Value))
        {
            Clocks = Clocks.Blanked();
            Temperatures = Temperatures.Blanked();
        }
    }

    /// <summary>
    /// The per-process GPU usage sample runs off the tick as one in-flight task.
    /// Null when still in flight or when sampling is gated off; in both cases the
    /// previously published value stands until a sample lands.
    /// </summary>
    private Task<IReadOnlyDictionary<uint, double>?>? _gpuSampleInFlight;

    private Task<IReadOnlyDictionary<uint, double>?>? StartGpuUsageSampling()
    {
        // While a sample is still running, no second one is started and this tick publishes
        // nothing.
        if (_gpuSampleInFlight is { IsCompleted: false })
        {
            return Task.FromResult<IReadOnlyDictionary<uint, double>?>(null);
        }

        // && binds more tightly than ||: an active boost session wants samples even with the shell
        // hidden.
        var wantSample = IsShellVisible &&
                         SelectedSection is AppSection.ProcessTuning or AppSection.Monitoring
                             || HasActiveBoostSession;
        // The sampler is only enabled while a consumer wants the feed.
        try
        {
            _gpuProcessUsageSampler.SetEnabled(wantSample);
        }
        catch
        {
            // Best effort.
        }

        if (!wantSample)
        {
            return Task.FromResult<IReadOnlyDictionary<uint, double>?>(null);
        }

        // A failed sample publishes nothing.
        return _gpuSampleInFlight = Task.Run(
            () =>
            {
                try
                {
                    return _gpuProcessUsageSampler.Sample();
                }
                catch
                {
                    return null;
                }
            });
    }

    /// <summary>How long a tick waits for an in-flight GPU sample before publishing nothing.</summary>
    internal TimeSpan GpuSampleWait { get; set; } = TimeSpan.FromMilliseconds(
        ShellResourcePolicy.DefaultGpuUsageWaitMs);

    /// <summary>
    /// Turns a <see cref="TimeoutException"/> from the bounded wait into the
    /// publish-nothing state. Awaiting the shared task does not cancel it.
    /// </summary>
    internal async Task<IReadOnlyDictionary<uint, double>?> AwaitGpuUsageAsync(
        Task<IReadOnlyDictionary<uint, double>?> sample)
    {
        try
        {
            // WaitAsync only stops waiting; the sample keeps running and stays in
            // _gpuSampleInFlight, blocking new samples until it finishes.
            return await sample.WaitAsync(GpuSampleWait).ConfigureAwait(true);
        }
        catch (TimeoutException)
        {
            return null;
        }
    }

    private SystemClockSnapshot SampleClocks(GpuClockInfo? gpu) =>
        new(
            ClockMath.CpuFromPerformance(_latestProcessorPerformance, Hardware.Cpu.ClockMhz),
            gpu);

    private SystemTemperatureSnapshot SampleTemperatures(GpuClockInfo? gpu)
    {
        long timestampMs = Environment.TickCount64;
        // The CPU reading comes from the wire data; while held, the previous CPU trend
        // stays. The GPU reading comes from the local sample.
        var cpuTemperature = _cpuTemperatureHistory.Update(
            timestampMs,
            _wireThermalIsHeld ? null : _wireCpuPackageCelsius);
        // While held, the last published CPU trend is reused instead of the history's output.
        TemperatureTrend? cpu = _wireThermalIsHeld && Temperatures.Cpu is { } heldCpu
            ? heldCpu
            : cpuTemperature.HasReading ? cpuTemperature : null;
        var gpuTemperature = _gpuTemperatureHistory.Update(timestampMs, gpu?.TemperatureCelsius);
        return new SystemTemperatureSnapshot(
            cpu,
            gpuTemperature.HasReading ? gpuTemperature : null);
    }

    /// <summary>
    /// Adopt the Service's CPU thermal reading. An inactive reading clears the wire
    /// data only while the thermal gate is open. Every value passes the plausibility
    /// check before use.
    /// </summary>
    private void CaptureCpuThermal(ListProcessesResult result)
    {
        if (_desktopTelemetry is not null)
        {
            return;
        }

        if (!result.CpuThermalActive)
        {
            // With the gate closed an inactive reading leaves the wire data untouched, so held
            // values survive the hidden period.
            if (ThermalGateOpen)
            {
                _wireCpuPackageCelsius = null;
                _wireCoreTemperatures = [];
                _wireThermalIsHeld = false;
            }

            return;
        }

        _wireThermalIsHeld = false;
        _wireCpuPackageCelsius = TemperatureMath.ToPlausibleCelsius(result.CpuPackageCelsius);
        // The array is sized to the current core tiles; cores not reported stay null.
        var wireCores = new int?[CoreUsages.Count];
        foreach (var reading in result.CpuCoreTemperatures)
        {
            // Indices past the tile count are ignored, which keeps the array write in range.
            if (reading.LogicalIndex < (uint)wireCores.Length)
            {
                wireCores[reading.LogicalIndex] = TemperatureMath.ToPlausibleCelsius(reading.Celsius);
            }
        }

        _wireCoreTemperatures = wireCores;
    }

    private void CaptureGpuOverclock(ListProcessesResult result)
    {
        // A missing overclock state leaves the published value unchanged.
        if (result.GpuOverclock is { } state)
        {
            GpuOverclock = GpuOverclockInfo.From(state);
        }
    }

    /// <summary>
    /// Publishes the game's frame-time summary and keeps the fields empty whenever the
    /// Service has nothing current to show.
    /// </summary>
    private void CaptureFrames(ListProcessesResult result)
    {
        // Cleared first so that every early return leaves no stale sample.
        _frameSample = null;
        // Only the active game's summary is adopted; anything else clears the fields.
        if (result.Frames is not { } observation ||
            ActiveGameIdentity is not (var pid, var startTime) ||
            observation.Pid != pid ||
            observation.ProcessStartTime != startTime)
        {
            // Counters are reset when the game or observation does not match, so frames from a
            // different process never accumulate together.
            _frameCounters.Reset();
            GameFrameRateText = string.Empty;
            GameFrameDetailText = string.Empty;
            return;
        }

        // The counters advance even when the observation is inactive or unusable.
        _frameSample = _frameCounters.Advance(observation);
        // An inactive summary shows nothing.
        if (!observation.Active)
        {
            GameFrameRateText = string.Empty;
            GameFrameDetailText = string.Empty;
            return;
        }

        // An unusable measurement shows only its status text.
        if (!FrameMeasurementTracker.IsUsable(observation))
        {
            GameFrameRateText = string.Empty;
            GameFrameDetailText = FrameMeasurementTracker.StatusText(observation);
            return;
        }

        // A format that yields null displays as empty text.
        GameFrameRateText = FrameRateMath.Format(observation.AverageFps) ?? string.Empty;
        GameFrameDetailText = BuildFrameDetailText(
            observation.OnePercentLowFps,
            observation.StutterCount,
            observation.StutterThresholdMs,
            measurementGaps: 0,
            windowMilliseconds: observation.WindowMs);
    }
}
