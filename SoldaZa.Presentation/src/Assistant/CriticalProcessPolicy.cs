/*
 * Sorts a process name into one of four groups: not protected, system, the product's own
 * processes, or anti-cheat. Classify first reduces the input to a bare name. It then tests the
 * anti-cheat lists, then the product names, then the system list together with
 * SessionRecommendationEngine's protected set, and the first match wins. IsCritical and WireReason
 * build on that result, and WireReason turns it into a fixed string.
 */
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Presentation.Assistant;

public static class CriticalProcessPolicy
{
    public enum Reason
    {
        None,
        System,
        SoldaZa,
        AntiCheat,
    }

    private static readonly HashSet<string> SystemNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "system",
        "idle",
        "system idle process",
        "registry",
        "memory compression",
        "secure system",
        "csrss",
        "wininit",
        "winlogon",
        "services",
        "lsass",
        "lsaiso",
        "smss",
        "svchost",
        "dwm",
        "explorer",
        "fontdrvhost",
        "sihost",
        "ctfmon",
        "audiodg",
        "ntoskrnl",
        "spoolsv",
        "taskhostw",
        "runtimebroker",
        "searchhost",
        "startmenuexperiencehost",
        "shellexperiencehost",
        "conhost",
        "msmpeng",
        "mssense",
        "nissrv",
        "securityhealthservice",
        "wudfhost",
    };

    private static readonly HashSet<string> SoldaZaNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "soldaza",
        "soldaza-service",
        "soldaza-browser-host",
        "soldaza-ultra-helper",
        "soldaza-install-helper",
        "soldaza-armctl",
        "soldaza-setup",
    };

    private static readonly HashSet<string> AntiCheatNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "easyanticheat",
        "easyanticheat_eos",
        "easyanticheat_eos_setup",
        "easyanticheat_setup",
        "beservice",
        "beservice_x64",
        "battleye",
        "bedaisy",
        "vgc",
        "vgk",
        "vgtray",
        "riot vanguard",
        "faceit",
        "faceitservice",
        "faceitclient",
        "faceit_ac",
        "esea",
        "eseaclient",
        "eseaclientcs2",
        "esea_service",
        "eaanticheat.gameservice",
        "eaanticheat.gameservicelauncher",
        "eaanticheat.installer",
        "pnkbstra",
        "pnkbstrb",
        "gamemon",
        "gameguard",
        "xigncode",
        "nprotect",
        "mhyprot2",
        "atvi-randgrid_sr",
        "ricochet",
        "acesvc",
        "ace-base",
        "anticheatexpert",
    };

    private static readonly string[] AntiCheatPrefixes =
    {
        "easyanticheat",
        "beservice",
        "battleye",
        "eaanticheat",
        "faceit",
        "esea",
        "vgc",
        "vanguard",
        "pnkbstr",
        "anticheat",
    };

    /// <summary>
    /// Order matters: "soldaza-anticheat" contains "anticheat" and is returned as AntiCheat, not
    /// SoldaZa.
    /// </summary>
    public static Reason Classify(string processName)
    {
        var name = BaseName(processName);
        // A null, blank or bare ".exe" input reduces to an empty name and is treated as System
        // rather than None.
        if (name.Length == 0)
            return Reason.System;
        // Any one of three tests is enough: an exact listed name, a listed prefix ("vgc" also
        // matches "vgcsomething"), or "anticheat" anywhere in the name, all ignoring case.
        if (AntiCheatNames.Contains(name) ||
            AntiCheatPrefixes.Any(prefix => name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) ||
            name.Contains("anticheat", StringComparison.OrdinalIgnoreCase))
            return Reason.AntiCheat;
        // Any name starting with "soldaza" counts, not only the listed ones.
        if (SoldaZaNames.Contains(name) ||
            name.StartsWith("soldaza", StringComparison.OrdinalIgnoreCase))
            return Reason.SoldaZa;
        // Names that are neither in SystemNames nor reported as protected by
        // SessionRecommendationEngine fall through to None.
        return SystemNames.Contains(name)
            || SessionRecommendationEngine.IsProtectedFromAction(name)
                ? Reason.System
                : Reason.None;
    }

    public static bool IsCritical(string processName) => Classify(processName) != Reason.None;

    /// <summary>
    /// None and any value outside the enum both map to "none".
    /// </summary>
    public static string WireReason(Reason reason) => reason switch
    {
        Reason.System => "critical_system_process",
        Reason.SoldaZa => "soldaza_process",
        Reason.AntiCheat => "anti_cheat_process",
        _ => "none",
    };

    /// <summary>
    /// Trims the input, drops everything up to the last backslash or slash, then drops one trailing
    /// ".exe" in any case: "  C:\Games\cs2.EXE " gives "cs2". Letter case is otherwise kept, since
    /// the sets compare ignoring case.
    /// </summary>
    private static string BaseName(string processName)
    {
        var value = (processName ?? string.Empty).Trim();
        var slash = value.LastIndexOfAny(['\\', '/']);
        if (slash >= 0)
            value = value[(slash + 1)..];
        return value.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
            ? value[..^4]
            : value;
    }
}
