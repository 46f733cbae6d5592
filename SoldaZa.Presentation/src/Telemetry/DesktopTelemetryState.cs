/*
 * Collects readings from several telemetry sources into one lock-protected store and turns them
 * into snapshots for the desktop widget. Accept drops out-of-order readings per source, sanitizes
 * the values and records each widget metric with the time it was stamped. A reading that is not
 * fresh clears every metric tied to its source. Service readings fan out into CPU thermal, memory
 * and frame handlers, which share the game process and frame-tracking fields. Capture later ages
 * every stored value against the caller's clock, so a value that was fresh when accepted shows as
 * Unavailable once it outlives its source's maximum age.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Widget;

namespace SoldaZa.Presentation.Telemetry;

/// <summary>
/// Every public method takes _gate before touching state, and the private helpers rely on the
/// caller already holding it.
/// </summary>
public sealed class DesktopTelemetryState
{
    /// <summary>
    /// Default age limit for any source that has no entry in Capture's override map;
    /// ValidServiceTime always uses this value for service sample times.
    /// </summary>
    public const long WidgetMaximumAgeMilliseconds = 5000;
    private readonly object _gate = new();
    /// <summary>
    /// Last accepted sequence and receive time per source; both must keep moving forward for a
    /// later reading of that source to be accepted.
    /// </summary>
    private readonly Dictionary<TelemetrySource, (long Sequence, long Received)> _accepted = [];
    /// <summary>
    /// Each metric with the time it was stamped; Capture compares that time with now to decide
    /// whether a Fresh value is still current.
    /// </summary>
    private readonly Dictionary<WidgetMetric, Entry> _values = [];
    private TemperatureHistory _cpuHistory = new();
    private TemperatureHistory _gpuHistory = new();
    private readonly NetworkThroughputTracker _network = new();
    private string? _gpuModel;
    /// <summary>
    /// These start at -1, so the first non-negative sample time always counts as newer.
    /// </summary>
    private long _cpuThermalAt = -1, _gpuThermalAt = -1, _memoryAt = -1;
    private int? _cpuBaseMhz;
    /// <summary>
    /// Unfiltered per-processor performance percentages from the last CPU reading, kept so
    /// SetCpuBaseMhz can recompute clocks without waiting for a new reading.
    /// </summary>
    private double?[] _cpuPerformance = [];
    private ProcessRef? _game;
    private DesktopTelemetryResult? _service;
    private bool _serviceRequiresUpdate;
    private SystemTelemetrySnapshot? _cpu;
    private GpuClockInfo? _gpu;
    private SystemNetworkThroughput _networkReading = SystemNetworkThroughput.Unknown;
    private DesktopCpuThermal? _acceptedThermal;
    private MemoryMeasurement? _acceptedMemory;
    private MetricState _cpuThermalState = MetricState.Unavailable;
    /// <summary>
    /// Identity and loss counters of the last usable frame measurement; AcceptFrames compares them
    /// with the next reading, and ResetFrames zeros them when frames stop matching the game.
    /// </summary>
    private ulong _frameEpoch;
    private FrameMeasurementSource _frameSource;
    private (ulong Dropped, ulong Lost, ulong Late, ulong OutOfOrder)? _frameLosses;
    /// <summary>
    /// Capture treats FPS values as stale after this time, whatever their entry age.
    /// </summary>
    private long _frameExpiresAt;


    public void SetCpuBaseMhz(int? baseMhz)
    {
        lock (_gate)
        {
            // The first static device query may finish after a sampled value was accepted.
            _cpuBaseMhz = baseMhz;
            // Reusing the entry's own time means that recomputing with the new base cannot make an
            // old reading look newer.
            if (_values.TryGetValue(WidgetMetric.CpuClock, out var entry) && _cpuPerformance.Length > 0)
                SetClocks(_cpuPerformance, entry.At);
        }
    }

    public void SetGame(ProcessRef? game)
    {
        lock (_gate)
        {
            // Setting the same process again keeps frame tracking; a different process or null
            // restarts it and marks the frame metrics Unavailable at time 0.
            if (Equals(_game, game)) return;
            _game = game?.Clone();
            ResetFrames();
            Clear(TelemetryFields.Frames, MetricState.Unavailable, 0);
        }
    }

    public void Accept(SourceReading reading, long nowMilliseconds)
    {
        lock (_gate)
        {
            // A reading is dropped when its sequence does not advance or its receive time goes
            // backwards. Example: after (5, 1000), the reading (6, 1000) is accepted, while (6,
            // 900) and (5, 2000) are dropped.
            if (_accepted.TryGetValue(reading.Source, out var last) &&
                (reading.Sequence <= last.Sequence || reading.ReceivedAtMilliseconds < last.Received)) return;
            _accepted[reading.Source] = (reading.Sequence, reading.ReceivedAtMilliseconds);
            var received = reading.ReceivedAtMilliseconds;
            // A receive time below zero or later than now cannot be aged, so the whole reading is
            // treated as Unavailable even when the source reported Fresh.
            var state = received < 0 || received > nowMilliseconds ? MetricState.Unavailable : reading.State;
            if (reading.Source == TelemetrySource.Service)
                _serviceRequiresUpdate = state == MetricState.Unsupported;
            if (state != MetricState.Fresh)
            {
                if (reading.Source == TelemetrySource.Service) _service = null;
                // Clearing stamps the source's metrics with the reading's state, so Paused, Error
                // or Unsupported pass through Capture instead of being aged into Unavailable.
                Clear(Fields(reading.Source), state, received);
                Prune(nowMilliseconds);
                return;
            }
            switch (reading.Source)
            {
                case TelemetrySource.Cpu:
                    // The stored snapshot replaces out-of-range or non-finite entries with null
                    // for each processor, so list positions still line up with processors.
                    _cpu = reading.Cpu is null ? null : new([.. reading.Cpu.ProcessorUsagePercent.Select(v =>
                        v is >= 0 and <= 100 && double.IsFinite(v.Value) ? v : (double?)null)],
                        [.. reading.Cpu.ProcessorPerformancePercent.Select(v =>
                            v is > 0 and var x && double.IsFinite(x) ? v : (double?)null)], reading.Cpu.UiDispatchLatencyMilliseconds);
                    // Usage is averaged only when every processor value is valid; a single null or
                    // out-of-range entry makes the whole metric Unavailable. Example: [10, 30]
                    // gives 20, while [10, null] gives Unavailable.
                    Set(WidgetMetric.CpuUsage, reading.Cpu?.ProcessorUsagePercent is { Count: > 0 } u &&
                        u.All(v => v is >= 0 and <= 100 && double.IsFinite(v.Value)) ? u.Average(v => v!.Value) : null, received);
                    // Unlike _cpu, this copy is not filtered, so ClockMath receives the raw
                    // percentages.
                    _cpuPerformance = reading.Cpu?.ProcessorPerformancePercent is null ? [] :
                        [.. reading.Cpu.ProcessorPerformancePercent];
                    SetClocks(_cpuPerformance, received); break;
                case TelemetrySource.Gpu:
                    var gpu = reading.Gpu;
                    _gpu = gpu;
                    // A new model name starts an empty GPU temperature history so averages do not
                    // mix two devices; a null GPU reading keeps the previous model and its
                    // history.
                    if (_gpuModel != gpu?.ModelName && gpu is not null)
                    {
                        _gpuModel = gpu.ModelName;
                        _gpuHistory = new();
                        _gpuThermalAt = -1;
                    }
                    Set(WidgetMetric.GpuUsage, gpu?.UtilizationPercent is >= 0 and <= 100 ?
                        gpu.UtilizationPercent.Value : null, received);
                    Set(WidgetMetric.GpuCoreClock, Positive(gpu?.CoreMhz), received);
                    Set(WidgetMetric.GpuMemoryClock, Positive(gpu?.MemoryMhz), received);
                    var gpuCelsius = gpu?.TemperatureCelsius is { } gpuTemperature
                        ? TemperatureMath.ToPlausibleCelsius(gpuTemperature)
                        : null;
                    // The history takes a sample only when the receive time moves strictly forward
                    // and the temperature was judged plausible. The current-temperature metric
                    // below is updated either way.
                    if (received > _gpuThermalAt && gpuCelsius is not null)
                    {
                        _gpuHistory.Update(received, gpuCelsius);
                        _gpuThermalAt = received;
                    }
                    Set(WidgetMetric.GpuTemperature, gpuCelsius, received); break;
                case TelemetrySource.Network:
                {
                    // A missing counters object is passed to the tracker as the Unavailable
                    // snapshot rather than skipped.
                    var network = _network.Accept(reading.Network ?? NetworkCountersSnapshot.Unavailable);
                    _networkReading = network;
                    // Usage is the sum of the download and upload rates, e.g. 40 + 10 = 50 Mbps.
                    // If either rate is unknown, the metric is Unavailable but still carries both
                    // rate fields as reported.
                    var downUp = network.DownMbps is { } down && network.UpMbps is { } up
                        ? down + up : (double?)null;
                    _values[WidgetMetric.NetworkUsage] = new(new(downUp,
                        downUp is null ? MetricState.Unavailable : MetricState.Fresh,
                        DownMbps: network.DownMbps, UpMbps: network.UpMbps), received); break;
                }
                case TelemetrySource.Responsiveness:
                    Set(WidgetMetric.Responsiveness,
                        SystemTelemetryMath.ResponsivenessPercent(reading.UiLatencyMilliseconds), received); break;
                case TelemetrySource.Service:
                    // _service must be set before the handlers below run, because they write the
                    // last accepted thermal and memory blocks back into this copy when a sample
                    // repeats.
                    _service = reading.Service?.Clone();
                    AcceptThermal(reading.Service, received, nowMilliseconds);
                    AcceptMemory(reading.Service, received, nowMilliseconds);
                    AcceptFrames(reading.Service, received); break;
            }
            // Both temperature histories are updated to the current time after every accepted
            // reading, as Pause also does.
            Prune(nowMilliseconds);
        }
    }

    public void Pause(TelemetryFields fields, long nowMilliseconds)
    {
        lock (_gate)
        {
            // Paused entries are not Fresh, so Capture keeps reporting them as Paused however old
            // they get, until a fresh reading replaces them. Accepted sequences are left
            // untouched.
            Clear(fields, MetricState.Paused, nowMilliseconds);
            Prune(nowMilliseconds);
        }
    }

    public DesktopTelemetrySnapshot Capture(
        long nowMilliseconds,
        IReadOnlyDictionary<TelemetrySource, long>? maximumAgeMilliseconds = null)
    {
        // A source's detailed data counts as fresh when its last accepted reading, in any state,
        // is within its age limit; a missing override falls back to the default.
        bool SourceFresh(TelemetrySource source) => _accepted.TryGetValue(source, out var accepted) &&
            IsRecent(accepted.Received, nowMilliseconds,
                maximumAgeMilliseconds?.GetValueOrDefault(source, WidgetMaximumAgeMilliseconds) ??
                WidgetMaximumAgeMilliseconds);
        lock (_gate)
        {
            var values = new Dictionary<WidgetMetric, DesktopMetricValue>(_values.Count);
            foreach (var (metric, entry) in _values)
            {
                // Metrics without a direct source of their own, such as temperatures, memory and
                // frames, are aged with the Service limit.
                var fresh = IsRecent(entry.At, nowMilliseconds,
                    maximumAgeMilliseconds?.GetValueOrDefault(Source(metric), WidgetMaximumAgeMilliseconds)
                    ?? WidgetMaximumAgeMilliseconds);
                // Frame values also expire at _frameExpiresAt, which can come before their entry's
                // age limit.
                if (metric is WidgetMetric.Fps or WidgetMetric.OnePercentLowFps)
                    fresh &= nowMilliseconds <= _frameExpiresAt;
                // Only Fresh values are downgraded, and an expired one becomes Unavailable with no
                // value.
                values[metric] = entry.Metric.State == MetricState.Fresh && !fresh
                    ? new(null, MetricState.Unavailable) : entry.Metric;
            }
            // The 1m and 10m metrics copy the state of the current temperature and carry averages
            // only when it is fresh, so a stale or paused current value also hides its history.
            ProjectHistory(values, WidgetMetric.CpuTemperature, WidgetMetric.CpuTemperature1m,
                WidgetMetric.CpuTemperature10m, _cpuHistory.Update(nowMilliseconds, null));
            ProjectHistory(values, WidgetMetric.GpuTemperature, WidgetMetric.GpuTemperature1m,
                WidgetMetric.GpuTemperature10m, _gpuHistory.Update(nowMilliseconds, null));

            var thermalState = _cpuThermalState;
            // The thermal block is aged by its sample time against the Service limit, separately
            // from the CpuTemperature entry.
            if (thermalState == MetricState.Fresh &&
                !IsRecent(_cpuThermalAt, nowMilliseconds,
                    maximumAgeMilliseconds?.GetValueOrDefault(TelemetrySource.Service, WidgetMaximumAgeMilliseconds)
                    ?? WidgetMaximumAgeMilliseconds))
                thermalState = MetricState.Unavailable;
            // The frame window length is reported only when at least one frame metric survived
            // aging.
            return new(values, _service?.Clone(),
                SourceFresh(TelemetrySource.Cpu) && _cpu is { } cpu
                    ? new(cpu.ProcessorUsagePercent.ToArray(), cpu.ProcessorPerformancePercent.ToArray(), cpu.UiDispatchLatencyMilliseconds) : null,
                SourceFresh(TelemetrySource.Gpu) ? _gpu : null,
                SourceFresh(TelemetrySource.Network) ? _networkReading : SystemNetworkThroughput.Unknown,
                values.GetValueOrDefault(WidgetMetric.Fps)?.State == MetricState.Fresh ||
                values.GetValueOrDefault(WidgetMetric.OnePercentLowFps)?.State == MetricState.Fresh
                    ? _service?.Frames?.WindowMs : null, _serviceRequiresUpdate,
                thermalState == MetricState.Fresh ? _acceptedThermal?.Clone() : null, thermalState);
        }
    }

    private void AcceptThermal(DesktopTelemetryResult? service, long receivedAt, long now)
    {
        var issueState = FieldState(service, DesktopTelemetryField.CpuThermal);
        var thermal = service?.CpuThermal;
        // When no issue is reported but the sample is missing or badly timed, the state is
        // Unavailable; otherwise the issue's own state, Unsupported or Error, is kept.
        if (issueState != MetricState.Fresh || thermal is null ||
            !ValidServiceTime(thermal.SampledMonotonicMs, receivedAt, now))
        { Clear(TelemetryFields.CpuThermal, issueState == MetricState.Fresh ? MetricState.Unavailable : issueState, receivedAt); return; }
        // ValidServiceTime has already capped the value at long.MaxValue, so this conversion
        // cannot overflow.
        var sampled = checked((long)thermal.SampledMonotonicMs);
        // A sample that is not newer than the last accepted one is ignored. The service copy gets
        // the earlier accepted thermal block back, so the snapshot matches the stored state.
        if (sampled <= _cpuThermalAt)
        {
            // Do not erase the latest accepted subset merely because it was unchanged.
            if (_service is not null)
                _service.CpuThermal = _acceptedThermal?.Clone();
            return;
        }
        _cpuThermalState = MetricState.Fresh;
        _cpuThermalAt = sampled;
        _acceptedThermal = thermal.Clone();
        var celsius = thermal.HasPackageCelsius
            ? TemperatureMath.ToPlausibleCelsius(thermal.PackageCelsius)
            : null;
        // The metric is stamped with the sample time rather than the receive time, so Capture ages
        // it from when the sensor was read.
        Set(WidgetMetric.CpuTemperature, celsius, sampled);
        if (celsius is not null) _cpuHistory.Update(sampled, celsius);
    }

    private void AcceptMemory(DesktopTelemetryResult? service, long receivedAt, long now)
    {
        var issueState = FieldState(service, DesktopTelemetryField.Memory);
        var memory = service?.Memory;
        // Memory is accepted only from the named Windows performance source, with a non-zero
        // total, an available amount no larger than the total and a positive wall-clock stamp. Any
        // failed check clears the memory metric.
        if (issueState != MetricState.Fresh || memory is null ||
            memory.Source != "GetPerformanceInfo" || memory.TotalBytes == 0 ||
            memory.AvailableBytes > memory.TotalBytes || memory.MeasuredUnixMs <= 0 ||
            !ValidServiceTime(memory.MonotonicMs, receivedAt, now))
        { Clear(TelemetryFields.Memory, issueState == MetricState.Fresh ? MetricState.Unavailable : issueState, receivedAt); return; }
        var sampled = checked((long)memory.MonotonicMs);
        if (sampled <= _memoryAt)
        {
            if (_service is not null)
                _service.Memory = _acceptedMemory?.Clone();
            return;
        }
        _memoryAt = sampled;
        _acceptedMemory = memory.Clone();
        // Example: 16 GiB total and 4 GiB available give 12 GiB used, 75 percent, UsedGigabytes 12
        // and TotalGigabytes 16.
        var used = memory.TotalBytes - memory.AvailableBytes;
        _values[WidgetMetric.MemoryUsage] = new(new(100.0 * used / memory.TotalBytes,
            MetricState.Fresh, UsedGigabytes: used / (1024.0 * 1024 * 1024),
            TotalGigabytes: memory.TotalBytes / (1024.0 * 1024 * 1024)), sampled);
    }

    private void AcceptFrames(DesktopTelemetryResult? service, long at)
    {
        var issueState = FieldState(service, DesktopTelemetryField.Frames);
        var frames = service?.Frames;
        // Frames count only for the current game, matched by both process id and start time, so
        // another process that has the same id does not match.
        if (issueState != MetricState.Fresh || frames is null || _game is null ||
            frames.Pid != _game.Pid || frames.ProcessStartTime != _game.ProcessStartTime ||
            !FrameMeasurementTracker.IsUsable(frames))
        { ResetFrames(); Clear(TelemetryFields.Frames, issueState == MetricState.Fresh ? MetricState.Unavailable : issueState, at); return; }
        var losses = (frames.FramesMissed, frames.EventsLost, frames.RejectedEvents, frames.FramesOutOfOrder);
        // Within the same epoch and source, any change in a loss counter since the previous
        // reading suppresses both FPS values for this reading. The first reading of a new epoch or
        // source is never suppressed.
        var reset = _frameEpoch == frames.MeasurementEpoch && _frameSource == frames.Source &&
            _frameLosses is { } previous && (previous.Dropped != losses.FramesMissed ||
            previous.Lost != losses.EventsLost || previous.Late != losses.RejectedEvents ||
                previous.OutOfOrder != losses.FramesOutOfOrder);
        _frameEpoch = frames.MeasurementEpoch;
        _frameSource = frames.Source;
        _frameLosses = losses;
        // FPS stays valid for 3000 ms after the last present. Example: a reading received at 10000
        // whose last present was 500 ms earlier expires at 12500, and a present older than 3000 ms
        // expires at once. An age above long.MaxValue throws OverflowException here.
        _frameExpiresAt = at + 3000 - checked((long)frames.LastPresentAgeMs);
        Set(WidgetMetric.Fps, reset ? null : ValidFps(frames.AverageFps), at);
        Set(WidgetMetric.OnePercentLowFps, reset ? null : ValidFps(frames.OnePercentLowFps), at);
    }

    private void SetClocks(IReadOnlyList<double?> performance, long at)
    {
        // The base frequency may still be null; whatever ClockMath returns is stored, and any null
        // becomes Unavailable.
        var clocks = ClockMath.CpuFromPerformance(performance, _cpuBaseMhz);
        Set(WidgetMetric.CpuClock, clocks.CurrentMhz, at);
        Set(WidgetMetric.CpuPeakClock, clocks.PeakCoreMhz, at);
    }
    /// <summary>
    /// A null value becomes Unavailable; any other value, including zero, is Fresh.
    /// </summary>
    private void Set(WidgetMetric metric, double? value, long at) =>
        _values[metric] = new(new(value, value is null ? MetricState.Unavailable : MetricState.Fresh), at);
    private void Clear(TelemetryFields fields, MetricState state, long at)
    {
        // Only single-bit metrics are cleared, so combined enum values never receive entries.
        foreach (var metric in Enum.GetValues<WidgetMetric>())
            if (IsSingleMetric(metric) && (Field(metric) & fields) != 0) _values[metric] = new(new(null, state), at);
        if ((fields & TelemetryFields.Network) != 0)
            _networkReading = _network.Accept(NetworkCountersSnapshot.Unavailable);
        if ((fields & TelemetryFields.Cpu) != 0) { _cpuPerformance = []; _cpu = null; }
        if ((fields & TelemetryFields.Gpu) != 0) _gpu = null;
        // _acceptedThermal is kept here; Capture hides it because the state is no longer Fresh.
        if ((fields & TelemetryFields.CpuThermal) != 0) _cpuThermalState = state;
        if ((fields & TelemetryFields.Frames) != 0) ResetFrames();
    }
    private void ResetFrames()
    {
        _frameEpoch = 0; _frameSource = 0;
        _frameLosses = null; _frameExpiresAt = 0;
    }
    /// <summary>
    /// Both histories receive the current time with no reading, after every state change.
    /// </summary>
    private void Prune(long now) { _cpuHistory.Update(now, null); _gpuHistory.Update(now, null); }
    private static void ProjectHistory(
        Dictionary<WidgetMetric, DesktopMetricValue> values,
        WidgetMetric current, WidgetMetric shortMetric, WidgetMetric longMetric,
        TemperatureTrend history)
    {
        var state = values.TryGetValue(current, out var currentValue) ? currentValue.State : MetricState.Unavailable;
        values[shortMetric] = new(state == MetricState.Fresh ? history.ShortAverageCelsius : null, state);
        values[longMetric] = new(state == MetricState.Fresh ? history.LongAverageCelsius : null, state);
    }
    /// <summary>
    /// The issues for one field decide its state: none gives Fresh, all Unsupported gives
    /// Unsupported, and any other code present gives Error. A null result also yields Fresh, which
    /// leaves the rejection to the callers' null checks.
    /// </summary>
    private static MetricState FieldState(DesktopTelemetryResult? result, DesktopTelemetryField field)
    {
        var issues = result?.Issues.Where(i => i.Field == field).ToArray();
        return issues is { Length: > 0 } && issues.All(i => i.Code == ErrorCode.Unsupported)
            ? MetricState.Unsupported
            : issues is { Length: > 0 } ? MetricState.Error : MetricState.Fresh;
    }
    /// <summary>
    /// A service sample time must be positive, no later than its receipt and within the default age
    /// of now, because it is compared directly with both.
    /// </summary>
    private static bool ValidServiceTime(ulong at, long receivedAt, long now) =>
        at > 0 && at <= long.MaxValue && (long)at <= receivedAt &&
        IsRecent((long)at, now, WidgetMaximumAgeMilliseconds);
    /// <summary>
    /// Negative times and times after now are rejected, and the exact limit still counts as recent.
    /// Example: at 1000, now 6000 and a limit of 5000 is recent.
    /// </summary>
    private static bool IsRecent(long at, long now, long maxAge) =>
        at >= 0 && now >= at && now - at <= maxAge;
    private static double? Positive(int? value) => value is > 0 ? value.Value : null;
    private static double? ValidFps(double value) => double.IsFinite(value) && value is > 0 and <= 10000
        ? value : null;
    /// <summary>
    /// Power-of-two test: 8 &amp; 7 is 0, so 8 passes; 12 &amp; 11 is 8, so 12 fails; 0 is
    /// excluded.
    /// </summary>
    internal static bool IsSingleMetric(WidgetMetric metric) =>
        metric != 0 && ((long)metric & ((long)metric - 1)) == 0;
    private static TelemetryFields Fields(TelemetrySource source) => source switch
    {
        TelemetrySource.Cpu => TelemetryFields.Cpu, TelemetrySource.Gpu => TelemetryFields.Gpu,
        TelemetrySource.Network => TelemetryFields.Network, TelemetrySource.Responsiveness => TelemetryFields.Responsiveness,
        TelemetrySource.Service => TelemetryFields.CpuThermal | TelemetryFields.Frames | TelemetryFields.Memory,
        _ => TelemetryFields.None
    };
    private static TelemetryFields Field(WidgetMetric metric) => metric switch
    {
        WidgetMetric.CpuUsage or WidgetMetric.CpuClock or WidgetMetric.CpuPeakClock => TelemetryFields.Cpu,
        WidgetMetric.CpuTemperature or WidgetMetric.CpuTemperature10m or WidgetMetric.CpuTemperature1m => TelemetryFields.CpuThermal,
        WidgetMetric.GpuUsage or WidgetMetric.GpuTemperature or WidgetMetric.GpuTemperature10m or WidgetMetric.GpuTemperature1m or WidgetMetric.GpuCoreClock or WidgetMetric.GpuMemoryClock => TelemetryFields.Gpu,
        WidgetMetric.NetworkUsage => TelemetryFields.Network, WidgetMetric.MemoryUsage => TelemetryFields.Memory,
        WidgetMetric.Responsiveness => TelemetryFields.Responsiveness,
        WidgetMetric.Fps or WidgetMetric.OnePercentLowFps => TelemetryFields.Frames,
        _ => TelemetryFields.None
    };
    /// <summary>
    /// Any field that is not CPU, GPU, network or responsiveness, including None, maps to Service.
    /// </summary>
    private static TelemetrySource Source(WidgetMetric metric) => Field(metric) switch
    {
        TelemetryFields.Cpu => TelemetrySource.Cpu, TelemetryFields.Gpu => TelemetrySource.Gpu,
        TelemetryFields.Network => TelemetrySource.Network,
        TelemetryFields.Responsiveness => TelemetrySource.Responsiveness,
        _ => TelemetrySource.Service
    };
    /// <summary>
    /// At is the sample or receive time the value was stamped with, not the time it was stored.
    /// </summary>
    private sealed record Entry(DesktopMetricValue Metric, long At);
}
