/*
 * A background loop accepts relay connections on this user's named pipe, makes the newest one
 * current, sends it the enabled flag and starts a reader for it. Requests take an id from an
 * interlocked counter, register a completion source in the pending map, write a length-prefixed
 * frame under a one-slot semaphore, and wait for a "result" message carrying the same id. The gate
 * lock guards the current connection, the pending map and the enabled flag. Drop clears the
 * connection, disposes it and cancels every waiting request; disposal cancels the lifetime token,
 * drops the connection, then awaits the listen loop.
 */
using System.Buffers.Binary;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Text.Json.Nodes;
using SoldaZa.Presentation.Memory;

namespace SoldaZa.App;

/// <summary>
/// The link to the browser extension. The extension's native-messaging relay
/// (<see cref="BrowserMemoryRegistration.HostExecutable"/>) connects to this user's pipe and
/// forwards messages in the browser's own framing: a 4-byte little-endian length, then UTF-8 JSON.
/// The latest connection is the extension; requests carry an id and wait for the result with that
/// id. The extension may ask for the setup guide (<c>{"type":"open_setup"}</c>).
/// </summary>
internal sealed class BrowserMemoryBridge : IBrowserMemoryOptimizer, IAsyncDisposable
{
    /// <summary>
    /// Upper bound on an incoming body: 1 &lt;&lt; 20 is 1,048,576 bytes, and ReadAsync treats a
    /// larger or non-positive length header as a protocol break.
    /// </summary>
    internal const int MaxMessageBytes = 1 << 20;
    /// <summary>
    /// Added to the caller's token in RequestAsync; when it runs out, the request returns null as
    /// if no extension answered.
    /// </summary>
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

    private readonly string _pipeName;
    /// <summary>
    /// Cancelled by DisposeAsync; ends the listen loop, the readers and every request waiting
    /// through the linked token.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Guards _connection, _pending and _enabled; nothing is awaited while it is held.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Request id to the source its caller awaits; RequestAsync removes its own entry in its
    /// finally block.
    /// </summary>
    private readonly Dictionary<long, TaskCompletionSource<JsonObject>> _pending = [];
    /// <summary>
    /// One writer at a time, so frames from concurrent senders never interleave on the pipe.
    /// </summary>
    private readonly SemaphoreSlim _write = new(1, 1);
    private readonly Task _listen;
    private Stream? _connection;
    private long _nextId;
    /// <summary>
    /// Last value given to SetEnabled; the listen loop sends it to each new connection.
    /// </summary>
    private bool _enabled;

    /// <summary>
    /// User name plus Windows session id gives each desktop session of each user its own pipe.
    /// </summary>
    public BrowserMemoryBridge() : this("SoldaZa.Browser." + Environment.UserName + "." + System.Diagnostics.Process.GetCurrentProcess().SessionId) { }

    internal BrowserMemoryBridge(string pipeName)
    {
        _pipeName = pipeName;
        // Listening starts at construction on the thread pool and runs until DisposeAsync.
        _listen = Task.Run(ListenAsync);
    }

    public event EventHandler? ConnectionChanged;
    public event EventHandler? SetupRequested;

    public bool IsConnected { get { lock (_gate) return _connection is not null; } }

    public async Task<BrowserMemoryResult> DiscardAsync(int limit, CancellationToken token)
    {
        var reply = await RequestAsync(new JsonObject { ["type"] = "discard", ["limit"] = limit }, token).ConfigureAwait(false);
        // A null reply covers no connection, a connection dropped before the reply, and a timeout.
        if (reply is null) return new BrowserMemoryResult("BROWSER_NOT_CONNECTED");
        // Missing fields fall back: the reason to BROWSER_PROTOCOL_ERROR, the counts to 0, the
        // working set to null.
        return new BrowserMemoryResult(
            (string?)reply["reason"] ?? "BROWSER_PROTOCOL_ERROR",
            (int?)reply["discarded"] ?? 0,
            (int?)reply["skipped"] ?? 0,
            (int?)reply["failed"] ?? 0,
            (long?)reply["hostWorkingSetBytes"]);
    }

