/*
 * Pure geometry for a draggable assistant icon and its pop-up panel, with all sizes in DIPs and no
 * UI state touched. Store clamps a top-left point and saves it as a distance from whichever
 * horizontal and vertical edge is nearer the icon's centre. Resolve turns that saved distance back
 * into alignments plus a Margin, so the icon stays attached to its edge when the window is
 * resized. Panel then uses the icon's rectangle to place a panel above or below it, aligned to the
 * same side.
 */
using System.Windows;
using SoldaZa.Presentation;

namespace SoldaZa.App.Views;

/// <summary>Pure anchored-icon and adaptive-panel calculations; the caller supplies DIPs and alone applies UI state.</summary>
internal static class AssistantIconLayout
{
    /// <summary>
    /// Inset applied to every edge around the icon in Clamp and Resolve.
    /// </summary>
    internal const double Edge = 8;
    /// <summary>
    /// Viewport margin kept around the panel, which reserves 40 DIPs in total per axis.
    /// </summary>
    internal const double PanelEdge = 20;

    /// <summary>Absolute uniform movement distances. Diagonal distance alone cannot separate a click from a drag.</summary>
    internal static bool IsDrag(Vector moved, double minimumHorizontal, double minimumVertical) =>
        Math.Abs(moved.X) >= minimumHorizontal || Math.Abs(moved.Y) >= minimumVertical;

    /// <summary>Keeps the icon's complete rectangle inset from every edge.</summary>
    internal static Point Clamp(Point topLeft, Size area, double size) => new(
        Math.Max(Edge, Math.Min(topLeft.X, area.Width - size - Edge)),
        Math.Max(Edge, Math.Min(topLeft.Y, area.Height - size - Edge)));

    /// <summary>Persists the clamped upper-left position relative to the current window edges.</summary>
    internal static AssistantIconPositionSettings Store(Point topLeft, Size area, double size)
    {
        var clamped = Clamp(topLeft, area, size);
        // The side is chosen from the icon's centre: in a 1000x600 area with size 48 and top-left
        // (900,100), the centre x of 924 is past 500, so the icon is anchored right with
        // Horizontal 52, and the centre y of 124 is above 300, so it is anchored top with Vertical
        // 100.
        var right = clamped.X + size / 2 > area.Width / 2;
        var bottom = clamped.Y + size / 2 > area.Height / 2;
        return new AssistantIconPositionSettings
        {
            FromRight = right,
            Horizontal = Math.Max(0, right ? area.Width - clamped.X - size : clamped.X),
            FromBottom = bottom,
            Vertical = Math.Max(0, bottom ? area.Height - clamped.Y - size : clamped.Y)
        };
    }

    /// <summary>Converts a stored edge-relative position to XAML alignment and Margin. All three WPF coordinate inputs are DIPs.</summary>
    internal static Anchored Resolve(AssistantIconPositionSettings position, Size area, double size)
    {
        // Clamped again against the current area, so a distance saved in a larger window still
        // leaves the icon fully visible with the Edge inset.
        var horizontal = Math.Max(Edge, Math.Min(position.Horizontal, area.Width - size - Edge));
        var vertical = Math.Max(Edge, Math.Min(position.Vertical, area.Height - size - Edge));
        return new Anchored(position.FromRight ? HorizontalAlignment.Right : HorizontalAlignment.Left, horizontal,
            position.FromBottom ? VerticalAlignment.Bottom : VerticalAlignment.Top, vertical);
    }

    internal readonly record struct Anchored(HorizontalAlignment Horizontal, double X,
        VerticalAlignment Vertical, double Y)
    {
        /// <summary>
        /// Only the anchored sides get a distance; the opposite sides stay 0 so that the alignment
        /// alone pins the icon.
        /// </summary>
        public Thickness Margin => new(
            Horizontal == HorizontalAlignment.Left ? X : 0,
            Vertical == VerticalAlignment.Top ? Y : 0,
            Horizontal == HorizontalAlignment.Right ? X : 0,
            Vertical == VerticalAlignment.Bottom ? Y : 0);

        /// <summary>
        /// Inverse of Store, giving the absolute top-left in the given area.
        /// </summary>
        public Point TopLeft(Size area, double size) => new(
            Horizontal == HorizontalAlignment.Right ? area.Width - X - size : X,
            Vertical == VerticalAlignment.Bottom ? area.Height - Y - size : Y);
    }

    /// <summary>Places the panel on the roomier vertical side and keeps a viewport margin.</summary>
    internal static PanelSlot Panel(Rect icon, Size area, double maxWidth, double minHeight, double maxHeight, double gap)
    {
        var above = icon.Top - gap - PanelEdge;
        var below = area.Height - icon.Bottom - gap - PanelEdge;
        // Above wins whenever it fits minHeight, even if below is larger; otherwise the roomier
        // side wins. For icon top 400, bottom 448, area height 600 and gap 8: above is 372 and
        // below is 124, so the panel goes above.
        var chooseAbove = above >= minHeight || above >= below;
        var height = Math.Clamp(chooseAbove ? above : below,
            Math.Min(minHeight, Math.Max(0, area.Height - PanelEdge * 2)), maxHeight);
        var alignRight = icon.Left + icon.Width / 2 > area.Width / 2;
        // Width is the room from the icon's far edge toward the opposite side, floored at 280 or
        // the area minus margins, whichever is smaller.
        var width = Math.Clamp(alignRight ? icon.Right - PanelEdge : area.Width - icon.Left - PanelEdge,
            Math.Min(280, Math.Max(0, area.Width - PanelEdge * 2)), maxWidth);
        var x = alignRight ? area.Width - icon.Right : icon.Left;
        x = Math.Max(0, Math.Min(x, area.Width - width - PanelEdge));
        // Above is expressed as a bottom offset: 600 - 400 + 8 = 208 in the example.
        var y = chooseAbove ? area.Height - icon.Top + gap : icon.Bottom + gap;
        y = Math.Max(0, Math.Min(y, area.Height - height - PanelEdge));
        var margin = new Thickness(alignRight ? 0 : x, chooseAbove ? 0 : y, alignRight ? x : 0, chooseAbove ? y : 0);
        return new PanelSlot(alignRight, chooseAbove, margin, width, height);
    }

    internal readonly record struct PanelSlot(bool AlignRight, bool Above, Thickness Margin, double Width, double Height)
    {
        /// <summary>
        /// The normalised corner (0 or 1 on each axis) on the icon's side of the panel.
        /// </summary>
        public Point Origin => new(AlignRight ? 1 : 0, Above ? 1 : 0);
    }
}
