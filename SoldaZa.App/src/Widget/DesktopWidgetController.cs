/*
 * Keeps a single desktop widget window in step with the widget settings and with session
 * availability. It creates the window and its placement service on demand, applies the font,
 * topmost and lock settings, and shows or hides the window. Settings changes, row and property
 * changes in the view model, and placement events all feed back through ApplySettings and
 * QueueAutoSize. QueueAutoSize re-measures the window on the dispatcher while auto sizing is on,
 * and committed placements are saved back to the settings. _exiting and _closing keep teardown
 * from recreating the window or disabling the setting, and DetachWindow removes every window and
 * placement handler this class adds. Visibility and error text are raised as events only when
 * their value changes.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Widget;

namespace SoldaZa.App.Widget;

public sealed class DesktopWidgetController {
    private readonly WidgetSettingsViewModel _settings;
    private readonly WidgetViewModel _viewModel;
    /// <summary>
    /// The window and the placement service are created together and cleared together in
    /// DetachWindow.
    /// </summary>
    private DesktopWidgetWindow? _window;
    private WidgetPlacementService? _placement;
    /// <summary>
    /// Set once by CloseForExit and never cleared, so every later ApplySettings call is ignored.
    /// </summary>
    private bool _exiting;
    /// <summary>
    /// True only while CloseWindow runs, so the Closed event raised by its own Close call does not
    /// turn the widget setting off.
    /// </summary>
    private bool _closing;
    private bool _visible;
    /// <summary>
    /// True when no placement was saved or after a reset, and cleared as soon as the user starts
    /// placing the window.
    /// </summary>
    private bool _autoSize;
    /// <summary>
    /// Keeps at most one measurement pending on the dispatcher at a time.
    /// </summary>
    private bool _autoSizeQueued;
    private bool _sessionAvailable = true;
    public string ErrorText { get; private set; } = string.Empty;

    public DesktopWidgetController(WidgetSettingsViewModel settings, WidgetViewModel viewModel, bool sessionAvailable = true)
    {
        _sessionAvailable = sessionAvailable;
        _settings = settings;
        _viewModel = viewModel;
        settings.SettingsChanged += SettingsChanged;
        settings.ResetPlacementRequested += ResetPlacementRequested;
        ((System.Collections.Specialized.INotifyCollectionChanged)viewModel.Rows).CollectionChanged += RowsChanged;
        viewModel.PropertyChanged += ContextChanged;
        ApplySettings(settings.Settings);
    }

    public event EventHandler? VisibleChanged;
    public event EventHandler? OpenMainRequested;
    public event EventHandler? ErrorChanged;
    public bool IsVisible => _visible;

    /// <summary>
    /// SetError(true) looks the message up again, so a language change replaces the shown text and
    /// raises ErrorChanged only if the text differs.
    /// </summary>
    public void RefreshLocalization() {
        if (ErrorText.Length > 0) {
            SetError(true);
        }
    }

    public void ApplySettings(WidgetSettings settings)
    {
        // Settings that arrive during exit or in the middle of CloseWindow are dropped so they
        // cannot recreate the window.
        if (_exiting || _closing) {
            return;
        }
        if (!settings.Enabled) {
            CloseWindow();
            return;
        }

        // A window is only created while the session is available. An existing window is hidden
        // rather than closed when the session goes away.
        if (_window is null && _sessionAvailable) {
            try {
                _window = new DesktopWidgetWindow { DataContext = _viewModel };
                _autoSize = settings.Placement is null;
                _window.Closed += WindowClosed;
                _window.StateChanged += WindowVisibilityChanged;
                _window.IsVisibleChanged += WindowIsVisibleChanged;
                _window.OpenMainRequested += WindowOpenMainRequested;
                _window.PositionLockChanged += WindowPositionLockChanged;
                _placement = new WidgetPlacementService(_window);
                _placement.PlacementCommitted += PlacementCommitted;
                _placement.UserPlacementStarted += UserPlacementStarted;
                _placement.ErrorChanged += PlacementErrorChanged;
                // A null result from Apply is treated as a failed placement, and the window is
                // closed again.
                if (_placement.Apply(settings.Placement, 420, WidgetLayoutPolicy.PreferredWidth(settings.Layout)) is null) {
                    SetError(true);
                    CloseWindow();
                    return;
                }
                // Apply can succeed while still recording LastError, in which case the window
                // stays open but the error text is shown.
                SetError(_placement.LastError is not null);
            }
            catch (Exception exception) when (exception is System.ComponentModel.Win32Exception or InvalidOperationException or ExternalException) {
                SetError(true);
                CloseWindow();
                return;
            }
        }
        if (_window is null) {
            return;
        }
        try {
            var publishedFont = WidgetFontPolicy.Resolve(settings.Font);
            // Comparing family names avoids replacing FontFamily on every settings change.
            if (_window.FontFamily.Source != publishedFont.FamilyName) {
                _window.FontFamily = new System.Windows.Media.FontFamily(publishedFont.FamilyName);
            }
            _window.Topmost = settings.AlwaysOnTop;
            _window.PositionLocked = settings.PositionLocked;
            if (_sessionAvailable) {
                _window.Show();
            } else {
                _window.Hide();
            }
        }
        catch (Exception exception) when (exception is System.ComponentModel.Win32Exception or InvalidOperationException or ExternalException) {
            SetError(true);
            CloseWindow();
            return;
        }
        PublishVisibility();
        // QueueAutoSize requires a visible window, so after a Hide it does nothing.
        QueueAutoSize();
    }

    /// <summary>
    /// An unchanged value is a no-op. A change re-runs ApplySettings, which creates and shows the
    /// window or hides it.
    /// </summary>
    public void SetSessionAvailable(bool available) {
        if (_exiting || available == _sessionAvailable) {
            return;
        }
        _sessionAvailable = available;
        ApplySettings(_settings.Settings);
    }

    /// <summary>
    /// _exiting is set before CloseWindow, so the resulting WindowClosed does not call
    /// SetEnabled(false). The unsubscriptions stop settings and view model changes from reaching
    /// this controller.
    /// </summary>
    public void CloseForExit() {
        if (_exiting) {
            return;
        }
        _exiting = true;
        _settings.SettingsChanged -= SettingsChanged;
        _settings.ResetPlacementRequested -= ResetPlacementRequested;
        ((System.Collections.Specialized.INotifyCollectionChanged)_viewModel.Rows).CollectionChanged -= RowsChanged;
        _viewModel.PropertyChanged -= ContextChanged;
        CloseWindow();
    }

    private void SettingsChanged(object? sender, EventArgs e) {
        ApplySettings(_settings.Settings);
    }

    private void WindowOpenMainRequested(object? sender, EventArgs e) {
        OpenMainRequested?.Invoke(this, e);
    }

    private void WindowPositionLockChanged(object? sender, EventArgs e) {
        if (_exiting || _closing) {
            return;
        }
        // Events from a window that has already been replaced are ignored.
        if (sender is DesktopWidgetWindow window && ReferenceEquals(window, _window)) {
            _settings.PositionLocked = window.PositionLocked;
        }
    }

    /// <summary>
    /// Turns auto sizing back on and measures at the layout's preferred width clamped to MaxWidth.
    /// Without a window the height falls back to 420. The new placement is saved so it persists.
    /// </summary>
    private void ResetPlacementRequested(object? sender, EventArgs e) {
        if (_exiting || _placement is null) {
            return;
        }
        _autoSize = true;
        var width = WidgetLayoutPolicy.PreferredWidth(_settings.Settings.Layout);
        var preferredHeight = _window?.MeasurePreferredHeight(Math.Min(width, _window.MaxWidth)) ?? 420;
        var placement = _placement.Apply(null, preferredHeight, width);
        SetError(placement is null || _placement.LastError is not null);
        if (placement is not null) {
            _settings.SavePlacement(placement);
        }
    }

    private void PlacementCommitted(object? sender, WidgetPlacement placement) {
        _settings.SavePlacement(placement);
        QueueAutoSize();
    }

    /// <summary>
    /// A user move or resize stops automatic resizing until a reset or a newly created window
    /// without a saved placement.
    /// </summary>
    private void UserPlacementStarted(object? sender, EventArgs e) {
        _autoSize = false;
    }

    private void RowsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
        QueueAutoSize();
    }

    private void ContextChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
        QueueAutoSize();
    }

    /// <summary>
    /// Loaded priority runs after pending data-binding and render work, so newly added rows are
    /// laid out before the window is measured.
    /// </summary>
    private void QueueAutoSize() {
        if (!_autoSize || _autoSizeQueued || _window is null || !_window.IsVisible || _exiting) {
            return;
        }
        var window = _window;
        _autoSizeQueued = true;
        window.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() => {
            // If the window was replaced before this runs, the callback stops here; DetachWindow
            // has already cleared _autoSizeQueued.
            if (!ReferenceEquals(_window, window)) {
                return;
            }
            _autoSizeQueued = false;
            if (!_autoSize || _exiting || !window.IsVisible || _placement is null) {
                return;
            }
            var width = Math.Min(WidgetLayoutPolicy.PreferredWidth(_settings.Settings.Layout), window.MaxWidth);
            var height = window.MeasurePreferredHeight(width);
            // The resize is skipped when the size is already within half a pixel. For example, a
            // target width of 360 against an ActualWidth of 360.3 counts as equal. The height is
            // compared after clamping to MaxHeight, but Apply receives the unclamped height.
            if (Math.Abs(window.ActualHeight - Math.Min(height, window.MaxHeight)) < 0.5 && Math.Abs(window.ActualWidth - width) < 0.5) {
                return;
            }
            _placement.Apply(null, height, width);
        }));
    }

    private void PlacementErrorChanged(object? sender, EventArgs e) {
        SetError(_placement?.LastError is not null);
    }

    /// <summary>
    /// A close that does not come from CloseWindow or CloseForExit switches the widget setting off,
    /// so the next ApplySettings does not reopen the window.
    /// </summary>
    private void WindowClosed(object? sender, EventArgs e) {
        DetachWindow();
        if (!_exiting && !_closing) {
            _settings.SetEnabled(false);
        }
        PublishVisibility();
    }

    /// <summary>
    /// DetachWindow and PublishVisibility run in finally even when there is no window or Close
    /// throws. Each part of DetachWindow checks for null, so running it again after WindowClosed
    /// does nothing.
    /// </summary>
    private void CloseWindow() {
        _closing = true;
        try {
            var window = _window;
            if (window is null) {
                return;
            }
            window.Close();
        }
        finally {
            DetachWindow();
            _closing = false;
            PublishVisibility();
        }
    }

    private void DetachWindow() {
        if (_placement is not null) {
            _placement.PlacementCommitted -= PlacementCommitted;
            _placement.UserPlacementStarted -= UserPlacementStarted;
            _placement.ErrorChanged -= PlacementErrorChanged;
            _placement.Dispose();
            _placement = null;
        }
        if (_window is not null) {
            _window.Closed -= WindowClosed;
            _window.StateChanged -= WindowVisibilityChanged;
            _window.IsVisibleChanged -= WindowIsVisibleChanged;
            _window.OpenMainRequested -= WindowOpenMainRequested;
            _window.PositionLockChanged -= WindowPositionLockChanged;
            _window = null;
            _autoSizeQueued = false;
        }
    }

    private void PublishVisibility() {
        // The window counts as visible only when it exists, is shown and is not minimized.
        var visible = _window is { IsVisible: true, WindowState: not WindowState.Minimized };
        if (_visible == visible) {
            return;
        }
        _visible = visible;
        VisibleChanged?.Invoke(this, EventArgs.Empty);
    }

    private void WindowVisibilityChanged(object? sender, EventArgs e) {
        PublishVisibility();
    }

    private void WindowIsVisibleChanged(object? sender, DependencyPropertyChangedEventArgs e) {
        PublishVisibility();
    }

    /// <summary>
    /// Empty text means no error, and any failure maps to the same localized message.
    /// </summary>
    private void SetError(bool failed) {
        var text = failed ? Presentation.Localization.Loc.Instance["Widget.WindowFailed"] : string.Empty;
        if (ErrorText == text) {
            return;
        }
        ErrorText = text;
        ErrorChanged?.Invoke(this, EventArgs.Empty);
    }
}
