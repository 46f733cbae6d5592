/*
 * Vocabulary and seams for desktop alerts: kinds, close outcomes, notification readiness and
 * single ownership.
 */
namespace SoldaZa.Presentation.LocalAlerts;

public enum AlertGateState
{
    Safe,
    Busy,
    Unknown
}

public enum NotificationAcceptance
{
    Accepts,
    Busy,
    Unknown
}

public enum LocalAlertKind
{
    UpdatePending,
    DisplayRefresh,
    ProExpiry72h,
    ProExpiry24h,
    Sample
}

public enum LocalAlertOutcome
{
    Dismissed,
    TimedOut,
    Primary,
    RemindTomorrow,
    DontAskDisplay
}

public interface IDesktopAlertPresenter
{
    /// <summary>
    /// The callback receives how the card closed; the bool reports whether it was shown.
    /// </summary>
    bool Show(LocalAlertCard card, Action<LocalAlertOutcome> closed);

    void Withdraw();
}

public interface ILocalAlertOwnership : IDisposable
{
    bool TryAcquire();
}
