/*
 * A one-shot HTTP listener on a random loopback port that receives the browser's redirect after
 * sign-in. It creates its own state and PKCE verifier and stops after 21 minutes or when the
 * caller's token cancels. Connections that are invalid get a 400 and are skipped until a valid
 * callback arrives.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SoldaZa.Presentation.Accounts;

public sealed class LoopbackLogin : IDisposable
{
    public static readonly TimeSpan MaximumLifetime = TimeSpan.FromMinutes(21);
    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _lifetime;
    /// <summary>
    /// Set to 1 by the first ReceiveAsync, so a second call throws CallbackRejected.
    /// </summary>
    private int _consumed;
    public string State { get; } = DesktopAuthProtocol.RandomSecret();
    public string Verifier { get; } = DesktopAuthProtocol.RandomSecret();
    public string CodeChallenge => DesktopAuthProtocol.Challenge(Verifier);
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
    public string RedirectUri { get; }

    public LoopbackLogin(CancellationToken cancellationToken)
    {
        _lifetime = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        _lifetime.CancelAfter(MaximumLifetime);
        // Port 0 lets the OS pick a free port, and binding to loopback keeps the listener off
        // other interfaces. The chosen port is then built into RedirectUri.
        _listener = new TcpListener(IPAddress.Loopback, 0);
        _listener.Start(8);
        RedirectUri = $"http://127.0.0.1:{Port}/callback";
        // Stopping the listener on cancellation makes a pending accept fail. The outer catch in
        // ReceiveAsync turns that failure into OperationCanceledException.
        _lifetime.Token.Register(_listener.Stop);
    }

    public async Task<string> ReceiveAsync()
    {
        if (Interlocked.Exchange(ref _consumed, 1) != 0) throw new AccountException(AccountFailure.CallbackRejected);
        try
        {
            // Caps the number of connections handled. After 128 that carry no usable callback, the
            // login is rejected.
            for (var attempt = 0; attempt < 128; attempt++)
            {
                using var socket = await _listener.AcceptTcpClientAsync(_lifetime.Token).ConfigureAwait(false);
                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
                // Each connection gets two seconds to send its header and receive the reply, so a
                // silent client cannot stall the loop.
                timeout.CancelAfter(TimeSpan.FromSeconds(2));
                try
                {
                    var stream = socket.GetStream();
                    var buffer = new byte[8192];
                    var length = 0;
                    string? code = null;
                    // Reads until a blank line appears or 8192 bytes arrive. A full buffer without
                    // a blank line leaves code null and gets a 400.
                    while (length < buffer.Length)
                    {
                        var read = await stream.ReadAsync(buffer.AsMemory(length), timeout.Token).ConfigureAwait(false);
                        if (read == 0) break;
                        length += read;
                        var header = Encoding.ASCII.GetString(buffer, 0, length);
                        if (header.Contains("\r\n\r\n", StringComparison.Ordinal))
                        {
                            // Checked on the raw bytes because ASCII decoding turns non-ASCII
                            // bytes into '?', which would hide them from ParseCallback's own
                            // check.
                            if (buffer.AsSpan(0, length).IndexOfAnyInRange((byte)128, (byte)255) >= 0) break;
                            code = DesktopAuthProtocol.ParseCallback(header, Port, State);
                            break;
                        }
                    }
                    var body = code is null ? "Invalid callback." : "SoldaZa: this window can be closed.";
                    // Content-Length uses body.Length, which equals the byte count because both
                    // bodies are ASCII.
                    var bytes = Encoding.ASCII.GetBytes($"HTTP/1.1 {(code is null ? "400 Bad Request" : "200 OK")}\r\nContent-Type: text/plain; charset=utf-8\r\nCache-Control: no-store\r\nReferrer-Policy: no-referrer\r\nConnection: close\r\nContent-Length: {body.Length}\r\n\r\n{body}");
                    await stream.WriteAsync(bytes, timeout.Token).ConfigureAwait(false);
                    // If the overall lifetime ended while replying, cancellation wins over any
                    // code just read.
                    _lifetime.Token.ThrowIfCancellationRequested();
                    if (code is { Length: > 0 }) return code;
                    // An empty code means the user denied access. AccountException is not caught
                    // by the per-connection catch, so it ends ReceiveAsync.
                    if (code is not null) throw new AccountException(AccountFailure.Cancelled);
                }
                catch (Exception exception) when (exception is IOException or SocketException or OperationCanceledException)
                {
                    // A broken connection or a two-second timeout only drops that client, unless
                    // the whole login lifetime has ended.
                    _lifetime.Token.ThrowIfCancellationRequested();
                }
            }
            throw new AccountException(AccountFailure.CallbackRejected);
        }
        catch (Exception exception) when ((exception is SocketException or ObjectDisposedException) && _lifetime.IsCancellationRequested) { throw new OperationCanceledException(_lifetime.Token); }
        finally { _listener.Stop(); }
    }
    public void Dispose()
    {
        _lifetime.Cancel();
        _listener.Stop();
        _lifetime.Dispose();
    }
}
