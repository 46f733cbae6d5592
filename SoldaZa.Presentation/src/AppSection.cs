/*
 * Enums shared across the UI for navigation sections, boost durations, density, optimization kinds
 * and sources, and minimize target, plus the clipboard abstraction.
 */
namespace SoldaZa.Presentation;

public enum AppSection
{
    Overview,
    ProcessTuning,
    WindowsTuning,
    NetworkTuning,
    Monitoring,
    Settings,
    Widget,
    Notifications,
    Assistant,
}

public enum BoostDuration
{
    OneMinute,
    FiveMinutes,
    FifteenMinutes,
    OneHour,
}

public enum UiDensity
{
    Normal,
    Compact,
}

/// <summary>
/// Values start at 1, so default(OptimizationKind), which is 0, matches no named kind.
/// </summary>
public enum OptimizationKind
{
    Priority = 1,
    CpuSets = 2,
    Affinity = 3,
    IoPriority = 4,
    MemoryPriority = 5,
    Efficiency = 6,
    GpuPriority = 7
}

public enum OptimizationSource
{
    Manual,
    Rule,
    BoostPlan
}

public enum MinimizeTarget
{
    Taskbar,
    SystemTray
}

public interface IClipboardService
{
    bool IsAvailable { get; }
    bool TrySetText(string text);

    string? TryGetText();
}
