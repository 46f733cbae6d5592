/*
 * Draws one circular arc stroke centred in the element's box, with start and sweep given in
 * degrees clockwise from the top. Every property is registered with AffectsRender, so any change
 * makes WPF call OnRender again. OnRender then draws either a full ellipse or a single-segment arc
 * whose end points come from PointAt.
 */
using System.Windows;
using System.Windows.Media;

namespace SoldaZa.App.BoostWorkshop;

/// <summary>A single ring arc drawn in one pass.</summary>
public sealed class RingArc : FrameworkElement
{
    public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register(
        nameof(StartAngle), typeof(double), typeof(RingArc),
        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty SweepAngleProperty = DependencyProperty.Register(
        nameof(SweepAngle), typeof(double), typeof(RingArc),
        new FrameworkPropertyMetadata(360d, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
        nameof(Thickness), typeof(double), typeof(RingArc),
        new FrameworkPropertyMetadata(4d, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
        nameof(Stroke), typeof(Brush), typeof(RingArc),
        new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty RoundCapsProperty = DependencyProperty.Register(
        nameof(RoundCaps), typeof(bool), typeof(RingArc),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

    public RingArc()
    {
        // The arc takes no mouse input, so clicks and hover fall through to whatever lies beneath
        // it.
        IsHitTestVisible = false;
    }

    public double StartAngle
    {
        get => (double)GetValue(StartAngleProperty);
        set => SetValue(StartAngleProperty, value);
    }

    public double SweepAngle
    {
        get => (double)GetValue(SweepAngleProperty);
        set => SetValue(SweepAngleProperty, value);
    }

    public double Thickness
    {
        get => (double)GetValue(ThicknessProperty);
        set => SetValue(ThicknessProperty, value);
    }

    public Brush? Stroke
    {
        get => (Brush?)GetValue(StrokeProperty);
        set => SetValue(StrokeProperty, value);
    }

    public bool RoundCaps
    {
        get => (bool)GetValue(RoundCapsProperty);
        set => SetValue(RoundCapsProperty, value);
    }

    protected override void OnRender(DrawingContext dc)
    {
        var size = RenderSize;
        // Half the thickness is removed on each side so the stroke, which straddles the path,
        // stays inside the box; a 100×80 element with thickness 4 gets radius 38.
        var radius = (Math.Min(size.Width, size.Height) - Thickness) / 2d;
        var sweep = Math.Clamp(SweepAngle, 0d, 360d);

        // Nothing is drawn for a box no larger than the stroke, a near-zero sweep (negative input
        // clamps to 0) or a null brush.
        if (radius <= 0d || sweep < 0.05 || Stroke is null)
        {
            return;
        }

        var cap = RoundCaps ? PenLineCap.Round : PenLineCap.Flat;
        var pen = new Pen(Stroke, Thickness) { StartLineCap = cap, EndLineCap = cap };
        var center = new Point(size.Width / 2d, size.Height / 2d);

        // An arc ending where it starts draws nothing, so a sweep within 0.05° of a full turn is
        // drawn as a closed ellipse.
        if (sweep >= 359.95)
        {
            dc.DrawEllipse(null, pen, center, radius, radius);
            return;
        }

        var geometry = new StreamGeometry();

        using (var context = geometry.Open())
        {
            context.BeginFigure(PointAt(center, radius, StartAngle), isFilled: false, isClosed: false);
            // Past 180° isLargeArc must be set, or ArcTo would take the shorter of the two arcs
            // joining the same end points.
            context.ArcTo(
                PointAt(center, radius, StartAngle + sweep),
                new Size(radius, radius),
                rotationAngle: 0d,
                isLargeArc: sweep > 180d,
                sweepDirection: SweepDirection.Clockwise,
                isStroked: true,
                isSmoothJoin: false);
        }

        geometry.Freeze();
        dc.DrawGeometry(null, pen, geometry);
    }

    /// <summary>
    /// Angle 0 is the top of the circle and angles grow clockwise because screen Y points down;
    /// with centre (50,50) and radius 40, 90° gives (90,50).
    /// </summary>
    internal static Point PointAt(Point center, double radius, double angleDegrees)
    {
        var angle = angleDegrees * Math.PI / 180d;
        return new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
    }
}
