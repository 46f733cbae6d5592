/*
 * Answers the assistant gateway interface from rules and processes kept in lists. Sample seeds a
 * CPU layout, GPU state, two rules and fourteen processes. Each interface call on rules or
 * processes first appends a text entry to Calls. Failures are thrown as SoldaZaServiceException
 * carrying an ErrorCode. Rule reads and upserts hand out clones, while process changes swap whole
 * records in place.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Boost;

namespace SoldaZa.Presentation.Assistant;

public sealed class InMemoryAssistantSystemGateway : IAssistantSystemGateway
{
    /// <summary>
    /// Sixteen fixed CPU set ids, eight per group; Sample builds its layout from them and pins the
    /// Discord rule and processes to the efficiency group.
    /// </summary>
    public static IReadOnlyList<uint> PerformanceSetIds { get; } = [256, 257, 258, 259, 260, 261, 262, 263];
    public static IReadOnlyList<uint> EfficiencySetIds { get; } = [264, 265, 266, 267, 268, 269, 270, 271];
    private readonly List<Rule> _rules = [];
    private readonly List<AssistantProcess> _processes = [];
    /// <summary>
    /// Next number for generated rule ids, shared by AddRule and UpsertRuleAsync, so numbering
    /// continues across both paths: rule-1, rule-2 and so on.
    /// </summary>
    private int _nextRule = 1;

    /// <summary>
    /// Log of interface calls in order, such as "SetPriority 4100 AboveNormal", for checking what
    /// assistant code did.
    /// </summary>
    public List<string> Calls { get; } = [];
    public CpuLayout Layout { get; set; } = CpuLayout.Empty;
    public GpuOverclockState GpuOverclock { get; set; } = new();
    public GpuCalibrationState GpuCalibration { get; set; } = new();
    /// <summary>
    /// Pids listed here make SetPriority, SetCpuSets and Terminate throw PermissionDenied, provided
    /// the process exists.
    /// </summary>
    public HashSet<uint> DeniedPids { get; } = [];
    public IReadOnlyList<Rule> Rules => _rules;
    public IReadOnlyList<AssistantProcess> Processes => _processes;

    public static InMemoryAssistantSystemGateway Sample()
    {
        // Performance ids get positions 0 to 7, a third argument of index/2 (0,0,1,1,...,3,3) and
        // a fourth of 1; efficiency ids get positions 8 to 15, third argument 4 to 11 and fourth
        // 0.
        var gateway = new InMemoryAssistantSystemGateway()
        {
            Layout = CpuLayout.FromCores(
                PerformanceSetIds.Select((id, index) => new CpuCore(id, (uint)index, (uint)index / 2, 1, 0, 0))
                    .Concat(EfficiencySetIds.Select((id, index) => new CpuCore(id, (uint)index + 8, (uint)index + 4, 0, 0, 0)))),
            GpuOverclock = new GpuOverclockState
            {
                Status = GpuOverclockStatus.Applied,
                Core = new GpuOffsetDomain { AppliedKhz = 100_000 },
            },
            GpuCalibration = new GpuCalibrationState
            {
                Profile = new GpuCalibrationProfile
                {
                    SchemaVersion = 12,
                    SelectedCoreKhz = 100_000,
                    ReadyForUse = true,
                    MeasurementCompleted = true,
                },
            },
        };
        gateway.AddRule(new Rule { MatchName = "chrome.exe", Enabled = true, Priority = PriorityClass.BelowNormal });
        var game = new Rule { MatchName = "Discord.exe", Enabled = true, ManageCpuSets = true };
        game.CpuSetIds.AddRange(EfficiencySetIds);
        gateway.AddRule(game);
        uint pid = 4100;
        void Add(string name, int mb, PriorityClass priority = PriorityClass.Normal, IReadOnlyList<uint>? sets = null)
        {
            // pid++ runs before the start time is computed, so the first entry gets pid 4100 and
            // start time 133000000000000000 + 4101. Shifting by 20 turns MiB into bytes, for
            // example 2840 << 20 = 2977955840, and this value is used for both size fields.
            gateway.AddProcess(new AssistantProcess(pid++, 133_000_000_000_000_000 + pid, name,
                (ulong)mb << 20, (ulong)mb << 20, priority, sets ?? [], true));
        }

        Add("cs2.exe", 2_840, PriorityClass.AboveNormal);
        Add("chrome.exe", 820, PriorityClass.BelowNormal);
        Add("chrome.exe", 610, PriorityClass.BelowNormal);
        Add("chrome.exe", 380, PriorityClass.BelowNormal);
        Add("chrome.exe", 220, PriorityClass.BelowNormal);
        Add("steamwebhelper.exe", 410, PriorityClass.Normal);
        Add("Discord.exe", 330, PriorityClass.Normal, EfficiencySetIds);
        Add("Discord.exe", 150, PriorityClass.Normal, EfficiencySetIds);
        Add("Spotify.exe", 260, PriorityClass.Normal);
        // CriticalProcessPolicy classes MsMpEng, explorer and csrss as System, SoldaZa.exe as
        // SoldaZa and EasyAntiCheat_EOS.exe as AntiCheat.
        Add("MsMpEng.exe", 230, PriorityClass.Normal);
        Add("explorer.exe", 190, PriorityClass.Normal);
        Add("SoldaZa.exe", 150, PriorityClass.Normal);
        Add("EasyAntiCheat_EOS.exe", 40, PriorityClass.Normal);
        Add("csrss.exe", 6, PriorityClass.Normal);
        return gateway;
    }

    /// <summary>
    /// Assigns an id only when RuleId is empty and stores the caller's own instance, unlike
    /// UpsertRuleAsync, which stores a clone.
    /// </summary>
    public void AddRule(Rule rule)
    {
        if (rule.RuleId.Length == 0)
            rule.RuleId = $"rule-{_nextRule++}";
        _rules.Add(rule);
    }

    public void AddProcess(AssistantProcess process) => _processes.Add(process);

    public Task<IReadOnlyList<Rule>> ListRulesAsync(CancellationToken cancellationToken)
    {
        Calls.Add("ListRules");
        return Task.FromResult<IReadOnlyList<Rule>>(_rules.Select(rule => rule.Clone()).ToList());
    }

    public Task<Rule> UpsertRuleAsync(Rule rule, CancellationToken cancellationToken)
    {
        Calls.Add($"UpsertRule {rule.MatchName}");
        var copy = rule.Clone();
        if (copy.RuleId.Length == 0)
            copy.RuleId = $"rule-{_nextRule++}";
        // An existing id replaces that rule in place and keeps its position; an unknown or newly
        // generated id appends.
        var index = _rules.FindIndex(existing => existing.RuleId == copy.RuleId);
        if (index >= 0)
            _rules[index] = copy;
        else
            _rules.Add(copy);
        return Task.FromResult(copy.Clone());
    }

    public Task DeleteRuleAsync(string ruleId, CancellationToken cancellationToken)
    {
        Calls.Add($"DeleteRule {ruleId}");
        // Deleting an unknown id throws InvalidArgument instead of doing nothing.
        if (_rules.RemoveAll(rule => rule.RuleId == ruleId) == 0)
            throw Error(ErrorCode.InvalidArgument);
        return Task.CompletedTask;
    }

    public Task<IReadOnlyList<AssistantProcess>> ListProcessesAsync(CancellationToken cancellationToken)
    {
        Calls.Add("ListProcesses");
        // The returned list is a snapshot: later changes replace records in _processes, so the
        // snapshot keeps the old values.
        return Task.FromResult<IReadOnlyList<AssistantProcess>>(_processes.ToList());
    }

    public Task SetPriorityAsync(AssistantProcess process, PriorityClass priority, CancellationToken cancellationToken)
    {
        Calls.Add($"SetPriority {process.Pid} {priority}");
        Replace(process, current => current with { Priority = priority });
        return Task.CompletedTask;
    }

    public Task SetCpuSetsAsync(AssistantProcess process, IReadOnlyList<uint> cpuSetIds, CancellationToken cancellationToken)
    {
        Calls.Add($"SetCpuSets {process.Pid} [{string.Join(",", cpuSetIds)}]");
        Replace(process, current => current with { CpuSetIds = cpuSetIds.ToArray() });
        return Task.CompletedTask;
    }

    public Task TerminateAsync(AssistantProcess process, CancellationToken cancellationToken)
    {
        Calls.Add($"Terminate {process.Pid}");
        Replace(process, _ => null);
        return Task.CompletedTask;
    }

    /// <summary>
    /// These four return the stored objects themselves, not copies; WatcherStateResult is new and
    /// empty on every call, and none of them log to Calls.
    /// </summary>
    public Task<CpuLayout> GetCpuLayoutAsync(CancellationToken cancellationToken) => Task.FromResult(Layout);
    public Task<WatcherStateResult> GetWatcherStateAsync(CancellationToken cancellationToken) => Task.FromResult(new WatcherStateResult());
    public Task<GpuOverclockState> GetGpuOverclockAsync(CancellationToken cancellationToken) => Task.FromResult(GpuOverclock);
    public Task<GpuCalibrationState> GetGpuCalibrationAsync(CancellationToken cancellationToken) => Task.FromResult(GpuCalibration);

    /// <summary>
    /// Matches on pid and start time together, so a record with a reused pid but another start time
    /// throws ProcessNotFound. Existence is checked before DeniedPids, and a denied call throws
    /// before change runs, leaving the list untouched. A null result from change removes the entry.
    /// </summary>
    private void Replace(AssistantProcess process, Func<AssistantProcess, AssistantProcess?> change)
    {
        var index = _processes.FindIndex(p => p.Pid == process.Pid && p.StartTime == process.StartTime);
        if (index < 0)
            throw Error(ErrorCode.ProcessNotFound);
        if (DeniedPids.Contains(process.Pid))
            throw Error(ErrorCode.PermissionDenied);
        var updated = change(_processes[index]);
        if (updated is null)
            _processes.RemoveAt(index);
        else
            _processes[index] = updated;
    }

    private static SoldaZaServiceException Error(ErrorCode code) =>
        new(new ErrorResult { Code = code, Detail = "in-memory gateway" });
}
