/*
 * Answers the assistant model's tool calls using only the injected system gateway and app context.
 * Read tools pass through RunReadOnlyAsync, which picks a handler by tool name, gathers data from
 * the gateway and serializes it through the redactor. State-changing tools pass through
 * ProposeAsync, which checks the request and returns either an immediate JSON answer or a card
 * with localized details and an Apply callback. When the user confirms, that callback re-reads
 * live state, makes the change, logs it through the app context and may return an undo closure.
 * The one piece of shared mutable state is the map of listed start times: the memory listing
 * writes it and close proposals read it, so a close check depends on the most recent listing.
 * Inside the two entry points, service, I/O, timeout and invalid-operation exceptions become
 * "unavailable" JSON; exceptions thrown later inside an Apply callback are not caught by those
 * entry points.
 */
using System.Globalization;
using System.Text.Json;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Assistant;

/// <summary>
/// Executes Mamba's tools with the exact authority of the current user. The model has no capability
/// of its own: every call goes through the calling user's own gateway, and every destructive call is
/// proposed here and only carried out once the user confirms it.
/// </summary>
public sealed partial class AssistantToolExecutor
{
    /// <summary>
    /// Upper limit, in characters of raw serialized JSON before redaction, for the document
    /// ActivityAsync returns. Trailing activity entries are dropped until the document fits.
    /// </summary>
    internal const int ActivityBudgetChars = 5400;

    /// <summary>
    /// Every serialization in this class uses these options, including the length test in
    /// ActivityAsync, so the measured length matches the JSON that reaches the redactor.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        // The default encoder would escape Cyrillic and other non-ASCII process names. The model must
        // read the response exactly as the user's Windows shows it.
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>
    /// Assigned only by the constructor in the code shown. Every service read and write in this
    /// class goes through this instance.
    /// </summary>
    private IAssistantSystemGateway _gateway;
    private IAssistantAppContext _app;
    private AssistantRedactor _redactor;

    /// <summary>
    /// Creation times of the processes the model listed, per Pid. A close proposal for a listed Pid
    /// must still be the same process we listed (Pids are reused by Windows).
    /// </summary>
    private readonly Dictionary<uint, long> _listedStartTimes = [];

    /// <summary>
    /// Stores the three collaborators without checking them. A null argument shows up only when a
    /// tool first uses that collaborator.
    /// </summary>
    public AssistantToolExecutor(IAssistantSystemGateway gateway, IAssistantAppContext app, AssistantRedactor redactor)
    {
        _gateway = gateway;
        _app = app;
        _redactor = redactor;
    }

    /// <summary>
    /// Read tools answer immediately and cost the user nothing to call. The result is already
    /// redacted: the model must never see the full Windows username or the private hostname.
    /// </summary>
    public async Task<string> RunReadOnlyAsync(AssistantToolRequest request, CancellationToken cancellationToken)
    {
        // Only the exception types named in the two catch clauses are turned into JSON. Any other
        // exception reaches the caller.
        try
        {
            // Handlers are chosen by exact tool name, and an unknown name produces an invalid_tool
            // answer instead of an exception. ConfigureAwait(true) resumes each handler on the
            // captured context, which matters because several handlers call into the app context
            // after awaiting.
            var result = request.Name switch
            {
                "get_status" => await StatusAsync(cancellationToken).ConfigureAwait(true),
                "get_recent_activity" => await ActivityAsync(request.Limit, cancellationToken).ConfigureAwait(true),
                "get_app_rules" => await RulesAsync(request.App, cancellationToken).ConfigureAwait(true),
                "list_top_memory_processes" => await TopMemoryAsync(request.Limit, cancellationToken).ConfigureAwait(true),
                "reduce_gpu_overclock" => await GpuReportAsync(request.Percent, cancellationToken).ConfigureAwait(true),
                _ => (object)new { status = "invalid_tool" },
            };
            // Every result is serialized and then passed through the redactor, as the summary
            // above requires.
            return Serialize(result);
        }
        catch (SoldaZaServiceException ex)
        {
            // The reason is the service error code's enum name as ToString produces it. Unlike the
            // effect kinds elsewhere, it is not converted to snake_case.
            return Serialize(new { status = "unavailable", reason = ex.Code.ToString() });
        }
        catch (Exception ex) when (ex is IOException or TimeoutException or InvalidOperationException)
        {
            // All transport-level failures collapse into a single reason, so the model cannot tell
            // a timeout from a broken pipe.
            return Serialize(new { status = "unavailable", reason = "service_unreachable" });
        }
    }

    /// <summary>
    /// Turn a state-changing request into a proposal the user can read: never execute a
    /// state-changing action without the user seeing it. The returned proposal contains both the
    /// card the Boost page shows and the callback that performs the action; the callback is not
    /// reachable from the request itself.
    /// </summary>
    public async Task<AssistantProposal> ProposeAsync(AssistantToolRequest request, CancellationToken cancellationToken)
    {
        // The same exception mapping as in RunReadOnlyAsync applies, but here failures are wrapped
        // in an immediate proposal, so callers always receive a proposal object.
        try
        {
            // Three proposals read from the service before the card is built.
            // disable_gpu_overclock checks only app settings, so it runs synchronously.
            return request.Name switch
            {
                "set_app_priority" => await ProposePriorityAsync(request, cancellationToken).ConfigureAwait(true),
                "remove_app_rule" => await ProposeRemovalAsync(request, cancellationToken).ConfigureAwait(true),
                "close_processes" => await ProposeCloseAsync(request, cancellationToken).ConfigureAwait(true),
                "disable_gpu_overclock" => ProposeGpuOff(request),
                _ => Immediate(request, new { status = "invalid_tool" }),
            };
        }
        catch (SoldaZaServiceException ex)
        {
            // An immediate proposal carries result JSON and no Apply callback, so the caller has
            // nothing to confirm.
            return Immediate(request, new { status = "unavailable", reason = ex.Code.ToString() });
        }
        catch (Exception ex) when (ex is IOException or TimeoutException or InvalidOperationException)
        {
            return Immediate(request, new { status = "unavailable", reason = "service_unreachable" });
        }
    }

