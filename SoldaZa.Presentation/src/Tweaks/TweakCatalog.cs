/*
 * Builds a fixed table of tweak definitions once, when the static class is first used, and exposes
 * it through All, with GroupOrder giving the order in which the groups are shown. The User
 * overloads create RegistryUser definitions that carry one or more value specs, and Machine
 * creates RegistryMachine definitions that carry none but may set a reboot flag. Dword,
 * DwordCreated and Text build those value specs: each pairs a desired setting with a rule for how
 * a missing registry value is counted. The subkey constants are shared by many specs, so a path is
 * spelled only once.
 */
using System.Collections.Generic;
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Tweaks;

/// <summary>
/// Holds no mutable state of its own: both public properties are get-only and set by initializers,
/// so every read returns the same array, typed as IReadOnlyList so the interface offers no add or
/// set.
/// </summary>
public static class TweakCatalog
{
    /// <summary>
    /// Subkey paths are relative and carry no hive prefix. Each constant is reused by every value
    /// spec built from it below, so changing one string moves all of those values at once.
    /// </summary>
    const string Desktop = @"Control Panel\Desktop";
    /// <summary>
    /// A child of Desktop kept as its own constant. MinAnimate under it is stored as text, unlike
    /// the DWORD values under Explorer Advanced.
    /// </summary>
    const string WindowMetrics = @"Control Panel\Desktop\WindowMetrics";
    const string StickyKeys = @"Control Panel\Accessibility\StickyKeys";
    /// <summary>
    /// The most heavily shared path: TaskbarPreviewDelay, WindowAnimations, IconLabelShadow and
    /// three taskbar button entries all read from it.
    /// </summary>
    const string ExplorerAdvanced = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
    /// <summary>
    /// Used only by DwordCreated, so a missing value here counts as not applied rather than being
    /// compared with a default.
    /// </summary>
    const string ExplorerSerialize = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Serialize";
    const string VisualEffectsKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\VisualEffects";
    const string Personalize = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
    const string SearchKey = @"Software\Microsoft\Windows\CurrentVersion\Search";
    /// <summary>
    /// Six values in two definitions live under this key, three each in SuggestedContent and
    /// SilentAppInstall.
    /// </summary>
    const string ContentDelivery = @"Software\Microsoft\Windows\CurrentVersion\ContentDeliveryManager";
    const string AdvertisingInfo = @"Software\Microsoft\Windows\CurrentVersion\AdvertisingInfo";
    const string BackgroundAccess = @"Software\Microsoft\Windows\CurrentVersion\BackgroundAccessApplications";
    /// <summary>
    /// Starts with System rather than Software, unlike the other Software paths here, yet it is
    /// still used only inside a User definition, alongside GameDvrKey in the GameDvr entry.
    /// </summary>
    const string GameConfigStore = @"System\GameConfigStore";
    const string GameDvrKey = @"Software\Microsoft\Windows\CurrentVersion\GameDVR";
    const string GameBar = @"Software\Microsoft\GameBar";

    /// <summary>
    /// Per-user tweaks write under the current user's hive and never ask for a reboot.
    /// </summary>
    static TweakDefinition User(TweakId id, TweakGroupKind group, TweakPriority priority, TweakRisk risk,
        params TweakUserValue[] values)
    {
        // Passes false for the reboot flag and null for the warning key. Because values is params,
        // a definition can list its specs inline: WindowAnimations passes two and SuggestedContent
        // passes three.
        return new TweakDefinition(id, group, TweakProvider.RegistryUser, priority, risk, false, values, null);
    }

    /// <summary>
    /// A params array must be the last parameter, so this warning overload takes an explicit array
    /// instead. StickyKeysShortcut binds here with a one-element array and the key
    /// "Tweaks.Warning.Accessibility".
    /// </summary>
    static TweakDefinition User(TweakId id, TweakGroupKind group, TweakPriority priority, TweakRisk risk,
        TweakUserValue[] values, string warningKey)
    {
        return new TweakDefinition(id, group, TweakProvider.RegistryUser, priority, risk, false, values, warningKey);
    }

