using System.Windows;
using SoldaZa.Presentation.LocalAlerts;

namespace SoldaZa.App.LocalAlerts;

/// <summary>
/// Shows one local alert card at a time as a <see cref="DesktopAlertWindow"/> in the bottom-right
/// corner of the primary work area, without taking focus. A new card replaces the one on screen
/// silently; the card closes itself after <see cref="DisplayDuration"/> unless hovered.
/// </summary>
internal sealed class DesktopAlertPresenter : IDesktopAlertPresenter
{
    internal static readonly TimeSpan DisplayDuration = TimeSpan.FromSeconds(12);
    private const double Margin = 16;

    private DesktopAlertWindow? _window;

    public bool Show(LocalAlertCard card, Action<LocalAlertOutcome> closed)
    {
        Withdraw();
        DesktopAlertWindow? window = null;
        try
        {
            window = new DesktopAlertWindow(card, DisplayDuration, outcome =>
            {
                if (ReferenceEquals(_window, window)) _window = null;
                closed(outcome);
            });
            window.Closed += (_, _) => { if (ReferenceEquals(_window, window)) _window = null; };
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Loaded += (_, _) =>
            {
                var work = SystemParameters.WorkArea;
                window.Left = work.Right - window.ActualWidth - Margin;
                window.Top = work.Bottom - window.ActualHeight - Margin;
            };
            _window = window;
            window.Show();
            window.StartTimer();
            return true;
        }
        catch (Exception error) when (error is InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            _window = null;
            window?.CloseSilently();
            return false;
        }
    }

    public void Withdraw()
    {
        var window = _window;
        _window = null;
        window?.CloseSilently();
    }
}
