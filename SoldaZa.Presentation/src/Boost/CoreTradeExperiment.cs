namespace SoldaZa.Presentation.Boost;

/// <summary>
/// Decides whether a quarantined core really helps ITS game, by measuring FPS
/// for it: first while that core is quarantined, then while it is allowed in.
/// The release is kept only if the game runs faster with it back and its worst
/// frame rate does not drop by much.
///
/// This exists because removing a core under load is a bet, not a fact, so this
/// asks the one party that knows: the framerate.
///
/// Pure state machine: it performs no IO and holds no clock. The caller supplies
/// the monotonic timestamp and whatever it observed this pass, and acts on the
/// decision it gets back.
/// </summary>
public sealed class CoreTradeExperiment
{
    /// <summary>Mean load of the assigned cores at or above which they count as saturated.</summary>
    public const double SaturationPercent = 90.0;

    /// <summary>
    /// Load of the busiest assigned core at or above which starvation is suspected.
    /// The peak alone does not identify starvation, so the group mean must also
    /// reach <see cref="StarvationMeanFloorPercent"/>.
    /// </summary>
    public const double StarvationPeakPercent = 95.0;

    /// <summary>
    /// Below this mean the assigned cores are nearly idle and a busy peak is not
    /// treated as starvation.
    /// </summary>
    public const double StarvationMeanFloorPercent = 60.0;

    /// <summary>Frame-rate samples each arm needs before its statistics are trusted.</summary>
    public const int MinSamplesPerArm = 8;

    /// <summary>
    /// How long saturation must be PERSISTENT before anything is done about it.
    /// </summary>
    public static readonly TimeSpan SaturationHold = TimeSpan.FromSeconds(15);

    /// <summary>How long starvation must persist before it acts.</summary>
    public static readonly TimeSpan StarvationHold = TimeSpan.FromSeconds(10);

    /// <summary>How long each arm is measured before its mean is trusted.</summary>
    public static readonly TimeSpan ArmWindow = TimeSpan.FromSeconds(60);

    /// <summary>
    /// How far the released arm's worst frame rate may fall below the quarantined
    /// arm's, in percent, and the release still be kept.
    /// </summary>
    public const double MaxWorstFpsRegressionPercent = 10.0;

    /// <summary>
    /// Times the bottleneck may clear during the quarantined arm before the
    /// quarantine is kept as it is.
    /// </summary>
    public const int MaxTrials = 2;

    /// <summary>
    /// A released core must beat the quarantine by at least this much, or the gain
    /// may be noise and it is not adopted.
    /// </summary>
    public const double MinFpsMarginPercent = 2.0;

    /// <summary>
    /// Each window spans twice the 60 s arm length, so a full arm's samples fit even when ticks
    /// arrive late.
    /// </summary>
    private readonly FrameRateWindow _quarantinedArm = new(ArmWindow * 2);
    private readonly FrameRateWindow _releasedArm = new(ArmWindow * 2);
    private readonly bool _measureFrameRate;

    private CoreTradeState _state = CoreTradeState.Holding;
    private CoreTradeOutcome _outcome;
    private bool _released;
    private int _trials;
    private long _saturatedSinceMilliseconds;
    private bool _isSaturated;
    private long _starvedSinceMilliseconds;
    private bool _isStarved;
    private long _armStartedAtMilliseconds;
    private FrameRateStats _quarantinedStats = FrameRateStats.Unknown;
    private FrameRateStats _releasedStats = FrameRateStats.Unknown;

    /// <param name="measureFrameRate">
    /// False makes a saturated or starved core an immediate release with no
    /// measurement.
    /// </param>
    public CoreTradeExperiment(bool measureFrameRate = true)
    {
        _measureFrameRate = measureFrameRate;
    }

    public bool IsCoreReleased => _released;

