using System.Runtime.InteropServices;
using Microsoft.Win32;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Memory;

namespace SoldaZa.App;

/// <summary>
/// Describes the machine from Windows itself: the CPU from the processor registry key and the
/// core topology (performance and efficiency cores by efficiency class), graphics adapters from
/// the display adapter class keys, displays from the desktop display devices and their modes, and
/// memory modules from the SMBIOS table. A part that cannot be read is left unknown; the rest is
/// still described.
/// </summary>
public sealed class WindowsSystemHardwareProvider : ISystemHardwareProvider, IDisplayChangeAware
{
    private const string ProcessorKey = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
    private const string DisplayAdapterClassKey = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";
    private const int RelationProcessorCore = 0;
    private const uint DisplayDeviceAttachedToDesktop = 0x1;
    private const uint DisplayDevicePrimaryDevice = 0x4;
    private const uint DisplayDeviceMirroringDriver = 0x8;

    private readonly MaxRefreshCache _maxRefresh = new(ReadMaxRefresh);

    public SystemHardwareSnapshot Describe()
    {
        // The lock makes a description and a display-change reset of the refresh cache take turns,
        // so a description never reads a cache that is being cleared.
        lock (_maxRefresh)
        {
            return new SystemHardwareSnapshot(Try(ReadCpu, CpuHardwareInfo.Unknown), Try(ReadGpus, []), Try(ReadDisplays, []))
            {
                Memory = Try(WindowsMemoryHardwareReader.Read, MemoryHardwareInfo.Unknown)
            };
        }
    }

    /// <summary>A display change can bring other modes, so the cached refresh maxima are read again.</summary>
    public void InvalidateDisplays()
    {
        lock (_maxRefresh) _maxRefresh.Clear();
    }

    /// <summary>
    /// Only these platform, registry and interop failures turn into the fallback. Any other
    /// exception still reaches the caller.
    /// </summary>
    private static T Try<T>(Func<T> read, T fallback)
    {
        try { return read(); }
        catch (Exception error) when (error is ExternalException or System.Security.SecurityException
            or UnauthorizedAccessException or System.IO.IOException or EntryPointNotFoundException or DllNotFoundException)
        {
            return fallback;
        }
    }

    private static CpuHardwareInfo ReadCpu()
    {
        using var key = Registry.LocalMachine.OpenSubKey(ProcessorKey);
        var name = (key?.GetValue("ProcessorNameString") as string)?.Trim() ?? string.Empty;
        // The clock counts only when it is stored as a positive DWORD; any other form leaves it
        // unknown.
        var mhz = key?.GetValue("~MHz") is int clock && clock > 0 ? clock : (int?)null;
        var classes = CoreEfficiencyClasses();
        int? performance = null, efficiency = null;
        // Only a hybrid CPU has more than one class; its highest class is the performance cores.
        if (classes.Count > 0 && classes.Distinct().Count() > 1)
        {
            // Example: classes [1, 1, 0, 0, 0, 0] give top 1, two performance cores and four
            // efficiency cores.
            var top = classes.Max();
            performance = classes.Count(c => c == top);
            efficiency = classes.Count - performance;
        }
        // The physical core count is null when no core record was read; the logical count always
        // comes from the runtime.
        return new CpuHardwareInfo(name, classes.Count > 0 ? classes.Count : null, Environment.ProcessorCount,
            performance, efficiency, mhz);
    }

