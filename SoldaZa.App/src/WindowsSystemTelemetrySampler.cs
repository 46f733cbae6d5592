/*
 * Reports CPU load per logical processor through Windows performance counters (PDH), and measures
 * UI-thread responsiveness by timing an empty Input-priority dispatcher call in a background loop.
 * Sample builds the counter query on first use under _cpuGate and returns counter values together
 * with the latest smoothed latency. The probe loop reads the period and generation under
 * _probeGate and sleeps on a semaphore that also wakes it when the period changes. Each
 * measurement is folded into a moving average unless the generation changed in the meantime.
 * DisposeAsync marks the sampler disposed, cancels the loop, waits for it, and then closes the
 * query.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using System.Windows.Threading;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Telemetry;

namespace SoldaZa.App;

public sealed class WindowsSystemTelemetrySampler : ISystemTelemetrySampler, IResponsivenessSampler, IAsyncDisposable {
    private const uint ErrorSuccess = 0;
    private const uint PdhFormatDouble = 0x00000200;
    private const uint PdhStatusValidData = 0;
    private const uint PdhStatusNewData = 1;
    private const ushort AllProcessorGroups = ushort.MaxValue;
    private readonly Dispatcher _dispatcher;
    private readonly Task _responsivenessTask;
    private readonly CancellationTokenSource _shutdown = new();
    private readonly object _cpuGate = new();
    private readonly object _probeGate = new();
    /// <summary>
    /// A maximum count of 1 collapses several period changes into a single wake-up of the probe
    /// loop.
    /// </summary>
    private readonly SemaphoreSlim _probeChanged = new(0, 1);
    private SafePdhQueryHandle? _query;
    /// <summary>
    /// Holds one entry per logical processor in group order, parallel to _performanceCounters; a
    /// zero entry marks a counter that could not be added.
    /// </summary>
    private IReadOnlyList<nint> _processorCounters = Array.Empty<nint>();
    private IReadOnlyList<nint> _performanceCounters = Array.Empty<nint>();
    private TimeSpan? _probePeriod;
    /// <summary>
    /// Bumped on every period change, so a measurement started under the old period is discarded.
    /// </summary>
    private long _probeGeneration;
    /// <summary>
    /// NaN means no measurement. The value is accessed through Volatile because the probe loop and
    /// callers run on different threads.
    /// </summary>
    private double _smoothedUiLatencyMs = double.NaN;
    private bool _cpuInitialized;
    private bool _disposed;

    public WindowsSystemTelemetrySampler(Dispatcher dispatcher)
    {
        _dispatcher = dispatcher;
        // The loop starts here but stays idle until a probe period is set.
        _responsivenessTask = Task.Run(MonitorResponsivenessAsync);
    }

    public void SetResponsivenessProbeEnabled(bool enabled)
    {
        SetResponsivenessProbePeriod(enabled ? TimeSpan.FromSeconds(1) : null);
    }

    /// <summary>
    /// Null disables the probe, and zero or negative periods are rejected. Setting the same period
    /// again keeps the average; a change resets it to NaN.
    /// </summary>
    public void SetResponsivenessProbePeriod(TimeSpan? period)
    {
        if (period is { } periodValue && periodValue <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(period));
        }

        lock (_probeGate)
        {
            if (_disposed || _probePeriod == period)
            {
                return;
            }

            _probePeriod = period;
            _probeGeneration++;
            Volatile.Write(ref _smoothedUiLatencyMs, double.NaN);
        }

        // Releases only when no wake-up is pending. The catch covers another caller releasing
        // between the check and this Release.
        if (_probeChanged.CurrentCount == 0)
        {
            try { _probeChanged.Release(); }
            catch (SemaphoreFullException) { }
        }
    }

    public double? ReadResponsivenessMilliseconds()
    {
        var latency = Volatile.Read(ref _smoothedUiLatencyMs);
        return double.IsFinite(latency) ? latency : null;
    }

    public SystemTelemetrySnapshot Sample()
    {
        lock (_cpuGate)
        {
            return SampleCpu();
        }
    }

    private SystemTelemetrySnapshot SampleCpu()
    {
        // The query is built only once. If creation fails, _query stays null and is not retried,
        // because _cpuInitialized remains true.
        if (!_disposed && !_cpuInitialized)
        {
            _cpuInitialized = true;
            (_query, _processorCounters, _performanceCounters) = TryCreateCpuQuery();
        }

        var latency = Volatile.Read(ref _smoothedUiLatencyMs);
        double? responsivenessMilliseconds = double.IsFinite(latency) ? latency : null;
        // With no query the arrays are empty. If collection fails, the arrays hold nulls of the
        // same lengths, so positions still match processors.
        if (_disposed || _query is null || _query.IsInvalid)
        {
            return new SystemTelemetrySnapshot(Array.Empty<double?>(), Array.Empty<double?>(), responsivenessMilliseconds);
        }

        if (PdhCollectQueryData(_query) != ErrorSuccess)
        {
            return new SystemTelemetrySnapshot(
                Enumerable.Repeat<double?>(null, _processorCounters.Count).ToArray(),
                Enumerable.Repeat<double?>(null, _performanceCounters.Count).ToArray(),
                responsivenessMilliseconds);
        }

        return new SystemTelemetrySnapshot(
            ReadCounters(_processorCounters, clampToPercent: true),
            ReadCounters(_performanceCounters, clampToPercent: false),
            responsivenessMilliseconds);
    }

    /// <summary>
    /// Counters that were never added, fail to read, or report a negative or non-finite value stay
    /// null. Utility is clamped to 0–100, so 104.2 becomes 100, while performance values above 100
    /// are kept.
    /// </summary>
    private static double?[] ReadCounters(IReadOnlyList<nint> counters, bool clampToPercent)
    {
        var values = new double?[counters.Count];
        for (var index = 0; index < counters.Count; ++index)
        {
            var counter = counters[index];
            if (counter == IntPtr.Zero || PdhGetFormattedCounterValue(counter, PdhFormatDouble, out _, out var formatted) != ErrorSuccess
                || formatted.Status is not (PdhStatusValidData or PdhStatusNewData) || !double.IsFinite(formatted.DoubleValue) || formatted.DoubleValue < 0)
            {
                continue;
            }

            values[index] = clampToPercent
                ? Math.Clamp(formatted.DoubleValue, 0, 100)
                : formatted.DoubleValue;
        }
        return values;
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed)
        {
            return;
        }

        // Setting the flag under _cpuGate lets a Sample call already in progress finish before the
        // query is disposed further down.
        lock (_cpuGate)
        {
            _disposed = true;
        }
        Volatile.Write(ref _smoothedUiLatencyMs, double.NaN);

        await _shutdown.CancelAsync().ConfigureAwait(false);
        try
        {
            // The query is closed only after the probe loop has ended.
            try { await _responsivenessTask.ConfigureAwait(false); } catch (OperationCanceledException) { }
        }
        finally
        {
            lock (_cpuGate)
            {
                _query?.Dispose();
            }
            _shutdown.Dispose();
        }
    }

    private async Task MonitorResponsivenessAsync()
    {
        try
        {
            while (!_shutdown.IsCancellationRequested)
            {
                TimeSpan? period;
                long generation;
                lock (_probeGate)
                {
                    period = _probePeriod;
                    generation = _probeGeneration;
                }
                // While disabled, the loop blocks until the period changes or shutdown is
                // requested.
                if (period is null)
                {
                    await _probeChanged.WaitAsync(_shutdown.Token).ConfigureAwait(false);
                    continue;
                }

                // The timed wait doubles as the sleep between probes. A true result means a period
                // change woke the loop, so it restarts with the new period instead of probing.
                if (await _probeChanged.WaitAsync(period.Value, _shutdown.Token).ConfigureAwait(false))
                {
                    continue;
                }

                // The measured time runs from queuing an empty delegate at Input priority to its
                // completion, which is how long the UI thread takes to reach input-level work.
                var started = Stopwatch.GetTimestamp();
                var operation = _dispatcher.InvokeAsync(
                    () => { },
                    DispatcherPriority.Input,
                    _shutdown.Token);
                double elapsedMilliseconds;
                try
                {
                    // The wait is capped at one second. On timeout the queued call is aborted and
                    // the sample counts as 1000 ms.
                    await operation.Task.WaitAsync(TimeSpan.FromSeconds(1), _shutdown.Token).ConfigureAwait(false);
                    elapsedMilliseconds = Stopwatch.GetElapsedTime(started).TotalMilliseconds;
                }
                catch (TimeoutException)
                {
                    operation.Abort();
                    elapsedMilliseconds = 1000;
                }
                lock (_probeGate)
                {
                    // This continue leaves the lock and drops the sample when the sampler was
                    // disposed or the period changed during the measurement.
                    if (_disposed || generation != _probeGeneration)
                    {
                        continue;
                    }

                    // This is an exponential average with a 0.3 weight on the new sample. For
                    // example, a current value of 20 and a new 120 give 14 + 36 = 50. The first
                    // sample after a reset is taken as it is.
                    var current = Volatile.Read(ref _smoothedUiLatencyMs);
                    Volatile.Write(
                        ref _smoothedUiLatencyMs,
                        double.IsFinite(current)
                            ? (current * 0.7) + (elapsedMilliseconds * 0.3)
                            : elapsedMilliseconds);
                }
            }
        }
        catch (OperationCanceledException) when (_shutdown.IsCancellationRequested || _dispatcher.HasShutdownStarted) { }
        catch (InvalidOperationException) when (_dispatcher.HasShutdownStarted) { }
        finally
        {
            Volatile.Write(ref _smoothedUiLatencyMs, double.NaN);
        }
    }

    /// <summary>
    /// Adds a utility counter and a performance counter for each logical processor in every active
    /// processor group, then collects once. PDH rate counters need two collections, so this first
    /// collection gives the first Sample a baseline.
    /// </summary>
    private static (SafePdhQueryHandle? Query, IReadOnlyList<nint> Processors, IReadOnlyList<nint> Performance) TryCreateCpuQuery()
    {
        if (PdhOpenQuery(null, UIntPtr.Zero, out var query) != ErrorSuccess)
        {
            query?.Dispose();
            return (null, Array.Empty<nint>(), Array.Empty<nint>());
        }

        List<nint> processorCounters = new();
        List<nint> performanceCounters = new();
        try
        {
            var groupCount = GetActiveProcessorGroupCount();
            for (ushort group = 0; group < groupCount; ++group)
            {
                var logicalProcessorCount = GetActiveProcessorCount(group);
                for (uint logicalIndex = 0; logicalIndex < logicalProcessorCount; ++logicalIndex)
                {
                    processorCounters.Add(TryAddCounter(query, group, logicalIndex, "% Processor Utility"));
                    performanceCounters.Add(TryAddCounter(query, group, logicalIndex, "% Processor Performance"));
                }
            }

            // With no processors or a failed first collection, the query is disposed and empty
            // lists are returned.
            if (processorCounters.Count == 0 || PdhCollectQueryData(query) != ErrorSuccess)
            {
                query.Dispose();
                return (null, Array.Empty<nint>(), Array.Empty<nint>());
            }

            return (query, processorCounters, performanceCounters);
        }
        catch
        {
            query.Dispose();
            return (null, Array.Empty<nint>(), Array.Empty<nint>());
        }
    }

    /// <summary>
    /// Uses English counter names so the path works regardless of system language; group 0,
    /// processor 3 gives \Processor Information(0,3)\% Processor Utility. A failure returns zero,
    /// which ReadCounters skips.
    /// </summary>
    private static nint TryAddCounter(SafePdhQueryHandle query, ushort group, uint logicalIndex, string counterName)
    {
        var path = $@"\Processor Information({group},{logicalIndex})\{counterName}";
        return PdhAddEnglishCounter(query, path, UIntPtr.Zero, out var counter) == ErrorSuccess ? counter : IntPtr.Zero;
    }

    /// <summary>
    /// Closes the query through PdhCloseQuery when the handle is released; zero and -1 count as
    /// invalid handles.
    /// </summary>
    private sealed class SafePdhQueryHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid {
        private SafePdhQueryHandle() : base(true) { }

        protected override bool ReleaseHandle() => PdhCloseQuery(handle) == ErrorSuccess;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct PdhFormattedCounterValue {
        public uint Status;
        public double DoubleValue;
    }

    [DllImport("pdh.dll", EntryPoint = "PdhOpenQueryW", CharSet = CharSet.Unicode)]
    private static extern uint PdhOpenQuery(string? dataSource, nuint userData, out SafePdhQueryHandle query);

    [DllImport("pdh.dll", EntryPoint = "PdhAddEnglishCounterW", CharSet = CharSet.Unicode)]
    private static extern uint PdhAddEnglishCounter(SafePdhQueryHandle query, string fullCounterPath, nuint userData, out nint counter);

    [DllImport("pdh.dll")]
    private static extern uint PdhCollectQueryData(SafePdhQueryHandle query);

    [DllImport("pdh.dll")]
    private static extern uint PdhGetFormattedCounterValue(nint counter, uint format, out uint counterType, out PdhFormattedCounterValue value);

    [DllImport("pdh.dll")]
    private static extern uint PdhCloseQuery(nint query);

    [DllImport("kernel32.dll")]
    private static extern ushort GetActiveProcessorGroupCount();

    [DllImport("kernel32.dll")]
    private static extern uint GetActiveProcessorCount(ushort groupNumber);
}
