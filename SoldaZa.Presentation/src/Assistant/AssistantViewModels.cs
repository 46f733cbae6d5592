/*
 * Holds the assistant's status snapshot and an app context with no running app behind it.
 * CaptureStatus reports boost, game, routing and power as off or empty, passing through only Plan,
 * SkipGpuTuning and Memory. Actions live in an in-memory list kept newest first, and RulesChanged
 * does nothing.
 */
namespace SoldaZa.Presentation.Assistant;

public sealed record AssistantStatusSnapshot(
    bool BoostOn,
    bool BoostArmed,
    string? GameName,
    bool UltraBoostSelected,
    bool SmartRouteEnabled,
    string? PowerProfile,
    string Plan,
    bool SkipGpuTuning)
{
    public bool UltraBoostLocked { get; init; }
    public string? GpuCalibration { get; init; }
    public AssistantMemoryState? Memory { get; init; }
    public bool? WidgetEnabled { get; init; }
}

public sealed class DetachedAssistantAppContext : IAssistantAppContext
{
    private readonly List<ActionLogEntry> _actions = [];
    public AssistantStatusSnapshot CaptureStatus() => new(false, false, null, false, false, null, Plan, SkipGpuTuning) { Memory = Memory };
    public IReadOnlyList<ActionLogEntry> RecentActions(int limit) => _actions.Take(limit).ToList();
    /// <summary>
    /// Inserting at index 0 keeps the newest entry first, so RecentActions(limit) returns the
    /// latest entries.
    /// </summary>
    public void Append(ActionLogEntry entry) => _actions.Insert(0, entry);
    public string Plan { get; init; } = "pro";
    public bool SupportsGpuPreference { get; init; }
    public bool SkipGpuTuning { get; set; }
    public AssistantMemoryState? Memory { get; set; }
    /// <summary>
    /// The action text comes from the localization table by key, and the entry is stamped with
    /// local wall-clock time.
    /// </summary>
    public void RecordAction(string processName, string actionKey, string detail) => _actions.Insert(0, new(DateTime.Now.ToString("HH:mm:ss"), processName, Localization.Loc.Instance[actionKey], detail));
    public void RulesChanged() { }
}
