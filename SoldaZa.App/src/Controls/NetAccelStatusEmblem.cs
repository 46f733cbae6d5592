/*
 * Draws a circular status dial in OnRender, from fixed design-unit geometry scaled to fit, with
 * colours and arc length set by a stage that NetAccelEmblemMotion.Stage derives from
 * IsAccelEnabled and IsRouting. When the stage changes, BeginTransition records the values on
 * screen as "from" and the new stage's values as "to", then hooks CompositionTarget.Rendering so
 * that OnRendering can blend between them by elapsed Stopwatch time. In the Armed stage a spin
 * clock also rotates the tick ring on every frame. Whenever CanAnimate is false, SnapToTarget
 * jumps to the stage's final values and unhooks the frame handler. Frozen pens for each stage are
 * cached, and any in-between colour gets a new pen on each frame.
 */
using System.Windows;
using System.Windows.Media;
using SoldaZa.Presentation;

namespace SoldaZa.App.Controls;

/// <summary>Draws the NetAccel status emblem directly, without templates.</summary>
public sealed class NetAccelStatusEmblem : FrameworkElement
{
    /// <summary>
    /// Together with IsRouting this feeds NetAccelEmblemMotion.Stage, so a change that leaves the
    /// computed stage the same does nothing.
    /// </summary>
    public static readonly DependencyProperty IsAccelEnabledProperty =
        DependencyProperty.Register(
            nameof(IsAccelEnabled),
            typeof(bool),
            typeof(NetAccelStatusEmblem),
            new FrameworkPropertyMetadata(false, OnStageInputChanged));

    public static readonly DependencyProperty IsRoutingProperty =
        DependencyProperty.Register(
            nameof(IsRouting),
            typeof(bool),
            typeof(NetAccelStatusEmblem),
            new FrameworkPropertyMetadata(false, OnStageInputChanged));

    /// <summary>
    /// Defaults to true. Turning it off snaps to the final look at once; turning it on only
    /// restarts the spin clock and frame hook where they are needed.
    /// </summary>
    public static readonly DependencyProperty IsAnimationEnabledProperty =
        DependencyProperty.Register(
            nameof(IsAnimationEnabled),
            typeof(bool),
            typeof(NetAccelStatusEmblem),
            new FrameworkPropertyMetadata(true, OnIsAnimationEnabledChanged));

    /// <summary>
    /// All radii are in a 168-unit square centred on the origin. OnRender scales by min(width,
    /// height)/168, so an 84x120 control gets scale 0.5 and the outer ring is drawn at radius 40.5.
    /// </summary>
    private const double DesignSize = 168;
    private const double OuterRadius = 81;
    private const double TickRadius = 72;
    private const double TickThickness = 10;
    private const double GroundRadius = 63;
    private const double ArcThickness = 3.5;
    private const double InnerRadius = 49;
    private const double GlobeRadius = 24;
    private const double GlobeThickness = 3;
    /// <summary>
    /// Extents at or above this are drawn as a full ellipse, because an ArcTo whose start and end
    /// points coincide draws nothing.
    /// </summary>
    private const double FullCircleExtent = 359.999;

    private static readonly Brush GroundBrush = CreateFrozenBrush(Color.FromRgb(10, 14, 17));
    private static readonly Brush InnerFillBrush = CreateFrozenBrush(Color.FromRgb(14, 20, 23));
    /// <summary>
    /// Alpha 15 of 255 gives a faint white outer ring.
    /// </summary>
    private static readonly Pen OuterRingPen = CreateFrozenPen(Color.FromArgb(15, 255, 255, 255), 1);
    private static readonly DashStyle TickDashStyle = CreateTickDash();
    private static readonly Geometry GlobeMeridianGeometry = CreateGlobeMeridian();

    /// <summary>
    /// These arrays are indexed by (int)_stage, so their element order must follow the numeric
    /// values of Off, Armed and On. They are built once and frozen, so every instance shares them.
    /// </summary>
    private static readonly Pen[] ArcPens =
    [
        CreateArcPen(NetAccelEmblemMotion.ArcColor(NetAccelEmblemStage.Off)),
        CreateArcPen(NetAccelEmblemMotion.ArcColor(NetAccelEmblemStage.Armed)),
        CreateArcPen(NetAccelEmblemMotion.ArcColor(NetAccelEmblemStage.On)),
    ];

