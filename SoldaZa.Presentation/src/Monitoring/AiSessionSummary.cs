/*
 * Turns a finished session's retrospective report and the recommendation verdicts into one
 * plain-text block for a local model. Build writes the sections in a fixed order: header, system
 * series, network, thermal and throttle, threshold coverage, episodes and recommendations, then
 * ranked process rows. Small private helpers format each value with the invariant culture so every
 * number uses a dot decimal. Only the process rows are checked against MaxChars. Earlier sections
 * are always written in full, and rows stop being added at the first one that would pass the
 * bound.
 */
using System.Globalization;
using System.Linq;
using System.Text;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// One tuning session turned into text the local model can read.
/// Built from a <see cref="SessionRetrospectiveReport"/> and the recommendation
/// engine's verdicts, so the advice a model gives is advice about measured data.
/// </summary>
/// <remarks>
/// This builder renders at most <see cref="MaxProcessRows"/> process rows and stops adding
/// rows once the character budget is spent, so a large session degrades to fewer rows.
/// Renders with <see cref="CultureInfo.InvariantCulture"/> only: a comma decimal would
/// read as a two-field row to the model.
/// </remarks>
public static class AiSessionSummary
{
    /// <summary>
    /// Character bound used when adding process rows to the summary text.
    /// </summary>
    public const int MaxChars = 8192;

    /// <summary>
    /// Most process rows rendered from the report's process set.
    /// </summary>
    public const int MaxProcessRows = 16;

    /// <summary>
    /// The instruction template for the assistant. It names measured data as the only
    /// admissible ground and the absence of measurement as reportable.
    /// </summary>
    public const string SystemInstruction =
        "Sen SoldaZa adlı Windows oyun hızlandırıcısının geliştirici asistanısın. "
        + "Sana bir oyun oturumunun izleme günlüğünden türetilmiş bir özet verilecek. "
        + "Görevin: darboğazları ve yan uygulamaların oyuna etkisini yorumlamak, kısa ve eyleme dönük önerilerde bulunmak. "
        + "Kurallar: yalnızca verilen ölçümlere dayan; 'ölçülemedi' yazan bir değeri asla 'sorun yok' sayma; "
        + "emin olmadığın çıkarımı belirsiz olarak işaretle. Türkçe yanıt ver; teknik terimler ve process adları İngilizce kalabilir. "
        + "Oturum bitmiştir — geçmiş zaman kullan.";

    /// <summary>
    /// The assistant instruction names this same word as one the model must not read as "no
    /// problem". The NIC and thermal lines write the word inline instead of using this constant.
    /// </summary>
    private const string NotMeasured = "ölçülemedi";

