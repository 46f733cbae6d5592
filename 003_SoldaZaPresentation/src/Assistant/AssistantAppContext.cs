using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.GpuPolicy;

namespace SoldaZa.Presentation.Assistant;

/// <summary>
/// Rule and process operations the assistant may carry out through the background service.
/// </summary>
public interface IAssistantSystemGateway
{
    Task<IReadOnlyList<SoldaZa.Contracts.V1.Rule>> ListRulesAsync(CancellationToken cancellationToken);
    Task<SoldaZa.Contracts.V1.Rule> UpsertRuleAsync(SoldaZa.Contracts.V1.Rule rule, CancellationToken cancellationToken);
    Task DeleteRuleAsync(string ruleId, CancellationToken cancellationToken);
    Task<IReadOnlyList<AssistantProcess>> ListProcessesAsync(CancellationToken cancellationToken);
    Task SetPriorityAsync(AssistantProcess process, SoldaZa.Contracts.V1.PriorityClass priority, CancellationToken cancellationToken);
    Task SetCpuSetsAsync(AssistantProcess process, IReadOnlyList<uint> cpuSetIds, CancellationToken cancellationToken);
    /// <summary>
    /// Terminates the given process.
    /// </summary>
    Task TerminateAsync(AssistantProcess process, CancellationToken cancellationToken);
    Task<CpuLayout> GetCpuLayoutAsync(CancellationToken cancellationToken);
    Task<SoldaZa.Contracts.V1.WatcherStateResult> GetWatcherStateAsync(CancellationToken cancellationToken);
    Task<SoldaZa.Contracts.V1.GpuOverclockState> GetGpuOverclockAsync(CancellationToken cancellationToken);
    Task<SoldaZa.Contracts.V1.GpuCalibrationState> GetGpuCalibrationAsync(CancellationToken cancellationToken);
}

public interface IAssistantAppContext
{
    AssistantStatusSnapshot CaptureStatus();

    /// <summary>
    /// Returns at most limit entries of recent actions.
    /// </summary>
    IReadOnlyList<ActionLogEntry> RecentActions(int limit);

    bool SupportsGpuPreference { get; }

    bool SkipGpuTuning { get; set; }

    void RecordAction(string processName, string actionKey, string detail);

    /// <summary>
    /// Signals that the assistant changed rules, so dependent views can refresh.
    /// </summary>
    void RulesChanged();
}

public interface IAssistantHost
{
    void RequestAssistantUpgrade();

    void OpenAccount();
}
