namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// The complete reduction of a session's history: everything "Session Retrospective"
/// displays. <see cref="Empty"/> is the answer before any history exists.
/// </summary>
public sealed record SessionRetrospectiveReport(
    int SampleCount,
    long FirstSampleUnixMs,
    long LastSampleUnixMs,
    long TotalElapsedMs,
    ulong MemoryTotalBytes,
    SystemSeriesStats Cpu,
    SystemSeriesStats Memory,
    SystemSeriesStats Commit,
    IReadOnlyList<AdvisoryEpisodeReport> Episodes,
    IReadOnlyList<AdvisoryCoverage> Coverage,
    IReadOnlyList<ProcessRetrospective> Processes,
    /// <summary>NIC throughput accumulated over the session.</summary>
    ulong NicRecvBytes,
    ulong NicSendBytes,
    /// <summary>True when NIC throughput was measured.</summary>
    bool NicMeasured,
    /// <summary>Measured thermal extremes over the session, or unmeasured.</summary>
    ThermalRetrospective Thermal)
{
    /// <summary>
    /// Cpu, Memory and Commit are null here despite non-nullable types, so any reader must check
    /// SampleCount (zero) before dereferencing them. The collections are empty arrays and Thermal
    /// is ThermalRetrospective.Unmeasured rather than null, so those can be iterated or inspected
    /// directly. A single shared instance is reused for every empty answer.
    /// </summary>
    public static SessionRetrospectiveReport Empty { get; } = new(
        SampleCount: 0, FirstSampleUnixMs: 0, LastSampleUnixMs: 0, TotalElapsedMs: 0,
        MemoryTotalBytes: 0, Cpu: null!, Memory: null!, Commit: null!,
        Episodes: Array.Empty<AdvisoryEpisodeReport>(),
        Coverage: Array.Empty<AdvisoryCoverage>(),
        Processes: Array.Empty<ProcessRetrospective>(),
        NicRecvBytes: 0, NicSendBytes: 0, NicMeasured: false,
        Thermal: ThermalRetrospective.Unmeasured);
}
