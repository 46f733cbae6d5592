/*
 * Draws a rolling 60-second memory usage chart: three grid lines at 100, 50 and 0 percent, then
 * the Points placed by age relative to the last point's timestamp. Samples close in time are
 * joined by lines, and isolated samples become dots. Nothing is kept between renders; assigning a
 * new Points list triggers a full redraw.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using SoldaZa.Presentation.Memory;

namespace SoldaZa.App.Controls;

public sealed class MemoryUsageChart : FrameworkElement
{
    public static readonly DependencyProperty PointsProperty =
        DependencyProperty.Register(
            nameof(Points),
            typeof(IReadOnlyList<MemoryUsagePoint>),
            typeof(MemoryUsageChart),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Shared, frozen brush and pens; frozen objects cannot change, so every chart instance can
    /// reuse them.
    /// </summary>
    private static readonly Brush Ink = FrozenBrush(0xFF, 0xB9, 0x8C, 0xFF);
    private static readonly Pen Line = FrozenPen(Ink, 1.8);
    private static readonly Pen GridLine =
        FrozenPen(FrozenBrush(0x16, 0xC8, 0xD0, 0xD3), 1);

    public IReadOnlyList<MemoryUsagePoint>? Points
    {
        get => (IReadOnlyList<MemoryUsagePoint>?)GetValue(PointsProperty);
        set => SetValue(PointsProperty, value);
    }

    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);

        // A 3-unit margin on every side keeps the line and dots from being clipped at the edges.
        var width = Math.Max(0, ActualWidth - 6);
        var height = Math.Max(0, ActualHeight - 6);
        if (width == 0 || height == 0)
            return;

        // i = 0, 1 and 2 put lines at the top, middle and bottom, which are 100, 50 and 0 percent.
        for (var i = 0; i < 3; i++)
            dc.DrawLine(
                GridLine,
                new Point(3, 3 + height * i / 2),
                new Point(3 + width, 3 + height * i / 2));

        var points = Points;
        if (points is not { Count: > 0 })
            return;

        // The last element's timestamp is the right edge, so the list is expected to end with the
        // newest sample.
        var last = points[^1].Milliseconds;
        Point? previous = null;
        var previousMs = 0L;
        foreach (var item in points)
        {
            // A NaN, infinite or out-of-range percentage is skipped and also breaks the line, so
            // no segment bridges the bad sample.
            if (!double.IsFinite(item.Percent)
                || item.Percent is < 0 or > 100)
            {
                previous = null;
                continue;
            }

            // Samples newer than the last one or older than 60 s are skipped without breaking the
            // line. For example, an age of 15 000 ms puts x at 3 + width × 0.75.
            var age = last - item.Milliseconds;
            if (age is < 0 or > 60_000)
                continue;

            var p = new Point(
                3 + width * (1 - age / 60_000.0),
                3 + height * (1 - item.Percent / 100.0));
            // A line is drawn only if the previous drawn sample is at most 7 s older. Samples 10 s
            // apart therefore show as separate dots of radius 1.8.
            if (previous is { } anchor &&
                item.Milliseconds - previousMs <= 7_000)
                dc.DrawLine(Line, anchor, p);
            else
                dc.DrawEllipse(Ink, null, p, 1.8, 1.8);

            previous = p;
            previousMs = item.Milliseconds;
        }

        // A larger dot marks the most recent sample that was drawn.
        if (previous is { } point)
            dc.DrawEllipse(Ink, null, point, 2.5, 2.5);
    }

    private static Brush FrozenBrush(byte a, byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromArgb(a, r, g, b));
        brush.Freeze();
        return brush;
    }

    private static Pen FrozenPen(Brush brush, double width)
    {
        var pen = new Pen(brush, width);
        pen.Freeze();
        return pen;
    }
}
