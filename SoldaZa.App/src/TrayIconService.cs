/*
 * Keeps one notification-area icon registered for a hidden window and turns the shell's callback
 * messages into events for the main window. The constructor creates the window, hooks OnMessage
 * and builds the menu. TryEnsureVisible loads the icon handle when first needed and registers it,
 * and only after that can ShowInfo post balloons through the same icon id. The _added flag gates
 * those later calls and is cleared on a TaskbarCreated broadcast so registration runs again. Menu
 * state lives in three flags, which RefreshMenu copies onto the items whenever a setter changes
 * one.
 */
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.App;

/// <summary>
/// The notification-area icon: Shell_NotifyIcon on a hidden window of the UI thread, with a left
/// click to show the main window and a context menu (show, desktop widget, update, exit). The icon
/// is added when first needed and again when Explorer restarts (TaskbarCreated); when that
/// re-adding fails, <see cref="RegistrationFailed"/> lets the window stay reachable.
/// </summary>
internal sealed class TrayIconService : ITrayIconService
{
    /// <summary>
    /// Callback id in the WM_APP range (0x8000 + 0x51 = 0x8051); NewData puts it in every request,
    /// and OnMessage matches incoming messages against it.
    /// </summary>
    private const uint CallbackMessage = 0x8000 + 0x51; // WM_APP + 0x51
    /// <summary>
    /// The shell identifies the icon by window handle plus this id, so add, modify and delete must
    /// all carry the same pair, which NewData supplies.
    /// </summary>
    private const uint IconId = 1;
    private const uint NimAdd = 0, NimModify = 1, NimDelete = 2, NimSetVersion = 4;
    private const uint NifMessage = 0x1, NifIcon = 0x2, NifTip = 0x4, NifInfo = 0x10, NifShowTip = 0x80;
    private const uint NiifInfo = 0x1, NiifWarning = 0x2;
    /// <summary>
    /// Sent with NimSetVersion after the add so that callbacks arrive in the layout OnMessage
    /// decodes.
    /// </summary>
    private const uint NotifyIconVersion4 = 4;
    private const int WmContextMenu = 0x007B, WmLButtonUp = 0x0202, NinSelect = 0x0400, NinKeySelect = 0x0401, NinBalloonUserClick = 0x0405;

    private readonly string _iconSource;
    private readonly uint _taskbarCreated;
    private readonly HwndSource _window;
    private readonly ContextMenu _menu;
    private readonly MenuItem _widgetItem;
    private readonly MenuItem _updateItem;
    /// <summary>
    /// Icon handle from ExtractIconEx, owned here and released in Dispose; 0 while not yet loaded
    /// or when the source has no icon. It is reused when the icon is added again after an Explorer
    /// restart.
    /// </summary>
    private nint _icon;
    /// <summary>
    /// True only after NimAdd succeeded; balloons, deletion and the TaskbarCreated re-add all
    /// depend on it.
    /// </summary>
    private bool _added;
    private bool _balloonShown;
    private bool _disposed;
    private bool _widgetEnabled;
    private bool _widgetAllowed = true;
    private bool _updateAvailable;

