/*
 * Immutable row for one active effect whose properties render its kind, expiry and previous state
 * as text through the shared Loc instance.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

public sealed record ActiveEffectRow(WatchedEffectKind Kind, uint Pid, long ExpiresAtMs, PriorityClass PreviousPriority, string PreviousSchemeGuid)
{
    public string KindText => SoldaZa.Presentation.Localization.Loc.Instance[LocKeys.ForEffectKind(Kind)];

    /// <summary>
    /// Non-positive expiry means none; otherwise the Unix milliseconds are shown as local HH:mm:ss
    /// inside the localized format.
    /// </summary>
    public string ExpiresText => ExpiresAtMs > 0
        ? string.Format(Loc.Instance.Culture, Loc.Instance["Drawer.EffectExpiresFormat"],
            DateTimeOffset.FromUnixTimeMilliseconds(ExpiresAtMs).ToLocalTime().ToString("HH:mm:ss"))
        : Loc.Instance["Drawer.EffectNoExpiry"];

    /// <summary>
    /// Unspecified priority shows the saved scheme GUID if non-empty, else a localized unknown
    /// label.
    /// </summary>
    public string PreviousText => PreviousPriority switch
    {
        PriorityClass.Unspecified when PreviousSchemeGuid.Length > 0 => PreviousSchemeGuid,
        PriorityClass.Unspecified => Loc.Instance["Drawer.StateUnknown"],
        _ => PreviousPriority.ToString()
    };
}
