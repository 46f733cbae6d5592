/*
 * Reads Intel GPU core and memory clocks, throttle reasons and temperature through the Level Zero
 * loader, which is loaded at runtime and called through unmanaged delegates. The constructor
 * starts Initialize on the thread pool. Initialize loads the library, resolves its exports and
 * picks the first device that has a usable frequency domain, then caches that device's domain
 * handles, maximum clocks and temperature sensor. Sample returns null until the state is Ready;
 * after that it queries the cached handles, keeps peak values and backs off for a while when both
 * clock reads fail. DisposeAsync waits for initialization and then frees the native buffer and the
 * library. Initialize, Sample and DisposeAsync touch the shared buffer and handles only while
 * holding _gate.
 */
using System.Runtime.InteropServices;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.App;

public sealed class IntelGpuClockSampler : IGpuClockSampler, IAsyncDisposable
{
    /// <summary>
    /// Every native call's return code is compared with this value, and anything else counts as
    /// failure.
    /// </summary>
    private const int ZeSuccess = 0;

    private const int DomainGpu = 0;
    private const int DomainMemory = 1;
    private const int DomainTypeLimit = 8;
    /// <summary>
    /// Byte offsets into the properties structure that the properties query fills into _readBuffer.
    /// </summary>
    private const int OffsetPropertiesType = 16;
    private const int OffsetPropertiesOnSubdevice = 20;
    private const int OffsetPropertiesCanControl = 28;
    private const int OffsetPropertiesThrottleSupported = 29;
    private const int OffsetPropertiesMin = 32;
    private const int OffsetPropertiesMax = 40;
    /// <summary>
    /// Byte offsets into the frequency state structure; request and actual are read as doubles,
    /// throttle reasons as a 32-bit value.
    /// </summary>
    private const int OffsetStateRequest = 24;
    private const int OffsetStateActual = 48;
    private const int OffsetStateThrottleReasons = 56;

    private const int SensorGlobal = 0;
    private const int SensorGpu = 1;
    private const int SensorTypeLimit = 8;
    /// <summary>
    /// Byte offsets into the temperature properties and temperature state structures.
    /// </summary>
    private const int OffsetTemperaturePropertiesType = 16;
    private const int OffsetTemperaturePropertiesOnSubdevice = 20;
    private const int OffsetTemperaturePropertiesMax = 32;
    private const int OffsetTemperatureStateValue = 0;

    /// <summary>
    /// One buffer is reused for every query, so it must cover the largest offset read (56 plus 4
    /// bytes for throttle reasons).
    /// </summary>
    private const int BufferSize = 512;
    /// <summary>
    /// Caps every enumeration; if a driver reports 100 handles, only the first 64 are requested and
    /// read.
    /// </summary>
    private const uint MaxHandles = 64;
    /// <summary>
    /// Clock readings outside 50 to 24000 MHz are treated as missing.
    /// </summary>
    private const int MinPlausibleMhz = 50;
    private const int MaxPlausibleMhz = 24_000;
    /// <summary>
    /// Compared against Environment.TickCount64, so the unit is milliseconds.
    /// </summary>
    private const long RetryDelayMs = 30_000;
    private const string ModelLabel = "Intel Graphics";

    /// <summary>
    /// Guards _readBuffer, the cached handles and delegates, the peak fields and the retry
    /// deadline.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Kept so DisposeAsync can wait for initialization to finish before releasing anything.
    /// </summary>
    private readonly Task _initializeTask;

    private nint _library;
    private nint _readBuffer;

    private nint _gpuFrequency;
    private nint _memoryFrequency;
    private nint _temperatureSensor;
    private ZesHandleQuery? _getProperties;
    private ZesHandleQuery? _getState;
    private ZesHandleQuery? _getTemperatureState;

    private int? _coreMaxMhz;
    private int? _memoryMaxMhz;
    private int? _peakCoreMhz;
    private int? _peakMemoryMhz;
    /// <summary>
    /// Zero means no back-off is active.
    /// </summary>
    private long _retryAfterTicks;
    /// <summary>
    /// Volatile so that the unlocked check in Sample sees the state written by the initialization
    /// thread.
    /// </summary>
    private volatile State _state;

