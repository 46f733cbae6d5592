/*
 * Checks a verified online policy from the V1 wire and keeps it only if every bound holds.
 * FromNative limits sizes and parses the context and claims protobufs. It ties them together
 * through the business revision and a SHA-256 of the raw context bytes, then range-checks the
 * analysis thresholds. Any failed check or malformed protobuf yields null. The context and claims
 * accessors return clones, so callers cannot change the stored messages.
 */
using SoldaZa.Contracts.Licensing.V2;
using SoldaZa.Presentation.Boost;
using Google.Protobuf;
using System.Linq;
using System.Security.Cryptography;
using WireV1 = SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Licensing;

/// <summary>Owner's V1 mirror: revision boundaries plus explicitly parsed v2 business protos.</summary>
public sealed class VerifiedBoostPolicy
{
    private readonly BoostContext _context;
    private readonly BoostStrategyClaims _claims;

    public ulong AccessRevision { get; }
    public ulong BusinessRevision { get; }
    public BoostContext Context => _context.Clone();
    public BoostStrategyClaims Claims => _claims.Clone();
    public SessionAnalysisParameters Analysis { get; }
    public uint GamePid => _context.GamePid;
    /// <summary>
    /// The checked cast cannot throw for a constructed instance, since FromNative rejects creation
    /// times above long.MaxValue.
    /// </summary>
    public long GameStartTime => checked((long)_context.GameCreationTime);
    public IReadOnlyList<uint> GameCandidateSetIds => _claims.GamePlacement.CpuSetIds.ToArray();

    private VerifiedBoostPolicy(WireV1.VerifiedOnlinePolicy policy, BoostContext context, BoostStrategyClaims claims, SessionAnalysisParameters analysis)
    {
        AccessRevision = policy.AccessRevision;
        BusinessRevision = policy.BusinessRevision;
        _context = context;
        _claims = claims;
        Analysis = analysis;
    }

    /// <summary>
    /// A system-kind policy never matches a game. Pid and start time must both agree, so a reused
    /// pid with another start time does not match.
    /// </summary>
    public bool Matches(BoostTarget game) =>
        _context.Kind == ContextKind.Game && game.Pid == GamePid && game.StartTime == GameStartTime;

    /// <summary>Returns null for a malformed, unbound or out-of-range policy.</summary>
    public static VerifiedBoostPolicy? FromNative(WireV1.VerifiedOnlinePolicy policy)
    {
        // Zero revision or remaining time, and empty or over-64 KiB payloads, are rejected before
        // any parsing.
        if (policy.AccessRevision == 0 || policy.RemainingMs == 0 ||
            policy.Context.Length is > 65_536 or 0 || policy.StrategyClaims.Length is > 65_536 or 0)
            return null;
        try
        {
            BoostContext context = BoostContext.Parser.ParseFrom(policy.Context);
            BoostStrategyClaims claims = BoostStrategyClaims.Parser.ParseFrom(policy.StrategyClaims);
            // Unknown wire kinds map to Unspecified, which the check below rejects.
            ContextKind expectedKind = policy.Kind switch
            {
                WireV1.OnlineContextKind.Game => ContextKind.Game,
                WireV1.OnlineContextKind.System => ContextKind.System,
                _ => ContextKind.Unspecified
            };
            // The hash covers the ASCII label, a zero byte, then the context bytes exactly as
            // received, so the claims bind to that serialization only. Categories must be nine
            // distinct values, with the range test done on numeric enum values. A game placement
            // is required and a side placement must be absent.
            if (context.Version != 2 ||
                context.Kind != expectedKind || expectedKind == ContextKind.Unspecified ||
                context.GameCreationTime > long.MaxValue ||
                claims.Version != 2 ||
                claims.Purpose != "soldaza.boost-strategy.v2" ||
                claims.Binding is null || claims.Binding.BusinessRevision != policy.BusinessRevision ||
                claims.ContextHash.Span.SequenceEqual(
                    SHA256.HashData([.. "soldaza.boost-context.v2\0"u8, .. policy.Context.Span])) is false ||
                claims.Features.Contains("boost.realtime") is false ||
                context.Cpus.Count is < 1 or > 1024 ||
                claims.Categories.Count is not 9 ||
                claims.Categories.Select(c => c.Category).Distinct().Count() is not 9 ||
                claims.Categories.Any(c => c.Category is < SideAppCategory.Unknown or > SideAppCategory.SelfProduct) ||
                claims.GamePlacement is null || claims.SidePlacement is not null ||
                claims.GameCpuPriority is < 1 or > 2 || claims.GameGpuPriority is < 1 or > 2 ||
                SessionAnalysisParameters.FromWire(claims.SessionAnalysis) is not { } analysis)
                return null;
            return new VerifiedBoostPolicy(policy, context, claims, analysis);
        }
        catch (InvalidProtocolBufferException) { return null; }
    }

