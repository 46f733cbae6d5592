/*
 * Groups the CPU, memory, GPU and display records into one snapshot, with Empty as the all-unknown
 * default, and derives the Overview card's capped display list and refresh warnings from Displays.
 */
using SoldaZa.Presentation.Memory;

namespace SoldaZa.Presentation;

/// <summary>
/// Top-level hardware identity collection.
/// </summary>
public sealed record SystemHardwareSnapshot(
    CpuHardwareInfo                     Cpu,
    IReadOnlyList<GpuHardwareInfo>      Gpus,
    IReadOnlyList<DisplayHardwareInfo>  Displays)
{
    public static SystemHardwareSnapshot Empty { get; } = new(
        CpuHardwareInfo.Unknown,
        Array.Empty<GpuHardwareInfo>(),
        Array.Empty<DisplayHardwareInfo>());

    public const int OverviewDisplayLimit = 5;

    public MemoryHardwareInfo Memory { get; init; } = MemoryHardwareInfo.Unknown;

    /// <summary>First N displays for the compact Overview card.</summary>
    public IReadOnlyList<DisplayHardwareInfo> OverviewDisplays =>
        Displays.Count is > OverviewDisplayLimit
            ? Displays.Take(OverviewDisplayLimit).ToArray()
            : Displays;

    /// <summary>
    /// Checks only the first OverviewDisplayLimit displays, matching the capped list, so a sixth
    /// display below its maximum refresh does not set it, though HasRefreshWarning does.
    /// </summary>
    public bool HasOverviewRefreshWarning =>
        Displays.Take(OverviewDisplayLimit).Any(d => d.IsRefreshBelowMax);

    public bool HasRefreshWarning => Displays.Any(d => d.IsRefreshBelowMax);
}
