using System.Runtime.CompilerServices;

namespace SoldaZa.Presentation;

/// <summary>
/// Presentation-ready telemetry facts copied off the UI thread before apply.
/// Null machine-level values are absent readings, never a temperature floor.
/// </summary>
public sealed record SystemTemperatureSnapshot(TemperatureTrend Cpu, TemperatureTrend Gpu)
{
    /// <summary>
    /// Both trends are null here, and Blanked keeps them null rather than turning them into
    /// Unknown.
    /// </summary>
    public static SystemTemperatureSnapshot Empty { get; } = new(null, null);

    /// <summary>
    /// Preserves the declaration shape while making every axis and all history
    /// explicitly unknown for the unavailable sampler. Never repeats old data.
    /// </summary>
    public SystemTemperatureSnapshot Blanked() => new(
        Cpu is null ? null : TemperatureTrend.Unknown,
        Gpu is null ? null : TemperatureTrend.Unknown);
}