    /// <summary>
    /// One measurement pass. The timestamp is monotonic milliseconds on the caller's
    /// side; nothing here reads the clock, so the state machine is testable at any
    /// speed and cannot drift from the sampler that feeds it.
    /// </summary>
    public CoreTradeDecision Tick(
        long timestampMilliseconds,
        bool hasQuarantine,
        double? assignedLoadPercent,
        double? peakAssignedCoreLoadPercent,
        FrameRateSample? sample)
    {
        if (!hasQuarantine)
        {
            // Without a quarantine there is nothing to measure.
            return CoreTradeDecision.Inactive;
        }

        // Load triggers are tracked on every pass, including during measurement, so the
        // quarantined arm can see the bottleneck clear.
        TrackLoadTriggers(timestampMilliseconds, assignedLoadPercent, peakAssignedCoreLoadPercent, sample.HasValue);
        var action = _state switch
        {
            CoreTradeState.Holding => TickHolding(timestampMilliseconds),
            CoreTradeState.MeasuringQuarantined => TickQuarantinedArm(timestampMilliseconds, sample),
            CoreTradeState.MeasuringReleased => TickReleasedArm(timestampMilliseconds, sample),
            _ => CoreTradeAction.None,
        };

        return new CoreTradeDecision(_state, action, _outcome, _released, _quarantinedStats, _releasedStats);
    }

    /// <summary>
    /// The engine declined the last Release request, so release decisions for this
    /// game are closed for the session instead of re-measuring every minute against
    /// a core that is never given back.
    /// </summary>
    public CoreTradeDecision AbandonUnapplied(bool engineReleased)
    {
        // Locked is terminal: Tick's switch has no Locked case, so every later pass returns action
        // None.
        _state = CoreTradeState.Locked;
        // An outcome already reached by Lock is kept; only a session without one is marked as not
        // applied.
        if (_outcome == CoreTradeOutcome.None)
        {
            _outcome = CoreTradeOutcome.NotAppliedByEngine;
        }

        _released = engineReleased;
        return new CoreTradeDecision(_state, CoreTradeAction.None, _outcome, _released, _quarantinedStats, _releasedStats);
    }

    /// <summary>
    /// Starts and resets the saturation and starvation windows.
    /// </summary>
    private void TrackLoadTriggers(
        long timestampMilliseconds,
        double? assignedLoadPercent,
        double? peakAssignedCoreLoadPercent,
        bool hasFrames)
    {
        // A null load never counts as saturated or starved, so unknown load can only keep or reset
        // the timers.
        var saturatedNow = assignedLoadPercent is >= SaturationPercent;
        // The busiest core is paired with the group mean, and starvation is never
        // counted without FRAMES: a completely stalled game is not starvation.
        var starvedNow = hasFrames
            && peakAssignedCoreLoadPercent is >= StarvationPeakPercent
            && assignedLoadPercent is >= StarvationMeanFloorPercent;

        TrackSignal(saturatedNow, timestampMilliseconds, ref _isSaturated, ref _saturatedSinceMilliseconds);
        TrackSignal(starvedNow, timestampMilliseconds, ref _isStarved, ref _starvedSinceMilliseconds);
    }

    private static void TrackSignal(bool active, long timestampMilliseconds, ref bool flag, ref long sinceMilliseconds)
    {
        // Any single pass without the signal resets its hold, so 15 s of saturation must be
        // continuous.
        if (!active)
        {
            flag = false;
        }
        else if (!flag)
        {
            flag = true;
            sinceMilliseconds = timestampMilliseconds;
        }
    }

    private bool IsSaturationRipe(long timestampMilliseconds) =>
        _isSaturated && timestampMilliseconds - _saturatedSinceMilliseconds >= (long)SaturationHold.TotalMilliseconds;

    private bool IsStarvationRipe(long timestampMilliseconds) =>
        _isStarved && timestampMilliseconds - _starvedSinceMilliseconds >= (long)StarvationHold.TotalMilliseconds;

    private CoreTradeAction TickHolding(long timestampMilliseconds)
    {
        if (!IsSaturationRipe(timestampMilliseconds) && !IsStarvationRipe(timestampMilliseconds))
        {
            return CoreTradeAction.None;
        }

        if (!_measureFrameRate)
        {
            // Without measurement, a ripe bottleneck releases the core at once and locks.
            return Lock(CoreTradeOutcome.ReleasedOnLoadWithoutExperiment, release: true);
        }

        _state = CoreTradeState.MeasuringQuarantined;
        // The arm clock starts at the trigger, not at the start of the bottleneck, so each arm
        // lasts a full 60 s of its own.
        _armStartedAtMilliseconds = timestampMilliseconds;
        _quarantinedArm.Clear();
        _quarantinedStats = FrameRateStats.Unknown;
        return CoreTradeAction.None;
    }

