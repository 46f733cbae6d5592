/*
 * Checks the framing that SoldaZaPipeClient uses on the pipe: a little-endian 32-bit length, then
 * the serialised RequestEnvelope. Frames larger than MaxFrameBytes are refused both when writing
 * and when reading.
 */
using System.Buffers.Binary;
using Google.Protobuf;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;

namespace SoldaZa.Tests.Contracts;

public class PipeFrameTests
{
    [Fact]
    public async Task A_request_frame_reads_back_whole()
    {
        var request = SoldaZaPipeClient.NewEnvelope();
        request.Entitlement = ByteString.CopyFromUtf8("entitlement");
        request.SetPriority = new SetPriorityRequest { Pid = 42, ProcessStartTime = 7, Priority = PriorityClass.High };
        using var pipe = new MemoryStream();

        await SoldaZaPipeClient.WriteFrameAsync(pipe, request, CancellationToken.None);

        var frame = pipe.ToArray();
        // The prefix counts only the payload, not its own 4 bytes.
        Assert.Equal((uint)frame.Length - 4, BinaryPrimitives.ReadUInt32LittleEndian(frame));
        var read = RequestEnvelope.Parser.ParseFrom(frame.AsSpan(4));
        Assert.True(request.Equals(read));
        Assert.Equal(RequestEnvelope.CommandOneofCase.SetPriority, read.CommandCase);
        Assert.Equal(SoldaZaPipeClient.ProtocolMajor, read.ProtocolMajor);
        // NewEnvelope fills in the protocol major version and a 16-byte request id.
        Assert.Equal(16, read.RequestId.Length);
    }

    [Fact]
    public async Task A_frame_over_the_limit_is_refused_both_ways()
    {
        var request = SoldaZaPipeClient.NewEnvelope();
        // A data field of exactly MaxFrameBytes plus the envelope around it pushes the frame over
        // the limit.
        request.NetAccelCatalog = new NetAccelCatalogRequest { Data = ByteString.CopyFrom(new byte[SoldaZaPipeClient.MaxFrameBytes]) };
        using var pipe = new MemoryStream();

        await Assert.ThrowsAsync<InvalidOperationException>(() => SoldaZaPipeClient.WriteFrameAsync(pipe, request, CancellationToken.None));
        // The stream is still empty, so the size check runs before any byte is written.
        Assert.Equal(0, pipe.Length);

        var prefix = new byte[4];
        // A prefix that announces one byte over the limit is refused from the prefix alone, since
        // no payload follows it.
        BinaryPrimitives.WriteUInt32LittleEndian(prefix, (uint)SoldaZaPipeClient.MaxFrameBytes + 1);
        await Assert.ThrowsAsync<InvalidDataException>(() => SoldaZaPipeClient.ReadFrameAsync(new MemoryStream(prefix), CancellationToken.None));
    }
}
