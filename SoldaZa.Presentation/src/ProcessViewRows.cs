using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

/// <summary>
/// Display text for the known enum values.
/// </summary>
/// <remarks>
/// Why: an unspecified value reads as unknown rather than as a wrong word, so a
/// value that was not recorded never passes for a real one.
/// </remarks>
internal static class ProcessValueText
{
    /// <summary>The display for "not recorded".</summary>
    public const string Unknown = "—";

    /// <summary>
    /// Any value without an arm, Unspecified included, shows as Unknown, so a value added to the
    /// enum later reads as unrecorded rather than as a neighbouring word.
    /// </summary>
    public static string PriorityText(PriorityClass priority) => priority switch
    {
        PriorityClass.Idle => "Idle",
        PriorityClass.BelowNormal => "BelowNormal",
        PriorityClass.Normal => "Normal",
        PriorityClass.AboveNormal => "AboveNormal",
        PriorityClass.High => "High",
        _ => Unknown,
    };

    /// <summary>
    /// The display words differ from the enum names here ("Very low" for VeryLow), so renaming a
    /// member does not change what is shown.
    /// </summary>
    public static string IoPriorityText(IoPriority priority) => priority switch
    {
        IoPriority.VeryLow => "Very low",
        IoPriority.Low => "Low",
        IoPriority.Normal => "Normal",
        IoPriority.High => "High",
        IoPriority.Critical => "Critical",
        _ => Unknown,
    };

    /// <summary>
    /// Unlisted values, Unspecified included, fall through to Unknown.
    /// </summary>
    public static string MemoryPriorityText(MemoryPriority priority) => priority switch
    {
        MemoryPriority.Lowest => "Lowest",
        MemoryPriority.VeryLow => "Very low",
        MemoryPriority.Low => "Low",
        MemoryPriority.Medium => "Medium",
        MemoryPriority.BelowNormal => "Below normal",
        MemoryPriority.Normal => "Normal",
        _ => Unknown,
    };

    // The wire enum's own names, not a synthesized word.
    public static string GpuPriorityText(GpuPriority priority) =>
        priority == GpuPriority.Unspecified ? Unknown : priority.ToString();

    public static string EfficiencyText(EfficiencyMode mode) => mode switch
    {
        EfficiencyMode.Off => "Off",
        EfficiencyMode.On => "On",
        _ => Unknown,
    };
}

public sealed class RuleRow : ObservableObject
{
    /// <summary>
    /// The row keeps the given rule as is; its display properties read it afresh on each get.
    /// </summary>
    public RuleRow(Rule rule)
    {
        Rule = rule;
    }

    public Rule Rule { get; }

    public string RuleId => Rule.RuleId;
    public bool Enabled => Rule.Enabled;
    public string MatchName => Rule.MatchName;

    /// <summary>
    /// An empty path means the rule matches any path, so the row shows the localized "any path"
    /// text instead of a blank cell.
    /// </summary>
    public string MatchPath =>
        string.IsNullOrEmpty(Rule.MatchPath) ? Loc.Instance["Row.AnyPath"] : Rule.MatchPath;

    /// <summary>
    /// The lookup key is built from the enum name, e.g. "Prio.High", so renaming a PriorityClass
    /// member needs a matching resource key.
    /// </summary>
    public string PriorityText =>
        Rule.Priority == PriorityClass.Unspecified
            ? Loc.Instance["Row.DontTouch"]
            : Loc.Instance["Prio." + Rule.Priority];

    /// <summary>
    /// Three states: management off leaves CPU sets untouched, management on with no ids resets
    /// them, otherwise the ids are listed, e.g. "0, 2, 4".
    /// </summary>
    public string CpuSetsText =>
        !Rule.ManageCpuSets
            ? Loc.Instance["Row.DontTouch"]
            : Rule.CpuSetIds.Count == 0
                ? Loc.Instance["Row.ResetCpuSets"]
                : string.Join(", ", Rule.CpuSetIds);

    // Why a wrapper rather than binding the rule: the rule is the protobuf
    // contract and must not gain localized properties.
    public void RefreshLocalization() => OnPropertyChanged(string.Empty);
}
