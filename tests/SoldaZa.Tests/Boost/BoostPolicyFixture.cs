/*
 * Shared helpers for the boost tests: a CPU layout, and a verified boost policy for one game built
 * the way the service delivers it. Policy serialises a BoostContext, hashes those exact bytes into
 * the claims, and passes both blobs through VerifiedBoostPolicy.FromNative, so the policy only
 * applies to the pid and start time it was given.
 */
using System.Security.Cryptography;
using Google.Protobuf;
using SoldaZa.Contracts.Licensing.V2;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Licensing;

namespace SoldaZa.Tests.Boost;

/// <summary>A boost policy for one game as the service hands it over (context and claims blobs), and a CPU layout.</summary>
internal static class BoostPolicyFixture
{
    /// <summary>
    /// Logical CPU i gets CPU set id 256+i and core i/2, so cores come in sibling pairs; in
    /// Layout(12), core 3 is made of ids 262 and 263.
    /// </summary>
    public static CpuLayout Layout(int logical) => CpuLayout.FromCores(Enumerable.Range(0, logical)
        .Select(i => new CpuCore((uint)(256 + i), (uint)i, (uint)(i / 2), 0, 0, 0)));

    /// <summary>
    /// The default placement is CPU sets 258 to 261, which are cores 1 and 2. The default GPU
    /// priority of 1 produces no GPU step in the plan rules, while 2 produces High.
    /// </summary>
    public static VerifiedBoostPolicy Policy(uint pid, long startTime, CpuPlacement? placement = null, uint gpuPriority = 1)
    {
        var context = new BoostContext { Version = 2, Kind = ContextKind.Game, GamePid = pid, GameCreationTime = (ulong)startTime };
        // The context always lists twelve CPUs in the same numbering as Layout(12), whatever
        // layout a test passes to the planner.
        context.Cpus.AddRange(Enumerable.Range(0, 12).Select(i => new CpuDescriptor { CpuSetId = (uint)(256 + i), LogicalIndex = (uint)i, CoreIndex = (uint)(i / 2) }));
        var contextBytes = context.ToByteString();
        // ContextHash is SHA-256 over a domain prefix ending in NUL, followed by contextBytes, so
        // the claims are tied to the very bytes that are passed as Context below.
        var claims = new BoostStrategyClaims
        {
            Version = 2, Purpose = "soldaza.boost-strategy.v2", Binding = new AuthorityBinding { BusinessRevision = 1 },
            ContextHash = ByteString.CopyFrom(SHA256.HashData([.. "soldaza.boost-context.v2\0"u8, .. contextBytes.Span])),
            GamePlacement = placement ?? new CpuPlacement { Mode = PlacementMode.CpuSets, CpuSetIds = { 258, 259, 260, 261 } },
            GameCpuPriority = 2, GameGpuPriority = gpuPriority,
            SessionAnalysis = new SessionAnalysisPolicy
            {
                CpuRivalPermilleCore = 500, MemoryRivalPermille = 50, GpuRivalPercent = 10, NeighborSustainSamples = 2, MaxTargetsPerRule = 2,
                StutterPeakSingleCorePercent = 80, DownloaderNetBytesFloor = 10 << 20, PressurePercent = 90, PressureSustainSamples = 2,
            },
        };
        claims.Features.Add("boost.realtime");
        // Categories 1 to 9 all keep their placement and allow efficiency mode, so category policy
        // alone never blocks a side app in these tests.
        claims.Categories.AddRange(Enumerable.Range(1, 9).Select(c => new CategoryPolicy
            { Category = (SideAppCategory)c, Placement = CategoryPlacement.Preserve, Efficiency = EfficiencyPolicy.Enable }));
        // RemainingMs leaves a minute of validity; the null-forgiving operator asserts that
        // FromNative accepted these blobs.
        return VerifiedBoostPolicy.FromNative(new VerifiedOnlinePolicy
        {
            AccessRevision = 1, BusinessRevision = 1, RemainingMs = 60_000, Kind = OnlineContextKind.Game,
            Context = contextBytes, StrategyClaims = claims.ToByteString(),
        })!;
    }
}
