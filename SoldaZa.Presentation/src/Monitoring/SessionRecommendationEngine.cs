using System;
using System.Collections.Generic;
using System.Linq;
using SoldaZa.Presentation.Licensing;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>Turns one session retrospective into ranked, actionable next steps.</summary>
/// <remarks>
/// <para>
/// This is the conversion a flat findings list never made: a number says what
/// happened, a recommendation says what to do about it. Everything is derived
/// deterministically from measurements (score, severity, the chart) plus the
/// Authority-served <see cref="SessionAnalysisParameters"/>; there is no hidden
/// model and no advice without the evidence column behind it.
/// </para>
/// <para>
/// Hard safety rule: the monitored game is NEVER a target of a "close this
/// application" recommendation, regardless of how loudly a background
/// application appears to be fighting it for CPU.
/// </para>
/// </remarks>
public static class SessionRecommendationEngine
{
    private const string DefenderEngineName = "msmpeng";

    /// <summary>
    /// Names never proposed for closure: the kernel scheduler services and logon
    /// machinery. The antivirus engine is kept off the close lists separately,
    /// because it is the root cause the
    /// <see cref="SessionRecommendationCode.DeferDefenderScan"/> card names;
    /// closing it would be the opposite of protecting the session.
    /// </summary>
    public static IReadOnlySet<string> ProtectedFromAction { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        // Kernel scheduler and session machinery: closing these destabilizes the
        // machine rather than helping the foreground game.
        "svchost", "csrss", "dwm", "wininit", "winlogon", "services", "lsass", "smss",
        "audiodg", "ntoskrnl",
    };

    /// <summary>
    /// True when the name is never a neighbor to act on or is one of the
    /// protected system names, with or without its extension.
    /// </summary>
    public static bool IsProtectedFromAction(string name)
    {
        // Names that are never neighbors count as protected before the fixed set is checked.
        if (SessionNeighborPolicy.IsNeverNeighbor(name))
        {
            return true;
        }

        // Surrounding whitespace and one trailing extension are removed, so " lsass.exe " matches
        // "lsass" regardless of case.
        return ProtectedFromAction.Contains(TrimExtension(name.Trim()));
    }

    /// <summary>
    /// Advisory severity for a recommendation code. The actionable
    /// suggestions are warnings; the enablement hint is information, because
    /// acting on it changes no measurement and needs the license flow first.
    /// </summary>
    public static AdvisorySeverity SeverityOf(SessionRecommendationCode code)
        => code switch
        {
            SessionRecommendationCode.EnableBoostPlan => AdvisorySeverity.Info,
            _ => AdvisorySeverity.Warning,
        };

    /// <summary>
    /// Builds the ranked recommendation list for one saved session. Every rule
    /// cites its own numbers, so the card shows the same evidence the score was
    /// computed from. Nothing is recommended at all when there is no policy or
    /// no sample, because absence of data is not evidence of absence.
    /// </summary>
    public static IReadOnlyList<SessionRecommendation> Evaluate(SessionRecommendationInputs inputs)
    {
        var report = inputs.Report;
        var policy = inputs.Policy;
        // A session with no samples, or without policy, gets an empty list rather than advice
        // drawn from zeros.
        if (policy is null || report.SampleCount == 0)
        {
            return Array.Empty<SessionRecommendation>();
        }

        // The game name is passed in so the aggregate can flag the game once, and every rule then
        // skips it through that flag.
        var apps = AggregateByName(report, inputs.GameName);
        var recommendations = new List<SessionRecommendation>();

        AddMemoryHogs(report, policy, apps, recommendations);
        var hasSustainedCpuRival = AddCpuRules(inputs, apps, recommendations);
        AddDownloaders(inputs, apps, recommendations);

        // Plan B is an enablement hint: an account that can analyze but cannot
        // act gets one bounded suggestion, and only when sustained contention
        // was seen.
        if (hasSustainedCpuRival && !string.IsNullOrEmpty(inputs.GameName) && inputs.BoostPlanAvailable)
        {
            recommendations.Add(new SessionRecommendation(
                SessionRecommendationCode.EnableBoostPlan,
                SeverityOf(SessionRecommendationCode.EnableBoostPlan),
                inputs.GameName!));
        }

        // Order is by rule, memory then CPU then downloads then the hint, and by magnitude within
        // each rule.
        return recommendations;
    }

