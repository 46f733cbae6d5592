/*
 * Gives the Assistant a narrow set of daemon operations: listing, upserting and deleting rules,
 * taking a process inventory and acting on processes, and reading CPU layout, watcher state, GPU
 * overclock and GPU calibration. Callers depend on the interface, and the pipe-backed
 * implementation forwards each call to the pipe client. Every implementation method first awaits
 * the supplied connection callback and only then makes its client call. Results are reshaped only
 * where the Assistant needs a different form: rule and process lists become materialized lists,
 * and the CPU topology becomes a layout.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Boost;

namespace SoldaZa.Presentation.Assistant;

/// <summary>
/// The Assistant's only access to system operations. Every method is one of the
/// daemon's pre-existing typed calls, so no write bypasses the same gating and
/// ownership checks every other surface goes through.
/// </summary>
public interface IAssistantSystemGateway
{
    Task<IReadOnlyList<Rule>> ListRulesAsync(CancellationToken cancellationToken);

    Task<Rule> UpsertRuleAsync(Rule rule, CancellationToken cancellationToken);

    Task DeleteRuleAsync(string ruleId, CancellationToken cancellationToken);

    /// <summary>A fresh process inventory from the daemon.</summary>
    Task<IReadOnlyList<AssistantProcess>> ListProcessesAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Process actions take the whole snapshot record rather than a bare pid, so the implementation
    /// can send both the pid and the start time recorded for that process.
    /// </summary>
    Task SetPriorityAsync(AssistantProcess process, PriorityClass priority, CancellationToken cancellationToken);

    Task SetCpuSetsAsync(AssistantProcess process, IReadOnlyList<uint> cpuSetIds, CancellationToken cancellationToken);

    Task TerminateAsync(AssistantProcess process, CancellationToken cancellationToken);

    Task<CpuLayout> GetCpuLayoutAsync(CancellationToken cancellationToken);

    Task<WatcherStateResult> GetWatcherStateAsync(CancellationToken cancellationToken);

    Task<GpuOverclockState> GetGpuOverclockAsync(CancellationToken cancellationToken);

    Task<GpuCalibrationState> GetGpuCalibrationAsync(CancellationToken cancellationToken);
}

/// <summary>One running process as the assistant snapshots it for a single turn.</summary>
public sealed record AssistantProcess(
    uint Pid,
    long StartTime,
    string Name,
    ulong WorkingSetBytes,
    ulong PrivateBytes,
    PriorityClass Priority,
    IReadOnlyList<uint> CpuSetIds,
    bool CpuSetsReadable);

/// <summary>Production gateway over the named pipe.</summary>
public sealed class PipeAssistantSystemGateway : IAssistantSystemGateway
{
    private readonly SoldaZaPipeClient _client;
    /// <summary>
    /// Each method calls this delegate with its own token before talking to the client; the gateway
    /// keeps no connection state of its own.
    /// </summary>
    private readonly Func<CancellationToken, Task> _ensureConnected;

    public PipeAssistantSystemGateway(SoldaZaPipeClient client, Func<CancellationToken, Task> ensureConnected)
    {
        _client = client;
        _ensureConnected = ensureConnected;
    }

    /// <summary>
    /// Copies the returned rules into a new list, so callers get a materialized collection instead
    /// of the client's result object.
    /// </summary>
    public async Task<IReadOnlyList<Rule>> ListRulesAsync(CancellationToken cancellationToken)
    {
        await _ensureConnected(cancellationToken).ConfigureAwait(true);
        var result = await _client.ListRulesAsync(cancellationToken).ConfigureAwait(true);
        return result.Rules.ToList();
    }

    public async Task<Rule> UpsertRuleAsync(Rule rule, CancellationToken cancellationToken)
    {
        await _ensureConnected(cancellationToken).ConfigureAwait(true);
        var result = await _client.UpsertRuleAsync(rule, cancellationToken).ConfigureAwait(true);
        return result.Rule;
    }

    public async Task DeleteRuleAsync(string ruleId, CancellationToken cancellationToken)
    {
        await _ensureConnected(cancellationToken).ConfigureAwait(true);
        await _client.DeleteRuleAsync(ruleId, cancellationToken).ConfigureAwait(true);
    }

    public async Task<IReadOnlyList<AssistantProcess>> ListProcessesAsync(CancellationToken cancellationToken)
    {
        await _ensureConnected(cancellationToken).ConfigureAwait(true);
        // A chat turn is a one-shot inventory without paths, GPU data or frame timing.
        var result = await _client.ListProcessesAsync(
            cancellationToken,
            includeCpuThermal: false,
            includeGpuOverclock: false,
            includeNetCounters: false,
            displayRefreshMillihertz: null,
            timing: null).ConfigureAwait(true);
        // Each daemon process becomes an AssistantProcess, and its CPU set ids are copied into a
        // new array so the snapshot does not hold the source collection.
        return result.Processes
            .Select(p => new AssistantProcess(
                p.Pid,
                p.StartTime,
                p.Name,
                p.WorkingSetBytes,
                p.PrivateBytes,
                p.Priority,
                p.CpuSetIds.ToArray(),
                p.CpuSetsReadable))
            .ToList();
    }

    public async Task SetPriorityAsync(AssistantProcess process, PriorityClass priority, CancellationToken cancellationToken)
    {
        await _ensureConnected(cancellationToken).ConfigureAwait(true);
        // The pid and start time come from the snapshot taken by ListProcessesAsync, so the call
        // targets the process as it was inventoried; an empty byte payload fills the trailing
        // argument.
        await _client.SetPriorityAsync(process.Pid, process.StartTime, priority, ReadOnlyMemory<byte>.Empty, cancellationToken)
            .ConfigureAwait(true);
    }

    public async Task SetCpuSetsAsync(AssistantProcess process, IReadOnlyList<uint> cpuSetIds, CancellationToken cancellationToken)
    {
        await _ensureConnected(cancellationToken).ConfigureAwait(true);
        // The given CPU set ids are forwarded unchanged, and this method does not check an empty
        // list.
        await _client.SetCpuSetsAsync(process.Pid, process.StartTime, cpuSetIds, ReadOnlyMemory<byte>.Empty, cancellationToken)
            .ConfigureAwait(true);
    }

    public async Task TerminateAsync(AssistantProcess process, CancellationToken cancellationToken)
    {
        await _ensureConnected(cancellationToken).ConfigureAwait(true);
        await _client.TerminateProcessAsync(process.Pid, process.StartTime, 1u, ReadOnlyMemory<byte>.Empty, cancellationToken)
            .ConfigureAwait(true);
    }

    public async Task<CpuLayout> GetCpuLayoutAsync(CancellationToken cancellationToken)
    {
        await _ensureConnected(cancellationToken).ConfigureAwait(true);
        var topology = await _client.GetCpuTopologyAsync(cancellationToken).ConfigureAwait(true);
        // Only the topology's processor list is used, and CpuLayout.FromProcessors builds the
        // returned layout from it.
        return CpuLayout.FromProcessors(topology.Processors);
    }

    public async Task<WatcherStateResult> GetWatcherStateAsync(CancellationToken cancellationToken)
    {
        await _ensureConnected(cancellationToken).ConfigureAwait(true);
        return await _client.GetWatcherStateAsync(cancellationToken).ConfigureAwait(true);
    }

    public async Task<GpuOverclockState> GetGpuOverclockAsync(CancellationToken cancellationToken)
    {
        await _ensureConnected(cancellationToken).ConfigureAwait(true);
        // There is no dedicated overclock read here: the process listing is requested with only
        // the GPU overclock flag set.
        var result = await _client.ListProcessesAsync(
            cancellationToken,
            includeCpuThermal: false,
            includeGpuOverclock: true,
            includeNetCounters: false,
            displayRefreshMillihertz: null,
            timing: null).ConfigureAwait(true);
        // Only the overclock section of the listing is returned, and its process entries are
        // discarded.
        return result.GpuOverclock;
    }

    public async Task<GpuCalibrationState> GetGpuCalibrationAsync(CancellationToken cancellationToken)
    {
        await _ensureConnected(cancellationToken).ConfigureAwait(true);
        // The calibration call with the Status action reads state without starting calibration.
        return await _client.GpuCalibrationAsync(
            new GpuCalibrationRequest { Action = GpuCalibrationAction.Status },
            ReadOnlyMemory<byte>.Empty,
            cancellationToken).ConfigureAwait(true);
    }
}