    private CoreTradeAction TickQuarantinedArm(long timestampMilliseconds, FrameRateSample? sample)
    {
        _quarantinedStats = _quarantinedArm.Update(timestampMilliseconds, sample);

        // The bottleneck cleared while this arm was being measured: the arm stands
        // down and waits for a new bottleneck.
        if (!_isSaturated && !_isStarved)
        {
            // A cleared bottleneck counts as a trial; after two, the quarantine is kept and
            // further trades stop.
            _trials++;
            _quarantinedArm.Clear();
            _quarantinedStats = FrameRateStats.Unknown;
            if (_trials >= MaxTrials)
            {
                return Lock(CoreTradeOutcome.QuarantineKeptNoSaturation, release: false);
            }

            _state = CoreTradeState.Holding;
            return CoreTradeAction.None;
        }

        // Both arms wait the full window before judging, however many samples have arrived.
        if (timestampMilliseconds - _armStartedAtMilliseconds < (long)ArmWindow.TotalMilliseconds)
        {
            return CoreTradeAction.None;
        }

        if (_quarantinedStats.SampleCount < MinSamplesPerArm)
        {
            // Fewer than 8 quarantined samples give no baseline to compare against, so the core is
            // released without measuring the other arm.
            return Lock(CoreTradeOutcome.ReleasedWithoutFrameRate, release: true);
        }

        _state = CoreTradeState.MeasuringReleased;
        _armStartedAtMilliseconds = timestampMilliseconds;
        // _released is set here, not through Lock, because the experiment continues; the Release
        // action is returned so the caller actually frees the core.
        _released = true;
        _releasedArm.Clear();
        _releasedStats = FrameRateStats.Unknown;
        return CoreTradeAction.Release;
    }

    private CoreTradeAction TickReleasedArm(long timestampMilliseconds, FrameRateSample? sample)
    {
        _releasedStats = _releasedArm.Update(timestampMilliseconds, sample);

        if (timestampMilliseconds - _armStartedAtMilliseconds < (long)ArmWindow.TotalMilliseconds)
        {
            return CoreTradeAction.None;
        }

        // Note the released arm does not watch the bottleneck: it runs its 60 s even if load
        // drops.
        if (_releasedStats.SampleCount < MinSamplesPerArm)
        {
            // Measuring against nothing at all is not a reason to keep a game on
            // fewer cores.
            return Lock(CoreTradeOutcome.ReleasedWithoutFrameRate, release: true);
        }

        if (!ReleaseWins(_quarantinedStats, _releasedStats))
        {
            return Lock(CoreTradeOutcome.QuarantineWonOnFrameRate, release: false);
        }

        return Lock(CoreTradeOutcome.ReleaseWonOnFrameRate, release: true);
    }

    /// <summary>
    /// The release wins when its mean frame rate beats the quarantined one by at
    /// least <see cref="MinFpsMarginPercent"/> and its worst frame rate does not fall
    /// more than <see cref="MaxWorstFpsRegressionPercent"/> below the quarantined
    /// worst frame rate. When either worst frame rate is unknown, the worst-frame
    /// condition is skipped.
    /// </summary>
    public static bool ReleaseWins(FrameRateStats quarantinedStats, FrameRateStats releasedStats)
    {
        // A missing or non-positive quarantined mean gives no margin to scale, so the quarantine
        // stands.
        if (quarantinedStats.AverageFps is not { } quarantinedAverage ||
            releasedStats.AverageFps is not { } releasedAverage ||
            quarantinedAverage <= 0)
        {
            return false;
        }

        // Example: a quarantined mean of 100 FPS needs at least 102 FPS released to win.
        if (releasedAverage < quarantinedAverage * (1 + MinFpsMarginPercent / 100))
        {
            return false;
        }

        if (quarantinedStats.WorstFps is not { } quarantinedWorst ||
            releasedStats.WorstFps is not { } releasedWorst ||
            quarantinedWorst <= 0)
        {
            // With a worst frame rate unknown, the mean margin alone decides.
            return true;
        }

        // Example: a quarantined worst of 50 FPS accepts a released worst down to 45 FPS.
        return releasedWorst >= quarantinedWorst * (1 - MaxWorstFpsRegressionPercent / 100);
    }

