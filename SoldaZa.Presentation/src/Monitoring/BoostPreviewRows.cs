using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// One boost target as the preview shows it: name and PID so the player sees which
/// process the plan would touch, the measured load and current placement, the plan in
/// full, and why it qualifies.
/// </summary>
public sealed partial class BoostPreviewRow : ObservableObject
{
    /// <summary>
    /// CPU load feeds ReasonText and SummaryText, so changing it must notify both, or bound views
    /// show stale text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReasonText))]
    [NotifyPropertyChangedFor(nameof(SummaryText))]
    private double? _cpuPercent;

    /// <summary>
    /// Current placement feeds CurrentText and SummaryText for the same reason.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentText))]
    [NotifyPropertyChangedFor(nameof(SummaryText))]
    private string _currentCoresText;

    public BoostPreviewRow(
        Boost.BoostPlanTarget target,
        string currentCoresText,
        string targetCoresText,
        bool placementKnown = true)
    {
        // Set before anything reads CurrentText. The backing fields are assigned directly so no
        // change notifications fire during construction.
        PlacementKnown = placementKnown;
        Name = target.Target.Name;
        Pid = target.Target.Pid;
        Category = target.Category;
        IsGame = target.IsGame;
        // An empty CPU set list means the plan does not move cores, and a zero mask means it does
        // not lock them.
        MovesCores = target.TargetCpuSetIds.Count > 0;
        LocksCores = target.AffinityMask != 0;
        SetsEfficiencyMode = target.SetsEfficiencyMode;
        Priority = target.Priority;
        GpuPriority = target.GpuPriority;
        TargetCoresText = targetCoresText;
        _currentCoresText = currentCoresText;
        _cpuPercent = target.CpuPercent;
    }

    /// <summary>Executable file name, without its PID.</summary>
    public string Name { get; }

    /// <summary>Live process id of <see cref="Name"/>. The executable name alone cannot tell two instances apart.</summary>
    public uint Pid { get; }

    /// <summary>Why this process qualified as a side app.</summary>
    public SideAppCategory Category { get; }

    /// <summary>
    /// False when the current placement was not measured; the row then says it is unknown.
    /// </summary>
    public bool PlacementKnown { get; }

    /// <summary>True for the game row.</summary>
    public bool IsGame { get; }

    /// <summary>The cores the plan grants this target, as the user reads them ("0-3,8").</summary>
    public string TargetCoresText { get; }

    /// <summary>True when the plan names CPU sets for this target.</summary>
    public bool MovesCores { get; }

    /// <summary>True when the plan carries a non-zero affinity mask for this target.</summary>
    public bool LocksCores { get; }

    /// <summary>True when the plan turns on efficiency mode for this target.</summary>
    public bool SetsEfficiencyMode { get; }

    /// <summary>The priority class the plan sets; the default value means unchanged.</summary>
    public Contracts.V1.PriorityClass Priority { get; }

    /// <summary>The GPU priority the plan sets; the default value means unchanged.</summary>
    public Contracts.V1.GpuPriority GpuPriority { get; }

    /// <summary>
    /// Updates the measured load and current placement of this row in place.
    /// </summary>
    public void UpdateMeasurement(double? cpuPercent, string currentCoresText)
    {
        // Going through the generated setters raises the dependent-text notifications; setting the
        // fields directly would not.
        CpuPercent = cpuPercent;
        CurrentCoresText = currentCoresText;
    }

    /// <summary>"Name (pid)".</summary>
    public string TitleText => Loc.Instance.Format("Monitor.Boost.RowTitleFormat", Name, Pid);

    /// <summary>The current placement of this process.</summary>
    public string CurrentText => PlacementKnown
        ? (CurrentCoresText.Length > 0
            ? Loc.Instance.Format("Monitor.Boost.CurrentFormat", CurrentCoresText)
            : Loc.Instance["Monitor.Boost.CurrentDefault"])
        : Loc.Instance["Monitor.Boost.CurrentUnknown"];

    /// <summary>
    /// Lists only the actions the plan actually takes; a default priority or GPU priority counts as
    /// unchanged and is left out. If the plan does nothing, this is an empty string.
    /// </summary>
    public string PlanText
    {
        get
        {
            var parts = new List<string>(5);
            if (MovesCores) parts.Add(Loc.Instance.Format("Monitor.Boost.PlanCoresFormat", TargetCoresText));
            if (LocksCores) parts.Add(Loc.Instance["Monitor.Boost.PlanCoreLock"]);
            if (Priority != default) parts.Add(Loc.Instance.Format("Monitor.Boost.PlanPriorityFormat", Priority));
            if (GpuPriority != default) parts.Add(Loc.Instance.Format("Monitor.Boost.PlanGpuFormat", GpuPriority));
            if (SetsEfficiencyMode) parts.Add(Loc.Instance["Monitor.Boost.PlanEfficiency"]);
            return string.Join(" · ", parts);
        }
    }

    /// <summary>"Why this row" — game rows say so, side-app rows carry their CPU evidence when it is known.</summary>
    public string ReasonText
    {
        get
        {
            var reason = IsGame
                ? Loc.Instance["Monitor.Boost.RowGame"]
                : Loc.Instance[Localization.LocKeys.ForSideAppCategory(Category)];
            var load = CpuPercent is { } cpu
                ? Loc.Instance.Format("Monitor.Boost.RowCpuFormat", cpu.ToString("F1", Loc.Instance.Culture))
                : Loc.Instance["Monitor.Boost.RowCpuUnknown"];
            return reason + " · " + load;
        }
    }

    /// <summary>
    /// The single-line rendering used by <see cref="ToString"/>: identity,
    /// measurement, resulting plan, and why this row was selected.
    /// </summary>
    public string SummaryText => Loc.Instance.Format("Monitor.Boost.RowSummaryFormat", TitleText, CurrentText, PlanText, ReasonText);

    public override string ToString() => SummaryText;

    /// <summary>Raises change notifications for every derived text.</summary>
    public void RaiseDerived()
    {
        OnPropertyChanged(nameof(TitleText));
        OnPropertyChanged(nameof(CurrentText));
        OnPropertyChanged(nameof(PlanText));
        OnPropertyChanged(nameof(ReasonText));
        OnPropertyChanged(nameof(SummaryText));
    }
}

/// <summary>
/// One process the engine declined and why.
/// </summary>
public sealed class BoostDeclineRow : ObservableObject
{
    public BoostDeclineRow(Boost.BoostPlanDecline decline)
    {
        Name = decline.Name;
        Reason = decline.Reason;
    }

    /// <summary>
    /// Executable file name; may be empty, in which case only the reason is shown.
    /// </summary>
    public string Name { get; }

    public Boost.BoostDeclineReason Reason { get; }

    public string ReasonText => Loc.Instance[Localization.LocKeys.ForBoostDecline(Reason)];

    /// <summary>
    /// An empty name falls back to the reason alone, avoiding a format with a blank name slot.
    /// </summary>
    public string SummaryText => Name.Length > 0
        ? Loc.Instance.Format("Monitor.Boost.DeclineFormat", Name, ReasonText)
        : ReasonText;

    public override string ToString() => SummaryText;

    /// <summary>Raises change notifications for the derived texts, as
    /// <see cref="BoostPreviewRow.RaiseDerived"/> does.</summary>
    public void RaiseDerived()
    {
        OnPropertyChanged(nameof(ReasonText));
        OnPropertyChanged(nameof(SummaryText));
    }
}
