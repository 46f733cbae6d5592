namespace SoldaZa.Presentation.Feedback;

/// <summary>
/// Owns the durable feedback outbox of the signed-in account: a manual report is stored, then
/// sent at once; automatic diagnostics are stored only while the user consents, and sent by
/// <see cref="PulseAsync"/>. Failed sends stay queued with a growing retry delay; entries of other
/// accounts stay stored but are never sent with this account's token.
/// </summary>
public sealed class FeedbackCoordinator : IDisposable
{
    internal const int QueueLimit = 20;
    internal const int SampleLimit = 64;
    internal const int MaxAttempts = 8;
    /// <summary>Automatic records older than this, or more than the skew ahead, are malformed.</summary>
    internal static readonly TimeSpan RecordAge = TimeSpan.FromDays(7), RecordSkew = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan[] RetryDelays =
        [TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(10), TimeSpan.FromHours(1)];

    private readonly Func<FeedbackSession?> _session;
    private readonly IFeedbackOutboxStore _store;
    private readonly FeedbackSystemInfo _system;
    private readonly Action<Action>? _post;
    private readonly Func<Uri, IFeedbackApi> _apiFactory;
    private readonly TimeProvider _time;
    private readonly object _gate = new();
    private List<FeedbackQueueEntry> _entries = [];
    private List<FeedbackSample> _samples = [];
    private IFeedbackApi? _api;
    private Uri? _apiOrigin;
    private string? _owner;
    private FeedbackDiagnosticScope? _scope;
    private bool _disposed;
    private Task _work = Task.CompletedTask;

    public FeedbackCoordinator(Func<FeedbackSession?> session, IFeedbackOutboxStore store, FeedbackSystemInfo system,
        bool automaticEnabled, Func<Uri, IFeedbackApi>? api = null, TimeProvider? time = null, Action<Action>? post = null)
    {
        _session = session;
        _store = store;
        _system = system;
        AutomaticEnabled = automaticEnabled;
        _apiFactory = api ?? (origin => new FeedbackApi(origin));
        _time = time ?? TimeProvider.System;
        _post = post;
        try
        {
            // Rows that no longer validate are dropped rather than sent.
            _entries = store.Load().Where(Valid).ToList();
            _samples = store.LoadSamples().Where(Valid).ToList();
        }
        catch (Exception)
        {
            AutomaticFailure = FeedbackFailure.StorageUnavailable;
        }
        _owner = _session()?.OwnerKey;
        _scope = NewScope();
    }

    public event EventHandler? Changed;

    public bool AutomaticEnabled { get; private set; }
    public bool IsSignedIn => _session() is not null;
    public bool IsBusy { get; private set; }
    public FeedbackSubmission Submission { get; private set; }
    public FeedbackFailure ManualFailure { get; private set; }
    public FeedbackFailure AutomaticFailure { get; private set; }

    /// <summary>Reports stored for the signed-in account.</summary>
    public int PendingCount { get { lock (_gate) return _entries.Count(e => e.OwnerKey == _owner); } }

    /// <summary>The account whose consent native capture runs under; null when signed out.</summary>
    public string? CurrentConsentKey => _session()?.OwnerKey;

    /// <summary>
    /// The report context failures seen now belong to; null while automatic feedback is off or
    /// nobody is signed in, so nothing is captured. A new owner or consent gives a new instance.
    /// </summary>
    public FeedbackDiagnosticScope? CaptureDiagnosticScope() => _scope;

    public void SessionChanged()
    {
        var owner = _session()?.OwnerKey;
        if (_disposed || owner == _owner) return;
        _owner = owner;
        _scope = NewScope();
        Submission = FeedbackSubmission.None;
        ManualFailure = FeedbackFailure.None;
        Publish();
        _ = PulseAsync();
    }

