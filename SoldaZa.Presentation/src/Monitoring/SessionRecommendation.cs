using SoldaZa.Presentation.Licensing;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>One session-tuning recommendation: a code the card maps to its own
/// dictionary text, a presentation severity, the neighbour name the text
/// interpolates (null where the rule carries none), the neighbour category when
/// a catalogued neighbour takes the blame, and the raw figures behind it.</summary>
public sealed record SessionRecommendation(
    SessionRecommendationCode Code,
    AdvisorySeverity Severity,
    string? TargetName = null,
    SideAppCategory Category = SideAppCategory.Unknown,
    double? AverageCpuPercent = null,
    double? PeakSingleCorePercent = null,
    ulong? PeakPrivateBytes = null,
    ulong? NetBytes = null);

/// <summary>The pure session-tuning recommendation's receiving side: one already
/// closed <see cref="SessionRetrospectiveReport"/> plus the facts no snapshot
/// frame carries for this closed session—the foreground game's name, the
/// machine's logical processor count (0 where unknown), whether a boost plan is
/// available, and the analysis policy.</summary>
public sealed record SessionRecommendationInputs(
    SessionRetrospectiveReport Report,
    string GameName,
    int LogicalProcessors,
    bool BoostPlanAvailable)
{
    /// <summary>The analysis thresholds in force; null where none is known.</summary>
    public SessionAnalysisParameters? Policy { get; init; }
}