    private static void AddMemoryHogs(
        SessionRetrospectiveReport report,
        SessionAnalysisParameters policy,
        List<NameAggregate> apps,
        List<SessionRecommendation> recommendations)
    {
        // Only anchor to peak private bytes when the machine genuinely felt
        // memory pressure; otherwise the biggest consumer is just how RAM is
        // spent and listing it would be noise on a healthy session.
        var hasMemoryPressure = report.Episodes.Any(
            episode => episode.Code is AdvisoryCode.MemoryPressure or AdvisoryCode.CommitNearLimit);
        if (!hasMemoryPressure)
        {
            return;
        }

        // The memory floor scales with total RAM; a null floor means the policy sets no threshold
        // for this machine, and the rule stays silent.
        var floor = policy.MemoryRivalBytes((long)report.MemoryTotalBytes);
        if (!floor.HasValue)
        {
            return;
        }

        foreach (var app in apps
            .Where(app => !app.IsGame && !app.IsProtected && !app.IsDefender)
            .Where(app => app.Category is not (SideAppCategory.Capture or SideAppCategory.VoiceChat or SideAppCategory.AudioProcessing))
            .Where(app => app.PeakPrivateBytes >= (ulong)floor.Value)
            .OrderByDescending(app => app.PeakPrivateBytes)
            .Take((int)policy.MaxTargetsPerRule))
        {
            recommendations.Add(new SessionRecommendation(
                SessionRecommendationCode.CloseMemoryHog,
                SeverityOf(SessionRecommendationCode.CloseMemoryHog),
                app.Name,
                app.Category,
                PeakPrivateBytes: app.PeakPrivateBytes));
        }
    }

    /// <returns>True when at least one sustained-contention or stutter-risk row
    /// was emitted, which is a precondition for the Plan B enablement hint.</returns>
    private static bool AddCpuRules(
        SessionRecommendationInputs inputs,
        List<NameAggregate> apps,
        List<SessionRecommendation> recommendations)
    {
        // The rival threshold depends on the logical processor count, so the same average can
        // qualify on one machine and not on another.
        var rivalPercent = inputs.Policy!.CpuRivalPercent(inputs.LogicalProcessors);
        var emitted = false;

        // Defender's engine is the one rival named as a root cause, ahead of the
        // generic ranking, and it is exempt from the close list by construction.
        foreach (var app in apps.Where(app => app.IsDefender))
        {
            // The antivirus card needs the same single-core peak as a stutter risk; a high average
            // alone does not raise it.
            if (app.PeakSingleCorePercent < inputs.Policy!.StutterPeakSingleCorePercent)
            {
                continue;
            }
            recommendations.Add(new SessionRecommendation(
                SessionRecommendationCode.DeferDefenderScan,
                SeverityOf(SessionRecommendationCode.DeferDefenderScan),
                app.Name,
                app.Category,
                app.AverageCpuPercent,
                app.PeakSingleCorePercent));
        }

        // The game, protected system names and the antivirus engine are excluded before ranking,
        // so they never take up one of the capped slots.
        var actionable = apps.Where(app => !app.IsGame && !app.IsProtected && !app.IsDefender).ToArray();

        var sustained = actionable
            .Where(app => rivalPercent.HasValue && app.AverageCpuPercent >= rivalPercent.Value)
            .OrderByDescending(app => app.AverageCpuPercent)
            .Take((int)inputs.Policy!.MaxTargetsPerRule)
            .ToArray();

        foreach (var app in sustained)
        {
            // Only sustained or stutter-risk cards set the flag; an antivirus card alone never
            // unlocks the boost plan hint.
            emitted = true;
            recommendations.Add(new SessionRecommendation(
                SessionRecommendationCode.SustainedCpuRival,
                SeverityOf(SessionRecommendationCode.SustainedCpuRival),
                app.Name,
                app.Category,
                app.AverageCpuPercent,
                app.PeakSingleCorePercent));
        }

        var sustainedNames = new HashSet<string>(sustained.Select(app => app.Name), StringComparer.OrdinalIgnoreCase);

        // An app already listed as a sustained rival is not listed again as a stutter risk, so
        // each app gets at most one CPU card; an app ranked just past the sustained cap can still
        // appear here.
        foreach (var app in actionable
            .Where(app => !sustainedNames.Contains(app.Name))
            .Where(app => app.PeakSingleCorePercent >= inputs.Policy!.StutterPeakSingleCorePercent)
            .OrderByDescending(app => app.PeakSingleCorePercent)
            .Take((int)inputs.Policy!.MaxTargetsPerRule))
        {
            emitted = true;
            recommendations.Add(new SessionRecommendation(
                SessionRecommendationCode.StutterRisk,
                SeverityOf(SessionRecommendationCode.StutterRisk),
                app.Name,
                app.Category,
                app.AverageCpuPercent,
                app.PeakSingleCorePercent));
        }

        return emitted;
    }

