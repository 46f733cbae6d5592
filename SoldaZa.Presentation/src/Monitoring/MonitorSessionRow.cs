/*
 * Mirrors one monitor session summary as a bindable row. The constructor fixes the session id and
 * start time, then passes the info to Update, which copies the changing counters into generated
 * observable properties and calls RaiseDerived so the composed texts are re-read too.
 */
using SoldaZa.Contracts.V1;
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>会话行。row 只包装 protobuf 摘要，避免 UI 绑定生成代码类型。</summary>
public sealed partial class MonitorSessionRow : ObservableObject
{
    public MonitorSessionRow(MonitorSessionInfo info)
    {
        SessionId = info.SessionId;
        StartedAtUnixMs = info.StartedAtUnixMs;
        Update(info);
    }

    public long SessionId { get; }
    public long StartedAtUnixMs { get; }

    [ObservableProperty]
    private long _lastSampleUnixMs;

    [ObservableProperty]
    private uint _sampleCount;

    [ObservableProperty]
    private ulong _bytes;

    [ObservableProperty]
    private string _gameName = string.Empty;

    [ObservableProperty]
    private uint _segmentCount;

    [ObservableProperty]
    private bool _startSegmentMissing;

    /// <summary>
    /// Each generated setter notifies only its own property and only when the value changes; the
    /// texts built from them are announced by RaiseDerived.
    /// </summary>
    public void Update(MonitorSessionInfo info)
    {
        LastSampleUnixMs = info.LastSampleUnixMs;
        SampleCount = info.SampleCount;
        Bytes = info.Bytes;
        // A session without game info stores an empty name, which GameText shows as the localized
        // unknown-game text.
        GameName = info.Game?.Name ?? string.Empty;
        SegmentCount = (uint)info.Segments.Count;
        StartSegmentMissing = info.StartSegmentMissing;
        RaiseDerived();
    }

    public bool HasSamples => SampleCount != 0;

    public string StartedText => MonitorFormat.SessionTime(StartedAtUnixMs);

    public string DurationText
    {
        get
        {
            // Non-positive timestamps or a last sample not after the start give the unknown text
            // instead of a zero or negative duration.
            if (LastSampleUnixMs <= 0 || StartedAtUnixMs <= 0 || LastSampleUnixMs <= StartedAtUnixMs)
            {
                return MonitorFormat.Unknown;
            }

            // Integer division truncates: 150,000 ms gives 2 minutes.
            long minutes = (LastSampleUnixMs - StartedAtUnixMs) / 60_000;
            return Loc.Instance.Format("Monitor.SessionDurationFormat", minutes);
        }
    }

    public string GameText => GameName is { Length: > 0 } name
        ? name
        : Loc.Instance["Monitor.SessionGameUnknown"];

    public string SegmentText
    {
        get
        {
            // A count of 0 is shown as 1.
            uint count = Math.Max(SegmentCount, 1u);
            string text = Loc.Instance.Format("Monitor.SessionSegmentsFormat", count);
            return StartSegmentMissing
                ? $"{text} · {Loc.Instance["Monitor.SessionStartMissing"]}"
                : text;
        }
    }

    public string SummaryText => Loc.Instance.Format(
        "Monitor.SessionSummaryFormat",
        GameText,
        StartedText,
        DurationText,
        SampleCount,
        SegmentText);

    public override string ToString() => SummaryText;

    /// <summary>
    /// Calling it again also re-reads the localized strings these getters use.
    /// </summary>
    public void RaiseDerived()
    {
        OnPropertyChanged(nameof(HasSamples));
        OnPropertyChanged(nameof(StartedText));
        OnPropertyChanged(nameof(DurationText));
        OnPropertyChanged(nameof(GameText));
        OnPropertyChanged(nameof(SegmentText));
        OnPropertyChanged(nameof(SummaryText));
    }
}