    private static readonly Pen[] TickPens =
    [
        CreateTickPen(NetAccelEmblemMotion.TickColor(NetAccelEmblemStage.Off)),
        CreateTickPen(NetAccelEmblemMotion.TickColor(NetAccelEmblemStage.Armed)),
        CreateTickPen(NetAccelEmblemMotion.TickColor(NetAccelEmblemStage.On)),
    ];

    private static readonly Pen[] InnerStrokePens =
    [
        CreateInnerStrokePen(NetAccelEmblemMotion.InnerStrokeColor(NetAccelEmblemStage.Off)),
        CreateInnerStrokePen(NetAccelEmblemMotion.InnerStrokeColor(NetAccelEmblemStage.Armed)),
        CreateInnerStrokePen(NetAccelEmblemMotion.InnerStrokeColor(NetAccelEmblemStage.On)),
    ];

    private static readonly Pen[] GlobePens =
    [
        CreateGlobePen(NetAccelEmblemMotion.GlobeColor(NetAccelEmblemStage.Off)),
        CreateGlobePen(NetAccelEmblemMotion.GlobeColor(NetAccelEmblemStage.Armed)),
        CreateGlobePen(NetAccelEmblemMotion.GlobeColor(NetAccelEmblemStage.On)),
    ];

    private NetAccelEmblemStage _stage;
    /// <summary>
    /// Starts at 90 degrees, matching _extentFrom and _extentTo, until the first SnapToTarget puts
    /// in the stage's target extent.
    /// </summary>
    private double _arcExtent = 90;
    private double _spinAngle;
    private NetAccelEmblemRgb _arcColor = NetAccelEmblemMotion.ArcColor(NetAccelEmblemStage.Off);
    private NetAccelEmblemRgb _tickColor = NetAccelEmblemMotion.TickColor(NetAccelEmblemStage.Off);
    private NetAccelEmblemRgb _innerColor = NetAccelEmblemMotion.InnerStrokeColor(NetAccelEmblemStage.Off);
    private NetAccelEmblemRgb _globeColor = NetAccelEmblemMotion.GlobeColor(NetAccelEmblemStage.Off);

    /// <summary>
    /// _isTransitioning holds while from/to values are being blended; _isRendering records whether
    /// OnRendering is subscribed; _spinClockRunning records whether _spinAngle advances on each
    /// frame.
    /// </summary>
    private bool _isTransitioning;
    private bool _isRendering;
    private bool _spinClockRunning;

    /// <summary>
    /// Extent and colour have separate start times but are set together in BeginTransition; they
    /// finish at different moments because each divides by its own duration.
    /// </summary>
    private long _extentStartTimestamp;
    private long _colorStartTimestamp;
    private double _extentFrom = 90;
    private double _extentTo = 90;
    private NetAccelEmblemRgb _arcFrom = NetAccelEmblemMotion.ArcColor(NetAccelEmblemStage.Off);
    private NetAccelEmblemRgb _arcTo = NetAccelEmblemMotion.ArcColor(NetAccelEmblemStage.Off);
    private NetAccelEmblemRgb _tickFrom = NetAccelEmblemMotion.TickColor(NetAccelEmblemStage.Off);
    private NetAccelEmblemRgb _tickTo = NetAccelEmblemMotion.TickColor(NetAccelEmblemStage.Off);
    private NetAccelEmblemRgb _innerFrom = NetAccelEmblemMotion.InnerStrokeColor(NetAccelEmblemStage.Off);
    private NetAccelEmblemRgb _innerTo = NetAccelEmblemMotion.InnerStrokeColor(NetAccelEmblemStage.Off);
    private NetAccelEmblemRgb _globeFrom = NetAccelEmblemMotion.GlobeColor(NetAccelEmblemStage.Off);
    private NetAccelEmblemRgb _globeTo = NetAccelEmblemMotion.GlobeColor(NetAccelEmblemStage.Off);

    /// <summary>
    /// The spin angle is _spinBaseAngle plus SpinAngle(time since _spinStartTimestamp). The base
    /// keeps the angle held when the clock restarted, so the ring resumes from where it stopped
    /// instead of jumping.
    /// </summary>
    private long _spinStartTimestamp;
    private double _spinBaseAngle;

    public NetAccelStatusEmblem()
    {
        // Not hit-testable, so clicks pass through to whatever lies beneath.
        IsHitTestVisible = false;
        SnapsToDevicePixels = false;
        // Load, unload and visibility changes all go through SnapToTarget, which re-checks
        // CanAnimate and removes the frame hook while the control is hidden or unloaded.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        IsVisibleChanged += OnIsVisibleChanged;
    }

