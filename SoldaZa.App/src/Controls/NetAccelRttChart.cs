/*
 * Renders a round-trip-time chart with a direct series and a relay series from a precomputed
 * NetAccelChartGeometry. Its points are normalized, with X growing to the right and Y growing
 * upward. OnRender draws three grid lines, then each series in turn. Within a series, gaps between
 * segments stay blank, one-point segments become small dots and longer segments become polylines.
 * A larger dot then marks the series' last point. Relay is drawn after direct, with a thicker pen,
 * so it sits on top where the lines cross.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using SoldaZa.Presentation.Network;

namespace SoldaZa.App.Controls;

public sealed class NetAccelRttChart : FrameworkElement
{
    /// <summary>
    /// AffectsRender: assigning a new geometry repaints the chart; all scaling beyond the final
    /// mapping is done by whoever builds the geometry.
    /// </summary>
    public static readonly DependencyProperty GeometryProperty =
        DependencyProperty.Register(
            nameof(Geometry),
            typeof(NetAccelChartGeometry),
            typeof(NetAccelRttChart),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Margin around the plot so round caps and end dots are not clipped.
    /// </summary>
    private const double Inset = 4;
    private const double EndDotRadius = 2.6;
    private const double LonePointRadius = 2.0;

    /// <summary>
    /// The relay pen is thicker than the direct pen so the relay line stands out.
    /// </summary>
    private static readonly Pen DirectPen = CreateFrozenPen(Color.FromRgb(0xA4, 0xB8, 0xC5), 1.5);
    private static readonly Pen RelayPen = CreateFrozenPen(Color.FromRgb(0x4C, 0xDB, 0xE3), 2.0);
    private static readonly Pen GridPen = CreateFrozenPen(Color.FromArgb(0x22, 0x8A, 0xA5, 0xAD), 1.0);
    private static readonly Brush DirectDotBrush = CreateFrozenBrush(Color.FromRgb(0xA4, 0xB8, 0xC5));
    private static readonly Brush RelayDotBrush = CreateFrozenBrush(Color.FromRgb(0x4C, 0xDB, 0xE3));

    public NetAccelRttChart()
    {
        // Purely visual, so clicks pass through to what lies behind it.
        IsHitTestVisible = false;
    }

    public NetAccelChartGeometry Geometry
    {
        get => (NetAccelChartGeometry)GetValue(GeometryProperty);
        set => SetValue(GeometryProperty, value);
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        var surfaceWidth = RenderSize.Width;
        var surfaceHeight = RenderSize.Height;
        // A surface of 8 units or less in either direction leaves no plot area, so nothing is
        // drawn, not even the grid.
        if (surfaceWidth <= 2 * Inset || surfaceHeight <= 2 * Inset)
            return;

        var plotWidth = surfaceWidth - 2 * Inset;
        var plotHeight = surfaceHeight - 2 * Inset;

        // i = 0, 1 and 2 draw the top, middle and bottom lines across the plot.
        for (var i = 0; i <= 2; i++)
        {
            var y = Inset + plotHeight * i / 2d;
            drawingContext.DrawLine(
                GridPen,
                new Point(Inset, y),
                new Point(surfaceWidth - Inset, y));
        }

        var geometry = Geometry;
        // Without data only the grid is shown.
        if (geometry is null || !geometry.HasData)
            return;

        // Drawing order sets the layering: relay paints over direct.
        DrawSeries(drawingContext, geometry.DirectSegments, geometry.DirectLast, DirectPen, DirectDotBrush, plotWidth, plotHeight);
        DrawSeries(drawingContext, geometry.RelaySegments, geometry.RelayLast, RelayPen, RelayDotBrush, plotWidth, plotHeight);
    }

    private static void DrawSeries(
        DrawingContext drawingContext,
        IReadOnlyList<IReadOnlyList<NetAccelChartPoint>> segments,
        NetAccelChartPoint? last,
        Pen pen,
        Brush dotBrush,
        double plotWidth,
        double plotHeight)
    {
        foreach (var segment in segments)
        {
            // One point cannot form a line, so it is shown as a dot of radius 2.0.
            if (segment.Count == 1)
            {
                drawingContext.DrawEllipse(
                    dotBrush,
                    null,
                    Map(segment[0], plotWidth, plotHeight),
                    LonePointRadius,
                    LonePointRadius);
                continue;
            }

            // Each segment is built as one open, unfilled path, so its joins use the pen's round
            // joins instead of separate line pieces.
            var streamGeometry = new StreamGeometry();
            using (var ctx = streamGeometry.Open())
            {
                ctx.BeginFigure(Map(segment[0], plotWidth, plotHeight), isFilled: false, isClosed: false);
                for (var i = 1; i < segment.Count; i++)
                    ctx.LineTo(Map(segment[i], plotWidth, plotHeight), isStroked: true, isSmoothJoin: true);
            }

            // Frozen once built, because the geometry is only drawn and never changed.
            streamGeometry.Freeze();
            drawingContext.DrawGeometry(null, pen, streamGeometry);
        }

        // The last point gets a 2.6 dot, larger than a lone point's dot, even when it is also the
        // end of a segment.
        if (last.HasValue)
        {
            var point = last.Value;
            drawingContext.DrawEllipse(
                dotBrush,
                null,
                Map(point, plotWidth, plotHeight),
                EndDotRadius,
                EndDotRadius);
        }
    }

    /// <summary>
    /// Y is flipped because screen y grows downward. For example, on a 100x50 plot, point (0.5,
    /// 0.2) maps to (4 + 50, 4 + 0.8 × 50) = (54, 44).
    /// </summary>
    private static Point Map(NetAccelChartPoint point, double plotWidth, double plotHeight) =>
        new(Inset + point.X * plotWidth, Inset + (1 - point.Y) * plotHeight);

    private static Brush CreateFrozenBrush(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Round caps and joins soften line ends and corners; the pen is frozen together with its new
    /// brush so it can be shared.
    /// </summary>
    private static Pen CreateFrozenPen(Color color, double thickness)
    {
        var pen = new Pen(new SolidColorBrush(color), thickness)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round
        };
        pen.Freeze();
        return pen;
    }
}
