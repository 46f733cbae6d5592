/*
 * Decides which local desktop alert card to show, one at a time, from update, display and
 * subscription facts plus synthetic sample and demo cards. Every setter, timer tick and card
 * outcome funnels into Pump, which runs PumpOnce: collect candidates, withdraw a card whose
 * condition resolved, filter by stored records, consult the gate, wait out a settle delay, apply
 * rate limits, then present the highest-priority card. Per-key records, shown entries and history
 * live in one document that is saved through the store, but only while this instance owns it and
 * the store is not corrupt. Card outcomes return through OnClosed, which updates records and pumps
 * again. The one-shot timer is always re-armed to the earliest time anything could change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SoldaZa.Presentation.LocalAlerts;

public sealed class LocalAlertCoordinator : IDisposable
{
    /// <summary>
    /// After the gate was unsafe, a card waits this long once the gate turns safe again before it
    /// may appear.
    /// </summary>
    public static readonly TimeSpan SettleDelay = TimeSpan.FromMinutes(2);
    public static readonly TimeSpan SampleDelay = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Minimum gap between accepted RequestSample calls.
    /// </summary>
    public static readonly TimeSpan SampleSpacing = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan SnoozeDuration = TimeSpan.FromHours(24);
    /// <summary>
    /// Caps the timer due time; a longer wait simply re-runs the pump early, and that pump
    /// recomputes the real due time.
    /// </summary>
    private static readonly TimeSpan MaxTimerDue = TimeSpan.FromDays(30);

    private readonly TimeProvider _time;
    private readonly ITimer _timer;
    private readonly ILocalAlertStore _store;
    private readonly IDesktopAlertPresenter _presenter;
    /// <summary>
    /// Probed on each gate decision; an exception becomes an Unknown gate with reason
    /// "probe_failed".
    /// </summary>
    private readonly Func<AlertGateInput> _readGate;
    private readonly Func<LocalAlertCandidate, bool> _runAction;
    private readonly Action<LocalAlertLogEvent> _log;
    private readonly Func<TimeZoneInfo> _zone;
    /// <summary>
    /// Marshals work onto the caller's context; used for timer ticks and RequestReevaluate.
    /// </summary>
    private readonly Action<Action> _post;
    private readonly ILocalAlertOwnership? _ownership;

    private LocalAlertDocument _document;
    /// <summary>
    /// These two sets make "deferred" and "rate_limited" log once per key until the card is
    /// presented.
    /// </summary>
    private readonly HashSet<string> _deferredLogged = new(StringComparer.Ordinal);
    private readonly HashSet<string> _limitedLogged = new(StringComparer.Ordinal);
    /// <summary>
    /// Only the head of this queue is ever offered as a candidate.
    /// </summary>
    private readonly Queue<LocalAlertCandidate> _demos = new();

    private UpdateAlertFacts? _update;
    private IReadOnlyList<DisplayHardwareInfo> _displays = Array.Empty<DisplayHardwareInfo>();
    private SubscriptionAlertFacts? _subscription;
    private DateTimeOffset? _sampleDue;
    private DateTimeOffset? _lastSampleRequest;
    private DateTimeOffset? _demoDue;

    private LocalAlertCandidate? _showing;
    private LocalAlertShownRecord? _showingEntry;
    /// <summary>
    /// _needsSettle marks a past unsafe gate; _settleUntil is only fixed on the first safe pass
    /// after that.
    /// </summary>
    private bool _needsSettle;
    private DateTimeOffset? _settleUntil;
    private bool _wantsForeground;
    private bool _displayWorkActive;
    /// <summary>
    /// Re-entrancy guard: a nested Pump only sets _pumpAgain and the running loop repeats.
    /// </summary>
    private bool _pumping;
    private bool _pumpAgain;
    private bool _reevaluatePosted;
    private bool _disposed;

    public LocalAlertCoordinator(
        TimeProvider time,
        ILocalAlertStore store,
        IDesktopAlertPresenter presenter,
        Func<AlertGateInput> readGate,
        Func<LocalAlertCandidate, bool> runAction,
        Action<LocalAlertLogEvent> log,
        Action<Action> post,
        Func<TimeZoneInfo>? zone = null,
        ILocalAlertOwnership? ownership = null)
    {
        _time = time;
        _store = store;
        _presenter = presenter;
        _readGate = readGate;
        _runAction = runAction;
        _log = log;
        _post = post;
        _ownership = ownership;
        _zone = zone ?? (() => TimeZoneInfo.Local);
        // Created disarmed; ticks post Pump instead of calling it, so pumping runs on the post
        // context.
        _timer = time.CreateTimer(_ => post(Pump), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        try
        {
            // No ownership object means this instance owns the store; a throwing TryAcquire means
            // it does not.
            IsOwner = ownership?.TryAcquire() ?? true;
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            IsOwner = false;
        }
        LocalAlertStoreLoad load;
        try
        {
            load = store.Load();
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            // A load failure yields an empty document marked Corrupt, so SaveDocument refuses to
            // overwrite the stored file.
            load = new LocalAlertStoreLoad(new LocalAlertDocument(), LocalAlertStoreStatus.Corrupt, "read_failed");
        }
        _document = load.Document;
        StoreStatus = load.Status;
        StoreReason = load.Reason;
        if (StoreStatus != LocalAlertStoreStatus.Ok)
            Emit("store", "store_error", StoreReason, persist: false);
        if (!IsOwner)
            Emit("owner", "not_owner", "other_session", persist: false);
    }

    /// <summary>
    /// Null means no deadline, e.g. Earliest(null, 10:05) is 10:05 and Earliest(10:00, 10:05) is
    /// 10:00.
    /// </summary>
    private static DateTimeOffset? Earliest(DateTimeOffset? a, DateTimeOffset? b) => a is null ? b : b is null ? a : a < b ? a : b;

    public event EventHandler? Changed;

    public LocalAlertStoreStatus StoreStatus { get; private set; }
    public string StoreReason { get; private set; } = string.Empty;
    public LocalAlertPreferences Preferences => _document.Settings;
    public int MutedDisplayCount => _document.MutedDisplays.Count;
    public IReadOnlyList<LocalAlertHistoryRecord> History => _document.History;
    public bool WantsForegroundEvents => _wantsForeground;
    public bool IsShowing => _showing is not null;
    public bool IsOwner { get; }
    public bool IsFaulted { get; private set; }

    public void SetUpdateFacts(UpdateAlertFacts? facts)
    {
        if (Equals(_update, facts)) return;
        _update = facts;
        Pump();
    }

    public void SetDisplays(IReadOnlyList<DisplayHardwareInfo> displays)
    {
        // Compared element by element, so a new list holding equal entries does not trigger a
        // pump.
        if (_displays.SequenceEqual(displays)) return;
        _displays = displays;
        Pump();
    }

    public void SetSubscription(SubscriptionAlertFacts? facts)
    {
        if (Equals(_subscription, facts)) return;
        _subscription = facts;
        Pump();
    }

    public void SetDisplayWorkActive(bool active)
    {
        if (_displayWorkActive == active) return;
        _displayWorkActive = active;
        Pump();
    }

    public void Reevaluate() => Pump();

    /// <summary>
    /// Coalesces requests so at most one posted pump is pending; if posting throws, the flag is
    /// reset so later requests can post again.
    /// </summary>
    public void RequestReevaluate()
    {
        if (_disposed || _reevaluatePosted) return;
        _reevaluatePosted = true;
        try
        {
            _post(() =>
            {
                _reevaluatePosted = false;
                Pump();
            });
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            _reevaluatePosted = false;
        }
    }

    /// <summary>
    /// Ignored for non-owners. Disabling drops a pending sample and all queued demos, which are not
    /// restored on re-enabling; stored records are untouched.
    /// </summary>
    public void UpdatePreferences(Action<LocalAlertPreferences> change)
    {
        if (!IsOwner) return;
        var wasEnabled = _document.Settings.Enabled;
        change(_document.Settings);
        if (wasEnabled && !_document.Settings.Enabled)
        {
            _sampleDue = null;
            _demos.Clear();
            _demoDue = null;
        }
        SaveDocument();
        RaiseChanged();
        Pump();
    }

    /// <summary>
    /// Also deletes records in state "muted", so cards for those displays become eligible again.
    /// </summary>
    public void ClearMutedDisplays()
    {
        if (!IsOwner) return;
        if (_document.MutedDisplays.Count == 0) return;
        _document.MutedDisplays.Clear();
        foreach (var key in _document.Records.Where(pair => pair.Value.State == "muted").Select(pair => pair.Key).ToList())
            _document.Records.Remove(key);
        SaveDocument();
        RaiseChanged();
        Pump();
    }

    /// <summary>
    /// E.g. accepted at 12:00:00 makes the sample due at 12:00:10; a call at 12:00:45 returns
    /// false; one at 12:01:00 is accepted because the gap is not less than a minute.
    /// </summary>
    public bool RequestSample()
    {
        var now = _time.GetUtcNow();
        if (_disposed || !IsOwner || IsFaulted || !_document.Settings.Enabled ||
            _lastSampleRequest is { } previous && now - previous < SampleSpacing)
        {
            return false;
        }
        _lastSampleRequest = now;
        _sampleDue = now + SampleDelay;
        Pump();
        return true;
    }

    /// <summary>
    /// Demos are made synthetic and exempt from limits; _demoDue is only set when unset, so later
    /// injections join the queue without moving its start. They wait while alerts are disabled
    /// because Collect returns nothing then.
    /// </summary>
    public void InjectDemo(IEnumerable<LocalAlertCandidate> candidates)
    {
        foreach (var candidate in candidates) _demos.Enqueue(candidate with { Synthetic = true, ExemptFromLimits = true });
        _demoDue ??= _time.GetUtcNow() + SampleDelay;
        Pump();
    }

    /// <summary>
    /// Clears a fault and saves an empty document straight through the store, bypassing
    /// SaveDocument, so it works even when the store is Corrupt.
    /// </summary>
    public void ResetStore()
    {
        if (!IsOwner) return;
        IsFaulted = false;
        _document = new LocalAlertDocument();
        if (_store.TrySave(_document, out var writeReason))
        {
            StoreStatus = LocalAlertStoreStatus.Ok;
            StoreReason = string.Empty;
            Emit("store", "store_reset", string.Empty);
        }
        else
        {
            StoreStatus = LocalAlertStoreStatus.WriteFailed;
            StoreReason = writeReason;
            Emit("store", "store_error", writeReason, persist: false);
        }
        RaiseChanged();
        Pump();
    }

    /// <summary>
    /// The timer is disposed first so no tick follows; a showing card is withdrawn without touching
    /// its record, and ownership errors are ignored.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _timer.Dispose();
        if (_showing is not null)
        {
            _showing = null;
            TryWithdraw();
        }
        try { _ownership?.Dispose(); }
        catch (Exception exception) when (exception is not OutOfMemoryException) { }
    }

    /// <summary>
    /// Any exception faults the coordinator, after which every later pump returns at once until
    /// ResetStore clears the fault.
    /// </summary>
    private void Pump()
    {
        if (_disposed || IsFaulted) return;
        if (_pumping)
        {
            _pumpAgain = true;
            return;
        }
        _pumping = true;
        try
        {
            do
            {
                _pumpAgain = false;
                PumpOnce();
            } while (_pumpAgain && !_disposed);
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            Fault();
        }
        finally
        {
            _pumping = false;
        }
    }

    private void PumpOnce()
    {
        var now = _time.GetUtcNow();
        var candidates = Collect(now, out var nextDue);
        var showing = _showing;
        // A showing card whose key no longer appears among the candidates has had its condition
        // resolved.
        if (showing is not null && !candidates.Any(candidate => candidate.DedupeKey == showing.DedupeKey))
            Withdraw(showing, "resolved");

        // Eligibility also pulls snooze expiry times into nextDue; the sort is stable, so equal
        // priorities keep collection order: update, display, membership, sample, demo.
        var eligible = candidates
            .Where(candidate => IsEligible(candidate, now, ref nextDue))
            .OrderByDescending(candidate => candidate.Priority)
            .ToList();
        SetWantsForeground(_showing is not null || eligible.Count > 0);

        var current = _showing;
        // While a card is up nothing new is shown; an unsafe gate withdraws it, requires a settle
        // and loops so it is reconsidered.
        if (current is not null)
        {
            var state = ReadGate(now, ref nextDue);
            if (state.State != AlertGateState.Safe)
            {
                Withdraw(current, state.Reason);
                _needsSettle = true;
                _settleUntil = null;
                _pumpAgain = true;
            }
            Arm(nextDue, now);
            return;
        }
        if (eligible.Count == 0)
        {
            _needsSettle = false;
            _settleUntil = null;
            Arm(nextDue, now);
            return;
        }

        var gate = ReadGate(now, ref nextDue);
        // Unsafe gate: every eligible card waits, and each key logs "deferred" once.
        if (gate.State != AlertGateState.Safe)
        {
            _needsSettle = true;
            _settleUntil = null;
            foreach (var candidate in eligible.Where(candidate => _deferredLogged.Add(candidate.DedupeKey)))
                Emit(candidate.RuleId, "deferred", gate.Reason, persist: true);
            Arm(nextDue, now);
            return;
        }
        // E.g. gate safe at 09:00 gives settleUntil 09:02 and a timer for 09:02; an unsafe gate
        // before then clears it, so the wait restarts.
        if (_needsSettle)
        {
            _settleUntil ??= now + SettleDelay;
            if (now < _settleUntil.Value)
            {
                nextDue = Earliest(nextDue, _settleUntil);
                Arm(nextDue, now);
                return;
            }
            _needsSettle = false;
            _settleUntil = null;
        }

        // A null result means non-exempt cards may show now; otherwise only exempt ones pass and
        // the timer waits for allowedAt.
        var allowedAt = LocalAlertLimits.NextAllowed(ShownEntries(), now);
        var next = eligible.FirstOrDefault(candidate => candidate.ExemptFromLimits || allowedAt is null);
        if (next is null)
        {
            nextDue = Earliest(nextDue, allowedAt);
            foreach (var candidate in eligible.Where(candidate => _limitedLogged.Add(candidate.DedupeKey)))
                Emit(candidate.RuleId, "rate_limited", "limit", persist: true);
            Arm(nextDue, now);
            return;
        }
        Present(next, now);
        // After a failed present, loop again: the candidate now has a "failed" record or was
        // consumed, so the next one is tried.
        if (_showing is null) _pumpAgain = true;
        Arm(nextDue, now);
    }

    /// <summary>
    /// Non-owners collect nothing. With the store not Ok, only sample and demo cards are collected.
    /// </summary>
    private List<LocalAlertCandidate> Collect(DateTimeOffset now, out DateTimeOffset? nextDue)
    {
        nextDue = null;
        var candidates = new List<LocalAlertCandidate>();
        if (!IsOwner) return candidates;
        var settings = _document.Settings;
        if (StoreStatus == LocalAlertStoreStatus.Ok)
        {
            // An open update modal marks the update key "seen_in_app" even while alerts are
            // disabled, which blocks the desktop card for that key.
            if (_update is { ModalOpen: true } && LocalAlertRules.UpdateKey(_update) is { } key &&
                (!_document.Records.TryGetValue(key, out var record) || record.State == "snoozed"))
            {
                SetRecord(key, "seen_in_app", now);
                SaveDocument();
            }
        }
        if (!settings.Enabled) return candidates;
        if (StoreStatus == LocalAlertStoreStatus.Ok)
        {
            if (settings.Updates)
            {
                var update = LocalAlertRules.Update(_update, now, out var due);
                nextDue = Earliest(nextDue, due);
                if (update is not null) candidates.Add(update);
            }
            if (settings.Display && !_displayWorkActive)
                candidates.AddRange(LocalAlertRules.Display(_displays, _document.MutedDisplays));
            if (settings.Membership)
            {
                var membership = LocalAlertRules.Subscription(_subscription, now, out var due);
                nextDue = Earliest(nextDue, due);
                if (membership is not null) candidates.Add(membership);
            }
        }
        // The sample stays a candidate from its due time until ConsumeSynthetic clears it.
        if (_sampleDue is { } sample)
        {
            if (sample <= now) candidates.Add(new LocalAlertCandidate(LocalAlertKind.Sample, "sample") { Synthetic = true, ExemptFromLimits = true });
            else nextDue = Earliest(nextDue, sample);
        }
        if (_demoDue is { } demo && _demos.Count > 0)
        {
            if (demo <= now) candidates.Add(_demos.Peek());
            else nextDue = Earliest(nextDue, demo);
        }
        return candidates;
    }

    /// <summary>
    /// The showing card is excluded, and synthetic cards skip records. Any record other than an
    /// expired snooze blocks: a snooze set at 10:00 blocks until 10:00 next day and feeds that time
    /// into nextDue.
    /// </summary>
    private bool IsEligible(LocalAlertCandidate candidate, DateTimeOffset now, ref DateTimeOffset? nextDue)
    {
        if (_showing?.DedupeKey == candidate.DedupeKey) return false;
        if (candidate.Synthetic) return true;
        if (!_document.Records.TryGetValue(candidate.DedupeKey, out var record)) return true;
        if (record.State != "snoozed" || record.SnoozeUntilMs is not { } untilMs) return false;
        var until = DateTimeOffset.FromUnixTimeMilliseconds(untilMs);
        if (until <= now) return true;
        nextDue = Earliest(nextDue, until);
        return false;
    }

    private AlertGateDecision ReadGate(DateTimeOffset now, ref DateTimeOffset? nextDue)
    {
        AlertGateInput input;
        try { input = _readGate(); }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            return new AlertGateDecision(AlertGateState.Unknown, "probe_failed");
        }
        var settings = _document.Settings;
        // Quiet hours are judged in the configured zone; a "quiet_hours" decision schedules a pump
        // at the quiet period's end.
        var local = TimeZoneInfo.ConvertTime(now, _zone());
        var quiet = settings.QuietHoursEnabled && LocalAlertLimits.IsQuiet(settings.QuietStartHour, settings.QuietEndHour, local);
        var decision = AlertGate.Decide(input with { QuietHours = quiet });
        if (decision.Reason == "quiet_hours")
            nextDue = Earliest(nextDue, LocalAlertLimits.QuietEnd(settings.QuietEndHour, local));
        return decision;
    }

    /// <summary>
    /// For real cards the "presenting" record and a shown entry are saved before display; if the
    /// save fails both are rolled back and nothing is shown.
    /// </summary>
    private void Present(LocalAlertCandidate candidate, DateTimeOffset now)
    {
        LocalAlertShownRecord? entry = null;
        if (!candidate.Synthetic)
        {
            SetRecord(candidate.DedupeKey, "presenting", now);
            entry = new LocalAlertShownRecord { AtMs = now.ToUnixTimeMilliseconds(), Exempt = candidate.ExemptFromLimits };
            _document.Shown.Add(entry);
            if (!SaveDocument())
            {
                _document.Records.Remove(candidate.DedupeKey);
                _document.Shown.Remove(entry);
                return;
            }
        }
        bool presented;
        try
        {
            var card = LocalAlertText.Build(candidate, _zone());
            // The callback captures this candidate instance, which OnClosed compares by reference.
            presented = _presenter.Show(card, outcome => OnClosed(candidate, outcome));
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            presented = false;
        }
        _deferredLogged.Remove(candidate.DedupeKey);
        _limitedLogged.Remove(candidate.DedupeKey);
        // A failed real card gets a "failed" record, which keeps it ineligible; a failed synthetic
        // card is consumed so it is not retried.
        if (!presented)
        {
            if (entry is not null) _document.Shown.Remove(entry);
            if (!candidate.Synthetic) SetRecord(candidate.DedupeKey, "failed", now);
            else ConsumeSynthetic(candidate);
            Emit(candidate.RuleId, "present_failed", "window", persist: true);
            return;
        }
        _showing = candidate;
        _showingEntry = entry;
        if (!candidate.Synthetic)
            SetRecord(candidate.DedupeKey, "shown", now);
        Emit(candidate.RuleId, "shown", string.Empty, persist: true);
    }

    /// <summary>
    /// Removing the record and shown entry keeps a withdrawn card eligible later and out of the
    /// rate limits; marking its key stops the next deferral from logging again.
    /// </summary>
    private void Withdraw(LocalAlertCandidate showing, string reason)
    {
        _showing = null;
        TryWithdraw();
        if (!showing.Synthetic)
        {
            _document.Records.Remove(showing.DedupeKey);
            if (_showingEntry is not null) _document.Shown.Remove(_showingEntry);
        }
        _showingEntry = null;
        _deferredLogged.Add(showing.DedupeKey);
        Emit(showing.RuleId, reason == "resolved" ? "resolved" : "withdrawn", reason, persist: true);
    }

    private void TryWithdraw()
    {
        try { _presenter.Withdraw(); }
        catch (Exception exception) when (exception is not OutOfMemoryException) { }
    }

    /// <summary>
    /// Late callbacks from a withdrawn or replaced card are ignored by reference identity. Record
    /// changes here are persisted by the Emit below, which saves.
    /// </summary>
    private void OnClosed(LocalAlertCandidate candidate, LocalAlertOutcome outcome)
    {
        if (_disposed || !ReferenceEquals(_showing, candidate)) return;
        _showing = null;
        _showingEntry = null;
        var now = _time.GetUtcNow();
        string result;
        switch (outcome)
        {
            case LocalAlertOutcome.Primary:
                // The record is set to "acted" before the action runs, so a failing action still
                // leaves the card closed.
                SetRecordUnlessSynthetic(candidate, "acted", now);
                bool ok;
                try { ok = _runAction(candidate); }
                catch (Exception exception) when (exception is not OutOfMemoryException) { ok = false; }
                result = ok ? "action_ok" : "action_failed";
                break;
            case LocalAlertOutcome.RemindTomorrow:
                SetRecordUnlessSynthetic(candidate, "snoozed", now, now + SnoozeDuration);
                result = "snoozed";
                break;
            case LocalAlertOutcome.DontAskDisplay:
                SetRecordUnlessSynthetic(candidate, "muted", now);
                // The display id is added once, and only for real cards that carry one.
                if (!candidate.Synthetic && candidate.DisplayStableId.Length > 0 && !_document.MutedDisplays.Contains(candidate.DisplayStableId))
                    _document.MutedDisplays.Add(candidate.DisplayStableId);
                result = "muted";
                break;
            // A timeout clears the record, so the same card can appear again.
            case LocalAlertOutcome.TimedOut:
                if (!candidate.Synthetic) _document.Records.Remove(candidate.DedupeKey);
                result = "timed_out";
                break;
            default:
                SetRecordUnlessSynthetic(candidate, "dismissed", now);
                result = "dismissed";
                break;
        }
        if (candidate.Synthetic) ConsumeSynthetic(candidate);
        Emit(candidate.RuleId, result, string.Empty, persist: true);
        // The muted display count changed, so listeners are told.
        if (outcome == LocalAlertOutcome.DontAskDisplay) RaiseChanged();
        Pump();
    }

    /// <summary>
    /// A demo is matched by reference against the queue head; the next demo becomes due at once.
    /// Otherwise a sample clears its due time.
    /// </summary>
    private void ConsumeSynthetic(LocalAlertCandidate candidate)
    {
        if (_demos.Count > 0 && ReferenceEquals(_demos.Peek(), candidate))
        {
            _demos.Dequeue();
            _demoDue = _demos.Count > 0 ? _time.GetUtcNow() : null;
        }
        else if (candidate.Kind == LocalAlertKind.Sample)
            _sampleDue = null;
    }

    private void SetRecordUnlessSynthetic(
        LocalAlertCandidate candidate,
        string state,
        DateTimeOffset now,
        DateTimeOffset? snoozeUntil = null)
    {
        if (!candidate.Synthetic) SetRecord(candidate.DedupeKey, state, now, snoozeUntil);
    }

    /// <summary>
    /// Overwrites any earlier record for the key; times are stored as Unix milliseconds.
    /// </summary>
    private void SetRecord(
        string key,
        string state,
        DateTimeOffset now,
        DateTimeOffset? snoozeUntil = null) =>
        _document.Records[key] = new LocalAlertRecord
        {
            State = state,
            AtMs = now.ToUnixTimeMilliseconds(),
            SnoozeUntilMs = snoozeUntil?.ToUnixTimeMilliseconds()
        };

    private List<LocalAlertShownEntry> ShownEntries() =>
        _document.Shown.Select(entry => new LocalAlertShownEntry(
            DateTimeOffset.FromUnixTimeMilliseconds(entry.AtMs),
            entry.Exempt)).ToList();

    /// <summary>
    /// Log errors are swallowed and history is appended in memory; persist false lets SaveDocument
    /// report its own failure without recursing into another save.
    /// </summary>
    private void Emit(string ruleId, string result, string reason, bool persist = true)
    {
        var evt = new LocalAlertLogEvent(ruleId, result, reason);
        try { _log(evt); }
        catch (Exception exception) when (exception is not OutOfMemoryException) { }
        _document.History.Add(new LocalAlertHistoryRecord
        {
            AtMs = _time.GetUtcNow().ToUnixTimeMilliseconds(),
            Rule = ruleId,
            Result = result,
            Reason = reason
        });
        if (persist) SaveDocument();
    }

    /// <summary>
    /// Trims the document with the currently open keys before each save. The store error is emitted
    /// only on the change into WriteFailed and cleared by the next successful save.
    /// </summary>
    private bool SaveDocument()
    {
        if (!IsOwner || StoreStatus == LocalAlertStoreStatus.Corrupt) return false;
        bool ok;
        string reason;
        try
        {
            var now = _time.GetUtcNow();
            var openKeys = LocalAlertRules.OpenKeys(_update, _displays, _subscription).ToHashSet(StringComparer.Ordinal);
            _document.Trim(now, key => LocalAlertRules.IsClosed(key, _update, _displays, _displayWorkActive, now), openKeys);
            ok = _store.TrySave(_document, out reason);
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            ok = false;
            reason = "write_failed";
        }
        if (ok)
        {
            if (StoreStatus == LocalAlertStoreStatus.WriteFailed)
            {
                StoreStatus = LocalAlertStoreStatus.Ok;
                StoreReason = string.Empty;
                RaiseChanged();
            }
            return true;
        }
        if (StoreStatus != LocalAlertStoreStatus.WriteFailed)
        {
            StoreStatus = LocalAlertStoreStatus.WriteFailed;
            StoreReason = reason;
            Emit("store", "store_error", StoreReason, persist: false);
            RaiseChanged();
        }
        return false;
    }

    /// <summary>
    /// E.g. next due 3 days away arms 3 days, 45 days arms 30 days, a past time arms zero to fire
    /// at once, and null disarms; the period is always infinite.
    /// </summary>
    private void Arm(DateTimeOffset? nextDue, DateTimeOffset now)
    {
        if (_disposed) return;
        var due = nextDue is null
            ? Timeout.InfiniteTimeSpan
            : nextDue.Value <= now
                ? TimeSpan.Zero
                : nextDue.Value - now > MaxTimerDue
                    ? MaxTimerDue
                    : nextDue.Value - now;
        _timer.Change(due, Timeout.InfiniteTimeSpan);
    }

    private void SetWantsForeground(bool wants)
    {
        if (_wantsForeground == wants) return;
        _wantsForeground = wants;
        RaiseChanged();
    }

    /// <summary>
    /// Stops all presenting without changing records; the timer may already be disposed, which is
    /// tolerated.
    /// </summary>
    private void Fault()
    {
        if (IsFaulted) return;
        IsFaulted = true;
        _needsSettle = false;
        _settleUntil = null;
        _showingEntry = null;
        if (_showing is not null)
        {
            _showing = null;
            TryWithdraw();
        }
        try { _timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan); }
        catch (ObjectDisposedException) { }
        _wantsForeground = false;
        Emit("coordinator", "internal_error", "exception", persist: false);
        RaiseChanged();
    }

    /// <summary>
    /// Exceptions from subscribers are swallowed so notification never faults the coordinator.
    /// </summary>
    private void RaiseChanged()
    {
        try { Changed?.Invoke(this, EventArgs.Empty); }
        catch (Exception exception) when (exception is not OutOfMemoryException) { }
    }
}
