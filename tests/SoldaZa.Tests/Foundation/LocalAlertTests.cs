/*
 * Tests the local alert path: a coordinator driven by a settable clock sends cards to a presenter
 * that records them, and the gate and limit rules it consults are tested on their own. On each
 * evaluation the coordinator calls its gate input callback and keeps a record per alert in a JSON
 * file store. The tests close a card by calling the callback the presenter captured, move the
 * clock, and call Reevaluate to see whether another card appears. The gate and limit tests use
 * fixed inputs and timestamps, so each expected value can be checked by hand.
 */
using SoldaZa.Presentation.LocalAlerts;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Tests.Foundation;

/// <summary>Local alerts, and the gate and limits they rest on.</summary>
public sealed class LocalAlertTests
{
    /// <summary>
    /// Time source whose Now field the tests move forward by hand; GetUtcNow returns it as is, so
    /// every time-based decision in the coordinator is repeatable.
    /// </summary>
    private sealed class Clock(DateTimeOffset now) : TimeProvider
    {
        public DateTimeOffset Now = now;
        public override DateTimeOffset GetUtcNow() => Now;
    }

    private sealed class Presenter : IDesktopAlertPresenter
    {
        /// <summary>
        /// Keeps each card together with its close callback, so a test can answer a card later by
        /// invoking that callback; Show always reports success and Withdraw does nothing.
        /// </summary>
        public readonly List<(LocalAlertCard Card, Action<LocalAlertOutcome> Closed)> Shown = [];
        public bool Show(LocalAlertCard card, Action<LocalAlertOutcome> closed) { Shown.Add((card, closed)); return true; }
        public void Withdraw() { }
    }

    /// <summary>
    /// Accepts notifications with an ordinary window in front and all three flags false; the gate
    /// test shows that this desktop, with nothing else set, decides Safe with reason "ok".
    /// </summary>
    private static readonly DesktopSafetySnapshot QuietDesktop =
        new(NotificationAcceptance.Accepts, ForegroundKind.Window, false, false, false);

    [Fact]
    public void PendingUpdateShowsOneCardAndRemindTomorrowSnoozesIt()
    {
        using var dir = new TempDirectory();
        var store = new LocalAlertFileStore(dir.File("local-alerts-v1.json"));
        var clock = new Clock(new DateTimeOffset(2026, 3, 10, 12, 0, 0, TimeSpan.Zero));
        var presenter = new Presenter();
        // The pending update counts as found fifteen days before the clock's current time.
        var detected = clock.Now.AddDays(-15).ToUnixTimeMilliseconds();
        // The gate input reports no game, no busy update, no modal and a watched foreground, so
        // the gate is open; the zone is UTC so day boundaries follow the clock directly.
        using var alerts = new LocalAlertCoordinator(clock, store, presenter,
            () => new AlertGateInput(QuietDesktop, GameActive: false, UpdateBusy: false, MainModalOpen: false, ForegroundWatched: true),
            _ => true, _ => { }, post: _ => { }, zone: () => TimeZoneInfo.Utc);

        // Setting the facts is enough to show a card: the next line finds one without any
        // Reevaluate call.
        alerts.SetUpdateFacts(new UpdateAlertFacts(true, detected, "2.4.0", ModalOpen: false));
        var (card, closed) = Assert.Single(presenter.Shown);
        Assert.True(alerts.IsShowing);

        // RemindTomorrow is stored as state "snoozed" with SnoozeUntilMs exactly 24 hours after
        // the moment of answering, and Reevaluate shows nothing new while that time is ahead.
        closed(LocalAlertOutcome.RemindTomorrow);
        alerts.Reevaluate();
        Assert.Single(presenter.Shown);
        var record = Assert.Single(store.Load().Document.Records).Value;
        Assert.Equal("snoozed", record.State);
        Assert.Equal(clock.Now.AddHours(24).ToUnixTimeMilliseconds(), record.SnoozeUntilMs);

        // A day later the same update comes back.
        clock.Now = clock.Now.AddHours(25);
        // At 25 hours the snooze has run out, so the same update returns as a second card with the
        // same title.
        alerts.Reevaluate();
        Assert.Equal(2, presenter.Shown.Count);
        Assert.Equal(card.Title, presenter.Shown[1].Card.Title);

        // A card that times out unanswered comes back once the limits allow another.
        presenter.Shown[1].Closed(LocalAlertOutcome.TimedOut);
        // Two hours is more than the one-hour gap that the limits test shows, so a third card is
        // allowed.
        clock.Now = clock.Now.AddHours(2);
        alerts.Reevaluate();
        Assert.Equal(3, presenter.Shown.Count);
    }