    /// <param name="settings">
    /// The user's settings; they hold no field for the first-hide balloon, so it is shown once per
    /// run.
    /// </param>
    /// <param name="iconSource">File whose first icon is shown; the program itself when null.</param>
    public TrayIconService(UiSettingsStore settings, string? iconSource)
    {
        // Empty when neither path exists, which makes TryEnsureVisible skip extraction and add the
        // icon with a zero handle.
        _iconSource = iconSource ?? Environment.ProcessPath ?? string.Empty;
        // A result of 0 disables the Explorer-restart handling, because OnMessage checks for 0
        // before comparing.
        _taskbarCreated = RegisterWindowMessage("TaskbarCreated");
        // A top-level window that is never shown: a message-only window would miss the
        // TaskbarCreated broadcast.
        _window = new HwndSource(new HwndSourceParameters("SoldaZa.Tray") { Width = 0, Height = 0, WindowStyle = 0 });
        _window.AddHook(OnMessage);
        var show = new MenuItem { Header = Loc.Instance["Tray.Show"] };
        show.Click += (_, _) => ShowRequested?.Invoke(this, EventArgs.Empty);
        _widgetItem = new MenuItem { Header = Loc.Instance["Nav.Widget"], IsCheckable = true };
        _widgetItem.Click += (_, _) =>
        {
            // The check mark follows the settings, which the main window pushes back through WidgetEnabled.
            _widgetItem.IsChecked = _widgetEnabled;
            WidgetToggleRequested?.Invoke(this, EventArgs.Empty);
        };
        _updateItem = new MenuItem { Header = Loc.Instance["Update.Available"] };
        _updateItem.Click += (_, _) => UpdateRequested?.Invoke(this, EventArgs.Empty);
        var exit = new MenuItem { Header = Loc.Instance["Tray.Exit"] };
        exit.Click += (_, _) => ExitRequested?.Invoke(this, EventArgs.Empty);
        // MousePoint opens the menu at the cursor, where the right click on the icon happened.
        _menu = new ContextMenu { Placement = PlacementMode.MousePoint, Items = { show, _widgetItem, _updateItem, new Separator(), exit } };
        // Applies the field defaults: widget item enabled and unchecked, update item collapsed
        // until UpdateAvailable is set.
        RefreshMenu();
    }

    public event EventHandler? ShowRequested;
    public event EventHandler? ExitRequested;
    public event EventHandler? WidgetToggleRequested;
    public event EventHandler? RegistrationFailed;
    public event EventHandler? UpdateRequested;

    public bool WidgetEnabled { get => _widgetEnabled; set { _widgetEnabled = value; RefreshMenu(); } }
    public bool WidgetAllowed { get => _widgetAllowed; set { _widgetAllowed = value; RefreshMenu(); } }
    public bool UpdateAvailable { get => _updateAvailable; set { _updateAvailable = value; RefreshMenu(); } }

    public TrayVisibilityResult TryEnsureVisible()
    {
        if (_disposed) return TrayVisibilityResult.Unavailable;
        if (_added) return TrayVisibilityResult.Visible;
        // Passing 0 for the large icon asks only for the small first icon. If none is found, _icon
        // stays 0 and extraction is tried again on the next call.
        if (_icon == 0 && _iconSource.Length > 0)
            ExtractIconEx(_iconSource, 0, 0, out _icon, 1);
        var data = NewData(NifMessage | NifIcon | NifTip | NifShowTip);
        data.Tip = Loc.Instance["Tray.Tooltip"];
        // On failure _added stays false, so a later call tries the add again.
        if (!Shell_NotifyIcon(NimAdd, ref data)) return TrayVisibilityResult.Unavailable;
        data.TimeoutOrVersion = NotifyIconVersion4;
        // The version request's result is not checked; registration counts as done once the add
        // succeeded.
        Shell_NotifyIcon(NimSetVersion, ref data);
        _added = true;
        return TrayVisibilityResult.Visible;
    }

    /// <summary>Tells the user, the first time the window hides in a run, that the program goes on in the tray.</summary>
    public void ShowBalloonOnceIfNeeded()
    {
        // If the icon is not registered yet, _balloonShown stays false, so a later hide can still
        // show the balloon.
        if (_balloonShown || !_added) return;
        _balloonShown = true;
        ShowInfo(Loc.Instance["Tray.BalloonTitle"], Loc.Instance["Tray.BalloonText"], NiifInfo);
    }

    public void ShowWarning(string title, string text) => ShowInfo(title, text, NiifWarning);

    /// <summary>
    /// An info update with empty title and text removes a balloon that is still showing.
    /// </summary>
    public void ClearWarning() => ShowInfo(string.Empty, string.Empty, 0);

    public void Dispose()
    {
        // Repeated calls return here, so the icon handle is destroyed and the window disposed only
        // once.
        if (_disposed) return;
        _disposed = true;
        if (_added)
        {
            // A delete needs only the window handle and id, so no flags are set.
            var data = NewData(0);
            Shell_NotifyIcon(NimDelete, ref data);
            _added = false;
        }
        if (_icon != 0) DestroyIcon(_icon);
        _icon = 0;
        _menu.IsOpen = false;
        _window.RemoveHook(OnMessage);
        _window.Dispose();
    }

