using System.Buffers.Binary;
using System.Text.Json;

namespace SoldaZa.Installer;

/// <summary>
/// One message from the updating installer to a progress viewer: the version and the latest
/// progress snapshot, or Complete when the run is over. On the pipe each message is a 4-byte
/// little-endian length followed by that many bytes of UTF-8 JSON.
/// </summary>
public sealed record ProgressMessage(string Version, InstallerProgressSnapshot? Snapshot, bool Complete)
{
    private const int MaxLength = 65536;

    public void WriteTo(Stream stream)
    {
        var body = JsonSerializer.SerializeToUtf8Bytes(this);
        var frame = new byte[4 + body.Length];
        BinaryPrimitives.WriteInt32LittleEndian(frame, body.Length);
        body.CopyTo(frame, 4);
        // One write per message, so a reader never sees half of a frame from two writers.
        stream.Write(frame);
        stream.Flush();
    }

    /// <summary>
    /// Null at the end of the stream; a frame cut short, oversized or not a message throws
    /// InvalidDataException.
    /// </summary>
    public static ProgressMessage? ReadFrom(Stream stream)
    {
        var header = new byte[4];
        var read = stream.ReadAtLeast(header, 4, throwOnEndOfStream: false);
        if (read == 0) return null;
        if (read < 4) throw new InvalidDataException("Truncated progress message");
        var length = BinaryPrimitives.ReadInt32LittleEndian(header);
        if (length is <= 0 or > MaxLength) throw new InvalidDataException("Invalid progress message length");
        var body = new byte[length];
        if (stream.ReadAtLeast(body, length, throwOnEndOfStream: false) < length)
            throw new InvalidDataException("Truncated progress message");
        try
        {
            return JsonSerializer.Deserialize<ProgressMessage>(body) is { Version: not null } message
                ? message : throw new InvalidDataException("Invalid progress message");
        }
        catch (JsonException error)
        {
            throw new InvalidDataException("Invalid progress message", error);
        }
    }
}
