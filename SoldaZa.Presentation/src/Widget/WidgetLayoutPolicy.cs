namespace SoldaZa.Presentation.Widget;

public static partial class WidgetLayoutPolicy {
  /// <summary>
  /// Keeps only single-bit flags, leaving out None and combined masks such as Default or All.
  /// </summary>
  public static WidgetMetric[] DefaultMetricOrder() => Enum.GetValues<WidgetMetric>()
    .Where(metric => (ulong)metric != 0 && ((ulong)metric & ((ulong)metric - 1)) == 0).ToArray();

  public static WidgetTableRow[] DefaultTableOrder() => Enum.GetValues<WidgetTableRow>();

  public static WidgetMetric[] NormalizeMetrics(IEnumerable<WidgetMetric> order) =>
    Normalize(order, DefaultMetricOrder());

  public static WidgetTableRow[] NormalizeTable(IEnumerable<WidgetTableRow> order) =>
    Normalize(order, DefaultTableOrder());

  /// <summary>
  /// Keeps the saved order of the known entries, once each, then appends the known entries the
  /// saved order lacks in their default order; a missing order gives the default.
  /// </summary>
  private static T[] Normalize<T>(IEnumerable<T>? order, T[] defaults) =>
    (order ?? []).Where(defaults.Contains).Concat(defaults).Distinct().ToArray();

  /// <summary>CPU/GPU columns; memory clock is GPU-only in the table view.</summary>
  public static (WidgetMetric Cpu, WidgetMetric Gpu) Metrics(WidgetTableRow row) => row switch {
    WidgetTableRow.Usage => (WidgetMetric.CpuUsage, WidgetMetric.GpuUsage),
    WidgetTableRow.Temperature => (WidgetMetric.CpuTemperature, WidgetMetric.GpuTemperature),
    WidgetTableRow.Clock => (WidgetMetric.CpuClock, WidgetMetric.GpuCoreClock),
    WidgetTableRow.PeakClock => (WidgetMetric.CpuPeakClock, WidgetMetric.None),
    WidgetTableRow.MemoryClock => (WidgetMetric.None, WidgetMetric.GpuMemoryClock),
    WidgetTableRow.Temperature1m => (WidgetMetric.CpuTemperature1m, WidgetMetric.GpuTemperature1m),
    WidgetTableRow.Temperature10m => (WidgetMetric.CpuTemperature10m, WidgetMetric.GpuTemperature10m),
    _ => (WidgetMetric.None, WidgetMetric.None)
  };

  /// <summary>
  /// The subtraction wraps for zero, so this matches the flag values 1 and 2 plus the listed
  /// metrics.
  /// </summary>
  public static bool IsShared(WidgetMetric metric) =>
    (ulong)metric - 1 <= 1 || metric is WidgetMetric.OnePercentLowFps or WidgetMetric.Responsiveness or
      WidgetMetric.NetworkUsage or WidgetMetric.MemoryUsage;

  /// <summary>
  /// The table layout needs the wider default because it shows CPU and GPU columns side by side.
  /// </summary>
  public static double PreferredWidth(WidgetLayout layout) => layout == WidgetLayout.Table ? 440 : 320;
}
