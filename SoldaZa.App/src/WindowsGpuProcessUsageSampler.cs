using System.Globalization;
using System.Runtime.InteropServices;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.App;

/// <summary>
/// GPU use per process from the "GPU Engine" performance counters, whose instances are named
/// <c>pid_1234_luid_0x..._phys_0_eng_0_engtype_3D</c>. Per process, the engines of one type are
/// added up and the busiest type is its usage, as Task Manager shows it. The counter query exists
/// only while sampling is enabled; the first sample after enabling has no rate yet and is empty.
/// </summary>
public sealed class WindowsGpuProcessUsageSampler : IGpuProcessUsageSampler, IDisposable
{
    private const uint ErrorSuccess = 0;
    /// <summary>
    /// Status expected from the size-only call of PdhGetFormattedCounterArray.
    /// </summary>
    private const uint PdhMoreData = 0x800007D2;
    private const uint PdhFormatDouble = 0x00000200;
    /// <summary>
    /// Only items with one of these two statuses are used; the rest are skipped.
    /// </summary>
    private const uint PdhStatusValidData = 0;
    private const uint PdhStatusNewData = 1;
    /// <summary>
    /// Added through PdhAddEnglishCounter, so this English path also works on localized Windows.
    /// </summary>
    private const string CounterPath = @"\GPU Engine(*)\Utilization Percentage";

    private readonly object _gate = new();
    private nint _query;
    private nint _counter;
    private bool _enabled;
    private bool _disposed;

    public void SetEnabled(bool enabled)
    {
        lock (_gate)
        {
            // Enabling only sets the flag. The next Sample opens the query, and that sample is
            // empty.
            if (_disposed || enabled == _enabled) return;
            _enabled = enabled;
            if (!enabled) CloseQuery();
        }
    }

    public IReadOnlyDictionary<uint, double> Sample()
    {
        lock (_gate)
        {
            if (!_enabled || _disposed) return new Dictionary<uint, double>();
            try
            {
                if (_query == 0)
                {
                    // A fresh query only sets the base for the rate on this call.
                    OpenQuery();
                    return new Dictionary<uint, double>();
                }
                // A failed collection gives an empty sample but keeps the query for the next call.
                if (PdhCollectQueryData(_query) != ErrorSuccess) return new Dictionary<uint, double>();
                return Aggregate(ReadInstances());
            }
            catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException)
            {
                // pdh.dll or an export is missing, so sampling turns off. A later SetEnabled(true)
                // tries again.
                _enabled = false;
                return new Dictionary<uint, double>();
            }
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            _disposed = true;
            CloseQuery();
        }
    }

    /// <summary>
    /// Sums engines of one type per process, then keeps the busiest type, capped at 100 %.
    /// Instances whose name carries no pid are skipped.
    /// </summary>
    internal static IReadOnlyDictionary<uint, double> Aggregate(IEnumerable<(string Instance, double Value)> instances)
    {
        var byType = new Dictionary<(uint Pid, string Type), double>();
        foreach (var (instance, value) in instances)
        {
            // NaN, infinite and negative values and names without a numeric pid are skipped.
            if (!double.IsFinite(value) || value < 0 || !TryParse(instance, out var pid, out var type)) continue;
            // For pid 1234, engines 3D 20 and 3D 15 plus Copy 5 give 3D 35 and Copy 5, so the
            // process shows 35.
            byType[(pid, type)] = byType.GetValueOrDefault((pid, type)) + value;
        }
        var result = new Dictionary<uint, double>();
        foreach (var ((pid, _), value) in byType)
            result[pid] = Math.Min(100, Math.Max(result.GetValueOrDefault(pid), value));
        return result;
    }

    internal static bool TryParse(string instance, out uint pid, out string engineType)
    {
        pid = 0;
        engineType = string.Empty;
        if (!instance.StartsWith("pid_", StringComparison.Ordinal)) return false;
        var end = instance.IndexOf('_', 4);
        // The pid is digits only, with no sign or spaces, and must fit a uint. For
        // "pid_1234_luid_..." it is 1234.
        if (end < 0 || !uint.TryParse(instance.AsSpan(4, end - 4), NumberStyles.None, CultureInfo.InvariantCulture, out pid)) return false;
        var type = instance.IndexOf("_engtype_", StringComparison.Ordinal);
        // The type is everything after "_engtype_", which is 9 characters. A name without it gets
        // an empty type, and all such engines add up together.
        engineType = type < 0 ? string.Empty : instance[(type + 9)..];
        return true;
    }

    private void OpenQuery()
    {
        // A failed open can leave a value in _query, so it is reset to 0.
        if (PdhOpenQuery(null, 0, out _query) != ErrorSuccess)
        {
            _query = 0;
            return;
        }
        if (PdhAddEnglishCounter(_query, CounterPath, 0, out _counter) != ErrorSuccess)
        {
            CloseQuery();
            return;
        }
        // This first collection sets the base for the rate; values come from the next collection.
        PdhCollectQueryData(_query);
    }

    private void CloseQuery()
    {
        if (_query != 0) PdhCloseQuery(_query);
        _query = 0;
        _counter = 0;
    }

    private List<(string, double)> ReadInstances()
    {
        var list = new List<(string, double)>();
        uint size = 0;
        // The first call passes no buffer only to learn the size in bytes.
        var status = PdhGetFormattedCounterArray(_counter, PdhFormatDouble, ref size, out var count, 0);
        if (status != PdhMoreData || size == 0) return list;
        var buffer = Marshal.AllocHGlobal((int)size);
        try
        {
            // Any other status gives an empty sample, including more data if instances grew
            // between the two calls.
            if (PdhGetFormattedCounterArray(_counter, PdhFormatDouble, ref size, out count, buffer) != ErrorSuccess) return list;
            // PDH_FMT_COUNTERVALUE_ITEM_W: name pointer, then CStatus (4) + padding (4) + double.
            var itemSize = IntPtr.Size + 16;
            for (var i = 0; i < count; i++)
            {
                var item = buffer + i * itemSize;
                var name = Marshal.PtrToStringUni(Marshal.ReadIntPtr(item));
                var itemStatus = (uint)Marshal.ReadInt32(item + IntPtr.Size);
                if (name is null || itemStatus is not (PdhStatusValidData or PdhStatusNewData)) continue;
                // The 64-bit field is reinterpreted as the double that PDH_FMT_DOUBLE asked for.
                list.Add((name, BitConverter.Int64BitsToDouble(Marshal.ReadInt64(item + IntPtr.Size + 8))));
            }
        }
        finally
        {
            // Freed on every path, including the early return after a failed second call.
            Marshal.FreeHGlobal(buffer);
        }
        return list;
    }

    [DllImport("pdh.dll", EntryPoint = "PdhOpenQueryW", CharSet = CharSet.Unicode)]
    private static extern uint PdhOpenQuery(string? dataSource, nuint userData, out nint query);

    [DllImport("pdh.dll", EntryPoint = "PdhAddEnglishCounterW", CharSet = CharSet.Unicode)]
    private static extern uint PdhAddEnglishCounter(nint query, string path, nuint userData, out nint counter);

    [DllImport("pdh.dll")]
    private static extern uint PdhCollectQueryData(nint query);

    [DllImport("pdh.dll", EntryPoint = "PdhGetFormattedCounterArrayW", CharSet = CharSet.Unicode)]
    private static extern uint PdhGetFormattedCounterArray(nint counter, uint format, ref uint bufferSize, out uint itemCount, nint items);

    [DllImport("pdh.dll")]
    private static extern uint PdhCloseQuery(nint query);
}
