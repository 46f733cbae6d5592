using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Boost;

/// <summary>Boost screen presentation constants.</summary>
public static class BoostViewModel
{
    /// <summary>The order of the resource-protection manifest rows: the four protected services in contract order.</summary>
    public static readonly IReadOnlyList<ResourceProtectionTarget> ResourceProtectionTargetDisplayOrder =
    [
        ResourceProtectionTarget.WindowsSearch,
        ResourceProtectionTarget.SysMain,
        ResourceProtectionTarget.Defender,
        ResourceProtectionTarget.DeliveryOptimization,
    ];
}
