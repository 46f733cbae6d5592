/*
 * Tests NotificationCenterViewModel against a scripted notification service. The cases cover
 * listing, marking read, the badge and its cap, the in-app preference, opening only links that
 * resolve to the site, reading nothing while hidden, and clearing the list when the session
 * changes. One test goes through the real MainViewModel and account setup instead.
 */
using System.Net;
using SoldaZa.Presentation.Notifications;

namespace SoldaZa.Tests.Feedback;

public sealed class NotificationTests
{
    private static readonly Uri Api = new("https://api.example.test/"), Site = new("https://www.example.test/");
    private static readonly DateTimeOffset Now = new(2026, 5, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Builds one notification as JSON; by default the link is a site-relative path.
    /// </summary>
    private static string Row(Guid id, bool read, string link = "/en/news/1") =>
        "{\"id\":\"" + id + "\",\"title\":\"Update\",\"body\":\"New relays\",\"link\":\"" + link +
        "\",\"created_at\":\"2026-04-30T10:00:00Z\",\"is_read\":" + (read ? "true" : "false") + "}";

    /// <summary>
    /// Unread feeds the count route, InApp is read and written by the preference routes, and Opened
    /// collects every URI handed to the open callback.
    /// </summary>
    private sealed class Service
    {
        public readonly Guid First = Guid.NewGuid(), Second = Guid.NewGuid();
        public int Unread = 2;
        public bool InApp = true;
        public readonly List<Uri> Opened = [];
        public ScriptedHandler Handler = null!;

        public NotificationCenterViewModel Centre(Func<NotificationSession?> session)
        {
            // Routes are chosen by method plus path and query. The PUT sets InApp from whether its
            // body contains "true" and echoes the new value back. Only the first item has a
            // mark-read route, and any other request gets a 404.
            Handler = new ScriptedHandler((request, body) => (request.Method.Method, request.RequestUri!.PathAndQuery) switch
            {
                ("GET", "/api/v1/notifications/unread-count") => ScriptedHandler.Json(HttpStatusCode.OK, "{\"data\":{\"count\":" + Unread + "}}"),
                ("GET", "/api/v1/notification-preferences") => ScriptedHandler.Json(HttpStatusCode.OK, "{\"data\":{\"in_app\":" + (InApp ? "true" : "false") + "}}"),
                ("PUT", "/api/v1/notification-preferences") => ScriptedHandler.Json(HttpStatusCode.OK, "{\"data\":{\"in_app\":" + (InApp = body.Contains("true")).ToString().ToLowerInvariant() + "}}"),
                ("GET", "/api/v1/notifications?page=1") => ScriptedHandler.Json(HttpStatusCode.OK,
                    "{\"data\":[" + Row(First, false) + "," + Row(Second, false, "https://elsewhere.test/x") + "],\"meta\":{\"current_page\":1,\"last_page\":1}}"),
                ("POST", var path) when path == $"/api/v1/notifications/{First}/read" => ScriptedHandler.Json(HttpStatusCode.OK, "{\"data\":" + Row(First, true) + "}"),
                ("POST", "/api/v1/notifications/read-all") => new HttpResponseMessage(HttpStatusCode.NoContent),
                _ => new HttpResponseMessage(HttpStatusCode.NotFound)
            });
            // Opening a link only adds it to Opened, and the clock is fixed at Now, which keeps
            // the session's expiry comparisons stable.
            return new NotificationCenterViewModel(session, origin => new NotificationApi(origin, Handler), Opened.Add, new ManualTime(Now));
        }
    }

    /// <summary>
    /// The session uses token-n and expires an hour after Now.
    /// </summary>
    private static NotificationSession Session(string id = "session-1") => new(id, 1, "token-n", Now.AddHours(1), Api, Site);

    [Fact]
    public async Task The_centre_lists_marks_read_and_marks_all_read_and_the_badge_follows()
    {
        var service = new Service();
        using var centre = service.Centre(() => Session());

        // The shell is visible, in the foreground and on the notifications page, so a pulse reads
        // both the count and the list.
        centre.SetVisibility(visible: true, foreground: true, pageSelected: true, settingsSelected: false);
        await centre.PulseAsync();
        Assert.Equal((2, true, "2"), (centre.UnreadCount, centre.HasBadge, centre.BadgeText));
        Assert.Equal([service.First, service.Second], centre.Items.Select(n => n.Id));

        // The relative link is resolved against Site and recorded as opened; the item turns read
        // and the badge shows 1, even though the service's Unread is still 2.
        await centre.OpenCommand.ExecuteAsync(centre.Items[0]);
        Assert.Equal(new Uri(Site, "/en/news/1"), Assert.Single(service.Opened));
        Assert.True(centre.Items[0].IsRead);
        Assert.Equal("1", centre.BadgeText);

        // Mark-all-read receives 204 with no body, and every item still ends up read.
        await centre.MarkAllReadCommand.ExecuteAsync(null);
        Assert.All(centre.Items, n => Assert.True(n.IsRead));
        Assert.False(centre.HasBadge);
        Assert.Contains(service.Handler.Requests, r => r.Request.Headers.Authorization!.ToString() == "Bearer token-n");
    }

    [Fact]
    public async Task The_badge_caps_at_99_hides_with_the_in_app_preference_and_a_foreign_link_is_not_opened()
    {
        // 150 unread notifications show as "99+".
        var service = new Service { Unread = 150 };
        using var centre = service.Centre(() => Session());
        centre.SetVisibility(true, false, pageSelected: true, settingsSelected: true);
        await centre.PulseAsync();
        Assert.Equal("99+", centre.BadgeText);

        // Turning the preference off sends a PUT; the wait for IsBusy to clear lets it finish
        // before the badge is checked.
        centre.InAppEnabled = false;
        await Until.TrueAsync(() => !centre.IsBusy);
        Assert.False(service.InApp);
        Assert.False(centre.HasBadge);

        // The second item links to another host, so it is not opened and the failure becomes
        // LinkUnavailable.
        await centre.OpenCommand.ExecuteAsync(centre.Items[1]);
        Assert.Empty(service.Opened);
        Assert.Equal(NotificationFailure.LinkUnavailable, centre.Failure);
    }

    [Fact]
    public async Task The_signed_in_program_reads_its_notifications_through_the_account_it_configured()
    {
        await using var standIn = await StandInConnection.StartAsync();
        // A real MainViewModel over StandInConnection, with an account that is configured and
        // logged in.
        var vm = new Presentation.MainViewModel(standIn.Client, Presentation.NullSystemTelemetrySampler.Instance);
        var account = new Accounts.AccountService();
        vm.ConfigureOnlineAccount(new Accounts.FakeNative(), new Accounts.MemoryStore(), account,
            origin => new Presentation.Accounts.DesktopAccountApi(origin, account));
        await vm.Account!.LoginCommand.ExecuteAsync(null);
        vm.SelectedSection = Presentation.AppSection.Notifications;
        vm.UpdateNotificationVisibility(visible: true, foreground: true);

        await vm.Notifications!.PulseAsync();
        // The account's API origin is a test name that no resolver answers: the real client tried it.
        Assert.Equal(NotificationFailure.Network, vm.Notifications.Failure);
    }

    [Fact]
    public async Task A_hidden_shell_reads_nothing_and_a_new_session_never_sees_the_old_list()
    {
        var service = new Service();
        var session = Session();
        using var centre = service.Centre(() => session);
        // While the shell is hidden, a pulse sends no request at all.
        centre.SetVisibility(false, false, false, false);
        await centre.PulseAsync();
        Assert.Empty(service.Handler.Requests);

        centre.SetVisibility(true, true, pageSelected: true, settingsSelected: false);
        await centre.PulseAsync();
        Assert.Equal(2, centre.Items.Count);
        // A new session id that expired a minute before Now replaces the old session.
        session = Session("session-2") with { ExpiresAt = Now.AddMinutes(-1) };
        centre.SessionChanged();
        // After SessionChanged, the old list and count are gone and the failure reads
        // SessionExpired.
        await centre.PulseAsync();
        Assert.Empty(centre.Items);
        Assert.Equal(0, centre.UnreadCount);
        Assert.Equal(NotificationFailure.SessionExpired, centre.Failure);
    }
}
