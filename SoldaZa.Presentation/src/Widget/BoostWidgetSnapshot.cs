namespace SoldaZa.Presentation.Widget;

/// <summary>Boost state shown by the widget; none of these claim acceleration.</summary>
public enum BoostWidgetState
{
    /// <summary>No session is known to be active.</summary>
    Off,
    /// <summary>Discovery is still inconclusive.</summary>
    Waiting,
    /// <summary>A bounded evidence-backed plan is being applied.</summary>
    Applying,
    /// <summary>
    /// Active has no comment of its own; Partial and Error come after it.
    /// </summary>
    Active,
    /// <summary>Some exact placements failed and no reversal has been promised.</summary>
    Partial,
    Error,
    /// <summary>
    /// Unknown is last, so it is not the default; Off is 0.
    /// </summary>
    Unknown
}

[Flags]
public enum WidgetMetric : ulong
{
    None = 0,
    BoostStatus = 1 << 0,
    Fps = 1 << 1,
    OnePercentLowFps = 1 << 2,
    CpuUsage = 1 << 3,
    CpuClock = 1 << 4,
    CpuPeakClock = 1 << 5,
    CpuTemperature = 1 << 6,
    CpuTemperature1m = 1 << 7,
    CpuTemperature10m = 1 << 8,
    GpuUsage = 1 << 9,
    GpuCoreClock = 1 << 10,
    GpuMemoryClock = 1 << 11,
    GpuTemperature = 1 << 12,
    GpuTemperature1m = 1 << 13,
    GpuTemperature10m = 1 << 14,
    Responsiveness = 1 << 15,
    NetworkUsage = 1 << 16,
    MemoryUsage = 1 << 17,

    /// <summary>
    /// Sets the 18 bits 0 to 17, so the value is 262143. Raise the shift when a metric is added, or
    /// the new metric is left out of All.
    /// </summary>
    All = (1 << 18) - 1,

    /// <summary>
    /// Ten metrics are on by default. The peak clock, GPU memory clock, averaged temperatures,
    /// responsiveness and network are off.
    /// </summary>
    Default = BoostStatus | Fps | OnePercentLowFps | CpuUsage | CpuClock | CpuTemperature
        | GpuUsage | GpuCoreClock | GpuTemperature | MemoryUsage
}

/// <summary>Presentation typeface selectable for the widget's canvas.</summary>
public enum WidgetFont
{
    /// <summary>
    /// SegoeUi is 0 and is the default font.
    /// </summary>
    SegoeUi,
    Bahnschrift,
    Consolas,
    Tahoma,
    Verdana
}

/// <summary>The two arrangements of the exact same selected metric set.</summary>
public enum WidgetLayout
{
    /// <summary>
    /// List is 0; both layouts show the same selected metrics.
    /// </summary>
    List,
    Table
}

/// <summary>
/// Shared is for an order that applies to both the list and the table.
/// </summary>
internal enum WidgetOrderScope
{
    List,
    Table,
    Shared
}

/// <summary>
/// Rows available to the table arrangement. Runtime equality is still controlled
/// by the selected metrics; adding a value here defaults to hidden.
/// </summary>
public enum WidgetTableRow
{
    /// <summary>
    /// Usage is 0. Whether a row is shown still depends on the selected metrics.
    /// </summary>
    Usage,
    Temperature,
    Clock,
    PeakClock,
    MemoryClock,
    Temperature1m,
    Temperature10m
}