    /// <summary>One efficiency class per physical core, from GetLogicalProcessorInformationEx.</summary>
    private static List<byte> CoreEfficiencyClasses()
    {
        var classes = new List<byte>();
        uint needed = 0;
        // The first call passes no buffer, so it can only report the size it needs; its result is
        // ignored and only the size is used.
        GetLogicalProcessorInformationEx(RelationProcessorCore, 0, ref needed);
        if (needed == 0) return classes;
        var buffer = Marshal.AllocHGlobal((int)needed);
        try
        {
            if (!GetLogicalProcessorInformationEx(RelationProcessorCore, buffer, ref needed)) return classes;
            // SYSTEM_LOGICAL_PROCESSOR_INFORMATION_EX: Relationship (4), Size (4), then
            // PROCESSOR_RELATIONSHIP: Flags (1), EfficiencyClass (1), ...
            for (var offset = 0; offset + 10 <= needed;)
            {
                var size = Marshal.ReadInt32(buffer, offset + 4);
                // A non-positive record size would never advance the offset, so the walk stops
                // there.
                if (size <= 0) break;
                classes.Add(Marshal.ReadByte(buffer, offset + 9));
                offset += size;
            }
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
        return classes;
    }

    private static IReadOnlyList<GpuHardwareInfo> ReadGpus()
    {
        using var adapters = Registry.LocalMachine.OpenSubKey(DisplayAdapterClassKey);
        if (adapters is null) return [];
        var gpus = new List<GpuHardwareInfo>();
        // Only the numbered adapter instance subkeys (four digits, such as "0000") are read; any
        // other subkey name is skipped.
        foreach (var name in adapters.GetSubKeyNames().Where(n => n.Length == 4 && n.All(char.IsDigit)))
        {
            try
            {
                using var adapter = adapters.OpenSubKey(name);
                // Subkeys without a driver description are not treated as adapters.
                if (adapter?.GetValue("DriverDesc") is not string model || model.Length == 0) continue;
                gpus.Add(new GpuHardwareInfo(model.Trim(), DedicatedMemoryMb(adapter), adapter.GetValue("DriverVersion") as string));
            }
            catch (System.Security.SecurityException)
            {
                // Some adapter keys are readable by the system only.
            }
        }
        return gpus;
    }

    /// <summary>The 64-bit value where the driver writes one, else the older 32-bit one.</summary>
    private static double? DedicatedMemoryMb(RegistryKey adapter)
    {
        // The 64-bit value may be stored as a QWORD or as raw bytes. The 32-bit value is widened
        // as unsigned, so a stored int of -2147483648 gives 2147483648 bytes, that is 2048 MB, not
        // a negative size.
        long? bytes = adapter.GetValue("HardwareInformation.qwMemorySize") switch
        {
            long value => value,
            byte[] { Length: >= 8 } raw => BitConverter.ToInt64(raw, 0),
            _ => adapter.GetValue("HardwareInformation.MemorySize") switch
            {
                int value => (uint)value,
                byte[] { Length: >= 4 } raw => BitConverter.ToUInt32(raw, 0),
                _ => null
            }
        };
        // Zero or a negative size counts as unknown.
        return bytes is > 0 ? bytes.Value / (1024d * 1024d) : null;
    }

    private IReadOnlyList<DisplayHardwareInfo> ReadDisplays()
    {
        var displays = new List<DisplayHardwareInfo>();
        var adapter = NewDisplayDevice();
        // Each call gets a fresh struct with its size field set, and the walk ends at the first
        // index the call rejects.
        for (uint index = 0; EnumDisplayDevices(null, index, ref adapter, 0); index++, adapter = NewDisplayDevice())
        {
            // Displays not attached to the desktop and mirroring drivers are left out.
            if ((adapter.StateFlags & DisplayDeviceAttachedToDesktop) == 0 || (adapter.StateFlags & DisplayDeviceMirroringDriver) != 0)
                continue;
            var mode = NewDevMode();
            if (!NativeWindowing.EnumDisplaySettings(adapter.DeviceName, NativeWindowing.EnumCurrentSettings, ref mode))
                continue;
            var monitor = NewDisplayDevice();
            // Enumerating under the adapter's own name at index 0 gives the monitor attached to
            // it, if there is one.
            var hasMonitor = EnumDisplayDevices(adapter.DeviceName, 0, ref monitor, 0);
            var name = hasMonitor && monitor.DeviceString.Length > 0 ? monitor.DeviceString : adapter.DeviceString;
            // A frequency of 0 or 1 carries no rate and is reported as unknown.
            var current = mode.DisplayFrequency > 1 ? (int)mode.DisplayFrequency : (int?)null;
            // The cache key includes the monitor id, so a different monitor on the same adapter is
            // read afresh. With no monitor the id is empty.
            var max = _maxRefresh.Get(adapter.DeviceName, hasMonitor ? monitor.DeviceID : string.Empty,
                (int)mode.PelsWidth, (int)mode.PelsHeight, mode.BitsPerPel);
            // Numbers are 1-based in listing order. The maximum is never below the current rate: a
            // cached 60 with a current 144 reports 144.
            displays.Add(new DisplayHardwareInfo(displays.Count + 1, name, (int)mode.PelsWidth, (int)mode.PelsHeight,
                current, max is { } m && current is { } c ? Math.Max(m, c) : max ?? current,
                (adapter.StateFlags & DisplayDevicePrimaryDevice) != 0)
            {
                // The monitor id is preferred as the stable id; the adapter name is used only when
                // no monitor answered.
                StableId = hasMonitor ? monitor.DeviceID : adapter.DeviceName
            });
        }
        return displays;
    }

    /// <summary>The highest refresh rate among the device's modes at this resolution and depth.</summary>
    private static int ReadMaxRefresh(string device, int width, int height, uint bitsPerPel)
    {
        var best = 0;
        var mode = NewDevMode();
        for (var index = 0; NativeWindowing.EnumDisplaySettings(device, index, ref mode); index++, mode = NewDevMode())
        {
            if (mode.PelsWidth == width && mode.PelsHeight == height && mode.BitsPerPel == bitsPerPel)
                best = Math.Max(best, (int)mode.DisplayFrequency);
        }
        // Returns 0 when no mode matches this resolution and depth.
        return best;
    }

    /// <summary>
    /// The size field must be set before the struct is handed to the enumeration call.
    /// </summary>
    private static NativeWindowing.DevMode NewDevMode() => new()
    {
        DeviceName = string.Empty,
        FormName = string.Empty,
        Size = (ushort)Marshal.SizeOf<NativeWindowing.DevMode>()
    };

    private static DisplayDevice NewDisplayDevice() => new()
    {
        Size = Marshal.SizeOf<DisplayDevice>(),
        DeviceName = string.Empty,
        DeviceString = string.Empty,
        DeviceID = string.Empty,
        DeviceKey = string.Empty
    };

    /// <summary>
    /// Field order and buffer lengths (32 and 128 characters) must match the Win32 DISPLAY_DEVICEW
    /// layout, or every field after the first mismatch is read from the wrong offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DisplayDevice
    {
        public int Size;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;
        public uint StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "EnumDisplayDevicesW")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool EnumDisplayDevices(string? device, uint index, ref DisplayDevice displayDevice, uint flags);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetLogicalProcessorInformationEx(int relationship, nint buffer, ref uint length);
}
