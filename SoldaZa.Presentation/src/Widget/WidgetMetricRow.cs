/*
 * Holds one displayed widget metric row and splits its value into number and unit text through
 * WidgetDisplayText; DisplayLabel defaults to Label unless set on init.
 */
using SoldaZa.Presentation.Telemetry;

namespace SoldaZa.Presentation.Widget;

public sealed record WidgetMetricRow(
    WidgetMetric Metric,
    string Label,
    string Value,
    MetricState State,
    string Detail)
{
    public string DisplayLabel { get; init; } = Label;
    public string NumberText => WidgetDisplayText.NumberText(Metric, Value);
    public string UnitText => WidgetDisplayText.UnitText(Metric, Value);
}
