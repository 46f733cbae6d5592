/*
 * A disposable tray icon contract raises show, exit, widget-toggle, update and
 * registration-failure events and holds widget and update flags. TryEnsureVisible reports Visible
 * or Unavailable.
 */
using System;

namespace SoldaZa.App;

enum TrayVisibilityResult
{
    Visible,
    Unavailable
}

interface ITrayIconService : IDisposable
{
    event EventHandler? ShowRequested;
    event EventHandler? ExitRequested;
    event EventHandler? WidgetToggleRequested;
    event EventHandler? RegistrationFailed;
    bool WidgetEnabled { get; set; }
    bool WidgetAllowed { get; set; }
    bool UpdateAvailable { get; set; }
    event EventHandler? UpdateRequested;
    TrayVisibilityResult TryEnsureVisible();
    void ShowBalloonOnceIfNeeded();
    void ShowWarning(string title, string text);
    void ClearWarning();
}
