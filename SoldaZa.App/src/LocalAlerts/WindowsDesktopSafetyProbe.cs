/*
 * Gathers the desktop conditions that decide whether an alert may appear: the shell's notification
 * state, the kind of foreground window and whether it covers its monitor, plus the lock and
 * suspend flags the caller passes in. If either native query fails, a fallback value is used
 * instead of letting the exception escape.
 */
using System.Runtime.InteropServices;
using SoldaZa.Presentation.LocalAlerts;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.App.LocalAlerts;

internal static class WindowsDesktopSafetyProbe
{
    private const int QunsAcceptsNotifications = 5;

    [DllImport("shell32.dll")]
    private static extern int SHQueryUserNotificationState(out int state);

    public static DesktopSafetySnapshot Read(
        IForegroundWindowProbe foreground,
        bool sessionLocked,
        bool suspended)
    {
        ForegroundWindowSnapshot window;
        try
        {
            window = foreground.Read();
        }
        catch (Exception ex) when (ex is ExternalException or EntryPointNotFoundException or DllNotFoundException)
        {
            // A failed foreground query is treated as if there were no foreground window.
            window = ForegroundWindowSnapshot.None;
        }

        return new DesktopSafetySnapshot(
            ReadNotificationState(), window.Kind,
            window.CoversMonitor, sessionLocked, suspended);
    }

    /// <summary>
    /// A negative HRESULT means the query failed and gives Unknown. Otherwise only the
    /// accepts-notifications state gives Accepts, and every other state counts as Busy.
    /// </summary>
    internal static NotificationAcceptance Map(int result, int state) =>
        result < 0 ? NotificationAcceptance.Unknown
        : state == QunsAcceptsNotifications ? NotificationAcceptance.Accepts
        : NotificationAcceptance.Busy;

    private static NotificationAcceptance ReadNotificationState()
    {
        try
        {
            return Map(SHQueryUserNotificationState(out var state), state);
        }
        catch (Exception ex) when (ex is EntryPointNotFoundException or DllNotFoundException)
        {
            return NotificationAcceptance.Unknown;
        }
    }
}
