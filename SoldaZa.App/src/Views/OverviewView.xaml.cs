/*
 * Lays out the overview dashboard in three width tiers: Wide at 1120 or more usable pixels, Medium
 * at 850 or more, Compact below that. It does this by moving cards between panels and rebuilding
 * grid row and column definitions in code. Reflow runs on Loaded, when the scroll viewer resizes,
 * and after a density change. It caches the last tier and leader column count, so the full rebuild
 * happens only when one of them changes. Configure and Place share one convention: logical rows
 * and columns are doubled, and the odd tracks are fixed-size gaps. The view also closes the boost
 * details popup on scrolling, hiding, unloading or rebinding, and tells the memory card whether it
 * lies inside the scroll viewport.
 */
using SoldaZa.Presentation;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SoldaZa.App.Views;

/// <summary>总览主控台的三档滚动响应布局。</summary>
public partial class OverviewView : UserControl
{
    /// <summary>
    /// Width of each spacer column added by Configure and PlaceLiveRail, and the right margin
    /// between system reading columns.
    /// </summary>
    private const double Gap = 16;
    private const double NormalRowGap = 12;
    private const double CompactRowGap = 8;
    /// <summary>
    /// Minimum height of the CPU and GPU cards in the Wide and Medium tiers; Compact sets it to 0.
    /// </summary>
    private const double HardwareRowMinHeight = 160;
    /// <summary>
    /// Fixed width of the third Dashboard column that holds LiveRail in the Wide tier.
    /// </summary>
    private const double LiveRailWidth = 370;
    /// <summary>
    /// SessionDetails width at or above which the chips move up beside the stats.
    /// </summary>
    private const double SessionChipsInlineWidth = 520;
    private const double SessionStatsFourColumnWidth = 380;

    /// <summary>
    /// Null means no tier has been applied yet; ApplyDensity resets it so the next Reflow rebuilds
    /// even if the tier is the same.
    /// </summary>
    private OverviewLayoutMode? _layoutMode;
    /// <summary>
    /// Zero is never a computed value (only 1, 2 or 4), so resetting to 0 forces the leaders grid
    /// to be rebuilt.
    /// </summary>
    private int _leaderColumns;
    /// <summary>
    /// Starts at Normal, so a first density value of Normal returns early in ApplyDensity and
    /// changes nothing.
    /// </summary>
    private UiDensity _density = UiDensity.Normal;
    /// <summary>
    /// Gap-row height baked into grids by Configure; grids keep the old value until they are
    /// configured again.
    /// </summary>
    private double _rowGap = NormalRowGap;

    /// <summary>当前档位（Wide / Medium / Compact），测试与外部询问用。</summary>
    public OverviewLayoutMode LayoutMode => _layoutMode.GetValueOrDefault();

