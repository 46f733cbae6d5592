using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Monitoring;

// Fallback that reports an unknown refresh rate so unsupported monitoring paths do not masquerade as measured 60 Hz.
public sealed class NullDisplayRefreshProbe : IDisplayRefreshProbe
{
    public static NullDisplayRefreshProbe Instance { get; } = new();

    private NullDisplayRefreshProbe() { }

    /// <summary>
    /// Null means not measured; callers must not substitute a default rate.
    /// </summary>
    public uint? ReadMillihertz(uint pid) => null;
}
