/*
 * Draws a Border whose top-left and bottom-right corners are cut diagonally, without calling
 * Border's own rendering. Two frozen geometries replace it: a filled surface painted with
 * Background, and an even-odd outline frame painted with BorderBrush. OnRender rebuilds both only
 * when render size, border thickness or cut size differs from the cached key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SoldaZa.App.Controls;

/// <summary>
/// The dashboard's one shape primitive: a border with a chamfered top-left
/// and bottom-right corner. Outer and inner boundaries are cut concentrically.
/// Both geometries are frozen and reused for every frame until the size,
/// border thickness, or cut size actually changes.
/// </summary>
public sealed class CutCornerBorder : Border
{
  /// <summary>
  /// Values that are NaN, infinite or negative fail validation and are rejected by SetValue.
  /// AffectsRender triggers OnRender, which then sees a changed key.
  /// </summary>
  public static readonly DependencyProperty CutSizeProperty =
    DependencyProperty.Register(
      nameof(CutSize),
      typeof(double),
      typeof(CutCornerBorder),
      new FrameworkPropertyMetadata(
        10d,
        FrameworkPropertyMetadataOptions.AffectsRender),
      static value => value is double size
        && double.IsFinite(size)
        && size >= 0);

  public static readonly DependencyProperty HoverBrushProperty =
    DependencyProperty.RegisterAttached(
      "HoverBrush",
      typeof(Brush),
      typeof(CutCornerBorder));

  public static readonly DependencyProperty PressedBrushProperty =
    DependencyProperty.RegisterAttached(
      "PressedBrush",
      typeof(Brush),
      typeof(CutCornerBorder));

  /// <summary>
  /// The key starts null, so the first render always builds the geometries.
  /// </summary>
  private (Size Size, Thickness Border, double Cut)? _geometryKey;
  private StreamGeometry? _surface;
  private StreamGeometry? _outline;

  public double CutSize
  {
    get => (double)GetValue(CutSizeProperty);
    set => SetValue(CutSizeProperty, value);
  }

  public static Brush? GetHoverBrush(DependencyObject element)
    => (Brush?)element.GetValue(HoverBrushProperty);

  public static void SetHoverBrush(DependencyObject element, Brush? value)
    => element.SetValue(HoverBrushProperty, value);

  public static Brush? GetPressedBrush(DependencyObject element)
    => (Brush?)element.GetValue(PressedBrushProperty);

  public static void SetPressedBrush(DependencyObject element, Brush? value)
    => element.SetValue(PressedBrushProperty, value);

  protected override void OnRender(DrawingContext dc)
  {
    if (RenderSize.Width <= 0 || RenderSize.Height <= 0)
    {
      return;
    }

    // The tuple compares field by field, so an unchanged size, thickness and cut reuses the cached
    // geometries.
    var key = (RenderSize, BorderThickness, CutSize);
    if (_geometryKey != key)
    {
      var rect = new Rect(RenderSize);
      // The cut is limited to half the smaller side. For example, a 30x12 element with CutSize 10
      // uses a cut of 6.
      var cut = Math.Min(CutSize, Math.Min(rect.Width, rect.Height) / 2d);
      _surface = new StreamGeometry();
      using (var context = _surface.Open())
      {
        Trace(context, rect, cut, cut);
      }

      _surface.Freeze();

      var thickness = BorderThickness;
      // The inner boundary is inset by the border thickness, with its width and height clamped at
      // zero.
      var inner = new Rect(
        Math.Min(thickness.Left, rect.Width),
        Math.Min(thickness.Top, rect.Height),
        Math.Max(0d, rect.Width - thickness.Left - thickness.Right),
        Math.Max(0d, rect.Height - thickness.Top - thickness.Bottom));
      // With EvenOdd, the area inside both figures is unfilled, leaving only the band between
      // them. Each inner cut shrinks by the average of its two adjacent thicknesses; cut 10 with
      // 2px borders gives 8.
      _outline = new StreamGeometry
      {
        FillRule = FillRule.EvenOdd,
      };
      using (var context = _outline.Open())
      {
        Trace(context, rect, cut, cut);
        // When the borders consume the whole element, only the outer figure is traced, so
        // BorderBrush covers the entire shape.
        if (inner.Width > 0 && inner.Height > 0)
        {
          Trace(
            context,
            inner,
            Math.Max(0d, cut - ((thickness.Left + thickness.Top) / 2d)),
            Math.Max(0d, cut - ((thickness.Right + thickness.Bottom) / 2d)));
        }
      }

      _outline.Freeze();
      _geometryKey = key;
    }

    dc.DrawGeometry(Background, null, _surface);
    dc.DrawGeometry(BorderBrush, null, _outline);
  }

  /// <summary>
  /// Traces a closed, clockwise six-point path that starts just right of the top-left chamfer.
  /// </summary>
  private static void Trace(
    StreamGeometryContext context,
    Rect bounds,
    double topLeft,
    double bottomRight)
  {
    // This limit is applied again here because the inner rectangle can be smaller than the one the
    // cut was first limited against.
    var maximum = Math.Min(bounds.Width, bounds.Height) / 2d;
    topLeft = Math.Min(topLeft, maximum);
    bottomRight = Math.Min(bottomRight, maximum);
    context.BeginFigure(
      new Point(bounds.Left + topLeft, bounds.Top),
      isFilled: true,
      isClosed: true);
    context.LineTo(bounds.TopRight, isStroked: true, isSmoothJoin: false);
    context.LineTo(
      new Point(bounds.Right, bounds.Bottom - bottomRight),
      isStroked: true,
      isSmoothJoin: false);
    context.LineTo(
      new Point(bounds.Right - bottomRight, bounds.Bottom),
      isStroked: true,
      isSmoothJoin: false);
    context.LineTo(bounds.BottomLeft, isStroked: true, isSmoothJoin: false);
    context.LineTo(
      new Point(bounds.Left, bounds.Top + topLeft),
      isStroked: true,
      isSmoothJoin: false);
  }
}