    /// <summary>Renders the summary.</summary>
    public static string Build(
        SessionRetrospectiveReport report,
        string? gameName,
        IReadOnlyList<SessionRecommendation> recommendations,
        int logicalProcessors)
    {
        // Both checks run before any text is built, so a null report or recommendation list throws
        // without producing partial output.
        ArgumentNullException.ThrowIfNull(report);
        ArgumentNullException.ThrowIfNull(recommendations);

        // The initial capacity is 4096 characters, half of MaxChars. The builder still grows if
        // the unbounded sections need more.
        var builder = new StringBuilder(4 << 10);
        builder.AppendLine("SoldaZa oturum özeti (izleme günlüğünden türetildi).");
        // Minutes come from TotalElapsedMs with one decimal, so 5,430,000 ms renders as "90.5".
        builder.AppendLine(Invariant(
            "Pencere: {0} – {1} ({2} dk, {3} örnek)",
            Stamp(report.FirstSampleUnixMs),
            Stamp(report.LastSampleUnixMs),
            (report.TotalElapsedMs / 60_000.0).ToString("0.0", CultureInfo.InvariantCulture),
            report.SampleCount));
        // A null or empty game name both produce the line saying the game could not be tied to the
        // session.
        builder.AppendLine(
            gameName is { Length: > 0 }
                ? $"Oyun: {gameName} (bu oturumda görüldü)"
                : "Oyun: oturuma bağlanamadı — oyuna bağlı kurallar değerlendirilmedi.");
        // A MemoryTotalBytes of zero is treated as unmeasured. The logical processor count is
        // printed exactly as the caller passed it.
        builder.AppendLine($"Mantıksal işlemci: {logicalProcessors}; RAM: {(report.MemoryTotalBytes > 0 ? $"{Mebibytes(report.MemoryTotalBytes)} MiB" : NotMeasured)}");

        builder.AppendLine("Sistem serileri (ortanca / p95 / tepe, %):");
        builder.AppendLine("- CPU: " + Series(report.Cpu));
        builder.AppendLine("- Bellek: " + Series(report.Memory));
        builder.AppendLine("- Commit: " + Series(report.Commit));
        builder.AppendLine(
            report.NicMeasured
                ? $"NIC toplamı: alınan {Mebibytes(report.NicRecvBytes)} MiB, gönderilen {Mebibytes(report.NicSendBytes)} MiB"
                : "NIC toplamı: ölçülemedi");
        // SampleCount is passed so the thermal line can say in how many of all samples the sensor
        // was read.
        builder.AppendLine("İşlemci sıcaklığı: " + Thermal(report.Thermal, report.SampleCount));
        builder.AppendLine("Kısılma (throttle): " + Throttle(report.Thermal));

        builder.AppendLine("Eşik bacağı kapsaması (değerlendirilen / aşımda örnek):");
        // An empty coverage list gets a placeholder line, and the loop below then adds nothing.
        if (report.Coverage.Count == 0)
        {
            builder.AppendLine("- hiçbir bacak değerlendirilemedi");
        }
        foreach (var line in report.Coverage)
        {
            builder.AppendLine($"- {line.Code}: {line.EvaluatedSamples} / {line.ActiveSamples}");
        }

        builder.AppendLine("Eşik aşımı episode'ları (servis damgalı):");
        if (report.Episodes.Count == 0)
        {
            // An empty episode list is not proof of a healthy session, so the placeholder tells
            // the model to read it together with the coverage rows above.
            builder.AppendLine("- yok (kapsama satırlarıyla birlikte oku)");
        }
        foreach (var episode in report.Episodes)
        {
            builder.AppendLine($"- {episode.Code}: {Stamp(episode.StartUnixMs)} – {Stamp(episode.EndUnixMs)} ({episode.SampleCount} örnek)");
        }

        builder.AppendLine("Öneri motoru çıktısı (kod = sözleşme):");
        if (recommendations.Count == 0)
        {
            builder.AppendLine("- öneri üretilmedi");
        }
        foreach (var item in recommendations)
        {
            builder.AppendLine($"- {item.Code} [{item.Severity}]: {Evidence(item)}");
        }

        // The ranked process set, rendered in order until the char budget is spent.
        builder.AppendLine($"En etkin process'ler (en fazla {MaxProcessRows}; ölçülemeyen alan \"-\"):");
        // Counts rows actually appended, so the omitted count below can be derived from it.
        var rendered = 0;
        foreach (var process in SelectProcesses(report.Processes))
        {
            var row = ProcessRow(process);
            // The extra two characters cover the line break AppendLine adds. The loop stops at the
            // first row that does not fit, so shorter rows ranked after it are never tried.
            if (builder.Length + row.Length + 2 > MaxChars)
            {
                break;
            }
            builder.AppendLine(row);
            rendered++;
        }
        // The difference is taken against the whole process list, so it counts rows cut by the
        // 16-row cap as well as rows cut by the budget. For example, 20 processes with 10 rendered
        // gives 10 omitted.
        var omitted = report.Processes.Count - rendered;
        if (omitted > 0)
        {
            builder.AppendLine($"… ({omitted} process satırı tavana sığmadı, düşürüldü)");
        }

        return builder.ToString();
    }

