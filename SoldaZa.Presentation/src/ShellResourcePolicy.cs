/*
 * Fixes the refresh cadences and makes pure decisions about whether and how often the shell does
 * work, based on window visibility, focus, session lock state, a boost session and a foreground
 * game. For picks a ShellResourceBudget from those flags, while TickAllowed and CleanupOnly gate
 * ticks on lock state. None of these members keep state, so callers can re-evaluate them freely on
 * every change.
 */
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Presentation;

/// <summary>Shell resource cadence; boot may be disclosed, frame work never is.</summary>
public static class ShellResourcePolicy
{
    public static readonly TimeSpan WidgetRefreshInterval = TimeSpan.FromSeconds(2);
    public static readonly TimeSpan ForegroundRefreshInterval = TimeSpan.FromSeconds(1);
    public static readonly TimeSpan BackgroundRefreshInterval = TimeSpan.FromSeconds(3);
    public static readonly TimeSpan BoostSessionRefreshInterval = TimeSpan.FromSeconds(5);
    public static readonly TimeSpan HiddenFunctionalRefreshInterval = TimeSpan.FromSeconds(10);
    public static readonly TimeSpan GameForegroundRefreshInterval = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Reuses TemperatureMath's long window, so a held reading lasts as long as that window.
    /// </summary>
    public static readonly TimeSpan StaleReadingHold = TemperatureMath.LongWindow;
    /// <summary>How long a tick waits for an in-flight GPU usage sample, in milliseconds.</summary>
    public const int DefaultGpuUsageWaitMs = 250;

    /// <summary>
    /// A visible foreground window refreshes notifications every 30 s and a visible background one
    /// every 120 s; a hidden window gets null, meaning no cadence.
    /// </summary>
    public static TimeSpan? NotificationRefreshInterval(bool visible, bool foreground) => visible
        ? TimeSpan.FromSeconds(foreground ? 30 : 120)
        : null;

    /// <summary>
    /// An available session always ticks. A locked session ticks only with a boost session or
    /// pending cleanup; for example, locked with no boost but cleanup pending gives true.
    /// </summary>
    public static bool TickAllowed(bool sessionAvailable, bool lockedButOtherwiseAvailable,
        bool boostSessionActive, bool cleanupPending = false)
        => sessionAvailable || (lockedButOtherwiseAvailable && (boostSessionActive || cleanupPending));

    /// <summary>
    /// True in exactly the locked, no-boost case where TickAllowed passes only through
    /// cleanupPending.
    /// </summary>
    public static bool CleanupOnly(bool sessionAvailable, bool lockedButOtherwiseAvailable, bool boostSessionActive)
        => !sessionAvailable && lockedButOtherwiseAvailable && !boostSessionActive;

    /// <summary>
    /// The comparison is strict, so at exactly StaleReadingHold elapsed the reading is no longer
    /// held.
    /// </summary>
    public static bool HoldsStaleReading(long nowMilliseconds, long heldSinceMilliseconds)
        => nowMilliseconds - heldSinceMilliseconds < (long)StaleReadingHold.TotalMilliseconds;

    public static ShellResourceBudget For(bool isVisible, bool isMinimized, bool isActive,
        bool boostSessionActive = false, bool gameIsForeground = false,
        bool functionalWork = false)
    {
        // A minimized window counts as not rendering even when it is visible.
        var renders = isVisible && !isMinimized;
        var foreground = renders && isActive;
        // Taken when nothing renders, or when a game holds the foreground and this window is not
        // active. For example, visible, not minimized, inactive, with a game foreground lands
        // here.
        if (!renders || (gameIsForeground && !foreground))
        {
            // Games never promise this work a cadence; a held boot is disclosed.
            if (boostSessionActive)
                return new(true, ShellWorkSchedule.Slice, false, false, false, true,
                    BoostSessionRefreshInterval, false);
            if (functionalWork && !renders)
                // Only hub-derived reads reach here; CPU sensors and fan tach stay frame gated.
                return new(true, ShellWorkSchedule.Slice, false, false, false, true,
                    HiddenFunctionalRefreshInterval, true);
            // Only a rendering window beside a game uses this 10 s cadence; a hidden window passes
            // TimeSpan.Zero instead.
            var cadence = renders ? GameForegroundRefreshInterval : BackgroundRefreshInterval;
            return new ShellResourceBudget(renders,
                renders ? ShellWorkSchedule.Slice : BackgroundRefreshInterval,
                false, false, false, renders, renders ? cadence : TimeSpan.Zero, false);
        }

        // Reached only when the window renders and no game has taken over from it, so an active
        // window gets 1 s and an inactive one 3 s.
        return new ShellResourceBudget(isVisible,
            foreground ? ForegroundRefreshInterval : BackgroundRefreshInterval,
            foreground, isVisible, foreground, false, default, false);
    }

    /// <summary>Both conditions are required: fullscreen-shaped but unfocused is not a game.</summary>
    public static bool GameHoldsForeground(
        ForegroundWindowSnapshot? snapshot,
        uint? gamePid) =>
        gamePid is { } pid
        && pid != 0
        && snapshot is { } window
        && window.Pid == pid
        && window.CoversMonitor == true;
}
