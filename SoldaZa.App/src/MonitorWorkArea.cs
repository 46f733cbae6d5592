/*
 * Holds one monitor's bounds and work rectangles together with its DPI scale.
 */
namespace SoldaZa.App;

internal readonly record struct MonitorWorkArea(
    nint Monitor,
    string DeviceName,
    NativeRect Bounds,
    NativeRect Work,
    double DpiScale,
    bool IsPrimary)
{
    /// <summary>
    /// For example, 2880 pixels at scale 1.5 gives 1920.
    /// </summary>
    public double WorkWidthDip => (Work.Right - Work.Left) / DpiScale;
    public double WorkHeightDip => (Work.Bottom - Work.Top) / DpiScale;
}