    /// <summary>
    /// Single-value form of the warning overload, for cases where writing an array would be noise.
    /// </summary>
    static TweakDefinition User(TweakId id, TweakGroupKind group, TweakPriority priority, TweakRisk risk,
        TweakUserValue value, string warningKey)
    {
        // Wraps the one value in an array, so the definition gets the same array shape as the
        // other User overloads.
        return new TweakDefinition(id, group, TweakProvider.RegistryUser, priority, risk, false, new[] { value }, warningKey);
    }

    /// <summary>
    /// Machine tweaks carry no value list here, so their registry data is supplied elsewhere.
    /// </summary>
    static TweakDefinition Machine(TweakId id, TweakGroupKind group, TweakPriority priority, TweakRisk risk,
        bool requiresReboot = false)
    {
        // Passes null for both the value list and the warning key. requiresReboot defaults to
        // false, but every Machine entry in All passes it explicitly: MemoryCompression,
        // ConsumerFeatures, ActivityFeed and CloudContent pass false, and the rest pass true.
        return new TweakDefinition(id, group, TweakProvider.RegistryMachine, priority, risk, requiresReboot, null, null);
    }

    /// <summary>
    /// Absent counts as the value given in absent, so a missing value reads as the Windows default.
    /// </summary>
    static TweakUserValue Dword(string subkey, string name, uint desired, uint absent)
    {
        // Both settings are DWORDs and absence uses TweakAbsence.Equals. For example,
        // ForegroundLockTimeout gives desired 0 and absent 200000, so a missing value stands for
        // 200000. GameMode gives 1 for both, so a missing value already equals the desired
        // setting.
        return new TweakUserValue(subkey, name, TweakSetting.OfDword(desired), TweakAbsence.Equals, TweakSetting.OfDword(absent));
    }

    /// <summary>
    /// A missing value counts as not yet applied, so applying has to create it.
    /// </summary>
    static TweakUserValue DwordCreated(string subkey, string name, uint desired)
    {
        // Uses TweakAbsence.NotDesired with a null absent setting, because there is no default
        // value to compare against. StartupAppDelay (0) and LowLevelHooksTimeout (1000) are the
        // only entries built this way.
        return new TweakUserValue(subkey, name, TweakSetting.OfDword(desired), TweakAbsence.NotDesired, null);
    }

    /// <summary>
    /// Some Desktop settings are stored as strings, so "0" and "400" stay text and are not numbers.
    /// </summary>
    static TweakUserValue Text(string subkey, string name, string desired, string absent)
    {
        // Desired and absent both go through OfText, so each pair stays a pair of strings.
        // WaitToKillAppTimeout passes "5000" and "20000", and StickyKeysShortcut passes "506" and
        // "510", as text rather than as DWORD numbers.
        return new TweakUserValue(subkey, name, TweakSetting.OfText(desired), TweakAbsence.Equals, TweakSetting.OfText(absent));
    }

