/*
 * Picks where to dock the assistant balloon near the bottom-right corner of an area by testing a
 * column of candidate squares against what lies under them in the visual tree. Find walks the
 * candidates upward from the lowest and calls Inspect for each one. Inspect hit-tests the square
 * plus a margin and sorts what it touches into scroll bars, fixed or scrolling controls, card
 * edges and charts. Chart rectangles come from a separate tree walk, done once per Find, because
 * the hit test records only scroll bars, controls and bordered cards. The resulting Coverage ranks
 * a slot as clean, acceptable, tolerable or by a weighted score.
 */
using SoldaZa.App.Controls;
using System.Windows;
using System.Windows.Media;

namespace SoldaZa.App.Views;

/// <summary>
/// Asistan baloncuğu yerleşim politikaları.
/// </summary>
internal static class AssistantBalloonPlacement
{
    /// <summary>
    /// Slot offsets are distances from the area's right and bottom edges to the balloon square's
    /// right and bottom sides.
    /// </summary>
    internal const double Right = 72;
    internal const double Bottom = 20;
    internal const double MaxBottom = 260;
    internal const double Clearance = 8;

    internal readonly record struct Slot(double Right, double Bottom);

    /// <summary>
    /// Candidates climb from Bottom to MaxBottom in Clearance steps (20, 28, … 260), giving 31
    /// slots that all share the same right offset.
    /// </summary>
    internal static IEnumerable<Slot> Candidates()
    {
        for (var bottom = Bottom; bottom <= MaxBottom; bottom += Clearance)
        {
            yield return new Slot(Right, bottom);
        }
    }

    /// <summary>
    /// Example: an area from (0,0) to (1000,800) with slot (72,20) and size 40 gives a 40×40 square
    /// at x 888, y 740.
    /// </summary>
    internal static Rect Bounds(Rect area, Slot slot, double size) =>
        new(area.Right - slot.Right - size, area.Bottom - slot.Bottom - size, size, size);

    /// <summary>
    /// Spans every candidate square from the lowest to the highest slot, grown by Clearance on each
    /// side, so it bounds everywhere the balloon and its margin can land.
    /// </summary>
    internal static Rect Strip(Rect area, double size)
    {
        var strip = Rect.Union(
            Bounds(area, new Slot(Right, Bottom), size),
            Bounds(area, new Slot(Right, MaxBottom), size));
        strip.Inflate(Clearance, Clearance);
        return strip;
    }

    internal static Slot Find(Visual root, DependencyObject skip, Rect area, double size)
    {
        // Chart areas are gathered once here and reused for every candidate instead of walking the
        // tree again for each slot.
        var charts = ChartAreas(root, skip);
        Slot? acceptable = null;
        Slot? tolerable = null;
        var fallback = new Slot(Right, Bottom);
        var fallbackScore = int.MaxValue;
        // The first clean slot returns at once; otherwise the earliest acceptable slot wins, then
        // the earliest tolerable one. Only slots worse than tolerable compete on score, and the
        // strict less-than keeps the lowest such slot on ties.
        foreach (var slot in Candidates())
        {
            var report = Inspect(root, skip, Bounds(area, slot, size), charts);
            if (report.Clean)
            {
                return slot;
            }

            if (report.Acceptable)
            {
                acceptable ??= slot;
            }
            else if (report.Tolerable)
            {
                tolerable ??= slot;
            }
            else if (report.Score < fallbackScore)
            {
                fallback = slot;
                fallbackScore = report.Score;
            }
        }

        return acceptable ?? tolerable ?? fallback;
    }

    internal static Coverage Inspect(Visual root, DependencyObject skip, Rect rect) =>
        Inspect(root, skip, rect, ChartAreas(root, skip));

    private static Coverage Inspect(
        Visual root,
        DependencyObject skip,
        Rect rect,
        IReadOnlyList<(string Name, Rect Bounds)> charts)
    {
        // The probe adds a Clearance margin, so items merely next to the square also count as
        // covered.
        var probe = rect;
        probe.Inflate(Clearance, Clearance);
        var scrollBars = new List<string>();
        var fixedItems = new List<string>();
        var scrollable = new List<string>();
        var edges = new List<string>();
        var scrollingEdges = new List<string>();
        var seen = new HashSet<DependencyObject>();
        // The filter prunes the skip element and hidden elements together with their children, so
        // nothing inside them is reported.
        VisualTreeHelper.HitTest(
            root,
            node => node != skip && node is not UIElement { IsVisible: false }
                ? HitTestFilterBehavior.Continue
                : HitTestFilterBehavior.ContinueSkipSelfAndChildren,
            result =>
            {
                // Each hit climbs its ancestors until the first scroll bar or control decides it;
                // seen stops an element touched by several hits from being counted twice.
                for (var node = result.VisualHit; node is not null; node = VisualTreeHelper.GetParent(node))
                {
                    if (node is System.Windows.Controls.Primitives.ScrollBar)
                    {
                        if (seen.Add(node))
                        {
                            scrollBars.Add("kaydırma çubuğu");
                        }

                        break;
                    }

                    if (node is System.Windows.Controls.Primitives.ButtonBase or System.Windows.Controls.TextBox
                        || node is System.Windows.Controls.TextBlock { Text: { } text } && !string.IsNullOrWhiteSpace(text))
                    {
                        if (seen.Add(node))
                        {
                            (InScrollingContent(node) ? scrollable : fixedItems).Add(Describe(node));
                        }

                        break;
                    }

                    // A large bordered element counts as a card edge only when it does not fully
                    // contain the probe, meaning the balloon would straddle its border. The climb
                    // continues past it, so nested cards can each be recorded.
                    if (node is System.Windows.Controls.Border border
                        && border.BorderThickness.Left > 0
                        && border.ActualWidth >= 120
                        && border.ActualHeight >= 40
                        && seen.Add(node))
                    {
                        var bounds = border.TransformToAncestor(root)
                            .TransformBounds(new Rect(border.RenderSize));
                        if (!bounds.Contains(probe))
                        {
                            (InScrollingContent(border) ? scrollingEdges : edges)
                                .Add($"kart kenarı {bounds.Width:0}×{bounds.Height:0}");
                        }
                    }
                }

                return HitTestResultBehavior.Continue;
            },
            new GeometryHitTestParameters(new RectangleGeometry(probe)));
        // Charts are matched by rectangle overlap with the probe rather than by the hit test.
        var chartHits = charts
            .Where(chart => chart.Bounds.IntersectsWith(probe))
            .Select(chart => chart.Name)
            .ToList();
        return new Coverage(scrollBars, fixedItems, scrollable, edges, scrollingEdges, chartHits);
    }

