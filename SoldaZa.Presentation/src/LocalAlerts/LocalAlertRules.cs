/*
 * Turns update, display and subscription facts into alert candidates, each with a dedupe key that
 * encodes its situation. When an alert is not yet due, nextDue reports when it will be. OpenKeys
 * lists every key that could currently be open. IsClosed parses a key's prefix to decide whether
 * the situation behind it has changed or passed. Updates alert 14 days after detection;
 * subscriptions alert 72 and 24 hours before expiry, and the later alert is exempt from limits.
 */
using System.Collections;
using System.Globalization;

namespace SoldaZa.Presentation.LocalAlerts;

public static class LocalAlertRules
{
    public static readonly TimeSpan UpdateAge = TimeSpan.FromDays(14);
    public static readonly TimeSpan ProFirstNotice = TimeSpan.FromHours(72);
    public static readonly TimeSpan ProLastNotice = TimeSpan.FromHours(24);

    public static LocalAlertCandidate? Update(
        UpdateAlertFacts facts,
        DateTimeOffset now,
        out DateTimeOffset? nextDue)
    {
        nextDue = null;
        var key = UpdateKey(facts);
        // UpdateKey accepts Available or Pending, but a candidate also needs Pending; null facts
        // already give a null key.
        if (facts is not { Pending: true } || key is null) return null;

        // Before the due moment no candidate is made; nextDue holds detection time plus 14 days.
        var due = DateTimeOffset.FromUnixTimeMilliseconds(facts.FirstDetectedAtMs) + UpdateAge;
        if (now < due)
        {
            nextDue = due;
            return null;
        }
        return new LocalAlertCandidate(LocalAlertKind.UpdatePending, key)
        { Priority = 1, LatestVersion = facts.LatestVersion };
    }

    public static string? UpdateKey(UpdateAlertFacts facts)
    {
        if (facts is null || facts.FirstDetectedAtMs is <= 0 or > LocalAlertDocument.MaxTimestampMs ||
            !(facts.Pending || facts.Available) || string.IsNullOrWhiteSpace(facts.LatestVersion))
            return null;
        // Example: detection at 5000 ms gives update:5000:d14, so only a new detection time yields
        // a new key.
        return "update:" + facts.FirstDetectedAtMs.ToString(CultureInfo.InvariantCulture) + ":d14";
    }

    public static IEnumerable<LocalAlertCandidate> Display(
        IReadOnlyList<DisplayHardwareInfo> displays,
        IReadOnlyCollection<string> mutedDisplays)
    {
        foreach (var display in displays)
        {
            // Muted displays and displays already at maximum refresh are skipped; a display
            // lacking either refresh value has no key.
            if (mutedDisplays.Contains(display.StableId) || !display.IsRefreshBelowMax) continue;
            var key = DisplayKey(display);
            if (key is null) continue;
            if (display.CurrentRefreshHz is { } current && display.MaxRefreshHz is { } max)
                yield return new LocalAlertCandidate(LocalAlertKind.DisplayRefresh, key)
                {
                    Priority = 1,
                    DisplayName = display.NameText,
                    DisplayStableId = display.StableId,
                    CurrentHz = current,
                    MaxHz = max,
                };
        }
    }

    public static LocalAlertCandidate? Subscription(
        SubscriptionAlertFacts facts,
        DateTimeOffset now,
        out DateTimeOffset? nextDue)
    {
        nextDue = null;
        if (facts is null || string.IsNullOrEmpty(facts.AccountScope)) return null;
        var remaining = facts.ExpiresAt - now;
        // Expired or exactly-expiring subscriptions produce nothing and no nextDue.
        if (remaining <= TimeSpan.Zero) return null;

        var period = SubscriptionPeriod(facts);
        // Example: 30 hours left gives the 72h candidate with nextDue in 6 hours; 100 hours left
        // gives none, with nextDue in 28 hours.
        if (remaining <= ProLastNotice)
        {
            nextDue = facts.ExpiresAt;
            // The final notice ignores the per-window cap, outranks the 72h one, and its nextDue
            // is the expiry itself.
            return new LocalAlertCandidate(LocalAlertKind.ProExpiry24h, period + ":t24")
            {
                Priority = 3,
                ExemptFromLimits = true,
                ExpiresAt = facts.ExpiresAt,
            };
        }
        if (remaining <= ProFirstNotice)
        {
            nextDue = facts.ExpiresAt - ProLastNotice;
            return new LocalAlertCandidate(LocalAlertKind.ProExpiry72h, period + ":t72")
            {
                Priority = 2,
                ExpiresAt = facts.ExpiresAt,
            };
        }
        nextDue = facts.ExpiresAt - ProFirstNotice;
        return null;
    }

