namespace SoldaZa.Presentation.Monitoring;

/// <summary>Result of retrying a hidden foreground selection with bounded budgets.</summary>
public readonly record struct HiddenGameProbe(GameObservation? Observation, bool ShouldRetry)
{
    /// <summary>
    /// Stop means give up with no observation; Pending means nothing yet but retry; Candidate
    /// carries an observation and ends retrying.
    /// </summary>
    public static HiddenGameProbe Stop => new(null, false);
    public static HiddenGameProbe Pending => new(null, true);
    public static HiddenGameProbe Candidate(GameObservation observation) => new(observation, false);
}