    /// <summary>
    /// The user said no to a card, or never confirmed it. This is a local acknowledgement only and
    /// changes nothing.
    /// </summary>
    public string Cancelled()
    {
        // No gateway call is made. The text still goes through Serialize and therefore the
        // redactor.
        return Serialize(new { status = "cancelled_by_user", applied = false });
    }

    // ---------------------------------------------------------------- read-only tools

    private async Task<object> StatusAsync(CancellationToken cancellationToken)
    {
        // Captured on the UI thread, before the first await.
        var snapshot = _app.CaptureStatus();
        // Each of the three reads is optional and is awaited in turn. If one fails, only its
        // section becomes null and the rest of the status is still reported.
        var rules = await Optional(() => _gateway.ListRulesAsync(cancellationToken)).ConfigureAwait(true);
        var watcher = await Optional(() => _gateway.GetWatcherStateAsync(cancellationToken)).ConfigureAwait(true);
        var gpu = await Optional(() => _gateway.GetGpuOverclockAsync(cancellationToken)).ConfigureAwait(true);

        // If the rule list could not be read, rules is null. For example, if the watcher reports
        // two BoostSettled effects, recentEffects contains {change:"boost_settled",count:2}.
        return new
        {
            status = "ok",
            capturedAt = LocalTime(DateTimeOffset.Now),
            game = snapshot.GameName ?? "none_detected",
            boost = new
            {
                requested = snapshot.BoostOn,
                engaged = snapshot.BoostArmed,
            },
            ultraBoostSelected = snapshot.UltraBoostSelected,
            smartRouting = snapshot.SmartRouteEnabled,
            powerProfile = snapshot.PowerProfile,
            priorityPlan = snapshot.Plan,
            rules = rules is null
                ? null
                : new
                {
                    total = rules.Count,
                    enabled = rules.Count(rule => rule.Enabled),
                },
            recentEffects = watcher?.Effects
                .GroupBy(effect => Wire(effect.Kind.ToString()))
                .Select(group => new { change = group.Key, count = group.Count() })
                .ToArray(),
            gpuOverclock = GpuLive(gpu, snapshot.SkipGpuTuning),
            features = AssistantFeatureCatalog.Build(snapshot),
            featureFacts = AssistantFeatureCatalog.Facts,
        };
    }

    /// <summary>
    /// Combines the app's in-session action log with watcher and GPU state read from the service.
    /// Both service reads are optional.
    /// </summary>
    private async Task<object> ActivityAsync(int limit, CancellationToken cancellationToken)
    {
        var watcher = await Optional(() => _gateway.GetWatcherStateAsync(cancellationToken)).ConfigureAwait(true);
        var gpu = await Optional(() => _gateway.GetGpuOverclockAsync(cancellationToken)).ConfigureAwait(true);

        // The activity section is capped at ActivityBudgetChars. Entries past the budget are dropped
        // from the end and counted, rather than cutting the serialized JSON.
        var actions = _app.RecentActions(limit)
            .Select(entry =>
            {
                // An entry carrying a structured event becomes an object whose single key is
                // "event" (the @ only allows the C# keyword as a name). Plain entries keep the
                // time, process, action and detail fields.
                if (entry.Event is { } activity)
                {
                    return (object)new { @event = Event(activity) };
                }

                return new
                {
                    at = entry.Time,
                    process = entry.ProcessName,
                    action = entry.Action,
                    detail = entry.Detail,
                };
            })
            .ToList();

        // Starts with every collected entry visible. The loop below lowers this count.
        int count = actions.Count;
        // Builds the complete response for a given number of visible entries. It is rebuilt on
        // every trial so that recentActionsHidden always matches what was cut; for example, 30
        // entries with 24 shown reports 6 hidden, and null when none are hidden.
        object Document(int openCount)
        {
            return new
            {
                status = "ok",
                scope = "this_app_session",
                bufferCapturedAt = LocalTime(DateTimeOffset.Now),
                recentActions = actions.Take(openCount).ToArray(),
                recentActionsHidden = openCount < actions.Count ? actions.Count - openCount : (int?)null,
                recentEffects = watcher?.Effects
                    .Take(20)
                    .Select(effect => new { change = Wire(effect.Kind.ToString()), pid = effect.Pid })
                    .ToArray(),
                recoveredOrphanCount = watcher?.RecoveredOrphanCount,
                lastGpuRevertReason = gpu is { LastRevertReason: not GpuRevertReason.Unspecified } ? Wire(gpu.LastRevertReason.ToString()) : null,
            };
        }

        // Serializes the whole document and removes one entry from the end at a time. For example,
        // if 30 entries produce 6,000 characters, entries are dropped until the JSON is at most
        // 5,400 characters. If even zero entries exceed the budget, the loop stops at 0 and the
        // document is returned anyway.
        while (count > 0 && JsonSerializer.Serialize(Document(count), Json).Length > ActivityBudgetChars)
        {
            count--;
        }

        return Document(count);
    }

    /// <summary>
    /// The rule list is required: if reading it fails, the exception reaches RunReadOnlyAsync's
    /// catch. Processes and the CPU layout fall back to an empty list and CpuLayout.Empty.
    /// </summary>
    private async Task<object> RulesAsync(string? appFilter, CancellationToken cancellationToken)
    {
        var rules = await _gateway.ListRulesAsync(cancellationToken).ConfigureAwait(true);
        var processes = await Optional(() => _gateway.ListProcessesAsync(cancellationToken)).ConfigureAwait(true)
            ?? [];
        var layout = await Optional(() => _gateway.GetCpuLayoutAsync(cancellationToken)).ConfigureAwait(true)
            ?? CpuLayout.Empty;

        // Never returns a path, an account name or a Pid: process names and class names are exactly
        // what the user already reads on the Boost page.
        var selected = rules
            .Where(rule => appFilter is null || AssistantToolCatalog.NormalizeAppName(rule.MatchName) == appFilter)
            .Select(rule => new
            {
                ruleId = rule.RuleId,
                app = rule.MatchName,
                displayName = AssistantToolCatalog.DisplayName(rule.MatchName),
                enabled = rule.Enabled,
                // Two keys per value: `*Wire` is the stable token, the plain key is the user's
                // language and for display only.
                priorityWire = AssistantToolCatalog.WireName(rule.Priority),
                priority = PriorityText(rule.Priority),
                coresWire = rule.ManageCpuSets ? CoresWire(rule.CpuSetIds, layout) : "not_managed",
                cores = rule.ManageCpuSets ? CoresText(rule.CpuSetIds, layout) : Loc.Instance["Assistant.Cores.All"],
                matchingRunningProcesses = processes.Count(process => Matches(process, rule.MatchName)),
            })
            .ToArray();

        // noMatchingRule is a token only when nothing was selected and null otherwise, so the
        // model gets an explicit signal for an empty result.
        return new
        {
            status = "ok",
            nameFilter = appFilter,
            rules = selected,
            noMatchingRule = selected.Length == 0 ? "no_matching_rule" : null,
        };
    }