    public bool IsAccelEnabled
    {
        get => (bool)GetValue(IsAccelEnabledProperty);
        set => SetValue(IsAccelEnabledProperty, value);
    }

    public bool IsRouting
    {
        get => (bool)GetValue(IsRoutingProperty);
        set => SetValue(IsRoutingProperty, value);
    }

    public bool IsAnimationEnabled
    {
        get => (bool)GetValue(IsAnimationEnabledProperty);
        set => SetValue(IsAnimationEnabledProperty, value);
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        var width = RenderSize.Width;
        var height = RenderSize.Height;

        // A zero-sized or collapsed layout draws nothing and pushes no transforms.
        if (width <= 0 || height <= 0)
        {
            return;
        }

        var scale = Math.Min(width, height) / DesignSize;

        // Moving the origin to the centre lets every shape below use (0,0) as its centre.
        drawingContext.PushTransform(new TranslateTransform(width / 2, height / 2));

        // The scale is skipped at exactly 1. The Pop further down uses the same test, so pushes
        // and pops stay balanced.
        if (scale is not 1.0)
        {
            drawingContext.PushTransform(new ScaleTransform(scale, scale));
        }

        var center = new Point();

        drawingContext.DrawEllipse(null, OuterRingPen, center, OuterRadius, OuterRadius);

        // Only the tick ring rotates with the spin angle; popping at once keeps the later layers
        // upright.
        drawingContext.PushTransform(new RotateTransform(_spinAngle));
        drawingContext.DrawEllipse(null, CurrentTickPen(), center, TickRadius, TickRadius);
        drawingContext.Pop();

        // Layers are drawn back to front: outer ring, ticks, ground disc, the arc on the ground's
        // edge, the inner disc and then the globe.
        drawingContext.DrawEllipse(GroundBrush, null, center, GroundRadius, GroundRadius);

        DrawArc(drawingContext, CurrentArcPen());

        drawingContext.DrawEllipse(InnerFillBrush, CurrentInnerStrokePen(), center, InnerRadius, InnerRadius);

        DrawGlobe(drawingContext, CurrentGlobePen());

        if (scale is not 1.0)
        {
            drawingContext.Pop();
        }

        drawingContext.Pop();
    }

    private void DrawArc(DrawingContext drawingContext, Pen pen)
    {
        // Extents of half a degree or less draw nothing.
        if (_arcExtent <= 0.5)
        {
            return;
        }

        if (_arcExtent >= FullCircleExtent)
        {
            drawingContext.DrawEllipse(null, pen, new Point(), GroundRadius, GroundRadius);
            return;
        }

        var geometry = new StreamGeometry();

        using (var context = geometry.Open())
        {
            // Angle 0 is twelve o'clock and the sweep runs clockwise by _arcExtent. The large-arc
            // flag is set above 180, so for 270 degrees ArcTo takes the long way round to the nine
            // o'clock point.
            context.BeginFigure(PointOnDial(GroundRadius, 0), false, false);
            context.ArcTo(
                PointOnDial(GroundRadius, _arcExtent),
                new Size(GroundRadius, GroundRadius),
                0,
                _arcExtent > 180,
                SweepDirection.Clockwise,
                true,
                false);
        }

        drawingContext.DrawGeometry(null, pen, geometry);
    }

    /// <summary>
    /// The globe is an outline circle, a vertical and a horizontal diameter, and the cached
    /// lens-shaped meridian, all drawn with one pen.
    /// </summary>
    private static void DrawGlobe(DrawingContext drawingContext, Pen pen)
    {
        var center = new Point();

        drawingContext.DrawEllipse(null, pen, center, GlobeRadius, GlobeRadius);
        drawingContext.DrawLine(pen, new Point(0, -GlobeRadius), new Point(0, GlobeRadius));
        drawingContext.DrawLine(pen, new Point(-GlobeRadius, 0), new Point(GlobeRadius, 0));
        drawingContext.DrawGeometry(null, pen, GlobeMeridianGeometry);
    }

    /// <summary>
    /// The cached stage pen is used only when the current colour equals the stage's colour, that is
    /// after a transition ends or after a snap. Each mid-transition frame builds a new frozen pen.
    /// </summary>
    private Pen CurrentArcPen() =>
        ColorsMatchStage(_arcColor, NetAccelEmblemMotion.ArcColor(_stage))
            ? ArcPens[(int)_stage]
            : CreateArcPen(_arcColor);

