/*
 * Turns one process sample into a display row. The constructor copies the raw counters and derives
 * CPU percent and network Mbit/s through MonitorMath, using the caller's elapsed interval. It then
 * sets the hot and network-busy flags from those derived values. Text properties only format the
 * stored numbers via MonitorFormat, and the display name falls back to localized labels when the
 * sample name is empty. Key joins PID and start time, so a reused PID still gives a distinct row.
 */
using System.Globalization;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;
using Sample = SoldaZa.Contracts.V1.MonitorProcessSample;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Oturum görünümünün süreç-bazlı örnek satırı; ham değer + hesaplanan
/// rozetler + format (hesaplama yoktur, yalnız sunum).
/// </summary>
public sealed class MonitorProcessRow
{
    /// <summary>
    /// A CPU percent at or above this value, such as 5.0 or 12.3, marks the row as hot; 4.9 does
    /// not.
    /// </summary>
    public const double HotThresholdPercent = 5.0;

    private readonly string _rawName;

    public MonitorProcessRow(
        Sample sample,
        long elapsedMs,
        int processorCount,
        bool netMeasured,
        bool isWatched)
    {
        Pid = sample.Pid;
        StartTime = sample.StartTime;
        _rawName = sample.Name;
        Key = RowKey(sample);
        IsWatched = isWatched;
        CpuTime100Ns = sample.CpuTime100Ns;
        CpuTimeDelta100Ns = sample.CpuTimeDelta100Ns;
        WorkingSetBytes = sample.WorkingSetBytes;
        PrivateBytes = sample.PrivateBytes;
        ThreadCount = sample.ThreadCount;
        IoReadBytes = sample.IoReadBytes;
        IoWriteBytes = sample.IoWriteBytes;
        IoOtherBytes = sample.IoOtherBytes;
        NetRecvBytes = sample.NetRecvBytes;
        NetSendBytes = sample.NetSendBytes;
        // This is null when elapsedMs is zero, negative or too large to convert to 100 ns units,
        // and a null value also leaves IsHot false.
        CpuPercent = MonitorMath.ProcessCpuPercent(
            sample.CpuTimeDelta100Ns,
            elapsedMs,
            processorCount);
        // Both network rates are null when netMeasured is false or the interval is invalid.
        NetRecvMbps = MonitorMath.MegabitsPerSecond(
            sample.NetRecvDeltaBytes,
            elapsedMs,
            netMeasured);
        NetSendMbps = MonitorMath.MegabitsPerSecond(
            sample.NetSendDeltaBytes,
            elapsedMs,
            netMeasured);
        // The relational pattern fails for null, so an unknown CPU percent never marks the row
        // hot.
        IsHot = CpuPercent is >= HotThresholdPercent;
        // Missing rates count as zero. For example, 0.4 received plus 0.7 sent gives 1.1 Mbit/s
        // and sets the flag, while null plus 0.9 does not.
        IsNetBusy = (NetRecvMbps ?? 0) + (NetSendMbps ?? 0) >= 1.0;
    }

    /// <summary>
    /// Invariant culture keeps the key digits the same in every UI culture; PID 1234 started at
    /// 5678 gives "1234:5678".
    /// </summary>
    public static string RowKey(Sample sample)
    {
        return sample.Pid.ToString(CultureInfo.InvariantCulture)
            + ":"
            + sample.StartTime.ToString(CultureInfo.InvariantCulture);
    }

    public string Key { get; }
    public uint Pid { get; }
    public long StartTime { get; }
    /// <summary>
    /// An empty name becomes a localized label: the system idle label for PID 0, and the
    /// unknown-name label for any other PID. The label is looked up again on each read.
    /// </summary>
    public string Name => _rawName.Length > 0 ? _rawName : Pid == 0 ? Loc.Instance["Row.SystemIdleProcess"] : Loc.Instance["Row.ProcessNameUnknown"];
    public bool IsWatched { get; }
    public long CpuTime100Ns { get; }
    public long CpuTimeDelta100Ns { get; }
    public ulong WorkingSetBytes { get; }
    public ulong PrivateBytes { get; }
    public uint ThreadCount { get; }
    public ulong IoReadBytes { get; }
    public ulong IoWriteBytes { get; }
    public ulong IoOtherBytes { get; }
    public ulong NetRecvBytes { get; }
    public ulong NetSendBytes { get; }
    public double? CpuPercent { get; }
    public double? NetRecvMbps { get; }
    public double? NetSendMbps { get; }
    public bool IsHot { get; }
    public bool IsNetBusy { get; }

    public string CpuPercentText => MonitorFormat.Percent(CpuPercent);
    public string WorkingSetText => MonitorFormat.Mebibytes(WorkingSetBytes, true);
    public string PrivateText => MonitorFormat.Mebibytes(PrivateBytes, true);
    public string NetRecvText => MonitorFormat.Mbps(NetRecvMbps);
    public string NetSendText => MonitorFormat.Mbps(NetSendMbps);

    /// <summary>Okuma+yazma+diğer IO toplamı; taşmada
    /// <see cref="ulong.MaxValue"/>.</summary>
    public ulong IoTotalBytes =>
        SaturatingSum(IoReadBytes, IoWriteBytes, IoOtherBytes);

    public string IoTotalText => MonitorFormat.Mebibytes(IoTotalBytes, true);

    /// <summary>
    /// An unsigned sum smaller than an operand means it wrapped; for example, ulong.MaxValue plus 1
    /// wraps to 0, so the result pins to ulong.MaxValue.
    /// </summary>
    private static ulong SaturatingSum(ulong first, ulong second, ulong third)
    {
        var partial = first + second;
        if (partial < first)
        {
            return ulong.MaxValue;
        }

        var total = partial + third;
        // Repeats the wrap test for the third term against the partial sum.
        return total >= partial ? total : ulong.MaxValue;
    }
}
