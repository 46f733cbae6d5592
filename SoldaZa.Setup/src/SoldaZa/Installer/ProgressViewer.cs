using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace SoldaZa.Installer;

/// <summary>
/// The read-only progress window that an updating installer starts in a signed-in person's
/// session: `--progress-view PIPE PID STARTTIME`. It follows the installer's messages on the pipe
/// and closes on its own when the run is over or can no longer be followed.
/// </summary>
internal static class ProgressViewer
{
    [DllImport("kernel32", SetLastError = true)]
    private static extern bool GetNamedPipeServerProcessId(SafePipeHandle pipe, out uint processId);

    /// <summary>
    /// 0 after the window closed, 1 when the installer could not be reached or was not the one
    /// named, 2 for malformed arguments.
    /// </summary>
    public static int Run(string[] args)
    {
        if (args.Length != 4 || !args[1].StartsWith("SoldaZa.Progress.", StringComparison.Ordinal) || args[1].Length > 64 ||
            !uint.TryParse(args[2], NumberStyles.None, CultureInfo.InvariantCulture, out var pid) ||
            !long.TryParse(args[3], NumberStyles.None, CultureInfo.InvariantCulture, out var started))
            return 2;
        using var pipe = new NamedPipeClientStream(".", args[1], PipeDirection.In);
        try
        {
            pipe.Connect(15000);
            // The pipe must be served by the installer that started this viewer: same id, and the
            // same start time, so a process that reused the id does not count.
            if (!GetNamedPipeServerProcessId(pipe.SafePipeHandle, out var server) || server != pid) return 1;
            using var installer = Process.GetProcessById((int)pid);
            if (installer.StartTime.ToUniversalTime().ToFileTimeUtc() != started) return 1;
        }
        catch (Exception exception) when (exception is TimeoutException or IOException or ArgumentException or
            InvalidOperationException or UnauthorizedAccessException or System.ComponentModel.Win32Exception)
        {
            return 1;
        }
        var turkish = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "tr";
        // Per-monitor DPI awareness (PerMonitorV2) comes from app.config and app.manifest.
        Application.EnableVisualStyles();
        using var window = new InstallerWindow(turkish, "", readOnly: true);
        window.Render(new InstallerProgress(InstallerOperation.Update, turkish));
        var reader = new Thread(() => Follow(pipe, window, turkish)) { IsBackground = true, Name = "Progress reader" };
        window.Shown += (_, _) => reader.Start();
        Application.Run(window);
        return 0;
    }

    /// <summary>
    /// Runs on the reader thread; the window is touched only through Post.
    /// </summary>
    private static void Follow(Stream pipe, InstallerWindow window, bool turkish)
    {
        InstallerProgress? last = null;
        try
        {
            while (ProgressMessage.ReadFrom(pipe) is { } message)
            {
                if (message.Complete)
                {
                    // The final state stays on screen for a moment before the window goes.
                    Post(window, () => CloseLater(window, 5000));
                    return;
                }
                var progress = InstallerProgress.FromSnapshot(message.Snapshot ?? throw new InvalidDataException("Missing progress"), turkish);
                last = progress;
                Post(window, () =>
                {
                    window.SetVersion(message.Version);
                    window.Render(progress);
                });
            }
        }
        catch (Exception exception) when (exception is IOException or InvalidDataException or ObjectDisposedException)
        {
        }
        // The installer went away or sent something unreadable: the result can no longer be
        // followed.
        var final = last ?? new InstallerProgress(InstallerOperation.Update, turkish);
        Post(window, () =>
        {
            final.ProgressUnavailable();
            window.Render(final);
            CloseLater(window, 10000);
        });
    }

    private static void CloseLater(InstallerWindow window, int milliseconds)
    {
        var timer = new System.Windows.Forms.Timer { Interval = milliseconds };
        timer.Tick += (_, _) =>
        {
            timer.Dispose();
            window.CloseObserver();
        };
        timer.Start();
    }

    private static void Post(InstallerWindow window, Action action)
    {
        try
        {
            if (window.IsHandleCreated && !window.IsDisposed) window.BeginInvoke(action);
        }
        catch (InvalidOperationException)
        {
        }
    }
}
