using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.App;

/// <summary>
/// Reads the foreground window's process, its rectangle and the rectangle of the monitor it is on.
/// </summary>
public sealed class WindowsForegroundWindowProbe : IForegroundWindowProbe
{
    public ForegroundWindowSnapshot Read()
    {
        var window = NativeWindowing.GetForegroundWindow();
        if (window == 0)
            return ForegroundWindowSnapshot.NoWindow;
        NativeWindowing.GetWindowThreadProcessId(window, out var pid);
        if (pid == 0)
            return ForegroundWindowSnapshot.None;
        ScreenRect? bounds = NativeWindowing.GetWindowRect(window, out var rect)
            ? new ScreenRect(rect.Left, rect.Top, rect.Right, rect.Bottom) : null;
        var monitor = NativeWindowing.MonitorFromWindow(window, NativeWindowing.MonitorDefaultToNull);
        ScreenRect? screen = NativeWindowing.TryMonitorInfo(monitor, out var info)
            ? new ScreenRect(info.Monitor.Left, info.Monitor.Top, info.Monitor.Right, info.Monitor.Bottom) : null;
        // The desktop itself (the shell window) is in front: no game is.
        var kind = window == NativeWindowing.GetShellWindow() ? ForegroundKind.Shell : ForegroundKind.Window;
        return new ForegroundWindowSnapshot(pid, bounds, screen) { Kind = kind };
    }
}