    /// <summary>
    /// Maps the monitoring enum to the wire enum by name; unlisted values become Unspecified.
    /// </summary>
    public static SideAppCategory ToWireCategory(Monitoring.SideAppCategory category) => category switch
    {
        Monitoring.SideAppCategory.Unknown => SideAppCategory.Unknown,
        Monitoring.SideAppCategory.VoiceChat => SideAppCategory.VoiceChat,
        Monitoring.SideAppCategory.Capture => SideAppCategory.Capture,
        Monitoring.SideAppCategory.AudioProcessing => SideAppCategory.AudioProcessing,
        Monitoring.SideAppCategory.PeripheralSuite => SideAppCategory.PeripheralSuite,
        Monitoring.SideAppCategory.Launcher => SideAppCategory.Launcher,
        Monitoring.SideAppCategory.Overlay => SideAppCategory.Overlay,
        Monitoring.SideAppCategory.Browser => SideAppCategory.Browser,
        Monitoring.SideAppCategory.SelfProduct => SideAppCategory.SelfProduct,
        _ => SideAppCategory.Unspecified
    };
}

/// <summary>V2 SessionAnalysisPolicy accepted by the local presentation after deterministic range check.</summary>
public sealed record SessionAnalysisParameters(
    uint CpuRivalPermilleCore,
    uint MemoryRivalPermille,
    uint GpuRivalPercent,
    uint NeighborSustainSamples,
    uint MaxTargetsPerRule,
    uint StutterPeakSingleCorePercent,
    ulong DownloaderNetBytesFloor,
    uint PressurePercent,
    uint PressureSustainSamples)
{
    /// <summary>
    /// Turns per-core permille into a percent of the whole machine: 1500 permille on 8 processors
    /// gives 1500 / 10 / 8 = 18.75. A non-positive count yields null.
    /// </summary>
    public double? CpuRivalPercent(int processors) =>
        processors > 0 ? CpuRivalPermilleCore / 10d / processors : null;

    /// <summary>
    /// For example, 50 permille of 16,000,000,000 bytes gives 800,000,000, with the fraction
    /// truncated. Non-positive memory yields null.
    /// </summary>
    public long? MemoryRivalBytes(long memory) =>
        memory > 0 ? (long)(memory * (MemoryRivalPermille / 1000d)) : null;

    /// <summary>Range is revalidated locally: the client never trusts the peer for analysis thresholds.</summary>
    public static SessionAnalysisParameters? FromWire(SessionAnalysisPolicy? p)
    {
        // A missing policy or any value outside its inclusive range rejects the whole set. For
        // example, the downloader floor must lie between 1 MiB and 1 GiB.
        if (p is null ||
            p.CpuRivalPermilleCore is < 100 or > 2000 ||
            p.MemoryRivalPermille is < 10 or > 200 ||
            p.GpuRivalPercent is < 1 or > 50 ||
            p.NeighborSustainSamples is < 2 or > 10 ||
            p.MaxTargetsPerRule is < 1 or > 3 ||
            p.StutterPeakSingleCorePercent is < 50 or > 100 ||
            p.DownloaderNetBytesFloor is < 1048576 or > 1073741824 ||
            p.PressurePercent is < 80 or > 95 ||
            p.PressureSustainSamples is < 2 or > 10) return null;
        // The argument order must match the record's positional parameters, since the types are
        // nearly all uint and a swap would still compile.
        return new SessionAnalysisParameters(
            p.CpuRivalPermilleCore, p.MemoryRivalPermille, p.GpuRivalPercent,
            p.NeighborSustainSamples, p.MaxTargetsPerRule, p.StutterPeakSingleCorePercent,
            p.DownloaderNetBytesFloor, p.PressurePercent, p.PressureSustainSamples);
    }
}
