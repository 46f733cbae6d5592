/*
 * Turns one collector sample, plus the sample before it, into a bindable row of raw counters,
 * derived percentages and rates, and display text. The constructor copies the system fields once
 * and computes every delta-based value from the previous sample's counters, so those values are
 * null when no previous sample is given. Per-process rows are built lazily from the kept sample
 * and cached. The text properties format the stored values on each read, and RefreshLocalization
 * clears the cache and re-raises their change notifications.
 */
using SoldaZa.Contracts.V1;
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Monitoring;

public sealed class MonitorSampleRow : ObservableObject
{
    /// <summary>
    /// Threshold for IsMemoryPressure: 90.0 percent used or more counts as pressure.
    /// </summary>
    public const double MemoryPressurePercent = 90.0;

    /// <summary>
    /// Kept whole only so BuildProcessRows can read its process list later; the system fields are
    /// already copied into properties.
    /// </summary>
    private readonly MonitorSample _sample;
    private readonly int _processorCount;
    /// <summary>
    /// Names that mark a process row as watched; null means no row is marked.
    /// </summary>
    private readonly IReadOnlySet<string>? _watchedNames;
    private IReadOnlyList<MonitorProcessRow>? _processes;

    public MonitorSampleRow(
        MonitorSample sample,
        MonitorSample? previous,
        int processorCount,
        IReadOnlySet<string>? watchedNames = null)
    {
        _sample = sample;
        _processorCount = processorCount;
        _watchedNames = watchedNames;
        // A sample without a system part is read through an empty instance instead of failing, so
        // every property below still gets a value.
        MonitorSystemSample system = sample.System ?? new MonitorSystemSample();
        MonitorSystemSample? previousSystem = previous?.System;
        Source = sample.Source;
        AtUnixMs = system.AtUnixMs;
        MonotonicMs = system.MonotonicMs;
        ElapsedMs = system.ElapsedMs;
        CpuTime100NsTotal = system.CpuTime100NsTotal;
        IdleTime100Ns = system.IdleTime100Ns;
        MemoryTotalBytes = system.MemoryTotalBytes;
        MemoryAvailableBytes = system.MemoryAvailableBytes;
        CommitTotalBytes = system.CommitTotalBytes;
        CommitLimitBytes = system.CommitLimitBytes;
        CpuBaseMhz = system.CpuBaseMhz;
        CpuPerfCountersActive = system.CpuPerfCountersActive;
        CpuThermalActive = system.CpuThermalActive;
        CpuPackageCelsius = MonitorMath.Celsius(system.CpuPackageCelsius, system.CpuThermalActive);
        CpuTjMaxCelsius = MonitorMath.Celsius(system.CpuTjmaxCelsius, system.CpuThermalActive);
        // Copies the reasons into a new array when thermal data is active, so the row's list does
        // not follow later changes to the sample's collection; otherwise it is empty whatever the
        // sample holds.
        ThrottleNow = system.CpuThermalActive
            ? [.. system.CpuThrottleNow]
            : Array.Empty<MonitorThrottleReason>();
        NetInterfaceCount = system.NetInterfaceCount;
        NetMonitorActive = system.NetMonitorActive;
        NetEventsDropped = system.NetEventsDropped;
        CollectorWorkingSetBytes = system.CollectorWorkingSetBytes;
        FilteredProcessCount = system.FilteredProcessCount;
        ProcessCount = sample.Processes.Count;
        // Every delta value below needs the previous sample and is null without one; system CPU
        // comes from the change in idle time over ElapsedMs across processorCount cores.
        SystemCpuPercent = previousSystem is null
            ? null
            : MonitorMath.SystemCpuPercent(
                previousSystem.IdleTime100Ns,
                system.IdleTime100Ns,
                system.ElapsedMs,
                processorCount);
        MemoryUsedPercent = MonitorMath.MemoryUsedPercent(
            system.MemoryTotalBytes,
            system.MemoryAvailableBytes);
        CommitUsedPercent = MonitorMath.CommitUsedPercent(
            system.CommitTotalBytes,
            system.CommitLimitBytes);
        CpuPerformancePercent = MonitorMath.PerformancePercent(
            system.CpuPerformancePermille,
            system.CpuPerfCountersActive);
        CpuEffectiveMhz = MonitorMath.EffectiveMhz(
            system.CpuBaseMhz,
            system.CpuPerformancePermille,
            system.CpuPerfCountersActive);
        IsCpuPerformanceLimited = MonitorMath.IsPerformanceLimited(
            system.CpuPerformanceLimitPermille,
            system.CpuPerfCountersActive);
        // Rates are flagged unusable unless both this sample and the previous one saw at least one
        // interface; a previous count of 0 and a current count of 2 still passes false.
        bool networkUsable = system.NetInterfaceCount > 0
            && previousSystem is not null
            && previousSystem.NetInterfaceCount != 0;
        NetRecvMbps = previousSystem is null
            ? null
            : MonitorMath.MegabitsPerSecond(
                previousSystem.NetRecvBytes,
                system.NetRecvBytes,
                system.ElapsedMs,
                networkUsable);
        NetSendMbps = previousSystem is null
            ? null
            : MonitorMath.MegabitsPerSecond(
                previousSystem.NetSendBytes,
                system.NetSendBytes,
                system.ElapsedMs,
                networkUsable);
        CollectorCpuPercent = previousSystem is null
            ? null
            : MonitorMath.CollectorCpuPercent(
                previousSystem.CollectorCpuTime100Ns,
                system.CollectorCpuTime100Ns,
                system.ElapsedMs,
                processorCount);
    }

