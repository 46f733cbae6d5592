namespace SoldaZa.Presentation.Widget;

/// <summary>One table-mode object spanning both hardware columns (CPU and GPU) at once.</summary>
public sealed record WidgetTableMetricRow(
    WidgetTableRow Kind,
    string Label,
    WidgetMetricRow? Cpu,
    WidgetMetricRow? Gpu);
