/*
 * Defines the verified access snapshot and the capability policy derived from it.
 * FromVerifiedSnapshot grants realtime boost and smart route only while the snapshot is unexpired
 * and lists the matching feature id. The recovery flag is copied as it is.
 */
using SoldaZa.Contracts.V1;
using System.Collections.Generic;
using System.Linq;

namespace SoldaZa.Presentation.Licensing;

public sealed record ProductAccessSnapshot(ulong AccessRevision, long ExpiresAtMs, IReadOnlyList<string> Features, bool RecoveryPending, bool Expired = false);

public sealed record ProductAccessPolicy(bool CanUseRealtimeBoost, bool CanUseSmartRoute, bool RecoveryPending)
{
    public const string RealtimeBoostFeature = "boost.realtime";
    public const string SmartRouteFeature = "network.accel";
    public static ProductAccessPolicy Free { get; } = new(false, false, false);
    /// <summary>
    /// Defaults to the realtime-boost grant unless it is set explicitly in an initializer.
    /// </summary>
    public bool CanUseSystemOptimization { get; init; } = CanUseRealtimeBoost;
    public bool CanUseLiveTelemetry => true;
    public bool CanUseManualOptimization => true;
    public bool CanApplyCalibratedGpuProfile => true;
    public bool HasPremiumFeatures => CanUseRealtimeBoost || CanUseSmartRoute || CanUseSystemOptimization;
    public static ProductAccessPolicy FromVerifiedSnapshot(ProductAccessSnapshot snapshot, long nowUnixMs)
    {
        // Expiry must be strictly after now, so ExpiresAtMs 0 or equal to now grants neither
        // feature.
        var current = !snapshot.Expired && snapshot.ExpiresAtMs > nowUnixMs;
        return new(
            current && snapshot.Features.Contains(RealtimeBoostFeature, System.StringComparer.Ordinal),
            current && snapshot.Features.Contains(SmartRouteFeature, System.StringComparer.Ordinal),
            snapshot.RecoveryPending);
    }
}
