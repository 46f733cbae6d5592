using System.Runtime.InteropServices;
using System.Text;
using SoldaZa.Presentation;

namespace SoldaZa.App;

/// <summary>
/// Samples the first NVIDIA GPU's clocks, temperature, utilization and power through NVML
/// (nvml.dll, installed with the driver). Loading starts in the background and never blocks;
/// until it is done, or on a machine without the library or an NVIDIA GPU, Sample returns null
/// and the composite sampler asks the next vendor.
/// </summary>
public sealed class NvidiaGpuClockSampler : IGpuClockSampler, IAsyncDisposable
{
    private const int NvmlSuccess = 0;
    private const int ClockGraphics = 0;
    private const int ClockMemory = 2;
    private const int TemperatureGpu = 0;
    /// <summary>
    /// Buffer capacity in characters, passed to NVML as the limit for the name.
    /// </summary>
    private const int NameLength = 96;

    private readonly object _gate = new();
    private readonly Task _initializeTask;
    private nint _device;
    private string _modelName = string.Empty;
    private int? _coreMax;
    private int? _memoryMax;
    private int? _peakCore;
    private int? _peakMemory;
    /// <summary>
    /// Volatile, so Sample can return early without the lock. It is checked again under the lock
    /// because DisposeAsync clears it.
    /// </summary>
    private volatile bool _ready;
    private bool _disposed;

    public NvidiaGpuClockSampler() => _initializeTask = Task.Run(Initialize);

    public GpuClockInfo? Sample()
    {
        if (!_ready) return null;
        lock (_gate)
        {
            if (!_ready || _disposed) return null;
            var core = Clock(nvmlDeviceGetClockInfo, ClockGraphics);
            var memory = Clock(nvmlDeviceGetClockInfo, ClockMemory);
            // Like the other vendors, only clocks make a reading.
            if (core is null && memory is null) return null;
            // A failed clock read keeps the earlier peak. A null comparison is false, so only a
            // higher reading or the first one replaces the peak.
            if (core > _peakCore || _peakCore is null) _peakCore = core ?? _peakCore;
            if (memory > _peakMemory || _peakMemory is null) _peakMemory = memory ?? _peakMemory;
            // Temperatures outside 1 to 124 °C are treated as no reading.
            int? temperature = nvmlDeviceGetTemperature(_device, TemperatureGpu, out var celsius) == NvmlSuccess
                && celsius is > 0 and < 125 ? (int)celsius : null;
            // Utilization above 100 is treated as no reading.
            int? utilization = nvmlDeviceGetUtilizationRates(_device, out var rates) == NvmlSuccess
                && rates.Gpu <= 100 ? (int)rates.Gpu : null;
            int? power = nvmlDeviceGetPowerUsage(_device, out var milliwatts) == NvmlSuccess ? (int)milliwatts : null;
            int? limit = nvmlDeviceGetEnforcedPowerLimit(_device, out var limitMilliwatts) == NvmlSuccess ? (int)limitMilliwatts : null;
            return new GpuClockInfo(_modelName, core, _coreMax, memory, _memoryMax, _peakCore, _peakMemory,
                temperature, null, utilization, power, limit);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Waiting for Initialize first keeps nvmlShutdown from racing nvmlInit. A failed start is
        // ignored here.
        try { await _initializeTask.ConfigureAwait(false); }
        catch (Exception) { }
        lock (_gate)
        {
            // A second call does nothing.
            if (_disposed) return;
            _disposed = true;
            // Shutdown only balances an init that reached ready. The other init paths have already
            // shut down or never initialized.
            if (_ready)
            {
                _ready = false;
                nvmlShutdown();
            }
        }
    }

    private void Initialize()
    {
        try
        {
            // A failed init leaves _ready false, so Sample returns null for the sampler's
            // lifetime.
            if (nvmlInit_v2() != NvmlSuccess) return;
            if (nvmlDeviceGetCount_v2(out var count) != NvmlSuccess || count == 0
                || nvmlDeviceGetHandleByIndex_v2(0, out var device) != NvmlSuccess)
            {
                // Balances the successful nvmlInit_v2 when there is no usable device.
                nvmlShutdown();
                return;
            }
            var name = new StringBuilder(NameLength);
            var model = nvmlDeviceGetName(device, name, NameLength) == NvmlSuccess ? name.ToString() : string.Empty;
            lock (_gate)
            {
                // After disposal the library is shut down here instead of being kept.
                if (_disposed)
                {
                    nvmlShutdown();
                    return;
                }
                // _device is set before the max clocks are read, because Clock queries through it.
                _device = device;
                _modelName = model;
                _coreMax = Clock(nvmlDeviceGetMaxClockInfo, ClockGraphics);
                _memoryMax = Clock(nvmlDeviceGetMaxClockInfo, ClockMemory);
                _ready = true;
            }
        }
        catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException or BadImageFormatException)
        {
        }
    }

    private delegate int ClockQuery(nint device, int clock, out uint mhz);

    private int? Clock(ClockQuery query, int clock)
        => query(_device, clock, out var mhz) == NvmlSuccess && mhz is > 0 and < 10_000 ? (int)mhz : null;

    [StructLayout(LayoutKind.Sequential)]
    private struct Utilization
    {
        public uint Gpu;
        public uint Memory;
    }

    [DllImport("nvml.dll")] private static extern int nvmlInit_v2();
    [DllImport("nvml.dll")] private static extern int nvmlShutdown();
    [DllImport("nvml.dll")] private static extern int nvmlDeviceGetCount_v2(out uint count);
    [DllImport("nvml.dll")] private static extern int nvmlDeviceGetHandleByIndex_v2(uint index, out nint device);
    [DllImport("nvml.dll", CharSet = CharSet.Ansi)] private static extern int nvmlDeviceGetName(nint device, StringBuilder name, uint length);
    [DllImport("nvml.dll")] private static extern int nvmlDeviceGetClockInfo(nint device, int clock, out uint mhz);
    [DllImport("nvml.dll")] private static extern int nvmlDeviceGetMaxClockInfo(nint device, int clock, out uint mhz);
    [DllImport("nvml.dll")] private static extern int nvmlDeviceGetTemperature(nint device, int sensor, out uint celsius);
    [DllImport("nvml.dll")] private static extern int nvmlDeviceGetUtilizationRates(nint device, out Utilization utilization);
    [DllImport("nvml.dll")] private static extern int nvmlDeviceGetPowerUsage(nint device, out uint milliwatts);
    [DllImport("nvml.dll")] private static extern int nvmlDeviceGetEnforcedPowerLimit(nint device, out uint milliwatts);
}