    public OverviewView()
    {
        InitializeComponent();
        // The first layout waits for Loaded because ActualWidth is still 0 before then.
        Loaded += (_, _) => Reflow();
        SessionDetails.SizeChanged += OnSessionDetailsSizeChanged;
        OverviewScroll.SizeChanged += (_, _) =>
        {
            // A resize can move the toggle button, so the popup is closed before the cards are
            // rearranged.
            CloseBoostDetails();
            Reflow();
        };
        // 加速倍率：滚动或离开视口时收起明细气泡，避免浮在别的内容上方。
        OverviewScroll.ScrollChanged += (_, e) =>
        {
            // ScrollChanged also fires for extent or viewport changes; only a real offset change
            // closes the popup, but the memory viewport check runs every time.
            if (e.VerticalChange != 0 || e.HorizontalChange != 0)
            {
                CloseBoostDetails();
            }
            UpdateMemoryViewport();
        };
        // 总览不可见或从视觉树移除时收起气泡——Visibility 任一非 Visible（含 Collapsed）
        // 都会引发 IsVisibleChanged；Unloaded 覆盖条件式移除场景。
        IsVisibleChanged += (_, _) =>
        {
            if (!IsVisible)
            {
                CloseBoostDetails();
            }

            UpdateMemoryViewport();
        };
        Unloaded += (_, _) => CloseBoostDetails();
        // 重绑数据（切页、换账号）时收起气泡，避免过期内容残留。
        DataContextChanged += (_, _) => CloseBoostDetails();
        // 气泡打开后把焦点送进它，Escape / Tab 即归属于明细而非后台滚动（无障碍）。
        BoostDetailsPopup.Opened += (_, _) => BoostDetailsCloseButton.Focus();
        // 关闭后焦点必须回到触发按钮（键盘 Escape / X / 再点按钮关闭均适用）
        BoostDetailsPopup.Closed += (_, _) =>
        {
            // Focus goes back only while the view is shown and its window is active, so closing
            // from a hidden view or an inactive window does not pull focus back.
            if (IsVisible && (Window.GetWindow(this)?.IsActive ?? false))
            {
                BoostDetailsButton.Focus();
            }
        };
        // Popup 打开后 Escape 键路由到 Popup 子元素，须在内容上捕获并关闭（Tab 由系统管理）
        BoostDetailsContent.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape)
            {
                CloseBoostDetails();
                e.Handled = true;
            }
        };
    }

    /// <summary>
    /// Every close path unchecks the toggle button instead of closing the popup directly.
    /// </summary>
    private void CloseBoostDetails() => BoostDetailsButton.IsChecked = false;

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (ReferenceEquals(e.Property, UiScale.DensityProperty))
        {
            // Density arrives as a dependency property change on this control, so the new value is
            // applied as soon as it is set.
            ApplyDensity((UiDensity)e.NewValue);
        }
    }

    /// <summary>紧凑密度下收紧行距与内边距，并重新排版。</summary>
    private void ApplyDensity(UiDensity density)
    {
        // The early return keeps a repeated value from tearing down and rebuilding every grid.
        if (_density == density)
        {
            return;
        }

        _density = density;
        var compact = density == UiDensity.Compact;
        _rowGap = compact ? CompactRowGap : NormalRowGap;
        Dashboard.Margin = compact ? new(24, 8, 24, 8) : new(24, 14, 24, Gap);
        foreach (FrameworkElement row in new FrameworkElement[] { HardwareGrid, LeadersGrid, CoreCard })
        {
            row.Margin = new(0, _rowGap, 0, 0);
        }

        SessionCard.Padding = compact ? new(18, 10, 18, 10) : new(18, 14, 18, 14);
        CpuHardwareCard.Padding = GpuHardwareCard.Padding = compact
            ? new(16, 8, 16, 8) : new(16, NormalRowGap, 16, NormalRowGap);
        SystemStatusCard.Padding = compact ? new(18, 8, 18, 8) : new(18, NormalRowGap, 18, NormalRowGap);
        foreach (Border leader in new[] { CpuLeaders, CpuAverageLeaders, MemoryLeaders, ThreadLeaders })
        {
            leader.Padding = compact ? new(14, 8, 14, 8) : new(14, 10, 14, 10);
        }
        CoreCard.Padding = compact ? new(20, 8, 20, 8) : new(20, NormalRowGap, 20, NormalRowGap);
        // Clearing both caches makes the next Reflow rebuild all grids, so gap rows pick up the
        // new _rowGap.
        _layoutMode = null;
        _leaderColumns = 0;
        // Before loading, the Loaded handler performs the first Reflow instead.
        if (IsLoaded)
        {
            Reflow();
        }
    }

    private void OnCloseBoostDetails(object sender, RoutedEventArgs e) => CloseBoostDetails();

    private void Reflow()
    {
        // The system scrollbar width is always subtracted. For example, with a width of 1200,
        // margins of 24 and 24, and a scrollbar width of 17, available is 1135, which gives Wide.
        var available = Math.Max(0,
            OverviewScroll.ActualWidth - Dashboard.Margin.Left - Dashboard.Margin.Right
            - SystemParameters.VerticalScrollBarWidth);
        var mode = available >= 1120 ? OverviewLayoutMode.Wide
            : available >= 850 ? OverviewLayoutMode.Medium : OverviewLayoutMode.Compact;
        // Moving cards and rebuilding definitions happens only when the tier differs from the
        // cached one.
        if (_layoutMode != mode)
        {
            _layoutMode = mode;
            var wide = mode == OverviewLayoutMode.Wide;
            var compact = mode == OverviewLayoutMode.Compact;
            Dashboard.MaxWidth = compact ? 720 : 1480;
            PlaceLiveRail(wide);
            var displaysParent = wide ? (Panel)Dashboard : LiveRail;
            if (!ReferenceEquals(DisplaysHardwareCard.Parent, displaysParent))
            {
                ((Panel)DisplaysHardwareCard.Parent).Children.Remove(DisplaysHardwareCard);
                displaysParent.Children.Add(DisplaysHardwareCard);
            }

            // 宽档：Live Rail 单列两行，显示器卡移到主网格第二行；
            // 中档：Live Rail 两列，显示器卡横跨下一行；窄档：单列堆叠 智能路由 → 内存 → 显示器。
            if (wide)
            {
                Configure(LiveRail, new double[] { 1 }, 2);
                Place(SmartRouteCard, 0, 0);
                Place(MemoryColumn, 1, 0);
                // Raw indices are used instead of Place because Dashboard columns come from
                // PlaceLiveRail, where column 2 is the rail column; the top margin takes the place
                // of a gap row.
                Grid.SetRow(DisplaysHardwareCard, 1);
                Grid.SetColumn(DisplaysHardwareCard, 2);
                Grid.SetColumnSpan(DisplaysHardwareCard, 1);
                DisplaysHardwareCard.Margin = new Thickness(0, _rowGap, 0, 0);
            }
            else if (mode == OverviewLayoutMode.Medium)
            {
                Configure(LiveRail, new double[] { 1, 1 }, 2);
                Place(SmartRouteCard, 0, 0);
                Place(MemoryColumn, 0, 1);
                // A span of 2 becomes 3 tracks in Place, covering both card columns and the gap
                // between them.
                Place(DisplaysHardwareCard, 1, 0, 2);
            }
            else
            {
                Configure(LiveRail, new double[] { 1 }, 3); // Compact：智能路由 → 内存 → 显示器 一列堆叠
                Place(SmartRouteCard, 0, 0);
                Place(MemoryColumn, 1, 0);
                Place(DisplaysHardwareCard, 2, 0);
            }

            // 窄档取消 CPU/GPU 卡片的最小高度，其余档保持 160px。
            foreach (var hardwareCard in new[] { CpuHardwareCard, GpuHardwareCard })
            {
                hardwareCard.MinHeight = compact ? 0 : HardwareRowMinHeight;
            }

            if (compact) // Compact：单列堆叠 CPU/GPU/System
            {
                Configure(HardwareGrid, new double[] { 1 }, 3);
                Place(CpuHardwareCard, 0, 0);
                Place(GpuHardwareCard, 1, 0);
                Place(SystemColumn, 2, 0);
            }
            else
            {
                // Medium / Wide：CPU、GPU、系统三栏并排。
                Configure(HardwareGrid, new double[] { 1, 1, 1 }, 1);
                Place(CpuHardwareCard, 0, 0);
                Place(GpuHardwareCard, 0, 1);
                Place(SystemColumn, 0, 2);
            }

            // 加速面板：Wide / Medium 一行两栏（左栏按内容、右栏填满），
            // Compact 单栏两行，会话明细移到第二行。
            BoostPanel.ColumnDefinitions.Clear();
            BoostPanel.RowDefinitions.Clear();
            BoostPanel.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = compact ? new GridLength(1, GridUnitType.Star) : GridLength.Auto,
            });
            if (!compact)
            {
                BoostPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            BoostPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            if (compact)
            {
                BoostPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            Grid.SetRow(SessionDetails, compact ? 1 : 0);
            Grid.SetColumn(SessionDetails, compact ? 0 : 1);
            SessionDetails.Margin = compact ? new(0, _rowGap, 0, 0) : new(24, 0, 0, 0);
        }

        // 排行：宽、中档四栏；窄档宽度够时双列，否则单列。
        var leaderColumns = mode != OverviewLayoutMode.Compact ? 4
            : available >= 560 ? 2 : 1;
        if (_leaderColumns != leaderColumns)
        {
            _leaderColumns = leaderColumns;
            Configure(LeadersGrid, Enumerable.Repeat(1d, leaderColumns).ToArray(), 4 / leaderColumns);
            var leaders = new FrameworkElement[] { CpuLeaders, CpuAverageLeaders, MemoryLeaders, ThreadLeaders };
            for (var i = 0; i < leaders.Length; i++)
            {
                // With 2 columns, index 3 lands in row 1, column 1.
                Place(leaders[i], i / leaderColumns, i % leaderColumns);
            }
        }

        // 系统状态读数：窄档且宽度不小于 600 时两列，其余一列。
        var readingColumns = mode != OverviewLayoutMode.Compact || available < 600 ? 1 : 2;
        if (SystemReadings.Columns != readingColumns)
        {
            SystemReadings.Columns = readingColumns;
            for (var i = 0; i < SystemReadings.Children.Count; i++)
            {
                ((FrameworkElement)SystemReadings.Children[i]).Margin = new Thickness(
                    0, 0, i % readingColumns == readingColumns - 1 ? 0 : Gap,
                    i / readingColumns == (SystemReadings.Children.Count - 1) / readingColumns ? 0 : 14);
            }
        }

        // Runs on every reflow because any width change can move the memory card into or out of
        // view.
        UpdateMemoryViewport();
    }

    private void PlaceLiveRail(bool beside)
    {
        // The rail sits beside the main column in the Dashboard in the Wide tier, and otherwise
        // stacks inside MainColumn.
        var desiredParent = (Panel)(beside ? Dashboard : MainColumn);
        if (!ReferenceEquals(LiveRail.Parent, desiredParent))
        {
            ((Panel)LiveRail.Parent).Children.Remove(LiveRail);
            if (beside)
            {
                desiredParent.Children.Add(LiveRail);
            }
            else
            {
                // Inserting right after SessionCard keeps the rail directly below the session card
                // in the stack.
                desiredParent.Children.Insert(desiredParent.Children.IndexOf(SessionCard) + 1, LiveRail);
            }
        }

        // The Dashboard columns are rebuilt on every call: one star column, plus a Gap column and
        // a 370-pixel column when the rail sits beside it.
        Dashboard.ColumnDefinitions.Clear();
        Dashboard.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        if (beside)
        {
            Dashboard.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Gap) });
            Dashboard.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(LiveRailWidth) });
        }

        Grid.SetColumn(LiveRail, beside ? 2 : 0);
        LiveRail.Margin = new Thickness(0, beside ? 0 : _rowGap, 0, 0);
    }

    private void OnSessionDetailsSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Height-only changes cannot cross either width threshold, so they are ignored.
        if (!e.WidthChanged)
        {
            return;
        }

        // For example, at a width of 600 the chips sit in row 0, column 1, aligned right, and the
        // stats use 4 columns. At 400 the chips drop to row 1 with the stats still at 4 columns.
        // At 300 the stats use 2 columns.
        var inline = e.NewSize.Width >= SessionChipsInlineWidth;
        Grid.SetColumn(SessionChips, inline ? 1 : 0);
        Grid.SetRow(SessionChips, inline ? 0 : 1);
        SessionChips.HorizontalAlignment = inline ? HorizontalAlignment.Right : HorizontalAlignment.Left;
        SessionChips.Margin = inline ? new(NormalRowGap, 0, 0, 0) : new(0, 10, 0, 0);
        var statsColumns = e.NewSize.Width >= SessionStatsFourColumnWidth ? 4 : 2;
        if (SessionStats.Columns != statsColumns)
        {
            SessionStats.Columns = statsColumns;
        }
    }

    /// <summary>
    /// 槽位总是 2N-1 列，间距列定宽 Gap、卡片列按比例分剩余宽度——
    /// 间距与相邻卡片彼此独立，任意列数下都不会从卡片里偷宽度。
    /// </summary>
    private void Configure(Grid grid, double[] columns, int rows)
    {
        // For example, columns {1,1,1} give star, 16, star, 16, star; 3 rows give Auto, _rowGap,
        // Auto, _rowGap, Auto.
        grid.ColumnDefinitions.Clear();
        grid.RowDefinitions.Clear();
        for (var i = 0; i < columns.Length; i++)
        {
            if (i > 0)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Gap) });
            }

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(columns[i], GridUnitType.Star) });
        }

        for (var i = 0; i < rows; i++)
        {
            if (i > 0)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(_rowGap) });
            }

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
    }

    private static void Place(FrameworkElement card, int row, int column, int columnSpan = 1)
    {
        // Logical indices are doubled to skip the gap tracks that Configure inserts, so a span of
        // n covers 2n-1 tracks.
        Grid.SetRow(card, row * 2);
        Grid.SetColumn(card, column * 2);
        Grid.SetColumnSpan(card, columnSpan * 2 - 1);
        // Resetting the margin clears leftovers from another tier, such as the top margin the Wide
        // tier gives DisplaysHardwareCard.
        card.Margin = new Thickness(0);
    }

    private void UpdateMemoryViewport()
    {
        // A card that is unloaded or hidden is reported as off-screen without measuring it, so the
        // transform below runs only on a displayed card.
        if (!IsLoaded || !IsVisible || !MemoryCard.IsVisible)
        {
            MemoryCard.SetViewportVisible(false);
            return;
        }

        // The card's rectangle is mapped into scroll viewer coordinates so it can be compared with
        // the visible area starting at 0,0.
        var cardBounds = MemoryCard.TransformToAncestor(OverviewScroll)
            .TransformBounds(new Rect(MemoryCard.RenderSize));
        var viewport = new Rect(0, 0, OverviewScroll.ViewportWidth, OverviewScroll.ViewportHeight);
        var visible = Rect.Intersect(cardBounds, viewport);
        // An intersection that is empty or has zero width or height, for example a card that only
        // touches the viewport edge, counts as not visible.
        MemoryCard.SetViewportVisible(!visible.IsEmpty && visible.Width > 0 && visible.Height > 0);
    }
}