    /// <summary>
    /// Unlike the optional reads, the process list is required here; if it fails, the whole tool
    /// reports unavailable.
    /// </summary>
    private async Task<object> TopMemoryAsync(int limit, CancellationToken cancellationToken)
    {
        var processes = await _gateway.ListProcessesAsync(cancellationToken).ConfigureAwait(true);

        // Remember what was listed so a later close proposal can be checked against it (see
        // ProposeCloseAsync). Replaced on every listing, so the set never outlives the user's view.
        _listedStartTimes.Clear();
        // Sorts by working set from largest to smallest and keeps the first limit entries. A limit
        // of zero or less leaves top empty.
        var top = processes
            .OrderByDescending(process => process.WorkingSetBytes)
            .Take(limit)
            .ToList();
        // The map was cleared just above, so only Pids from this listing can be checked later by
        // ProposeCloseAsync.
        foreach (var process in top)
        {
            _listedStartTimes[process.Pid] = process.StartTime;
        }

        return new
        {
            status = "ok",
            sortedBy = "working_set",
            processes = top.Select(process =>
            {
                // The closable flag and the refusal reason come from the same classification that
                // ProposeCloseAsync applies again, so a process marked closable here can still be
                // refused there if its live name has changed.
                var reason = CriticalProcessPolicy.Classify(process.Name);
                return new
                {
                    pid = process.Pid,
                    name = process.Name,
                    memoryMb = Mb(process.WorkingSetBytes),
                    closable = reason == CriticalProcessPolicy.Reason.None,
                    // The wire word, not a sentence: the model speaks the user's language and must
                    // not paraphrase a reason in it.
                    refusalReason = reason == CriticalProcessPolicy.Reason.None ? null : CriticalProcessPolicy.WireReason(reason),
                };
            }).ToArray(),
            // Same process names can run as several PIDs; memory across processes with the same
            // name is what the user means by "memory per app".
            memoryByAppTotalMb = processes
                .GroupBy(process => process.Name, StringComparer.OrdinalIgnoreCase)
                .Select(group => new
                {
                    app = group.Key,
                    processCount = group.Count(),
                    memory_mb = Mb((ulong)group.Sum(p => (decimal)p.WorkingSetBytes)),
                })
                .OrderByDescending(group => group.memory_mb)
                .Take(5)
                .ToArray(),
        };
    }

    /// <summary>
    /// Reports what a lowering would mean without changing anything; the status is always
    /// "unsupported". It only suggests disable_gpu_overclock when that switch could actually take
    /// effect.
    /// </summary>
    private async Task<object> GpuReportAsync(int percent, CancellationToken cancellationToken)
    {
        var live = await Optional(() => _gateway.GetGpuOverclockAsync(cancellationToken)).ConfigureAwait(true);
        var calibration = await Optional(() => _gateway.GetGpuCalibrationAsync(cancellationToken)).ConfigureAwait(true);
        // A calibration profile is used only if it is not invalidated and is either ready for use
        // or has completed measurement; otherwise selectedCoreMhz becomes null.
        var profile = calibration?.Profile is { Invalidated: false } candidate && (candidate.ReadyForUse || candidate.MeasurementCompleted)
            ? candidate
            : null;

        // Whole MHz: the applied core offset when the service reports one, otherwise the one the
        // calibration selected.
        var coreDecoded = live is { Status: GpuOverclockStatus.Applied } ? live.Core : null;
        // Integer division truncates kHz to whole MHz; for example, 150,900 kHz becomes 150 MHz.
        var coreFloorMhz = coreDecoded is null ? (int?)null : coreDecoded.AppliedKhz / 1000;
        var selectedCoreMhz = profile?.SelectedCoreKhz / 1000;
        // The applied offset takes precedence over the calibrated one. If neither is known,
        // coreOffsetKnown is false.
        var targetCoreMhz = coreFloorMhz ?? selectedCoreMhz;
        // A null state (service unreachable) counts as unavailable, the same as Unsupported.
        bool gpuAvailable = live is { Status: not GpuOverclockStatus.Unsupported };
        bool canLower = _app.SupportsGpuPreference && !_app.SkipGpuTuning && gpuAvailable;

        // For example, with a core offset of 150 MHz and percent 20, reducedCoreMhz is round(150 ×
        // 80 / 100) = 120. The percent is used exactly as the request gives it.
        return new
        {
            status = "unsupported",
            reason = "lowering_offset_not_supported",
            message = "SoldaZa picks GPU offsets itself and cannot apply a chosen lower offset in this version; nothing was changed.",
            requestedReductionPercent = percent,
            gpu = new
            {
                coresAvailable = gpuAvailable ? "available" : live is null ? "unknown" : "unsupported_on_this_pc",
                coresState = live is null ? "unknown" : Wire(live.Status.ToString()),
                measuredCoreMhz = coreFloorMhz,
                selectedCoreMhz,
                // What the requested reduction would mean for the core offset; nothing is applied.
                reducedCoreMhz = targetCoreMhz is int core ? (int)Math.Round(core * (100 - percent) / 100d) : (int?)null,
                lastRevertReason = live is { LastRevertReason: not GpuRevertReason.Unspecified } ? Wire(live.LastRevertReason.ToString()) : null,
                skipGpuTuning = _app.SkipGpuTuning,
            },
            coreOffsetKnown = targetCoreMhz.HasValue,
            availableNow = canLower ? "disable_gpu_overclock" : null,
        };
    }

