/*
 * Draws a gauge in a 250-unit design space that is centred and uniformly scaled into the render
 * size: eleven rotated tick rectangles, a red arc, a needle and a hub. Changing IsActive moves the
 * needle between two fixed angles. A change starts a sweep that subscribes to
 * CompositionTarget.Rendering. On each frame, AdvanceSweep turns elapsed time into progress
 * through the BoostGaugeMotion curves, sets _needleAngle and invalidates the visual. Whenever
 * CanAnimate is false, the needle snaps to its target instead. Tick lighting and red-arc lighting
 * are read from the current needle angle at render time, so they follow the needle while it moves.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using SoldaZa.Presentation;

namespace SoldaZa.App.Controls;

/// <summary>
/// The dashboard boost gauge: an arc of ticks, a red zone, and a needle.
/// Sweeps the needle between its idle and active positions when
/// <see cref="IsActive"/> changes, and snaps it when animation is unavailable.
/// Brushes, pens and geometry are frozen and shared between instances.
/// </summary>
public sealed class BoostGaugeDial : FrameworkElement
{
  /// <summary>
  /// Its changed callback calls BeginSweep, which picks the target angle from the new value.
  /// </summary>
  public static readonly DependencyProperty IsActiveProperty =
    DependencyProperty.Register(
      nameof(IsActive),
      typeof(bool),
      typeof(BoostGaugeDial),
      new FrameworkPropertyMetadata(
        false,
        OnIsActiveChanged));

  /// <summary>
  /// Turning this off snaps the needle immediately, even mid-sweep. Turning it on has no immediate
  /// effect; only the next IsActive change can animate.
  /// </summary>
  public static readonly DependencyProperty IsAnimationEnabledProperty =
    DependencyProperty.Register(
      nameof(IsAnimationEnabled),
      typeof(bool),
      typeof(BoostGaugeDial),
      new FrameworkPropertyMetadata(
        true,
        OnIsAnimationEnabledChanged));

  // Design coordinates at a 250px reference size, centred on the hub.
  private const double DesignSize = 250d;
  /// <summary>
  /// Each tick spans radii 74 to 92, that is, the outer radius minus the tick height of 18.
  /// </summary>
  private const double TickWidth = 17d;
  private const double TickHeight = 18d;
  private const double TickOuterRadius = 92d;
  private const double TickCornerRadius = 2.5d;
  private const double TickGlowInflation = TickCornerRadius;
  private const double RedArcRadius = 83d;
  private const double NeedleLength = 99d;
  private const double NeedleTailLength = 15d;
  private const double HubRadius = 12d;
  private const double HubDotRadius = 4.2d;
  /// <summary>
  /// Angles are degrees clockwise from straight up, so a full sweep covers 184 degrees. The idle
  /// angle equals TickMinAngle, which puts the idle needle on the first tick.
  /// </summary>
  private const double IdleNeedleAngle = -100d;
  private const double ActiveNeedleAngle = 84d;
  /// <summary>
  /// Ticks sit at -100, -85, and so on up to -100 + 10 * 15 = 50. The red zone from 62 to 98 lies
  /// past the last tick and contains the active angle 84.
  /// </summary>
  private const int TickCount = 11;
  private const double TickMinAngle = -100d;
  private const double TickAngleStep = 15d;
  private const double RedZoneStartAngle = 62d;
  private const double RedZoneEndAngle = 98d;

  /// <summary>
  /// Frozen Freezables cannot change and can be shared, so every dial instance reuses these
  /// objects.
  /// </summary>
  private static readonly Brush DimTickBrush = CreateFrozenBrush(Color.FromRgb(0x24, 0x30, 0x35));
  /// <summary>
  /// Holds one brush per tick, indexed like the ticks. The opaque set fills lit ticks; the alpha-60
  /// set paints their glow halo.
  /// </summary>
  private static readonly Brush[] LitTickBrushes =
    CreateLitTickBrushes(alpha: 255);
  private static readonly Brush[] LitTickGlowBrushes =
    CreateLitTickBrushes(alpha: 60);
  private static readonly Pen DimRedArcPen = CreateFrozenPen(
    Color.FromArgb(0x40, 0xE5, 0x48, 0x4D),
    18d,
    PenLineCap.Flat);
  private static readonly Pen LitRedArcPen = CreateFrozenPen(
    Color.FromArgb(0xFF, 0xE5, 0x48, 0x4D),
    18d,
    PenLineCap.Flat);
  private static readonly Brush IdleNeedleBrush = CreateFrozenBrush(Color.FromRgb(0x56, 0x62, 0x67));
  private static readonly Brush ActiveNeedleBrush = CreateFrozenBrush(Color.FromRgb(0xCE, 0xF6, 0xFF));
  private static readonly Pen ActiveNeedleGlowPen = CreateFrozenPen(
    Color.FromArgb(0x40, 0x30, 0xBE, 0xD6),
    4d,
    PenLineCap.Round);
  private static readonly Brush HubFillBrush = CreateFrozenBrush(Color.FromRgb(0x0A, 0x12, 0x16));
  private static readonly Pen IdleHubPen = CreateFrozenPen(Color.FromRgb(0x54, 0x60, 0x65), 2d, PenLineCap.Round);
  private static readonly Pen ActiveHubPen = CreateFrozenPen(Color.FromRgb(0x4C, 0xDB, 0xE3), 2.4d, PenLineCap.Round);
  private static readonly Brush IdleHubDotBrush = CreateFrozenBrush(Color.FromRgb(0x56, 0x62, 0x67));
  private static readonly Brush ActiveHubDotBrush = CreateFrozenBrush(Color.FromRgb(0x4C, 0xDB, 0xE3));
  private static readonly Pen ActivationRingPen = CreateFrozenPen(
    Color.FromRgb(0x85, 0xF5, 0xED),
    1.8d,
    PenLineCap.Round);
  private static readonly Pen ActivationRingGlowPen = CreateFrozenPen(
    Color.FromArgb(0x28, 0x4C, 0xDA, 0xD1),
    7d,
    PenLineCap.Round);
  /// <summary>
  /// Both geometries depend only on constants, so they are built once for all instances.
  /// </summary>
  private static readonly Geometry RedArcGeometry = CreateRedArcGeometry();
  private static readonly Geometry NeedleGeometry = CreateNeedleGeometry();

  /// <summary>
  /// _needleAngle is the only angle the drawing code reads. _sweepToAngle holds the latest target
  /// and is also what a snap lands on. Both start idle, so a snap before any IsActive change leaves
  /// the needle idle.
  /// </summary>
  private double _needleAngle = IdleNeedleAngle;
  private bool _sweepIsActivating;
  private bool _isSweeping;
  private long _sweepStartTimestamp;
  private TimeSpan _lastFrameElapsed;
  private double _sweepFromAngle = IdleNeedleAngle;
  private double _sweepToAngle = IdleNeedleAngle;
  /// <summary>
  /// Holds linear sweep progress from 0 to 1, and 1 when no sweep is running. ActivationPulse reads
  /// it.
  /// </summary>
  private double _sweepProgress = 1d;

  public BoostGaugeDial()
  {
    // The dial ignores hit testing, so pointer input reaches whatever lies beneath it.
    IsHitTestVisible = false;
    SnapsToDevicePixels = false;
    // These lifecycle events decide whether a frame subscription may exist and keep the needle at
    // its target across load and visibility changes.
    Loaded += OnLoaded;
    Unloaded += OnUnloaded;
    IsVisibleChanged += OnIsVisibleChanged;
  }

  /// <summary>
  /// <see langword="false"/> idles the needle; <see langword="true"/> drives it to
  /// the active angle with an activation sweep.
  /// </summary>
  public bool IsActive
  {
    get => (bool)GetValue(IsActiveProperty);
    set => SetValue(IsActiveProperty, value);
  }

  /// <summary>
  /// <see langword="false"/> disables the needle sweep; the needle then snaps
  /// straight to its target, exactly like a reduced-motion environment.
  /// </summary>
  public bool IsAnimationEnabled
  {
    get => (bool)GetValue(IsAnimationEnabledProperty);
    set => SetValue(IsAnimationEnabledProperty, value);
  }

  internal bool IsSweeping => _isSweeping;

  internal double NeedleAngle => _needleAngle;

  /// <summary>
  /// The pulse is only produced during an activating sweep. Otherwise it is (0, 0), so
  /// DrawActivationPulse returns early on zero opacity.
  /// </summary>
  internal (double Radius, double Opacity) ActivationPulse =>
    _isSweeping && _sweepIsActivating
      ? BoostGaugeMotion.ActivationPulse(_sweepProgress)
      : default;

  /// <summary>
  /// A sweep checks this at its start and again on every frame, so losing any condition mid-sweep
  /// snaps the needle.
  /// </summary>
  private bool CanAnimate =>
    IsLoaded
    && IsVisible
    && IsAnimationEnabled
    && SystemParameters.ClientAreaAnimation
    && !SystemParameters.HighContrast;

  /// <summary>
  /// Pushes a centring translate and an optional scale, draws the parts back to front, then pops in
  /// reverse order. Each Pop must mirror a push, or later drawing inherits a stray transform.
  /// </summary>
  protected override void OnRender(DrawingContext drawingContext)
  {
    base.OnRender(drawingContext);

    var width = RenderSize.Width;
    var height = RenderSize.Height;
    if (width <= 0d || height <= 0d)
    {
      return;
    }

    // Glow layers, including the activation pulse, are left out in high contrast.
    var drawGlow = !SystemParameters.HighContrast;
    // The smaller side sets the scale so the whole dial fits. For example, a 500x300 size gives
    // scale 1.2 with the hub at (250, 150).
    var scale = Math.Min(width, height) / DesignSize;

    drawingContext.PushTransform(
      new TranslateTransform(width / 2d, height / 2d));
    if (scale != 1d)
    {
      drawingContext.PushTransform(new ScaleTransform(scale, scale));
    }

    // The pulse is drawn first so the ticks, arc and needle paint over it.
    if (drawGlow)
    {
      DrawActivationPulse(drawingContext);
    }

    DrawTicks(drawingContext, drawGlow);
    DrawRedArc(drawingContext);
    DrawNeedle(drawingContext, drawGlow);
    DrawHub(drawingContext);

    if (scale != 1d)
    {
      drawingContext.Pop();
    }

    drawingContext.Pop();
  }

  private void DrawTicks(DrawingContext drawingContext, bool drawGlow)
  {
    // Ticks whose index is below this count are lit, so lighting fills in from the first tick as
    // the needle advances.
    var lit = BoostGaugeMotion.LitTickCount(_needleAngle);
    // The rectangle is built upright above the origin. Rotating about the origin, which is the
    // hub, places each tick on the arc.
    var body = new Rect(
      -TickWidth / 2d,
      -TickOuterRadius,
      TickWidth,
      TickHeight);
    // The glow rectangle grows 2.5 on every side, from 17x18 to 22x23, and doubles the corner
    // radius to match.
    var inflated = body;
    inflated.Inflate(TickGlowInflation, TickGlowInflation);

    for (var index = 0; index < TickCount; index++)
    {
      // For example, index 3 gives -100 + 45 = -55 degrees.
      var angle = TickMinAngle
        + (index * TickAngleStep);
      drawingContext.PushTransform(new RotateTransform(angle));
      if (index < lit)
      {
        if (drawGlow)
        {
          drawingContext.DrawRoundedRectangle(
            LitTickGlowBrushes[index],
            null,
            inflated,
            TickCornerRadius * 2d,
            TickCornerRadius * 2d);
        }

        drawingContext.DrawRoundedRectangle(
          LitTickBrushes[index],
          null,
          body,
          TickCornerRadius,
          TickCornerRadius);
      }
      else
      {
        drawingContext.DrawRoundedRectangle(
          DimTickBrush,
          null,
          body,
          TickCornerRadius,
          TickCornerRadius);
      }

      drawingContext.Pop();
    }
  }

  private void DrawActivationPulse(DrawingContext drawingContext)
  {
    var pulse = ActivationPulse;
    if (pulse.Opacity <= 0d)
    {
      return;
    }

    // One opacity covers both strokes: the wide glow ring is drawn first, then the thin ring over
    // it.
    drawingContext.PushOpacity(pulse.Opacity);
    drawingContext.DrawEllipse(
      null,
      ActivationRingGlowPen,
      default,
      pulse.Radius,
      pulse.Radius);
    drawingContext.DrawEllipse(
      null,
      ActivationRingPen,
      default,
      pulse.Radius,
      pulse.Radius);
    drawingContext.Pop();
  }

  private void DrawRedArc(DrawingContext drawingContext)
  {
    // The arc's pen switches between the two alphas based on the current needle angle, not on
    // IsActive.
    var lit = BoostGaugeMotion.IsInRedZone(_needleAngle);
    drawingContext.DrawGeometry(
      null,
      lit ? LitRedArcPen : DimRedArcPen,
      RedArcGeometry);
  }

  private void DrawNeedle(DrawingContext drawingContext, bool drawGlow)
  {
    // The needle geometry points straight up, so rotating by the angle aims it.
    drawingContext.PushTransform(new RotateTransform(_needleAngle));
    // Needle colour follows IsActive, so it switches at once while the angle is still moving.
    if (IsActive)
    {
      drawingContext.DrawGeometry(
        ActiveNeedleBrush,
        drawGlow ? ActiveNeedleGlowPen : null,
        NeedleGeometry);
    }
    else
    {
      drawingContext.DrawGeometry(IdleNeedleBrush, null, NeedleGeometry);
    }

    drawingContext.Pop();
  }

  private void DrawHub(DrawingContext drawingContext)
  {
    // Like the needle, the hub colours switch on IsActive rather than on the angle.
    var active = IsActive;
    var center = new Point(0d, 0d);
    drawingContext.DrawEllipse(
      HubFillBrush,
      active ? ActiveHubPen : IdleHubPen,
      center,
      HubRadius,
      HubRadius);
    drawingContext.DrawEllipse(
      active ? ActiveHubDotBrush : IdleHubDotBrush,
      null,
      center,
      HubDotRadius,
      HubDotRadius);
  }

  private static void OnIsActiveChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs _)
    => ((BoostGaugeDial)dependencyObject).BeginSweep();

  private static void OnIsAnimationEnabledChanged(
    DependencyObject dependencyObject,
    DependencyPropertyChangedEventArgs args)
  {
    if (!(bool)args.NewValue)
    {
      ((BoostGaugeDial)dependencyObject).SnapToTarget();
    }
  }

  /// <summary>
  /// Snapping on load means a dial never animates on first appearance.
  /// </summary>
  private void OnLoaded(object sender, RoutedEventArgs e) => SnapToTarget();

  private void OnUnloaded(object sender, RoutedEventArgs e) => StopSweep();

  private void OnIsVisibleChanged(
    object sender,
    DependencyPropertyChangedEventArgs e)
  {
    if (IsVisible)
    {
      SnapToTarget();
    }
    else
    {
      // When hidden, the needle jumps to its target with no redraw, so it reappears already in its
      // final position.
      StopSweep();
      _needleAngle = _sweepToAngle;
    }
  }

  /// <summary>
  /// Starting from the current angle lets a reversal mid-sweep continue from where the needle is,
  /// and the clock restarts each time.
  /// </summary>
  private void BeginSweep()
  {
    _sweepToAngle = IsActive
      ? ActiveNeedleAngle
      : IdleNeedleAngle;
    if (!CanAnimate)
    {
      SnapToTarget();
      return;
    }

    _sweepFromAngle = _needleAngle;
    _sweepIsActivating = IsActive;
    _sweepStartTimestamp = Stopwatch.GetTimestamp();
    _sweepProgress = 0d;
    _lastFrameElapsed = TimeSpan.Zero;
    // The rendering handler is attached only once, however many sweeps start before one ends.
    if (!_isSweeping)
    {
      _isSweeping = true;
      CompositionTarget.Rendering += OnRendering;
    }
  }

  private void OnRendering(object? sender, EventArgs e)
    => AdvanceSweep(Stopwatch.GetElapsedTime(_sweepStartTimestamp));

  /// <summary>
  /// This takes elapsed time as an argument, so a sweep can also be driven directly without the
  /// frame clock.
  /// </summary>
  internal void AdvanceSweep(TimeSpan elapsed)
  {
    if (!_isSweeping)
    {
      return;
    }

    if (!CanAnimate)
    {
      SnapToTarget();
      return;
    }

    var duration = _sweepIsActivating
      ? BoostGaugeMotion.ActivateDuration
      : BoostGaugeMotion.DeactivateDuration;

    // For example, elapsed equal to half the chosen duration gives a raw progress of 0.5.
    var rawProgress = elapsed.TotalMilliseconds / duration.TotalMilliseconds;
    // The end of a sweep is reached through SnapToTarget, which unsubscribes and lands exactly on
    // the target instead of a curve value.
    if (rawProgress >= 1d)
    {
      SnapToTarget();
      return;
    }

    // Frames that come sooner than the minimum interval after the last applied frame are skipped.
    // The completion check runs before this, so the final frame is never dropped.
    if (elapsed - _lastFrameElapsed < BoostGaugeMotion.MinimumFrameInterval)
    {
      return;
    }

    _lastFrameElapsed = elapsed;
    // The clamp keeps the stored progress used by the pulse from going below zero.
    _sweepProgress = Math.Max(0d, rawProgress);
    var progress = _sweepIsActivating
      ? BoostGaugeMotion.ActivationCurve(rawProgress)
      : BoostGaugeMotion.DeactivationCurve(rawProgress);
    _needleAngle = BoostGaugeMotion.NeedleAngle(
      _sweepFromAngle,
      _sweepToAngle,
      progress);
    InvalidateVisual();
  }

  /// <summary>
  /// Unsubscribes first, then jumps to the target and requests a redraw.
  /// </summary>
  private void SnapToTarget()
  {
    StopSweep();
    _needleAngle = _sweepToAngle;
    InvalidateVisual();
  }

  /// <summary>
  /// Calling this twice is harmless. Resetting progress to 1 ends any pulse.
  /// </summary>
  private void StopSweep()
  {
    if (!_isSweeping)
    {
      return;
    }

    CompositionTarget.Rendering -= OnRendering;
    _isSweeping = false;
    _sweepProgress = 1d;
  }

  private static Brush CreateFrozenBrush(Color color)
  {
    var brush = new SolidColorBrush(color);
    brush.Freeze();
    return brush;
  }

  /// <summary>
  /// Freezing the pen also freezes the brush it owns.
  /// </summary>
  private static Pen CreateFrozenPen(
    Color color,
    double thickness,
    PenLineCap cap = PenLineCap.Round)
  {
    var pen = new Pen(
      new SolidColorBrush(color),
      thickness)
    {
      StartLineCap = cap,
      EndLineCap = cap,
    };
    pen.Freeze();
    return pen;
  }

  /// <summary>
  /// Colours are interpolated linearly from the first tick to the last with fraction = index / 10,
  /// so index 5 is the midpoint. The byte cast truncates fractional channels.
  /// </summary>
  private static Brush[] CreateLitTickBrushes(byte alpha)
  {
    var idle = Color.FromRgb(0x10, 0x75, 0x85);
    var live = Color.FromRgb(0x54, 0xE8, 0xFF);
    var brushes = new Brush[TickCount];
    for (var index = 0; index < brushes.Length; index++)
    {
      var fraction = (double)index / (brushes.Length - 1);
      brushes[index] = CreateFrozenBrush(Color.FromArgb(
        alpha,
        (byte)(idle.R + ((live.R - idle.R) * fraction)),
        (byte)(idle.G + ((live.G - idle.G) * fraction)),
        (byte)(idle.B + ((live.B - idle.B) * fraction))));
    }

    return brushes;
  }

  /// <summary>
  /// A point on the dial's circle, x = r * sin(angle), y = -r * cos(angle), in
  /// the same clockwise-from-noon convention the needle rotation uses.
  /// </summary>
  private static Point PointOnDial(double radius, double angleDegrees)
  {
    // For example, PointOnDial(83, 90) gives about (83, 0), directly right of the hub.
    var radians = angleDegrees * Math.PI / 180d;
    return new Point(
      radius * Math.Sin(radians),
      -radius * Math.Cos(radians));
  }

  // The red zone arc, drawn clockwise from its start angle to its end angle.
  private static Geometry CreateRedArcGeometry()
  {
    var figure = new StreamGeometry();
    using (var context = figure.Open())
    {
      // The arc sweeps 36 degrees clockwise from 62 to 98 at radius 83, so the small-arc option is
      // correct.
      context.BeginFigure(
        PointOnDial(RedArcRadius, RedZoneStartAngle),
        isFilled: false,
        isClosed: false);
      context.ArcTo(
        PointOnDial(RedArcRadius, RedZoneEndAngle),
        new Size(RedArcRadius, RedArcRadius),
        0d,
        isLargeArc: false,
        sweepDirection: SweepDirection.Clockwise,
        isStroked: true,
        isSmoothJoin: false);
    }

    figure.Freeze();
    return figure;
  }

  // Drawn upward from the hub to y = -99; callers rotate the canvas.
  private static Geometry CreateNeedleGeometry()
  {
    // Builds a closed, filled trapezoid that is 8 wide at the tail (y = 15) and narrows to 3 wide
    // at the tip (y = -99), with the hub at the origin.
    var figure = new StreamGeometry();
    using (var context = figure.Open())
    {
      context.BeginFigure(new Point(-4d, NeedleTailLength), true, true);
      context.LineTo(new Point(-1.5d, -NeedleLength), true, false);
      context.LineTo(new Point(1.5d, -NeedleLength), true, false);
      context.LineTo(new Point(4d, NeedleTailLength), true, false);
    }

    figure.Freeze();
    return figure;
  }
}