    /// <summary>Turning consent off discards every stored automatic report of this account.</summary>
    public void SetAutomaticEnabled(bool enabled)
    {
        if (_disposed || enabled == AutomaticEnabled) return;
        AutomaticEnabled = enabled;
        _scope = NewScope();
        if (!enabled) Mutate(entries => entries.RemoveAll(e => e.Report.IsAutomatic && e.OwnerKey == _owner));
        AutomaticFailure = FeedbackFailure.None;
        Publish();
    }

    /// <summary>
    /// Stores one automatic report at once (a crash handler may call this just before the process
    /// ends). Without consent, or for a scope that is no longer current, nothing is stored; one
    /// sample per event, component, code and app version is ever sent.
    /// </summary>
    public void RecordAutomatic(FeedbackEventCode code, FeedbackComponent component, DateTimeOffset at,
        FeedbackDiagnosticCode? diagnosticCode = null, FeedbackDiagnosticScope? scope = null)
    {
        var now = _time.GetUtcNow();
        if (at < now - RecordAge || at > now + RecordSkew) throw new ArgumentOutOfRangeException(nameof(at));
        if (_disposed || !AutomaticEnabled || _owner is not { } owner || _scope is null
            || (scope is not null && !ReferenceEquals(scope, _scope))) return;
        try
        {
            var entry = new FeedbackQueueEntry(owner, FeedbackReport.Automatic(code, component, _system, at, diagnosticCode));
            var sample = FeedbackSample.Of(entry);
            lock (_gate)
            {
                if (_samples.Contains(sample) || _entries.Any(e => e.Report.IsAutomatic && FeedbackSample.Of(e) == sample)) return;
                if (_entries.Count >= QueueLimit) throw new FeedbackException(FeedbackFailure.QueueFull);
            }
            Mutate(entries => entries.Add(entry));
            AutomaticFailure = FeedbackFailure.None;
        }
        catch (FeedbackException error)
        {
            AutomaticFailure = error.Failure;
        }
        Publish();
        if (_post is not null) _post(() => _ = PulseAsync());
    }

    public async Task SubmitManualAsync(FeedbackCategory category, string message)
    {
        if (_disposed || IsBusy) return;
        if (_owner is not { } owner) { Fail(FeedbackFailure.SessionExpired); return; }
        FeedbackQueueEntry entry;
        try
        {
            entry = new FeedbackQueueEntry(owner, FeedbackReport.Manual(category, message, _system, _time.GetUtcNow()));
            lock (_gate)
                if (_entries.Count >= QueueLimit) throw new FeedbackException(FeedbackFailure.QueueFull);
            Mutate(entries => entries.Add(entry));
        }
        catch (FeedbackException error) { Fail(error.Failure); return; }
        Submission = FeedbackSubmission.Queued;
        ManualFailure = FeedbackFailure.None;
        Publish();
        await SendAsync(entry).ConfigureAwait(true);
    }

    /// <summary>Discards this account's stored reports and their text.</summary>
    public void ClearPending()
    {
        if (_disposed) return;
        try { Mutate(entries => entries.RemoveAll(e => e.OwnerKey == _owner)); }
        catch (FeedbackException error) { Fail(error.Failure); return; }
        Submission = FeedbackSubmission.Cleared;
        ManualFailure = FeedbackFailure.None;
        Publish();
    }

    /// <summary>Sends every stored report of this account whose retry time has come, one at a time.</summary>
    public Task PulseAsync()
    {
        if (_disposed || IsBusy || _owner is null) return _work;
        return _work = DrainAsync();
    }

    private async Task DrainAsync()
    {
        while (!_disposed && Due() is { } entry)
            if (!await SendAsync(entry).ConfigureAwait(true)) return;
    }

    private FeedbackQueueEntry? Due()
    {
        var now = _time.GetUtcNow();
        lock (_gate)
            return _entries.FirstOrDefault(e => e.OwnerKey == _owner && !e.Failed && e.RetryAt <= now
                && (!e.Report.IsAutomatic || AutomaticEnabled));
    }

