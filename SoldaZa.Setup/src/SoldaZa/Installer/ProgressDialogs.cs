using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SoldaZa.Installer;

/// <summary>
/// During an automatic update, shows the progress viewer to each signed-in person named in the
/// hand-off: one viewer process per session, fed over its own pipe that only that person may read.
/// </summary>
internal sealed class ProgressDialogs : IDisposable
{
    private const string PipePrefix = "SoldaZa.Progress.";
    private readonly List<Viewer> viewers = [];
    private readonly Action<string> log;
    private string version = "";

    private sealed record Viewer(NamedPipeServerStream Pipe, Process Process);

    private ProgressDialogs(Action<string> log) => this.log = log;

    /// <summary>
    /// A session that cannot be reached is logged and skipped, so the others still get a viewer.
    /// </summary>
    public static async Task<ProgressDialogs> StartAsync(UpdateSession update, Action<string> log, CancellationToken cancellationToken)
    {
        var sessions = await Task.Run(update.ReadUiSessions, cancellationToken);
        var dialogs = new ProgressDialogs(log);
        try
        {
            foreach (var session in sessions)
            {
                try
                {
                    if (await StartViewerAsync(session, cancellationToken) is { } viewer) dialogs.viewers.Add(viewer);
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    log($"UPDATE_PROGRESS_SESSION_FAILED: session={session.SessionId}; hr=0x{exception.HResult:X8}");
                }
            }
            return dialogs;
        }
        catch
        {
            dialogs.Dispose();
            throw;
        }
    }

    private static async Task<Viewer?> StartViewerAsync(UpdateUiSession session, CancellationToken cancellationToken)
    {
        // No signed-in person in that session means no viewer there.
        using var token = await Task.Run(() => ProgressUserSession.Open(session), cancellationToken);
        if (token is null) return null;
        await Task.Run(() =>
        {
            ProgressUserSession.AllowRuntimeRead(session.Sid);
            ProgressUserSession.AllowProcessObservation(session.Sid);
        }, cancellationToken);
        var name = PipePrefix + Guid.NewGuid().ToString("N");
        // Only that person may read the pipe; SYSTEM owns it.
        var security = new PipeSecurity();
        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(session.Sid),
            PipeAccessRights.Read | PipeAccessRights.Synchronize, AccessControlType.Allow));
        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
            PipeAccessRights.FullControl, AccessControlType.Allow));
        var pipe = new NamedPipeServerStream(name, PipeDirection.Out, 1, PipeTransmissionMode.Byte,
            PipeOptions.Asynchronous, 0, 65536, security);
        Process? process = null;
        try
        {
            process = ProgressUserSession.Launch(token, name);
            // The viewer connects as soon as it starts; one that does not within 15 seconds is
            // given up.
            using var wait = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            wait.CancelAfter(TimeSpan.FromSeconds(15));
            await pipe.WaitForConnectionAsync(wait.Token);
            return new Viewer(pipe, process);
        }
        catch
        {
            process?.Dispose();
            pipe.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Sends the current progress to every viewer. A viewer whose pipe broke is dropped; the first
    /// such failure is rethrown after the others were served.
    /// </summary>
    public void Publish(string productVersion, InstallerProgress progress)
    {
        version = productVersion;
        Send(new ProgressMessage(productVersion, progress.Snapshot(), false));
    }

    /// <summary>
    /// Tells every viewer the run is over and waits up to 10 seconds for them to close.
    /// </summary>
    public async Task CompleteAsync()
    {
        try
        {
            Send(new ProgressMessage(version, null, true));
        }
        finally
        {
            using var wait = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            foreach (var viewer in viewers)
            {
                try
                {
                    await viewer.Process.WaitForExitAsync(wait.Token);
                }
                catch (OperationCanceledException)
                {
                    log($"UPDATE_PROGRESS_VIEWER_OPEN: pid={viewer.Process.Id}");
                }
            }
            Dispose();
        }
    }

    private void Send(ProgressMessage message)
    {
        Exception? failure = null;
        foreach (var viewer in viewers.ToArray())
        {
            try
            {
                message.WriteTo(viewer.Pipe);
            }
            catch (Exception exception) when (exception is IOException or ObjectDisposedException or InvalidOperationException)
            {
                failure ??= exception;
                viewers.Remove(viewer);
                viewer.Pipe.Dispose();
                viewer.Process.Dispose();
            }
        }
        if (failure is not null) throw failure;
    }

    public void Dispose()
    {
        foreach (var viewer in viewers)
        {
            viewer.Pipe.Dispose();
            viewer.Process.Dispose();
        }
        viewers.Clear();
    }
}
