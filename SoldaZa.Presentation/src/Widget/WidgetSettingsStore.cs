/*
 * Holds the widget's persisted settings and the policies applied to them: placement validation
 * against the current monitors, a two-second publish throttle, and a normalization pass. Clamp
 * drops unusable screens and invalid saved geometry, then picks the saved monitor or else the
 * primary or first one. It sizes the window to fit that work area and clamps its position inside
 * it. Normalize on settings builds a new instance with masked metrics, defined enum values,
 * completed orders and a checked placement.
 */
namespace SoldaZa.Presentation.Widget;

/// <summary>Persisted window geometry in device-independent pixels.</summary>
public sealed record WidgetPlacement(
  string MonitorDeviceName,
  double LeftDip,
  double TopDip,
  double WidthDip,
  double HeightDip);

/// <summary>Multi-monitor work area snapshot.</summary>
public sealed record WidgetWorkArea(
  string DeviceName,
  double Left,
  double Top,
  double Width,
  double Height,
  bool IsPrimary);

/// <summary>
/// Validates stored placement against the current display layout: invalid geometry or a missing
/// monitor falls back, and the window is clamped into the target work area instead of parking off-screen.
/// </summary>
public static class WidgetPlacementPolicy {
  public const double MinimumWidthDip = 240;
  public const double MaximumWidthDip = 1440;

  /// <param name="saved">Last persisted geometry, or null for first placement.</param>
  /// <param name="screens">Work areas of the connected displays.</param>
  /// <param name="preferredHeightDip">Typical widget height for the chosen layout.</param>
  public static WidgetPlacement? Clamp(
    WidgetPlacement? saved,
    IReadOnlyList<WidgetWorkArea> screens,
    double preferredHeightDip = 420,
    double preferredWidthDip = 320) {
    // Screens with non-finite coordinates or a non-positive size are ignored; if none remain, the
    // result is null.
    var usable = screens.Where(s => double.IsFinite(s.Left) && double.IsFinite(s.Top) &&
      double.IsFinite(s.Width) && double.IsFinite(s.Height) && s.Width > 0 && s.Height > 0).ToArray();
    if (usable.Length == 0) return null;

    saved = Normalize(saved);
    var target = usable.FirstOrDefault(s => s.DeviceName == saved?.MonitorDeviceName);
    // This is true when the saved placement is null, invalid, or on a monitor that is gone; the
    // position is then recomputed, but a valid saved size is still used.
    var firstPlacement = target == null;
    target ??= usable.FirstOrDefault(s => s.IsPrimary) ?? usable[0];
    // The preferred width is clamped to 240–1440; a non-finite or non-positive value gives 320.
    var preferredWidth = double.IsFinite(preferredWidthDip) && preferredWidthDip > 0
      ? Math.Clamp(preferredWidthDip, MinimumWidthDip, MaximumWidthDip) : 320.0;
    // Capping the width at the work-area width can leave it below 240 on a narrow screen.
    var width = Math.Min(saved?.WidthDip ?? preferredWidth, target.Width);
    var preferredHeight = double.IsFinite(preferredHeightDip) && preferredHeightDip > 0 ? preferredHeightDip : 420;
    var height = Math.Min(saved?.HeightDip ?? preferredHeight, target.Height);
    const double margin = 16;
    // Example: on a 0,0 work area of 1920×1040 with a 320×420 window, left is 1584 and top is 604,
    // anchoring the window 16 DIP from the bottom-right corner.
    var left = firstPlacement ? target.Left + target.Width - width - margin : saved!.LeftDip;
    var top = firstPlacement ? target.Top + target.Height - height - margin : saved!.TopDip;
    // Because width and height never exceed the work area, the clamp's upper bound never falls
    // below its lower bound.
    left = Math.Clamp(left, target.Left, target.Left + target.Width - width);
    top = Math.Clamp(top, target.Top, target.Top + target.Height - height);
    return new WidgetPlacement(target.DeviceName, left, top, width, height);
  }

  /// <summary>
  /// Non-finite values or a non-positive height reject the placement, while any width, even zero or
  /// negative, is clamped rather than rejected.
  /// </summary>
  public static WidgetPlacement? Normalize(WidgetPlacement? placement) =>
    placement is not null && double.IsFinite(placement.LeftDip) && double.IsFinite(placement.TopDip) &&
      double.IsFinite(placement.WidthDip) && double.IsFinite(placement.HeightDip) && placement.HeightDip > 0
      ? placement with { WidthDip = Math.Clamp(placement.WidthDip, MinimumWidthDip, MaximumWidthDip) }
      : null;
}

/// <summary>
/// Publishes at most one state every two seconds unless a command must be reflected immediately.
/// </summary>
public sealed class WidgetRefreshPolicy {
  /// <summary>
  /// This is null until the first publish, so the first call always publishes.
  /// </summary>
  private long? _lastPublished;

  public bool ShouldPublish(long nowMilliseconds, bool immediate = false) {
    // Example: after a publish at 10000, a call at 11999 is suppressed and one at 12000 publishes;
    // a clock that goes backwards also publishes.
    if (!immediate && _lastPublished is { } previous && nowMilliseconds >= previous &&
        nowMilliseconds - previous < 2_000) return false;

    // Immediate publishes also restart the two-second window.
    _lastPublished = nowMilliseconds;
    return true;
  }
}

public sealed class WidgetSettings {
  public int SchemaVersion { get; set; } = 1;
  public bool Enabled { get; set; }
  public bool AlwaysOnTop { get; set; }
  public bool PositionLocked { get; set; }
  public WidgetMetric Metrics { get; set; } = WidgetMetric.Default;
  public WidgetLayout Layout { get; set; } = WidgetLayout.Table;
  public WidgetMetric[] MetricOrder { get; set; } = WidgetLayoutPolicy.DefaultMetricOrder();
  public WidgetTableRow[] TableRowOrder { get; set; } = WidgetLayoutPolicy.DefaultTableOrder();
  [System.Text.Json.Serialization.JsonConverter(typeof(WidgetFontJsonConverter))]
  public WidgetFont Font { get; set; }
  public bool GpuFirst { get; set; }
  public WidgetPlacement? Placement { get; set; }

  /// <summary>
  /// Returns a fresh copy with SchemaVersion forced to 1 and Metrics masked to the bits in All.
  /// </summary>
  public WidgetSettings Normalize() => new() {
    SchemaVersion = 1,
    Enabled = Enabled,
    AlwaysOnTop = AlwaysOnTop,
    PositionLocked = PositionLocked,
    Metrics = Metrics & WidgetMetric.All,
    Layout = Enum.IsDefined(Layout) ? Layout : WidgetLayout.Table,
    Font = WidgetFontPolicy.Normalize(Font),
    GpuFirst = GpuFirst,
    MetricOrder = WidgetLayoutPolicy.NormalizeMetrics(MetricOrder),
    TableRowOrder = WidgetLayoutPolicy.NormalizeTable(TableRowOrder),
    Placement = WidgetPlacementPolicy.Normalize(Placement)
  };
}
