/*
 * Holds one reading of cumulative received and sent byte counts. A timestamp of zero or less marks
 * it unmeasured, as Unavailable is.
 */
namespace SoldaZa.Presentation;

/// <summary>
/// 系统单调网卡计数快照。时间戳使用高精度计时器原点，禁止用墙钟替代。
/// </summary>
public sealed record NetworkCountersSnapshot(
    ulong ReceivedBytes,
    ulong SentBytes,
    long TimestampTicks,
    ulong? LinkSpeedBitsPerSecond,
    long InterfaceEpoch = 0)
{
    public bool IsMeasured => TimestampTicks > 0;

    public static NetworkCountersSnapshot Unavailable { get; } = new(0, 0, 0, null);
}
