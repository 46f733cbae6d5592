/*
 * Reads live clocks and sensor values from the AMD display driver library through delegates bound
 * at run time over raw native buffers. The constructor starts initialization on a thread-pool
 * task. That task loads the library, creates a driver context, picks one AMD adapter and probes
 * which of two query paths yields a clock, and only then sets the volatile state to Ready. Sample
 * and DisposeAsync share the native handles, the single read buffer and the chosen path under one
 * lock, so a read never overlaps teardown. A sample that yields neither clock suppresses further
 * queries for 30 seconds.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.App;

/// <summary>
/// Samples AMD GPU clocks, edge temperature, utilization and throttle status
/// through atiadlxx.dll.
/// </summary>
public sealed class AmdGpuClockSampler : IGpuClockSampler, IAsyncDisposable
{
    /// <summary>
    /// Every driver call returns a status code, and any value below this one is treated as failure,
    /// so zero and positive codes both count as success.
    /// </summary>
    private const int AdlOk = 0;
    private const int AmdVendorId = 0x1002;
    private const int AdlMaxPath = 256;
    /// <summary>
    /// Byte stride of one adapter record in the array the driver fills; the offsets below are byte
    /// positions inside a single record.
    /// </summary>
    private const int AdapterInfoSize = 1572;
    private const int OffsetAdapterIndex = 4;
    private const int OffsetVendorId = 276;
    private const int OffsetAdapterName = 280;
    private const int OffsetBusNumber = 264;
    private const int OffsetDeviceNumber = 268;
    private const int AdlAsicDiscrete = 1;

    // ADLPMLogDataOutput layout:
    //   +0  int size
    //   +4  sensor[ADL_PMLOG_MAX_SENSORS = 256], 8 bytes each:
    //         int supported; int value;
    private const int PmLogSensorCount = 256;
    /// <summary>
    /// Four header bytes plus 256 slots of 8 bytes each gives 2052 bytes.
    /// </summary>
    private const int PmLogBufferSize = 4 + (PmLogSensorCount * 8);
    private const int PmLogClockGraphics = 1;
    private const int PmLogClockMemory = 2;
    private const int PmLogTemperatureEdge = 8;
    private const int PmLogInfoActivityGfx = 19;
    private const int PmLogThrottlerStatus = 35;
    /// <summary>
    /// Temperatures outside 1 to 125 are reported as absent rather than passed on.
    /// </summary>
    private const int MinPlausibleCelsius = 1;
    private const int MaxPlausibleCelsius = 125;
    private const int MinActivityPercent = 0;
    private const int MaxActivityPercent = 100;

    // ADLPMActivity (sizeof = 40):
    //   +0  int size, +4 int engineClock (0.01 MHz), +8 int memoryClock
    //   (0.01 MHz).
    private const int ActivityBufferSize = 40;
    private const int OffsetActivityEngineClock = 4;
    private const int OffsetActivityMemoryClock = 8;

    /// <summary>
    /// Applied to clocks from both read paths after conversion to MHz; a reading of 30 MHz, for
    /// example, counts as no reading.
    /// </summary>
    private const int MinPlausibleMhz = 50;
    private const int MaxPlausibleMhz = 5_000;

    /// <summary>
    /// Milliseconds added to Environment.TickCount64 when a sample yields no clock at all.
    /// </summary>
    private const long RetryDelayMs = 30_000;

    /// <summary>
    /// Held in a field so the delegate stays reachable for the sampler's whole lifetime; the driver
    /// receives it as its allocation callback when the context is created.
    /// </summary>
    private readonly AdlMainMemoryAlloc _allocCallback = size => Marshal.AllocHGlobal(size);
    private readonly Task _initializeTask;

    private nint _library;
    private nint _context;
    private nint _readBuffer;
    /// <summary>
    /// Stays -1 until an adapter is chosen, and is reset to -1 by Release.
    /// </summary>
    private int _adapterIndex = -1;
    private ReadPath _readPath;
    /// <summary>
    /// Zero means no back-off is pending.
    /// </summary>
    private long _retryAfterTicks;
    private string _modelName = string.Empty;

    private AdlPmLogGet? _queryPmLog;
    private AdlActivityGet? _queryActivity;
    private AdlContextDestroy? _destroyContext;

    /// <summary>
    /// Volatile so the lock-free check in Sample sees the value written by the initialization task.
    /// </summary>
    private volatile State _state;
    private readonly object _gate = new();

    /// <summary>
    /// Starts initialization immediately but never blocks. The first
    /// publish tick typically arrives before ADL has finished loading,
    /// so <see cref="Sample"/> returns no reading until then and is
    /// simply called again on the next tick.
    /// </summary>
    public AmdGpuClockSampler() =>
        _initializeTask = Task.Run(Initialize);

    /// <inheritdoc />
    public GpuClockInfo? Sample()
    {
        // A cheap test without the lock; it is repeated inside the lock because disposal can
        // change the state in between.
        if (_state != State.Ready) return null;

        lock (_gate)
        {
            // The driver declined (missing setting, driver mid-update). Back
            // off rather than hammering ADL for nothing on every second.
            if (_state != State.Ready || Environment.TickCount64 < _retryAfterTicks)
                return null;

            // A default reading has every field null, so a ReadPath of None falls through to the
            // back-off below.
            PmLogReading reading = default;
            if (_readPath == ReadPath.PmLog)
            {
                reading = ReadPmLogSensors();
            }
            else if (_readPath == ReadPath.Overdrive5)
            {
                // Overdrive5 supplies only clocks, so temperature, throttle and utilization stay
                // null on this path.
                var (core, memory) = ReadOverdrive5Clocks();
                reading = new PmLogReading(core, memory, null, null, null);
            }

            if (reading.Core is null && reading.Memory is null)
            {
                // For example, a failure at tick 100000 blocks queries until tick 130000.
                _retryAfterTicks = Environment.TickCount64 + RetryDelayMs;
                return null;
            }

            // One plausible clock is enough to clear any pending back-off.
            _retryAfterTicks = 0;

            // The maximum clocks stay null because neither read path queries limits.
            return new GpuClockInfo(
                ModelName: _modelName,
                CoreMhz: reading.Core,
                CoreMaxMhz: null,
                MemoryMhz: reading.Memory,
                MemoryMaxMhz: null,
                TemperatureCelsius: reading.TemperatureCelsius,
                Throttle: reading.Throttle,
                UtilizationPercent: reading.UtilizationPercent);
        }
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        // Waiting first means Release never runs while TryInitialize is still filling the same
        // fields; Initialize catches its own exceptions, so this await completes normally.
        await _initializeTask.ConfigureAwait(false);

        lock (_gate)
        {
            // Makes a second dispose a no-op.
            if (_state == State.Disposed) return;
            _state = State.Disposed;
            Release();
        }
    }

    private void Initialize()
    {
        // Any failure here is not an error for the caller: unsupported
        // hardware, a missing runtime, and a declined DLL load all just
        // leave this sampler unavailable.
        try
        {
            lock (_gate)
            {
                if (_state == State.Disposed) return;

                if (TryInitialize())
                    _state = State.Ready;
                else
                {
                    _state = State.Unavailable;
                    // Frees whatever TryInitialize acquired before failing, for example a loaded
                    // library on a machine with no usable AMD adapter.
                    Release();
                }
            }
        }
        catch (Exception)
        {
            // Leaving the state Unavailable makes Sample keep returning null.
            _state = State.Unavailable;
        }
    }

    private bool TryInitialize()
    {
        // TryLoad returns false instead of throwing when the library is absent.
        if (!NativeLibrary.TryLoad("atiadlxx.dll", out _library))
            return false;

        var create = GetExport<AdlContextCreate>(_library, "ADL2_Main_Control_Create");
        var numberOfAdapters = GetExport<AdlNumberOfAdapters>(_library, "ADL2_Adapter_NumberOfAdapters_Get");
        var adapterInfo = GetExport<AdlAdapterInfoGet>(_library, "ADL2_Adapter_AdapterInfo_Get");
        // Fetched before the context is created, so Release can destroy any context created below
        // even when a later step fails.
        _destroyContext = GetExport<AdlContextDestroy>(_library, "ADL2_Main_Control_Destroy");

        // Only these three exports are required; the destroy and ASIC family exports are optional.
        if (create is null || numberOfAdapters is null || adapterInfo is null)
            return false;

        // Failure is either a negative status or a zero context handle.
        if (create(_allocCallback, 1, out _context) < AdlOk || _context == IntPtr.Zero)
            return false;

        // Optional; when it is missing, adapter selection falls back to the first usable AMD
        // adapter.
        var asicFamily = GetExport<AdlAsicFamilyTypeGet>(
            _library,
            "ADL2_Adapter_ASICFamilyType_Get");

        if (!TrySelectAmdAdapter(numberOfAdapters, adapterInfo, asicFamily))
            return false;

        // Both read paths share this one buffer, which is sized for the larger layout (2052
        // bytes); each read overwrites it, so reads depend on the lock.
        _readBuffer = Marshal.AllocHGlobal(Math.Max(PmLogBufferSize, ActivityBufferSize));
        _queryPmLog = GetExport<AdlPmLogGet>(_library, "ADL2_New_QueryPMLogData_Get");
        _queryActivity = GetExport<AdlActivityGet>(_library, "ADL2_Overdrive5_CurrentActivity_Get");

        // Prefer the full sensor table (edge temperature, utilization, and
        // throttle status), but fall back to Overdrive5 activity clocks on
        // hardware whose driver declines PMLog.
        if (_queryPmLog is not null)
        {
            // The probe also serves as a check: a path is accepted only if it returns at least one
            // plausible clock, so a PmLog result with only a temperature falls through to
            // Overdrive5.
            var probe = ReadPmLogSensors();
            if (probe.Core is not null || probe.Memory is not null)
            {
                _readPath = ReadPath.PmLog;
                return true;
            }
        }

        if (_queryActivity is not null)
        {
            var (engine, memory) = ReadOverdrive5Clocks();
            if (engine is not null || memory is not null)
            {
                _readPath = ReadPath.Overdrive5;
                return true;
            }
        }

        // Returning false leads Initialize to call Release.
        return false;
    }

    /// <summary>
    /// Selects the dedicated AMD adapter from the vendor and ASIC type, not
    /// from the list position: on a pure Radeon notebook the integrated GPU
    /// is AMD as well.
    /// </summary>
    private bool TrySelectAmdAdapter(
        AdlNumberOfAdapters numberOfAdapters,
        AdlAdapterInfoGet adapterInfo,
        AdlAsicFamilyTypeGet? asicFamily)
    {
        // Always returns true so that it can end the && expression in the final return.
        bool Select(nint entry)
        {
            _adapterIndex = Marshal.ReadInt32(entry, OffsetAdapterIndex);
            _modelName = ReadAnsiField(entry + OffsetAdapterName);
            return true;
        }

        if (numberOfAdapters(_context, out var count) < AdlOk || count <= 0)
            return false;

        // For example, three adapters need 3 × 1572 = 4716 bytes.
        var size = count * AdapterInfoSize;
        var entries = Marshal.AllocHGlobal(size);

        try
        {
            // Zero-filled so any bytes the driver leaves unwritten read as zero; 1572 is a
            // multiple of 4, so the 4-byte steps cover the whole buffer.
            for (var offset = 0; offset < size; offset += 4)
                Marshal.WriteInt32(entries, offset, 0);

            if (adapterInfo(_context, entries, size) < AdlOk)
                return false;

            var systemIntegrated = -1;

            for (var index = 0; index < count; index++)
            {
                var entry = entries + (index * AdapterInfoSize);

                if (Marshal.ReadInt32(entry, OffsetVendorId) != AmdVendorId)
                    continue;

                // Entries without a valid bus/device pair are skipped.
                var bus = Marshal.ReadInt32(entry, OffsetBusNumber);
                var device = Marshal.ReadInt32(entry, OffsetDeviceNumber);

                // A negative bus or device number rules the record out as a candidate.
                if (bus < 0 || device < 0)
                    continue;

                var adapterIndex = Marshal.ReadInt32(entry, OffsetAdapterIndex);

                // The ASIC family type marks a discrete GPU with bit 0x00000001;
                // the first other AMD adapter is kept as a fallback.
                if (asicFamily is not null &&
                    asicFamily(_context, adapterIndex, out var asicTypes, out var asicValids) >= AdlOk &&
                    (asicTypes & asicValids & AdlAsicDiscrete) != 0)
                {
                    return Select(entry);
                }

                // Records the index of the first AMD candidate that was not confirmed as discrete.
                if (systemIntegrated < 0)
                    systemIntegrated = index;
            }

            // With an Intel record at 0, a non-discrete AMD record at 1 and a discrete AMD record
            // at 2, the loop returns at 2; without the record at 2, index 1 is selected here.
            return systemIntegrated >= 0 && Select(entries + (systemIntegrated * AdapterInfoSize));
        }
        finally
        {
            // Freed on every exit path; Select has already copied the name into a managed string.
            Marshal.FreeHGlobal(entries);
        }
    }

    private PmLogReading ReadPmLogSensors()
    {
        var query = _queryPmLog;
        // _readBuffer is zero after Release, so this returns an empty reading instead of touching
        // freed memory.
        if (query is null || _readBuffer is 0) return default;

        // Zero the supported flags first: on drivers that only fill some of
        // the 256 slots, the rest must read as absent, not as stale samples.
        for (var offset = 0; offset < PmLogBufferSize; offset += 4)
            Marshal.WriteInt32(_readBuffer, offset, 0);

        // On a failed status the buffer contents are ignored and every field reads as absent.
        if (query(_context, _adapterIndex, _readBuffer) < AdlOk)
            return default;

        var core = ReadPmLogSensor(PmLogClockGraphics, MinPlausibleMhz, MaxPlausibleMhz);
        var memory = ReadPmLogSensor(PmLogClockMemory, MinPlausibleMhz, MaxPlausibleMhz);
        var temperature = ReadPmLogSensor(
            PmLogTemperatureEdge,
            MinPlausibleCelsius,
            MaxPlausibleCelsius);
        // The throttle value is a bit set, so it is passed on without a range check.
        var throttleBits = ReadPmLogRaw(PmLogThrottlerStatus);
        var throttle = throttleBits is { } flags
            ? GpuThrottleMath.FromAmdThrottlerStatus(flags)
            : (GpuThrottleFlags?)null;
        var utilization = ReadPmLogSensor(
            PmLogInfoActivityGfx,
            MinActivityPercent,
            MaxActivityPercent);

        return new PmLogReading(core, memory, temperature, throttle, utilization);
    }

    /// <summary>
    /// Unclamped sensor value, or null when the slot is not supported.
    /// </summary>
    private int? ReadPmLogRaw(int sensorType)
    {
        if (sensorType < 0 || sensorType >= PmLogSensorCount)
            return null;

        // Slots start after the 4-byte header: for sensor type 8, the supported flag is at byte 68
        // and the value at byte 72.
        var slot = OffsetActivityEngineClock + (sensorType * 8);
        if (Marshal.ReadInt32(_readBuffer, slot) == 0)
            return null;

        return Marshal.ReadInt32(_readBuffer, slot + 4);
    }

    /// <summary>
    /// Sensor value checked against a per-sensor plausibility window; values
    /// outside it read as absent.
    /// </summary>
    private int? ReadPmLogSensor(int sensorType, int minimum, int maximum)
    {
        if (sensorType < 0 || sensorType >= PmLogSensorCount)
            return null;

        // Same slot arithmetic as ReadPmLogRaw; a zero supported flag means the driver did not
        // report this sensor.
        var slot = OffsetActivityEngineClock + (sensorType * 8);
        if (Marshal.ReadInt32(_readBuffer, slot) == 0)
            return null;

        var value = Marshal.ReadInt32(_readBuffer, slot + 4);
        // For example, a utilization of 150 falls outside 0 to 100 and reads as absent.
        return value < minimum || value > maximum ? null : value;
    }

    private (int? Core, int? Memory) ReadOverdrive5Clocks()
    {
        var query = _queryActivity;
        if (query is null || _readBuffer is 0) return (null, null);

        // The caller presets iActivitySize; without it the driver reports
        // the structure as unsupported.
        for (var offset = 0; offset < ActivityBufferSize; offset += 4)
            Marshal.WriteInt32(_readBuffer, offset, 0);

        // After zeroing, the size field is set to 40 so the driver accepts the structure.
        Marshal.WriteInt32(_readBuffer, 0, ActivityBufferSize);

        if (query(_context, _adapterIndex, _readBuffer) < AdlOk)
            return (null, null);

        // Bytes 4 and 8 hold the engine and memory clocks in units of 0.01 MHz.
        return (
            ToPlausibleMhz(Marshal.ReadInt32(_readBuffer, OffsetActivityEngineClock)),
            ToPlausibleMhz(Marshal.ReadInt32(_readBuffer, OffsetActivityMemoryClock)));
    }

    private static int? ToPlausibleMhz(int tensOfKilohertz)
    {
        // Integer division truncates: 180050 becomes 1800 MHz, while 4000 becomes 40 and is
        // rejected as implausible.
        var mhz = tensOfKilohertz / 100;
        return mhz < MinPlausibleMhz || mhz > MaxPlausibleMhz ? null : mhz;
    }

    private static string ReadAnsiField(nint address)
    {
        // Copies all 256 bytes of the field, ends the text at the first zero byte (or uses the
        // whole field if there is none) and trims surrounding whitespace.
        var bytes = new byte[AdlMaxPath];
        Marshal.Copy(address, bytes, 0, bytes.Length);

        var length = Array.IndexOf(bytes, (byte)0);
        return Encoding.ASCII.GetString(bytes, 0, length < 0 ? bytes.Length : length).Trim();
    }

    /// <summary>
    /// Called under _gate from both Initialize and DisposeAsync; a second call finds every handle
    /// zeroed and frees nothing.
    /// </summary>
    private void Release()
    {
        try
        {
            // The context is destroyed before the library is freed below, because the destroy
            // delegate points into that library.
            if (_context != IntPtr.Zero)
                _destroyContext?.Invoke(_context);
        }
        catch (Exception)
        {
            // Interop failures on unsupported SKUs may throw instead of
            // returning a status; the handles are cleared below regardless.
        }

        _context = IntPtr.Zero;
        _queryPmLog = null;
        _queryActivity = null;
        _destroyContext = null;
        // Together with the null delegates, this makes any later read return an empty result.
        _readPath = ReadPath.None;
        _adapterIndex = -1;

        if (_readBuffer != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(_readBuffer);
            _readBuffer = IntPtr.Zero;
        }

        if (_library != IntPtr.Zero)
        {
            NativeLibrary.Free(_library);
            _library = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Returns null when the library is not loaded or lacks the export, so callers test each
    /// delegate before use.
    /// </summary>
    private static TDelegate? GetExport<TDelegate>(nint library, string name)
        where TDelegate : Delegate =>
        library != IntPtr.Zero && NativeLibrary.TryGetExport(library, name, out var address)
            ? Marshal.GetDelegateForFunctionPointer<TDelegate>(address)
            : null;

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate nint AdlMainMemoryAlloc(int size);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int AdlContextCreate(
        AdlMainMemoryAlloc callback,
        int enumConnectedAdapters,
        out nint context);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int AdlContextDestroy(nint context);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int AdlNumberOfAdapters(nint context, out int numberOfAdapters);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int AdlAdapterInfoGet(nint context, nint adapterInfo, int inputSize);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int AdlPmLogGet(nint context, int adapterIndex, nint dataOutput);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int AdlActivityGet(nint context, int adapterIndex, nint activity);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int AdlAsicFamilyTypeGet(nint context, int adapterIndex, out int asicTypes, out int valids);

    /// <summary>
    /// A null in any field means that value was absent or failed its plausibility check.
    /// </summary>
    private readonly record struct PmLogReading(
        int? Core,
        int? Memory,
        int? TemperatureCelsius,
        GpuThrottleFlags? Throttle,
        int? UtilizationPercent);

    /// <summary>
    /// None before a path has been probed and after Release.
    /// </summary>
    private enum ReadPath
    {
        None,
        PmLog,
        Overdrive5,
    }

    /// <summary>
    /// Initializing is the field's default value until the initialization task sets Ready or
    /// Unavailable.
    /// </summary>
    private enum State
    {
        Initializing,
        Ready,
        Unavailable,
        Disposed,
    }
}
