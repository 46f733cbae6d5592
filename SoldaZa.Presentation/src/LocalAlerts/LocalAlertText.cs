/*
 * Builds a localized card for an alert candidate, choosing title, body and action keys by
 * candidate kind. Update and display cards add a remind-tomorrow label, and display cards also add
 * a don't-ask label. Any other kind, including unlisted ones, gets the sample card with a tag. A
 * close label is then added to every card. Expiry times are converted into the given time zone
 * before formatting.
 */
using System;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.LocalAlerts;

public static class LocalAlertText
{
    public static LocalAlertCard Build(LocalAlertCandidate candidate, TimeZoneInfo zone)
    {
        var l = Loc.Instance;
        var card = candidate.Kind switch
        {
            LocalAlertKind.UpdatePending => new LocalAlertCard(candidate.Kind,
                l["LocalAlert.Update.Title"], l.Format("LocalAlert.Update.Body", candidate.LatestVersion),
                l["LocalAlert.Update.Action"])
            {
                RemindTomorrowLabel = l["LocalAlert.RemindTomorrow"],
            },
            LocalAlertKind.DisplayRefresh => new LocalAlertCard(candidate.Kind,
                l.Format("LocalAlert.Display.Title", candidate.DisplayName, candidate.CurrentHz),
                l.Format("LocalAlert.Display.Body", candidate.MaxHz),
                l["LocalAlert.Display.Action"])
            {
                RemindTomorrowLabel = l["LocalAlert.RemindTomorrow"],
                DontAskLabel = l["LocalAlert.Display.DontAsk"],
            },
            LocalAlertKind.ProExpiry72h => new LocalAlertCard(candidate.Kind,
                l["LocalAlert.Pro72.Title"],
                l.Format("LocalAlert.Pro72.Body", Local(candidate.ExpiresAt, zone)), l["LocalAlert.Pro.Action"]),
            LocalAlertKind.ProExpiry24h => new LocalAlertCard(candidate.Kind,
                l["LocalAlert.Pro24.Title"],
                l.Format("LocalAlert.Pro24.Body", Local(candidate.ExpiresAt, zone)), l["LocalAlert.Pro.Action"]),
            _ => new LocalAlertCard(candidate.Kind, l["LocalAlert.Sample.Title"], l["LocalAlert.Sample.Body"],
                l["LocalAlert.Sample.Action"])
            {
                Tag = l["LocalAlert.Sample.Tag"],
            },
        };
        // The with expression copies the record, adding the close label to whichever card the
        // switch produced.
        return card with { CloseLabel = l["LocalAlert.Close"] };
    }

    private static DateTime Local(DateTimeOffset? value, TimeZoneInfo zone)
    {
        // A missing expiry is formatted as DateTime.MinValue rather than throwing.
        if (value is not { } exact) return DateTime.MinValue;
        // Converting and then taking DateTime drops the offset, leaving the zone's wall-clock
        // time; for example, 12:00 UTC in a UTC+2 zone becomes 14:00.
        return TimeZoneInfo.ConvertTime(exact, zone).DateTime;
    }
}
