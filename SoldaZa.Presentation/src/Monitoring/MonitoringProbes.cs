/*
 * Probes for a process's display refresh rate and per-process GPU usage.
 */
namespace SoldaZa.Presentation.Monitoring;

public interface IDisplayRefreshProbe
{
    /// <summary>
    /// A refresh of 144 Hz reads as 144000.
    /// </summary>
    uint? ReadMillihertz(uint pid);
}

public interface IGpuProcessUsageSampler
{
    IReadOnlyDictionary<uint, double> Sample();

    void SetEnabled(bool enabled);
}
