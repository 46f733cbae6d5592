/*
 * Applies rate limits to normal alerts: at least one hour after any shown alert, and at most two
 * non-exempt alerts per rolling 24 hours. Also offers quiet-hours helpers that work on whole local
 * hours.
 */
namespace SoldaZa.Presentation.LocalAlerts;

public static class LocalAlertLimits
{
    public const int MaxPerWindow = 2;
    public static readonly TimeSpan MinimumGap = TimeSpan.FromHours(1);
    public static readonly TimeSpan Window = TimeSpan.FromHours(24);

    /// <summary>Earliest moment a normal (non-exempt) alert may show again, or null.</summary>
    public static DateTimeOffset? NextAllowed(
        IReadOnlyList<LocalAlertShownEntry> shown,
        DateTimeOffset now)
    {
        DateTimeOffset? next = null;
        if (shown.Count > 0)
        {
            // The gap counts every shown entry, exempt ones included, so an exempt alert also
            // delays the next normal one.
            var gap = shown.Max(entry => entry.At) + MinimumGap;
            if (gap > now) next = gap;
        }
        var recent = shown.Where(entry => !entry.Exempt && entry.At > now - Window)
            .OrderBy(entry => entry.At).ToList();
        if (recent.Count >= MaxPerWindow)
        {
            // Example: entries at 10:00 and 14:00 make recent[^2] the 10:00 entry, so the cap
            // lifts at 10:00 next day when it leaves the window.
            var capEnd = recent[^MaxPerWindow].At + Window;
            if (capEnd > now && (next is null || capEnd > next))
                next = capEnd;
        }
        return next;
    }

    public static bool IsQuiet(int startHour, int endHour, DateTimeOffset localNow)
    {
        // Equal hours mean no quiet period; start 22 and end 7 wraps midnight, making 22:00
        // through 06:59 quiet.
        if (startHour == endHour) return false;
        var hour = localNow.Hour;
        return startHour < endHour
            ? hour >= startHour && hour < endHour
            : hour >= startHour || hour < endHour;
    }

    public static DateTimeOffset QuietEnd(int endHour, DateTimeOffset localNow)
    {
        var end = new DateTimeOffset(
            localNow.Year,
            localNow.Month,
            localNow.Day,
            endHour,
            0,
            0,
            localNow.Offset);
        // If the end hour has already passed today, the same hour tomorrow is returned.
        return end > localNow ? end : end.AddDays(1);
    }
}

public sealed record LocalAlertShownEntry(DateTimeOffset At, bool Exempt);
