namespace SoldaZa.Presentation.Monitoring;

/// <summary>No-op test/inert implementation: avoids OS dependence while preserving the monitoring service contract.</summary>
public sealed class NullForegroundWindowProbe : IForegroundWindowProbe
{
    public static NullForegroundWindowProbe Instance { get; } = new();

    private NullForegroundWindowProbe() { }

    /// <summary>
    /// Returns the Unreadable snapshot, so nothing is ever detected through this probe.
    /// </summary>
    public ForegroundWindowSnapshot Read() => ForegroundWindowSnapshot.None;
}
