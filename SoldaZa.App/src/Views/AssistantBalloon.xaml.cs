using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Assistant;

namespace SoldaZa.App.Views;

public partial class AssistantBalloon : UserControl
{
    // An open panel never covers more than this, nor less than a comfortable minimum.
    private const double PanelMaxHeight = 680;
    private const double PanelMinHeight = 220;
    private const double PanelGap = 12;
    private const double ClosedOpacity = 0.5;

    private static readonly Duration Motion = new(TimeSpan.FromMilliseconds(140));
    private static readonly Duration IconFade = new(TimeSpan.FromMilliseconds(120));

    /// <summary>
    /// One list per UI thread, so the class-wide resize handler only reaches balloons whose
    /// dispatcher raised the event; a balloon on another thread's window never sees foreign
    /// elements.
    /// </summary>
    [ThreadStatic] private static List<AssistantBalloon>? _live;

    private AssistantBalloonViewModel? _balloon;
    private UIElement? _pageRoot;
    private bool _resized;
    private bool _placementQueued;
    private bool _placementAfterDrag;

    // Gesture state: the pointer position at press, in `this`'s own coordinates, and whether
    // the threshold has been crossed. Captured on the button until released.
    private Point? _pressAt;
    private Point _pressIcon;
    private bool _dragging;

    private AssistantBalloonPlacement.Slot _slot = new(AssistantBalloonPlacement.Right, AssistantBalloonPlacement.Bottom);

    private AssistantIconLayout.Anchored _icon = new(
        HorizontalAlignment.Right,
        AssistantBalloonPlacement.Right,
        VerticalAlignment.Bottom,
        AssistantBalloonPlacement.Bottom);

    static AssistantBalloon()
    {
        // Registered with handledEventsToo true, so a SizeChanged some element marked handled
        // still reaches the balloons; this runs for every FrameworkElement in the process, hence
        // the early exits in the handler.
        EventManager.RegisterClassHandler(typeof(FrameworkElement),
            FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(OnAnyElementResized), true);
    }

    public AssistantBalloon()
    {
        InitializeComponent();
        Root.DataContextChanged += (_, _) => Attach(Root.DataContext as AssistantBalloonViewModel);
        SizeChanged += (_, _) =>
        {
            _resized = true;
            ApplyIconLayout();
            RequestPlacement();
        };
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;

        PanelLock.Dismissed += (_, _) => _balloon?.CloseCommand.Execute(null);

        // The button owns the whole gesture: PreviewMouseLeftButtonDown fires before the button
        // sees it, so a press that becomes a drag never reaches Click.
        BalloonButton.PreviewMouseLeftButtonDown += OnIconPressed;
        BalloonButton.PreviewMouseMove += OnIconMoved;
        BalloonButton.PreviewMouseLeftButtonUp += OnIconReleased;
        BalloonButton.LostMouseCapture += OnIconCaptureLost;
        BalloonButton.PreviewKeyDown += OnIconPreviewKeyDown;

        // The icon sits above the page. At rest it is faded; hovered, focused, dragged or
        // opened, it is shown in full.
        BalloonButton.MouseEnter += (_, _) => UpdateIconOpacity();
        BalloonButton.MouseLeave += (_, _) => UpdateIconOpacity();
        BalloonButton.IsKeyboardFocusedChanged += (_, _) => UpdateIconOpacity();
    }

    /// <summary>The chat view inside the panel.</summary>
    public AssistantChatView PanelChatView => PanelChat;

    /// <summary>Whether a press has become a drag. Test seam.</summary>
    internal bool IsDraggingIcon => _dragging;

    /// <summary>How many times the slot has been recomputed. Test seam.</summary>
    internal int PlacementSearches { get; private set; }

