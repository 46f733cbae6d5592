using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SoldaZa.Presentation.Network;

/// <summary>Region pin variants emitted by the NetAccel service.</summary>
public enum NetAccelRegionPinKind
{
    /// <summary>
    /// Auto is 0, the default when no region pin is chosen.
    /// </summary>
    Auto,
    Direct,
    Relay
}

/// <summary>Relay occupancy reported by the NetAccel service.</summary>
public enum NetAccelRelayLoadBand
{
    /// <summary>
    /// Unknown is 0, so a missing load report reads as unknown rather than as low load.
    /// </summary>
    Unknown,
    Low,
    Medium,
    High
}

public enum NetAccelCatalogFailure
{
    /// <summary>
    /// Account is 0. Stale is separate from Invalid and Unavailable.
    /// </summary>
    Account,
    Unavailable,
    Invalid,
    Stale
}

/// <summary>A catalog step that failed; Retryable marks failures a later attempt may clear.</summary>
public sealed class NetAccelCatalogException(NetAccelCatalogFailure failure, bool retryable)
    : Exception($"NetAccel catalog: {failure}.")
{
    public NetAccelCatalogFailure Failure { get; } = failure;
    public bool Retryable { get; } = retryable;
}

internal static class NetAccelPolicy
{
    /// <summary>Deadline of one whole catalog download, headers and body.</summary>
    public static readonly TimeSpan TotalTimeout = TimeSpan.FromSeconds(30);
}

/// <summary>The validated catalog package (JSON); OfferedFlags is what the account is offered.</summary>
public sealed record NetAccelPackage(
    [property: JsonPropertyName("version")] int Version,
    [property: JsonPropertyName("offeredFlags")] ulong OfferedFlags)
{
    public const int CurrentVersion = 1;
}

public sealed record NetAccelCatalogSelection(NetAccelPackage Package);

/// <summary>While the service is briefly unreachable the cached package stands in; without one, nothing does.</summary>
internal static class NetAccelTransientCatalog
{
    public static NetAccelCatalogSelection Select(NetAccelPackage? cached, NetAccelPackage? fresh) =>
        new(fresh ?? cached ?? throw new NetAccelCatalogException(NetAccelCatalogFailure.Unavailable, true));
}
