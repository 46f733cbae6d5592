using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using SoldaZa.Presentation.Widget;

namespace SoldaZa.App.Widget;

/// <summary>
/// Places the widget window on the connected displays through <see cref="WidgetPlacementPolicy"/>
/// and reports the user's own moves: a drag or resize started raises
/// <see cref="UserPlacementStarted"/>, its end commits the new geometry. When the displays change,
/// the current geometry is clamped again so the widget never stays on a screen that is gone.
/// Work areas are in DIPs of their own monitor (pixels divided by that monitor's DPI scale).
/// </summary>
public sealed class WidgetPlacementService : IDisposable
{
    private const int WmEnterSizeMove = 0x0231;
    private const int WmExitSizeMove = 0x0232;
    private const int WmDisplayChange = 0x007E;
    private const int WmDpiChanged = 0x02E0;

    private readonly Window _window;
    private HwndSource? _source;
    private WidgetPlacement? _current;
    private bool _userMove;
    private bool _disposed;

    public WidgetPlacementService(Window window)
    {
        _window = window;
        if (new WindowInteropHelper(window).Handle is var handle && handle != 0)
            Attach(handle);
        else
            window.SourceInitialized += OnSourceInitialized;
    }

    public event EventHandler<WidgetPlacement>? PlacementCommitted;
    public event EventHandler? UserPlacementStarted;
    public event EventHandler? ErrorChanged;

    /// <summary>Why the last placement failed; null after a successful one.</summary>
    public Exception? LastError { get; private set; }

    /// <summary>
    /// Places the window at <paramref name="saved"/> clamped into its monitor's work area, or fresh
    /// in the primary work area's corner when null or its monitor is gone. Null when no display
    /// could be read or the window refused the geometry.
    /// </summary>
    public WidgetPlacement? Apply(WidgetPlacement? saved, double preferredHeight, double preferredWidth)
    {
        if (_disposed) return null;
        try
        {
            var screens = MonitorInterop.All().Select(m => new WidgetWorkArea(
                m.DeviceName,
                m.Work.Left / m.DpiScale,
                m.Work.Top / m.DpiScale,
                m.WorkWidthDip,
                m.WorkHeightDip,
                m.IsPrimary)).ToArray();
            var placement = WidgetPlacementPolicy.Clamp(saved, screens, preferredHeight, preferredWidth);
            if (placement is null)
            {
                SetError(new InvalidOperationException("No display work area is available."));
                return null;
            }
            _window.Left = placement.LeftDip;
            _window.Top = placement.TopDip;
            _window.Width = placement.WidthDip;
            _window.Height = placement.HeightDip;
            _current = placement;
            SetError(null);
            return placement;
        }
        catch (Exception error) when (error is Win32Exception or InvalidOperationException or ExternalException or ArgumentException)
        {
            SetError(error);
            return null;
        }
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _window.SourceInitialized -= OnSourceInitialized;
        _source?.RemoveHook(OnMessage);
        _source = null;
    }

    private void OnSourceInitialized(object? sender, EventArgs e)
    {
        _window.SourceInitialized -= OnSourceInitialized;
        Attach(new WindowInteropHelper(_window).Handle);
    }

    private void Attach(nint handle)
    {
        if (_disposed) return;
        _source = HwndSource.FromHwnd(handle);
        _source?.AddHook(OnMessage);
    }

    /// <summary>Observes only; default processing always goes on.</summary>
    private nint OnMessage(nint hwnd, int message, nint wParam, nint lParam, ref bool handled)
    {
        switch (message)
        {
            case WmEnterSizeMove:
                _userMove = true;
                UserPlacementStarted?.Invoke(this, EventArgs.Empty);
                break;
            case WmExitSizeMove when _userMove:
                _userMove = false;
                Commit();
                break;
            case WmDisplayChange:
            case WmDpiChanged:
                // Once the new layout is in place, the widget is clamped back onto a visible screen.
                _window.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
                {
                    if (!_disposed && _current is { } current)
                        Apply(current, current.HeightDip, current.WidthDip);
                }));
                break;
        }
        return 0;
    }

    private void Commit()
    {
        var handle = new WindowInteropHelper(_window).Handle;
        if (_disposed || !MonitorInterop.TryForWindow(handle, out var monitor)) return;
        var placement = WidgetPlacementPolicy.Normalize(new WidgetPlacement(
            monitor.DeviceName, _window.Left, _window.Top, _window.ActualWidth, _window.ActualHeight));
        if (placement is null) return;
        _current = placement;
        PlacementCommitted?.Invoke(this, placement);
    }

    private void SetError(Exception? error)
    {
        var changed = (LastError is null) != (error is null);
        LastError = error;
        if (changed) ErrorChanged?.Invoke(this, EventArgs.Empty);
    }
}
