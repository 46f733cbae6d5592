/*
 * Describes a side application targeted by a game profile, with its category and placement
 * preferences. Matches compares name and path case-insensitively.
 */
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Presentation.Boost;

public sealed record BoostProfileTarget(
    string Name,
    string NormalizedPath,
    SideAppCategory Category,
    bool WantsEfficiencyPlacement,
    bool WantsEfficiencyMode,
    DateTime LastAppliedUtc)
{
    public bool Matches(string name, string normalizedPath)
    {
        // An empty stored path never matches, even when the given path is also empty.
        return NormalizedPath.Length > 0
            && string.Equals(NormalizedPath, normalizedPath, StringComparison.OrdinalIgnoreCase)
            && string.Equals(Name, name, StringComparison.OrdinalIgnoreCase);
    }
}
