/*
 * Shows one alert card in a window that is given styles to keep it from taking focus and from
 * appearing on the taskbar. The window closes itself after a set duration unless the pointer is
 * over it. StartTimer arms the countdown, hovering stops it, and leaving rearms it. Each StopTimer
 * call bumps a generation counter, so a callback from an older timer finds a mismatch and does
 * nothing. Complete and CloseSilently both set _completed, so only the first call to either takes
 * effect and _closed runs at most once.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Threading;
using System.Windows.Threading;
using SoldaZa.Presentation.LocalAlerts;

namespace SoldaZa.App.LocalAlerts;

public partial class DesktopAlertWindow : Window
{
    private const int GwlExStyle = -20;
    private const long WsExNoActivate = 0x0800_0000L;
    private const long WsExToolWindow = 0x0000_0080L;
    private const long WsExAppWindow = 0x0004_0000L;

    private readonly Action<LocalAlertOutcome> _closed;
    private readonly TimeSpan _duration;
    private readonly TimeProvider _time;
    private ITimer? _timer;
    /// <summary>
    /// Incremented by every StopTimer; each armed timer captures the value current when it was
    /// created.
    /// </summary>
    private int _generation;
    private bool _hovered;
    private bool _completed;

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
    private static extern long GetWindowLongPtr(nint hwnd, int index);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
    private static extern long SetWindowLongPtr(nint hwnd, int index, long value);

    /// <summary>
    /// time defaults to the system clock; passing another TimeProvider drives the countdown from a
    /// different clock.
    /// </summary>
    public DesktopAlertWindow(
        LocalAlertCard card,
        TimeSpan duration,
        Action<LocalAlertOutcome> closed,
        TimeProvider? time = null)
    {
        InitializeComponent();
        _closed = closed;
        Alert = card;
        AppNameText.Text = card.AppName;
        TitleText.Text = card.Title;
        BodyText.Text = card.Body;
        PrimaryButton.Content = card.PrimaryLabel;
        TagText.Text = card.Tag;
        // An empty Tag, DontAskLabel or RemindTomorrowLabel collapses its badge or button.
        TagBadge.Visibility = card.Tag.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        DontAskButton.Content = card.DontAskLabel;
        DontAskButton.Visibility = card.DontAskLabel.Length > 0
            ? Visibility.Visible : Visibility.Collapsed;
        RemindButton.Content = card.RemindTomorrowLabel;
        RemindButton.Visibility = card.RemindTomorrowLabel.Length > 0
            ? Visibility.Visible : Visibility.Collapsed;
        System.Windows.Automation.AutomationProperties.SetName(CloseButton, card.CloseLabel);
        CloseButton.ToolTip = card.CloseLabel;
        System.Windows.Automation.AutomationProperties.SetName(this, card.Title);
        _duration = duration;
        _time = time ?? TimeProvider.System;

        // Hovering pauses the countdown; leaving rearms it with the full duration rather than the
        // time that was left.
        MouseEnter += (_, _) => { _hovered = true; StopTimer(); };
        MouseLeave += (_, _) => { _hovered = false; ArmTimer(); };
        // The window handle exists only from SourceInitialized, so the style change has to wait
        // for this event.
        SourceInitialized += (_, _) => ApplyNoActivateStyle();
        Closed += (_, _) => StopTimer();
    }

    public LocalAlertCard Alert { get; }

    internal void Complete(LocalAlertOutcome outcome)
    {
        if (_completed)
        {
            return;
        }

        _completed = true;
        StopTimer();
        Close();
        _closed(outcome);
    }

    /// <summary>
    /// Closes without reporting an outcome; because _completed is now set, a later Complete call
    /// returns early and _closed is never called.
    /// </summary>
    internal void CloseSilently()
    {
        if (_completed)
        {
            return;
        }

        _completed = true;
        StopTimer();
        Close();
    }

    /// <summary>
    /// Skips arming while the pointer is over the window, since MouseLeave arms the timer later.
    /// The live-region event on the title lets screen readers announce the alert.
    /// </summary>
    internal void StartTimer()
    {
        if (!_hovered)
        {
            ArmTimer();
        }

        UIElementAutomationPeer.CreatePeerForElement(TitleText)?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
    }

    internal bool IsNoActivate =>
        (GetWindowLongPtr(new WindowInteropHelper(this).Handle, GwlExStyle) &
         WsExNoActivate) != 0;

    internal bool IsToolWindow =>
        (GetWindowLongPtr(new WindowInteropHelper(this).Handle, GwlExStyle) &
         WsExToolWindow) != 0;

    private void ArmTimer()
    {
        StopTimer();
        if (_completed)
        {
            return;
        }

        var generation = _generation;
        // The timer fires once, after _duration, because its period is infinite. Example: if it is
        // armed at generation 3 and a hover then raises _generation to 4, the later callback still
        // carries 3 and is discarded.
        _timer = _time.CreateTimer(_ => OnElapsed(generation), null, _duration, Timeout.InfiniteTimeSpan);
    }

    private void StopTimer()
    {
        _generation++;
        _timer?.Dispose();
        _timer = null;
    }

    private void OnElapsed(int generation)
    {
        // The timer may fire off the UI thread, so window state is touched only after marshalling
        // to the dispatcher.
        if (Dispatcher.CheckAccess())
        {
            OnTimedOut(generation);
        }
        else
        {
            Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new Action(() => OnTimedOut(generation)));
        }
    }

    private void OnTimedOut(int generation)
    {
        // Checked again on the UI thread because a hover, a stop or completion can happen between
        // the timer firing and this call running.
        if (_completed || _hovered || generation != _generation)
        {
            return;
        }

        Complete(LocalAlertOutcome.TimedOut);
    }

    private void ApplyNoActivateStyle()
    {
        var handle = new WindowInteropHelper(this).Handle;
        var style = GetWindowLongPtr(handle, GwlExStyle);
        // Adds the no-activate and tool-window flags and clears the app-window flag.
        SetWindowLongPtr(
            handle,
            GwlExStyle,
            (style | WsExNoActivate | WsExToolWindow) & ~WsExAppWindow);
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) =>
        Complete(LocalAlertOutcome.Dismissed);

    private void OnPrimaryClick(object sender, RoutedEventArgs e) =>
        Complete(LocalAlertOutcome.Primary);

    private void OnDontAskClick(object sender, RoutedEventArgs e) =>
        Complete(LocalAlertOutcome.DontAskDisplay);

    private void OnRemindClick(object sender, RoutedEventArgs e) =>
        Complete(LocalAlertOutcome.RemindTomorrow);
}
