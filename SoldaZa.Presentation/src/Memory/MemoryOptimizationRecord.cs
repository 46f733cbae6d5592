using System.Globalization;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Memory;

/// <summary>One memory optimization that completed — a manual Optimize or a
/// threshold-driven one. It backs both the timeline event and the Latest update card.</summary>
public sealed record MemoryOptimizationRecord(
    MemoryTrigger Trigger,
    string Result,
    string Reason,
    DateTimeOffset At,
    int AppsOptimized,
    int TabsSlept,
    int Failed,
    long? AvailableChangeMb,
    IReadOnlyList<string> AppNames,
    bool PhysicalPressure,
    bool CommitPressure)
{
    /// <summary>The Activity "payload" value for the trigger (snake_case).</summary>
    public string TriggerWire => Trigger == MemoryTrigger.Manual ? "manual" : "automatic";

    /// <summary>Which pressure thresholds were breached, wire-encoded.</summary>
    public string? PressureWire => PhysicalPressure
        ? (CommitPressure ? "ram+commit>=90%" : "ram>=90%")
        : (CommitPressure ? "commit>=90%" : null);

    /// <summary>The schema-shaped event for the timeline.</summary>
    public ActivityEvent ToActivityEvent()
    {
        var values = new Dictionary<string, object?>
        {
            ["apps_optimized"] = AppsOptimized,
            ["tabs_slept"] = TabsSlept,
            ["processes_closed"] = 0,
        };
        // Optional keys are added only when they carry information, so a clean run has no
        // "failed", "ram_change_mb" or "apps" entry.
        if (Failed > 0) values["failed"] = Failed;
        if (AvailableChangeMb is { } change) values["ram_change_mb"] = change;
        if (AppNames.Count > 0) values["apps"] = AppNames;
        // A manual run never records a pressure cause, even when pressure flags are set.
        if (Trigger == MemoryTrigger.Automatic && PressureWire is { } pressure)
            values["auto_trigger"] = pressure;
        // Reason goes on the event only for failures.
        if (Result == "failed") values["reason"] = Reason;

        return new ActivityEvent("memory_optimizer", TriggerWire, Result)
        {
            At = At,
            Values = values,
        };
    }

    /// <summary>The card's body line, under its "what ran" title.</summary>
    public string DetailText()
    {
        // Disabled wins over every other outcome, so its hint shows even when the counts are
        // nonzero.
        if (Result == "disabled")
            return Loc.Instance["Memory.Card.OffHint"];

        // With no apps and no tabs there is nothing to count, so a failure asks for a retry and
        // anything else reads as nothing to do.
        if (AppsOptimized + TabsSlept == 0)
            return Loc.Instance[Result == "failed" ? "Memory.Card.TryAgain" : "Memory.Card.NothingToDo"];

        var clauses = new List<string>
        {
            string.Format(
                CultureInfo.CurrentCulture,
                Loc.Instance["Memory.Card.ResultCounts"],
                AppsOptimized, TabsSlept),
        };

        // A negative change is a real loss, shown plainly — never clamped to "none".
        if (AvailableChangeMb is { } change)
            clauses.Add(string.Format(
                CultureInfo.CurrentCulture,
                Loc.Instance["Memory.Card.MeasuredChange"],
                (decimal)change));

        if (AppNames.Count > 0)
            clauses.Add(string.Join(", ", AppNames));

        // The partial note goes last, after counts, memory change and app names, so the card reads
        // outcome first.
        if (Result == "partial")
            clauses.Add(Loc.Instance["Memory.Card.Partial"]);

        // With counts 3 and 2, a change of 512 and one app, this yields four clauses joined by " ·
        // ".
        return string.Join(" · ", clauses);
    }
}
