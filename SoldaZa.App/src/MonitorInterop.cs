namespace SoldaZa.App;

/// <summary>
/// The monitor a window or the cursor is on, with its work area and DPI scale, for the UI scale.
/// </summary>
internal static class MonitorInterop
{
    private const int MdtEffectiveDpi = 0;
    private const uint MonitorInfoPrimary = 1;

    internal static nint MonitorOf(nint window)
        => NativeWindowing.MonitorFromWindow(window, NativeWindowing.MonitorDefaultToNearest);

    internal static bool TryAtCursor(out MonitorWorkArea work)
    {
        work = default;
        return NativeWindowing.GetCursorPos(out var point) &&
            TryFor(NativeWindowing.MonitorFromPoint(point, NativeWindowing.MonitorDefaultToPrimary), out work);
    }

    internal static bool TryForWindow(nint window, out MonitorWorkArea work)
    {
        work = default;
        return window != 0 && TryFor(MonitorOf(window), out work);
    }

    /// <summary>Every connected monitor, in the order the system enumerates them.</summary>
    internal static IReadOnlyList<MonitorWorkArea> All()
    {
        var monitors = new List<nint>();
        NativeWindowing.EnumDisplayMonitors(0, 0, (monitor, _, _, _) => { monitors.Add(monitor); return true; }, 0);
        var result = new List<MonitorWorkArea>(monitors.Count);
        foreach (var monitor in monitors)
            if (TryFor(monitor, out var work))
                result.Add(work);
        return result;
    }

    private static bool TryFor(nint monitor, out MonitorWorkArea work)
    {
        work = default;
        if (!NativeWindowing.TryMonitorInfo(monitor, out var info))
            return false;
        // 96 DPI is scale 1; a failed query (before Windows 8.1) leaves it at 1.
        var scale = NativeWindowing.GetDpiForMonitor(monitor, MdtEffectiveDpi, out var dpiX, out _) == 0 && dpiX > 0
            ? dpiX / 96d : 1d;
        work = new MonitorWorkArea(monitor, info.Device, info.Monitor, info.Work, scale,
            (info.Flags & MonitorInfoPrimary) != 0);
        return true;
    }
}
