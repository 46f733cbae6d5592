/*
 * Builds display rows for a session retrospective: heavy processes, advisory episodes and
 * recommendations. Each row wraps one report object and builds its localized texts through
 * Loc.Instance on every read instead of storing them. Because nothing is cached, each row's
 * RaiseDerived lets a caller tell bound views to re-read all the computed texts at once.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// "What weighed" 表的一行。
/// </summary>
public sealed class RetroProcessRow : ObservableObject
{
    private readonly ProcessRetrospective _process;
    private readonly int _sessionSampleCount;
    private readonly SessionRival? _rival;
    private readonly bool _netMeasured;

    /// <summary>
    /// sessionSampleCount is the session-wide total that this process's own sample count is shown
    /// against.
    /// </summary>
    public RetroProcessRow(
        ProcessRetrospective process,
        int sessionSampleCount,
        SessionRival? rival,
        bool isGame,
        bool netMeasured)
    {
        _process = process;
        _sessionSampleCount = sessionSampleCount;
        _rival = rival;
        _netMeasured = netMeasured;
        IsGame = isGame;
        // Computed once from the process name, so the flag and its badge stay fixed for the
        // lifetime of the row.
        IsProtected = SessionRecommendationEngine.IsProtectedFromAction(process.Name);
    }

    public bool IsGame { get; }

    public bool IsProtected { get; }

    public bool IsRival => _rival is not null;

    public string TitleText =>
        Loc.Instance.Format("Monitor.Boost.RowTitleFormat", _process.Name, _process.Pid);

    public string SamplesText => Loc.Instance.Format(
        "Monitor.Retro.Heavy.SamplesFormat", _process.SampleCount, _sessionSampleCount);

    public string CpuText => Loc.Instance.Format(
        "Monitor.Retro.Heavy.CpuFormat",
        MonitorFormat.Percent(_process.AverageCpuPercent),
        MonitorFormat.Percent(_process.PeakSingleCorePercent));

    /// <summary>
    /// A peak of zero bytes is passed as not measured, so it is not formatted as a real 0 MiB
    /// value.
    /// </summary>
    public string MemoryText => Loc.Instance.Format(
        "Monitor.Retro.Heavy.MemoryFormat",
        MonitorFormat.Mebibytes(_process.PeakWorkingSetBytes, _process.PeakWorkingSetBytes != 0),
        MonitorFormat.Mebibytes(_process.PeakPrivateBytes, _process.PeakPrivateBytes != 0));

    public string ThreadsText => Loc.Instance.Format(
        "Monitor.Retro.Heavy.ThreadsFormat", _process.PeakThreadCount);

    /// <summary>
    /// The netMeasured flag covers the whole row. When it is set, both byte counts are formatted as
    /// measured, even when they are zero.
    /// </summary>
    public string NetText => _netMeasured
        ? Loc.Instance.Format(
            "Monitor.Retro.Heavy.NetFormat",
            MonitorFormat.Mebibytes(_process.NetBytes, measured: true),
            MonitorFormat.Mebibytes(_process.NetUdpBytes, measured: true))
        : Loc.Instance["Monitor.Retro.Heavy.NetUnmeasured"];

    /// <summary>
    /// Tags keep a fixed order: game, catalog category, CPU rival, memory rival, peak rival,
    /// protected. The category and rival tags need a rival. Example: a game that is a CPU rival
    /// outside the catalog shows two tags. When no tag applies, the result is an empty string.
    /// </summary>
    public string BadgeText
    {
        get
        {
            var tags = new List<string>(4);
            if (IsGame)
            {
                tags.Add(Loc.Instance["Monitor.Retro.Heavy.GameBadge"]);
            }
            if (_rival is { } rival)
            {
                if (rival.Verdict.InCatalog)
                {
                    tags.Add(Loc.Instance[LocKeys.ForSideAppCategory(rival.Category)]);
                }
                if (rival.Verdict.CpuRival)
                {
                    tags.Add(Loc.Instance["Monitor.Retro.Heavy.RivalCpu"]);
                }
                if (rival.Verdict.MemoryRival)
                {
                    tags.Add(Loc.Instance["Monitor.Retro.Heavy.RivalMemory"]);
                }
                if (rival.PeakRival)
                {
                    tags.Add(Loc.Instance["Monitor.Retro.Heavy.RivalPeak"]);
                }
            }
            if (IsProtected)
            {
                tags.Add(Loc.Instance["Monitor.Retro.Heavy.Protected"]);
            }
            return string.Join(" · ", tags);
        }
    }

    /// <summary>
    /// Threads and badges are left out of this one-line summary.
    /// </summary>
    public override string ToString() =>
        $"{TitleText} · {SamplesText} · {CpuText} · {MemoryText} · {NetText}";

    /// <summary>
    /// This must name every computed text property, because a property left out would keep showing
    /// stale text in bound views.
    /// </summary>
    public void RaiseDerived()
    {
        OnPropertyChanged(nameof(TitleText));
        OnPropertyChanged(nameof(SamplesText));
        OnPropertyChanged(nameof(CpuText));
        OnPropertyChanged(nameof(MemoryText));
        OnPropertyChanged(nameof(ThreadsText));
        OnPropertyChanged(nameof(NetText));
        OnPropertyChanged(nameof(BadgeText));
    }
}

/// <summary>「什么时候压上去的」表的一行。</summary>
public sealed class RetroEpisodeRow : ObservableObject
{
    private readonly AdvisoryEpisodeReport _episode;

    public RetroEpisodeRow(AdvisoryEpisodeReport episode)
    {
        _episode = episode;
    }

    public AdvisoryCode Code => _episode.Code;

    /// <summary>
    /// The leg label is chosen by the advisory code and is followed by the start time, the end time
    /// and the episode's sample count.
    /// </summary>
    public string LineText => Loc.Instance.Format(
        "Monitor.Retro.EpisodeFormat",
        Loc.Instance[LocKeys.ForRetroLeg(_episode.Code)],
        MonitorFormat.Time(_episode.StartUnixMs),
        MonitorFormat.Time(_episode.EndUnixMs),
        _episode.SampleCount);

    public override string ToString() => LineText;

    public void RaiseDerived() => OnPropertyChanged(nameof(LineText));
}

/// <summary>「建议复盘」表的一行。</summary>
public sealed class RetroRecommendationRow : ObservableObject
{
    private readonly SessionRecommendation _recommendation;

    public RetroRecommendationRow(SessionRecommendation recommendation)
    {
        _recommendation = recommendation;
    }

    public SessionRecommendationCode Code => _recommendation.Code;

    /// <summary>
    /// True only for Warning, so Info and any other severity give false.
    /// </summary>
    public bool IsWarning => _recommendation.Severity == AdvisorySeverity.Warning;

    public string SeverityText =>
        Loc.Instance[LocKeys.ForAdvisorySeverity(_recommendation.Severity)];

    public string CategoryText =>
        Loc.Instance[LocKeys.ForSideAppCategory(_recommendation.Category)];

    public string MessageText
    {
        get
        {
            var key = LocKeys.ForSessionRecommendation(_recommendation.Code);
            // After the target name, each code supplies the one figure its message uses: private
            // bytes, single-core peak, average CPU or network bytes. Other codes pass only the
            // name. A null PeakPrivateBytes or NetBytes is shown as 0 and marked measured.
            return _recommendation.Code switch
            {
                SessionRecommendationCode.CloseMemoryHog => Loc.Instance.Format(
                    key,
                    _recommendation.TargetName,
                    MonitorFormat.Mebibytes(_recommendation.PeakPrivateBytes ?? 0, measured: true)),
                SessionRecommendationCode.StutterRisk
                    or SessionRecommendationCode.DeferDefenderScan => Loc.Instance.Format(
                        key,
                        _recommendation.TargetName,
                        MonitorFormat.Percent(_recommendation.PeakSingleCorePercent)),
                SessionRecommendationCode.SustainedCpuRival => Loc.Instance.Format(
                    key,
                    _recommendation.TargetName,
                    MonitorFormat.Percent(_recommendation.AverageCpuPercent)),
                SessionRecommendationCode.PauseDownloader => Loc.Instance.Format(
                    key,
                    _recommendation.TargetName,
                    MonitorFormat.Mebibytes(_recommendation.NetBytes ?? 0, measured: true)),
                _ => Loc.Instance.Format(key, _recommendation.TargetName),
            };
        }
    }

    /// <summary>
    /// The category is not part of this summary.
    /// </summary>
    public override string ToString() => $"{SeverityText} · {MessageText}";

    /// <summary>
    /// This raises only the three computed texts, because Code and IsWarning come straight from the
    /// recommendation the row wraps.
    /// </summary>
    public void RaiseDerived()
    {
        OnPropertyChanged(nameof(SeverityText));
        OnPropertyChanged(nameof(CategoryText));
        OnPropertyChanged(nameof(MessageText));
    }
}
