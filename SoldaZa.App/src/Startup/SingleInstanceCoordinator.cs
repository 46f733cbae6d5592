using System.IO;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;

namespace SoldaZa.App.Startup;

/// <summary>
/// Keeps one SoldaZa per user session. The first launch owns a named mutex and listens on a
/// current-user pipe; a later launch finds the mutex taken and hands its request over the pipe
/// instead of opening a second window.
/// </summary>
public sealed class SingleInstanceCoordinator : IDisposable
{
    /// <summary>
    /// The hand-off request: the magic bytes, then one action byte. The owner answers with one
    /// byte, Accepted when it took the request.
    /// </summary>
    internal static ReadOnlySpan<byte> Magic => "SZI1"u8;
    internal const byte ActionWake = 0;
    internal const byte ActionShow = 1;
    internal const byte Accepted = 1;
    internal const byte Refused = 0;
    private static readonly TimeSpan HandOffTimeout = TimeSpan.FromSeconds(5);

    private readonly string _pipeName;
    private readonly Mutex _mutex;
    private readonly CancellationTokenSource _lifetime = new();
    private Task? _listener;
    private bool _disposed;

    private SingleInstanceCoordinator(string pipeName, Mutex mutex)
    {
        _pipeName = pipeName;
        _mutex = mutex;
    }

    /// <summary>
    /// One name per user and session: pipe names are machine-wide, so the user is part of the
    /// name, hashed because account names may hold characters a pipe name cannot.
    /// </summary>
    public static string GetPipeName()
        => BuildPipeName(Environment.UserDomainName + "\\" + Environment.UserName,
            System.Diagnostics.Process.GetCurrentProcess().SessionId);

    internal static string BuildPipeName(string user, int sessionId)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(user.ToUpperInvariant()));
        return $"SoldaZa.Instance.{Convert.ToHexString(hash, 0, 8)}.{sessionId}";
    }

    /// <summary>
    /// Null when another process already owns the instance for this name.
    /// </summary>
    public static SingleInstanceCoordinator? TryAcquire(string pipeName)
    {
        var mutex = new Mutex(true, "Local\\" + pipeName, out var createdNew);
        if (!createdNew)
        {
            mutex.Dispose();
            return null;
        }
        return new SingleInstanceCoordinator(pipeName, mutex);
    }

    /// <summary>
    /// True only when the owner answered that it took the request; false when it could not be
    /// reached in time or refused (for example because it is exiting).
    /// </summary>
    public static async Task<bool> NotifyExistingAsync(string pipeName, bool showWindow)
    {
        using var timeout = new CancellationTokenSource(HandOffTimeout);
        try
        {
            await using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut,
                PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
            await pipe.ConnectAsync(timeout.Token);
            var request = new byte[Magic.Length + 1];
            Magic.CopyTo(request);
            request[^1] = showWindow ? ActionShow : ActionWake;
            await pipe.WriteAsync(request, timeout.Token);
            await pipe.FlushAsync(timeout.Token);
            var answer = new byte[1];
            return await pipe.ReadAsync(answer, timeout.Token) == 1 && answer[0] == Accepted;
        }
        catch (Exception error) when (error is IOException or OperationCanceledException
            or TimeoutException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// Serves hand-offs until disposed. A show request runs <paramref name="activate"/>; a failure
    /// there refuses that one request. <paramref name="failed"/> hears a failure of the listener
    /// itself, after which it stops.
    /// </summary>
    public void Listen(Func<CancellationToken, Task> activate, Action<Exception> failed)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        if (_listener is not null)
            throw new InvalidOperationException("The instance is already listening.");
        _listener = Task.Run(() => ListenAsync(activate, failed, _lifetime.Token));
    }

    private async Task ListenAsync(Func<CancellationToken, Task> activate, Action<Exception> failed,
        CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            NamedPipeServerStream pipe;
            try
            {
                pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                failed(error);
                return;
            }
            await using (pipe)
            {
                try
                {
                    await pipe.WaitForConnectionAsync(token);
                    await ServeAsync(pipe, activate, token);
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    return;
                }
                catch (IOException)
                {
                    // The caller went away mid hand-off; the next launch gets a fresh pipe.
                }
            }
        }
    }

    private static async Task ServeAsync(NamedPipeServerStream pipe, Func<CancellationToken, Task> activate,
        CancellationToken token)
    {
        using var bound = CancellationTokenSource.CreateLinkedTokenSource(token);
        bound.CancelAfter(HandOffTimeout);
        var request = new byte[Magic.Length + 1];
        await pipe.ReadExactlyAsync(request, bound.Token);
        var answer = Refused;
        if (IsRequest(request, out var show))
        {
            try
            {
                if (show)
                    await activate(bound.Token);
                answer = Accepted;
            }
            catch (Exception) when (!token.IsCancellationRequested)
            {
                answer = Refused;
            }
        }
        await pipe.WriteAsync(new[] { answer }, bound.Token);
        await pipe.FlushAsync(bound.Token);
    }

    internal static bool IsRequest(ReadOnlySpan<byte> request, out bool show)
    {
        show = false;
        if (request.Length != Magic.Length + 1 || !request[..Magic.Length].SequenceEqual(Magic))
            return false;
        var action = request[^1];
        show = action == ActionShow;
        return action is ActionShow or ActionWake;
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;
        _lifetime.Cancel();
        try
        {
            _mutex.ReleaseMutex();
        }
        catch (ApplicationException)
        {
            // Not owned by this thread (App takes and frees it on the UI thread): the handle is
            // closed all the same, and the process exit frees the mutex.
        }
        _mutex.Dispose();
    }
}