    /// <summary>
    /// Rows are keyed by wall-clock timestamp, so two samples with the same AtUnixMs share a key.
    /// </summary>
    public long Key => AtUnixMs;

    public MonitorSampleSource Source { get; }

    public long AtUnixMs { get; }

    public long MonotonicMs { get; }

    public long ElapsedMs { get; }

    /// <summary>
    /// A sample with no elapsed time since its predecessor is treated as a baseline.
    /// </summary>
    public bool IsBaseline => ElapsedMs == 0;

    public long CpuTime100NsTotal { get; }

    public long IdleTime100Ns { get; }

    public ulong MemoryTotalBytes { get; }

    public ulong MemoryAvailableBytes { get; }

    public ulong CommitTotalBytes { get; }

    public ulong CommitLimitBytes { get; }

    public uint CpuBaseMhz { get; }

    public bool CpuPerfCountersActive { get; }

    public bool CpuThermalActive { get; }

    public int? CpuPackageCelsius { get; }

    public int? CpuTjMaxCelsius { get; }

    public IReadOnlyList<MonitorThrottleReason> ThrottleNow { get; }

    public uint NetInterfaceCount { get; }

    public bool NetMonitorActive { get; }

    public ulong NetEventsDropped { get; }

    public ulong CollectorWorkingSetBytes { get; }

    public uint FilteredProcessCount { get; }

    public int ProcessCount { get; }

    public double? SystemCpuPercent { get; }

    public double? MemoryUsedPercent { get; }

    public double? CommitUsedPercent { get; }

    public double? CpuPerformancePercent { get; }

    public int? CpuEffectiveMhz { get; }

    public bool? IsCpuPerformanceLimited { get; }

    public double? NetRecvMbps { get; }

    public double? NetSendMbps { get; }

    public double? CollectorCpuPercent { get; }

    /// <summary>
    /// Built on first read and cached until RefreshLocalization clears it.
    /// </summary>
    public IReadOnlyList<MonitorProcessRow> Processes => _processes ??= BuildProcessRows();

    private IReadOnlyList<MonitorProcessRow> BuildProcessRows()
    {
        var rows = new List<MonitorProcessRow>(_sample.Processes.Count);
        foreach (MonitorProcessSample process in _sample.Processes)
        {
            // The watched flag is compared to true so that a null set folds into false; a match
            // needs the exact process name.
            rows.Add(new MonitorProcessRow(
                process,
                ElapsedMs,
                _processorCount,
                NetMonitorActive,
                _watchedNames?.Contains(process.Name) == true));
        }
        return rows;
    }

    /// <summary>
    /// A null MemoryUsedPercent makes the lifted comparison false, so an unknown value never
    /// reports pressure; 92.5 gives true, 89.9 false.
    /// </summary>
    public bool IsMemoryPressure => MemoryUsedPercent >= MemoryPressurePercent;

    public string TimeText => MonitorFormat.Time(AtUnixMs);

    public string SourceText => MonitorFormat.Source(Source);

