/*
 * Declares the main view model's state fields, which the CommunityToolkit source generator turns
 * into public properties that raise change notifications, so bound views refresh when a value is
 * set. Some fields also name other properties through NotifyPropertyChangedFor, so one assignment
 * notifies the field's own property and each listed one.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Tweaks;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel : ObservableObject, IAssistantAppContext, IAssistantHost, ITweakHost, INetAccelHost, IMonitorHost, IAiChatHost
{
    [ObservableProperty]
    private bool _isHybrid;

    [ObservableProperty]
    private AppSection _selectedSection;

    [ObservableProperty]
    private bool _isForeground;

    [ObservableProperty]
    private bool _isBoostOn;

    /// <summary>
    /// Setting SkipGpuTuning also raises change notification for IsGpuTuningEnabled and
    /// GpuTuningHint, so bindings on those recompute.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsGpuTuningEnabled))]
    [NotifyPropertyChangedFor(nameof(GpuTuningHint))]
    private bool _skipGpuTuning;

    [ObservableProperty]
    private bool _reduceGpuAfterGameCrash;

    [ObservableProperty]
    private bool _isBoostArmed;

    [ObservableProperty]
    private bool _hasActiveBoostSession;

    [ObservableProperty]
    private bool _hasAppliedGameBoost;

    [ObservableProperty]
    private string _coreTradeText;

    [ObservableProperty]
    private string _gameFrameRateText;

    [ObservableProperty]
    private string _gameFrameDetailText;

    [ObservableProperty]
    private bool _isPaused;

    [ObservableProperty]
    private bool _isRulesPanelOpen;

    /// <summary>
    /// Each read-back value from here down notifies its matching text property, so the displayed
    /// text follows the raw value; ReadSystemAffinityMask has no such link.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReadAffinityText))]
    private ulong _readAffinityMask;

    [ObservableProperty]
    private ulong _readSystemAffinityMask;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReadIoPriorityText))]
    private IoPriority _readIoPriority;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReadMemoryPriorityText))]
    private MemoryPriority _readMemoryPriority;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReadEfficiencyModeText))]
    private EfficiencyMode _readEfficiencyMode;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReadGpuPriorityText))]
    private GpuPriority _readGpuPriority;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedCommandLineText))]
    private string _selectedCommandLine;

    [ObservableProperty]
    private int _optimizedProcessCount;

    [ObservableProperty]
    private OverviewMetrics _overview;

    [ObservableProperty]
    private SystemHardwareSnapshot _hardware;

    [ObservableProperty]
    private SystemClockSnapshot _clocks;

    /// <summary>
    /// Assigning GpuOverclock notifies four dependent properties at once; a new property that reads
    /// this field needs its own NotifyPropertyChangedFor entry, or its binding goes stale.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsGpuOverclockVisible))]
    [NotifyPropertyChangedFor(nameof(IsGpuRestorePending))]
    [NotifyPropertyChangedFor(nameof(HasGpuAttention))]
    [NotifyPropertyChangedFor(nameof(GpuAttentionText))]
    private GpuOverclockInfo _gpuOverclock;

    [ObservableProperty]
    private SystemTemperatureSnapshot _temperatures;

    [ObservableProperty]
    private bool _isTelemetryStale;

    /// <summary>
    /// The generated setter compares values with the default equality comparer, so assigning a new
    /// list instance notifies, while reassigning or mutating the same instance does not.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<double> _cpuHistory;

    [ObservableProperty]
    private IReadOnlyList<double> _memoryHistory;
}