    private void ShowInfo(string title, string text, uint flags)
    {
        if (!_added || _disposed) return;
        // Only NIF_INFO is set, so the icon, tip and callback registered at add time stay as they
        // are.
        var data = NewData(NifInfo);
        data.InfoTitle = title;
        data.Info = text;
        data.InfoFlags = flags;
        Shell_NotifyIcon(NimModify, ref data);
    }

    private void RefreshMenu()
    {
        _widgetItem.IsChecked = _widgetEnabled;
        _widgetItem.IsEnabled = _widgetAllowed;
        _updateItem.Visibility = _updateAvailable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
    }

    private nint OnMessage(nint hwnd, int message, nint wParam, nint lParam, ref bool handled)
    {
        // Messages other than the callback and TaskbarCreated pass through with handled left
        // false.
        if (message == (int)CallbackMessage)
        {
            // NOTIFYICON_VERSION_4: the event is the low word of lParam.
            switch ((int)(lParam & 0xFFFF))
            {
                // A left-button release, keyboard selection or click on a balloon all open the
                // main window.
                case WmLButtonUp:
                case NinSelect:
                case NinKeySelect:
                case NinBalloonUserClick:
                    ShowRequested?.Invoke(this, EventArgs.Empty);
                    break;
                case WmContextMenu:
                    // The menu closes on an outside click only while its owner is foreground.
                    SetForegroundWindow(hwnd);
                    _menu.IsOpen = true;
                    break;
            }
            // Marks the callback as handled so HwndSource does no further processing of it.
            handled = true;
        }
        else if (_taskbarCreated != 0 && message == (int)_taskbarCreated && _added && !_disposed)
        {
            // Explorer restarted and forgot the icon.
            _added = false;
            // Re-adds with the same _icon handle. If the shell refuses, RegistrationFailed lets
            // the owner bring the window back.
            if (TryEnsureVisible() != TrayVisibilityResult.Visible)
                RegistrationFailed?.Invoke(this, EventArgs.Empty);
        }
        return 0;
    }

    /// <summary>
    /// Fills the fields every request shares. Size tells the shell which structure layout it
    /// received, and Icon carries whatever handle is loaded, including 0.
    /// </summary>
    private NotifyIconData NewData(uint flags) => new()
    {
        Size = Marshal.SizeOf<NotifyIconData>(),
        Window = _window.Handle,
        Id = IconId,
        Flags = flags,
        CallbackMessage = CallbackMessage,
        Icon = _icon,
        Tip = string.Empty,
        Info = string.Empty,
        InfoTitle = string.Empty,
    };

    /// <summary>
    /// Field order and the fixed buffers of 128, 256 and 64 characters follow the shell's
    /// wide-character NOTIFYICONDATA; the marshaler cuts text longer than a buffer.
    /// TimeoutOrVersion carries the version on NimSetVersion.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NotifyIconData
    {
        public int Size;
        public nint Window;
        public uint Id;
        public uint Flags;
        public uint CallbackMessage;
        public nint Icon;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Tip;
        public uint State;
        public uint StateMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string Info;
        public uint TimeoutOrVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string InfoTitle;
        public uint InfoFlags;
        /// <summary>
        /// Item and BalloonIcon stay zero, and no request sets a flag that uses them, so the icon
        /// is identified by window and id alone.
        /// </summary>
        public Guid Item;
        public nint BalloonIcon;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "Shell_NotifyIconW")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool Shell_NotifyIcon(uint message, ref NotifyIconData data);

    [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "ExtractIconExW")]
    private static extern uint ExtractIconEx(string file, int index, nint large, out nint small, uint count);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool DestroyIcon(nint icon);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegisterWindowMessageW")]
    private static extern uint RegisterWindowMessage(string name);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetForegroundWindow(nint window);
}