    public string SystemCpuText => MonitorFormat.Percent(SystemCpuPercent);

    public string MemoryText => MonitorFormat.Percent(MemoryUsedPercent);

    public string CommitText => MonitorFormat.Percent(CommitUsedPercent);

    public string CpuPerformanceText => MonitorFormat.Percent(CpuPerformancePercent);

    public string CpuEffectiveMhzText => MonitorFormat.Mhz(CpuEffectiveMhz);

    public string CpuTemperatureText => MonitorFormat.Celsius(CpuPackageCelsius);

    /// <summary>
    /// Shows package-of-max when both temperatures are known, only the package reading when just
    /// that is known, and the unknown text otherwise.
    /// </summary>
    public string CpuTemperatureDetailText => CpuPackageCelsius is int package && CpuTjMaxCelsius is int max
        ? Loc.Instance.Format("Monitor.TemperatureOfMaxFormat", package, max)
        : CpuPackageCelsius is int packageOnly
            ? MonitorFormat.Celsius(packageOnly)
            : MonitorFormat.Unknown;

    public string CpuThrottleText => MonitorFormat.ThrottleReasons(ThrottleNow, CpuThermalActive);

    public string NetRecvText => MonitorFormat.Mbps(NetRecvMbps);

    public string NetSendText => MonitorFormat.Mbps(NetSendMbps);

    public string CollectorCpuText => MonitorFormat.Percent(CollectorCpuPercent);

    /// <summary>
    /// A working set of zero is passed with a false flag, marking it as not reported rather than a
    /// real 0.
    /// </summary>
    public string CollectorWorkingSetText => MonitorFormat.Mebibytes(
        CollectorWorkingSetBytes,
        CollectorWorkingSetBytes != 0);

    /// <summary>
    /// The nullable flag maps to three texts: yes, no, or unknown when no value was computed.
    /// </summary>
    public string CpuLimitedText => IsCpuPerformanceLimited switch
    {
        true => Loc.Instance["Monitor.LimitedYes"],
        false => Loc.Instance["Monitor.LimitedNo"],
        _ => MonitorFormat.Unknown
    };

    public string FilteredText => Loc.Instance.Format("Monitor.FilteredFormat", FilteredProcessCount);

    /// <summary>
    /// Guarded because the counts are unsigned: total 16 GiB with 4 GiB available gives 12 GiB,
    /// while available above total gives 0 and a false flag instead of wrapping around.
    /// </summary>
    public string MemoryUsedText => MonitorFormat.Gibibytes(
        MemoryTotalBytes >= MemoryAvailableBytes ? MemoryTotalBytes - MemoryAvailableBytes : 0,
        MemoryTotalBytes > 0 && MemoryAvailableBytes <= MemoryTotalBytes);

    public string MemoryTotalText => MonitorFormat.Gibibytes(MemoryTotalBytes, MemoryTotalBytes != 0);

    /// <summary>
    /// Raises notifications for Processes and every text property; the numeric properties are fixed
    /// at construction and are not re-raised.
    /// </summary>
    public void RefreshLocalization()
    {
        // Cleared before the notifications so a binding that re-reads Processes in response gets
        // newly built rows, not the cached list.
        _processes = null;
        OnPropertyChanged(nameof(Processes));
        OnPropertyChanged(nameof(TimeText));
        OnPropertyChanged(nameof(SourceText));
        OnPropertyChanged(nameof(SystemCpuText));
        OnPropertyChanged(nameof(MemoryText));
        OnPropertyChanged(nameof(CommitText));
        OnPropertyChanged(nameof(CpuPerformanceText));
        OnPropertyChanged(nameof(CpuEffectiveMhzText));
        OnPropertyChanged(nameof(CpuTemperatureText));
        OnPropertyChanged(nameof(CpuTemperatureDetailText));
        OnPropertyChanged(nameof(CpuThrottleText));
        OnPropertyChanged(nameof(NetRecvText));
        OnPropertyChanged(nameof(NetSendText));
        OnPropertyChanged(nameof(CollectorCpuText));
        OnPropertyChanged(nameof(CollectorWorkingSetText));
        OnPropertyChanged(nameof(CpuLimitedText));
        OnPropertyChanged(nameof(FilteredText));
        OnPropertyChanged(nameof(MemoryUsedText));
        OnPropertyChanged(nameof(MemoryTotalText));
    }
}
