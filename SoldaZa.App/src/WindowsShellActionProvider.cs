using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using SoldaZa.Presentation;

namespace SoldaZa.App;

/// <summary>
/// Process actions the desktop shell performs itself: select a file in Explorer, ask a process's
/// top-level windows to close, and start a process again (elevated through the consent prompt
/// when asked). A process is named by pid and creation time (FILETIME, UTC), so a reused pid is
/// refused instead of acted on.
/// </summary>
public sealed class WindowsShellActionProvider : IShellActionProvider
{
    private const uint WmClose = 0x0010;
    private const uint GwOwner = 4;
    private const uint ProcessQueryLimitedInformation = 0x1000;
    private const int ErrorAccessDenied = 5;
    private const int ErrorInvalidParameter = 87;
    private const int ErrorCancelled = 1223;
    private const int ErrorFileNotFound = 2;
    private const int ErrorPathNotFound = 3;

    public bool IsAvailable => true;

    public ShellActionResult RevealInExplorer(string? imagePath)
    {
        if (string.IsNullOrWhiteSpace(imagePath) || !Path.IsPathFullyQualified(imagePath) || !File.Exists(imagePath))
            return ShellActionResult.NotFound;
        var hr = SHParseDisplayName(imagePath, 0, out var item, 0, out _);
        if (hr < 0) return ShellActionResult.Failed("SHParseDisplayName 0x" + hr.ToString("X8"));
        try
        {
            // No child list: the folder opens with the item itself selected.
            hr = SHOpenFolderAndSelectItems(item, 0, 0, 0);
            return hr < 0 ? ShellActionResult.Failed("SHOpenFolderAndSelectItems 0x" + hr.ToString("X8")) : ShellActionResult.Ok(1);
        }
        finally
        {
            Marshal.FreeCoTaskMem(item);
        }
    }

    public ShellActionResult CloseMainWindows(uint pid, long processStartTime)
    {
        var identity = CheckIdentity(pid, processStartTime);
        if (identity is not null) return identity;
        var windows = new List<nint>();
        NativeWindowing.EnumWindows((window, _) =>
        {
            // Only visible, unowned top-level windows: what the user sees as the program's windows.
            if (NativeWindowing.GetWindowThreadProcessId(window, out var owner) != 0 && owner == pid
                && NativeWindowing.IsWindowVisible(window) && NativeWindowing.GetWindow(window, GwOwner) == 0)
                windows.Add(window);
            return true;
        }, 0);
        if (windows.Count == 0) return ShellActionResult.NoWindow;
        var posted = windows.Count(window => NativeWindowing.PostMessage(window, WmClose, 0, 0));
        if (posted > 0) return ShellActionResult.Ok(posted);
        // A higher-integrity process drops messages from this one (UIPI).
        return Marshal.GetLastWin32Error() == ErrorAccessDenied
            ? ShellActionResult.PermissionDenied()
            : ShellActionResult.Failed("PostMessage " + Marshal.GetLastWin32Error());
    }

    public Task<ShellActionResult> RelaunchAsync(RelaunchRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!Path.IsPathFullyQualified(request.ImagePath) || !File.Exists(request.ImagePath))
            return Task.FromResult(ShellActionResult.NotFound);
        var start = new ProcessStartInfo(request.ImagePath)
        {
            Arguments = ArgumentsOf(request.CommandLine),
            WorkingDirectory = Path.GetDirectoryName(request.ImagePath) ?? string.Empty,
            UseShellExecute = true,
        };
        if (request.Elevated) start.Verb = "runas";
        try
        {
            using var process = Process.Start(start);
            return Task.FromResult(ShellActionResult.Ok(1));
        }
        catch (Win32Exception error) when (error.NativeErrorCode == ErrorCancelled)
        {
            // The user declined the consent prompt.
            return Task.FromResult(ShellActionResult.PermissionDenied(error.Message));
        }
        catch (Win32Exception error) when (error.NativeErrorCode is ErrorFileNotFound or ErrorPathNotFound)
        {
            return Task.FromResult(ShellActionResult.NotFound);
        }
        catch (Win32Exception error) when (error.NativeErrorCode == ErrorAccessDenied)
        {
            return Task.FromResult(ShellActionResult.PermissionDenied(error.Message));
        }
        catch (Exception error) when (error is Win32Exception or InvalidOperationException)
        {
            return Task.FromResult(ShellActionResult.Failed(error.Message));
        }
    }

    /// <summary>
    /// The command line as captured names the program first (quoted or not); the arguments are
    /// what follows it. Example: <c>"C:\A B\x.exe" -y</c> gives <c>-y</c>.
    /// </summary>
    internal static string ArgumentsOf(string commandLine)
    {
        var line = commandLine.TrimStart();
        if (line.Length == 0) return string.Empty;
        int end;
        if (line[0] == '"')
        {
            end = line.IndexOf('"', 1);
            end = end < 0 ? line.Length : end + 1;
        }
        else
        {
            end = line.IndexOfAny([' ', '\t']);
            if (end < 0) end = line.Length;
        }
        return line[end..].Trim();
    }

    /// <summary>Null when pid and creation time still name the same live process.</summary>
    private static ShellActionResult? CheckIdentity(uint pid, long processStartTime)
    {
        using var handle = OpenProcess(ProcessQueryLimitedInformation, false, pid);
        if (handle.IsInvalid)
        {
            return Marshal.GetLastWin32Error() switch
            {
                ErrorAccessDenied => ShellActionResult.PermissionDenied(),
                ErrorInvalidParameter => ShellActionResult.NotFound,
                var code => ShellActionResult.Failed("OpenProcess " + code)
            };
        }
        if (!GetProcessTimes(handle, out var created, out _, out _, out _))
            return ShellActionResult.Failed("GetProcessTimes " + Marshal.GetLastWin32Error());
        return created == processStartTime ? null : ShellActionResult.IdentityMismatch;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern Microsoft.Win32.SafeHandles.SafeProcessHandle OpenProcess(uint access, bool inherit, uint pid);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetProcessTimes(Microsoft.Win32.SafeHandles.SafeProcessHandle process,
        out long creation, out long exit, out long kernel, out long user);

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHParseDisplayName(string name, nint bindContext, out nint item, uint sfgaoIn, out uint sfgaoOut);

    [DllImport("shell32.dll")]
    private static extern int SHOpenFolderAndSelectItems(nint folder, uint count, nint items, uint flags);
}