    [Fact]
    public void GateTakesTheFirstReasonInItsFixedOrder()
    {
        // Session lock, unknown notification acceptance and an active game are all set at once;
        // the decision names only session_locked, so the lock is checked before the game.
        var input = new AlertGateInput(QuietDesktop with { SessionLocked = true, Notifications = NotificationAcceptance.Unknown },
            GameActive: true, UpdateBusy: false, MainModalOpen: false, ForegroundWatched: true);

        Assert.Equal(new AlertGateDecision(AlertGateState.Busy, "session_locked"), AlertGate.Decide(input));
        Assert.Equal(new AlertGateDecision(AlertGateState.Busy, "game_active"),
            AlertGate.Decide(input with { Desktop = input.Desktop with { SessionLocked = false } }));
        // free clears the game and restores QuietDesktop, so each following line turns on exactly
        // one condition.
        var free = input with { GameActive = false, Desktop = QuietDesktop };
        Assert.Equal(AlertGateState.Busy, AlertGate.Decide(free with { Desktop = QuietDesktop with { ForegroundCoversMonitor = true } }).State);
        // An unreadable foreground and an unwatched foreground give Unknown, not Busy.
        Assert.Equal(new AlertGateDecision(AlertGateState.Unknown, "foreground_unknown"),
            AlertGate.Decide(free with { Desktop = QuietDesktop with { Foreground = ForegroundKind.Unreadable } }));
        Assert.Equal(new AlertGateDecision(AlertGateState.Unknown, "watch_unavailable"), AlertGate.Decide(free with { ForegroundWatched = false }));
        Assert.Equal(new AlertGateDecision(AlertGateState.Busy, "quiet_hours"), AlertGate.Decide(free with { QuietHours = true }));
        Assert.Equal(new AlertGateDecision(AlertGateState.Safe, "ok"), AlertGate.Decide(free));
    }

    [Fact]
    public void LimitsKeepAnHourApartAndTwoADay()
    {
        var at9 = new DateTimeOffset(2026, 3, 10, 9, 0, 0, TimeSpan.Zero);
        var at15 = at9.AddHours(6);

        // One card at 9:00, asked at 9:30: the next allowed time is 10:00, one hour after it;
        // asked at 11:00 the result is null, meaning a card may show now.
        Assert.Equal(at9.AddHours(1), LocalAlertLimits.NextAllowed([new(at9, false)], at9.AddMinutes(30)));
        Assert.Null(LocalAlertLimits.NextAllowed([new(at9, false)], at9.AddHours(2)));
        // Two counted cards at 9:00 and 15:00, asked at 17:00: the next allowed time is 9:00 the
        // following day, 24 hours after the first of the two.
        Assert.Equal(at9.AddDays(1), LocalAlertLimits.NextAllowed([new(at9, false), new(at15, false)], at15.AddHours(2)));
        // Exempt cards keep the gap but do not count toward the daily two.
        Assert.Null(LocalAlertLimits.NextAllowed([new(at9, true), new(at15, true)], at15.AddHours(2)));

        // Quiet hours from 23 to 9 cover 01:00, so the window wraps past midnight; 9:00 itself is
        // not quiet, and with start equal to end, 9:00 is not quiet either.
        Assert.True(LocalAlertLimits.IsQuiet(23, 9, at9.AddHours(-8)));
        Assert.False(LocalAlertLimits.IsQuiet(23, 9, at9));
        Assert.False(LocalAlertLimits.IsQuiet(5, 5, at9));
    }
}