    private CoreTradeAction Lock(CoreTradeOutcome outcome, bool release)
    {
        _state = CoreTradeState.Locked;
        _outcome = outcome;

        // No action when the core is already where the outcome wants it, so the caller never
        // repeats a Release or Requarantine.
        if (_released == release)
        {
            return CoreTradeAction.None;
        }

        _released = release;
        return release ? CoreTradeAction.Release : CoreTradeAction.Requarantine;
    }

    /// <summary>
    /// Mean load of the distinct cores the plan currently assigns. SMT siblings
    /// count once, by the busier of the two, so two threads of one core must not
    /// read as two full cores. Nothing is returned when the layout does not
    /// describe the assignment, which keeps the saturation condition conservative.
    /// </summary>
    public static double? MeanAssignedCoreLoad(
        CpuLayout layout,
        IReadOnlyList<uint> assignedSetIds,
        IReadOnlyList<double?> usageByPosition)
    {
        var busiest = BusiestByAssignedCore(layout, assignedSetIds, usageByPosition);
        if (busiest is null)
        {
            return null;
        }

        // Averages per physical core: an 80 % and 20 % SMT pair counts as one core at 80 %.
        double total = 0;
        foreach (var load in busiest.Values)
        {
            total += load;
        }

        return total / busiest.Count;
    }

    /// <summary>
    /// The load of the busiest assigned core, or nothing when the layout does not
    /// describe the assignment.
    /// </summary>
    public static double? MaxAssignedCoreLoad(
        CpuLayout layout,
        IReadOnlyList<uint> assignedSetIds,
        IReadOnlyList<double?> usageByPosition)
    {
        var busiest = BusiestByAssignedCore(layout, assignedSetIds, usageByPosition);
        if (busiest is null)
        {
            return null;
        }

        // Never returned as -∞: BusiestByAssignedCore yields null rather than an empty map.
        var highest = double.NegativeInfinity;
        foreach (var load in busiest.Values)
        {
            highest = Math.Max(highest, load);
        }

        return highest;
    }

    /// <summary>
    /// One entry per distinct assigned core, taking the busier sibling. Null when
    /// the plan does not describe the caller's layout or no such load is known.
    ///
    /// An assigned set absent from the layout contributes nothing rather than
    /// guessing a core.
    /// </summary>
    private static Dictionary<(uint Group, uint CoreIndex), double>? BusiestByAssignedCore(
        CpuLayout layout,
        IReadOnlyList<uint> assignedSetIds,
        IReadOnlyList<double?> usageByPosition)
    {
        if (layout.IsEmpty || assignedSetIds.Count == 0)
        {
            return null;
        }

        var assigned = new HashSet<uint>(assignedSetIds);
        var busiest = new Dictionary<(uint Group, uint CoreIndex), double>();

        // Usage is matched to layout cores by position; a shorter usage list leaves trailing cores
        // unmeasured rather than failing.
        for (var position = 0; position < layout.Cores.Count && position < usageByPosition.Count; position++)
        {
            var core = layout.Cores[position];
            if (!assigned.Contains(core.CpuSetId) || usageByPosition[position] is not { } load)
            {
                continue;
            }

            // Keyed by group and core index, so siblings of one physical core merge while equal
            // core indices in different processor groups stay apart.
            var key = (core.Group, core.CoreIndex);
            busiest[key] = busiest.TryGetValue(key, out var existing) ? Math.Max(existing, load) : load;
        }

        // Null when no assigned core had a known load, which keeps both saturation and starvation
        // off.
        return busiest.Count == 0 ? null : busiest;
    }
}