    /// <summary>
    /// A process with no CPU average sorts as -1, below any measured one. Ties fall to peak private
    /// bytes, then a case-insensitive name, then PID, which keeps the row order deterministic.
    /// </summary>
    private static IEnumerable<ProcessRetrospective> SelectProcesses(IReadOnlyList<ProcessRetrospective> processes) =>
        processes
            .OrderByDescending(process => process.AverageCpuPercent ?? -1.0)
            .ThenByDescending(process => process.PeakPrivateBytes)
            .ThenBy(process => process.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(process => process.Pid)
            .Take(MaxProcessRows);

    /// <summary>
    /// Missing CPU values print "-". A NetBytes of zero also prints "-", the same as an unmeasured
    /// field.
    /// </summary>
    private static string ProcessRow(ProcessRetrospective process) =>
        Invariant(
            "- {0} (pid {1}): ort CPU {2}; tepe tek çekirdek {3}; tepe private {4}; ağ {5}",
            process.Name,
            process.Pid,
            process.AverageCpuPercent is { } cpu ? "%" + Percent(cpu) : "-",
            process.PeakSingleCorePercent is { } core ? "%" + Percent(core) : "-",
            Mebibytes(process.PeakPrivateBytes) + " MiB",
            process.NetBytes > 0 ? Mebibytes(process.NetBytes) + " MiB" : "-");

    /// <summary>
    /// The numbers an emitted line carries, next to its target name.
    /// </summary>
    private static string Evidence(SessionRecommendation recommendation)
    {
        // Each recommendation code shows its single supporting metric, and a missing metric value
        // falls back to zero. Codes not listed here carry no number.
        var number = recommendation.Code switch
        {
            SessionRecommendationCode.CloseMemoryHog =>
                $"tepe private {Mebibytes(recommendation.PeakPrivateBytes ?? 0UL)} MiB",
            SessionRecommendationCode.StutterRisk or SessionRecommendationCode.DeferDefenderScan =>
                $"tepe tek çekirdek %{Percent(recommendation.PeakSingleCorePercent ?? 0.0)}",
            SessionRecommendationCode.SustainedCpuRival =>
                $"ort CPU %{Percent(recommendation.AverageCpuPercent ?? 0.0)}",
            SessionRecommendationCode.PauseDownloader =>
                $"ağ {Mebibytes(recommendation.NetBytes ?? 0UL)} MiB",
            _ => string.Empty,
        };
        // With no number, the line is just the target name, with no empty parentheses.
        return number.Length == 0
            ? recommendation.TargetName
            : $"{recommendation.TargetName} ({number})";
    }

    /// <summary>
    /// A null series means the metric was never sampled. Otherwise median, p95 and peak are each
    /// printed with one decimal.
    /// </summary>
    private static string Series(SystemSeriesStats? series) =>
        series is null ? NotMeasured : $"{Percent(series.Median)} / {Percent(series.P95)} / {Percent(series.Max)}";

    private static string Thermal(ThermalRetrospective thermal, int sampleCount)
    {
        // Without package statistics the whole temperature line reads as unmeasured, and the TjMax
        // value is not shown.
        if (thermal.Package is not { } package)
        {
            return "ölçülemedi (PawnIO yok ya da işlemci sensörü sunmuyor)";
        }
        var ceiling = thermal.TjMaxCelsius is { } tj ? $"tavan {tj} °C" : "tavan ölçülemedi";
        return $"ort {Percent(package.Mean)} °C, ortanca {Percent(package.Median)} °C, p95 {Percent(package.P95)} °C, tepe {Percent(package.Max)} °C, {ceiling}; {thermal.MeasuredSamples} / {sampleCount} örnekte ölçüldü";
    }

    private static string Throttle(ThermalRetrospective thermal)
    {
        // Zero measured samples reports unmeasured before the reason list is looked at. This keeps
        // an empty list from reading as "no throttling seen".
        if (thermal.MeasuredSamples == 0)
        {
            return NotMeasured;
        }
        // Throttled time is integer-divided to whole seconds, so 2,999 ms renders as "2 sn".
        return thermal.ThrottleReasons.Count == 0
            ? "görülmedi (ölçülen örneklerin hiçbirinde kısılma biti yoktu)"
            : $"{thermal.ThrottledMs / 1000L} sn; sebepler: {string.Join(", ", thermal.ThrottleReasons)}";
    }

    /// <summary>
    /// Timestamps are converted to the rendering machine's local time and then printed in an
    /// invariant, culture-free pattern.
    /// </summary>
    private static string Stamp(long unixMs) =>
        DateTimeOffset.FromUnixTimeMilliseconds(unixMs).ToLocalTime()
            .ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    private static string Percent(double value) => value.ToString("0.0", CultureInfo.InvariantCulture);

    /// <summary>
    /// Bytes are converted to whole mebibytes, rounded, so 10,000,000 bytes (about 9.54 MiB)
    /// renders as "10".
    /// </summary>
    private static string Mebibytes(ulong bytes) =>
        (bytes / (1024.0 * 1024.0)).ToString("0", CultureInfo.InvariantCulture);

    /// <summary>
    /// Shared by the header and process rows so composite formats also use the invariant culture.
    /// </summary>
    private static string Invariant(string format, params object[] args) =>
        string.Format(CultureInfo.InvariantCulture, format, args);
}
