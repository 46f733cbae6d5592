namespace SoldaZa.Presentation.Boost;

/// <summary>
/// What Boost learned for one game, identified by its name and normalized image path: the side
/// apps it moved or put in efficiency mode.
/// </summary>
public sealed record BoostGameProfile(
    string GameName,
    string GameNormalizedPath,
    IReadOnlyList<BoostProfileTarget> Targets,
    DateTime UpdatedUtc);

/// <summary>A target or whole game dropped to keep the profiles within their caps.</summary>
public sealed record BoostProfileDrop(string GameName, string? TargetName)
{
    public bool IsWholeGame => TargetName is null;
}

/// <summary>
/// The learned game profiles. At most <see cref="MaxGames"/> games and
/// <see cref="MaxTargetsPerGame"/> targets per game are kept; the oldest go first.
/// </summary>
public sealed class BoostProfiles
{
    public const int MaxGames = 32;
    public const int MaxTargetsPerGame = 32;

    public List<BoostGameProfile> Games { get; set; } = [];

    /// <summary>Name and path must both match, ignoring case; an empty path finds nothing.</summary>
    public BoostGameProfile? FindGame(string name, string normalizedPath)
        => normalizedPath.Length == 0
            ? null
            : Games.FirstOrDefault(game => game is not null && Matches(game, name, normalizedPath));

    /// <summary>Replaces the game's profile, or adds it, and returns what the caps dropped.</summary>
    public IReadOnlyList<BoostProfileDrop> Upsert(BoostGameProfile profile)
    {
        var drops = new List<BoostProfileDrop>();
        if (profile.Targets.Count > MaxTargetsPerGame)
        {
            var kept = profile.Targets.OrderByDescending(target => target.LastAppliedUtc)
                .Take(MaxTargetsPerGame).ToHashSet();
            drops.AddRange(profile.Targets.Where(target => !kept.Contains(target))
                .Select(target => new BoostProfileDrop(profile.GameName, target.Name)));
            profile = profile with { Targets = profile.Targets.Where(kept.Contains).ToList() };
        }
        Games.RemoveAll(game => game is null || Matches(game, profile.GameName, profile.GameNormalizedPath));
        Games.Add(profile);
        while (Games.Count > MaxGames)
        {
            var oldest = Games.MinBy(game => game.UpdatedUtc)!;
            Games.Remove(oldest);
            drops.Add(new BoostProfileDrop(oldest.GameName, null));
        }
        return drops;
    }

    private static bool Matches(BoostGameProfile game, string name, string normalizedPath)
        => string.Equals(game.GameName, name, StringComparison.OrdinalIgnoreCase)
           && string.Equals(game.GameNormalizedPath, normalizedPath, StringComparison.OrdinalIgnoreCase);
}