    private static void AddDownloaders(
        SessionRecommendationInputs inputs,
        List<NameAggregate> apps,
        List<SessionRecommendation> recommendations)
    {
        // Without a known game there is nothing to protect the bandwidth for, so no pause advice
        // is given.
        if (string.IsNullOrEmpty(inputs.GameName))
        {
            return;
        }

        foreach (var app in apps
            .Where(app => !app.IsGame && !app.IsProtected && !app.IsDefender)
            .Where(app => app.Category is SideAppCategory.Launcher or SideAppCategory.Browser)
            .Where(app => app.NetBytes >= inputs.Policy!.DownloaderNetBytesFloor)
            .OrderByDescending(app => app.NetBytes)
            .Take((int)inputs.Policy!.MaxTargetsPerRule))
        {
            recommendations.Add(new SessionRecommendation(
                SessionRecommendationCode.PauseDownloader,
                SeverityOf(SessionRecommendationCode.PauseDownloader),
                app.Name,
                app.Category,
                NetBytes: app.NetBytes));
        }
    }

    private static List<NameAggregate> AggregateByName(SessionRetrospectiveReport report, string? gameName)
    {
        var byName = new Dictionary<string, NameAggregate>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in report.Processes)
        {
            // Nameless rows can't be classified or matched to the game, so they are dropped before
            // aggregation.
            if (row.Name.Length == 0)
            {
                continue;
            }
            // Rows are grouped by exact name ignoring case, so "app" and "app.exe" form two
            // separate aggregates even though game and protection checks also match the bare name.
            if (!byName.TryGetValue(row.Name, out var aggregate))
            {
                var bare = TrimExtension(row.Name);
                aggregate = new NameAggregate
                {
                    Name = row.Name,
                    Category = SideAppCatalog.Classify(row.Name),
                    IsGame = !string.IsNullOrEmpty(gameName)
                        && (string.Equals(row.Name, gameName, StringComparison.OrdinalIgnoreCase)
                            || string.Equals(bare, TrimExtension(gameName!), StringComparison.OrdinalIgnoreCase)),
                    IsProtected = IsProtectedFromAction(row.Name),
                    IsDefender = string.Equals(bare, DefenderEngineName, StringComparison.OrdinalIgnoreCase),
                };
                byName[row.Name] = aggregate;
            }
            aggregate.Add(row);
        }
        return byName.Values.ToList();
    }

    private static string TrimExtension(string name)
    {
        var dot = name.LastIndexOf('.');
        // A dot at position zero keeps the whole name, so ".hidden" is not reduced to an empty
        // string; "a.b.exe" becomes "a.b".
        return dot > 0 ? name[..dot] : name;
    }

    /// <summary>All process rows that share one name, folded into one identity.</summary>
    private sealed class NameAggregate
    {
        public required string Name { get; init; }

        public required SideAppCategory Category { get; init; }

        public required bool IsGame { get; init; }

        public required bool IsProtected { get; init; }

        public required bool IsDefender { get; init; }

        public double? AverageCpuPercent { get; private set; }

        public double PeakSingleCorePercent { get; private set; }

        public ulong PeakPrivateBytes { get; private set; }

        public ulong NetBytes { get; private set; }

        public void Add(ProcessRetrospective row)
        {
            if (row.AverageCpuPercent is double average)
            {
                // Per-row averages are summed, not averaged, so several instances sharing a name
                // count as their combined load; null stays null only when no row reported an
                // average.
                AverageCpuPercent = AverageCpuPercent.GetValueOrDefault() + average;
            }
            if (row.PeakSingleCorePercent is double peak)
            {
                // Rows without a single-core peak leave the running maximum untouched; an
                // aggregate with no peaks at all keeps zero.
                PeakSingleCorePercent = Math.Max(PeakSingleCorePercent, peak);
            }
            // Peak private bytes are summed across rows with the same name, so two instances
            // peaking at 1 GB and 2 GB aggregate to 3 GB even if those peaks never coincided.
            PeakPrivateBytes += row.PeakPrivateBytes;
            NetBytes += row.NetBytes;
        }
    }
}
