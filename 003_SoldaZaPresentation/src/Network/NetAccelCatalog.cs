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
