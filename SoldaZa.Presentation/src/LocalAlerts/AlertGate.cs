/*
 * Decides whether a local alert may appear now, returning Busy, Unknown or Safe with a short
 * reason code. Checks run in a fixed order, and the first one that matches returns. The order is:
 * session and system conditions, then the OS notification state, then the foreground window, then
 * in-app conditions. Missing evidence gives Unknown, so Safe comes only when every check passes.
 */
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Presentation.LocalAlerts;

public static class AlertGate
{
    public static AlertGateDecision Decide(AlertGateInput input)
    {
        var desktop = input.Desktop;
        if (desktop.SessionLocked) return new AlertGateDecision(AlertGateState.Busy, "session_locked");
        if (desktop.Suspended) return new AlertGateDecision(AlertGateState.Busy, "suspended");
        if (input.GameActive) return new AlertGateDecision(AlertGateState.Busy, "game_active");
        if (input.UpdateBusy) return new AlertGateDecision(AlertGateState.Busy, "update_busy");

        // Only Busy and Unknown end the decision here; any other value falls through to the
        // foreground checks.
        switch (desktop.Notifications)
        {
            case NotificationAcceptance.Busy:
                return new AlertGateDecision(AlertGateState.Busy, "os_busy");
            case NotificationAcceptance.Unknown:
                return new AlertGateDecision(AlertGateState.Unknown, "os_state_unknown");
        }

        // Absence of evidence about the foreground is Unknown, never Safe.
        switch (desktop.Foreground)
        {
            case ForegroundKind.Window:
                // Null coverage means the monitor check could not tell, which is treated like
                // having no window at all.
                if (desktop.ForegroundCoversMonitor is null)
                    return new AlertGateDecision(AlertGateState.Unknown, "foreground_unknown");
                if (desktop.ForegroundCoversMonitor.Value)
                    return new AlertGateDecision(AlertGateState.Busy, "fullscreen");
                break;
            case ForegroundKind.NoWindow:
            case ForegroundKind.Unreadable:
                return new AlertGateDecision(AlertGateState.Unknown, "foreground_unknown");
        }

        // Without a foreground watch the result is Unknown, even if every later in-app check would
        // pass.
        if (!input.ForegroundWatched)
            return new AlertGateDecision(AlertGateState.Unknown, "watch_unavailable");
        if (input.MainModalOpen) return new AlertGateDecision(AlertGateState.Busy, "modal_open");
        if (input.AssistantConfirmOpen)
            return new AlertGateDecision(AlertGateState.Busy, "assistant_confirm");
        if (input.QuietHours) return new AlertGateDecision(AlertGateState.Busy, "quiet_hours");
        return new AlertGateDecision(AlertGateState.Safe, "ok");
    }
}
