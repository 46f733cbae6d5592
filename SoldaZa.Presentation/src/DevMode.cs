namespace SoldaZa.Presentation;

/// <summary>
/// Compiled-out developer affordances.
/// </summary>
public static class DevMode
{
    /// <summary>
    /// Indicates non-release compilation. V1 has no runtime developer switch.
    /// </summary>
    public static bool IsDevBuild =>
#if DEBUG
        true;
#else
        false;
#endif
}
