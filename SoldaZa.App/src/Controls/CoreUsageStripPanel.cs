using System;
using System.Windows;
using System.Windows.Controls;

namespace SoldaZa.App.Controls;

/// <summary>
/// Lays its children out in equal slots separated by small gaps, the core
/// usage strip's layout contract. Slots never grow beyond the available
/// width: the gap shrinks below 4px and the slots narrow as children are
/// added. Children receive <see cref="IsCompactProperty"/> when their slot is
/// narrower than 56px and <see cref="IsMinimalProperty"/> when it is narrower
/// than 32px.
/// </summary>
public sealed class CoreUsageStripPanel : global::System.Windows.Controls.Panel
{
  public const double NaturalTileWidth = 57d;

  private const double MaximumGap = 4d;

  // Attached and read-only: children observe these, never set them.
  private static readonly DependencyPropertyKey IsCompactPropertyKey =
    DependencyProperty.RegisterAttachedReadOnly(
      "IsCompact",
      typeof(bool),
      typeof(CoreUsageStripPanel),
      new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

  public static readonly DependencyProperty IsCompactProperty =
    IsCompactPropertyKey.DependencyProperty;

  public static bool GetIsCompact(DependencyObject element)
    => (bool)element.GetValue(IsCompactProperty);

  private static readonly DependencyPropertyKey IsMinimalPropertyKey =
    DependencyProperty.RegisterAttachedReadOnly(
      "IsMinimal",
      typeof(bool),
      typeof(CoreUsageStripPanel),
      new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

  public static readonly DependencyProperty IsMinimalProperty =
    IsMinimalPropertyKey.DependencyProperty;

  public static bool GetIsMinimal(DependencyObject element)
    => (bool)element.GetValue(IsMinimalProperty);

  protected override Size MeasureOverride(Size availableSize)
  {
    if (InternalChildren.Count == 0)
    {
      // With no children, the panel asks for no space.
      return default;
    }

    var (tileWidth, gap) = Sizes(availableSize.Width, InternalChildren.Count);
    // These thresholds go with the 56px and 32px rules in the class summary. They are set again on
    // every measure pass.
    var compact = tileWidth < 56;
    var minimal = tileWidth < 32;
    var maxHeight = 0d;
    foreach (UIElement child in InternalChildren)
    {
      // Read-only attached properties are written through their keys.
      child.SetValue(IsCompactPropertyKey, compact);
      child.SetValue(IsMinimalPropertyKey, minimal);
      child.Measure(new Size(tileWidth, availableSize.Height));
      maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
    }

    // The desired width is the tiles plus one gap fewer than the tiles, so there is no trailing
    // gap.
    return new Size(
      (tileWidth * InternalChildren.Count) + (gap * (InternalChildren.Count - 1)),
      maxHeight);
  }

  protected override Size ArrangeOverride(Size finalSize)
  {
    var (tileWidth, gap) = Sizes(finalSize.Width, InternalChildren.Count);
    double x = 0;
    foreach (UIElement child in InternalChildren)
    {
      // Arrange works out the slot sizes again from the final width, which may differ from the
      // width used to measure.
      child.Arrange(new Rect(x, 0, tileWidth, finalSize.Height));
      x += tileWidth + gap;
    }

    return finalSize;
  }

  private static (double TileWidth, double Gap) Sizes(
    double availableWidth,
    int count)
  {
    if (count == 0)
    {
      return (0, 0);
    }

    // With unbounded width, for example inside a horizontal StackPanel, the panel uses its natural
    // tile width and the full gap.
    if (!double.IsFinite(availableWidth))
    {
      return (NaturalTileWidth, MaximumGap);
    }

    var width = Math.Max(0d, availableWidth);
    // The gap is a tenth of a slot, capped at 4. For example, a width of 400 with 8 children gives
    // a gap of min(4, 5) = 4 and tiles of (400 - 28) / 8 = 46.5, which makes them compact.
    var gap = Math.Min(MaximumGap, (width / count) * 0.1d);
    var tileWidth = Math.Max(0d, (width - (gap * (count - 1))) / count);
    return (tileWidth, gap);
  }
}