    /// <summary>
    /// The reply is ignored; with no extension connected this just completes.
    /// </summary>
    public async Task StopAsync(CancellationToken token)
        => await RequestAsync(new JsonObject { ["type"] = "stop" }, token).ConfigureAwait(false);

    /// <summary>
    /// With the extension connected, it opens its options page; without it, the setup guide is
    /// asked for instead.
    /// </summary>
    public async Task<string> ConfigureAsync(CancellationToken token)
    {
        var reply = await RequestAsync(new JsonObject { ["type"] = "configure" }, token).ConfigureAwait(false);
        if (reply is not null) return (string?)reply["reason"] ?? "BROWSER_OPTIONS_OPENED";
        // Reached on a timeout or a dropped connection too, not only when none was connected.
        SetupRequested?.Invoke(this, EventArgs.Empty);
        return "BROWSER_SETUP_OPENED";
    }

    /// <summary>The extension is told, so it stays idle while the user has browser cleaning off.</summary>
    public void SetEnabled(bool enabled)
    {
        // Stored before sending, so a relay that connects later still receives the current value
        // from the listen loop.
        lock (_gate) _enabled = enabled;
        // Not awaited; with no connection SendAsync returns false and the value waits for the next
        // connection.
        _ = SendAsync(new JsonObject { ["type"] = "enabled", ["value"] = enabled }, _lifetime.Token);
    }

    public async ValueTask DisposeAsync()
    {
        // Cancelling first makes the listen loop and waiting requests stop before the connection
        // is closed.
        _lifetime.Cancel();
        // Null closes whichever connection is current and cancels pending requests.
        Drop(null);
        try { await _listen.ConfigureAwait(false); }
        catch (OperationCanceledException) { }
        _lifetime.Dispose();
    }

