/*
 * Finds running copies of one executable and asks them to close through a window they own. Inspect
 * looks up processes by file name, then keeps only those whose full image path matches and that
 * run in the installer's session. It records each match as a process id plus creation time.
 * CloseAsync takes those identities, checks them again, posts a message to each instance's tray
 * window and waits for every process to exit. Any result it cannot vouch for comes back as
 * Unknown, ManualRequired, CloseFailed or CloseTimedOut instead of an exception; only caller
 * cancellation is thrown.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace SoldaZa.Installer;

/// <summary>
/// Inspects and closes the exact Windows application selected by the desktop host
/// executable path contract.
/// </summary>
public sealed class WindowsApplicationControl : IApplicationControl
{
    /// <summary>
    /// How long CloseAsync waits for each instance after the close message. All instances wait in
    /// parallel against this same limit.
    /// </summary>
    private TimeSpan exitTimeout;
    private const uint SynchronizeAndQuery = 0x00101000;
    private const uint WaitTimeout = 0x00000102;
    /// <summary>
    /// Caps both the candidate count Inspect accepts (more gives Unknown) and the number of windows
    /// FindTrayWindow walks through.
    /// </summary>
    private const int MaxInstances = 64;
    private readonly string expectedPath;

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool DuplicateHandle(
        nint sourceProcess,
        SafeProcessHandle source,
        nint targetProcess,
        out SafeWaitHandle target,
        uint access,
        bool inherit,
        uint options
    );

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern SafeProcessHandle OpenProcess(uint access, bool inherit, uint pid);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetProcessTimes(
        SafeProcessHandle process,
        out ulong creation,
        out ulong exit,
        out ulong kernel,
        out ulong user
    );

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool QueryFullProcessImageName(
        SafeProcessHandle process,
        uint flags,
        StringBuilder path,
        ref uint size
    );

    [DllImport("kernel32.dll")]
    private static extern uint WaitForSingleObject(SafeProcessHandle process, uint timeout);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool ProcessIdToSessionId(uint pid, out uint session);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern nint FindWindowEx(nint parent, nint after, string? className, string? title);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(nint window, out uint processId);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool PostMessage(nint window, uint message, nint wParam, nint lParam);

    public WindowsApplicationControl(string executablePath, TimeSpan exitTimeout)
    {
        this.exitTimeout = exitTimeout;
        // Normalising to an absolute path lets it be compared as plain text with the absolute path
        // QueryFullProcessImageName returns; a relative argument resolves against the current
        // directory.
        expectedPath = System.IO.Path.GetFullPath(executablePath);
    }

    public ApplicationCheck Inspect()
    {
        Process[] candidates = [];
        try
        {
            // The name lookup only narrows the search. Whether a candidate really is the expected
            // program is decided later by image path and session.
            candidates = Process.GetProcessesByName(
                System.IO.Path.GetFileNameWithoutExtension(expectedPath)
            );

            // Too many candidates, or failing to learn the installer's own session, makes the
            // whole answer Unknown instead of a partial list.
            if (
                candidates.Length > MaxInstances ||
                !ProcessIdToSessionId((uint)Environment.ProcessId, out uint installerSession)
            )
                return new ApplicationCheck(
                    ApplicationCheckState.Unknown,
                    Array.Empty<ApplicationProcessIdentity>()
                );

            var matches = new List<ApplicationProcessIdentity>();
            var state = ApplicationCheckState.Clear;
            foreach (Process candidate in candidates)
            {
                using SafeProcessHandle handle = OpenProcess(
                    SynchronizeAndQuery,
                    false,
                    (uint)candidate.Id
                );
                if (handle.IsInvalid)
                {
                    // Only error 87 skips the candidate; any other open failure turns the whole
                    // check into Unknown.
                    if (Marshal.GetLastWin32Error() == 87)
                        continue;
                    return new ApplicationCheck(
                        ApplicationCheckState.Unknown,
                        Array.Empty<ApplicationProcessIdentity>()
                    );
                }

                // A zero timeout just polls. Result 0 means the process has already exited, so it
                // is skipped; WaitTimeout means it is still running.
                uint waitResult = WaitForSingleObject(handle, 0);
                if (waitResult == 0)
                    continue;
                // Any other wait result, or failing to read the creation time or session, gives
                // Unknown.
                if (
                    waitResult != WaitTimeout ||
                    !GetProcessTimes(
                        handle,
                        out ulong creation,
                        out _,
                        out _,
                        out _
                    ) ||
                    !ProcessIdToSessionId((uint)candidate.Id, out uint processSession)
                )
                    return new ApplicationCheck(
                        ApplicationCheckState.Unknown,
                        Array.Empty<ApplicationProcessIdentity>()
                    );

                // A same-named process with a different image, or one in another session, cannot
                // be closed by this code. The loop still continues, so a later failure can still
                // turn the result into Unknown.
                if (!MatchesImage(handle) || installerSession != processSession)
                {
                    state = ApplicationCheckState.ManualRequired;
                    continue;
                }

                matches.Add(new ApplicationProcessIdentity((uint)candidate.Id, creation));
            }

            // ManualRequired wins over any matches. For example, with two candidates where one
            // runs in another session, the result is ManualRequired with an empty list, even
            // though the other matched.
            if (state == ApplicationCheckState.ManualRequired)
                return new ApplicationCheck(state, Array.Empty<ApplicationProcessIdentity>());
            return matches.Count == 0
                ? ApplicationCheck.Clear
                : new ApplicationCheck(
                    ApplicationCheckState.Running,
                    matches.ToArray()
                );
        }
        catch (Exception ex) when (
            ex is Win32Exception or InvalidOperationException or UnauthorizedAccessException or System.IO.IOException
        )
        {
            return new ApplicationCheck(
                ApplicationCheckState.Unknown,
                Array.Empty<ApplicationProcessIdentity>()
            );
        }
        finally
        {
            // Every Process object from the lookup is disposed on all paths, including early
            // returns.
            foreach (Process candidate in candidates)
                candidate.Dispose();
        }
    }

    public Task<ApplicationCheckState> CloseAsync(
        IReadOnlyList<ApplicationProcessIdentity> instances,
        CancellationToken cancellationToken
    )
    {
        // If the token is already cancelled, the task ends cancelled without CloseCoreAsync
        // running.
        return Task.Run(() => CloseCoreAsync(instances, cancellationToken), cancellationToken);
    }

    private async Task<ApplicationCheckState> CloseCoreAsync(
        IReadOnlyList<ApplicationProcessIdentity> instances,
        CancellationToken cancellationToken
    )
    {
        try
        {
            var handles = new List<SafeProcessHandle>();
            try
            {
                // Every instance is reopened and rechecked before any close message is sent. If
                // one fails, none is asked to close. The creation time check rejects a different
                // process that now holds the same id.
                foreach (ApplicationProcessIdentity identity in instances)
                {
                    SafeProcessHandle handle = OpenProcess(
                        SynchronizeAndQuery,
                        false,
                        identity.ProcessId
                    );
                    if (
                        handle.IsInvalid ||
                        !MatchesImage(handle) ||
                        !MatchesIdentity(handle, identity)
                    )
                    {
                        // Handles already added are closed by the finally block; only this
                        // unlisted one needs disposing here.
                        handle.Dispose();
                        return ApplicationCheckState.ManualRequired;
                    }
                    handles.Add(handle);
                }

                // Messages go out in list order. A missing window or failed post stops the loop
                // with CloseFailed, even if earlier instances were already messaged.
                foreach (ApplicationProcessIdentity identity in instances)
                {
                    nint trayWindow = FindTrayWindow(identity.ProcessId);
                    if (trayWindow == 0 || !PostMessage(trayWindow, 0x8002, 0, 0))
                        return ApplicationCheckState.CloseFailed;
                }

                bool[] exited;
                try
                {
                    // Waits run concurrently, so the total time is about one exitTimeout, not one
                    // per instance.
                    exited = await Task.WhenAll(
                        handles.Select(
                            handle => WaitForExitAsync(handle, exitTimeout, cancellationToken)
                        )
                    );
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    // A cancellation that did not come from the caller's token is reported as a
                    // timeout. Caller cancellation is rethrown.
                    return ApplicationCheckState.CloseTimedOut;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }

                // The result is Clear only if every instance signalled exit within the timeout;
                // one false makes it CloseTimedOut.
                return exited.All(result => result)
                    ? ApplicationCheckState.Clear
                    : ApplicationCheckState.CloseTimedOut;
            }
            finally
            {
                foreach (SafeProcessHandle handle in handles)
                    handle.Dispose();
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch
        {
            // Any other failure, such as a Win32Exception from duplicating a handle, becomes
            // CloseFailed rather than escaping.
            return ApplicationCheckState.CloseFailed;
        }
    }

    private bool MatchesImage(SafeProcessHandle handle)
    {
        // The 32768-character buffer is passed with its capacity as the in/out size. Flag 0 asks
        // for a Win32-style path, which is compared case-insensitively with expectedPath.
        var path = new StringBuilder(32768);
        uint size = (uint)path.Capacity;
        return QueryFullProcessImageName(handle, 0, path, ref size) &&
            string.Equals(
                path.ToString(),
                expectedPath,
                StringComparison.OrdinalIgnoreCase
            );
    }

    /// <summary>
    /// The process must still be running and have the same creation time recorded by Inspect.
    /// </summary>
    private static bool MatchesIdentity(
        SafeProcessHandle handle,
        ApplicationProcessIdentity expected
    ) =>
        WaitForSingleObject(handle, 0) == WaitTimeout &&
        GetProcessTimes(
            handle,
            out ulong creation,
            out _,
            out _,
            out _
        ) &&
        creation == expected.StartTime;

    private static nint FindTrayWindow(uint processId)
    {
        nint window = 0;
        // Walks top-level windows titled SoldaZaTray one after another, stopping at the first
        // owned by the process. It gives 0 when none is left or after MaxInstances windows.
        for (int attempt = 0; attempt < MaxInstances; attempt++)
        {
            window = FindWindowEx(0, window, null, "SoldaZaTray");
            if (window == 0)
                return 0;
            if (
                GetWindowThreadProcessId(window, out uint ownerProcessId) != 0 &&
                ownerProcessId == processId
            )
                return window;
        }
        return 0;
    }

    /// <summary>
    /// Wraps a duplicate of the process handle so that disposing the WaitHandle closes only the
    /// copy and leaves the caller's SafeProcessHandle open.
    /// </summary>
    private sealed class ProcessWaitHandle : WaitHandle
    {
        public ProcessWaitHandle(SafeProcessHandle process)
        {
            // Source and target -1 are the current-process pseudo handle. Option 2 copies the same
            // access rights, so the access argument 0 is ignored.
            if (
                !DuplicateHandle(
                    new IntPtr(-1),
                    process,
                    new IntPtr(-1),
                    out SafeWaitHandle target,
                    0,
                    false,
                    2
                )
            )
                throw new Win32Exception(Marshal.GetLastWin32Error());
            SafeWaitHandle = target;
        }
    }

    private static async Task<bool> WaitForExitAsync(
        SafeProcessHandle process,
        TimeSpan timeout,
        CancellationToken cancellationToken
    )
    {
        using var handle = new ProcessWaitHandle(process);
        var completion = new TaskCompletionSource<bool>(
            TaskCreationOptions.RunContinuationsAsynchronously
        );
        // One-shot thread-pool wait. The callback sets true when the process signals and false
        // when the timeout elapses first.
        var registration = ThreadPool.RegisterWaitForSingleObject(
            handle,
            (_, timedOut) => completion.TrySetResult(!timedOut),
            null,
            timeout,
            true
        );
        // Cancellation completes the task as cancelled, which surfaces as an
        // OperationCanceledException from the await.
        var cancellation = cancellationToken.Register(
            () => completion.TrySetCanceled(cancellationToken)
        );
        try
        {
            return await completion.Task;
        }
        finally
        {
            // Unregistering and disposing the registration stop a late callback or token from
            // touching the completion after the handle is disposed.
            registration.Unregister(null);
            cancellation.Dispose();
        }
    }
}