    // ---------------------------------------------------------------- proposals

    private async Task<AssistantProposal> ProposePriorityAsync(AssistantToolRequest request, CancellationToken cancellationToken)
    {
        // The app name is used as given. Rules and processes are matched against their normalized
        // names, so the name has to be in normalized form to find a rule.
        string target = request.App;

        // Validated here, never trusted from the model: the tool schema cannot express "not these
        // names" in a way every model provider honors.
        var reason = CriticalProcessPolicy.Classify(target);
        // Critical, own or anti-cheat names get an immediate refusal, so no card is ever shown for
        // them.
        if (reason != CriticalProcessPolicy.Reason.None)
        {
            return Immediate(request, new { status = "refused", reason = CriticalProcessPolicy.WireReason(reason), app = target, applied = false });
        }

        var rules = await _gateway.ListRulesAsync(cancellationToken).ConfigureAwait(true);
        // Only the first rule with this normalized name is considered if more than one exists.
        var existing = rules.FirstOrDefault(rule => AssistantToolCatalog.NormalizeAppName(rule.MatchName) == target);
        var processes = await _gateway.ListProcessesAsync(cancellationToken).ConfigureAwait(true);
        int running = processes.Count(process => Matches(process, target));
        var name = AssistantToolCatalog.DisplayName(target);

        // An existing rule whose priority is Unspecified is described as a new rule, because it
        // sets no priority that could be updated.
        var details = new List<string>
        {
            existing is null || existing.Priority == PriorityClass.Unspecified
                ? Loc.Instance.Format("Assistant.Card.Priority.RuleNew", name)
                : Loc.Instance.Format("Assistant.Card.Priority.RuleUpdate", name, PriorityText(existing.Priority), PriorityText(request.Priority)),
            running > 0 ? Loc.Instance.Format("Assistant.Card.Running", running, name) : Loc.Instance.Format("Assistant.Card.NotRunning", name),
            Loc.Instance["Assistant.Card.Undoable"],
        };

        // Apply captures only the name and the priority. ApplyPriorityAsync reads rules and
        // processes again when the user confirms, so changes made in the meantime are taken into
        // account.
        return new AssistantProposal
        {
            Request = request,
            Title = Loc.Instance.Format("Assistant.Card.Priority.Title", name, PriorityText(request.Priority)),
            Details = details,
            Apply = token => ApplyPriorityAsync(target, request.Priority, token),
        };
    }

    private async Task<AssistantActionResult> ApplyPriorityAsync(string target, PriorityClass priority, CancellationToken cancellationToken)
    {
        var rules = await _gateway.ListRulesAsync(cancellationToken).ConfigureAwait(true);
        // Cloning keeps an independent snapshot for undo, so the edits below cannot change what
        // undo restores.
        var previousRule = rules.FirstOrDefault(rule => AssistantToolCatalog.NormalizeAppName(rule.MatchName) == target)?.Clone();
        // A second clone is edited; if no rule exists yet, a new enabled rule is created for the
        // name.
        var ruleToSave = previousRule?.Clone() ?? new Rule { Enabled = true, MatchName = target };
        ruleToSave.Priority = priority;
        // Confirming the change re-enables a rule that had been disabled. Undo restores the
        // snapshot, including its Enabled value.
        ruleToSave.Enabled = true;
        // The saved rule's RuleId is what undo deletes when the rule was newly created.
        var saved = await _gateway.UpsertRuleAsync(ruleToSave, cancellationToken).ConfigureAwait(true);
        _app.RulesChanged();

        var changed = new List<(AssistantProcess Process, PriorityClass Previous)>();
        int failed = 0;
        var processes = await _gateway.ListProcessesAsync(cancellationToken).ConfigureAwait(true);
        // Processes already at the target priority are skipped, so they are not counted as changed
        // and undo leaves them alone.
        foreach (var process in processes.Where(p => Matches(p, target)))
        {
            if (process.Priority == priority)
            {
                continue;
            }

            try
            {
                await _gateway.SetPriorityAsync(process, priority, cancellationToken).ConfigureAwait(true);
                // Only successful changes are recorded, paired with the process's Priority as read
                // from the listing. Undo restores that value.
                changed.Add((process, process.Priority));
            }
            catch (SoldaZaServiceException)
            {
                // Service errors on one process do not stop the loop. Any other exception
                // propagates after the rule has already been saved.
                failed++;
            }
        }

        var name = AssistantToolCatalog.DisplayName(target);
        var summary = Loc.Instance.Format("Assistant.Result.Priority", name, PriorityText(priority), changed.Count);
        _app.RecordAction(target, "Log.ActionAssistant", summary);

        // Undo first puts the rule back (deleting it if it was new, otherwise upserting the
        // snapshot), then restores process priorities.
        var undo = new AssistantUndo(summary, async token =>
        {
            if (previousRule is null)
            {
                await _gateway.DeleteRuleAsync(saved.RuleId, token).ConfigureAwait(true);
            }
            else
            {
                await _gateway.UpsertRuleAsync(previousRule, token).ConfigureAwait(true);
            }

            _app.RulesChanged();
            int restored = await RestorePrioritiesAsync(changed, priority, token).ConfigureAwait(true);
            var text = Loc.Instance.Format("Assistant.UndoDone", summary);
            _app.RecordAction(target, "Log.ActionAssistant", text);
            // For example, if 3 processes were changed and 2 were restored, the partial-undo text
            // reports 1.
            return restored == changed.Count
                ? text
                : text + " " + Loc.Instance.Format(
                    "Assistant.UndoPartial",
                    changed.Count - restored);
        });

        return new AssistantActionResult(Serialize(new
        {
            status = "applied",
            app = target,
            displayName = name,
            // Stable wire word and the user's own word.
            priority = AssistantToolCatalog.WireName(priority),
            priorityName = PriorityText(priority),
            ruleId = saved.RuleId,
            ruleChanged = previousRule is null ? "created" : "updated",
            currentlyRunningChanged = changed.Count,
            currentlyRunningFailed = failed,
            applied = true,
        }), summary, undo);
    }