    /// <summary>One send; true when it settled the entry (sent or given up), false when it waits for a retry.</summary>
    private async Task<bool> SendAsync(FeedbackQueueEntry entry)
    {
        var session = _session();
        var manual = !entry.Report.IsAutomatic;
        IsBusy = true;
        Publish();
        try
        {
            if (session is null || session.OwnerKey != entry.OwnerKey || session.ExpiresAt <= _time.GetUtcNow())
                throw new FeedbackException(FeedbackFailure.SessionExpired);
            if (_api is null || _apiOrigin != session.ApiOrigin)
            {
                _api?.Dispose();
                _api = _apiFactory(session.ApiOrigin);
                _apiOrigin = session.ApiOrigin;
            }
            await _api.SendAsync(session.AccessToken, entry.Report, CancellationToken.None).ConfigureAwait(true);
            // A duplicate receipt means the server already holds this report: it counts as sent.
            Mutate(entries => entries.RemoveAll(e => e.Report.ClientEventId == entry.Report.ClientEventId));
            if (!manual) RecordSample(FeedbackSample.Of(entry));
            if (manual) { Submission = FeedbackSubmission.Sent; ManualFailure = FeedbackFailure.None; }
            else AutomaticFailure = FeedbackFailure.None;
            return true;
        }
        catch (FeedbackException error)
        {
            var attempts = entry.Attempts + 1;
            // A refusal by contract is never retried by itself; the rest wait a growing delay, or
            // the server's Retry-After when that is longer, until the attempts run out.
            var failed = error.Failure is FeedbackFailure.Rejected or FeedbackFailure.InvalidInput || attempts >= MaxAttempts;
            var delay = RetryDelays[Math.Min(attempts, RetryDelays.Length) - 1];
            if (error.RetryAfter is { } after && after > delay) delay = after;
            var retry = entry with { Attempts = attempts, RetryAt = _time.GetUtcNow() + delay, Failed = failed };
            try { Mutate(entries => { var i = entries.FindIndex(e => e.Report.ClientEventId == entry.Report.ClientEventId); if (i >= 0) entries[i] = retry; }); }
            catch (FeedbackException storage) { error = storage; }
            if (manual)
            {
                Submission = error.Failure == FeedbackFailure.Rejected ? FeedbackSubmission.Expired : FeedbackSubmission.Failed;
                ManualFailure = error.Failure;
            }
            else AutomaticFailure = error.Failure;
            return failed;
        }
        finally
        {
            IsBusy = false;
            Publish();
        }
    }

    private void RecordSample(FeedbackSample sample)
    {
        lock (_gate)
        {
            _samples.Add(sample);
            if (_samples.Count > SampleLimit) _samples.RemoveRange(0, _samples.Count - SampleLimit);
            try { _store.SaveSamples(_samples.ToList()); } catch (Exception) { AutomaticFailure = FeedbackFailure.StorageUnavailable; }
        }
    }

    /// <summary>Changes the outbox and writes it through; a failed write keeps the previous list.</summary>
    private void Mutate(Action<List<FeedbackQueueEntry>> change)
    {
        lock (_gate)
        {
            var next = _entries.ToList();
            change(next);
            try { _store.Save(next); }
            catch (Exception) { throw new FeedbackException(FeedbackFailure.StorageUnavailable); }
            _entries = next;
        }
    }

    private FeedbackDiagnosticScope? NewScope() => AutomaticEnabled && _owner is not null ? new FeedbackDiagnosticScope() : null;

    private void Fail(FeedbackFailure failure)
    {
        Submission = FeedbackSubmission.Failed;
        ManualFailure = failure;
        Publish();
    }

    private static bool Valid(FeedbackQueueEntry entry)
    {
        try { entry.Report.Validate(); return entry.OwnerKey is { Length: 64 }; }
        catch (FeedbackException) { return false; }
    }

    private static bool Valid(FeedbackSample sample)
    {
        try { sample.Validate(); return true; }
        catch (FeedbackException) { return false; }
    }

    private void Publish() => Changed?.Invoke(this, EventArgs.Empty);

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _api?.Dispose();
        _store.Dispose();
    }
}
