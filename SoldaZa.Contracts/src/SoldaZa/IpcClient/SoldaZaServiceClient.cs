/*
 * Wraps an ErrorResult in an exception that keeps its code, Win32 code and detail. It also times
 * one exchange from Stopwatch ticks: decode time accumulates over RecordDecode calls until Reset,
 * and CompleteExchange takes the rest of the span as wait.
 */
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO.Pipes;
using SoldaZa.Contracts.V1;
using Google.Protobuf;

namespace SoldaZa.IpcClient;

public sealed class SoldaZaServiceException(ErrorResult error)
    : Exception($"[{error.Code}] {error.Detail}")
{
    public ErrorCode Code { get; } = error.Code;
    public uint Win32Code { get; } = error.Win32Code;
    public string Detail { get; } = error.Detail;
}

public sealed class FrameTiming
{
    public double WaitMilliseconds { get; private set; }
    public double DecodeMilliseconds { get; private set; }

    public void Reset()
    {
        WaitMilliseconds = 0;
        DecodeMilliseconds = 0;
    }

    internal void RecordDecode(long from, long to)
    {
        DecodeMilliseconds += Elapsed(to - from);
    }

    internal void CompleteExchange(long from, long to)
    {
        // For example, a 50 ms span with 12 ms decoded gives 38 ms; the clamp keeps wait at zero
        // if decode time exceeds the span.
        WaitMilliseconds = Math.Max(0.0, Elapsed(to - from) - DecodeMilliseconds);
    }

    private static double Elapsed(long ticks) =>
        ticks * 1000.0 / Stopwatch.Frequency;
}