    /// <summary>
    /// Each entry pairs the desired value with the value an absent entry stands for; the catalogue
    /// order is kept within each group.
    /// </summary>
    public static IReadOnlyList<TweakDefinition> All { get; } = new[]
    {
        User(
            TweakId.MenuShowDelay,
            TweakGroupKind.ResponseDelays,
            TweakPriority.Low,
            TweakRisk.Safe,
            Text(Desktop, "MenuShowDelay", "0", "400")),
        User(
            TweakId.TaskbarPreviewDelay,
            TweakGroupKind.ResponseDelays,
            TweakPriority.Low,
            TweakRisk.Safe,
            Dword(ExplorerAdvanced, "ExtendedUIHoverTime", 100u, 400u)),
        User(
            TweakId.StartupAppDelay,
            TweakGroupKind.ResponseDelays,
            TweakPriority.Low,
            TweakRisk.Safe,
            DwordCreated(ExplorerSerialize, "StartupDelayInMSec", 0u)),
        User(
            TweakId.ForegroundLockTimeout,
            TweakGroupKind.ResponseDelays,
            TweakPriority.Low,
            TweakRisk.Safe,
            Dword(Desktop, "ForegroundLockTimeout", 0u, 200000u)),
        User(
            TweakId.LowLevelHooksTimeout,
            TweakGroupKind.ResponseDelays,
            TweakPriority.Low,
            TweakRisk.Safe,
            DwordCreated(Desktop, "LowLevelHooksTimeout", 1000u)),
        User(
            TweakId.WaitToKillAppTimeout,
            TweakGroupKind.ResponseDelays,
            TweakPriority.Low,
            TweakRisk.Advanced,
            Text(Desktop, "WaitToKillAppTimeout", "5000", "20000")),
        User(
            TweakId.HungAppTimeout,
            TweakGroupKind.ResponseDelays,
            TweakPriority.Low,
            TweakRisk.Safe,
            Text(Desktop, "HungAppTimeout", "2000", "5000")),

        User(
            TweakId.VisualEffectsPerformance,
            TweakGroupKind.VisualEffects,
            TweakPriority.Low,
            TweakRisk.Safe,
            Dword(VisualEffectsKey, "VisualFXSetting", 2u, 0u)),
        User(
            TweakId.WindowAnimations,
            TweakGroupKind.VisualEffects,
            TweakPriority.Low,
            TweakRisk.Safe,
            Text(WindowMetrics, "MinAnimate", "0", "1"),
            Dword(ExplorerAdvanced, "TaskbarAnimations", 0u, 1u)),
        User(
            TweakId.Transparency,
            TweakGroupKind.VisualEffects,
            TweakPriority.Low,
            TweakRisk.Safe,
            Dword(Personalize, "EnableTransparency", 0u, 1u)),
        User(
            TweakId.IconLabelShadow,
            TweakGroupKind.VisualEffects,
            TweakPriority.Low,
            TweakRisk.Safe,
            Dword(ExplorerAdvanced, "ListviewShadow", 0u, 1u)),

        User(
            TweakId.TaskbarWidgets,
            TweakGroupKind.ShellPrivacy,
            TweakPriority.Medium,
            TweakRisk.Safe,
            Dword(ExplorerAdvanced, "TaskbarDa", 0u, 1u)),
        User(
            TweakId.TaskbarChat,
            TweakGroupKind.ShellPrivacy,
            TweakPriority.Low,
            TweakRisk.Safe,
            Dword(ExplorerAdvanced, "TaskbarMn", 0u, 1u)),
        User(
            TweakId.TaskbarTaskView,
            TweakGroupKind.ShellPrivacy,
            TweakPriority.Low,
            TweakRisk.Safe,
            Dword(ExplorerAdvanced, "ShowTaskViewButton", 0u, 1u)),
        User(
            TweakId.StartWebSearch,
            TweakGroupKind.ShellPrivacy,
            TweakPriority.Medium,
            TweakRisk.Safe,
            Dword(SearchKey, "BingSearchEnabled", 0u, 1u)),
        User(
            TweakId.SuggestedContent,
            TweakGroupKind.ShellPrivacy,
            TweakPriority.Low,
            TweakRisk.Safe,
            Dword(ContentDelivery, "SubscribedContent-338393Enabled", 0u, 1u),
            Dword(ContentDelivery, "SubscribedContent-353694Enabled", 0u, 1u),
            Dword(ContentDelivery, "SubscribedContent-353696Enabled", 0u, 1u)),
        User(
            TweakId.SilentAppInstall,
            TweakGroupKind.ShellPrivacy,
            TweakPriority.Medium,
            TweakRisk.Safe,
            Dword(ContentDelivery, "SilentInstalledAppsEnabled", 0u, 1u),
            Dword(ContentDelivery, "PreInstalledAppsEnabled", 0u, 1u),
            Dword(ContentDelivery, "OemPreInstalledAppsEnabled", 0u, 1u)),
        User(
            TweakId.AdvertisingId,
            TweakGroupKind.ShellPrivacy,
            TweakPriority.Low,
            TweakRisk.Safe,
            Dword(AdvertisingInfo, "Enabled", 0u, 1u)),
        User(
            TweakId.BackgroundApps,
            TweakGroupKind.ShellPrivacy,
            TweakPriority.Medium,
            TweakRisk.Safe,
            Dword(BackgroundAccess, "GlobalUserDisabled", 1u, 0u)),

        User(
            TweakId.GameDvr,
            TweakGroupKind.GamingInput,
            TweakPriority.Medium,
            TweakRisk.Safe,
            Dword(GameConfigStore, "GameDVR_Enabled", 0u, 1u),
            Dword(GameDvrKey, "AppCaptureEnabled", 0u, 1u)),
        User(
            TweakId.GameMode,
            TweakGroupKind.GamingInput,
            TweakPriority.Low,
            TweakRisk.Safe,
            Dword(GameBar, "AutoGameModeEnabled", 1u, 1u)),
        User(
            TweakId.StickyKeysShortcut,
            TweakGroupKind.GamingInput,
            TweakPriority.Low,
            TweakRisk.Sensitive,
            new[]
            {
                Text(StickyKeys, "Flags", "506", "510")
            },
            "Tweaks.Warning.Accessibility"),

        Machine(TweakId.Win32PrioritySeparation, TweakGroupKind.CpuScheduling, TweakPriority.Medium, TweakRisk.Safe, true),
        Machine(TweakId.MmcssSystemResponsiveness, TweakGroupKind.CpuScheduling, TweakPriority.Medium, TweakRisk.Safe, true),
        Machine(TweakId.MmcssGamesProfile, TweakGroupKind.CpuScheduling, TweakPriority.Low, TweakRisk.Safe, true),
        Machine(TweakId.PowerThrottling, TweakGroupKind.CpuScheduling, TweakPriority.Medium, TweakRisk.Advanced, true),
        Machine(TweakId.DisablePagingExecutive, TweakGroupKind.MemoryKernel, TweakPriority.Low, TweakRisk.Safe, true),
        Machine(TweakId.MemoryCompression, TweakGroupKind.MemoryKernel, TweakPriority.Medium, TweakRisk.Safe, false),
        Machine(TweakId.NtfsLastAccessUpdate, TweakGroupKind.StorageAutoPlay, TweakPriority.Medium, TweakRisk.Safe, true),
        Machine(TweakId.Ntfs8Dot3NameCreation, TweakGroupKind.StorageAutoPlay, TweakPriority.Low, TweakRisk.Safe, true),
        Machine(TweakId.AutorunAllDrives, TweakGroupKind.StorageAutoPlay, TweakPriority.Medium, TweakRisk.Safe, true),
        Machine(TweakId.TelemetryLevel, TweakGroupKind.PolicyTelemetry, TweakPriority.Medium, TweakRisk.Safe, true),
        Machine(TweakId.DiagnosticTracking, TweakGroupKind.PolicyTelemetry, TweakPriority.Medium, TweakRisk.Safe, true),
        Machine(TweakId.ConsumerFeatures, TweakGroupKind.PolicyTelemetry, TweakPriority.Medium, TweakRisk.Safe, false),
        Machine(TweakId.ActivityFeed, TweakGroupKind.PolicyTelemetry, TweakPriority.Low, TweakRisk.Safe, false),
        Machine(TweakId.ErrorReportingPolicy, TweakGroupKind.PolicyTelemetry, TweakPriority.Low, TweakRisk.Safe, true),
        Machine(TweakId.CloudContent, TweakGroupKind.PolicyTelemetry, TweakPriority.Low, TweakRisk.Safe, false),
        Machine(TweakId.NetworkThrottlingIndex, TweakGroupKind.Network, TweakPriority.Low, TweakRisk.Safe, true)
    };

    /// <summary>
    /// Display order of the groups, which differs from the order of entries in All.
    /// </summary>
    public static IReadOnlyList<TweakGroupKind> GroupOrder { get; } = new[]
    {
        TweakGroupKind.GamingInput,
        TweakGroupKind.CpuScheduling,
        TweakGroupKind.MemoryKernel,
        TweakGroupKind.StorageAutoPlay,
        TweakGroupKind.PolicyTelemetry,
        TweakGroupKind.Network,
        TweakGroupKind.ShellPrivacy,
        TweakGroupKind.VisualEffects,
        TweakGroupKind.ResponseDelays
    };
}
