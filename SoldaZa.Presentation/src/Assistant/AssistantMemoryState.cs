/*
 * Carries the memory optimizer settings, availability and last manual and automatic results that
 * the feature catalog reports.
 */
namespace SoldaZa.Presentation.Assistant;

using SoldaZa.Presentation.Memory;

public sealed record AssistantMemoryState(
    bool WindowsEnabled,
    bool BrowserEnabled,
    bool BrowserConnected,
    bool AutomaticAvailable,
    bool AutomaticActive,
    int ProtectedApps,
    MemoryOptimizationRecord? LastManual,
    MemoryOptimizationRecord? LastAutomatic);