    /// <summary>Null when no extension is connected or the connection ended before the reply.</summary>
    private async Task<JsonObject?> RequestAsync(JsonObject message, CancellationToken token)
    {
        // Ids only grow, so a late reply to a request that already gave up finds no entry and is
        // ignored.
        var id = Interlocked.Increment(ref _nextId);
        // Keeps the awaiting caller's continuation off the reader task that completes the source.
        var reply = new TaskCompletionSource<JsonObject>(TaskCreationOptions.RunContinuationsAsynchronously);
        lock (_gate)
        {
            // Registering under the lock means any later Drop sees this entry and cancels it.
            if (_connection is null) return null;
            _pending[id] = reply;
        }
        try
        {
            // The id is written into the caller's own message object.
            message["id"] = id;
            // A failed write has already dropped the connection inside SendAsync.
            if (!await SendAsync(message, token).ConfigureAwait(false)) return null;
            using var bound = CancellationTokenSource.CreateLinkedTokenSource(token, _lifetime.Token);
            bound.CancelAfter(RequestTimeout);
            // Cancellation of a dropped request (TrySetCanceled) also arrives here as an
            // OperationCanceledException.
            return await reply.Task.WaitAsync(bound.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (!token.IsCancellationRequested)
        {
            // Timeout, disposal or a drop returns null; only the caller's own cancellation
            // propagates.
            return null;
        }
        finally
        {
            lock (_gate) _pending.Remove(id);
        }
    }

    private async Task<bool> SendAsync(JsonObject message, CancellationToken token)
    {
        Stream? connection;
        // Snapshot under the lock; the write then runs outside it.
        lock (_gate) connection = _connection;
        if (connection is null) return false;
        var body = JsonSerializer.SerializeToUtf8Bytes(message);
        // Example: a 20-byte body gives a 24-byte frame whose first four bytes are 14 00 00 00.
        var frame = new byte[4 + body.Length];
        BinaryPrimitives.WriteInt32LittleEndian(frame, body.Length);
        body.CopyTo(frame, 4);
        // Taken before the try, so a cancelled wait throws without releasing a slot it never held.
        await _write.WaitAsync(token).ConfigureAwait(false);
        try
        {
            await connection.WriteAsync(frame, token).ConfigureAwait(false);
            await connection.FlushAsync(token).ConfigureAwait(false);
            return true;
        }
        catch (Exception error) when (error is IOException or ObjectDisposedException)
        {
            // Passing this stream means a newer connection that replaced it meanwhile is left
            // alone.
            Drop(connection);
            return false;
        }
        finally
        {
            _write.Release();
        }
    }

    private async Task ListenAsync()
    {
        var token = _lifetime.Token;
        while (!token.IsCancellationRequested)
        {
            // A fresh instance each pass; CurrentUserOnly limits clients to this user, and the
            // instance limit lets a new relay connect while an older pipe is still open.
            var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
            try
            {
                await pipe.WaitForConnectionAsync(token).ConfigureAwait(false);
            }
            catch (Exception error) when (error is OperationCanceledException or IOException)
            {
                // A failed wait that is not shutdown just retries with a new instance.
                await pipe.DisposeAsync().ConfigureAwait(false);
                if (token.IsCancellationRequested) return;
                continue;
            }
            // The newest relay is the extension; an older one is closed.
            Stream? previous;
            lock (_gate) { previous = _connection; _connection = pipe; }
            // Disposing the old pipe makes its reader fail; its Drop then finds it no longer
            // current and keeps the new one.
            previous?.Dispose();
            ConnectionChanged?.Invoke(this, EventArgs.Empty);
            bool enabled;
            lock (_gate) enabled = _enabled;
            // If this send fails the connection is dropped, and the reader started next ends at
            // once.
            await SendAsync(new JsonObject { ["type"] = "enabled", ["value"] = enabled }, token).ConfigureAwait(false);
            // Not awaited: the loop goes straight back to waiting for the next relay.
            _ = ReadAsync(pipe, token);
        }
    }

    private async Task ReadAsync(Stream connection, CancellationToken token)
    {
        var header = new byte[4];
        try
        {
            while (true)
            {
                await connection.ReadExactlyAsync(header, token).ConfigureAwait(false);
                var length = BinaryPrimitives.ReadInt32LittleEndian(header);
                // Zero, negative (high bit set) or over 1 MiB ends this connection.
                if (length <= 0 || length > MaxMessageBytes) break;
                var body = new byte[length];
                await connection.ReadExactlyAsync(body, token).ConfigureAwait(false);
                // Valid JSON that is not an object ends the connection; malformed JSON throws
                // JsonException, caught below.
                if (JsonNode.Parse(body) is not JsonObject message) break;
                Receive(message);
            }
        }
        catch (Exception error) when (error is IOException or EndOfStreamException or OperationCanceledException
            or ObjectDisposedException or JsonException)
        {
        }
        // Reached on every exit from the loop, clean or not.
        Drop(connection);
    }

    private void Receive(JsonObject message)
    {
        // Unknown or missing types are ignored.
        switch ((string?)message["type"])
        {
            case "open_setup":
                SetupRequested?.Invoke(this, EventArgs.Empty);
                break;
            // Only an id that is a JSON number fitting a long is matched.
            case "result" when message["id"] is JsonValue value && value.TryGetValue<long>(out var id):
                TaskCompletionSource<JsonObject>? reply;
                // No entry when the request already timed out or was cancelled.
                lock (_gate) _pending.TryGetValue(id, out reply);
                // TrySetResult makes a duplicate reply or one after cancellation harmless.
                reply?.TrySetResult(message);
                break;
        }
    }

    /// <summary>Closes <paramref name="connection"/> (or whichever is current, when null) if it is still the extension.</summary>
    private void Drop(Stream? connection)
    {
        Stream? dropped = null;
        TaskCompletionSource<JsonObject>[] waiting = [];
        lock (_gate)
        {
            // A stale stream never clears a newer connection; null means whichever is current.
            if (_connection is not null && (connection is null || ReferenceEquals(_connection, connection)))
            {
                dropped = _connection;
                _connection = null;
                // Requests waiting on this extension end now instead of at their timeout.
                waiting = [.. _pending.Values];
            }
        }
        // The passed stream is disposed even when it was no longer current.
        connection?.Dispose();
        dropped?.Dispose();
        foreach (var reply in waiting) reply.TrySetCanceled();
        // Raised only when a connection was actually cleared.
        if (dropped is not null) ConnectionChanged?.Invoke(this, EventArgs.Empty);
    }
}
