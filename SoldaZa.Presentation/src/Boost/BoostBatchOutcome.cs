/*
 * Immutable record holding two counts, a flag, two string lists and a step list.
 */
using System.Collections.Generic;

namespace SoldaZa.Presentation.Boost;

/// <summary>
/// Record equality compares the three list members by reference, not by their contents.
/// </summary>
public sealed record BoostBatchOutcome(
    int AppliedCount,
    int FailedCount,
    bool ProfileChanged,
    IReadOnlyList<string> ApplyLines,
    IReadOnlyList<string> MonitoringLines,
    IReadOnlyList<AppliedBoostStep> AppliedSteps);
