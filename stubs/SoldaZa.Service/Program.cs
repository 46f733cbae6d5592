// Stand-in for the SoldaZa Windows service, the privileged host program that the desktop app talks
// to over the named pipe and that is not part of this repository (it is not rebuilt). It speaks the
// same protocol as SoldaZaPipeClient: one length-prefixed RequestEnvelope in, one ResponseEnvelope
// out. Answers come from the request, this machine's real processes and the stand-in's own memory;
// it changes nothing on the machine, and it grants no licence, so paid features stay refused.
using Google.Protobuf;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using System.Buffers.Binary;
using System.IO.Pipes;

namespace SoldaZa.Service;

public static class ServiceStandIn
{
    /// <summary>
    /// Usage: SoldaZa.Service [pipe name]. Runs until Ctrl+C. The environment variable
    /// SOLDAZA_GAME_TELEMETRY_ORIGIN is the game telemetry upload origin it reports (none when unset).
    /// </summary>
    public static async Task Main(string[] args)
    {
        var pipeName = args.Length > 0 ? args[0] : SoldaZaPipeClient.PipeName;
        using var stop = new CancellationTokenSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };
        Console.WriteLine($"SoldaZa service stand-in listening on pipe {pipeName}; Ctrl+C stops it.");
        await RunAsync(pipeName, stop.Token);
    }

    /// <summary>
    /// Listens on the pipe until the token is cancelled. Each connection is served on its own task
    /// until the client closes it; all connections share one state for the run.
    /// </summary>
    public static async Task RunAsync(string pipeName, CancellationToken token)
    {
        var state = new StandInState();
        var connections = new List<Task>();
        while (!token.IsCancellationRequested)
        {
            var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            try { await pipe.WaitForConnectionAsync(token).ConfigureAwait(false); }
            catch (OperationCanceledException) { await pipe.DisposeAsync().ConfigureAwait(false); break; }
            connections.RemoveAll(t => t.IsCompleted);
            connections.Add(ServeAsync(pipe, state, token));
        }
        try { await Task.WhenAll(connections).ConfigureAwait(false); } catch (OperationCanceledException) { }
    }

    private static async Task ServeAsync(NamedPipeServerStream pipe, StandInState state, CancellationToken token)
    {
        await using var _ = pipe;
        var prefix = new byte[sizeof(uint)];
        try
        {
            while (true)
            {
                // A clean close between frames ends the connection.
                if (await pipe.ReadAtLeastAsync(prefix, prefix.Length, throwOnEndOfStream: false, token).ConfigureAwait(false) < prefix.Length)
                    return;
                var length = BinaryPrimitives.ReadUInt32LittleEndian(prefix);
                // The same bounds the client keeps; a frame out of them leaves the stream out of step.
                if (length is 0 or > SoldaZaPipeClient.MaxFrameBytes) return;
                var body = new byte[length];
                await pipe.ReadExactlyAsync(body, token).ConfigureAwait(false);

                var response = await state.AnswerAsync(body, token).ConfigureAwait(false);
                var bytes = response.ToByteArray();
                BinaryPrimitives.WriteUInt32LittleEndian(prefix, (uint)bytes.Length);
                await pipe.WriteAsync(prefix, token).ConfigureAwait(false);
                await pipe.WriteAsync(bytes, token).ConfigureAwait(false);
                await pipe.FlushAsync(token).ConfigureAwait(false);
            }
        }
        catch (Exception e) when (e is IOException or OperationCanceledException or ObjectDisposedException) { }
    }
}