    private double IconSize => BalloonButton.Width;
    private Size Area => new(ActualWidth, ActualHeight);

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // The window's content is the page the placement search and block test measure against;
        // null when the control is not yet in a window, which disables block-driven placement.
        _pageRoot = (Window.GetWindow(this)?.Content) as UIElement;
        _live ??= [];
        // Loaded can fire again after an Unloaded/Loaded cycle, so the check keeps the list free
        // of duplicates and a balloon from being notified twice per resize.
        if (!_live.Contains(this)) _live.Add(this);
        ApplyIconLayout();
        RequestPlacement();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _live?.Remove(this);
        _pageRoot = null;
        // Unloading mid-drag cancels rather than commits, so a control leaving the tree never
        // stores a position measured against a size it is losing.
        if (_dragging) EndDrag(commit: false);
    }

    // One class handler for every element, handled events included: a height change of a
    // layout block is offered to each live balloon.
    private static void OnAnyElementResized(object sender, SizeChangedEventArgs e)
    {
        var hosts = _live;
        // Cheap exit first: with no live balloon on this thread nothing below is worth the type
        // test.
        if (hosts is not { Count: > 0 }) return;
        if (e.HeightChanged && sender is FrameworkElement element && IsLayoutBlock(element))
            foreach (var host in hosts)
                host.OnPageBlockResized(element, e.PreviousSize, e.NewSize);
    }

    // Panels and decorators count as layout blocks; an empty Border only when it draws a frame.
    private static bool IsLayoutBlock(FrameworkElement element) => element switch
    {
        System.Windows.Controls.Panel => true,
        Border border => border.Child is not null || border.BorderThickness != default,
        Decorator => true,
        _ => false,
    };

    // Only a closed icon on its default slot reacts, and only to a block that lies on the page,
    // outside this control and outside any virtualizing panel above it. A placement is requested
    // when the block's old or new bounds reach the strip the icon stands in.
    private void OnPageBlockResized(FrameworkElement element, Size previous, Size next)
    {
        // One queued placement already covers any number of block resizes before it runs, so the
        // ancestor walk is skipped while one is pending.
        if (_placementQueued || _pageRoot is not { } page || !IsLoaded) return;
        // A remembered position or an open panel ignores the page, so only a closed, available,
        // default-slot icon is worth moving.
        if (_balloon is not { IsAvailable: true, IsOpen: false, IconPosition: null }) return;

        var contains = false;
        for (DependencyObject? a = element; a is not null; a = VisualTreeHelper.GetParent(a))
        {
            // A resize inside this control is its own layout, not page content; one under a
            // virtualizing panel comes and goes with scrolling, and reacting would re-place the
            // icon on every scroll step. The element itself may be a virtualizing panel and still
            // counts.
            if (ReferenceEquals(a, this) ||
                (a is VirtualizingPanel && !ReferenceEquals(a, element))) return;
            if (ReferenceEquals(a, page)) { contains = true; break; }
        }
        // A block not under the page root, or a control with no size yet, gives nothing to compare
        // against.
        if (!contains || ActualWidth <= 0 || ActualHeight <= 0) return;

        var topLeft = element.TransformToAncestor(page).Transform(default);
        // The union of old and new bounds catches a block that grew into the strip as well as one
        // that shrank out of it and freed the spot.
        var changed = Rect.Union(new Rect(topLeft, previous), new Rect(topLeft, next));
        if (changed.IntersectsWith(AssistantBalloonPlacement.Strip(
                TransformToAncestor(page).TransformBounds(new Rect(RenderSize)), IconSize)))
            RequestPlacement();
    }

    private void Attach(AssistantBalloonViewModel? balloon)
    {
        if (_balloon is not null) _balloon.PropertyChanged -= OnBalloonChanged;
        _balloon = balloon;
        if (balloon is null) return;

        balloon.PropertyChanged += OnBalloonChanged;
        Show(balloon.IsOpen, animate: false);
        ApplyIconLayout();
        UpdateIconOpacity();
        RequestPlacement();
    }

    private void OnBalloonChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_balloon is not { } balloon) return;
        switch (e.PropertyName)
        {
            case nameof(AssistantBalloonViewModel.IsOpen):
                // Animations are skipped when the system turns client-area animation off or the
                // control is not shown, since an unseen fade would only delay the collapse.
                var animate = SystemParameters.ClientAreaAnimation && IsVisible;
                Show(balloon.IsOpen, animate);
                // Opening cancels the fade-to-rest on the glyph; closing brings it back.
                UpdateIconOpacity();
                if (!balloon.IsOpen) RequestPlacement();   // a closed balloon charges no panel
                break;
            case nameof(AssistantBalloonViewModel.CurrentSection):
                RequestPlacement();
                break;
            case nameof(AssistantBalloonViewModel.IconPosition):
                _resized = true;
                ApplyIconLayout();
                RequestPlacement();   // the panel quadrant and a below-open band follow the icon
                break;
            case nameof(AssistantBalloonViewModel.IsAvailable):
                RequestPlacement();
                break;
        }
    }

    // ------------------------------------------------------------------
    // Placement
    // ------------------------------------------------------------------

    // Placement needs the page in its settled final layout. Running after the dispatcher's
    // Background queue has drained is exactly that: every Loaded handler has fired, so anything
    // laid out then has already reported its size.
    private void RequestPlacement()
    {
        if (_placementQueued) return;
        _placementQueued = true;
        // ContextIdle runs after Background work and layout, so one search sees the settled page;
        // the flag is cleared before Place so a request made during it queues again.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            _placementQueued = false;
            Place();
        }), System.Windows.Threading.DispatcherPriority.ContextIdle);
    }

    private void Place()
    {
        // The icon is in hand: its pointer, not the page's band, is where it belongs. The search
        // does not run — it would write a slot the next Move overwrites — and whatever settled the
        // page meanwhile is remembered until the release, which repositions and replays it.
        if (_dragging)
        {
            _placementAfterDrag = true;
            return;
        }

        // The resized flag is consumed even on early exit, so a size change is not replayed into a
        // later, unrelated placement.
        var resized = _resized;
        _resized = false;
        if (!IsLoaded || _balloon is not { IsAvailable: true } balloon ||
            ActualWidth <= 0 || ActualHeight <= 0) return;

        // A remembered position never consults the page (see AssistantIconLayout's
        // determinism constraint), and an open default keeps its slot until the area resizes.
        if (balloon.IconPosition is not null || balloon.IsOpen && !resized ||
            Window.GetWindow(this)?.Content is not Visual pageVisual)
        {
            ApplyIconLayout();
            return;
        }

        // The search works in page coordinates, so the control's own bounds are mapped into the
        // page before looking for a free slot.
        var area = TransformToAncestor(pageVisual).TransformBounds(new Rect(RenderSize));
        _slot = AssistantBalloonPlacement.Find(pageVisual, this, area, IconSize);
        PlacementSearches++;
        ApplyIconLayout();
    }

    // ------------------------------------------------------------------
    // Icon position, animation, and the panel beside itself
    // ------------------------------------------------------------------

    // The one place the icon's anchor turns into Margin: a remembered position once the control
    // has a size, the default slot otherwise — and, while the icon is in hand, the anchor the
    // pointer set.
    private void ApplyIconLayout()
    {
        // During a drag the anchor set by the pointer is kept; recomputing it from the stored
        // position would snap the icon back each move.
        if (!_dragging)
            _icon = _balloon?.IconPosition is { } position && ActualWidth > 0 && ActualHeight > 0
                ? AssistantIconLayout.Resolve(position, Area, IconSize)
                : new(HorizontalAlignment.Right, _slot.Right, VerticalAlignment.Bottom, _slot.Bottom);

        BalloonButton.HorizontalAlignment = _icon.Horizontal;
        BalloonButton.VerticalAlignment = _icon.Vertical;
        BalloonButton.Margin = _icon.Margin;
        FitPanel();
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);
        // A DPI change alters how the stored position maps to pixels, so the anchor is resolved
        // again.
        ApplyIconLayout();
    }

    // ------------------------------------------------------------------
    // Drag: press, move, release
    // ------------------------------------------------------------------

    private void OnIconPressed(object sender, MouseButtonEventArgs e) =>
        PressIcon(e.GetPosition(this));

    private void OnIconMoved(object sender, MouseEventArgs e)
    {
        // A move with the button already up means the release was lost, so the press is forgotten
        // and no drag can start from stale state.
        if (e.LeftButton != MouseButtonState.Pressed) { _pressAt = null; return; }
        e.Handled = DragIcon(e.GetPosition(this));
    }

    private void OnIconReleased(object sender, MouseButtonEventArgs e) =>
        e.Handled = ReleaseIcon();

    /// <summary>Press: note where the pressure started and where the icon sits. Test seam.</summary>
    internal void PressIcon(Point at)
    {
        if (_balloon is null || ActualWidth <= 0 || ActualHeight <= 0) return;
        _pressAt = at;
        // The icon's top-left at press is the base the pointer delta is added to, whatever anchor
        // the icon had.
        _pressIcon = _icon.TopLeft(Area, IconSize);
    }

    /// <summary>
    /// Move with the button held. Moves the icon once the threshold is crossed and reports
    /// whether the event is the icon's — the press that crossed it, and everything after.
    /// </summary>
    internal bool DragIcon(Point at)
    {
        if (_pressAt is not { } origin) return false;
        var delta = at - origin;
        if (!_dragging)
        {
            if (!AssistantIconLayout.IsDrag(delta,
                    SystemParameters.MinimumHorizontalDragDistance,
                    SystemParameters.MinimumVerticalDragDistance)) return false;
            _dragging = true;
            // Capture keeps moves and the release arriving once the pointer leaves the 44-pixel
            // button.
            if (!BalloonButton.IsMouseCaptured) BalloonButton.CaptureMouse();
            BalloonButton.Cursor = Cursors.SizeAll;
            UpdateIconOpacity();
        }

        // The icon follows the pointer once the drag has begun: the slot it was standing on
        // is already the last saved position, so the first move is exactly right too.
        var topLeft = AssistantIconLayout.Clamp(_pressIcon + delta, Area, IconSize);
        // While dragging, the icon is anchored top-left so the margin is the clamped pointer
        // offset itself, e.g. top-left (300, 200) gives Margin 300,200.
        _icon = new(HorizontalAlignment.Left, topLeft.X, VerticalAlignment.Top, topLeft.Y);
        ApplyIconLayout();
        return true;
    }

    /// <summary>
    /// Button-up: commit a drag — clamped, unscaled, stored once — or report that the release
    /// was a plain click, the event the button was waiting for. Test seam.
    /// </summary>
    internal bool ReleaseIcon()
    {
        _pressAt = null;
        if (!_dragging) return false;
        EndDrag(commit: true);
        return true;
    }

    private void OnIconCaptureLost(object sender, MouseEventArgs e)
    {
        // The window took the mouse away: the drag ends, the position stays where the icon
        // is left — the gesture was ours regardless of who held the capture.
        _pressAt = null;
        if (_dragging) EndDrag(commit: true);
    }

    private void OnIconPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Escape while dragging cancels the drag: the icon goes back to where it stood.
        if (e.Key == Key.Escape && _dragging)
        {
            _pressAt = null;
            EndDrag(commit: false);
            e.Handled = true;
        }
    }

    // Commits or cancels exactly once: the drag flag is cleared before the capture is released,
    // so the capture-lost handler cannot re-enter here.
    private void EndDrag(bool commit)
    {
        // Cleared before releasing capture, since ReleaseMouseCapture raises LostMouseCapture
        // synchronously and that handler checks this flag.
        _dragging = false;
        BalloonButton.ClearValue(CursorProperty);
        if (BalloonButton.IsMouseCaptured) BalloonButton.ReleaseMouseCapture();

        // With no size the stored fraction would divide by zero area, so nothing is written.
        if (commit && _balloon is { } balloon && ActualWidth > 0 && ActualHeight > 0)
            balloon.MoveIcon(AssistantIconLayout.Store(
                _icon.TopLeft(Area, IconSize), Area, IconSize));

        ApplyIconLayout();
        UpdateIconOpacity();

        // A placement that arrived mid-drag was held back; it runs now.
        if (_placementAfterDrag)
        {
            _placementAfterDrag = false;
            RequestPlacement();
        }
    }

    private void UpdateIconOpacity()
    {
        var keyboard = BalloonButton.IsKeyboardFocused &&
            InputManager.Current.MostRecentInputDevice is KeyboardDevice;
        double target = _balloon?.IsOpen == true || _dragging || BalloonButton.IsMouseOver || keyboard
            ? 1.0
            : ClosedOpacity;

        if (SystemParameters.ClientAreaAnimation && IsVisible)
        {
            BalloonButton.BeginAnimation(
                OpacityProperty, new DoubleAnimation(target, IconFade));
        }
        else
        {
            BalloonButton.BeginAnimation(OpacityProperty, null);
            BalloonButton.Opacity = target;
        }
    }

    private void Show(bool open, bool animate)
    {
        // Read before collapsing, since focus inside a hidden panel is lost and cannot be tested
        // afterwards.
        var hadFocus = Panel.IsKeyboardFocusWithin;
        // Stopping earlier animations first lets a reopen during the close fade start from a clean
        // state instead of fading out again.
        Panel.BeginAnimation(OpacityProperty, null);
        PanelScale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
        PanelScale.BeginAnimation(ScaleTransform.ScaleYProperty, null);

        if (open)
        {
            FitPanel();
            Panel.Visibility = Visibility.Visible;
            if (animate)
            {
                Panel.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, Motion));
                var scale = new DoubleAnimation(0.94, 1, Motion)
                {
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut },
                };
                PanelScale.BeginAnimation(ScaleTransform.ScaleXProperty, scale);
                PanelScale.BeginAnimation(ScaleTransform.ScaleYProperty, scale);
            }

            // Input priority defers focus until the panel is visible and laid out; the lock
            // overlay takes focus first when it is shown, the chat input otherwise.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (PanelLock.FocusPrimary())
                {
                    return;
                }

                PanelChat.InputBox.Focus();
            }), System.Windows.Threading.DispatcherPriority.Input);
            return;
        }

        if (hadFocus) BalloonButton.Focus();   // keyboard focus must not die with the panel

        if (!animate)
        {
            Panel.Visibility = Visibility.Collapsed;
            return;
        }

        var fade = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(100)));
        fade.Completed += (_, _) =>
        {
            // The panel may have been reopened during the 100 ms fade; then it must stay visible.
            if (_balloon?.IsOpen != true)
            {
                // The held fade value of 0 is removed so the next open does not start invisible.
                Panel.BeginAnimation(OpacityProperty, null);
                Panel.Visibility = Visibility.Collapsed;
            }
        };
        Panel.BeginAnimation(OpacityProperty, fade);
    }

    // The panel sits beside the icon on the roomy side, above or below it as the room allows.
    // The quadrant comes from the icon, so a drag moves the panel too.
    private void FitPanel()
    {
        if (ActualHeight <= 0 || ActualWidth <= 0) return;
        var slot = AssistantIconLayout.Panel(
            new Rect(_icon.TopLeft(Area, IconSize), new Size(IconSize, IconSize)), Area,
            ActualWidth >= 1600 ? 440 : 400,
            PanelMinHeight, PanelMaxHeight, PanelGap);
        Panel.HorizontalAlignment =
            slot.AlignRight ? HorizontalAlignment.Right : HorizontalAlignment.Left;
        Panel.VerticalAlignment =
            slot.Above ? VerticalAlignment.Bottom : VerticalAlignment.Top;
        Panel.Margin = slot.Margin;
        Panel.Width = slot.Width;
        Panel.Height = slot.Height;
        // The scale grows out of the corner facing the icon, so the open animation appears to come
        // from it.
        Panel.RenderTransformOrigin = slot.Origin;
    }

    private void OnPanelPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape && _balloon?.IsOpen == true)
        {
            _balloon.CloseCommand.Execute(null);
            e.Handled = true;
        }
    }
}