    /// <summary>
    /// Only rules that have the requested part qualify. For example, with part Priority, a rule
    /// that only manages cores is not a match.
    /// </summary>
    private async Task<AssistantProposal> ProposeRemovalAsync(AssistantToolRequest request, CancellationToken cancellationToken)
    {
        string target = request.App;
        var rules = await _gateway.ListRulesAsync(cancellationToken).ConfigureAwait(true);
        var matching = rules
            .Where(rule => AssistantToolCatalog.NormalizeAppName(rule.MatchName) == target && Covers(rule, request.Part))
            .ToList();
        // Nothing matched, so an immediate nothing_to_do answer replaces the card.
        if (matching.Count == 0)
        {
            return Immediate(request, new { status = "nothing_to_do", reason = "no_matching_rule", app = target, part = PartWire(request.Part), applied = false });
        }

        var layout = await Optional(() => _gateway.GetCpuLayoutAsync(cancellationToken)).ConfigureAwait(true) ?? CpuLayout.Empty;
        var processes = await _gateway.ListProcessesAsync(cancellationToken).ConfigureAwait(true);
        int running = processes.Count(process => Matches(process, target));
        var name = AssistantToolCatalog.DisplayName(target);

        // Never reports "restores the original setting": the priority the process had before the
        // rule is not known.
        var details = matching.SelectMany(rule => DescribeRemoved(rule, request.Part, layout, name)).ToList();
        // These two flags decide which reset wording the card uses. They only look at parts the
        // request actually removes.
        bool resetsPriority = request.Part != AssistantRulePart.CpuCores
            && matching.Any(rule => rule.Priority != PriorityClass.Unspecified);
        bool resetsCores = request.Part != AssistantRulePart.Priority && matching.Any(rule => rule.ManageCpuSets);

        // If nothing is running, the card uses the not-running text. Otherwise both resets choose
        // ResetAll, priority alone chooses ResetPriority, and every other case chooses ResetCores.
        details.Add(running == 0
            ? Loc.Instance.Format("Assistant.Card.Remove.NotRunning", name)
            : Loc.Instance.Format(resetsPriority && resetsCores
                ? "Assistant.Card.Remove.ResetAll" : resetsPriority
                ? "Assistant.Card.Remove.ResetPriority" : "Assistant.Card.Remove.ResetCores",
                running, name));
        details.Add(Loc.Instance["Assistant.Card.Undoable"]);

        return new AssistantProposal
        {
            Request = request,
            Title = Loc.Instance.Format("Assistant.Card.Remove.Title", name),
            Details = details,
            Apply = token => ApplyRemovalAsync(target, request.Part, token),
        };
    }

    /// <summary>
    /// Rules are read again at confirmation time, so the result reflects what exists now rather
    /// than what the card showed.
    /// </summary>
    private async Task<AssistantActionResult> ApplyRemovalAsync(string target, AssistantRulePart part, CancellationToken cancellationToken)
    {
        var rules = await _gateway.ListRulesAsync(cancellationToken).ConfigureAwait(true);
        // These clones are the undo snapshot and keep the original rule IDs.
        var matching = rules
            .Where(rule => AssistantToolCatalog.NormalizeAppName(rule.MatchName) == target && Covers(rule, part))
            .Select(rule => rule.Clone())
            .ToList();

        var removed = new List<object>();
        foreach (var rule in matching)
        {
            // A separate clone is edited so the snapshot in matching stays unchanged.
            var updated = rule.Clone();
            if (part is AssistantRulePart.All or AssistantRulePart.Priority)
            {
                updated.Priority = PriorityClass.Unspecified;
            }

            if (part is AssistantRulePart.All or AssistantRulePart.CpuCores)
            {
                updated.ManageCpuSets = false;
                updated.CpuSetIds.Clear();
            }

            // A rule with nothing left is deleted outright. For example, removing only Priority
            // from a rule that also manages cores upserts a rule that keeps the cores, and the
            // removal is reported as "priority".
            if (updated.Priority == PriorityClass.Unspecified && !updated.ManageCpuSets)
            {
                await _gateway.DeleteRuleAsync(rule.RuleId, cancellationToken).ConfigureAwait(true);
                removed.Add(new { ruleId = rule.RuleId, removed = "whole_rule" });
            }
            else
            {
                await _gateway.UpsertRuleAsync(updated, cancellationToken).ConfigureAwait(true);
                removed.Add(new { ruleId = rule.RuleId, removed = PartWire(part) });
            }
        }

        // The app is notified once, after all rule writes.
        _app.RulesChanged();

        // Priority: only processes that still carry the rule's own priority. Core sets: only
        // processes whose current set is exactly the rule's managed set — which a user change or
        // another rule would not produce.
        var priorityResets = new List<(AssistantProcess Process, PriorityClass Previous)>();
        var coreResets = new List<(AssistantProcess Process, IReadOnlyList<uint> Previous)>();
        var processes = await _gateway.ListProcessesAsync(cancellationToken).ConfigureAwait(true);
        foreach (var process in processes.Where(p => Matches(p, target)))
        {
            foreach (var rule in matching)
            {
                // Only processes still at the rule's own priority are reset. A rule priority of
                // Normal is skipped because the reset target is Normal.
                if (part != AssistantRulePart.CpuCores && rule.Priority != PriorityClass.Unspecified
                    && process.Priority == rule.Priority && rule.Priority != PriorityClass.Normal)
                {
                    // The All check prevents one process from being reset twice when several
                    // matching rules apply to it. A reset the service rejects is simply not
                    // recorded.
                    if (priorityResets.All(item => item.Process.Pid != process.Pid)
                        && await TryAsync(() => _gateway.SetPriorityAsync(process, PriorityClass.Normal, cancellationToken)).ConfigureAwait(true))
                    {
                        priorityResets.Add((process, process.Priority));
                    }
                }

                // Cores are reset only when the process's set is readable and equals the rule's
                // non-empty set, ignoring order and duplicates.
                if (part != AssistantRulePart.Priority && rule.ManageCpuSets && process.CpuSetsReadable
                    && rule.CpuSetIds.Count > 0 && SameSet(process.CpuSetIds, rule.CpuSetIds))
                {
                    if (coreResets.All(item => item.Process.Pid != process.Pid)
                        && await TryAsync(() => _gateway.SetCpuSetsAsync(process, [], cancellationToken)).ConfigureAwait(true))
                    {
                        coreResets.Add((process, process.CpuSetIds));
                    }
                }
            }
        }

        // Counts distinct Pids. For example, Pid 10 reset for priority and cores plus Pid 12 for
        // priority gives 2.
        int resetCount = priorityResets.Select(item => item.Process.Pid).Union(coreResets.Select(item => item.Process.Pid)).Count();
        // A fresh listing, taken after the resets, supplies the running count.
        int stillRunning = (await _gateway.ListProcessesAsync(cancellationToken).ConfigureAwait(true)).Count(p => Matches(p, target));
        var name = AssistantToolCatalog.DisplayName(target);
        var summary = Loc.Instance.Format("Assistant.Result.Remove", name, resetCount);
        _app.RecordAction(target, "Log.ActionRemoveRules", summary);

        // Undo restores both the rules and only the process settings this call recorded.
        var undo = new AssistantUndo(summary, async token =>
        {
            // Re-creates the same rules — same IDs, so active-rule selections keep pointing at them
            // — and only restores processes that still look exactly like what the reset wrote.
            foreach (var rule in matching)
            {
                await _gateway.UpsertRuleAsync(rule, token).ConfigureAwait(true);
            }

            _app.RulesChanged();
            // The two restore counts are added up and compared with the combined number of resets
            // below.
            int restored = await RestorePrioritiesAsync(priorityResets, PriorityClass.Normal, token).ConfigureAwait(true)
                + await RestoreCoresAsync(coreResets, token).ConfigureAwait(true);
            var text = Loc.Instance.Format("Assistant.UndoDone", summary);
            _app.RecordAction(target, "Log.ActionAssistant", text);
            return restored == priorityResets.Count + coreResets.Count
                ? text
                : text + " " + Loc.Instance.Format(
                    "Assistant.UndoPartial",
                    priorityResets.Count + coreResets.Count - restored);
        });

        return new AssistantActionResult(Serialize(new
        {
            status = "applied",
            app = target,
            displayName = name,
            part = PartWire(part),
            removed,
            currentlyRunning = stillRunning,
            processesResetToSystemDefaults = resetCount,
            note = "The rule no longer applies. Only running processes still carrying the rule's value were reset; the others already had normal settings or were changed by someone else and were left as they are.",
            applied = true,
        }), summary, undo);
    }

