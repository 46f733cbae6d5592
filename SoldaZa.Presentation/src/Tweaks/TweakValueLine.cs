using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Tweaks;

/// <summary>
/// One line of a row's values table: the target, whether it was found, and the current and
/// desired values as text (empty when unknown).
/// </summary>
public sealed record TweakValueLine(string Target, TweakValuePresence Presence, string CurrentText, string DesiredText)
{
    public string PresenceText => Loc.Instance[LocKeys.ForTweakPresence(Presence)];
}
