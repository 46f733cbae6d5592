using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Network;

/// <summary>Authorization and route state shown by the NetAccel settings page.</summary>
public enum NetAccelAuthorizationState
{
    /// <summary>
    /// None is 0, the state before authorization starts.
    /// </summary>
    None,
    Pending,
    Unavailable
}

/// <summary>Product-owned route preparation state.</summary>
public enum SmartRoutePreparationStage
{
    /// <summary>
    /// None is 0; Ready and Failed end a preparation.
    /// </summary>
    None,
    Starting,
    Preparing,
    Ready,
    Failed
}
