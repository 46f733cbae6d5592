using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

/// <summary>
/// A compact per-core gauge. Each tile owns its own instance, so an
/// update raises PropertyChanged on that tile alone — the main window
/// never re-walks the whole core collection when one core changes.
///
/// The same holds for the temperature: a core-package reading belongs
/// to one logical core, so each tile carries only its own value rather
/// than a shared snapshot. An update raises change notifications on
/// that tile alone, and a vendor that exposes a single package reading
/// across its cores simply repeats the same value across the tiles of
/// that package.
/// </summary>
public sealed partial class CoreUsageTile : ObservableObject
{
    public CoreUsageTile(uint logicalIndex, bool isEfficiency)
    {
        LogicalIndex = logicalIndex;
        IsEfficiency = isEfficiency;
    }

    public uint LogicalIndex { get; }

    /// <summary>"CPU 0" — logical processor number, 0-based, matching
    /// the plugin's InstanceNames ("CPU i").</summary>
    public string Label => $"CPU {LogicalIndex}";

    /// <summary>
    /// Whether the topology marked this core as efficiency rather than
    /// performance (EfficiencyClass above zero). False both for
    /// performance cores and for topology where the split is unknown.
    /// </summary>
    public bool IsEfficiency { get; }

    /// <summary>Utilisation in [0, 100]. Null — rendered blank, never
    /// a fabricated zero — while the counter is still warming up.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(GaugePercent))]
    private double? _usagePercent;

    /// <summary>
    /// The fill the ring actually draws. Separate from the nullable value
    /// the label binds to, so an unknown reading clears the ring to an
    /// empty track instead of not firing its change notification at all.
    /// </summary>
    public double GaugePercent => UsagePercent ?? 0;

    /// <summary>
    /// Non-finite input becomes null rather than a clamped bound. Finite input is clamped, so 104
    /// shows as 100 and −3 shows as 0.
    /// </summary>
    public void Update(double? usagePercent)
    {
        // Assigning through the generated property raises change notifications for both
        // UsagePercent and GaugePercent on this tile only.
        UsagePercent = usagePercent is { } value && double.IsFinite(value)
            ? Math.Clamp(value, 0d, 100d)
            : null;
    }

    /// <summary>Current package temperature in whole degrees Celsius, or null
    /// when unknown (a vendor that exposed no sensor, or a reading outside the
    /// plausible range). Independent per tile.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TemperatureText))]
    [NotifyPropertyChangedFor(nameof(HasTemperature))]
    private int? _temperatureCelsius;

    /// <summary>The degrees, or empty when there is no reading — never a
    /// fabricated 0 °C.</summary>
    public string TemperatureText => TemperatureMath.Format(TemperatureCelsius) ?? string.Empty;

    public bool HasTemperature => TemperatureText.Length > 0;

    /// <summary>
    /// The value is stored as given; range filtering happens when TemperatureText formats it, so an
    /// out-of-range value renders as empty.
    /// </summary>
    public void UpdateTemperature(int? celsius) => TemperatureCelsius = celsius;
}