    /// <summary>
    /// Each requested target is checked against a single listing taken here.
    /// </summary>
    private async Task<AssistantProposal> ProposeCloseAsync(AssistantToolRequest request, CancellationToken cancellationToken)
    {
        var processes = await _gateway.ListProcessesAsync(cancellationToken).ConfigureAwait(true);
        var accepted = new List<AssistantProcess>();
        var refused = new List<(AssistantProcessTarget Target, string Reason)>();
        foreach (var target in request.Processes)
        {
            // The requested name is classified first. If it passes and the Pid is running, the
            // live name is classified as well, so a critical name on either side causes a refusal.
            var reason = CriticalProcessPolicy.Classify(target.Name);
            var current = processes.FirstOrDefault(candidate => candidate.Pid == target.Pid);
            if (reason == CriticalProcessPolicy.Reason.None && current is not null)
            {
                reason = CriticalProcessPolicy.Classify(current.Name);
            }

            if (reason != CriticalProcessPolicy.Reason.None)
            {
                refused.Add((target, CriticalProcessPolicy.WireReason(reason)));
                continue;
            }

            // The named PID must still be running under the name the model gave, and if it was
            // listed it must still be exactly the process the model was shown (Pids are reused).
            if (current is null
                || AssistantToolCatalog.NormalizeAppName(current.Name) != target.Name
                || _listedStartTimes.TryGetValue(current.Pid, out long listedAt) && listedAt != current.StartTime)
            {
                // Refused when the Pid is gone, when its normalized live name differs from the
                // requested name, or when it was listed and its start time has changed. A Pid that
                // was never listed skips the start-time check.
                refused.Add((target, "process_not_found_or_changed"));
                continue;
            }

            // The live process objects are kept. ApplyCloseAsync terminates exactly these objects
            // without listing processes again.
            accepted.Add(current);
        }

        // Each refusal is one stable wire word; only the card text is in the user's language.
        var refusedWire = refused.Select(item => new { pid = item.Target.Pid, name = item.Target.Name, reason = item.Reason }).ToArray();

        // When every target is refused, an immediate refusal is returned instead of a card.
        if (accepted.Count == 0)
        {
            return Immediate(request, new { status = "refused", refused = refusedWire, closed = Array.Empty<object>(), applied = false });
        }

        var details = accepted.Select(process => Loc.Instance.Format("Assistant.Card.Close.Item", process.Name, process.Pid, Mb(process.WorkingSetBytes)))
            .Concat(refused.Select(item => Loc.Instance.Format("Assistant.Card.Close.Refused", item.Target.Name, RefusalText(item.Reason))))
            .ToList();

        // The card is marked irreversible, and ApplyCloseAsync returns no undo.
        return new AssistantProposal
        {
            Request = request,
            Title = Loc.Instance.Format("Assistant.Card.Close.Title", accepted.Count),
            Details = details,
            IsIrreversible = true,
            Apply = token => ApplyCloseAsync(accepted, refusedWire, token),
        };
    }

