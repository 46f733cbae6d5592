/*
 * Immutable view of the foreground window's process id and window and monitor rectangles;
 * CoversMonitor is null unless both rectangles are present.
 */
namespace SoldaZa.Presentation.Monitoring;

/// <summary>Process id and geometry of the foreground window together with its monitor.</summary>
public sealed record ForegroundWindowSnapshot(uint Pid, ScreenRect? Window, ScreenRect? Monitor)
{
    /// <summary>
    /// None and NoWindow have identical fields and differ only by Kind, so callers must check Kind
    /// to tell them apart.
    /// </summary>
    public static ForegroundWindowSnapshot None { get; } = new(0, null, null) { Kind = ForegroundKind.Unreadable };

    public static ForegroundWindowSnapshot NoWindow { get; } = new(0, null, null) { Kind = ForegroundKind.NoWindow };

    public ForegroundKind Kind { get; init; }

    public bool HasProcess => Pid != 0;

    public bool? CoversMonitor => Window is { } window && Monitor is { } monitor
        ? GameDetectionPolicy.CoversFully(window, monitor)
        : null;
}
