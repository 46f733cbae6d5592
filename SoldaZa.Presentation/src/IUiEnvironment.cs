/*
 * Kinds of background shell work, plus a flags set over them and a hook to drop cached display
 * data.
 */
namespace SoldaZa.Presentation;

public enum ShellWorkKind
{
    ProcessList,
    GpuVendor,
    Telemetry,
    NetCounters,
    Displays
}

/// <summary>
/// Each kind has its own bit in ShellWorkKind's order, so several kinds combine into one value. All
/// is the five bits together, 31.
/// </summary>
[Flags]
public enum ShellWorkSet
{
    None = 0,
    ProcessList = 1 << 0,
    GpuVendor = 1 << 1,
    Telemetry = 1 << 2,
    NetCounters = 1 << 3,
    Displays = 1 << 4,
    All = ProcessList | GpuVendor | Telemetry | NetCounters | Displays
}

public interface IDisplayChangeAware
{
    void InvalidateDisplays();
}
