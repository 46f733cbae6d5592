namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Evidence for one foreground top-level window and its owning process image.
/// </summary>
/// <param name="Pid">Owning process identifier; zero means no safe owner.</param>
/// <param name="StartTime">Owning process creation FILETIME; zero means no safe owner.</param>
/// <param name="Name">Owning process executable name.</param>
/// <param name="ImagePath">Owning process image path.</param>
/// <param name="CoversScreen">Whether the native window rectangle covers its monitor.</param>
/// <param name="IsKnownGame">Whether the native platform already classified this process as a game.</param>
public sealed record GameObservation(
    uint Pid,
    long StartTime,
    string Name,
    string ImagePath,
    bool? CoversScreen,
    double? CpuPercent,
    double? UdpBytesPerSecond,
    bool IsKnownGame = false
);

/// <summary>
/// Process identity that has been admitted into the current game session.
/// </summary>
public sealed record SelectedGame(uint Pid, long StartTime, string Name);

/// <summary>
/// Presentation-safe detector state; it never contains native PID/HWND capabilities.
/// </summary>
/// <param name="CandidateName">Foreground executable name before admission, or empty.</param>
/// <param name="Score">Current additive evidence score.</param>
/// <param name="StreakTicks">Consecutive matching candidate samples before admission.</param>
/// <param name="Evidence">Accepted or rejected evidence; absent means no work sample.</param>
/// <param name="ConfirmedNames">Admitted executable names in user order. v1 has at most one.</param>
/// <param name="ActiveGameName">Selected profile game name, or empty.</param>
/// <param name="SelectedGame">Immutable selected-session identity, when present.</param>
public sealed record GameDetectionSnapshot(
    string CandidateName,
    int Score,
    int StreakTicks,
    GameEvidence? Evidence,
    IReadOnlyList<string> ConfirmedNames,
    string ActiveGameName,
    SelectedGame? SelectedGame = null
)
{
    /// <summary>
    /// Shared idle state with no candidate, no evidence and no selection; Publish rebuilds an
    /// equivalent value whenever the detector resets.
    /// </summary>
    public static GameDetectionSnapshot Empty { get; } = new(string.Empty, 0, 0, null, Array.Empty<string>(), string.Empty, null);
    public bool HasActiveGame => SelectedGame is not null;
    public bool HasCandidate => CandidateName.Length > 0;
}

/// <summary>
/// Stateful selected-session detector. PID reuse is represented by a new StartTime, so
/// close/open cannot teleport a selection onto another process.
/// </summary>
public sealed class GameDetector
{
    /// <summary>
    /// Identity of the last sample that updated the streak; a new pid or start time restarts the
    /// count at 1.
    /// </summary>
    private (uint Pid, long StartTime) _streakIdentity;
    private int _streak;
    private SelectedGame? _selected;

    public GameDetectionSnapshot Snapshot { get; private set; } = GameDetectionSnapshot.Empty;

    public SelectedGame? Selection => _selected;

    public IReadOnlyList<string> ConfirmedNames => _selected is null ? [] : [_selected.Name];

    /// <summary>Observes one validated foreground sample. Returns true only on a new selection.</summary>
    public bool Observe(GameObservation? observation)
    {
        // Once a game is selected, samples only refresh metadata. Any other identity, or a null
        // sample, clears the streak and publishes an empty candidate but keeps the selection.
        if (_selected is not null)
        {
            if (observation is null || observation.Pid != _selected.Pid || observation.StartTime != _selected.StartTime)
            {
                ResetStreak();
                Publish(string.Empty, 0, null);
                return false;
            }
            // Stage-2 evaluation is only metadata; it never selects a different PID.
            var evidence = EvidenceOf(observation);
            Publish(observation.Name, GameDetectionPolicy.Score(evidence), evidence);
            return false;
        }

        // A zero pid or non-positive start time has no usable owner, so it can never start or
        // extend a streak.
        if (observation is null || observation.Pid == 0 || observation.StartTime <= 0)
        {
            ResetStreak();
            Publish(string.Empty, 0, null);
            return false;
        }

        var current = EvidenceOf(observation);
        var score = GameDetectionPolicy.Score(current);
        // A known-game flag is overridden when the name is on the known-non-game list, so such a
        // process still needs the three-sample streak.
        var known = observation.IsKnownGame && !current.KnownNonGame;
        var candidate = known || GameDetectionPolicy.IsCandidate(score);
        var identity = (observation.Pid, observation.StartTime);
        // Counts consecutive candidate samples from the same pid and start time. For example,
        // samples A, A, B, A give 1, 2, 1, 1, and any non-candidate sample gives 0.
        _streak = candidate && _streakIdentity == identity ? _streak + 1 : candidate ? 1 : 0;
        _streakIdentity = identity;

        // Admission needs a known game or three consecutive candidate samples of one identity, so
        // a brief full-screen window is not selected.
        var selected = known || _streak >= 3;
        if (selected)
        {
            _selected = new SelectedGame(observation.Pid, observation.StartTime, observation.Name);
        }
        // The score and evidence are published even for a non-candidate, but the candidate name
        // only appears once the sample qualifies.
        Publish(candidate ? observation.Name : string.Empty, score, current);
        return selected;
    }

    public bool Synchronize(SelectedGame? selected)
    {
        // Record equality compares pid, start time and name, so an identical selection is a no-op
        // and the streak survives.
        if (_selected == selected) return false;
        _selected = selected;
        ResetStreak();
        Publish(string.Empty, 0, null);
        return true;
    }

    /// <summary>Drops the selection when its native identity has disappeared from the live set.</summary>
    public bool ReconcileLiveIdentities(IReadOnlySet<(uint Pid, long StartTime)> live)
    {
        // Membership is checked by pid and start time together, so a reused pid with a new start
        // time does not keep the selection alive.
        if (_selected is null || live.Contains((_selected.Pid, _selected.StartTime))) return false;
        _selected = null;
        ResetStreak();
        Publish(string.Empty, 0, null);
        return true;
    }

    /// <summary>
    /// Clears the streak and published candidate but keeps any selection, so sampling can resume
    /// without re-admitting.
    /// </summary>
    public void Suspend()
    {
        ResetStreak();
        Publish(string.Empty, 0, null);
    }

    /// <summary>
    /// Null CPU or UDP readings compare false, so a missing metric never counts as evidence. The
    /// network threshold is 8192 bytes per second and the CPU threshold is 5%.
    /// </summary>
    private static GameEvidence EvidenceOf(GameObservation observation) => new(
        ForegroundCoversScreen: observation.CoversScreen == true,
        InGameLibraryPath: GameDetectionPolicy.IsGameLibraryPath(observation.ImagePath),
        SustainedUdp: observation.UdpBytesPerSecond >= GameDetectionPolicy.UdpBytesPerSecondThreshold,
        SustainedCpu: observation.CpuPercent >= GameDetectionPolicy.CpuPercentThreshold,
        KnownNonGame: GameDetectionPolicy.IsKnownNonGame(observation.Name));

    private void ResetStreak()
    {
        _streak = 0;
        // Resetting to default (0, 0) cannot match a real sample, because zero pids and start
        // times are rejected before streak counting.
        _streakIdentity = default;
    }

    private void Publish(string candidate, int score, GameEvidence? evidence) =>
        Snapshot = new GameDetectionSnapshot(
            candidate,
            score,
            _streak,
            evidence,
            _selected is null ? Array.Empty<string>() : [_selected.Name],
            _selected?.Name ?? string.Empty,
            _selected);
}