    /// <summary>
    /// Each termination is tried on its own. A service error is recorded in failed with its error
    /// code, and the loop continues with the next process.
    /// </summary>
    private async Task<AssistantActionResult> ApplyCloseAsync(IReadOnlyList<AssistantProcess> accepted, object[] refused, CancellationToken cancellationToken)
    {
        var closed = new List<object>();
        var failed = new List<object>();
        foreach (var process in accepted)
        {
            try
            {
                await _gateway.TerminateAsync(process, cancellationToken).ConfigureAwait(true);
                closed.Add(new { pid = process.Pid, name = process.Name });
                // Only successful terminations are written to the activity log.
                _app.RecordAction(process.Name, "Log.ActionTerminate", $"PID {process.Pid}");
            }
            catch (SoldaZaServiceException ex)
            {
                failed.Add(new { pid = process.Pid, name = process.Name, reason = ex.Code.ToString() });
            }
        }

        var summary = Loc.Instance.Format("Assistant.Result.Close", closed.Count, failed.Count);
        // The status is applied if at least one process closed. The undo is null because a
        // terminated process cannot be brought back.
        return new AssistantActionResult(
            Serialize(new
            {
                status = closed.Count > 0 ? "applied" : "failed",
                closed,
                failed,
                refused,
                applied = closed.Count > 0,
            }),
            summary,
            null);
    }

    private AssistantProposal ProposeGpuOff(AssistantToolRequest request)
    {
        // A switch that is already off changes nothing, so proposing it would be misleading.
        if (!_app.SupportsGpuPreference)
        {
            // Without GPU preference support there is no switch to propose.
            return Immediate(request, new { status = "unavailable", reason = "gpu_preference_not_available_here", applied = false });
        }

        if (_app.SkipGpuTuning)
        {
            return Immediate(request, new { status = "nothing_to_do", reason = "gpu_tuning_already_disabled", applied = false });
        }

        var details = new[]
        {
            Loc.Instance["Assistant.Card.Gpu.Detail"],
            Loc.Instance["Assistant.Card.Undoable"],
        };

        // Apply only sets an app setting and makes no gateway call, so it completes synchronously.
        // Its undo clears the same flag.
        return new AssistantProposal
        {
            Request = request,
            Title = Loc.Instance["Assistant.Card.Gpu.Title"],
            Details = details,
            Apply = _ =>
            {
                _app.SkipGpuTuning = true;
                var summary = Loc.Instance["Assistant.Result.Gpu"];
                _app.RecordAction("GPU", "Log.ActionAssistant", summary);

                var undo = new AssistantUndo(summary, _ =>
                {
                    _app.SkipGpuTuning = false;
                    var text = Loc.Instance.Format("Assistant.UndoDone", summary) + " " + Loc.Instance["Assistant.UndoGpuNextBoost"];
                    _app.RecordAction("GPU", "Log.ActionAssistant", text);
                    return Task.FromResult(text);
                });

                return Task.FromResult(new AssistantActionResult(
                    Serialize(new { status = "applied", gpuTuning = "disabled", skipGpuTuning = true, applied = true }),
                    summary,
                    undo));
            },
        };
    }

    // ---------------------------------------------------------------- execution helpers

    /// <summary>
    /// Restore the priority a process had before the assistant changed it, but only if the process
    /// still carries the assistant's value. A different PID behind the same process name, or a
    /// change made by someone else afterwards, is left alone: undo restores what the assistant
    /// touched, not whatever the process happens to look like later.
    /// </summary>
    private async Task<int> RestorePrioritiesAsync(IReadOnlyList<(AssistantProcess Process, PriorityClass Previous)> changes, PriorityClass applied, CancellationToken cancellationToken)
    {
        // Returning early avoids a process listing when there is nothing to restore.
        if (changes.Count == 0)
        {
            return 0;
        }

        // One fresh listing serves all restores.
        var live = await _gateway.ListProcessesAsync(cancellationToken).ConfigureAwait(true);
        int restored = 0;
        foreach (var (process, previous) in changes)
        {
            // Pid and start time together identify the same process instance, so a reused Pid is
            // not touched.
            var current = live.FirstOrDefault(p => p.Pid == process.Pid && p.StartTime == process.StartTime);
            // Also skipped when the recorded previous priority is Unspecified, since there is no
            // real value to write back.
            if (current is null || current.Priority != applied || previous == PriorityClass.Unspecified)
            {
                continue;
            }

            // Only successful writes are counted. The caller compares the count with the number of
            // changes to build the partial-undo text.
            if (await TryAsync(() => _gateway.SetPriorityAsync(current, previous, cancellationToken)).ConfigureAwait(true))
            {
                restored++;
            }
        }

        return restored;
    }

    /// <summary>
    /// Mirrors RestorePrioritiesAsync for CPU sets. Here "still ours" means the set is still empty,
    /// which is what the reset wrote.
    /// </summary>
    private async Task<int> RestoreCoresAsync(IReadOnlyList<(AssistantProcess Process, IReadOnlyList<uint> Previous)> changes, CancellationToken cancellationToken)
    {
        if (changes.Count == 0)
        {
            return 0;
        }

        // One fresh listing serves all restores.
        var live = await _gateway.ListProcessesAsync(cancellationToken).ConfigureAwait(true);
        int restored = 0;
        foreach (var (process, previous) in changes)
        {
            var current = live.FirstOrDefault(p => p.Pid == process.Pid && p.StartTime == process.StartTime);
            // Only when the process is still on full normal access: a managed set would mean the
            // user (or another rule) changed it again and it is no longer ours to restore.
            if (current is null || !current.CpuSetsReadable || current.CpuSetIds.Count != 0)
            {
                continue;
            }

            // The recorded set, as it was before the reset, is written back. Only successful
            // writes are counted.
            if (await TryAsync(() => _gateway.SetCpuSetsAsync(current, previous, cancellationToken)).ConfigureAwait(true))
            {
                restored++;
            }
        }

        return restored;
    }

    /// <summary>
    /// Only service errors become false. Cancellation and transport exceptions propagate.
    /// </summary>
    private static async Task<bool> TryAsync(Func<Task> action)
    {
        try
        {
            await action().ConfigureAwait(true);
            return true;
        }
        catch (SoldaZaServiceException)
        {
            return false;
        }
    }

    /// <summary>
    /// Used for reads whose failure should only blank one section. OperationCanceledException is
    /// not in the filter, so cancellation still propagates.
    /// </summary>
    private static async Task<T?> Optional<T>(Func<Task<T?>> read)
        where T : class
    {
        try
        {
            return await read().ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is SoldaZaServiceException or IOException or TimeoutException or InvalidOperationException)
        {
            return null;
        }
    }

