/*
 * Builds a fixed catalog of the app's features for the assistant: each entry gives an id, the plan
 * it needs, what it does and where it sits in the UI, and some add live state read from an
 * AssistantStatusSnapshot. Build calls Feature once per entry, while Memory and Last turn the
 * nullable memory data into nested anonymous objects. Facts holds standing statements kept beside
 * the catalog.
 */
namespace SoldaZa.Presentation.Assistant;

using System.Globalization;

using SoldaZa.Presentation.Memory;

public static class AssistantFeatureCatalog
{
    public const int MaxChars = 2_800;

    /// <summary>
    /// Returns ten entries in a fixed order; the Ultra Boost and GPU entries always carry state,
    /// while the memory, browser and widget entries carry state only when the snapshot has the
    /// matching data.
    /// </summary>
    public static object[] Build(AssistantStatusSnapshot status) =>
    [
        Feature(
            "boost",
            "free (continuous tuning: pro)",
            "While ON the game gets High CPU/GPU priority and the game power plan.",
            "System Boost > BOOST"),
        Feature(
            "ultra_boost",
            "pro",
            "With BOOST: game render resolution ~90% + NVIDIA NIS/AMD RSR scaling for FPS; restored after.",
            "System Boost > Ultra Boost box",
            new
            {
                selected = status.UltraBoostSelected,
                locked = status.UltraBoostLocked
            }),
        Feature(
            "gpu_tuning",
            "free",
            "Calibration finds a stable GPU overclock; applied only during BOOST.",
            "System Boost > GPU calibration",
            new
            {
                result = status.GpuCalibration ?? "unknown",
                current_run = status.SkipGpuTuning
            }),
        Feature(
            "memory_optimizer",
            "manual free, automatic pro",
            "Trims the working set of up to 2 idle launcher/peripheral apps (Epic, Battle.net, G HUB, iCUE) per run. " +
            "Never closes processes; skips game, active, audio and protected apps.",
            "System Boost > Memory card (Bellek) > 'Belleği optimize et'; options: card Settings",
            Memory(status),
            "Manual: button. Auto (Pro): BOOST ON, game in front, RAM or commit >=90% (ends <=85%), max every 5 s; " +
            "also briefly lowers their memory priority."),
        Feature(
            "browser_tab_sleep",
            "free",
            "Chrome/Edge extension: in memory runs, tabs idle 10+ min sleep (max 4); reload on open.",
            "Memory card > Settings",
            status.Memory is { } memory
                ? new
                {
                    enabled = memory.BrowserEnabled,
                    connected = memory.BrowserConnected
                }
                : null),
        Feature(
            "smart_route",
            "pro (off: free)",
            "Routes game traffic via the best measured relay for lower ping; chosen before a match.",
            "Smart Route page (Akıllı Rota)"),
        Feature(
            "app_rules",
            "free",
            "Per-app CPU priority/core rules; per-process priority, cores, trim memory, end task.",
            "Process Tuning page (Uygulama Optimizasyonu)"),
        Feature(
            "windows_tweaks",
            "free",
            "Chosen Windows performance tweaks with backup; revertible.",
            "Windows Tuning page (Windows Optimizasyonu)"),
        Feature(
            "resource_protection",
            "pro",
            "Auto with BOOST: pauses Windows Search/SysMain, eases Defender scans, limits Delivery Optimization; restored after.",
            "no switch"),
        Feature(
            "desktop_widget",
            "free",
            "Small window with chosen live values (FPS, CPU, GPU, RAM).",
            "Desktop widget page",
            status.WidgetEnabled is { } enabled
                ? new
                {
                    enabled
                }
                : null)
    ];

    /// <summary>
    /// Returning null when the snapshot has no memory data makes Feature leave the state member out
    /// of the memory_optimizer entry.
    /// </summary>
    private static object? Memory(AssistantStatusSnapshot status)
    {
        var memory = status.Memory;
        if (memory is null)
        {
            return null;
        }
        // The availability value shows needs_pro whenever AutomaticAvailable is false, whatever
        // else is set; when it is true, Windows and browser options both off give
        // off_options_disabled, and otherwise AutomaticActive picks active_with_boost over
        // on_waits_for_boost.
        return new
        {
            windows = memory.WindowsEnabled,
            availability = memory.AutomaticAvailable
                ? (!memory.WindowsEnabled && !memory.BrowserEnabled)
                    ? "off_options_disabled"
                    : memory.AutomaticActive
                        ? "active_with_boost"
                        : "on_waits_for_boost"
                : "needs_pro",
            protected_app_count = memory.ProtectedApps,
            last_manual = Last(memory.LastManual),
            last_automatic = Last(memory.LastAutomatic)
        };
    }

    /// <summary>
    /// A null record stays null; otherwise the time is written with the invariant culture as
    /// year-month-day and 24-hour time, so it reads the same under any user locale.
    /// </summary>
    private static object? Last(MemoryOptimizationRecord? record)
    {
        return record is null
            ? null
            : new
            {
                at = record.At.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                result = record.Result,
                apps_optimized = record.AppsOptimized,
                tabs_slept = record.TabsSlept,
                available_change_mb = record.AvailableChangeMb
            };
    }

    /// <summary>
    /// Chooses among four anonymous shapes so that a missing state or how is absent from the object
    /// rather than present as null; boost, given neither, yields only id, plan, does and where.
    /// </summary>
    private static object Feature(
        string id,
        string plan,
        string does,
        string where,
        object? state = null,
        string? how = null)
    {
        // Every shape keeps the member order id, plan, does, how, where, state.
        return state is null
            ? how is null
                ? new { id, plan, does, where }
                : new { id, plan, does, how, where }
            : how is null
                ? new { id, plan, does, where, state }
                : new { id, plan, does, how, where, state };
    }

    /// <summary>
    /// Build does not include these; they are a separate list of fixed sentences.
    /// </summary>
    public static readonly IReadOnlyList<string> Facts =
    [
        "SoldaZa never closes processes by itself; only the user does (End task or an assistant card).",
        "get_recent_activity = this session's action log; memory, Ultra Boost, GPU calibration and " +
        "local_alert (desktop card: rule, result, reason code) rows have events."
    ];
}