    public static IEnumerable<string> OpenKeys(
        UpdateAlertFacts update,
        IReadOnlyList<DisplayHardwareInfo> displays,
        SubscriptionAlertFacts subscription)
    {
        var updateKey = UpdateKey(update);
        if (updateKey is not null) yield return updateKey;
        // With an empty mute list, every display below its maximum refresh contributes a key,
        // muted or not.
        foreach (var display in Display(displays, []))
            yield return display.DedupeKey;
        if (subscription is not null && !string.IsNullOrEmpty(subscription.AccountScope))
        {
            var period = SubscriptionPeriod(subscription);
            // Both stage keys are listed whatever the remaining time, since either may have been
            // shown.
            yield return period + ":t72";
            yield return period + ":t24";
        }
    }

    public static string? DisplayKey(DisplayHardwareInfo display)
    {
        if (display.StableId.Length == 0 || display.CurrentRefreshHz is not { } current ||
            display.MaxRefreshHz is not { } max)
            return null;
        // Example: id A at 2560x1440 running 60 of 144 Hz gives hz:A:2560x1440:60/144; a change in
        // resolution or rate changes the key.
        return string.Create(CultureInfo.InvariantCulture,
            $"hz:{display.StableId}:{display.PixelWidth}x{display.PixelHeight}:{current}/{max}");
    }

    /// <summary>
    /// Whether the situation behind an already-open notification key is gone.
    /// Update and display keys are closed when a current key exists and differs;
    /// subscription keys are closed once their expiry has passed.
    /// </summary>
    public static bool IsClosed(
        string key,
        UpdateAlertFacts update,
        IReadOnlyList<DisplayHardwareInfo> displays,
        bool displaysTransient,
        DateTimeOffset now)
    {
        if (key.StartsWith("update:", StringComparison.Ordinal))
        {
            var current = UpdateKey(update);
            // With no current key the old one stays open; it closes only when replaced by a
            // different key.
            return current is not null && current != key;
        }
        if (key.StartsWith("hz:", StringComparison.Ordinal))
        {
            // While displays are transient there is no evidence either way.
            if (displaysTransient) return false;
            // The stable id is the text between the hz: prefix and the next colon.
            var end = key.IndexOf(':', 3);
            // end is -1 when no colon follows and 3 for an empty id; both keep the key open.
            if (end <= 3) return false;
            var stable = key.Substring(3, end - 3);
            foreach (var display in displays)
            {
                if (display.StableId != stable) continue;
                var current = DisplayKey(display);
                // The first display with this id and a computable key decides; with no such
                // display the key stays open.
                if (current is not null) return current != key;
            }
            return false;
        }
        if (key.StartsWith("sub:", StringComparison.Ordinal))
        {
            var parts = key.Split(':');
            // Keys have the form sub:scope:expiryMs:tNN, so parts[2] is the expiry in
            // milliseconds; NumberStyles.None rejects signs and spaces, and unparsable keys stay
            // open.
            return parts.Length == 4 && long.TryParse(parts[2], NumberStyles.None,
                       CultureInfo.InvariantCulture, out var expiryMs) &&
                   expiryMs <= now.ToUnixTimeMilliseconds();
        }
        return false;
    }

    /// <summary>
    /// The period is shared by both stage keys, so a renewed expiry starts a new pair.
    /// </summary>
    private static string SubscriptionPeriod(SubscriptionAlertFacts facts) =>
        "sub:" + facts.AccountScope + ":" +
        facts.ExpiresAt.ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture);
}
