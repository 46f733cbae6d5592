namespace SoldaZa.Presentation.Boost;

/// <summary>
/// Gates the game placement (affinity) benchmark case.
/// </summary>
public static class BoostGamePlacementPolicy
{
    /// <summary>
    /// While false, Parse rejects benchmark case D.
    /// </summary>
    public static bool Enabled { get; } = false;
}