    public IntelGpuClockSampler() => _initializeTask = Task.Run(Initialize);

    public GpuClockInfo? Sample()
    {
        // Cheap check without the lock; it is repeated inside the lock because DisposeAsync may
        // change the state in between.
        if (_state != State.Ready)
        {
            return null;
        }

        lock (_gate)
        {
            if (_state != State.Ready || _getState is null || Environment.TickCount64 < _retryAfterTicks)
            {
                return null;
            }

            // Both reads go through the shared buffer, so they must run one after the other inside
            // the lock.
            FrequencyState core = ReadFrequency(_getState, _gpuFrequency);
            FrequencyState memory = ReadFrequency(_getState, _memoryFrequency);
            // A single missing domain is acceptable; only when both reads yield nothing does
            // Sample wait RetryDelayMs before querying again.
            if (core.Mhz is null && memory.Mhz is null)
            {
                _retryAfterTicks = Environment.TickCount64 + RetryDelayMs;
                return null;
            }

            _retryAfterTicks = 0;
            _peakCoreMhz = Peak(_peakCoreMhz, core.Mhz);
            _peakMemoryMhz = Peak(_peakMemoryMhz, memory.Mhz);
            // Throttle flags come only from the core domain; the memory domain's flags are not
            // used.
            return new GpuClockInfo(
                ModelLabel,
                core.Mhz,
                _coreMaxMhz,
                memory.Mhz,
                _memoryMaxMhz,
                _peakCoreMhz,
                _peakMemoryMhz,
                ReadTemperature(),
                core.Throttle);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Waiting first ensures Release never runs while Initialize is still using the library or
        // the buffer.
        await _initializeTask.ConfigureAwait(false);
        lock (_gate)
        {
            // A second dispose call returns here without freeing anything twice.
            if (_state is State.Disposed)
            {
                return;
            }

            _state = State.Disposed;
            Release();
        }
    }

    private void Initialize()
    {
        try
        {
            lock (_gate)
            {
                if (_state is State.Disposed)
                {
                    return;
                }

                if (TryInitialize())
                {
                    _state = State.Ready;
                }
                else
                {
                    _state = State.Unavailable;
                    // Frees whatever TryInitialize allocated before it failed.
                    Release();
                }
            }
        }
        catch
        {
            _state = State.Unavailable;
        }
    }

    private bool TryInitialize()
    {
        // Returns false straight away when the loader DLL cannot be found.
        if (!NativeLibrary.TryLoad("ze_loader.dll", out _library))
        {
            return false;
        }

        // Set before either init path below is called.
        Environment.SetEnvironmentVariable("ZES_ENABLE_SYSMAN", "1");
        ZesEnumerate? enumDomains = GetExport<ZesEnumerate>(_library, "zesDeviceEnumFrequencyDomains");
        _getProperties = GetExport<ZesHandleQuery>(_library, "zesFrequencyGetProperties");
        _getState = GetExport<ZesHandleQuery>(_library, "zesFrequencyGetState");
        // Enumeration, properties and state exports are required; the temperature export is
        // optional and may stay null.
        if (enumDomains is null || _getProperties is null || _getState is null)
        {
            return false;
        }

        _getTemperatureState = GetExport<ZesHandleQuery>(_library, "zesTemperatureGetState");
        // Allocated before devices are probed because ReadDomainProperties and ReadSensorType
        // write into it.
        _readBuffer = Marshal.AllocHGlobal(BufferSize);
        // Tries the zes-prefixed init, driver and device exports first, then the ze-prefixed ones.
        if (TryInitializeThrough(enumDomains, "zesInit", "zesDriverGet", "zesDeviceGet"))
        {
            return true;
        }

        return TryInitializeThrough(enumDomains, "zeInit", "zeDriverGet", "zeDeviceGet");
    }

    private bool TryInitializeThrough(
        ZesEnumerate enumDomains,
        string initName,
        string driverGetName,
        string deviceGetName)
    {
        ZeInit? init = GetExport<ZeInit>(_library, initName);
        ZeDriverGet? driverGet = GetExport<ZeDriverGet>(_library, driverGetName);
        ZesEnumerate? enumerate = GetExport<ZesEnumerate>(_library, deviceGetName);
        if (init is null || driverGet is null || enumerate is null || init(0) != ZeSuccess)
        {
            return false;
        }

        // The first device across all drivers that has a usable frequency domain wins, and only
        // that device's temperature sensor is cached.
        nint[] drivers = EnumerateDrivers(driverGet);
        for (int driverIndex = 0; driverIndex < drivers.Length; driverIndex++)
        {
            nint[] devices = Enumerate(enumerate, drivers[driverIndex]);
            for (int deviceIndex = 0; deviceIndex < devices.Length; deviceIndex++)
            {
                nint device = devices[deviceIndex];
                if (!TryCacheFrequencyDomains(enumDomains, device))
                {
                    continue;
                }

                CacheTemperatureSensor(device);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps the first valid GPU domain and the first valid memory domain. A device with only a
    /// memory domain is still accepted; _gpuFrequency then stays zero and ReadFrequency returns no
    /// core value.
    /// </summary>
    private bool TryCacheFrequencyDomains(ZesEnumerate enumDomains, nint device)
    {
        nint gpu = nint.Zero;
        nint memory = nint.Zero;
        int? gpuMax = null;
        int? memoryMax = null;
        nint[] domains = Enumerate(enumDomains, device);
        for (int index = 0; index < domains.Length; index++)
        {
            nint domain = domains[index];
            // Domains whose properties fail to read or fail validation are skipped.
            if (ReadDomainProperties(domain) is not { } properties)
            {
                continue;
            }

            if (properties.Domain is DomainGpu && gpu == nint.Zero)
            {
                gpu = domain;
                gpuMax = properties.MaxMhz;
            }
            else if (properties.Domain is DomainMemory && memory == nint.Zero)
            {
                memory = domain;
                memoryMax = properties.MaxMhz;
            }
        }

        if (gpu == nint.Zero && memory == nint.Zero)
        {
            return false;
        }

        _gpuFrequency = gpu;
        _memoryFrequency = memory;
        _coreMaxMhz = gpuMax;
        _memoryMaxMhz = memoryMax;
        return true;
    }

    /// <summary>
    /// Validates the raw structure: domain type in 0 to 7, flag bytes 0 or 1, min and max each
    /// either at most 0 (unset) or within the plausible range, and min not above max when both are
    /// set. For example, max 2400.4 gives 2400, and max -1 keeps the domain with a null MaxMhz.
    /// </summary>
    private (int Domain, int? MaxMhz)? ReadDomainProperties(nint frequency)
    {
        ZesHandleQuery? getProperties = _getProperties;
        if (getProperties is null)
        {
            return null;
        }

        ZeroReadBuffer();
        if (getProperties(frequency, _readBuffer) != ZeSuccess)
        {
            return null;
        }

        int domain = Marshal.ReadInt32(_readBuffer, OffsetPropertiesType);
        byte onSubdevice = Marshal.ReadByte(_readBuffer, OffsetPropertiesOnSubdevice);
        byte canControl = Marshal.ReadByte(_readBuffer, OffsetPropertiesCanControl);
        byte throttleSupported = Marshal.ReadByte(_readBuffer, OffsetPropertiesThrottleSupported);
        double minimum = ReadDouble(OffsetPropertiesMin);
        double maximum = ReadDouble(OffsetPropertiesMax);
        if (domain is < 0 or >= DomainTypeLimit ||
            onSubdevice > 1 ||
            canControl > 1 ||
            throttleSupported > 1 ||
            !IsUnsetOrPlausible(minimum) ||
            !IsUnsetOrPlausible(maximum) ||
            (minimum > 0 && maximum > 0 && minimum > maximum))
        {
            return null;
        }

        return (domain, ToPlausibleMhz(maximum));
    }

    /// <summary>
    /// Prefers the first GPU sensor and falls back to the first global sensor; if neither exists,
    /// the handle stays zero and ReadTemperature returns null.
    /// </summary>
    private void CacheTemperatureSensor(nint device)
    {
        ZesEnumerate? enumerate = GetExport<ZesEnumerate>(_library, "zesDeviceEnumTemperatureSensors");
        ZesHandleQuery? getProperties = GetExport<ZesHandleQuery>(_library, "zesTemperatureGetProperties");
        if (enumerate is null || getProperties is null || _getTemperatureState is null)
        {
            return;
        }

        nint globalSensor = nint.Zero;
        nint[] sensors = Enumerate(enumerate, device);
        for (int index = 0; index < sensors.Length; index++)
        {
            nint sensor = sensors[index];
            if (ReadSensorType(getProperties, sensor) is not { } sensorType)
            {
                continue;
            }

            if (sensorType == SensorGpu)
            {
                _temperatureSensor = sensor;
                return;
            }

            if (sensorType == SensorGlobal && globalSensor == nint.Zero)
            {
                globalSensor = sensor;
            }
        }

        _temperatureSensor = globalSensor;
    }

    /// <summary>
    /// Returns null for a type outside 0 to 7, a flag byte above 1, or a non-finite maximum; a
    /// positive maximum must also convert to a plausible Celsius value.
    /// </summary>
    private int? ReadSensorType(ZesHandleQuery getProperties, nint sensor)
    {
        ZeroReadBuffer();
        if (getProperties(sensor, _readBuffer) != ZeSuccess)
        {
            return null;
        }

        int type = Marshal.ReadInt32(_readBuffer, OffsetTemperaturePropertiesType);
        byte onSubdevice = Marshal.ReadByte(_readBuffer, OffsetTemperaturePropertiesOnSubdevice);
        double maxTemperature = ReadDouble(OffsetTemperaturePropertiesMax);
        return type is >= 0 and < SensorTypeLimit && onSubdevice <= 1 && double.IsFinite(maxTemperature) &&
               (maxTemperature <= 0 || TemperatureMath.ToPlausibleCelsius(maxTemperature) is not null)
            ? type
            : null;
    }

    private int? ReadTemperature()
    {
        if (_temperatureSensor == nint.Zero || _getTemperatureState is not { } getState)
        {
            return null;
        }

        ZeroReadBuffer();
        return getState(_temperatureSensor, _readBuffer) != ZeSuccess
            ? null
            : TemperatureMath.ToPlausibleCelsius(ReadDouble(OffsetTemperatureStateValue));
    }

    /// <summary>
    /// Uses the actual clock and falls back to the requested clock when the actual value is not
    /// plausible. For example, actual -1 and request 1100 give 1100. Throttle flags are decoded
    /// even when no clock is found.
    /// </summary>
    private FrequencyState ReadFrequency(ZesHandleQuery getState, nint frequency)
    {
        if (frequency == nint.Zero)
        {
            return default;
        }

        ZeroReadBuffer();
        if (getState(frequency, _readBuffer) != ZeSuccess)
        {
            return default;
        }

        int? actual = ToPlausibleMhz(ReadDouble(OffsetStateActual));
        int? mhz = actual ?? ToPlausibleMhz(ReadDouble(OffsetStateRequest));
        GpuThrottleFlags throttle = GpuThrottleMath.FromIntel(ReadUInt32(OffsetStateThrottleReasons));
        return new FrequencyState(mhz, throttle);
    }

    /// <summary>
    /// Clears stale data from the previous query, so fields a call leaves unwritten read as 0 and
    /// are treated as unset.
    /// </summary>
    private void ZeroReadBuffer()
    {
        for (int offset = 0; offset < BufferSize; offset += sizeof(long))
        {
            Marshal.WriteInt64(_readBuffer, offset, 0);
        }
    }

    /// <summary>
    /// Reinterprets the eight bytes at the offset as an IEEE double.
    /// </summary>
    private double ReadDouble(int offset) => BitConverter.Int64BitsToDouble(Marshal.ReadInt64(_readBuffer, offset));
    private uint ReadUInt32(int offset) => unchecked((uint)Marshal.ReadInt32(_readBuffer, offset));

    private static bool IsUnsetOrPlausible(double value) =>
        double.IsFinite(value) && (value <= 0 || value is >= MinPlausibleMhz and <= MaxPlausibleMhz);

    /// <summary>
    /// Rounds half away from zero: 1299.5 becomes 1300, and 49.9 becomes null.
    /// </summary>
    private static int? ToPlausibleMhz(double value) =>
        double.IsFinite(value) && value is >= MinPlausibleMhz and <= MaxPlausibleMhz
            ? (int)Math.Round(value, MidpointRounding.AwayFromZero)
            : null;

    /// <summary>
    /// A null reading keeps the previous peak, and the first non-null reading starts it. For
    /// example, observed 1500 and current 1200 keep 1500.
    /// </summary>
    private static int? Peak(int? observed, int? current) => current is { } now
        ? Math.Max(observed ?? now, now)
        : observed;

    /// <summary>
    /// Uses a two-call pattern: the first call gets the count, the second fills a buffer sized for
    /// the capped count, which is passed back by ref.
    /// </summary>
    private static nint[] EnumerateDrivers(ZeDriverGet driverGet)
    {
        uint count = 0;
        if (driverGet(ref count, nint.Zero) != ZeSuccess || count == 0)
        {
            return [];
        }

        count = Math.Min(count, MaxHandles);
        nint buffer = Marshal.AllocHGlobal((int)count * nint.Size);
        try
        {
            return driverGet(ref count, buffer) == ZeSuccess ? ReadHandles(buffer, count) : [];
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    private static nint[] Enumerate(ZesEnumerate enumerate, nint parent)
    {
        uint count = 0;
        if (enumerate(parent, ref count, nint.Zero) != ZeSuccess || count == 0)
        {
            return [];
        }

        count = Math.Min(count, MaxHandles);
        nint buffer = Marshal.AllocHGlobal((int)count * nint.Size);
        try
        {
            return enumerate(parent, ref count, buffer) == ZeSuccess ? ReadHandles(buffer, count) : [];
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    /// <summary>
    /// Zero handles are dropped, so the result can be shorter than count.
    /// </summary>
    private static nint[] ReadHandles(nint buffer, uint count)
    {
        nint[] handles = new nint[(int)count];
        Marshal.Copy(buffer, handles, 0, (int)count);
        return Array.FindAll(handles, handle => handle != nint.Zero);
    }

    /// <summary>
    /// Clears the delegates and handles before freeing the library they point into.
    /// </summary>
    private void Release()
    {
        _getProperties = null;
        _getState = null;
        _getTemperatureState = null;
        _gpuFrequency = nint.Zero;
        _memoryFrequency = nint.Zero;
        _temperatureSensor = nint.Zero;
        if (_readBuffer != nint.Zero)
        {
            Marshal.FreeHGlobal(_readBuffer);
            _readBuffer = nint.Zero;
        }

        if (_library != nint.Zero)
        {
            NativeLibrary.Free(_library);
            _library = nint.Zero;
        }
    }

    /// <summary>
    /// Returns null when the library is not loaded or the export is missing.
    /// </summary>
    private static TDelegate? GetExport<TDelegate>(nint library, string name)
        where TDelegate : Delegate =>
        library != nint.Zero && NativeLibrary.TryGetExport(library, name, out nint export)
            ? Marshal.GetDelegateForFunctionPointer<TDelegate>(export)
            : null;

    /// <summary>
    /// Initializing moves to Ready or Unavailable, and DisposeAsync moves any state to Disposed.
    /// </summary>
    private enum State
    {
        Initializing,
        Ready,
        Unavailable,
        Disposed
    }

    /// <summary>
    /// The default value has both a null clock and null throttle flags, which is what failed reads
    /// return.
    /// </summary>
    private readonly record struct FrequencyState(int? Mhz, GpuThrottleFlags? Throttle);

    /// <summary>
    /// All native entry points use the Cdecl calling convention and return an int status code.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int ZeInit(uint flags);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int ZeDriverGet(ref uint count, nint drivers);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int ZesEnumerate(nint parent, ref uint count, nint handles);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int ZesHandleQuery(nint handle, nint output);
}
