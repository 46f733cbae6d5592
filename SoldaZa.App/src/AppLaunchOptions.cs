using System.Diagnostics;

namespace SoldaZa.App;

/// <summary>Startup launch policy, kept free of any WPF/UI dependency so it
/// stays unit-testable alongside the other startup policies.</summary>
internal readonly record struct AppLaunchOptions(bool StartInTray, bool PriorityFailed)
{
    /// <summary>Both <c>--startup</c> and <c>--start-in-tray</c> start the
    /// app in the tray.</summary>
    internal static bool StartsInTray(string[] args)
        => args.Contains("--startup", StringComparer.OrdinalIgnoreCase)
           || args.Contains("--start-in-tray", StringComparer.OrdinalIgnoreCase);

    /// <summary>Lowers the process priority for <c>--startup</c> launches. If the
    /// operating system denies it, startup degrades with one visible notice;
    /// it never retries or escalates.</summary>
    internal static AppLaunchOptions Prepare(
        string[] args,
        Action<ProcessPriorityClass> setPriority)
    {
        // Only --startup lowers priority; --start-in-tray just hides the window.
        bool startup = args.Contains("--startup", StringComparer.OrdinalIgnoreCase);
        bool startsInTray = StartsInTray(args);
        if (startup)
        {
            // Only the listed OS and permission exceptions are caught; any other exception from
            // setPriority propagates.
            try { setPriority(ProcessPriorityClass.BelowNormal); }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception
                or InvalidOperationException or NotSupportedException
                or UnauthorizedAccessException or System.Security.SecurityException)
            {
                // StartInTray is kept even when the priority change fails.
                return new(startsInTray, true);
            }
        }
        return new(startsInTray, false);
    }
}