    private static List<(string Name, Rect Bounds)> ChartAreas(Visual root, DependencyObject skip)
    {
        var areas = new List<(string Name, Rect Bounds)>();
        var stack = new Stack<DependencyObject>();
        stack.Push(root);
        while (stack.Count > 0)
        {
            var node = stack.Pop();
            if (node == skip || node is UIElement { IsVisible: false })
            {
                continue;
            }

            // A chart contributes its clipped visible rectangle; one scrolled fully out of view or
            // with no size is dropped, and its own subtree is not searched.
            if (node is Controls.MemoryUsageChart or Controls.NetAccelRttChart
                && node is FrameworkElement element)
            {
                var bounds = Visible(element, root);
                if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0)
                {
                    continue;
                }

                areas.Add(($"grafik {bounds.Width:0}×{bounds.Height:0}", bounds));
                continue;
            }

            // Children are pushed in reverse, so they pop and are visited in visual order.
            for (var i = VisualTreeHelper.GetChildrenCount(node) - 1; i >= 0; i--)
            {
                stack.Push(VisualTreeHelper.GetChild(node, i));
            }
        }

        return areas;
    }

    private static Rect Visible(FrameworkElement element, Visual root)
    {
        var bounds = element.TransformToAncestor(root)
            .TransformBounds(new Rect(element.RenderSize));
        // Intersects the bounds with each clipping ancestor below root, meaning a scroll content
        // presenter or any element with ClipToBounds; root itself does not clip.
        for (DependencyObject? parent = VisualTreeHelper.GetParent(element);
             parent is not null && parent != root;
             parent = VisualTreeHelper.GetParent(parent))
        {
            if (parent is not System.Windows.Controls.ScrollContentPresenter
                && parent is not UIElement { ClipToBounds: true })
            {
                continue;
            }

            if (parent is FrameworkElement clip)
            {
                bounds.Intersect(clip.TransformToAncestor(root)
                    .TransformBounds(new Rect(clip.RenderSize)));
                if (bounds.IsEmpty)
                {
                    break;
                }
            }
        }

        return bounds;
    }

    private static bool InScrollingContent(DependencyObject node)
    {
        for (var parent = VisualTreeHelper.GetParent(node);
             parent is not null;
             parent = VisualTreeHelper.GetParent(parent))
        {
            // A scroll viewer that belongs to a text box's own template does not count, so text
            // inside a box is not treated as scrolling page content.
            if (parent is System.Windows.Controls.ScrollContentPresenter presenter
                && presenter.TemplatedParent is System.Windows.Controls.ScrollViewer scroll
                && scroll.TemplatedParent is not System.Windows.Controls.Primitives.TextBoxBase)
            {
                return true;
            }
        }

        return false;
    }

    private static string Describe(DependencyObject node) =>
        node switch
        {
            System.Windows.Controls.Primitives.ButtonBase { Content: string text } => $"düğme '{text}'",
            System.Windows.Controls.Primitives.ButtonBase button =>
                $"düğme '{System.Windows.Automation.AutomationProperties.GetName(button)}'",
            System.Windows.Controls.TextBox => "metin kutusu",
            System.Windows.Controls.TextBlock text => $"metin '{text.Text}'",
            _ => node.GetType().Name
        };

    internal sealed record Coverage(
        IReadOnlyList<string> ScrollBars,
        IReadOnlyList<string> Fixed,
        IReadOnlyList<string> Scrollable,
        IReadOnlyList<string> CardEdges,
        IReadOnlyList<string> ScrollingCardEdges,
        IReadOnlyList<string> Charts)
    {
        /// <summary>
        /// Sums what the balloon must not cover at all: scroll bars, fixed controls, card edges
        /// outside scrolling content, and charts.
        /// </summary>
        private int Never => ScrollBars.Count + Fixed.Count + CardEdges.Count + Charts.Count;

        public bool Clean => Never + Scrollable.Count + ScrollingCardEdges.Count == 0;

        /// <summary>
        /// Acceptable allows overlap only with controls inside scrolling content; Tolerable
        /// additionally allows card edges inside scrolling content.
        /// </summary>
        public bool Acceptable => Never + ScrollingCardEdges.Count == 0;

        public bool Tolerable => Never == 0;

        /// <summary>
        /// Example: one scroll bar and two fixed buttons score 100 + 2×10 = 120, while three
        /// scrolling items score only 3.
        /// </summary>
        public int Score => 100 * (ScrollBars.Count + CardEdges.Count)
            + 10 * (Fixed.Count + Charts.Count)
            + Scrollable.Count + ScrollingCardEdges.Count;
    }
}
