/*
 * Runs one game-boost session: once the engine is armed and a game is bound, each tick turns
 * observed processes into candidates, builds a plan through BoostPlanPolicy, and sends out as
 * batches only the steps that are not already applied, in flight or failed. Callers run BeginTick,
 * then Observe for each process, then EndTick. Batch answers come back through OnBatchResult or
 * OnBatchDropped, which move step keys (pid, start time, kind) between the applied, in-flight and
 * failed sets. Capacity and entitlement latches stop new work for the rest of the session, and
 * successful side-app placement or efficiency steps are learned into the game's stored profile.
 * Binding another game or disarming wipes session state through ResetSession.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Presentation.Boost;

/// <summary>
/// Oyun boost oturumunun derleyicisi: bir tick içindeki gözlemlerden aday kümesini
/// toplar, <see cref="BoostPlanPolicy"/> ile plan kurar ve sentinel'e bağlı uygulanmış,
/// askıda ve başarısız durum anahtarlarını izler. Aynı oyun oturumunda bir eylem
/// tekrar uygulanmaz; oyun bağlantısı değişince oturum sıfırlanır.
/// </summary>
public sealed class BoostSessionEngine
{
    /// <summary>
    /// Limit on tracked step keys. ApplyCapacityBudget subtracts the applied and in-flight counts
    /// from it to get the room left for budgeted steps; failed keys are not counted against it.
    /// </summary>
    public const int MaxTrackedEntries = 128;
    /// <summary>
    /// ReviseGameCpuSets refuses once the revision counter reaches this value. Only
    /// ConsumeCpuSetRevision increments the counter, and only ResetSession sets it back to zero.
    /// </summary>
    public const int MaxCpuSetRevisions = 2;
    /// <summary>
    /// RequestGameReapply grants at most this many reapplies per step kind in a session, because it
    /// refuses once the stored count is at or above this value.
    /// </summary>
    public const int MaxGameReappliesPerKind = 3;

    /// <summary>
    /// Keys the session counts as applied, filled by successful batch results and SeedApplied. Only
    /// the keys are read; every write stores 1.
    /// </summary>
    private readonly Dictionary<(uint Pid, long StartTime, BoostStepKind Kind), byte> _applied = new();
    /// <summary>
    /// Keys handed out in batches by EndTick that have not yet been answered or dropped.
    /// OnBatchResult and OnBatchDropped remove them, and so does pruning once the process is no
    /// longer seen.
    /// </summary>
    private readonly HashSet<(uint Pid, long StartTime, BoostStepKind Kind)> _inflight = new();
    /// <summary>
    /// IsTracked treats failed keys like applied ones, so a failed step is not planned again until
    /// RequestGameReapply, a CPU-set revision, pruning or a later success clears it.
    /// </summary>
    private readonly HashSet<(uint Pid, long StartTime, BoostStepKind Kind)> _failed = new();
    /// <summary>
    /// Process lifetimes observed in the open tick, the game itself included. PruneDeadTargets
    /// drops every tracked key whose pid and start time are missing here.
    /// </summary>
    private readonly HashSet<(uint Pid, long StartTime)> _seenThisTick = new();
    /// <summary>
    /// Candidates that matched a target of the game's profile this tick. EndTick lets these into
    /// the plan even when they are not confirmed rivals.
    /// </summary>
    private readonly HashSet<(uint Pid, long StartTime)> _profileMatchedThisTick = new();
    private readonly List<BoostCandidate> _candidates = new();
    /// <summary>
    /// Normalized image path per candidate, stored even when empty. RememberInProfile reads it when
    /// it learns a side-app target. BeginTick and ResetSession clear it.
    /// </summary>
    private readonly Dictionary<(uint Pid, long StartTime), string> _candidatePaths = new();
    /// <summary>
    /// LogDecline adds (name, reason) pairs here, so each decline is written once per session. Only
    /// ResetSession clears it.
    /// </summary>
    private readonly HashSet<(string Name, BoostDeclineReason Reason)> _loggedDeclines = new();
    private readonly BoostBenchmarkCase? _benchmarkCase;
    /// <summary>
    /// Marks the game's Priority step as retryable. RecordFailure sets it on Internal, Timeout or
    /// Unavailable and clears it on other codes. RequestGameReapply and ReconcileGamePriority also
    /// set it. A successful Priority result clears it.
    /// </summary>
    private (uint Pid, long StartTime)? _retryableGamePriorityFailure;
    private BoostProfiles _profiles = new();
    private SelectedGame? _game;
    /// <summary>
    /// Set the first time the game itself is observed with a non-empty normalized path. While it is
    /// empty, the profile is neither looked up nor learned.
    /// </summary>
    private string _gameNormalizedPath = string.Empty;
    /// <summary>
    /// The game's profile, either found by path or created by RememberInProfile. Its targets decide
    /// which observed processes count as profiled.
    /// </summary>
    private BoostGameProfile? _gameProfile;
    private CpuLayout _layout = CpuLayout.Empty;
    /// <summary>
    /// True only between a BeginTick that ran with an active session and the next EndTick. Observe
    /// does nothing while it is false.
    /// </summary>
    private bool _tickOpen;
    /// <summary>
    /// Set by a LIMIT_EXCEEDED request error, or when ApplyCapacityBudget finds no room. While it
    /// is set, EndTick returns no work and RequestGameReapply and ReviseGameCpuSets refuse.
    /// </summary>
    private bool _capacityLatch;
    /// <summary>
    /// Set by licensing, entitlement-expired or process-not-found request errors, with the same
    /// blocking effect as the capacity latch.
    /// </summary>
    private bool _entitlementLatch;
    private bool _loggedMissingGamePath;
    private bool _interruptCoreReleased;
    /// <summary>
    /// Set by ReviseGameCpuSets. ConsumeCpuSetRevision consumes it at the first EndTick in which
    /// neither game placement step is in flight.
    /// </summary>
    private bool _cpuSetRevisionPending;
    private int _cpuSetRevisions;
    private InterruptCoreDecision _interrupt = InterruptCoreDecision.Unmeasured;
    private CpuMachineProfile _machineProfile = CpuMachineProfile.Unmeasured;
    /// <summary>
    /// Per step kind, the number of reapplies granted and the time of the last grant.
    /// RequestGameReapply reads it for both the count cap and the cooldown.
    /// </summary>
    private readonly Dictionary<BoostStepKind, (int Count, DateTime Utc)> _gameReappliesPerKind = new();

    /// <summary>
    /// An undefined enum value for benchmarkCase throws. When gamePlacementEnabled is null, the
    /// value is taken from BoostGamePlacementPolicy.Enabled.
    /// </summary>
    public BoostSessionEngine(BoostBenchmarkCase? benchmarkCase = null, bool? gamePlacementEnabled = null)
    {
        if (benchmarkCase is { } value && !Enum.IsDefined(value))
        {
            throw new ArgumentOutOfRangeException(nameof(benchmarkCase));
        }

        _benchmarkCase = benchmarkCase;
        GamePlacementEnabled = gamePlacementEnabled ?? BoostGamePlacementPolicy.Enabled;
    }

    /// <summary>
    /// Passed into every plan. It also supplies the browser CPU threshold in Observe and the
    /// AccessRevision stored in failures. While it is null, a browser that is not profiled is never
    /// admitted as a candidate.
    /// </summary>
    public VerifiedBoostPolicy? Policy { get; set; }

    public bool GamePlacementEnabled { get; }

    // Çekirdek takası: yerleşim yeniden yazımı oturum başına en fazla
    // MaxCpuSetRevisions kez yapılır.
    public InterruptCoreDecision Interrupt => _interrupt;
    public int CpuSetRevisions => _cpuSetRevisions;
    public bool IsInterruptCoreReleased => _interruptCoreReleased;

    /// <summary>
    /// With game placement off, the stored decision is forced to Unmeasured whatever the caller
    /// passes. ResetSession also returns it to Unmeasured, so it has to be set again after each
    /// rebinding.
    /// </summary>
    public void SetInterruptDecision(InterruptCoreDecision decision)
    {
        _interrupt = GamePlacementEnabled ? decision : InterruptCoreDecision.Unmeasured;
    }

    // Makine yetenek profili; oturum arası kalıcı tutulmaz.
    public CpuMachineProfile MachineProfile => _machineProfile;
    /// <summary>
    /// ResetSession leaves this value unchanged, so it carries over game rebindings within the same
    /// engine instance.
    /// </summary>
    public void SetMachineProfile(CpuMachineProfile profile)
    {
        _machineProfile = profile;
    }

    /// <summary>
    /// Minimum gap between two grants of the same kind in RequestGameReapply, measured against the
    /// time of the previous grant.
    /// </summary>
    public static readonly TimeSpan GameReapplyCooldown = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Compares the game's observed priority class with High. It acts only for the bound game and
    /// for a defined, specified class. Example: after Priority was applied, an observed Normal
    /// class moves the key from applied to failed and marks it retryable. The method then returns
    /// true only if RequestGameReapply grants the reapply, which clears the key so the next EndTick
    /// plans Priority again. An observed High class removes nothing, but an earlier retryable
    /// failure can still be reapplied here.
    /// </summary>
    public bool ReconcileGamePriority(
        uint pid,
        long startTime,
        PriorityClass observedPriority,
        DateTime nowUtc)
    {
        if (!HasActiveSession
            || _game is not { } game
            || game.Pid != pid
            || game.StartTime != startTime
            || observedPriority == PriorityClass.Unspecified
            || !Enum.IsDefined(observedPriority))
        {
            return false;
        }

        var key = (pid, startTime, BoostStepKind.Priority);
        if (observedPriority != PriorityClass.High
            && _applied.Remove(key))
        {
            _failed.Add(key);
            _retryableGamePriorityFailure = (pid, startTime);
        }

        return _retryableGamePriorityFailure == (pid, startTime)
               && _failed.Contains(key)
               && RequestGameReapply(BoostStepKind.Priority, nowUtc);
    }

    /// <summary>
    /// Checks run in this order: placement kinds while placement is off, benchmark restriction,
    /// active session and latches, the allowed kinds, then the budget. Example with the cooldown: a
    /// grant at 0 s stores (1, 0); a call at 5 s is refused; one at 12 s stores (2, 12); one at 30
    /// s stores (3, 30); every later call is refused by the count, whatever the time.
    /// </summary>
    public bool RequestGameReapply(BoostStepKind kind, DateTime nowUtc)
    {
        if (!GamePlacementEnabled && kind is BoostStepKind.CpuSets or BoostStepKind.Affinity)
        {
            return false;
        }
        if (!BoostBenchmarkPolicy.AllowsGameStep(_benchmarkCase, kind))
        {
            return false;
        }
        if (!HasActiveSession || _capacityLatch || _entitlementLatch)
        {
            return false;
        }
        // Only these four kinds can be reapplied; GpuPriority and any other kind are refused.
        if (kind is not (BoostStepKind.Priority
                         or BoostStepKind.CpuSets
                         or BoostStepKind.Affinity
                         or BoostStepKind.EfficiencyOn))
        {
            return false;
        }

        // Kind başına bütçe: (game, kind) çifti en fazla MaxGameReappliesPerKind kez,
        // aralarında GameReapplyCooldown beklenerek yeniden uygulanır.
        if (_gameReappliesPerKind.TryGetValue(kind, out var usage))
        {
            if (usage.Count >= MaxGameReappliesPerKind)
            {
                return false;
            }

            if (nowUtc - usage.Utc < GameReapplyCooldown)
            {
                return false;
            }

            _gameReappliesPerKind[kind] = (usage.Count + 1, nowUtc);
        }
        else
        {
            _gameReappliesPerKind[kind] = (1, nowUtc);
        }

        var game = _game;
        if (game is null)
        {
            return false;
        }

        // Removing the key from all three sets makes IsTracked false, so the next EndTick includes
        // the step again if BoostPlanPolicy still produces it.
        var key = (game.Pid, game.StartTime, kind);
        _applied.Remove(key);
        _inflight.Remove(key);
        _failed.Remove(key);
        if (kind == BoostStepKind.Priority)
        {
            // This also keeps HasFailedGameActions true until the reapplied Priority step is in
            // flight or succeeds.
            _retryableGamePriorityFailure = (game.Pid, game.StartTime);
        }

        return true;
    }

    /// <summary>
    /// Asks for the game's placement to be rewritten with the interrupt core released or kept. The
    /// flag is only recorded here; ConsumeCpuSetRevision clears the placement keys later, in
    /// EndTick. Because the counter rises only when that happens, several accepted calls before one
    /// EndTick use up a single revision.
    /// </summary>
    public bool ReviseGameCpuSets(bool released)
    {
        if (!GamePlacementEnabled || _benchmarkCase != null) return false;
        // When the state already matches and nothing is pending, the call succeeds with no change,
        // even under a latch or with the revision budget used up.
        if (_interruptCoreReleased == released && !_cpuSetRevisionPending)
        {
            return true;
        }

        if (_capacityLatch || _entitlementLatch)
        {
            return false;
        }

        if (_cpuSetRevisions >= MaxCpuSetRevisions)
        {
            return false;
        }

        _interruptCoreReleased = released;
        _cpuSetRevisionPending = true;
        return true;
    }

    public bool IsArmed { get; private set; }

    // Oturumun fiilen açık olduğu tek kapı: armed VE bağlı bir oyun var.
    public bool HasActiveSession => IsArmed && _game != null;

    // Bu oturumda oyun için kayda girmiş bir eylem var mı?
    public bool HasAppliedGameActions => HasActiveSession
        && _applied.Keys.Any(key => key.Pid == _game!.Pid
            && key.StartTime == _game.StartTime);

    /// <summary>
    /// Besides failed keys for the game, a Priority step that RequestGameReapply has already
    /// cleared still counts here through the retryable marker, until that step is handed out again.
    /// </summary>
    public bool HasFailedGameActions => HasActiveSession
        // Priority son gerçek hatası yeniden denenebilir durumda ve askıda değilse
        // özellik başarısız sayılır.
        && (_failed.Any(key => key.Pid == _game!.Pid && key.StartTime == _game.StartTime)
            || (_retryableGamePriorityFailure == (_game!.Pid, _game.StartTime)
                && !_inflight.Contains((_game.Pid, _game.StartTime, BoostStepKind.Priority))));

    // Uygulayıcı kuyruğunda bekleyen oyun eylemleri.
    public bool HasInFlightGameActions => HasActiveSession
        && _inflight.Any(key => key.Pid == _game!.Pid && key.StartTime == _game.StartTime);

    public bool IsCapacityLatched => _capacityLatch;
    public bool IsEntitlementLatched => _entitlementLatch;

    // Son oyun boost hatası; oturum sıfırlanınca temizlenir.
    public BoostFailure? LastFailure { get; private set; }

    public BoostProfiles Profiles => _profiles;

    // Oturumdaki sentinel'in salt okunur gösterimi.
    public SelectedGame? SessionGame => _game;

    /// <summary>
    /// An Idle benchmark case never arms the engine; a null case does. Arm does not bind a game, so
    /// the session becomes active only once OnGameBindingChanged has supplied one.
    /// </summary>
    public void Arm(BoostProfiles profiles)
    {
        IsArmed = _benchmarkCase != BoostBenchmarkCase.Idle;
        _profiles = profiles;
    }

    /// <summary>
    /// Reads the sentinel before ResetSession clears the game, so the caller learns which game the
    /// ended session was about.
    /// </summary>
    public BoostTarget? Disarm()
    {
        var disarmedSentinel = CurrentSentinel();
        IsArmed = false;
        ResetSession();
        _game = null;
        return disarmedSentinel;
    }

    /// <summary>
    /// The same pid and start time, or null on both sides, returns null and keeps the session.
    /// Otherwise the previous sentinel is returned (null if there was none), and latches, budgets,
    /// revisions and tracked keys start fresh for the new game. IsArmed is left unchanged.
    /// </summary>
    public BoostTarget? OnGameBindingChanged(SelectedGame? game)
    {
        if (_game?.Pid == game?.Pid && _game?.StartTime == game?.StartTime)
        {
            return null;
        }
        var disarmedSentinel = CurrentSentinel();
        ResetSession();
        _game = game;
        return disarmedSentinel;
    }

    /// <summary>
    /// Without an active session the tick stays closed, so Observe and EndTick do nothing. Tracked
    /// keys carry over between ticks; only the per-tick candidate data is cleared.
    /// </summary>
    public void BeginTick(CpuLayout layout)
    {
        if (!HasActiveSession)
        {
            _tickOpen = false;
            return;
        }
        _layout = layout;
        _candidates.Clear();
        _candidatePaths.Clear();
        _seenThisTick.Clear();
        _profileMatchedThisTick.Clear();
        _tickOpen = true;
    }

    /// <summary>
    /// Records the lifetime as seen, then handles the bound game separately (path and profile
    /// lookup only). For any other process it decides candidacy: in benchmark mode only the
    /// product's own processes or profiled ones; otherwise own, profiled, or rival this tick. A
    /// browser that is not profiled must also reach the policy's rival CPU percentage for the
    /// logical core count.
    /// </summary>
    public void Observe(uint pid, long startTime, string name,
        string imagePath, double? cpuPercent, long? workingSetBytes,
        IReadOnlyList<uint> cpuSetIds, bool isRivalThisTick)
    {
        // Pid 0 is never recorded as seen, so it can never keep a tracked key alive.
        if (!_tickOpen || pid == 0)
        {
            return;
        }
        // _seenThisTick her izlenen ömürde kaydedilir.
        _seenThisTick.Add((pid, startTime));
        var game = _game;
        if (game != null && pid == game.Pid && startTime == game.StartTime)
        {
            // The lookup repeats on later observations while the normalized path stays empty, and
            // stops once a path is captured.
            if (_gameNormalizedPath.Length == 0)
            {
                _gameNormalizedPath = BoostProfileStore.NormalizePath(imagePath);
                if (_gameNormalizedPath.Length > 0)
                {
                    _gameProfile = _profiles.FindGame(game.Name, _gameNormalizedPath);
                }
            }
            return;
        }

        var normalizedPath = BoostProfileStore.NormalizePath(imagePath);
        var gameProfile = _gameProfile;
        // A process counts as profiled only when its normalized path is non-empty, the game has a
        // profile, and some profile target matches the name and path.
        var isProfiled = gameProfile is not null
                         && normalizedPath.Length > 0
                         && gameProfile.Targets.Any(target => target.Matches(name, normalizedPath));

        if (_benchmarkCase != null
            && !SideAppCatalog.IsSelfProcess(name)
            && !isProfiled)
        {
            return;
        }

        if (!SideAppCatalog.IsSelfProcess(name) && !isProfiled && !isRivalThisTick)
        {
            return;
        }

        var category = SideAppCatalog.Classify(name);
        if (category == SideAppCategory.Browser && !isProfiled)
        {
            var rivalThreshold = Policy?.Analysis.CpuRivalPercent(_layout.LogicalCount);
            // Example: with a threshold of 25, a browser at 30 is admitted, while one at 20 or
            // with no reading is dropped. A NaN reading is also dropped, because the comparison is
            // false.
            if (rivalThreshold is not { } threshold
                || cpuPercent is not { } browserCpu
                || !(browserCpu >= threshold))
            {
                return;
            }
        }

        var identity = (pid, startTime);
        // The identity's path is overwritten if the same lifetime is observed again in the tick.
        _candidatePaths[identity] = normalizedPath;
        if (isProfiled)
        {
            _profileMatchedThisTick.Add(identity);
        }

        _candidates.Add(new BoostCandidate(
            new BoostTarget(pid, startTime, name), category, cpuPercent, workingSetBytes, cpuSetIds));
    }

    /// <summary>
    /// Closes the tick, then prunes keys of processes not seen. It stops early under a latch, with
    /// an empty topology (the decline is written once per session), or with nothing new to do.
    /// Otherwise it plans, filters out tracked steps, applies the capacity budget, marks the steps
    /// in flight and splits them into batches.
    /// </summary>
    public BoostSessionTickResult EndTick(IReadOnlyList<ConfirmedNeighbor> confirmedRivals)
    {
        if (!_tickOpen)
        {
            return BoostSessionTickResult.Empty;
        }
        _tickOpen = false;
        PruneDeadTargets();
        // Latch altında yeni eylem yok.
        if (_capacityLatch || _entitlementLatch)
        {
            return BoostSessionTickResult.Empty;
        }
        var lines = new List<string>();
        if (_layout.IsEmpty)
        {
            LogDecline(lines, string.Empty, BoostDeclineReason.NoTopology);
            return new BoostSessionTickResult(Array.Empty<BoostBatch>(), lines);
        }
        var game = _game;
        if (game is null)
        {
            return lines.Count > 0
                ? new BoostSessionTickResult(Array.Empty<BoostBatch>(), lines)
                : BoostSessionTickResult.Empty;
        }
        // Plana yalnız ürünün kendi süreçleri, profile eşleşen hedefler ve onaylı
        // rakipler girer.
        var confirmedNames = new HashSet<string>(
            confirmedRivals.Select(neighbor => neighbor.Name),
            StringComparer.OrdinalIgnoreCase);
        // A candidate admitted by Observe as a rival, a high-CPU browser included, gets into the
        // plan only if its name is in confirmedRivals, compared case-insensitively.
        var rivals = _candidates
            .Where(candidate => candidate.Category == SideAppCategory.SelfProduct
                                || _profileMatchedThisTick.Contains(
                                    (candidate.Target.Pid, candidate.Target.StartTime))
                                || confirmedNames.Contains(candidate.Target.Name))
            .ToList();
        var sentinel = new BoostTarget(game.Pid, game.StartTime, game.Name);
        // Runs before planning so that CpuSets and Affinity keys cleared by a pending revision are
        // untracked, and the new plan's placement steps count as fresh.
        ConsumeCpuSetRevision(sentinel, lines);
        var plan = BoostPlanPolicy.Build(new BoostPlanInputs(
            _layout, sentinel, GameBoostMode.FullBoost, rivals)
        {
            Policy = Policy,
            GamePlacementEnabled = GamePlacementEnabled,
            Interrupt = _interrupt,
            IsInterruptCoreReleased = _interruptCoreReleased,
            Profile = _machineProfile
        });
        // The benchmark restriction is applied to the finished plan, and the plan's declines are
        // logged after it.
        plan = BoostBenchmarkPolicy.Restrict(plan, sentinel, _benchmarkCase);
        foreach (var decline in plan.Declines)
        {
            LogDecline(lines, decline.Name, decline.Reason);
        }
        var fresh = plan.Steps.Where(step => !IsTracked(step)).ToList();
        if (fresh.Count == 0)
        {
            return lines.Count > 0
                ? new BoostSessionTickResult(Array.Empty<BoostBatch>(), lines)
                : BoostSessionTickResult.Empty;
        }
        var applicable = ApplyCapacityBudget(fresh, rivals, lines);
        if (applicable.Count == 0)
        {
            return new BoostSessionTickResult(Array.Empty<BoostBatch>(), lines);
        }
        // Marking the steps in flight before returning keeps later ticks from planning them again
        // while the applier works. A batch that is never answered or dropped keeps its keys until
        // its processes stop being observed.
        foreach (var step in applicable)
        {
            _inflight.Add(KeyOf(step));
        }
        var batches = new List<BoostBatch>();
        // Each chunk keeps the order of the steps, which OnBatchResult relies on to pair result i
        // with step i.
        foreach (var chunk in ChunkSteps(applicable))
        {
            batches.Add(new BoostBatch(
                sentinel, chunk, [.. chunk.Select(BoostPlanWire.ToAction)]));
        }
        lines.Add(FormattableString.Invariant(
            $"plan: {applicable.Count} yeni eylem, {batches.Count} batch | oyun={game.Name} pid={game.Pid}"));
        return new BoostSessionTickResult(batches, lines);
    }

    /// <summary>
    /// Ignores batches for another sentinel, or any batch when there is no active session, and
    /// returns zero counts without touching state. Otherwise it clears the in-flight keys, then
    /// takes either the request-error path or the per-action path. On the per-action path, action i
    /// answers step i, and a missing or too-short result list counts as a failure with a null code.
    /// </summary>
    public BoostBatchOutcome OnBatchResult(
        BoostBatch batch, ApplyBoostPlanResult? result,
        ErrorCode? requestError, DateTime nowUtc, string? requestDetail = null)
    {
        if (!HasActiveSession || _game!.Pid != batch.Sentinel.Pid
            || _game.StartTime != batch.Sentinel.StartTime)
        {
            return new BoostBatchOutcome(
                0, 0, false, Array.Empty<string>(),
                Array.Empty<string>(), Array.Empty<AppliedBoostStep>());
        }
        foreach (var step in batch.Steps)
        {
            _inflight.Remove(KeyOf(step));
        }
        var applyLines = new List<string>();
        var monitoringLines = new List<string>();
        if (requestError != null)
        {
            // The stored detail has its control characters removed and is cut to at most 256
            // characters.
            LastFailure = new BoostFailure(
                nowUtc, batch.Sentinel, null, null, requestError.Value,
                new string((requestDetail ?? "").Where(c => !char.IsControl(c)).ToArray())[..
                    Math.Min(256, ((requestDetail ?? "").Where(c => !char.IsControl(c)).ToArray()).Length)],
                Policy?.AccessRevision ?? 0);
            // Only the game's Priority step, and only while it is marked retryable, is recorded
            // here. RecordFailure then keeps it retryable only for transient codes.
            // HandleRequestError deals with the other steps.
            foreach (var step in batch.Steps)
            {
                if (step.Kind == BoostStepKind.Priority
                    && _retryableGamePriorityFailure == (step.Target.Pid, step.Target.StartTime))
                {
                    RecordFailure(step, requestError.Value);
                }
            }

            HandleRequestError(batch, requestError.Value, applyLines, monitoringLines);
            return new BoostBatchOutcome(
                0, batch.Steps.Count, false, applyLines, monitoringLines,
                Array.Empty<AppliedBoostStep>());
        }
        var applied = 0;
        var failed = 0;
        var changedInProfile = false;
        var appliedSteps = new List<AppliedBoostStep>();
        for (var i = 0; i < batch.Steps.Count; i++)
        {
            var step = batch.Steps[i];
            var single = result != null && i < result.Actions.Count ? result.Actions[i] : null;
            // A result code of Unspecified is taken as success.
            if (single is { Code: ErrorCode.Unspecified })
            {
                _failed.Remove(KeyOf(step));
                if (step.Kind == BoostStepKind.Priority
                    && _retryableGamePriorityFailure == (step.Target.Pid, step.Target.StartTime))
                {
                    _retryableGamePriorityFailure = null;
                }

                _applied[KeyOf(step)] = 1;
                applied++;
                appliedSteps.Add(new AppliedBoostStep(step, single));
                var applyDetail = DescribePrevious(single);
                applyLines.Add($"{DescribeStep(step)} | OK{applyDetail}");
                changedInProfile |= RememberInProfile(step, nowUtc, monitoringLines);
            }
            else
            {
                RecordFailure(step, single?.Code);
                failed++;
                var detail = single?.Code.ToString() ?? "MISSING_RESULT";
                // Only the first failing step of this batch sets LastFailure; a later batch with
                // failures replaces it.
                if (failed == 1)
                {
                    // İlk hata nedeni oturumda tutulur.
                    LastFailure = new BoostFailure(
                        nowUtc, batch.Sentinel, step.Target, step.Kind,
                        single?.Code ?? ErrorCode.Internal,
                        single is null ? "missing_result" : "", Policy?.AccessRevision ?? 0);
                }

                applyLines.Add($"{DescribeStep(step)} | FAILED {detail}");
            }
        }
        return new BoostBatchOutcome(
            applied, failed, changedInProfile, applyLines, monitoringLines, appliedSteps);
    }

    // Kuyruktan düşen batch'in adımları askıdan çıkar; yeniden denenebilir oyun
    // Priority hatası başarısız olarak işaretlenir.
    public void OnBatchDropped(BoostBatch batch)
    {
        foreach (var step in batch.Steps)
        {
            _inflight.Remove(KeyOf(step));
            if (step.Kind == BoostStepKind.Priority
                && _retryableGamePriorityFailure == (step.Target.Pid, step.Target.StartTime))
            {
                _failed.Add(KeyOf(step));
            }
        }
    }

    // Çekirdeğin bildirdiği etkilerden bu oyuna bağlı olanları uygulanmış sayar.
    public void SeedApplied(WatcherStateResult state, SelectedGame boundGame)
    {
        foreach (var effect in state.Effects)
        {
            if (effect.SentinelPid != boundGame.Pid
                || effect.SentinelStartTime != boundGame.StartTime)
            {
                continue;
            }
            BoostStepKind? kind = effect.Kind switch
            {
                WatchedEffectKind.PlanPriority => BoostStepKind.Priority,
                WatchedEffectKind.PlanCpuSets => BoostStepKind.CpuSets,
                WatchedEffectKind.PlanEfficiency => BoostStepKind.EfficiencyOn,
                WatchedEffectKind.PlanGpuPriority => BoostStepKind.GpuPriority,
                WatchedEffectKind.PlanAffinity => BoostStepKind.Affinity,
                _ => null
            };
            if (kind == null)
            {
                continue;
            }

            // Temizliği başlamış affinity etkisi uygulanmış sayılmaz.
            if (kind == BoostStepKind.Affinity
                && effect.AffinityInheritance?.CleanupStarted == true)
            {
                _applied.Remove((effect.Pid, effect.ProcessStartTime, kind.Value));
                continue;
            }

            _applied[(effect.Pid, effect.ProcessStartTime, kind.Value)] = 1;
        }
    }

    /// <summary>
    /// LimitExceeded sets the capacity latch, and licensing, expiry or process-not-found set the
    /// entitlement latch. ChannelGap and WatcherGenerationChanged only log, which leaves the steps
    /// untracked. Every other code records each step of the batch as failed.
    /// </summary>
    private void HandleRequestError(
        BoostBatch batch, ErrorCode code, List<string> applyLines, List<string> monitoringLines)
    {
        applyLines.Add(FormattableString.Invariant($"batch FAILED (istek düzeyi) {code} | {batch.Steps.Count} eylem"));
        switch (code)
        {
            case ErrorCode.LimitExceeded:
                // LIMIT_EXCEEDED: bu oturumda yeni eylem üretilmez, uygulanmış
                // eylemler olduğu gibi kalır.
                _capacityLatch = true;
                monitoringLines.Add("latch: kapasite (LIMIT_EXCEEDED) — bu oturumda yeni eylem üretilmeyecek");
                break;
            case ErrorCode.FeatureNotLicensed:
            case ErrorCode.EntitlementExpired:
            case ErrorCode.ProcessNotFound:
                _entitlementLatch = true;
                monitoringLines.Add(FormattableString.Invariant($"latch: lease ({code}) — bu oturumda yeni eylem üretilmeyecek"));
                break;
            case ErrorCode.ChannelGap:
            case ErrorCode.WatcherGenerationChanged:
                monitoringLines.Add("sentinel yaşamıyor — oturum binding senkronunda kapanacak");
                break;
            default:
                foreach (var step in batch.Steps)
                {
                    RecordFailure(step, code);
                }

                break;
        }
    }

    /// <summary>
    /// Moves the key from applied to failed. For the bound game's Priority step, only Internal,
    /// Timeout or Unavailable keep it retryable; any other code, null included, clears the marker.
    /// </summary>
    private void RecordFailure(BoostPlanStep step, ErrorCode? code)
    {
        _applied.Remove(KeyOf(step));
        _failed.Add(KeyOf(step));
        if (step.Kind == BoostStepKind.Priority
            && _game is { } game
            && step.Target.Pid == game.Pid
            && step.Target.StartTime == game.StartTime)
        {
            // Yalnız geçici hatalar oyun Priority'sini yeniden denenebilir bırakır.
            _retryableGamePriorityFailure = code is ErrorCode.Internal or ErrorCode.Timeout or ErrorCode.Unavailable
                ? (game.Pid, game.StartTime)
                : null;
        }
    }

    /// <summary>
    /// Returns true only when the profile store was written, and never in benchmark mode. A game
    /// step creates an empty profile once, if the game path is fully qualified and no profile
    /// exists yet. A side-app step merges placement or efficiency intent into a matching target, or
    /// adds a new one. The store's Upsert may evict older entries, which are reported as monitoring
    /// lines.
    /// </summary>
    private bool RememberInProfile(BoostPlanStep step, DateTime nowUtc, List<string> monitoringLines)
    {
        if (_benchmarkCase != null)
        {
            return false;
        }

        var game = _game;
        if (game is null)
        {
            return false;
        }

        if (step.Target.Pid == game.Pid && step.Target.StartTime == game.StartTime)
        {
            if (_gameNormalizedPath.Length == 0
                || !Path.IsPathFullyQualified(_gameNormalizedPath)
                || _gameProfile is not null)
            {
                return false;
            }

            _gameProfile = new BoostGameProfile(
                game.Name, _gameNormalizedPath, new List<BoostProfileTarget>(), nowUtc);
            foreach (var drop in _profiles.Upsert(_gameProfile))
            {
                monitoringLines.Add("profil: oyun kapasitesi nedeniyle çıkarıldı: " + drop.GameName);
            }

            return true;
        }

        if (_gameNormalizedPath.Length == 0)
        {
            if (!_loggedMissingGamePath)
            {
                _loggedMissingGamePath = true;
                monitoringLines.Add("profil: oyunun imaj yolu okunamadı — öğrenme bu oturumda atlanıyor (fail-closed)");
            }

            return false;
        }

        if (!_candidatePaths.TryGetValue((step.Target.Pid, step.Target.StartTime), out var targetPath)
            || targetPath.Length == 0)
        {
            monitoringLines.Add(FormattableString.Invariant(
                $"profil: {step.Target.Name} imaj yolu okunamadı — kalıcı kural yazılmadı (Rules §9)"));
            return false;
        }

        // Side-app Priority and GpuPriority steps are not learned.
        var wantsPlacement = step.Kind is BoostStepKind.CpuSets or BoostStepKind.Affinity;
        var wantsEfficiency = step.Kind == BoostStepKind.EfficiencyOn;
        if (!wantsPlacement && !wantsEfficiency)
        {
            return false;
        }

        // The fully-qualified path check applies only in the game branch. Here a missing profile
        // is simply built from the current non-empty game path.
        var profile = _gameProfile
                      ?? new BoostGameProfile(game.Name, _gameNormalizedPath, new List<BoostProfileTarget>(), nowUtc);
        var targets = new List<BoostProfileTarget>(profile.Targets);
        var index = targets.FindIndex(target => target.Matches(step.Target.Name, targetPath));
        if (index >= 0)
        {
            var existing = targets[index];
            // Flags are combined with OR, so once a target wants placement or efficiency, later
            // steps never turn that off.
            targets[index] = existing with
            {
                WantsEfficiencyPlacement = existing.WantsEfficiencyPlacement | wantsPlacement,
                WantsEfficiencyMode = existing.WantsEfficiencyMode | wantsEfficiency,
                LastAppliedUtc = nowUtc
            };
        }
        else
        {
            targets.Add(new BoostProfileTarget(
                step.Target.Name, targetPath, SideAppCatalog.Classify(step.Target.Name),
                wantsPlacement, wantsEfficiency, nowUtc));
        }

        _gameProfile = profile with { Targets = targets, UpdatedUtc = nowUtc };
        foreach (var drop in _profiles.Upsert(_gameProfile))
        {
            monitoringLines.Add(drop.IsWholeGame
                ? FormattableString.Invariant($"profil: tavan — {drop.GameName} profili düştü (en eski)")
                : FormattableString.Invariant($"profil: tavan — {drop.GameName}/{drop.TargetName} hedefi düştü (en eski)"));
        }

        // Read back because Upsert may have dropped targets or the whole game profile. If the
        // profile was dropped, this becomes null.
        _gameProfile = _profiles.FindGame(game.Name, _gameNormalizedPath);
        return true;
    }

    // Ürünün kendi adımları paydan muaftır; kalan pay oyuna, sonra CPU kullanımı
    // yüksek hedeflere verilir.
    private List<BoostPlanStep> ApplyCapacityBudget(
        List<BoostPlanStep> fresh, List<BoostCandidate> eligible, List<string> lines)
    {
        var exempt = new List<BoostPlanStep>();
        var budgeted = new List<BoostPlanStep>(fresh.Count);
        foreach (var step in fresh)
        {
            if (SideAppCatalog.IsSelfProcess(step.Target.Name))
            {
                exempt.Add(step);
            }
            else
            {
                budgeted.Add(step);
            }
        }

        // No room left sets the capacity latch, so every later EndTick in this session stops
        // early.
        var room = MaxTrackedEntries - _applied.Count - _inflight.Count;
        if (room <= 0)
        {
            _capacityLatch = true;
            lines.Add(FormattableString.Invariant(
                $"latch: kapasite (pay dolu, {_applied.Count} kayıt) — {budgeted.Count} eylem ertelendi, bu oturumda yeni eylem üretilmeyecek"));
            if (exempt.Count > 0)
            {
                lines.Add(FormattableString.Invariant(
                    $"kapasite: ürünün kendi {exempt.Count} adımı paydan muaf — uygulanıyor"));
            }

            return exempt;
        }

        if (budgeted.Count <= room)
        {
            exempt.AddRange(budgeted);
            return exempt;
        }

        var cpuByIdentity = eligible.ToDictionary(
            candidate => (candidate.Target.Pid, candidate.Target.StartTime),
            candidate => candidate.CpuPercent);
        var groups = budgeted
            .GroupBy(step => (step.Target.Pid, step.Target.StartTime))
            .OrderByDescending(group =>
            {
                if (_game is { } game && group.Key.Pid == game.Pid && group.Key.StartTime == game.StartTime)
                {
                    return double.MaxValue;
                }

                // A missing or null CPU reading ranks as -1, below any measured value. Ties are
                // then broken by name, case-insensitively, and by pid, which makes the order
                // stable.
                return cpuByIdentity.TryGetValue(group.Key, out var cpu) ? cpu ?? -1d : -1d;
            })
            .ThenBy(group => group.First().Target.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(group => group.Key.Pid);

        var selected = new List<BoostPlanStep>(room + exempt.Count);
        var used = 0;
        var deferred = new List<string>();
        foreach (var group in groups)
        {
            var steps = group.ToList();
            if (used + steps.Count <= room)
            {
                selected.AddRange(steps);
                used += steps.Count;
            }
            else
            {
                deferred.Add(group.First().Target.Name);
            }
        }

        selected.AddRange(exempt);
        if (deferred.Count > 0)
        {
            lines.Add(FormattableString.Invariant(
                $"kapasite: pay {MaxTrackedEntries} — ertelenen hedefler: {string.Join(", ", deferred)}"));
        }

        return selected;
    }

    /// <summary>
    /// Waits while either game placement step is in flight and leaves the revision pending for a
    /// later tick. Otherwise it clears the game's CpuSets and Affinity keys from the applied and
    /// failed sets so the plan rewrites them, and counts the revision.
    /// </summary>
    private void ConsumeCpuSetRevision(BoostTarget sentinel, List<string> lines)
    {
        if (!_cpuSetRevisionPending)
        {
            return;
        }

        var cpuSetsKey = (sentinel.Pid, sentinel.StartTime, BoostStepKind.CpuSets);
        var affinityKey = (sentinel.Pid, sentinel.StartTime, BoostStepKind.Affinity);
        if (_inflight.Contains(cpuSetsKey) || _inflight.Contains(affinityKey))
        {
            return;
        }

        _cpuSetRevisionPending = false;
        _applied.Remove(cpuSetsKey);
        _applied.Remove(affinityKey);
        _failed.Remove(cpuSetsKey);
        _failed.Remove(affinityKey);
        _cpuSetRevisions++;
        var quarantine = _interruptCoreReleased ? "kapalı" : "açık";
        lines.Add(FormattableString.Invariant(
            $"çekirdek takası: yerleşim yeniden yazılıyor ({_cpuSetRevisions}/{MaxCpuSetRevisions}) | karantina={quarantine}"));
    }

    private void PruneDeadTargets()
    {
        // Keys are copied before removal because a collection cannot be changed while it is being
        // enumerated. Since this runs at EndTick, the game's keys survive only if the game was
        // observed in this tick.
        PruneKeys(_applied.Keys.ToList(), _applied.Remove);
        PruneKeys([.. _failed], key => _failed.Remove(key));
        PruneKeys([.. _inflight], key => _inflight.Remove(key));
    }

    private void PruneKeys(
        IReadOnlyList<(uint Pid, long StartTime, BoostStepKind Kind)> keys,
        Func<(uint Pid, long StartTime, BoostStepKind Kind), bool> remove)
    {
        foreach (var key in keys)
        {
            if (!_seenThisTick.Contains((key.Pid, key.StartTime)))
            {
                remove(key);
            }
        }
    }

    /// <summary>
    /// An empty name marks a plan-wide decline. HashSet.Add returning false suppresses repeats for
    /// the rest of the session.
    /// </summary>
    private void LogDecline(List<string> lines, string name, BoostDeclineReason reason)
    {
        if (_loggedDeclines.Add((name, reason)))
        {
            lines.Add(name.Length == 0
                ? FormattableString.Invariant($"decline (plan-geneli): {reason}")
                : FormattableString.Invariant($"decline: {name} — {reason}"));
        }
    }

    private bool IsTracked(BoostPlanStep step)
    {
        var key = KeyOf(step);
        return _applied.ContainsKey(key) || _inflight.Contains(key) || _failed.Contains(key);
    }

    private static (uint Pid, long StartTime, BoostStepKind Kind) KeyOf(BoostPlanStep step)
    {
        return (step.Target.Pid, step.Target.StartTime, step.Kind);
    }

    /// <summary>
    /// Example: if MaxActionsPerRequest were 8, 20 steps would give chunks of 8, 8 and 4. GetRange
    /// returns a new list for each chunk.
    /// </summary>
    private static IEnumerable<IReadOnlyList<BoostPlanStep>> ChunkSteps(List<BoostPlanStep> steps)
    {
        for (var offset = 0; offset < steps.Count; offset += BoostPlanWire.MaxActionsPerRequest)
        {
            yield return steps.GetRange(offset, Math.Min(
                BoostPlanWire.MaxActionsPerRequest, steps.Count - offset));
        }
    }

    private static string DescribeStep(BoostPlanStep step)
    {
        var action = step.Kind switch
        {
            BoostStepKind.CpuSets => "CPU_SETS[" + string.Join(",", step.CpuSetIds) + "]",
            BoostStepKind.Priority => "PRIORITY " + step.Priority,
            BoostStepKind.EfficiencyOn => "ECOQOS_ON",
            BoostStepKind.GpuPriority => "GPU_PRIORITY " + step.GpuPriority,
            BoostStepKind.Affinity => FormattableString.Invariant($"AFFINITY 0x{step.AffinityMask:X}"),
            _ => step.Kind.ToString()
        };
        // The reason is written as its integer value, not its name.
        return FormattableString.Invariant(
            $"{step.Target.Name} pid={step.Target.Pid} | {action} | reason={(int)step.Reason}");
    }

    /// <summary>
    /// Reports only the first previous value that is set, checked in this order: CPU sets,
    /// priority, efficiency mode, GPU priority, affinity. An affinity mask of 0 counts as not set.
    /// </summary>
    private static string DescribePrevious(PlannedBoostActionResult result)
    {
        if (result.PreviousCpuSets != null)
        {
            return " prev=cpu_sets[" + string.Join(",", result.PreviousCpuSets.CpuSetIds) + "]";
        }

        if (result.PreviousPriority != PriorityClass.Unspecified)
        {
            return " prev=priority:" + result.PreviousPriority;
        }

        if (result.PreviousEfficiencyMode != EfficiencyMode.Unspecified)
        {
            return " prev=ecoqos:" + result.PreviousEfficiencyMode;
        }

        if (result.PreviousGpuPriority != GpuPriority.Unspecified)
        {
            return " prev=gpu:" + result.PreviousGpuPriority;
        }

        if (result.PreviousAffinityMask != 0)
        {
            return FormattableString.Invariant($" prev=affinity:0x{result.PreviousAffinityMask:X}");
        }

        return string.Empty;
    }

    private BoostTarget? CurrentSentinel()
    {
        var game = _game;
        if (game is null)
        {
            return null;
        }

        return new BoostTarget(game.Pid, game.StartTime, game.Name);
    }

    /// <summary>
    /// Clears every piece of session-bound state, the game binding included. IsArmed, Policy, the
    /// profiles, the machine profile and the benchmark case are left unchanged.
    /// </summary>
    private void ResetSession()
    {
        LastFailure = null;
        _applied.Clear();
        _inflight.Clear();
        _failed.Clear();
        _retryableGamePriorityFailure = null;
        _candidates.Clear();
        _candidatePaths.Clear();
        _seenThisTick.Clear();
        _profileMatchedThisTick.Clear();
        _loggedDeclines.Clear();
        _game = null;
        _gameNormalizedPath = string.Empty;
        _gameProfile = null;
        _layout = CpuLayout.Empty;
        _tickOpen = false;
        _capacityLatch = false;
        _entitlementLatch = false;
        _loggedMissingGamePath = false;
        _interrupt = InterruptCoreDecision.Unmeasured;
        _interruptCoreReleased = false;
        _cpuSetRevisionPending = false;
        _cpuSetRevisions = 0;
        _gameReappliesPerKind.Clear();
    }
}

public sealed record BoostSessionTickResult(
    IReadOnlyList<BoostBatch> Batches,
    IReadOnlyList<string> MonitoringLines)
{
    /// <summary>
    /// Shared instance with no batches and no lines, returned when a tick produces nothing to send
    /// or report.
    /// </summary>
    public static readonly BoostSessionTickResult Empty = new(Array.Empty<BoostBatch>(), Array.Empty<string>());
}

// Başarılı uygulanan adım ve uygulayıcının yanıtı.
public sealed record AppliedBoostStep(BoostPlanStep Step, PlannedBoostActionResult Response);
