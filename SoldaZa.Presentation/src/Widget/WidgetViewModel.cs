/*
 * Turns a telemetry snapshot and the widget settings into three observable row lists for the
 * overlay: a flat list of every enabled metric, the subset of shared metrics used by cards, and
 * table rows that pair a CPU and a GPU metric. Refresh captures the state once, builds one
 * localized row per enabled metric in normalized order, then reconciles each collection in place
 * through SyncRows. BoostState and BoostDetail are plain properties that raise no change
 * notifications, so the host's values take effect at the next Refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Telemetry;

namespace SoldaZa.Presentation.Widget;

/// <summary>
/// Display-only view model: the overlay merely shows the state that the main process computes and pushes over IPC.
/// </summary>
public sealed class WidgetViewModel : ObservableObject
{
    private string _gpuName = string.Empty;
    private string _cpuName = string.Empty;
    private string _gameName = string.Empty;
    private bool _isTableLayout;

    public string CpuName
    {
        get => _cpuName;
        set
        {
            // Null becomes an empty string, and CpuDisplayName is announced only when the stored
            // value really changed, because that property is computed and has no notification of
            // its own.
            if (SetProperty(ref _cpuName, value ?? string.Empty))
            {
                OnPropertyChanged(nameof(CpuDisplayName));
            }
        }
    }

    public string GpuName
    {
        get => _gpuName;
        set
        {
            // Same pattern as CpuName: null is stored as empty, and the derived GpuDisplayName is
            // announced only on a real change.
            if (SetProperty(ref _gpuName, value ?? string.Empty))
            {
                OnPropertyChanged(nameof(GpuDisplayName));
            }
        }
    }

    /// <summary>
    /// Computed on every read; bindings refresh only through the notification raised by the CpuName
    /// setter.
    /// </summary>
    public string CpuDisplayName => WidgetDisplayText.CpuName(CpuName);

    public string GpuDisplayName => WidgetDisplayText.GpuName(GpuName);

    public string GameName
    {
        get => _gameName;
        set => SetProperty(ref _gameName, value ?? string.Empty);
    }

    /// <summary>Whether the table layout is active; toggles the card's panel without rebuilding the view.</summary>
    public bool IsTableLayout
    {
        get => _isTableLayout;
        private set => SetProperty(ref _isTableLayout, value);
    }

    private bool _gpuFirst;
    /// <summary>
    /// With GpuFirst off, CPU sits in column 1 and GPU in column 2; with it on, they swap. These
    /// values change only inside Refresh, which announces both columns.
    /// </summary>
    public int CpuColumn => _gpuFirst ? 2 : 1;
    public int GpuColumn => _gpuFirst ? 1 : 2;

    private readonly ObservableCollection<WidgetMetricRow> _rows = new();
    private readonly ObservableCollection<WidgetTableMetricRow> _tableRows = new();
    private readonly ObservableCollection<WidgetMetricRow> _sharedRows = new();

    /// <summary>
    /// The read-only wrappers are created once over the private collections, so views see every
    /// in-place edit that SyncRows makes.
    /// </summary>
    public WidgetViewModel()
    {
        Rows = new ReadOnlyObservableCollection<WidgetMetricRow>(_rows);
        TableRows = new ReadOnlyObservableCollection<WidgetTableMetricRow>(_tableRows);
        SharedRows = new ReadOnlyObservableCollection<WidgetMetricRow>(_sharedRows);
    }

    public ReadOnlyObservableCollection<WidgetMetricRow> Rows { get; }

    public ReadOnlyObservableCollection<WidgetTableMetricRow> TableRows { get; }

    /// <remarks>
    /// Cards use <see cref="SharedRows"/> as the authoritative order. <see cref="Rows"/> still contains
    /// every CPU, game and GPU row for the table layout without duplicating shared metrics.
    /// </remarks>
    public ReadOnlyObservableCollection<WidgetMetricRow> SharedRows { get; }

    /// <summary>Called by the overlay host so the view model remains display-only.</summary>
    public BoostWidgetState BoostState { get; set; } = BoostWidgetState.Unknown;

    /// <summary>Optional boost display detail pushed by the main process; independent of telemetry metric states.</summary>
    public string BoostDetail { get; set; } = string.Empty;

    /// <summary>Updates the visible metrics from a pure UI snapshot; no process start, network access or system query.</summary>
    public void Refresh(DesktopTelemetryState state, WidgetSettings settings, long nowMilliseconds)
    {
        // A single capture means every row in this pass reflects the same moment.
        var snapshot = state.Capture(nowMilliseconds);

        IsTableLayout = settings.Layout == WidgetLayout.Table;
        if (_gpuFirst != settings.GpuFirst)
        {
            _gpuFirst = settings.GpuFirst;
            OnPropertyChanged(nameof(CpuColumn));
            OnPropertyChanged(nameof(GpuColumn));
        }

        var normalized = new List<WidgetMetricRow>();
        // A metric is shown only if its flag is set in settings.Metrics; its position comes from
        // the normalized order.
        foreach (var metric in WidgetLayoutPolicy.NormalizeMetrics(settings.MetricOrder))
        {
            if ((settings.Metrics & metric) == 0)
            {
                continue;
            }

            var value = snapshot[metric];
            var metricState = value.State;
            var formatted = Format(metric, value);
            var detail = Loc.Instance[LocKeys.ForWidgetState(metricState)];
            // The boost row ignores the snapshot's text and state. Error maps to Error, Unknown to
            // Unavailable and any other boost state to Fresh. The detail is BoostDetail when it is
            // not blank, otherwise the localized text for the mapped state.
            if (metric == WidgetMetric.BoostStatus)
            {
                formatted = Loc.Instance[LocKeys.ForWidgetBoostState(BoostState)];
                metricState = BoostState switch
                {
                    BoostWidgetState.Error => MetricState.Error,
                    BoostWidgetState.Unknown => MetricState.Unavailable,
                    _ => MetricState.Fresh
                };
                detail = string.IsNullOrWhiteSpace(BoostDetail)
                    ? Loc.Instance[LocKeys.ForWidgetState(metricState)] : BoostDetail;
            }

            if (metric == WidgetMetric.Responsiveness)
            {
                detail += " · " + Loc.Instance["Widget.Responsiveness.Detail"];
            }

            if (metric is WidgetMetric.CpuTemperature1m or WidgetMetric.GpuTemperature1m)
            {
                detail += " · " + Loc.Instance["Widget.Temperature1m.Detail"];
            }

            if (metric is WidgetMetric.CpuTemperature10m or WidgetMetric.GpuTemperature10m)
            {
                detail += " · " + Loc.Instance["Widget.Temperature10m.Detail"];
            }

            // The service-update message replaces the detail only for Unsupported values of the
            // listed metrics while the snapshot reports an outdated service. Because of the else,
            // it wins over the no-game message.
            if (metricState == MetricState.Unsupported && snapshot.ServiceRequiresUpdate &&
                metric is WidgetMetric.Fps or WidgetMetric.OnePercentLowFps or WidgetMetric.CpuTemperature or WidgetMetric.CpuTemperature1m
                    or WidgetMetric.CpuTemperature10m or WidgetMetric.MemoryUsage)
            {
                detail = Loc.Instance["Widget.ServiceUpdateRequired"];
            }
            else if (metricState == MetricState.Unavailable && metric is WidgetMetric.Fps or WidgetMetric.OnePercentLowFps)
            {
                detail = Loc.Instance["Widget.NoGameMeasurement"];
            }
            var label = Loc.Instance[LocKeys.ForWidgetMetric(metric)];
            // Shared metrics take a separate display label from the "Widget.Display." key plus the
            // enum name. Every other metric reuses its normal label.
            var displayLabel = WidgetLayoutPolicy.IsShared(metric)
                ? Loc.Instance["Widget.Display." + metric.ToString()]
                : label;

            // The frame window is shown in seconds; a faint parenthetical keeps
            // the 1%-low-FPS derivation discoverable while the value is fresh.
            if (metric is WidgetMetric.Fps or WidgetMetric.OnePercentLowFps
                && metricState == MetricState.Fresh
                && snapshot.FrameWindowMs is { } frameMs and > 0)
            {
                // The window is shown in seconds with up to three decimals: 1500 ms gives "1.5",
                // 2000 ms gives "2" and 16667 ms gives "16.667", using the culture's decimal
                // separator.
                var s = (frameMs / 1000d).ToString("0.###", Loc.Instance.Culture);
                label = Loc.Instance.Format("Widget.FrameWindowLabel", label, s);
                displayLabel = Loc.Instance.Format("Widget.FrameWindowLabel", displayLabel, s);
            }

            normalized.Add(new WidgetMetricRow(metric, label, formatted, metricState, detail) { DisplayLabel = displayLabel });
        }

        // _rows receives every row, while _sharedRows receives only the shared ones in the same
        // relative order. Both are keyed by metric.
        SyncRows(_rows, normalized, static row => row.Metric);
        SyncRows(_sharedRows, normalized.Where(row => WidgetLayoutPolicy.IsShared(row.Metric)).ToArray(), static row => row.Metric);
        var tableRows = new List<WidgetTableMetricRow>();
        foreach (var kind in WidgetLayoutPolicy.NormalizeTable(settings.TableRowOrder))
        {
            // Each table kind names one CPU metric and one GPU metric. A row is added when at
            // least one of them is enabled, and the missing side stays null.
            var (cpuMetric, gpuMetric) = WidgetLayoutPolicy.Metrics(kind);
            var cpu = normalized.FirstOrDefault(row => row.Metric == cpuMetric);
            var gpu = normalized.FirstOrDefault(row => row.Metric == gpuMetric);
            if (cpu is not null || gpu is not null)
            {
                tableRows.Add(new WidgetTableMetricRow(kind, Loc.Instance[LocKeys.ForWidgetTableRow(kind)], cpu, gpu));
            }
        }

        SyncRows(_tableRows, tableRows, static row => row.Kind);
    }

    /// <summary>
    /// Reconciles destination with rows position by position. Entries before targetIndex are
    /// already settled, so the search for a matching key starts at targetIndex. A missing key is
    /// inserted, a key found further on is moved up, and leftover entries at the end are removed.
    /// For example, [A,B,C] synced to [C,A] moves C to the front, giving [C,A,B], keeps A, then
    /// removes B.
    /// </summary>
    private static void SyncRows<T, TKey>(ObservableCollection<T> destination, IReadOnlyList<T> rows, Func<T, TKey> key)
        where T : class
        where TKey : struct, Enum
    {
        // Reuse every row whose key still exists. Replacing only changed values preserves item containers,
        // animations, focus and keyboard state; moving/removal therefore tracks identity, not list positions.
        for (var targetIndex = 0; targetIndex < rows.Count; targetIndex++)
        {
            var target = rows[targetIndex];
            var currentIndex = -1;
            for (var candidate = targetIndex; candidate < destination.Count; candidate++)
            {
                if (EqualityComparer<TKey>.Default.Equals(key(destination[candidate]), key(target)))
                {
                    currentIndex = candidate;
                    break;
                }
            }

            if (currentIndex < 0)
            {
                destination.Insert(targetIndex, target);
                continue;
            }

            if (currentIndex != targetIndex)
            {
                destination.Move(currentIndex, targetIndex);
            }

            // For records, Equals compares values, so an unchanged row keeps its existing instance
            // and raises no replace notification.
            if (!Equals(destination[targetIndex], target))
            {
                destination[targetIndex] = target;
            }
        }

        while (destination.Count > rows.Count)
        {
            destination.RemoveAt(destination.Count - 1);
        }
    }

    /// <summary>
    /// Produces the localized value text. A null value, or a metric that is not listed, yields an
    /// em dash. For example, a CPU usage of 37.6 becomes "38%".
    /// </summary>
    private static string Format(WidgetMetric metric, DesktopMetricValue value)
    {
        var number = value.Value;
        if (number is null)
        {
            return "—";
        }

        var culture = Loc.Instance.Culture;
        return metric switch
        {
            WidgetMetric.CpuUsage or WidgetMetric.GpuUsage => number.Value.ToString("F0", culture) + "%",
            WidgetMetric.CpuClock or WidgetMetric.CpuPeakClock => ClockMath.FormatGigahertz((int)number.Value) ?? "—",
            WidgetMetric.GpuCoreClock or WidgetMetric.GpuMemoryClock => number.Value.ToString("F0", culture) + " MHz",
            WidgetMetric.CpuTemperature or WidgetMetric.CpuTemperature1m or WidgetMetric.CpuTemperature10m or WidgetMetric.GpuTemperature
                or WidgetMetric.GpuTemperature1m or WidgetMetric.GpuTemperature10m => TemperatureMath.Format(number.Value) ?? "—",
            WidgetMetric.Fps or WidgetMetric.OnePercentLowFps => number.Value.ToString("F0", culture) + " FPS",
            WidgetMetric.Responsiveness => number.Value.ToString("F0", culture) + "%",
            WidgetMetric.NetworkUsage => "↓ " + value.DownMbps?.ToString("F2", culture) +
                                          " / ↑ " + value.UpMbps?.ToString("F2", culture) + " Mbit/s",
            WidgetMetric.MemoryUsage => number.Value.ToString("F0", culture) + "% · " +
                                           value.UsedGigabytes?.ToString("F1", culture) + " / " +
                                           value.TotalGigabytes?.ToString("F1", culture) + " GB",
            _ => "—"
        };
    }
}