    // ---------------------------------------------------------------- formatting

    /// <summary>Local wall-clock time with seconds precision, no offset.</summary>
    private static string LocalTime(DateTimeOffset value) =>
        value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    /// <summary>
    /// A structured activity event: feature, trigger, result and time, followed by the event's own
    /// values. Keys already present are not overwritten.
    /// </summary>
    private static Dictionary<string, object> Event(ActivityEvent activity)
    {
        // The fixed keys are inserted first. TryAdd then silently drops any event value that uses
        // one of their names, such as "result".
        var result = new Dictionary<string, object>
        {
            ["feature"] = activity.Feature,
            ["trigger"] = activity.Trigger,
            ["result"] = activity.Result,
            ["at"] = LocalTime(activity.At),
        };

        foreach (var (key, value) in activity.Values)
        {
            result.TryAdd(key, value);
        }

        return result;
    }

    /// <summary>
    /// A null state (unreachable) becomes null. For example, an applied core of 120,500 kHz gives
    /// floorMhz 120; any other status gives null.
    /// </summary>
    private static object? GpuLive(GpuOverclockState? state, bool skip)
    {
        return state is null ? null : new
        {
            // Whole MHz; `floorMhz` is present only once applied.
            core = Wire(state.Status.ToString()),
            floorMhz = state.Status == GpuOverclockStatus.Applied ? state.Core?.AppliedKhz / 1000 : (int?)null,
            lastRevertReason = state.LastRevertReason == GpuRevertReason.Unspecified ? null : Wire(state.LastRevertReason.ToString()),
            skipGpuTuning = skip,
        };
    }

    /// <summary>
    /// For All, every rule qualifies, including one that sets neither a priority nor cores.
    /// </summary>
    private static bool Covers(Rule rule, AssistantRulePart part) => part switch
    {
        AssistantRulePart.Priority => rule.Priority != PriorityClass.Unspecified,
        AssistantRulePart.CpuCores => rule.ManageCpuSets,
        _ => true,
    };

    /// <summary>
    /// A process whose name normalizes to null never matches, even when matchName also normalizes
    /// to null.
    /// </summary>
    private static bool Matches(AssistantProcess process, string matchName)
    {
        var normalized = AssistantToolCatalog.NormalizeAppName(process.Name);
        return normalized is not null && normalized == AssistantToolCatalog.NormalizeAppName(matchName);
    }

    /// <summary>
    /// Only the right-hand side is deduplicated. For example, left [2,1] and right [1,2,2] are
    /// equal, but left [1,1] and right [1] are not.
    /// </summary>
    private static bool SameSet(IReadOnlyList<uint> left, IEnumerable<uint> right)
        => left.Order().SequenceEqual(right.Distinct().Order());

    /// <summary>
    /// Lazy: it yields one line per part that the request actually removes from this rule.
    /// </summary>
    private static IEnumerable<string> DescribeRemoved(Rule rule, AssistantRulePart part, CpuLayout layout, string name)
    {
        if (part != AssistantRulePart.CpuCores && rule.Priority != PriorityClass.Unspecified)
        {
            yield return Loc.Instance.Format("Assistant.Card.Remove.RulePriority", name, PriorityText(rule.Priority));
        }

        if (part != AssistantRulePart.Priority && rule.ManageCpuSets)
        {
            yield return Loc.Instance.Format("Assistant.Card.Remove.RuleCores", name, CoresText(rule.CpuSetIds, layout));
        }
    }

    /// <summary>
    /// Unspecified and any unlisted value are shown with the "unchanged" text.
    /// </summary>
    internal static string PriorityText(PriorityClass priority) => priority switch
    {
        PriorityClass.Idle => Loc.Instance["Prio.Idle"],
        PriorityClass.BelowNormal => Loc.Instance["Prio.BelowNormal"],
        PriorityClass.Normal => Loc.Instance["Prio.Normal"],
        PriorityClass.AboveNormal => Loc.Instance["Prio.AboveNormal"],
        PriorityClass.High => Loc.Instance["Prio.High"],
        _ => Loc.Instance["Assistant.Priority.Unchanged"],
    };

    /// <summary>
    /// Maps the wire reasons back to user text. Any other reason, including
    /// process_not_found_or_changed, uses the Changed text.
    /// </summary>
    private static string RefusalText(string reason) => reason switch
    {
        "critical_system_process" => Loc.Instance["Assistant.Refused.System"],
        "soldaza_process" => Loc.Instance["Assistant.Refused.SoldaZa"],
        "anti_cheat_process" => Loc.Instance["Assistant.Refused.AntiCheat"],
        _ => Loc.Instance["Assistant.Refused.Changed"],
    };

    /// <summary>
    /// Any part other than Priority or CpuCores is reported as "all".
    /// </summary>
    private static string PartWire(AssistantRulePart part) => part switch
    {
        AssistantRulePart.Priority => "priority",
        AssistantRulePart.CpuCores => "cpu_cores",
        _ => "all",
    };

    /// <summary>
    /// Integer division rounds down. For example, 1,572,864 bytes is 1 MB.
    /// </summary>
    private static long Mb(ulong bytes) => (long)(bytes / (1024 * 1024));

    /// <summary>
    /// English enum name to <c>snake_case</c>: <c>BoostSettled</c> to <c>boost_settled</c>.
    /// </summary>
    private static string Wire(string enumName) =>
        System.Text.RegularExpressions.Regex.Replace(enumName, "(?<=[a-z0-9])([A-Z])", "_$1").ToLowerInvariant();

    /// <summary>
    /// Having no Apply callback is what lets the caller show the JSON without asking the user to
    /// confirm.
    /// </summary>
    private AssistantProposal Immediate(AssistantToolRequest request, object result) => new()
    {
        Request = request,
        ImmediateResultJson = Serialize(result),
    };

    /// <summary>
    /// The full JSON string is handed to the redactor together with DefaultMaxChars as its limit.
    /// </summary>
    private string Serialize(object value) => _redactor.Redact(JsonSerializer.Serialize(value, Json), AssistantRedactor.DefaultMaxChars);
}
