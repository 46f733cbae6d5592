namespace SoldaZa.Presentation;

/// <summary>
/// What a queued boost retry was issued under: the boost intent revision and the game access
/// revision. The retry runs only while both are still current.
/// </summary>
public readonly record struct BoostRetryAttempt(long Intent, ulong Revision);
