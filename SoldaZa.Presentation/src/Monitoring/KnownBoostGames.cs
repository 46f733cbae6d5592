/*
 * Keeps an array of saved game names paired with normalized paths. Update replaces the whole
 * array, and Matches and HasName read it through Volatile without locking, so each reader sees
 * either the old array or the new one.
 */
using SoldaZa.Presentation.Boost;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>Immutable cache of saved Boost application identities for low-frequency monitoring comparisons.</summary>
public sealed class KnownBoostGames
{
    private (string Name, string Path)[] _games = [];

    /// <summary>Publishes fully immutable name/path pairs for monitoring lookup without sharing mutable profile rows.</summary>
    public void Update(BoostProfiles profiles)
    {
        // Only the first 32 profiles are taken, before filtering. Entries that are null, lack a
        // name, have a relative path or name a known non-game are dropped, and so are entries
        // whose path normalizes to empty.
        Volatile.Write(ref _games, (profiles.Games ?? [])
            .Take(32)
            .Where(game => game is not null && !string.IsNullOrWhiteSpace(game.GameName)
                && !string.IsNullOrWhiteSpace(game.GameNormalizedPath)
                && Path.IsPathFullyQualified(game.GameNormalizedPath)
                && !GameDetectionPolicy.IsKnownNonGame(game.GameName))
            .Select(game => (game.GameName, BoostProfileStore.NormalizePath(game.GameNormalizedPath)))
            .Where(game => game.Item2.Length > 0)
            .ToArray());
    }

    public bool Matches(string name, string imagePath)
    {
        if (string.IsNullOrWhiteSpace(imagePath) || !Path.IsPathFullyQualified(imagePath)
            || GameDetectionPolicy.IsKnownNonGame(name))
            return false;
        (string Name, string Path)[] games = Volatile.Read(ref _games);
        if (games.Length == 0)
            return false;
        var normalized = BoostProfileStore.NormalizePath(imagePath);
        // Name and normalized path must both match, ignoring case; the same path under a different
        // name is not a match.
        return normalized.Length > 0 && games.Any(game =>
            string.Equals(game.Name, name, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(game.Path, normalized, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Case-insensitive name lookup; returns true if ANY stored profile uses this name.</summary>
    public bool HasName(string name)
    {
        (string Name, string Path)[] games = Volatile.Read(ref _games);
        return games.Any(game => string.Equals(game.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
