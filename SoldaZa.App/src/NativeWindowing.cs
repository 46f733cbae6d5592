/*
 * Declarations of user32 and shcore functions, the structs they fill, and one helper that prepares
 * a monitor-info query. Handles are passed as nint, and zero stands for no window or monitor.
 */
using System.Runtime.InteropServices;

namespace SoldaZa.App;

/// <summary>
/// user32 and shcore calls shared by the foreground, display and UI-scale code.
/// </summary>
internal static class NativeWindowing
{
    /// <summary>
    /// Tells MonitorFromWindow and MonitorFromPoint what to return when the window or point lies on
    /// no monitor: zero, the primary, or the nearest.
    /// </summary>
    internal const uint MonitorDefaultToNull = 0;
    internal const uint MonitorDefaultToPrimary = 1;
    internal const uint MonitorDefaultToNearest = 2;
    /// <summary>
    /// The mode number that asks EnumDisplaySettings for the current settings rather than one of
    /// the listed modes.
    /// </summary>
    internal const int EnumCurrentSettings = -1;

    /// <summary>
    /// Same layout as the Win32 POINT, passed by value to MonitorFromPoint.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Point { public int X, Y; }

    /// <summary>
    /// Same layout as MONITORINFOEXW; the Unicode char set makes Device a 32-character wide string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct MonitorInfoEx
    {
        /// <summary>
        /// GetMonitorInfo reads this to know which struct it was given; TryMonitorInfo sets it.
        /// </summary>
        public int Size;
        public NativeRect Monitor;
        public NativeRect Work;
        /// <summary>
        /// Bit 1 marks the primary monitor, which MonitorInterop tests.
        /// </summary>
        public uint Flags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Device;
    }

    /// <summary>
    /// Same layout as DEVMODEW with its union laid out as the display fields (position,
    /// orientation, fixed output).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct DevMode
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
        /// <summary>
        /// EnumDisplaySettings reads Size to know the struct version, so it must hold this struct's
        /// marshalled size.
        /// </summary>
        public ushort SpecVersion, DriverVersion, Size, DriverExtra;
        public uint Fields;
        public int PositionX, PositionY;
        public uint DisplayOrientation, DisplayFixedOutput;
        public short Color, Duplex, YResolution, TTOption, Collate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string FormName;
        public ushort LogPixels;
        public uint BitsPerPel, PelsWidth, PelsHeight, DisplayFlags, DisplayFrequency;
        public uint IcmMethod, IcmIntent, MediaType, DitherType, Reserved1, Reserved2, PanningWidth, PanningHeight;
    }

    [DllImport("user32.dll")]
    internal static extern nint GetForegroundWindow();

    [DllImport("user32.dll")]
    internal static extern nint GetShellWindow();

    /// <summary>
    /// Returns the window's thread id, zero on failure; the process id comes back through the out
    /// parameter.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    internal static extern uint GetWindowThreadProcessId(nint window, out uint processId);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool GetWindowRect(nint window, out NativeRect rect);

    [DllImport("user32.dll")]
    internal static extern nint MonitorFromWindow(nint window, uint flags);

    [DllImport("user32.dll")]
    internal static extern nint MonitorFromPoint(Point point, uint flags);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool GetCursorPos(out Point point);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetMonitorInfoW")]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool GetMonitorInfo(nint monitor, ref MonitorInfoEx info);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "EnumDisplaySettingsW")]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool EnumDisplaySettings(string deviceName, int modeNumber, ref DevMode mode);

    /// <summary>
    /// Returns an HRESULT, where 0 is success; MonitorInterop falls back to scale 1 on anything
    /// else.
    /// </summary>
    [DllImport("shcore.dll")]
    internal static extern int GetDpiForMonitor(nint monitor, int dpiType, out uint dpiX, out uint dpiY);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool EnumWindows(EnumWindowsProc callback, nint parameter);

    /// <summary>
    /// Returning false stops EnumWindows early.
    /// </summary>
    internal delegate bool EnumWindowsProc(nint window, nint parameter);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool IsWindowVisible(nint window);

    /// <summary>
    /// command selects which related window to return, such as owner or next in z-order.
    /// </summary>
    [DllImport("user32.dll")]
    internal static extern nint GetWindow(nint window, uint command);

    /// <summary>
    /// Queues the message without waiting; SetLastError lets the caller read why a post failed.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool PostMessage(nint window, uint message, nint wParam, nint lParam);

    /// <summary>
    /// Called once per monitor by EnumDisplayMonitors; returning false stops the enumeration.
    /// </summary>
    internal delegate bool MonitorEnumProc(nint monitor, nint hdc, nint rect, nint data);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool EnumDisplayMonitors(nint hdc, nint clip, MonitorEnumProc callback, nint data);

    internal static bool TryMonitorInfo(nint monitor, out MonitorInfoEx info)
    {
        // Size must be set before the call; Device starts empty so a failed query still leaves a
        // non-null string.
        info = new MonitorInfoEx { Size = Marshal.SizeOf<MonitorInfoEx>(), Device = string.Empty };
        // A zero handle returns false without reaching the native call.
        return monitor != 0 && GetMonitorInfo(monitor, ref info);
    }
}
