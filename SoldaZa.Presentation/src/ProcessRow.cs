/*
 * Keeps one process's latest ProcessInfo snapshot plus the measured values that come with it, and
 * exposes both as bindable properties. The constructor takes the first snapshot, and Update swaps
 * in each later one. Update compares old and new values field by field and raises change
 * notifications only for what actually differs. Derived properties (WorkingSetMb, the priority
 * texts, IsHot, IsOptimized) are notified together with the value they depend on.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation;

/// <summary>
/// One process of the process list. Identity (pid and start time) never changes; every snapshot
/// updates the measured values in place, so bindings and the selection survive.
/// </summary>
public sealed class ProcessRow : ObservableObject
{
    /// <summary>
    /// Compared with &gt;= on the current CPU reading, so 5.0 is hot, 4.9 is not, and null is never
    /// hot.
    /// </summary>
    public const double HotThresholdPercent = 5.0;
    /// <summary>
    /// WorkingSetMb divides by 1024 * 1024, so 52,428,800 bytes shows as 50.0.
    /// </summary>
    private const double BytesPerMegabyte = 1024.0 * 1024.0;

    /// <summary>Properties that change on every snapshot; only these are sorted live.</summary>
    public static IReadOnlySet<string> LiveMetricProperties { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        nameof(CpuPercent), nameof(CpuAveragePercent), nameof(WorkingSetMb), nameof(IoDeltaKb),
        nameof(ThreadCount), nameof(NetworkInMbps), nameof(NetworkOutMbps), nameof(GpuPercent),
    };

    /// <summary>
    /// Name, parent, thread count, working set and the priorities are read through this snapshot,
    /// so Update must compare against the old snapshot before replacing it.
    /// </summary>
    private ProcessInfo _process;
    private double? _cpuPercent;
    private double? _cpuAveragePercent;
    private string _cpuSetsText;
    private double? _ioDeltaKb;
    private bool _isRule;
    private double? _networkInMbps;
    private double? _networkOutMbps;
    private double? _gpuPercent;
    private IReadOnlyList<ProcessOptimization> _optimizations;

    public ProcessRow(
        ProcessInfo process,
        double? cpuPercent,
        double? cpuAveragePercent,
        string cpuSetsText,
        double? ioDeltaKb,
        bool isRule,
        double? networkInMbps,
        double? networkOutMbps,
        double? gpuPercent,
        IReadOnlyList<ProcessOptimization> optimizations)
    {
        _process = process;
        // Pid and StartTime are copied once here, and Update never touches them.
        Pid = process.Pid;
        StartTime = process.StartTime;
        _cpuPercent = cpuPercent;
        _cpuAveragePercent = cpuAveragePercent;
        _cpuSetsText = cpuSetsText;
        _ioDeltaKb = ioDeltaKb;
        _isRule = isRule;
        _networkInMbps = networkInMbps;
        _networkOutMbps = networkOutMbps;
        _gpuPercent = gpuPercent;
        _optimizations = optimizations;
    }

    public uint Pid { get; }
    public long StartTime { get; }
    public string Name => _process.Name;
    public uint ParentPid => _process.ParentPid;
    public uint ThreadCount => _process.ThreadCount;
    public ulong WorkingSetBytes => _process.WorkingSetBytes;
    public double WorkingSetMb => _process.WorkingSetBytes / BytesPerMegabyte;
    public string PriorityText => ProcessValueText.PriorityText(_process.Priority);
    public string IoPriorityText => ProcessValueText.IoPriorityText(_process.IoPriority);
    public string MemoryPriorityText => ProcessValueText.MemoryPriorityText(_process.MemoryPriority);
    public double? CpuPercent => _cpuPercent;
    public double? CpuAveragePercent => _cpuAveragePercent;
    public string CpuSetsText => _cpuSetsText;
    public double? IoDeltaKb => _ioDeltaKb;
    public bool IsRule => _isRule;
    public double? NetworkInMbps => _networkInMbps;
    public double? NetworkOutMbps => _networkOutMbps;
    public double? GpuPercent => _gpuPercent;
    public IReadOnlyList<ProcessOptimization> Optimizations => _optimizations;
    /// <summary>
    /// An empty list means not optimized; one or more entries means optimized.
    /// </summary>
    public bool IsOptimized => _optimizations.Count > 0;

    /// <summary>A missing CPU reading never counts as hot.</summary>
    public bool IsHot => _cpuPercent is >= HotThresholdPercent;

    public void Update(
        ProcessInfo process,
        double? cpuPercent,
        double? cpuAveragePercent,
        string cpuSetsText,
        double? ioDeltaKb,
        bool isRule,
        double? networkInMbps,
        double? networkOutMbps,
        double? gpuPercent,
        IReadOnlyList<ProcessOptimization> optimizations)
    {
        // The previous snapshot is held so that each field can be compared after _process already
        // points at the new one.
        var previous = _process;
        _process = process;
        if (previous.Name != process.Name) OnPropertyChanged(nameof(Name));
        if (previous.ParentPid != process.ParentPid) OnPropertyChanged(nameof(ParentPid));
        if (previous.ThreadCount != process.ThreadCount) OnPropertyChanged(nameof(ThreadCount));
        // WorkingSetMb is computed from the bytes, so both names are raised together.
        if (previous.WorkingSetBytes != process.WorkingSetBytes)
        {
            OnPropertyChanged(nameof(WorkingSetBytes));
            OnPropertyChanged(nameof(WorkingSetMb));
        }
        // The raw priority values are compared, but the notification uses the text property, since
        // that is what bindings read.
        if (previous.Priority != process.Priority) OnPropertyChanged(nameof(PriorityText));
        if (previous.IoPriority != process.IoPriority) OnPropertyChanged(nameof(IoPriorityText));
        if (previous.MemoryPriority != process.MemoryPriority) OnPropertyChanged(nameof(MemoryPriorityText));
        // SetProperty returns true only when the value differs. IsHot is then raised on every CPU
        // change, for example 4.0 to 6.0 and also 6.0 to 7.0.
        if (SetProperty(ref _cpuPercent, cpuPercent, nameof(CpuPercent))) OnPropertyChanged(nameof(IsHot));
        SetProperty(ref _cpuAveragePercent, cpuAveragePercent, nameof(CpuAveragePercent));
        SetProperty(ref _cpuSetsText, cpuSetsText, nameof(CpuSetsText));
        SetProperty(ref _ioDeltaKb, ioDeltaKb, nameof(IoDeltaKb));
        SetProperty(ref _isRule, isRule, nameof(IsRule));
        SetProperty(ref _networkInMbps, networkInMbps, nameof(NetworkInMbps));
        SetProperty(ref _networkOutMbps, networkOutMbps, nameof(NetworkOutMbps));
        SetProperty(ref _gpuPercent, gpuPercent, nameof(GpuPercent));
        // This is captured before the list is replaced, so the comparison below sees whether the
        // count crossed zero. For example, 0 to 2 entries raises IsOptimized, while 1 to 3 raises
        // only Optimizations.
        var wasOptimized = IsOptimized;
        if (SetProperty(ref _optimizations, optimizations, nameof(Optimizations)) && wasOptimized != IsOptimized)
            OnPropertyChanged(nameof(IsOptimized));
    }

    /// <summary>The optimization labels are localized; every binding reads them again.</summary>
    public void RefreshLocalization() => OnPropertyChanged(string.Empty);
}
