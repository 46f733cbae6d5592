using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.App;

/// <summary>
/// The refresh rate of the monitor that shows the process: its foreground window's monitor when it
/// is in front, otherwise the monitor of its first visible top-level window.
/// </summary>
public sealed class WindowsDisplayRefreshProbe : IDisplayRefreshProbe
{
    public uint? ReadMillihertz(uint pid)
    {
        var window = WindowOf(pid);
        if (window == 0)
            return null;
        var monitor = NativeWindowing.MonitorFromWindow(window, NativeWindowing.MonitorDefaultToNearest);
        if (!NativeWindowing.TryMonitorInfo(monitor, out var info))
            return null;
        var mode = new NativeWindowing.DevMode
        {
            Size = (ushort)System.Runtime.InteropServices.Marshal.SizeOf<NativeWindowing.DevMode>(),
            DeviceName = string.Empty,
            FormName = string.Empty
        };
        if (!NativeWindowing.EnumDisplaySettings(info.Device, NativeWindowing.EnumCurrentSettings, ref mode))
            return null;
        // 0 and 1 mean "hardware default"; no rate can be told from them.
        return mode.DisplayFrequency > 1 ? mode.DisplayFrequency * 1000 : null;
    }

    private static nint WindowOf(uint pid)
    {
        var foreground = NativeWindowing.GetForegroundWindow();
        if (foreground != 0 && NativeWindowing.GetWindowThreadProcessId(foreground, out var owner) != 0 && owner == pid)
            return foreground;
        nint found = 0;
        NativeWindowing.EnumWindows((window, _) =>
        {
            NativeWindowing.GetWindowThreadProcessId(window, out var windowPid);
            if (windowPid != pid || !NativeWindowing.IsWindowVisible(window))
                return true;
            found = window;
            return false;
        }, 0);
        return found;
    }
}
