using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Retrospective thermal digest of a scope: the package temperature distribution, the
/// thermal-limit throttle evidence, and the headroom left under the die's own ceiling.
///
/// <para><see cref="TjMaxCelsius"/> is the monitored die's, not this binary's compile
/// constant, so the reported headroom belongs to the ceiling of the part being measured.</para>
/// </summary>
/// <param name="Package">
/// Package temperature over the measured instants, in degrees Celsius; <c>null</c> when
/// no package sensor was read in the window.
/// </param>
/// <param name="TjMaxCelsius">The die's own throttle ceiling; <c>null</c> while unbound.</param>
/// <param name="MeasuredSamples">Samples through which a package reading was held.</param>
/// <param name="ThrottledMs">Milliseconds spent with a thermal-limit throttle in force.</param>
/// <param name="ThrottleReasons">Distinct reasons the package throttled in the window.</param>
public sealed record ThermalRetrospective(
    SystemSeriesStats? Package,
    int? TjMaxCelsius,
    int MeasuredSamples,
    long ThrottledMs,
    IReadOnlyList<MonitorThrottleReason> ThrottleReasons)
{
    /// <summary>Nothing was measured; no observed scope, or a foreign one.</summary>
    public static ThermalRetrospective Unmeasured { get; } =
        new(Package: null, TjMaxCelsius: null, MeasuredSamples: 0, ThrottledMs: 0, ThrottleReasons: []);

    /// <summary>
    /// Degrees between the throttling threshold and the hottest package temperature reached in
    /// the window; <c>null</c> while the ceiling or the package temperature is unknown.
    /// </summary>
    public int? PeakHeadroomCelsius => Package is { } package && TjMaxCelsius is { } tjMax
        ? tjMax - (int)Math.Round(package.Max, MidpointRounding.AwayFromZero)
        : null;
}

/// <summary>
/// How long one advisory was held over the window.
///
/// <para>An episode is the unit a reader can weigh for gravity; a percentage of samples
/// cannot say a five-minute hotspot and a three-second one were the same.</para>
/// </summary>
/// <param name="Code">The advisory code.</param>
/// <param name="StartUnixMs">When the first active run of the advisory began; <c>0</c> while none was held.</param>
/// <param name="EndUnixMs">When it ceased; <c>0</c> while it was still held at window end.</param>
/// <param name="SampleCount">Instants over which the advisory was held.</param>
public sealed record AdvisoryEpisodeReport(
    AdvisoryCode Code,
    long StartUnixMs,
    long EndUnixMs,
    int SampleCount);

/// <summary>
/// How many instants a store advisory was evaluated through and held over.
/// </summary>
/// <param name="Code">The advisory code.</param>
/// <param name="EvaluatedSamples">Instants the rule was evaluated through.</param>
/// <param name="ActiveSamples">Instants it held.</param>
public sealed record AdvisoryCoverage(
    AdvisoryCode Code,
    int EvaluatedSamples,
    int ActiveSamples);

/// <summary>
/// Aggregates of one process across the window, as reported by a monitoring scope.
///
/// <para>One record whatever the scope, so the summary, transcript and export present every
/// scope alike. Each value is that scope's own observation and carries its meaning into
/// every place it is shown.</para>
/// </summary>
/// <param name="Name">Executable name, extension included, as the platform reports it.</param>
/// <param name="Pid">Process identifier.</param>
/// <param name="StartTime">Process creation time, in UTC Windows FILETIME ticks.</param>
/// <param name="SampleCount">Measured instants across the whole window.</param>
/// <param name="AverageCpuPercent">Mean load in percent of one logical CPU; <c>null</c> with no cadence between two samples.</param>
/// <param name="PeakSingleCorePercent">Highest reading, in percent of one logical CPU; <c>null</c> where the scope reports none.</param>
/// <param name="PeakWorkingSetBytes">Peak working set, in bytes; the scope's own measure.</param>
/// <param name="PeakPrivateBytes">Peak private commit, in bytes.</param>
/// <param name="PeakThreadCount">Peak number of threads.</param>
/// <param name="NetBytes">Total network payload, in bytes, received and sent.</param>
/// <param name="NetUdpBytes">UDP part of <see cref="NetBytes"/>.</param>
public sealed record ProcessRetrospective(
    string Name,
    uint Pid,
    long StartTime,
    int SampleCount,
    double? AverageCpuPercent,
    double? PeakSingleCorePercent,
    ulong PeakWorkingSetBytes,
    ulong PeakPrivateBytes,
    uint PeakThreadCount,
    ulong NetBytes,
    ulong NetUdpBytes);
