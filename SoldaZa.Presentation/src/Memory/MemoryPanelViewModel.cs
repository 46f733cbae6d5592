/*
 * Runs a memory optimization panel. It loads its options from a settings store and writes them
 * back, shows a live memory reading card, keeps a list of applications the user can protect, and
 * describes the last result. Manual runs come from the optimize command and automatic runs come
 * from TickAsync while boost is on. Both go through RunAsync, which builds a MemoryContext from
 * the rows passed to Observe and hands it to MemoryOptimizer. Present and RenderResult turn the
 * returned status into summary text, and Record raises a MemoryOptimizationRecord. The card either
 * follows an attached shared telemetry snapshot or polls the Windows optimizer itself, and a
 * generation counter drops replies that arrive after the card was paused.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Telemetry;
using SoldaZa.Presentation.Widget;

namespace SoldaZa.Presentation.Memory;

public sealed partial class MemoryPanelViewModel : ObservableObject {
    private IWindowsMemoryOptimizer _windows; private long _cardOrigin; private long? _lastCardRead; private bool _cardVisible;
    private CancellationTokenSource? _cardRequest;
    /// <summary>
    /// _cardGeneration goes up on every pause, so a card read started before the pause cannot write
    /// telemetry afterwards. _lastBrowserReason keeps the last browser reason so the permission
    /// text survives statuses that carry no browser result.
    /// </summary>
    private int _cardGeneration; private string? _lastBrowserReason;
    /// <summary>
    /// Holds the result shown in the result area. Present replaces it only for statuses worth
    /// showing, so an automatic run or stop that did nothing leaves the previous result on screen.
    /// </summary>
    private MemoryOptimizationStatus? _lastResult; private DateTimeOffset? _lastResultTime;
    private TimeProvider _clock = TimeProvider.System;
    public MemoryCardTelemetry Telemetry { get; } = new();
    private DesktopTelemetryState? _sharedTelemetry;
    /// <summary>
    /// MonotonicMs of the last accepted shared memory sample, used to accept each sample once.
    /// </summary>
    private ulong _sharedMemoryStamp;
    public bool IsCardVisible => _cardVisible;
    public void AttachTelemetry(DesktopTelemetryState state) => _sharedTelemetry = state;
    /// <summary>
    /// Does nothing while the card is hidden. A fresh memory metric with a measurement is accepted,
    /// a paused metric pauses the card, and any other state clears the reading. For example, two
    /// snapshots both carrying MonotonicMs 5000 feed Telemetry only once.
    /// </summary>
    public void RefreshSharedTelemetry(DesktopTelemetrySnapshot snapshot) {
        if (!_cardVisible) return;
        if (snapshot[WidgetMetric.MemoryUsage].State == MetricState.Fresh
            && snapshot.Service?.Memory is { } measured) {
            if (measured.MonotonicMs == _sharedMemoryStamp) return;
            _sharedMemoryStamp = measured.MonotonicMs;
            Telemetry.Accept(measured, CardNow, _clock.GetUtcNow().ToUnixTimeMilliseconds());
        } else if (snapshot[WidgetMetric.MemoryUsage].State == MetricState.Paused) {
            Telemetry.Pause(CardNow);
        } else {
            Telemetry.ClearReading();
        }
    }
    [ObservableProperty] private MemoryHardwareInfo _hardware = MemoryHardwareInfo.Unknown;
    public ObservableCollection<MemoryApplicationChoice> ProtectedApplications { get; } = [];
    public bool HasApplicationChoices => ProtectedApplications.Count > 0;
    [ObservableProperty] private string _actionSummary = "";
    [ObservableProperty] private string _resultDetail = "";
    [ObservableProperty] private bool _isSettingsOpen;
    private readonly MemoryOptimizer _optimizer; private readonly IBrowserMemoryOptimizer _browser;
    private readonly UiSettingsStore _store;
    /// <summary>
    /// _owner is this application's own process. Context never offers it as a candidate, and the
    /// stop calls pass it to the optimizer.
    /// </summary>
    private readonly Func<uint> _foreground; private readonly ProcessRef _owner;
    private readonly Func<bool> _canUseAutomaticOptimization;
    /// <summary>
    /// Kept apart from the use check. TickAsync stops automatic work when this returns false, but
    /// when only the use check fails it just skips running. It defaults to the use check.
    /// </summary>
    private readonly Func<bool> _canRetainAutomaticOptimization;
    public bool AutomaticOptimizationAvailable => _canUseAutomaticOptimization();
    public void RefreshProductAccess() => OnPropertyChanged(nameof(AutomaticOptimizationAvailable));
    private IEnumerable<ProcessRow> _rows = Array.Empty<ProcessRow>();
    private ProcessRef? _game; private long _observed;
    private MemoryOptimizationStatus _last = new("IDLE", null, null, null, null);
    /// <summary>
    /// True once automatic work has started, so leaving boost stops it only once.
    /// </summary>
    private bool _wasBoost; public bool HasAutomaticWork => _wasBoost;
    [ObservableProperty] private bool _windowsEnabled = true;
    [ObservableProperty] private bool _browserEnabled;
    [ObservableProperty] private string _excludedApplications = "";
    [ObservableProperty] private string _statusText = "";
    [ObservableProperty] private bool _isRunning;
    public string ActionLabel => Loc.Instance[IsRunning ? "Memory.Card.Working" : "Memory.Optimize"];
    public bool CanOptimize => !IsRunning && (WindowsEnabled || BrowserEnabled);
    /// <summary>
    /// The checks run in order: browser disabled gives the optional text, then a last reason of
    /// PERMISSION_REQUIRED, then the connection state.
    /// </summary>
    public string BrowserStatusText => Loc.Instance[!BrowserEnabled ? "Memory.Card.BrowserOptional"
        : _lastBrowserReason == "PERMISSION_REQUIRED" ? "Memory.Card.BrowserPermission"
        : _browser.IsConnected ? "Memory.Card.BrowserConnected" : "Memory.Card.BrowserDisconnected"];
    public string BrowserActionLabel => Loc.Instance[_browser.IsConnected ? "Memory.Card.BrowserManage" : "Memory.Card.BrowserConnect"];
    /// <summary>
    /// Milliseconds elapsed on the injected clock since construction. All card timing, including
    /// the read throttle, uses this scale.
    /// </summary>
    private long CardNow => (long)_clock.GetElapsedTime(_cardOrigin).TotalMilliseconds;
    /// <summary>
    /// Setting the same value does nothing. Hiding the card pauses it, which also cancels a read in
    /// progress.
    /// </summary>
    public void SetCardVisible(bool visible) {
        if (_cardVisible == visible) return;
        _cardVisible = visible; OnPropertyChanged(nameof(IsCardVisible));
        if (!visible) PauseCard();
    }
    public void PauseCard() {
        _cardGeneration++;
        _cardRequest?.Cancel();
        Telemetry.Pause(CardNow);
    }
    /// <summary>
    /// When shared telemetry is attached it always wins and no poll happens. In that case the
    /// foreground flag is not checked, and only RefreshSharedTelemetry's visibility check applies.
    /// </summary>
    public async Task RefreshCardAsync(bool foreground, CancellationToken token) {
        if (_sharedTelemetry is { } shared) {
            RefreshSharedTelemetry(shared.Capture(Environment.TickCount64));
            return;
        }
        if (!_cardVisible || !foreground) { PauseCard(); return; }
        // Allows one read at a time and at most one every 3000 ms. With a last read at 10000, a
        // call at 12500 returns and a call at 13000 proceeds. The time is stored before awaiting,
        // so failed reads also count toward the limit.
        if (_cardRequest is not null || (_lastCardRead is { } previous && CardNow - previous < 3000)) return;
        _lastCardRead = CardNow;
        int generation = _cardGeneration;
        using var request = CancellationTokenSource.CreateLinkedTokenSource(token);
        // Each read is limited to two seconds and also ends when the caller's token is cancelled.
        request.CancelAfter(TimeSpan.FromSeconds(2));
        _cardRequest = request;
        try {
            var result = await _windows.ReadAsync(request.Token).ConfigureAwait(true);
            // The reply is dropped if the card was paused or hidden while the read was in flight.
            if (generation == _cardGeneration && _cardVisible)
                Telemetry.Accept(result.Before, CardNow, _clock.GetUtcNow().ToUnixTimeMilliseconds());
        } catch (Exception e) when (e is not OutOfMemoryException) { Telemetry.Pause(CardNow); } finally { _cardRequest = null; }
        // The browser connection state may have changed since the last refresh.
        OnPropertyChanged(nameof(BrowserStatusText)); OnPropertyChanged(nameof(BrowserActionLabel));
    }
    /// <summary>
    /// Builds the Windows optimizer from the pipe client and entitlement source, and replaces a
    /// null browser optimizer with an unavailable one. It uses the current process as owner and the
    /// system clock.
    /// </summary>
    public MemoryPanelViewModel(IpcClient.SoldaZaPipeClient client, Func<ReadOnlyMemory<byte>> entitlement,
        IBrowserMemoryOptimizer browser,
        UiSettingsStore store, Func<uint> foreground,
        Func<bool>? canUseAutomaticOptimization = null,
        Func<bool>? canRetainAutomaticOptimization = null)
        : this(new WindowsMemoryOptimizer(client, entitlement), browser ?? new UnavailableBrowserMemoryOptimizer(),
            store, foreground, Self(), canUseAutomaticOptimization: canUseAutomaticOptimization,
            canRetainAutomaticOptimization: canRetainAutomaticOptimization) { }
    public MemoryPanelViewModel(IWindowsMemoryOptimizer windows,
        IBrowserMemoryOptimizer browser,
        UiSettingsStore store,
        Func<uint> foreground, ProcessRef owner, TimeProvider? clock = null,
        Func<bool>? canUseAutomaticOptimization = null,
        Func<bool>? canRetainAutomaticOptimization = null) {
        _browser = browser; _store = store; _foreground = foreground; _owner = owner;
        // Automatic optimization stays unavailable unless a check is supplied.
        _canUseAutomaticOptimization = canUseAutomaticOptimization ?? (() => false);
        _canRetainAutomaticOptimization = canRetainAutomaticOptimization ?? _canUseAutomaticOptimization;
        _windows = windows; _clock = clock ?? TimeProvider.System;
        _cardOrigin = _clock.GetTimestamp();
        _optimizer = new MemoryOptimizer(_windows, _browser, _clock);
        // Assigning the loaded settings runs the change handlers, so _optimizer must already exist
        // when this happens.
        var settings = store.Load();
        WindowsEnabled = settings.WindowsMemoryEnabled;
        BrowserEnabled = settings.BrowserMemoryEnabled;
        ExcludedApplications = settings.MemoryExcludedApplications;
        // An initial IDLE status is neither manual nor an action, so no result is stored.
        // RenderResult then shows the off hint if both kinds of optimization are disabled.
        Show(new MemoryOptimizationStatus("IDLE", null, null, null, null));
    }
    /// <summary>
    /// Identifies this process by pid plus start time as a UTC file time, the same pair the process
    /// rows use.
    /// </summary>
    private static ProcessRef Self() { using var p = System.Diagnostics.Process.GetCurrentProcess();
        return new() { Pid = (uint)p.Id, ProcessStartTime = p.StartTime.ToUniversalTime().ToFileTimeUtc() }; }
    /// <summary>
    /// Replaces the process snapshot that later contexts are built from. The protection list is
    /// rebuilt only while settings are open.
    /// </summary>
    public void Observe(IEnumerable<ProcessRow> rows, ProcessRef? game) {
        _rows = rows; _game = game; _observed = _clock.GetTimestamp();
        if (IsSettingsOpen) RefreshApplicationChoices();
    }
    public async Task TickAsync(bool boost, CancellationToken token) {
        // Leaving boost, losing the retain check, or disabling both kinds of optimization stops
        // automatic work if it had started.
        if (!boost || !_canRetainAutomaticOptimization()
            || (!WindowsEnabled && !BrowserEnabled)) {
            if (_wasBoost) await StopAutomaticAsync(token).ConfigureAwait(true);
            _wasBoost = false;
            return;
        }
        // The retain check passed but the use check failed, so the current state is kept and
        // nothing new runs.
        if (!AutomaticOptimizationAvailable) {
            return;
        }
        _wasBoost = true;
        // Every boosted tick asks for a run. RunAsync ignores the request while a run is still in
        // progress.
        await RunAsync(MemoryTrigger.Automatic, token).ConfigureAwait(true);
    }
    [RelayCommand] private void CloseSettings() => IsSettingsOpen = false;
    /// <summary>
    /// Adds or removes the image name, rewrites the list one name per line in case-insensitive
    /// order, and saves. Saving also stops any current optimization.
    /// </summary>
    [RelayCommand]
    private async Task ChangeProtectionAsync(MemoryApplicationChoice? choice,
        CancellationToken token) {
        if (choice is null) return;
        var current = ExcludedNames();
        if (choice.IsProtected) current.Add(choice.ImageName); else current.Remove(choice.ImageName);
        ExcludedApplications = string.Join(Environment.NewLine,
            current.Order(StringComparer.OrdinalIgnoreCase));
        await SaveOptionsAsync(token).ConfigureAwait(true);
    }
    /// <summary>
    /// Splits on line breaks, commas and semicolons, trims and drops empty entries, keeps the first
    /// 256, and removes case-insensitive duplicates. For example, "a.exe, B.exe;\nA.EXE" gives
    /// {a.exe, B.exe}.
    /// </summary>
    private HashSet<string> ExcludedNames() =>
        ExcludedApplications.Split(['\r', '\n', ',', ';'],
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Take(256).ToHashSet(StringComparer.OrdinalIgnoreCase);
    private void RefreshApplicationChoices() {
        var exclusions = ExcludedNames();
        // Candidates are the known names among the current rows plus every excluded name,
        // deduplicated, sorted, and capped at 64.
        string[] candidates = _rows.Select(static r => r.Name)
            .Where(MemoryCandidatePolicy.IsKnownName).Concat(exclusions)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Order(StringComparer.OrdinalIgnoreCase).Take(64).ToArray();
        // Walks backwards so RemoveAt does not shift entries that have not been checked yet.
        for (int i = ProtectedApplications.Count - 1; i >= 0; i--)
            if (!candidates.Contains(ProtectedApplications[i].ImageName, StringComparer.OrdinalIgnoreCase))
                ProtectedApplications.RemoveAt(i);
        // Existing entries are updated in place rather than replaced, so bound items keep their
        // identity.
        foreach (string name in candidates) {
            var existing = ProtectedApplications.FirstOrDefault(p =>
                p.ImageName.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (existing is null) ProtectedApplications.Add(new(name, exclusions.Contains(name)));
            else existing.IsProtected = exclusions.Contains(name);
        }
        OnPropertyChanged(nameof(HasApplicationChoices));
    }
    private void Present(MemoryOptimizationStatus status, bool manual) {
        _last = status;
        if (status.Browser is { } result) _lastBrowserReason = result.Reason;
        OnPropertyChanged(nameof(BrowserStatusText)); OnPropertyChanged(nameof(BrowserActionLabel));
        // Counts as an action when any Windows outcome exists or the browser discarded or failed
        // at least one tab.
        bool acted = status.Windows?.Outcomes.Count > 0
            || (status.Browser is { } browser && (browser.Discarded > 0 || browser.Failed > 0));
        bool browserAction = status.Reason.StartsWith("BROWSER_", StringComparison.Ordinal);
        if (manual || acted || browserAction || status.Reason is "SETTINGS_FAILED" or "UNAVAILABLE") {
            _lastResult = status; _lastResultTime = _clock.GetUtcNow();
        }
        RenderResult();
    }
    private void RenderResult() {
        MemoryOptimizationStatus? status = _lastResult;
        if (status is null) {
            ActionSummary = WindowsEnabled || BrowserEnabled ? "" : Loc.Instance["Memory.Card.OffHint"];
            ResultDetail = "";
            return;
        }
        var (windowsTrimmed, browserDiscarded, failed, denied, policyFailure) = Count(status);
        ActionSummary = windowsTrimmed + browserDiscarded > 0
            ? string.Format(Loc.Instance["Memory.Card.ResultCounts"], windowsTrimmed, browserDiscarded)
            : Loc.Instance[status.Reason switch {
                "BROWSER_SETUP_OPENED" or "BROWSER_REGISTERED" => "Memory.Card.SetupOpened",
                "BROWSER_OPTIONS_OPENED" => "Memory.Card.OptionsOpened",
                "BROWSER_SETUP_FAILED" or "BROWSER_NOT_INSTALLED" or "BROWSER_REGISTRATION_FAILED"
                    or "BROWSER_MANIFEST_INVALID" => "Memory.Card.SetupIssue",
                "BROWSER_PARTIALLY_REGISTERED" => "BrowserSetup.PartialRegistration",
                "SETTINGS_FAILED" => "Memory.Card.SettingsIssue",
                "CONTEXT_CHANGED" or "CANCELLED" or "CONTEXT_UNAVAILABLE" => "Memory.Card.TryAgain",
                _ => failed > 0 || denied || policyFailure || status.Reason == "UNAVAILABLE"
                    ? "Memory.Card.TryAgain" : "Memory.Card.NothingToDo"
            }];
        ResultDetail = _lastResultTime is { } time
            ? string.Format(Loc.Instance["Memory.Card.LastAction"],
                time.ToLocalTime().ToString("HH:mm", System.Globalization.CultureInfo.CurrentCulture))
            : "";
        var before = status.Before;
        var after = status.After;
        if (before is not null && after is not null && windowsTrimmed + browserDiscarded > 0) {
            // Both values are cast to decimal before subtracting, so a drop in available memory
            // gives a negative value. For example, 4096 MiB before and 4608 MiB after shows +512.
            decimal deltaMiB = ((decimal)after.AvailableBytes - (decimal)before.AvailableBytes) / (1024m * 1024m);
            ResultDetail += " · " + string.Format(Loc.Instance["Memory.Card.MeasuredChange"], deltaMiB);
        }
        if (windowsTrimmed + browserDiscarded > 0 && (failed > 0 || denied || policyFailure))
            ResultDetail += " · " + Loc.Instance["Memory.Card.Partial"];
        StatusText = ActionSummary;
    }
    /// <summary>
    /// Denied means a Windows reason outside the benign set. PolicyFailure means a browser reason
    /// outside COMPLETED, CANCELLED and BUSY, and it counts only while the browser option is
    /// enabled.
    /// </summary>
    private (int Windows, int Browser, int Failed, bool Denied, bool PolicyFailure) Count(MemoryOptimizationStatus status) {
        string? windowsReason = status.Windows?.ReasonCode;
        string? browserReason = status.Browser?.Reason;
        return (status.Windows?.Outcomes.Count(o => o.Trimmed) ?? 0, status.Browser?.Discarded ?? 0,
            (status.Windows?.Outcomes.Count(o => o.Failed) ?? 0) + (status.Browser?.Failed ?? 0),
            windowsReason is not null and not "COMPLETED" and not "NO_ELIGIBLE_TARGETS"
                and not "NO_PHYSICAL_PRESSURE" and not "OBSERVING",
            BrowserEnabled && browserReason is not null and not "COMPLETED" and not "CANCELLED" and not "BUSY");
    }
    /// <summary>
    /// Captures foreground, exclusions and protected family at call time. Candidates are eligible
    /// rows, largest working set first, up to 256. The returned callback reports whether the
    /// context still holds: same foreground pid, same game, and for automatic runs, automatic
    /// optimization still available.
    /// </summary>
    private MemoryContext Context(bool automatic = false) {
        uint foregroundPid = _foreground();
        var foregroundRow = _rows.FirstOrDefault(p => p.Pid == foregroundPid);
        var exclusions = ExcludedNames();
        var protectedFamily = MemoryCandidatePolicy.ProtectedFamily(_rows, _game);
        ProcessRef[] candidates = _rows.Where(p => MemoryCandidatePolicy.Eligible(p.Name, p.CpuPercent, p.IoDeltaKb,
                p.Pid == foregroundPid || p.Pid == _owner.Pid || protectedFamily.Contains(p.Pid), exclusions.Contains(p.Name)))
            .OrderByDescending(static p => p.WorkingSetBytes).Take(256)
            .Select(static p => new ProcessRef { Pid = p.Pid, ProcessStartTime = p.StartTime }).ToArray();
        // The game is cloned so the callback compares against the captured value. If Observe later
        // reports a different game, the context becomes invalid.
        ProcessRef? capturedGame = _game?.Clone();
        ProcessRef? foregroundRef = foregroundRow is null ? null
            : new ProcessRef { Pid = foregroundRow.Pid, ProcessStartTime = foregroundRow.StartTime };
        return new MemoryContext(_owner, capturedGame, foregroundRef, candidates, _observed,
            () => (!automatic || AutomaticOptimizationAvailable)
                && _foreground() == foregroundPid && Equals(capturedGame, _game));
    }
    private async Task RunAsync(MemoryTrigger trigger, CancellationToken token) {
        if (IsRunning) return; IsRunning = true; MemoryOptimizationStatus? outcome = null;
        try {
            if (!WindowsEnabled && !BrowserEnabled) {
                outcome = new("DISABLED", null, null, null, null); Show(outcome); return;
            }
            // Both options on gives All, only Windows gives Windows, and only the browser gives
            // Browser.
            var scope = WindowsEnabled ? BrowserEnabled ? MemoryScope.All : MemoryScope.Windows : MemoryScope.Browser;
            outcome = await _optimizer.OptimizeMemory(scope, trigger, Context(trigger == MemoryTrigger.Automatic), token).ConfigureAwait(true);
            Show(outcome, trigger == MemoryTrigger.Manual);
        } catch (OperationCanceledException) { outcome = new("CANCELLED", null, null, null, null); Show(outcome); }
        catch (Exception) { outcome = new("UNAVAILABLE", null, null, null, null); Show(outcome); }
        finally { IsRunning = false; if (outcome is not null) Record(outcome, trigger); }
    }
    public event EventHandler<MemoryOptimizationRecord>? Recorded;
    public MemoryOptimizationRecord? LastManual { get; private set; }
    public MemoryOptimizationRecord? LastAutomatic { get; private set; }
    public bool BrowserConnected => _browser.IsConnected;
    public int ProtectedApplicationCount => ExcludedNames().Count;
    /// <summary>
    /// An automatic run with nothing trimmed, discarded or failed is not recorded. Otherwise the
    /// status is reduced to a result word, up to three trimmed process names, and a rounded MiB
    /// change.
    /// </summary>
    private void Record(MemoryOptimizationStatus status, MemoryTrigger trigger) {
        var counts = Count(status);
        if (trigger == MemoryTrigger.Automatic && counts.Windows + counts.Browser + counts.Failed == 0) return;
        bool policyFailure = counts.Failed > 0 || counts.Denied || counts.PolicyFailure;
        // Runs that ended as unavailable, cancelled or with a changed context count as failures
        // even when no per-target failure was reported.
        if (!policyFailure && status.Reason is "UNAVAILABLE" or "CANCELLED"
            or "CONTEXT_CHANGED" or "CONTEXT_UNAVAILABLE") policyFailure = true;
        // DISABLED gives disabled. Some trimmed or discarded work gives partial or ok. No work
        // gives failed or nothing_to_do.
        string result = status.Reason == "DISABLED" ? "disabled"
            : counts.Windows + counts.Browser > 0 ? policyFailure ? "partial" : "ok"
            : policyFailure ? "failed" : "nothing_to_do";
        // Trimmed targets are matched to current rows by pid and start time. Targets no longer
        // listed are dropped, and names are deduplicated case-insensitively.
        var bounded = status.Windows?.Outcomes.Where(o => o.Trimmed && o.Target is not null)
            .Select(o => _rows.FirstOrDefault(p => p.Pid == o.Target!.Pid && p.StartTime == o.Target.ProcessStartTime)?.Name)
            .OfType<string>().Distinct(StringComparer.OrdinalIgnoreCase).Take(3).ToArray() ?? [];
        long? deltaMiB = status.Before is not null && status.After is not null
            ? (long)Math.Round(((decimal)status.After.AvailableBytes - (decimal)status.Before.AvailableBytes) / (1024m * 1024m)) : null;
        var record = new MemoryOptimizationRecord(
            trigger, result, status.Reason, _clock.GetLocalNow(), counts.Windows, counts.Browser,
            counts.Failed, deltaMiB, bounded,
            status.PhysicalPressure, status.CommitPressure);
        if (trigger == MemoryTrigger.Manual) LastManual = record; else LastAutomatic = record;
        // Exceptions thrown by subscribers are swallowed so they cannot break a run's finally
        // path.
        try { Recorded?.Invoke(this, record); } catch (Exception e) when (e is not OutOfMemoryException) { }
    }
    [RelayCommand(CanExecute = nameof(CanOptimize))]
    private Task OptimizeAsync(CancellationToken token) => RunAsync(MemoryTrigger.Manual, token);
    /// <summary>
    /// Reloads the stored settings so other fields are kept, writes the three memory fields, and
    /// passes the browser flag on. It then stops optimization so the new options apply from the
    /// next run. Cancellation propagates, and any other failure shows SETTINGS_FAILED.
    /// </summary>
    [RelayCommand] private async Task SaveOptionsAsync(CancellationToken token) {
        try {
            var s = _store.Load(); s.WindowsMemoryEnabled = WindowsEnabled; s.BrowserMemoryEnabled = BrowserEnabled;
            s.MemoryExcludedApplications = ExcludedApplications; _store.Save(s);
            _browser.SetEnabled(BrowserEnabled);
            await StopAsync(token).ConfigureAwait(true);
        } catch (Exception e) when (e is not OperationCanceledException) {
            Show(new MemoryOptimizationStatus("SETTINGS_FAILED", null, null, null, null));
        }
    }
    /// <summary>
    /// The returned reason is shown as-is. Reasons starting with BROWSER_ are kept by Present as
    /// the displayed result.
    /// </summary>
    [RelayCommand] private async Task ConfigureBrowserAsync(CancellationToken token) {
        try {
            string reason = await _browser.ConfigureAsync(token).ConfigureAwait(true);
            Show(new(reason, null, null, null, null), false);
        } catch (Exception e) when (e is not OperationCanceledException) {
            Show(new MemoryOptimizationStatus("BROWSER_SETUP_FAILED", null, null, null, null), false);
        }
    }
    public async Task StopAsync(CancellationToken token) {
        await _optimizer.StopMemoryOptimization(_owner, token).ConfigureAwait(true);
        Show(_optimizer.GetMemoryOptimizationStatus(), false);
    }
    public async Task StopAutomaticAsync(CancellationToken token) {
        // Cleared before awaiting, so a failed stop is not retried on every later tick.
        _wasBoost = false;
        await _optimizer.StopAutomaticOptimization(_owner, token).ConfigureAwait(true);
        Show(_optimizer.GetMemoryOptimizationStatus(), false);
    }
    private void Show(MemoryOptimizationStatus status, bool manual = false) { Present(status, manual); }
    /// <summary>
    /// An empty property name tells bindings that every property changed, so localized texts are
    /// read again.
    /// </summary>
    public void RefreshLanguage() { Telemetry.Refresh(); RenderResult(); OnPropertyChanged(string.Empty); }
    partial void OnIsSettingsOpenChanged(bool value) { if (value) RefreshApplicationChoices(); }
    partial void OnWindowsEnabledChanged(bool value) { OptimizeCommand.NotifyCanExecuteChanged(); RenderResult(); }
    /// <summary>
    /// Browser text, command availability and the off hint all depend on this flag.
    /// </summary>
    partial void OnBrowserEnabledChanged(bool value) {
        OnPropertyChanged(nameof(BrowserStatusText)); OptimizeCommand.NotifyCanExecuteChanged(); RenderResult();
    }
    partial void OnIsRunningChanged(bool value) { OnPropertyChanged(nameof(ActionLabel)); OptimizeCommand.NotifyCanExecuteChanged(); }
}