    private Pen CurrentTickPen() =>
        ColorsMatchStage(_tickColor, NetAccelEmblemMotion.TickColor(_stage))
            ? TickPens[(int)_stage]
            : CreateTickPen(_tickColor);

    private Pen CurrentInnerStrokePen() =>
        ColorsMatchStage(_innerColor, NetAccelEmblemMotion.InnerStrokeColor(_stage))
            ? InnerStrokePens[(int)_stage]
            : CreateInnerStrokePen(_innerColor);

    private Pen CurrentGlobePen() =>
        ColorsMatchStage(_globeColor, NetAccelEmblemMotion.GlobeColor(_stage))
            ? GlobePens[(int)_stage]
            : CreateGlobePen(_globeColor);

    /// <summary>
    /// Exact equality on NetAccelEmblemRgb, so a blended colour that falls a step short of the
    /// target still gets a new pen.
    /// </summary>
    private static bool ColorsMatchStage(NetAccelEmblemRgb current, NetAccelEmblemRgb target) =>
        current == target;

    private static void OnStageInputChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs _)
    {
        var emblem = (NetAccelStatusEmblem)dependencyObject;

        emblem.OnStageInputChanged();
    }

    private static void OnIsAnimationEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        var emblem = (NetAccelStatusEmblem)dependencyObject;

        // Enabling does not restart a transition. It only starts the spin clock if the stage is
        // Armed and hooks frames if ShouldKeepRendering holds.
        if ((bool)args.NewValue)
        {
            emblem.UpdateSpinClock();
            emblem.EnsureRenderingIfNeeded();
            return;
        }

        emblem.SnapToTarget();
    }

    private void OnStageInputChanged()
    {
        // Both inputs collapse into one stage, so a property flip that maps to the same stage
        // leaves the animation alone.
        var next = NetAccelEmblemMotion.Stage(IsAccelEnabled, IsRouting);

        if (next == _stage)
        {
            return;
        }

        _stage = next;
        BeginTransition();
    }

    private void OnLoaded(object sender, RoutedEventArgs e) => SnapToTarget();

    private void OnUnloaded(object sender, RoutedEventArgs e) => SnapToTarget();

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) => SnapToTarget();

    private void BeginTransition()
    {
        // "From" is taken from the values on screen, which may be mid-blend, so an interrupted
        // transition carries on without a visible jump.
        CaptureFromState();
        CaptureToState();

        if (!CanAnimate())
        {
            SnapToTarget();
            return;
        }

        // Both clocks share one start time.
        _extentStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
        _colorStartTimestamp = _extentStartTimestamp;
        _isTransitioning = true;
        // Leaving Armed stops the spin clock here and entering it starts the clock, before the
        // frame hook is ensured.
        UpdateSpinClock();
        EnsureRendering();
    }

    private void SnapToTarget()
    {
        // The stage is recomputed from the properties so that a snap always matches their current
        // values.
        _stage = NetAccelEmblemMotion.Stage(IsAccelEnabled, IsRouting);
        // Sets both the current and the "to" values to the stage targets; the "from" values stay
        // stale until the next BeginTransition overwrites them.
        ApplyStageInstantly();
        _isTransitioning = false;
        // When animation is not allowed the spin clock stops, but _spinAngle keeps its last value,
        // so the ticks stay at that angle.
        UpdateSpinClock();

        if (ShouldKeepRendering())
        {
            EnsureRendering();
        }
        else
        {
            StopRendering();
        }

        // Redraws once even when no frame hook remains, so the snapped values appear.
        InvalidateVisual();
    }

    private void ApplyStageInstantly()
    {
        _arcExtent = NetAccelEmblemMotion.TargetExtentDegrees(_stage);
        _arcColor = NetAccelEmblemMotion.ArcColor(_stage);
        _tickColor = NetAccelEmblemMotion.TickColor(_stage);
        _innerColor = NetAccelEmblemMotion.InnerStrokeColor(_stage);
        _globeColor = NetAccelEmblemMotion.GlobeColor(_stage);

        _extentTo = _arcExtent;
        _arcTo = _arcColor;
        _tickTo = _tickColor;
        _innerTo = _innerColor;
        _globeTo = _globeColor;
    }

    private void CaptureFromState()
    {
        _extentFrom = _arcExtent;
        _arcFrom = _arcColor;
        _tickFrom = _tickColor;
        _innerFrom = _innerColor;
        _globeFrom = _globeColor;
    }

    private void CaptureToState()
    {
        _extentTo = NetAccelEmblemMotion.TargetExtentDegrees(_stage);
        _arcTo = NetAccelEmblemMotion.ArcColor(_stage);
        _tickTo = NetAccelEmblemMotion.TickColor(_stage);
        _innerTo = NetAccelEmblemMotion.InnerStrokeColor(_stage);
        _globeTo = NetAccelEmblemMotion.GlobeColor(_stage);
    }

    private void OnRendering(object? sender, EventArgs e)
    {
        // Checked on every frame because visibility and the system animation or contrast settings
        // can change while the handler is subscribed.
        if (!CanAnimate())
        {
            SnapToTarget();
            return;
        }

        if (_isTransitioning)
        {
            // Progress is elapsed milliseconds divided by the duration; for example, 150 ms into a
            // 300 ms ExtentDuration gives 0.5, which ExtentCurve eases before Lerp. At 1 or more
            // the exact target is assigned, so the curve is never evaluated past 1.
            var extentProgress =
                System.Diagnostics.Stopwatch.GetElapsedTime(_extentStartTimestamp).TotalMilliseconds /
                NetAccelEmblemMotion.ExtentDuration.TotalMilliseconds;
            var colorProgress =
                System.Diagnostics.Stopwatch.GetElapsedTime(_colorStartTimestamp).TotalMilliseconds /
                NetAccelEmblemMotion.ColorDuration.TotalMilliseconds;

            if (extentProgress >= 1)
            {
                _arcExtent = _extentTo;
            }
            else
            {
                _arcExtent = NetAccelEmblemMotion.Lerp(
                    _extentFrom,
                    _extentTo,
                    NetAccelEmblemMotion.ExtentCurve(extentProgress));
            }

            if (colorProgress >= 1)
            {
                _arcColor = _arcTo;
                _tickColor = _tickTo;
                _innerColor = _innerTo;
                _globeColor = _globeTo;
            }
            else
            {
                var easedColorProgress = NetAccelEmblemMotion.ColorCurve(colorProgress);

                _arcColor = NetAccelEmblemMotion.Lerp(_arcFrom, _arcTo, easedColorProgress);
                _tickColor = NetAccelEmblemMotion.Lerp(_tickFrom, _tickTo, easedColorProgress);
                _innerColor = NetAccelEmblemMotion.Lerp(_innerFrom, _innerTo, easedColorProgress);
                _globeColor = NetAccelEmblemMotion.Lerp(_globeFrom, _globeTo, easedColorProgress);
            }

            // The transition ends only after both extent and colour have reached their targets.
            if (extentProgress >= 1 && colorProgress >= 1)
            {
                _isTransitioning = false;
            }
        }

        // WrapDegrees keeps the accumulated angle in range however long the ring keeps spinning.
        if (_spinClockRunning)
        {
            _spinAngle = NetAccelEmblemMotion.WrapDegrees(
                _spinBaseAngle + NetAccelEmblemMotion.SpinAngle(System.Diagnostics.Stopwatch.GetElapsedTime(_spinStartTimestamp)));
        }

        InvalidateVisual();

        // The frame that finishes a transition is still invalidated before the hook is removed,
        // unless the stage is Armed and keeps spinning.
        if (!ShouldKeepRendering())
        {
            StopRendering();
        }
    }

    private void UpdateSpinClock()
    {
        // A clock that is already running keeps its start time, so repeated calls during Armed do
        // not reset the rotation.
        if (_stage == NetAccelEmblemStage.Armed && CanAnimate())
        {
            if (!_spinClockRunning)
            {
                _spinStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
                _spinBaseAngle = _spinAngle;

                _spinClockRunning = true;
            }
        }
        else
        {
            _spinClockRunning = false;
        }
    }

    /// <summary>
    /// Rendering continues during any transition, or indefinitely while Armed can spin.
    /// </summary>
    private bool ShouldKeepRendering() =>
        _isTransitioning || (_stage == NetAccelEmblemStage.Armed && CanAnimate());

    /// <summary>
    /// Besides load and visibility, this honours the user's system setting for client-area
    /// animation and turns animation off in high-contrast mode.
    /// </summary>
    private bool CanAnimate() =>
        IsLoaded &&
        IsVisible &&
        IsAnimationEnabled &&
        SystemParameters.ClientAreaAnimation &&
        !SystemParameters.HighContrast;

    private void EnsureRenderingIfNeeded()
    {
        if (ShouldKeepRendering())
        {
            EnsureRendering();
        }
    }

    /// <summary>
    /// The flag keeps OnRendering from being subscribed twice, which would advance it twice per
    /// frame.
    /// </summary>
    private void EnsureRendering()
    {
        if (_isRendering)
        {
            return;
        }

        _isRendering = true;
        CompositionTarget.Rendering += OnRendering;
    }

    private void StopRendering()
    {
        if (!_isRendering)
        {
            return;
        }

        CompositionTarget.Rendering -= OnRendering;
        _isRendering = false;
        // Stopping also clears the spin clock, so the next UpdateSpinClock records a new base
        // angle from the current _spinAngle.
        _spinClockRunning = false;
    }

    /// <summary>
    /// 0 degrees is straight up and angles grow clockwise because screen y grows downward; at 90
    /// degrees and radius 63 the point is (63, 0), the right edge.
    /// </summary>
    private static Point PointOnDial(double radius, double angleDegrees)
    {
        var radians = angleDegrees * Math.PI / 180;

        return new Point(radius * Math.Sin(radians), -radius * Math.Cos(radians));
    }

    private static Brush CreateFrozenBrush(Color color)
    {
        var brush = new SolidColorBrush(color);

        brush.Freeze();

        return brush;
    }

    private static Brush CreateFrozenBrush(NetAccelEmblemRgb rgb) => CreateFrozenBrush(ToColor(rgb));

    private static Pen CreateFrozenPen(Color color, double thickness, PenLineCap cap = PenLineCap.Round)
    {
        var pen = new Pen(new SolidColorBrush(color), thickness)
        {
            StartLineCap = cap,
            EndLineCap = cap
        };

        pen.Freeze();

        return pen;
    }

    private static Pen CreateArcPen(NetAccelEmblemRgb color)
    {
        var pen = new Pen(CreateFrozenBrush(color), ArcThickness)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round
        };

        pen.Freeze();

        return pen;
    }

    private static Pen CreateTickPen(NetAccelEmblemRgb color)
    {
        var pen = new Pen(CreateFrozenBrush(color), TickThickness)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            DashCap = PenLineCap.Round,
            DashStyle = TickDashStyle
        };

        pen.Freeze();

        return pen;
    }

    private static Pen CreateInnerStrokePen(NetAccelEmblemRgb color)
    {
        var pen = new Pen(CreateFrozenBrush(color), 1);

        pen.Freeze();

        return pen;
    }

    private static Pen CreateGlobePen(NetAccelEmblemRgb color)
    {
        var pen = new Pen(CreateFrozenBrush(color), GlobeThickness)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round
        };

        pen.Freeze();

        return pen;
    }

    /// <summary>
    /// WPF dash lengths are multiples of the pen thickness, so with the 10-unit tick pen each dash
    /// is 1.7 units and each gap 6.4, before round dash caps add half a thickness at each end.
    /// </summary>
    private static DashStyle CreateTickDash()
    {
        var dash = new DashStyle([0.16999999999999998, 0.64], 0);

        dash.Freeze();

        return dash;
    }

    /// <summary>
    /// A closed, unfilled figure of four Bezier curves runs from the top through the left at x
    /// -13.4 to the bottom, then through the right at x 13.4 back to the top, inside the 24-unit
    /// globe circle. It is frozen and shared.
    /// </summary>
    private static Geometry CreateGlobeMeridian()
    {
        var geometry = new StreamGeometry();

        using (var context = geometry.Open())
        {
            context.BeginFigure(new Point(0, -GlobeRadius), false, true);
            context.BezierTo(
                new Point(-8.5, -17.4),
                new Point(-13.4, -9),
                new Point(-13.4, 0),
                true,
                true);
            context.BezierTo(
                new Point(-13.4, 9),
                new Point(-8.5, 17.4),
                new Point(0, GlobeRadius),
                true,
                true);
            context.BezierTo(
                new Point(8.5, 17.4),
                new Point(13.4, 9),
                new Point(13.4, 0),
                true,
                true);
            context.BezierTo(
                new Point(13.4, -9),
                new Point(8.5, -17.4),
                new Point(0, -GlobeRadius),
                true,
                true);
        }

        geometry.Freeze();

        return geometry;
    }

    /// <summary>
    /// Carries the alpha channel through as well as red, green and blue.
    /// </summary>
    private static Color ToColor(NetAccelEmblemRgb rgb) =>
        System.Windows.Media.Color.FromArgb(rgb.A, rgb.R, rgb.G, rgb.B);
}
