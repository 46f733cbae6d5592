/*
 * Applies service rules and records which processes had their priority or CPU sets changed. It
 * also loads the rule list and the CPU topology, and keeps the IPC connection current by reacting
 * once to each new connection generation. Status text for this view model and its host interfaces
 * goes through a few setters that store a StatusMessage, so OnLanguageChanged can re-render it in
 * the new language; verbatim text is not stored and stays as written. Feature-restore and
 * service-resync work each start only when their due conditions hold and no run is active, and the
 * running work is exposed as a task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SoldaZa.Contracts.V1;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Accounts;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Tweaks;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel : ObservableObject, IAssistantAppContext, IAssistantHost, ITweakHost, INetAccelHost, IMonitorHost, IAiChatHost
{
    public event EventHandler? ServiceConnectionRestored;

    /// <summary>
    /// Enabled through CanApplyRules. IsBusy covers the whole call and is cleared in finally, so a
    /// thrown exception still releases the busy state.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanApplyRules))]
    private async Task ApplyRulesAsync(CancellationToken cancellationToken)
    {
        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken);
            // Sends an empty payload; the response carries one RuleApplication per process the
            // service touched.
            var response = await _client.ApplyRulesAsync(ReadOnlyMemory<byte>.Empty, cancellationToken);
            // No applications means nothing matched, so a keyed status is shown and nothing is
            // recorded or logged.
            if (response.Applications.Count == 0)
            {
                SetRuleStatus("Status.RulesApplyEmpty");
                return;
            }

            RecordRuleApplications(response.Applications);
            // An application counts as a success only when its Error is Unspecified. Example: 5
            // applications with 2 errors give succeeded 3 and failed 2, and the summary is
            // formatted with 5, 3, 2.
            var succeeded = response.Applications.Count(app => app.Error == ErrorCode.Unspecified);
            var failed = response.Applications.Count - succeeded;
            var summary = Loc.Instance.Format("Status.RulesApplied", response.Applications.Count, succeeded, failed);
            if (failed > 0)
            {
                // Only the first failure's name, pid and error are appended; any later failures
                // appear only in the failed count.
                var firstFailure = response.Applications.First(app => app.Error != ErrorCode.Unspecified);
                summary += Loc.Instance.Format("Status.RulesAppliedFirstError", firstFailure.Name, firstFailure.Pid, DescribeError(firstFailure.Error, firstFailure.Detail));
            }
            // The summary is set verbatim, which clears _lastRuleStatus, so a later language
            // switch leaves this text unchanged.
            SetRuleStatusVerbatim(summary);
            AppendActionLog(Loc.Instance["Log.RulesTarget"], "Log.ActionRules", summary);
        }
        catch (SoldaZaServiceException exception)
        {
            // Service errors keep their code and detail so the message can be re-rendered later.
            // Any other exception passes its raw message as a format argument.
            SetRuleStatusError("Status.RulesApplyFailed", exception.Code, exception.Detail);
        }
        catch (Exception exception)
        {
            SetRuleStatus("Status.RulesApplyFailed", exception.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Writes successful rule results into _optimizations as rule-sourced entries. The row's
    /// current priority or CPU-set text is passed along with the applied value, so the row is read
    /// before it refreshes.
    /// </summary>
    private void RecordRuleApplications(IReadOnlyList<RuleApplication> applications)
    {
        Dictionary<uint, ProcessRow>? rowsByPid = null;
        foreach (var application in applications)
        {
            if (application.Error != ErrorCode.Unspecified) continue;
            var priorityApplied = application.AppliedPriority != PriorityClass.Unspecified;
            var cpuSetsApplied = application.AppliedCpuSetIds.Count > 0;
            if (!priorityApplied && !cpuSetsApplied) continue;
            // The pid lookup is built lazily, at most once, and only if some application needs it.
            // A pid shared by more than one row maps to null, so an ambiguous pid is skipped
            // rather than credited to the wrong process.
            rowsByPid ??= Processes.GroupBy(row => row.Pid)
                .ToDictionary(group => group.Key, group => group.Count() == 1 ? group.Single() : null!);
            // Skips applications whose pid has no row or more than one row.
            if (!rowsByPid.TryGetValue(application.Pid, out var row) || row is null) continue;
            if (priorityApplied)
            {
                _optimizations.RecordPriority(
                    row.Pid,
                    row.StartTime,
                    OptimizationSource.Rule,
                    row.PriorityText,
                    application.AppliedPriority);
            }

            if (cpuSetsApplied)
            {
                _optimizations.RecordCpuSets(
                    row.Pid,
                    row.StartTime,
                    OptimizationSource.Rule,
                    row.CpuSetsText,
                    application.AppliedCpuSetIds,
                    FormatCpuSets(application.AppliedCpuSetIds));
            }
        }
    }

    // Loads the rule list and replaces the editor's alternatives with the service-owned set.
    private async Task FetchRulesAsync(CancellationToken cancellationToken)
    {
        var response = await _client.ListRulesAsync(cancellationToken);
        ApplyRuleList(response.Rules);
    }

    // Sync over already-fetched data: editing selection must not start an IPC round-trip.
    internal void ApplyRuleList(IEnumerable<Rule> rules)
    {
        // The edited rule id is captured before Clear because the rebuild replaces every row. An
        // empty id means nothing was being edited, so the selection is left alone. If the edited
        // rule no longer exists, the editor resets to a new rule; otherwise the matching new row
        // is selected.
        var selectedId = _editingRuleId;
        Rules.Clear();
        foreach (var rule in rules) Rules.Add(new RuleRow(rule));
        if (selectedId.Length == 0) return;
        var selected = Rules.FirstOrDefault(row => row.RuleId == selectedId);
        if (selected is null) NewRule();
        else SelectedRule = selected;
    }

    private async Task EnsureTopologyAsync(CancellationToken cancellationToken)
    {
        var response = await _client.GetCpuTopologyAsync(cancellationToken);
        // An empty processor list returns early and leaves the existing layout, cores and usage
        // tiles untouched.
        if (response.Processors.Count == 0) return;

        _cpuLayout = CpuLayout.FromProcessors(response.Processors);
        IsHybrid = _cpuLayout.IsHybrid;
        Monitor.ApplyCpuLayout(_cpuLayout);
        SeedMachineProfileFromDisk();
        // The rule's CPU-set ids are snapshotted into a set before the toggles are rebuilt, so
        // each new toggle's IsRuleSelected reflects the current rule.
        _ruleCpuSetIds = RuleCpuSetIds().ToHashSet();
        Cores.Clear();
        CoreUsages.Clear();

        foreach (var core in _cpuLayout.Cores)
        {
            // Cores in the highest efficiency class count as performance cores. On a non-hybrid
            // CPU, Kind is empty and no tile is marked as efficiency.
            var isPerformanceCore = core.EfficiencyClass == _cpuLayout.MaxEfficiencyClass;
            var kind = IsHybrid ? (isPerformanceCore ? "P" : "E") : string.Empty;
            Cores.Add(new CoreToggle(core, isPerformanceCore) { Kind = kind, IsRuleSelected = _ruleCpuSetIds.Contains(core.CpuSetId) });
            CoreUsages.Add(new CoreUsageTile(core.LogicalIndex, IsHybrid && !isPerformanceCore));
        }

        // Runs after the rebuild so the freshly created tiles receive the current usage values.
        UpdateCoreUsageTiles();
    }

    /// <summary>
    /// Connects only when the client is not connected. It then compares ConnectionGeneration with
    /// the last generation observed, so the reconnection steps run once per generation, including
    /// when the client reconnected outside this method.
    /// </summary>
    public async Task EnsureConnectedAsync(CancellationToken cancellationToken)
    {
        var connected = false;
        if (!_client.IsConnected)
        {
            await _client.ConnectAsync(ConnectTimeout, cancellationToken);
            connected = true;
        }

        var generation = _client.ConnectionGeneration;
        if (_observedConnectionGeneration != generation)
        {
            // The first observation (stored generation 0) leaves _cleanupOnlyDue as it is. After
            // that it is cleared, unless this call itself connected during a cleanup-only attempt.
            if (_observedConnectionGeneration != 0 && (!connected || !_cleanupOnlyAttempt))
                _cleanupOnlyDue = null;
            _observedConnectionGeneration = generation;
            // Telemetry, listeners and resource protection are told about the new connection. The
            // protection attempt flag is reset so it can be tried again on this connection.
            GameTelemetry?.Coordinator.ConnectionRestored(generation);
            ServiceConnectionRestored?.Invoke(this, EventArgs.Empty);
            ResourceProtection.ResetCapability();
            _resourceProtectionOnAttempted = false;
        }
    }

    private ReadOnlyMemory<byte> ParseEntitlement() => _activeEntitlement;
    /// <summary>
    /// Tweak hosts receive an empty entitlement, whereas INetAccelHost.Entitlement returns the
    /// stored _activeEntitlement bytes.
    /// </summary>
    ReadOnlyMemory<byte> ITweakHost.Entitlement => ReadOnlyMemory<byte>.Empty;
    /// <summary>
    /// Each BeginBusy call returns a new BusyScope bound to this view model.
    /// </summary>
    IDisposable ITweakHost.BeginBusy() => new BusyScope(this);
    void ITweakHost.SetStatus(string key, params object[] args) => SetStatus(key, args);
    void ITweakHost.SetStatusError(string key, SoldaZa.Contracts.V1.ErrorCode code, string detail) => SetStatusError(key, code, detail);
    void ITweakHost.SetStatusVerbatim(string text) => SetStatusVerbatim(text);
    void ITweakHost.AppendActionLog(string target, string actionKey, string detail) => AppendActionLog(target, actionKey, detail);

    ReadOnlyMemory<byte> INetAccelHost.Entitlement => ParseEntitlement();
    bool INetAccelHost.CanUseSmartRoute => CanUseSmartRoute;
    bool INetAccelHost.HasSmartRouteLicense => ProductAccess.CanUseSmartRoute;
    bool INetAccelHost.IsSmartRouteAuthorityStopped => IsAuthorityIntegrityStopped(_onlineStatus);
    void INetAccelHost.RequestSmartRouteUpgrade() => ShowUpgrade(Loc.Instance["Freemium.SmartRoute"]);
    bool IMonitorHost.CanUseRealtimeBoost => CanUseRealtimeBoost;
    bool IMonitorHost.HasRealtimeBoostLicense => ProductAccess.CanUseRealtimeBoost;
    /// <summary>
    /// Discovery is allowed with realtime boost access. With an online license gateway, a verified
    /// system policy or a Pro-plan account also allows it; without a gateway, only the first
    /// condition applies.
    /// </summary>
    bool IMonitorHost.MayDiscoverForRecordingIntent => ProductAccess.CanUseRealtimeBoost || (_onlineLicenseGateway is not null
        ? _verifiedSystemPolicy is not null || Account?.IsProPlan == true : false);
    void IMonitorHost.RequestRealtimeBoostUpgrade() => ShowUpgrade(Loc.Instance["Freemium.RealtimeBoost"]);

    void IMonitorHost.RecordingPreferenceRequested(bool enabled)
    {
        // Ignored unless some boost is active (basic boost, an armed engine or IsBoostOn). Turning
        // recording off marks monitoring as suppressed for the boost.
        if (!(_basicBoostEnabled || _boostEngine.IsArmed || IsBoostOn)) return;
        _monitoringSuppressedDuringBoost = !enabled;
        if (enabled)
        {
            // Deliberate enabling consumes a recovery promise desired by a prior suppression.
            _restoreMonitoringOffAfterBoost = false; PersistRestoreMonitoringFlag(false);
        }
    }
    IDisposable INetAccelHost.BeginBusy() => new BusyScope(this);
    void INetAccelHost.SetStatus(string key, params object[] args) => SetStatus(key, args);
    void INetAccelHost.SetStatusError(string key, SoldaZa.Contracts.V1.ErrorCode code, string detail) => SetStatusError(key, code, detail);
    void INetAccelHost.AppendActionLog(string target, string actionKey, string detail) => AppendActionLog(target, actionKey, detail);
    IDisposable IMonitorHost.BeginBusy() => new BusyScope(this);
    void IMonitorHost.SetStatus(string key, params object[] args) => SetStatus(key, args);
    void IMonitorHost.SetStatusError(string key, SoldaZa.Contracts.V1.ErrorCode code, string detail) => SetStatusError(key, code, detail);
    void IMonitorHost.AppendActionLog(string target, string actionKey, string detail) => AppendActionLog(target, actionKey, detail);
    LineCapacity? IMonitorHost.LoadLineCapacity()
    {
        // Any load or conversion failure yields null, the same as having no saved capacity.
        try { return LineCapacity.FromSettings(UiSettingsStore.Default.Load().LineCapacity); }
        catch { return null; }
    }
    void IMonitorHost.SaveLineCapacity(LineCapacity capacity)
    {
        // Save errors are swallowed, and the caller gets no signal that the capacity was not
        // stored.
        try { var s = UiSettingsStore.Default.Load(); s.LineCapacity = capacity.ToSettings(); UiSettingsStore.Default.Save(s); }
        catch { }
    }
    string IAiChatHost.ApiKey => OpenRouterApiKey.Trim();
    /// <summary>
    /// A blank or whitespace-only model falls back to "openrouter/auto".
    /// </summary>
    string IAiChatHost.Model => AiModel.Trim() is { Length: > 0 } m ? m : "openrouter/auto";
    /// <summary>
    /// The rule-status setters route through the global setters and then mirror the result into
    /// RuleStatusText. Copying _lastStatus lets the rule line re-localize along with the main
    /// status.
    /// </summary>
    private void SetRuleStatus(string key, params object[] args)
    {
        SetStatus(key, args);
        _lastRuleStatus = _lastStatus;
        RuleStatusText = StatusText;
    }

    private void SetRuleStatusError(string key, ErrorCode code, string detail)
    {
        SetStatusError(key, code, detail);
        _lastRuleStatus = _lastStatus;
        RuleStatusText = StatusText;
    }

    private void SetRuleStatusVerbatim(string text)
    {
        SetStatusVerbatim(text);
        _lastRuleStatus = null;
        RuleStatusText = text;
    }

    private void SetStatus(string key, params object[] args)
    {
        // Storing the key and args lets OnLanguageChanged format the same message again in another
        // language.
        _lastStatus = new StatusMessage(key, args, null, null, null);
        StatusText = Loc.Instance.Format(key, args);
    }

    private void SetStatusError(string key, ErrorCode code, string detail)
    {
        // Error statuses store no args; the single format argument is rebuilt from the stored code
        // and detail.
        _lastStatus = new StatusMessage(key, [], code, null, detail);
        StatusText = Loc.Instance.Format(key, DescribeError(code, detail));
    }

    private void SetStatusShellFailure(string key, ShellActionResult result)
    {
        _lastStatus = new StatusMessage(key, [], null, result.Status, result.Detail);
        StatusText = Loc.Instance.Format(key, DescribeShellFailure(result.Status, result.Detail));
    }

    private void SetStatusVerbatim(string text)
    {
        // Clearing _lastStatus keeps a language switch from overwriting verbatim text.
        _lastStatus = null;
        StatusText = text;
    }

    private static string DescribeError(ErrorCode code, string detail)
    {
        // Example: code Unspecified with detail "timeout" yields "<localized name> [Unspecified] —
        // timeout". With an empty or null detail, the dash part is dropped.
        var description = $"{Loc.Instance[LocKeys.ForErrorCode(code)]} [{code}]";
        return string.IsNullOrEmpty(detail) ? description : $"{description} — {detail}";
    }

    private static string DescribeShellFailure(ShellActionStatus status, string detail)
    {
        var description = Loc.Instance[LocKeys.ForShellStatus(status)];
        return string.IsNullOrEmpty(detail) ? description : $"{description} — {detail}";
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        Startup?.RefreshLocalization();
        // The startup error is replaced with the localized generic message only if an error is
        // currently shown.
        if (StartupLaunchError.Length > 0)
            StartupLaunchError = Loc.Instance["Startup.PriorityFailed"];
        OnPropertyChanged(nameof(FeaturePreferenceError));
        PublishUltraBoost();
        WidgetSettings.RefreshLocalization();
        LocalAlerts.RefreshLocalization();
        ResourceProtection.RefreshLanguage();
        OnPropertyChanged(nameof(GpuCalibrationHint));
        OnPropertyChanged(nameof(GpuTuningHint));
        OnPropertyChanged(nameof(GpuCalibrationSkipText));
        // Re-render the language-aware calibration line and its evidence action on a language switch.
        if (_gpuCalibrationState is { } calibration)
        {
            GpuCalibrationText = GpuCalibrationDisplay.Format(calibration);
            GpuCalibrationButtonText = GpuCalibrationDisplay.ButtonText(calibration);
        }
        if (_lastRuleStatus is { } ruleStatus)
        {
            // The text is rebuilt from the stored code when there is one, otherwise from the
            // stored args, matching how the rule setters stored the message.
            RuleStatusText = ruleStatus.Code is { } code
                ? Loc.Instance.Format(ruleStatus.Key, DescribeError(code, ruleStatus.Detail ?? string.Empty))
                : Loc.Instance.Format(ruleStatus.Key, ruleStatus.Args);
        }
        if (_lastStatus is { } status)
        {
            // Precedence is error code, then shell status, then plain args, which mirrors the
            // three keyed setters above.
            StatusText = status.Code is { } errorCode
                ? Loc.Instance.Format(status.Key, DescribeError(errorCode, status.Detail ?? string.Empty))
                : status.ShellStatus is { } shellStatus
                    ? Loc.Instance.Format(status.Key, DescribeShellFailure(shellStatus, status.Detail ?? string.Empty))
                    : Loc.Instance.Format(status.Key, status.Args);
        }
        foreach (var row in Processes) row.RefreshLocalization();
        foreach (var row in Rules) row.RefreshLocalization();
        Tweaks.RefreshLocalization();
        Monitor.RefreshLocalization();
        var currentLanguage = Loc.Instance.CurrentLanguage;
        // SelectedLanguage is reassigned only when it is out of step with the current language.
        if (SelectedLanguage?.Code != currentLanguage)
            SelectedLanguage = Languages.FirstOrDefault(language => language.Code == currentLanguage);
        // Raises change notifications for these computed properties so bindings re-read their
        // localized text.
        OnPropertyChanged(nameof(Hardware));
        OnPropertyChanged(nameof(Clocks));
        OnPropertyChanged(nameof(Temperatures));
        OnPropertyChanged(nameof(ReadAffinityText));
        OnPropertyChanged(nameof(ReadIoPriorityText));
        OnPropertyChanged(nameof(ReadMemoryPriorityText));
        OnPropertyChanged(nameof(ReadEfficiencyModeText));
        OnPropertyChanged(nameof(ReadGpuPriorityText));
        OnPropertyChanged(nameof(ReadGpuPreferenceText));
        OnPropertyChanged(nameof(SelectedCommandLineText));
    }

    /// <summary>
    /// A boost restore is due when one was requested for startup, attempts are still below
    /// MaxBoostRestoreAttempts, and any retry time has passed by _accessTime.
    /// </summary>
    private bool BoostRestoreDue => _restoreBoostOnStartup && _boostRestoreAttempts < MaxBoostRestoreAttempts
        && (_boostRestoreRetryAt is not { } retryAt || _accessTime.GetUtcNow() >= retryAt);
    internal bool IsBoostRestorePending => _restoreBoostOnStartup;
    private void ResetBoostRestoreBudget() { _boostRestoreAttempts = 0; _boostRestoreRetryAt = null; }
    internal Task? FeatureStartupTask { get; private set; }
    public string FeaturePreferenceError => FeaturePreferenceSaveFailed ? Loc.Instance["Startup.FeatureSaveFailed"] : string.Empty;

    private void RememberFeaturePreference(bool? boost = null, bool? smartRoute = null)
    {
        // Unsaved values are merged into every save, so a failed save is retried by the next call,
        // and they are cleared only after success. Example: if saving boost=true fails, a later
        // smartRoute=false call writes both values.
        _unsavedBoostPreference = boost ?? _unsavedBoostPreference; _unsavedSmartRoutePreference = smartRoute ?? _unsavedSmartRoutePreference;
        var settings = _uiSettingsStore.Load();
        if (_unsavedBoostPreference is { } b) settings.BoostEnabled = b;
        if (_unsavedSmartRoutePreference is { } r) settings.SmartRouteEnabled = r;
        FeaturePreferenceSaveFailed = !_uiSettingsStore.TrySave(settings).Succeeded;
        if (!FeaturePreferenceSaveFailed) (_unsavedBoostPreference, _unsavedSmartRoutePreference) = (null, null);
    }
    void INetAccelHost.SmartRouteIntentChanged(bool enabled)
    {
        // A user's change of intent supersedes any startup route restore and cancels the pending
        // attempt and feature-status refresh. Only a disable is persisted here.
        _restoreSmartRouteOnStartup = false; _startupRouteAuthorization = false;
        _startupRouteSuperseded = true; _startupRouteAttempt?.Cancel();
        Account?.Session.CancelFeatureStatusRefresh();
        if (!enabled) RememberFeaturePreference(smartRoute: false);
    }
    void INetAccelHost.RememberSmartRouteEnabled(bool enabled) => RememberFeaturePreference(smartRoute: enabled);
    bool INetAccelHost.PreserveSmartRouteIntentAfterAuthorization() => _startupRouteAuthorization && StartupRouteIntentCurrent();
    /// <summary>
    /// Startup intent stays current only while it is not superseded, the startup lifetime is not
    /// cancelled, and the account session's operation generation still equals the one captured at
    /// startup.
    /// </summary>
    private bool StartupRouteIntentCurrent()
        => !_startupRouteSuperseded && !_featureStartupLifetime.IsCancellationRequested
           && Account is { } account && _startupAccountGeneration == account.Session.OperationGeneration;
    public Task RestoreFeatureStateAsync()
    {
        // The account generation is captured only on the first call; later calls just resume.
        if (!_featureStartupStarted) { _featureStartupStarted = true; _startupAccountGeneration = Account?.Session.OperationGeneration; }
        ResumeFeatureStartup();
        // Returns the startup task if one was ever started, otherwise a completed task.
        return FeatureStartupTask ?? Task.CompletedTask;
    }

    private void ResumeFeatureStartup()
    {
        // A pending service resync is tried first on every resume.
        RunServiceResync();
        // An account operation since startup invalidates the smart-route restore, which is
        // cancelled the same way as a user intent change.
        if (_featureStartupStarted && Account is { } account && _startupAccountGeneration != account.Session.OperationGeneration)
        {
            _restoreSmartRouteOnStartup = false; _startupRouteAuthorization = false; _startupRouteSuperseded = true;
            _startupRouteAttempt?.Cancel(); Account?.Session.CancelFeatureStatusRefresh();
        }
        // Nothing starts unless startup has begun and is not already running, shutdown has not
        // begun, no app update, busy state or net-accel work is in the way, and a boost restore,
        // route restore or pending authorization remains.
        if (!_featureStartupStarted || _featureStartupRunning || _featureStartupLifetime.IsCancellationRequested
            || IsAppUpdateBlocking || IsBusy || NetAccel.IsWorking
            || (!BoostRestoreDue && !_restoreSmartRouteOnStartup
                && !(_startupRouteAuthorization && NetAccel.IsAuthorizationPending))) return;
        _featureStartupRunning = true;
        // RunContinuationsAsynchronously keeps awaiters of FeatureStartupTask from running inline
        // when the completion is set.
        var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        FeatureStartupTask = completion.Task;
        // Started without awaiting; the work completes the source, which ends FeatureStartupTask.
        _ = StartFeatureWorkAsync(completion);
    }

    internal DateTimeOffset? FeatureMaintenanceAt { get; private set; }

    internal bool IsServiceResyncPending => _serviceResyncInstance is not null;
    internal Task? ServiceResyncTask { get; private set; }
    /// <summary>
    /// A resync is due while an instance is pending, attempts are below MaxServiceResyncAttempts,
    /// and any retry time has passed.
    /// </summary>
    private bool ServiceResyncDue => _serviceResyncInstance is not null && _serviceResyncAttempts < MaxServiceResyncAttempts
        && (_serviceResyncRetryAt is not { } retryAt || _accessTime.GetUtcNow() >= retryAt);

    private void RequestServiceResync(string instance)
    {
        // A new request resets the attempt budget and retry time, so the named instance starts
        // from a fresh budget.
        _serviceResyncInstance = instance; _serviceResyncWatcherDone = false; _serviceResyncAttempts = 0; _serviceResyncRetryAt = null;
        RunServiceResync();
    }

    private void RunServiceResync()
    {
        // At most one resync runs at a time. It is also held back by a blocking app update or a
        // cancelled startup lifetime.
        if (_serviceResyncRunning || !ServiceResyncDue || IsAppUpdateBlocking || _featureStartupLifetime.IsCancellationRequested) return;
        _serviceResyncRunning = true;
        var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        ServiceResyncTask = completion.Task;
        _ = ResyncServiceInstanceAsync(_serviceResyncInstance!, completion);
    }
}
