/*
 * Handles the actions that the main window runs on the selected process (terminate, restart,
 * reveal, copy, GPU preference, closing windows) and the rule editor whose rules are stored
 * through _client. Most async commands follow one shape: capture SelectedProcess or SelectedRule
 * first, set IsBusy, call EnsureConnectedAsync, make the client call, refresh Rules with
 * FetchRulesAsync, report through the status setters and AppendActionLog, and clear IsBusy in
 * finally. Destructive actions open a confirmation flag through a Request command.
 * CloseConfirmations runs first, so at most one of the six flags is set. The editor fields, the
 * Cores check states, _ruleCpuSetIds and _editingRuleId together form a draft that CreateRuleDraft
 * turns into a Rule.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

/// <summary>
/// メインウィンドウの状態とコマンド。
/// </summary>
public sealed partial class MainViewModel : ObservableObject,
    SoldaZa.Presentation.Assistant.IAssistantAppContext,
    SoldaZa.Presentation.Assistant.IAssistantHost,
    SoldaZa.Presentation.Tweaks.ITweakHost,
    SoldaZa.Presentation.Network.INetAccelHost,
    SoldaZa.Presentation.Monitoring.IMonitorHost,
    SoldaZa.Presentation.Monitoring.IAiChatHost
{
    /// <summary>
    /// Null gives the localized unknown text. Otherwise FriendlyName is used, with Guid as the
    /// fallback when the name is null or empty.
    /// </summary>
    private static string SchemeText(PowerScheme? scheme)
        => scheme is null ? Loc.Instance["Drawer.StateUnknown"] : string.IsNullOrEmpty(scheme.FriendlyName) ? scheme.Guid : scheme.FriendlyName;

    /// <summary>
    /// Only opens the confirmation; the process is ended later by TerminateProcessAsync.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanActOnSelected))]
    private void RequestTerminate()
    {
        // Clearing every confirmation flag first keeps a single confirmation visible at a time.
        CloseConfirmations();
        IsTerminateConfirmOpen = true;
    }

    /// <summary>終了確認を閉じる (何もしない)。</summary>
    [RelayCommand]
    private void CancelTerminate() => IsTerminateConfirmOpen = false;

    /// <summary>開いているプロセス操作の確認をすべて閉じる。</summary>
    private void CloseConfirmations()
    {
        IsTerminateConfirmOpen = false;
        IsRestartConfirmOpen = false;
        IsRestartElevatedConfirmOpen = false;
        IsRemoveRulesConfirmOpen = false;
        IsPerformanceModeConfirmOpen = false;
        IsPowerProfileConfirmOpen = false;
    }

    /// <summary>
    /// 選択中プロセスの終了を Core に依頼する。
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanActOnSelected))]
    private async Task TerminateProcessAsync(CancellationToken cancellationToken)
    {
        // The row is captured before any await, so the name and Pid used for status and log stay
        // those of the process that was requested, even if the selection changes meanwhile; null
        // is rechecked because the command can still run after the selection clears.
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        IsBusy = true;
        try
        {
            // The connection is ensured inside the try, so a connection failure is reported
            // through the same catch blocks as a failed terminate.
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            // Sends the Pid together with the StartTime captured in the list row, plus
            // TerminateExitCode and an empty byte payload.
            await _client.TerminateProcessAsync(
                target.Pid, target.StartTime, TerminateExitCode, ReadOnlyMemory<byte>.Empty, cancellationToken).ConfigureAwait(true);
            // The confirmation is closed only on success; after a failure it stays open, so the
            // user can retry or cancel.
            IsTerminateConfirmOpen = false;
            SetStatus("Status.TerminateDone", target.Name, target.Pid);
            AppendActionLog(target.Name, "Log.ActionTerminate", $"exit {TerminateExitCode}");
        }
        catch (SoldaZaServiceException ex)
        {
            // Service exceptions carry a Code and a Detail and go through SetStatusError; any
            // other exception only shows its message.
            SetStatusError("Status.TerminateFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetStatus("Status.TerminateFailed", ex.Message);
        }
        finally
        {
            // Runs on success, failure and cancellation alike, so the busy-gated commands become
            // available again.
            IsBusy = false;
        }
    }

    /// <summary>
    /// The index is checked against 64 before shifting, because C# masks a ulong shift count to six
    /// bits: without the check, index 64 would test bit 0.
    /// </summary>
    private static bool IsInAffinityMask(ulong mask, uint logicalIndex)
        => logicalIndex < 64 && (mask & (1UL << (int)logicalIndex)) != 0;

    /// <summary>編集中のチェックからマスクを作る (ビット i が論理 CPU i)。</summary>
    private ulong BuildAffinityMask()
    {
        // Bit i stands for logical CPU i. For example, checking cores 0 and 4 gives 0b10001 = 17;
        // cores with an index of 64 or more are skipped.
        ulong mask = 0;
        foreach (var core in Cores)
        {
            if (core.IsAffinitySelected && core.LogicalIndex < 64)
            {
                mask |= 1UL << (int)core.LogicalIndex;
            }
        }

        return mask;
    }

    /// <summary>詳細行用のマスク表示 ("0,4,8" 形式·空は「不明」)。</summary>
    private static string FormatAffinityMask(ulong mask)
    {
        // A zero mask shows the unknown text instead of an empty list.
        if (mask == 0)
        {
            return Loc.Instance["Drawer.StateUnknown"];
        }

        var indices = new List<string>();
        // Lists the set bits in ascending order, so mask 0x111 yields "0,4,8".
        for (var i = 0; i < 64; i++)
        {
            if ((mask & (1UL << i)) != 0)
            {
                indices.Add(i.ToString());
            }
        }

        return string.Join(",", indices);
    }

    /// <summary>
    /// Revealing needs a selected row, a known image path and available shell actions. An empty
    /// path disables the command rather than failing later.
    /// </summary>
    private bool CanRevealSelected() => SelectedProcess is not null && SelectedImagePath.Length > 0 && _shellActions.IsAvailable;

    [RelayCommand(CanExecute = nameof(CanRevealSelected))]
    private void RevealInExplorer()
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        // A failed result is reported through SetStatusShellFailure, and nothing is logged.
        var result = _shellActions.RevealInExplorer(SelectedImagePath);
        if (!result.IsSuccess)
        {
            SetStatusShellFailure("Status.RevealFailed", result);
            return;
        }

        SetStatus("Status.RevealDone", SelectedImagePath);
        AppendActionLog(target.Name, "Log.ActionReveal", SelectedImagePath);
    }

    /// <summary>
    /// All copy commands share this check. The text can still be empty (for example, an unknown
    /// path), and CopyToClipboard reports that case.
    /// </summary>
    private bool CanCopyForSelected() => SelectedProcess is not null && _clipboard.IsAvailable;

    [RelayCommand(CanExecute = nameof(CanCopyForSelected))]
    private void CopyProcessName() => CopyToClipboard(SelectedProcess?.Name ?? string.Empty);

    [RelayCommand(CanExecute = nameof(CanCopyForSelected))]
    private void CopyProcessPid() => CopyToClipboard(SelectedProcess?.Pid.ToString() ?? string.Empty);

    /// <summary>
    /// With an empty SelectedImagePath, this reaches the CopyEmpty status instead of placing an
    /// empty string on the clipboard.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCopyForSelected))]
    private void CopyProcessPath() => CopyToClipboard(SelectedImagePath);

    [RelayCommand(CanExecute = nameof(CanCopyForSelected))]
    private void CopyProcessSummary() => CopyToClipboard(BuildProcessSummary());

    /// <summary>
    /// The checks run in order: no selection returns silently, empty text reports CopyEmpty, and a
    /// clipboard refusal reports CopyFailed. Only a successful copy is logged.
    /// </summary>
    private void CopyToClipboard(string text)
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        if (text.Length == 0)
        {
            SetStatus("Status.CopyEmpty");
            return;
        }

        if (!_clipboard.TrySetText(text))
        {
            SetStatus("Status.CopyFailed");
            return;
        }

        SetStatus("Status.CopyDone", target.Name);
        // Only a shortened, single-line form of the copied text goes into the action log.
        AppendActionLog(target.Name, "Log.ActionCopy", Summarize(text));
    }

    /// <summary>
    /// 選択行の項目を 1 行へまとめたサマリ。不明な値は
    /// Drawer<c>.StateUnknown</c> の訳語で出す。
    /// </summary>
    private string BuildProcessSummary()
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return string.Empty;
        }

        // Unknown values are filled with the localized unknown text. CPU and working-set figures
        // use one decimal in the Loc culture, so 12.345 becomes "12.3", or "12,3" in a
        // comma-decimal culture.
        var unknown = Loc.Instance["Drawer.StateUnknown"];
        return Loc.Instance.Format(
            "Clipboard.SummaryFormat",
            target.Name,
            target.Pid,
            SelectedImagePath.Length > 0 ? SelectedImagePath : unknown,
            target.PriorityText,
            target.CpuPercent is { } cpu ? cpu.ToString("F1", Loc.Instance.Culture) : unknown,
            target.WorkingSetMb.ToString("F1", Loc.Instance.Culture));
    }

    /// <summary>
    /// 「ログ」へ残すため、テキストを 1 行・最大 60 文字へ縮める。
    /// </summary>
    private static string Summarize(string text)
    {
        // Line endings become spaces first, so "a\r\nb" turns into "a b". Text longer than 60
        // characters keeps its first 57 plus an ellipsis, which gives 58 characters.
        var oneLine = text.ReplaceLineEndings(" ");
        return oneLine.Length > 60 ? oneLine[..57] + "…" : oneLine;
    }

    /// <summary>
    /// The preference is written against the image path, so the command is disabled when the path
    /// is unknown.
    /// </summary>
    private bool CanApplyGpuPreference()
        => SelectedProcess is not null && SelectedImagePath.Length > 0 && _gpuPreferenceStore.IsAvailable;

    [RelayCommand(CanExecute = nameof(CanApplyGpuPreference))]
    private void ApplyGpuPreference()
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        // Writes the preference chosen in SelectedGpuPreference for the selected executable's
        // path.
        var result = _gpuPreferenceStore.Write(SelectedImagePath, SelectedGpuPreference);
        if (!result.IsSuccess)
        {
            SetStatusShellFailure("Status.GpuPreferenceFailed", result);
            return;
        }

        // 書いた値を読み戻して表示に反映する。
        ReadGpuPreference = _gpuPreferenceStore.Read(SelectedImagePath);
        // The status and log name the requested preference (SelectedGpuPreference), not the value
        // that was read back into ReadGpuPreference.
        var modeText = Loc.Instance[LocKeys.ForGpuPreference(SelectedGpuPreference)];
        SetStatus("Status.GpuPreferenceSet", target.Name, modeText);
        AppendActionLog(target.Name, "Log.ActionGpuPreference", modeText);
    }

    /// <summary>
    /// Unlike reveal and copy, this command also waits for IsBusy to clear.
    /// </summary>
    private bool CanCloseProcessWindows() => SelectedProcess is not null && !IsBusy && _shellActions.IsAvailable;

    [RelayCommand(CanExecute = nameof(CanCloseProcessWindows))]
    private void CloseProcessWindows()
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        // Targets the instance by Pid and StartTime. result.Count is the number that the status
        // and log report.
        var result = _shellActions.CloseMainWindows(target.Pid, target.StartTime);
        if (!result.IsSuccess)
        {
            SetStatusShellFailure("Status.CloseFailed", result);
            return;
        }

        SetStatus("Status.CloseRequested", target.Name, target.Pid, result.Count);
        AppendActionLog(target.Name, "Log.ActionClose", result.Count.ToString());
    }

    /// <summary>
    /// A restart needs the image path, because the relaunch starts from that path; IsBusy also
    /// blocks it while another request is running.
    /// </summary>
    private bool CanRestartSelected() => SelectedProcess is not null && !IsBusy && SelectedImagePath.Length > 0 && _shellActions.IsAvailable;

    /// <summary>再起動の確認を開く (詳細カードの「再起動」)。</summary>
    [RelayCommand(CanExecute = nameof(CanRestartSelected))]
    private void RequestRestart()
    {
        // Only opens the confirmation; RestartProcessAsync does the work.
        CloseConfirmations();
        IsRestartConfirmOpen = true;
    }

    /// <summary>再起動の確認 (通常操作) を閉じる (何もしない)。</summary>
    [RelayCommand]
    private void CancelRestart() => IsRestartConfirmOpen = false;

    /// <summary>管理者権限で再起動の確認を開く (詳細カードの「管理者権限で再起動」)。</summary>
    [RelayCommand(CanExecute = nameof(CanRestartSelected))]
    private void RequestRestartElevated()
    {
        // Same as RequestRestart, but raises the elevated confirmation flag.
        CloseConfirmations();
        IsRestartElevatedConfirmOpen = true;
    }

    /// <summary>管理者権限で再起動の確認を閉じる (何もしない)。</summary>
    [RelayCommand]
    private void CancelRestartElevated() => IsRestartElevatedConfirmOpen = false;

    /// <summary>
    /// 選択プロセスを再起動する: 終了要求を送ってから保持した実行ファイルパスと
    /// コマンドラインで起動し直す。
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRestartSelected))]
    private Task RestartProcessAsync(CancellationToken cancellationToken)
        => RestartAsync(elevated: false, cancellationToken);

    /// <summary>
    /// 管理者権限で再起動する (確認を経た上でのみ)。
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRestartSelected))]
    private Task RestartProcessElevatedAsync(CancellationToken cancellationToken)
        => RestartAsync(elevated: true, cancellationToken);

    /// <summary>
    /// Path and command line are captured with the row before any await, so the relaunch uses the
    /// values of the process that was ended. Terminate must succeed before the relaunch is tried;
    /// if it throws, nothing is started and the confirmation stays open.
    /// </summary>
    private async Task RestartAsync(bool elevated, CancellationToken cancellationToken)
    {
        var target = SelectedProcess;
        var imagePath = SelectedImagePath;
        var commandLine = SelectedCommandLine;
        if (target is null || imagePath.Length == 0)
        {
            return;
        }

        // The normal and elevated variants share this body; they differ only in the log key and
        // the elevated flag of RelaunchRequest.
        var actionKey = elevated ? "Log.ActionRestartElevated" : "Log.ActionRestart";
        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            await _client.TerminateProcessAsync(
                target.Pid, target.StartTime, TerminateExitCode, ReadOnlyMemory<byte>.Empty, cancellationToken)
                .ConfigureAwait(true);

            // 終了要求が受理された時点で確認を閉じる。対象プロセスは既に
            // 終了しているため、起動が失敗しても終了要求は再送しない。
            // 失敗は状態行へ出す。
            CloseConfirmations();
            // Passes the ended process's Pid and StartTime along with the path, command line and
            // elevation flag.
            var request = new RelaunchRequest(imagePath, commandLine, target.Pid, target.StartTime, elevated);
            var relaunch = await _shellActions.RelaunchAsync(request, cancellationToken).ConfigureAwait(true);
            if (!relaunch.IsSuccess)
            {
                SetStatusShellFailure("Status.RestartRelaunchFailed", relaunch);
                // A relaunch failure is logged with the localized shell status, because the
                // process is already gone at this point.
                AppendActionLog(target.Name, actionKey, Loc.Instance[LocKeys.ForShellStatus(relaunch.Status)]);
                return;
            }

            // 実行ファイルのみで起動したか、コマンドライン付きで起動したかを残す。
            var detail = Loc.Instance[commandLine.Length == 0 ? "Status.RestartImageOnly" : "Status.RestartWithCommandLine"];
            // The detail text records whether the relaunch used only the image or the full command
            // line.
            SetStatus("Status.RestartDone", target.Name, detail);
            AppendActionLog(target.Name, actionKey, detail);
        }
        catch (SoldaZaServiceException ex)
        {
            SetStatusError("Status.RestartFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetStatus("Status.RestartFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Also gates NewRule, so the editor is not reset while a request is running.
    /// </summary>
    private bool CanLoadRules() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanLoadRules))]
    private async Task LoadRulesAsync(CancellationToken cancellationToken)
    {
        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            // FetchRulesAsync refreshes Rules before its count is reported.
            await FetchRulesAsync(cancellationToken).ConfigureAwait(true);
            SetRuleStatus("Status.RulesLoaded", Rules.Count);
        }
        catch (SoldaZaServiceException ex)
        {
            SetRuleStatusError("Status.RulesLoadFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetRuleStatus("Status.RulesLoadFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>編集欄を新規作成・未保存の状態に戻す。</summary>
    [RelayCommand(CanExecute = nameof(CanLoadRules))]
    private void NewRule()
    {
        // Resets every editor field to its default for a new rule, and clears the rule selection.
        _editingRuleId = string.Empty;
        SelectedRule = null;
        RuleEnabled = true;
        RuleMatchName = string.Empty;
        RuleMatchPath = string.Empty;
        RulePriority = PriorityClass.Normal;
        RuleManageCpuSets = false;
        RuleExcludeFromAutoBalance = false;
        // Clearing _ruleCpuSetIds also drops saved CPU set ids that belong to no displayed core;
        // RuleCpuSetIds would otherwise keep them.
        _ruleCpuSetIds.Clear();
        foreach (var core in Cores)
        {
            core.IsRuleSelected = false;
        }
    }

    /// <summary>
    /// プロセス一覧の選択から規則の下書きを作る (名前とパスで一致させ、
    /// コマンドラインは一致材料にしない)。
    /// </summary>
    private bool CanNewRuleFromSelected() => !IsBusy && SelectedProcess is not null;

    /// <summary>
    /// Builds a draft only; nothing is saved until SaveRuleAsync runs.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanNewRuleFromSelected))]
    private void NewRuleFromSelected()
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        // NewRule runs first, so no id or CPU set choices from an earlier rule remain in the
        // draft.
        NewRule();
        RuleMatchName = target.Name;
        RuleMatchPath = SelectedImagePath;
        // The draft takes the detail card's current exclude toggle.
        RuleExcludeFromAutoBalance = IsExcludeFromAutoBalanceRequested;
        SetRuleStatus("Status.RuleDraftReady", target.Name);
    }

    /// <summary>選択プロセスの基底名に一致する規則の列 (規則一覧の順)。</summary>
    private List<Rule> MatchingRulesForSelected()
    {
        // Matches on MatchName alone, ignoring case; MatchPath plays no part. A missing or empty
        // name gives an empty list.
        var name = SelectedProcess?.Name;
        return string.IsNullOrEmpty(name)
            ? new List<Rule>()
            : Rules
                .Where(row => string.Equals(row.MatchName, name, StringComparison.OrdinalIgnoreCase))
                .Select(row => row.Rule)
                .ToList();
    }

    /// <summary>選択プロセスの基底名に一致する先頭の規則 (未登録は null)。</summary>
    private Rule? FindRuleForSelected() => MatchingRulesForSelected().FirstOrDefault();

    /// <summary>
    /// Shared by the exclude toggle, the remove request and the removal itself.
    /// </summary>
    private bool CanActOnRulesForSelected() => SelectedProcess is not null && !IsBusy;

    /// <summary>
    /// 詳細カードの「自動配置を除外」を即時反映する。選択プロセスの基底名に一致する
    /// 規則(先頭)を更新する。無ければ名前とパスに一致する規則を新規保存する。
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanActOnRulesForSelected))]
    private async Task SetExcludeFromAutoBalanceAsync(CancellationToken cancellationToken)
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        // The toggle value is captured before any await, so the saved value is the one present
        // when the command started.
        var requested = IsExcludeFromAutoBalanceRequested;
        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            // Only the first matching rule is updated; other rules with the same name keep their
            // setting.
            var existing = FindRuleForSelected();
            // An existing rule is used as the base for a new Rule object; otherwise a new enabled,
            // Normal-priority rule matching the name and path is built.
            var rule = existing is not null
                ? new Rule(existing)
                : new Rule
                {
                    Enabled = true,
                    MatchName = target.Name,
                    MatchPath = SelectedImagePath,
                    Priority = PriorityClass.Normal,
                    ManageCpuSets = false,
                };
            // ExcludeFromAutoBalance is the only field this command changes.
            rule.ExcludeFromAutoBalance = requested;

            var result = await _client.UpsertRuleAsync(rule, cancellationToken).ConfigureAwait(true);
            // The refresh makes later FindRuleForSelected calls see the saved rule, so a second
            // toggle updates it instead of creating another.
            await FetchRulesAsync(cancellationToken).ConfigureAwait(true);
            var stateText = Loc.Instance[requested ? "Drawer.StateOn" : "Drawer.StateOff"];
            SetRuleStatus("Status.ExcludeSaved", target.Name, stateText, result.Rule.RuleId);
            AppendActionLog(target.Name, "Log.ActionExclude", stateText);
        }
        catch (SoldaZaServiceException ex)
        {
            SetRuleStatusError("Status.ExcludeFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetRuleStatus("Status.ExcludeFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>選択プロセスの名前に一致する規則を、貼り付け可能な JSON 配列形式で複写する。</summary>
    [RelayCommand(CanExecute = nameof(CanCopyForSelected))]
    private void CopyRulesForSelected()
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        // Every rule whose name matches is copied, not just the first, as the payload that
        // PasteRulesAsync reads back.
        var matched = MatchingRulesForSelected();
        if (matched.Count == 0)
        {
            SetRuleStatus("Status.CopyRulesEmpty", target.Name);
            return;
        }

        // A clipboard refusal is reported in the rule status line, not the process status line.
        if (!_clipboard.TrySetText(RuleTransfer.ToJson(matched)))
        {
            SetRuleStatus("Status.CopyFailed");
            return;
        }

        SetRuleStatus("Status.CopyRulesDone", matched.Count, target.Name);
        AppendActionLog(target.Name, "Log.ActionCopyRules", matched.Count.ToString());
    }

    /// <summary>
    /// Pasting writes to the service, so it also waits for IsBusy to clear.
    /// </summary>
    private bool CanPasteRules() => SelectedProcess is not null && !IsBusy && _clipboard.IsAvailable;

    /// <summary>
    /// クリップボードの規則 JSON を選択プロセス向けに付け替えて保存する。
    /// <c>upsert_rule</c> は 1 件ずつ順に送る。
    /// 一部だけ反映された失敗も状態と「ログ」へ残す。
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanPasteRules))]
    private async Task PasteRulesAsync(CancellationToken cancellationToken)
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        // The clipboard is parsed before IsBusy is set or a connection is made, so a bad payload
        // never reaches the service.
        var payload = RuleTransfer.FromJson(_clipboard.TryGetText());
        if (payload.Status != RuleTransferStatus.Ok)
        {
            // Empty and TooMany have their own messages; every other non-Ok status is reported as
            // invalid.
            var key = payload.Status switch
            {
                RuleTransferStatus.Empty => "Status.PasteRulesEmpty",
                RuleTransferStatus.TooMany => "Status.PasteRulesTooMany",
                _ => "Status.PasteRulesInvalid",
            };
            // The limit is passed as the format argument so the too-many message can state it. The
            // other messages receive it as well.
            SetRuleStatus(key, RuleTransfer.MaxRules);
            return;
        }

        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            // Each rule is sent on its own. A service error on one rule counts it as skipped and
            // keeps only the first error, while any other exception leaves the loop for the outer
            // catch without a refresh.
            var applied = 0;
            SoldaZaServiceException? firstError = null;
            foreach (var rule in payload.Rules)
            {
                try
                {
                    // Retarget ties each pasted rule to the selected process's name before it is
                    // sent.
                    await _client.UpsertRuleAsync(RuleTransfer.Retarget(rule, target.Name), cancellationToken).ConfigureAwait(true);
                    applied++;
                }
                catch (SoldaZaServiceException ex)
                {
                    firstError ??= ex;
                }
            }

            // The refresh runs even when every rule failed. With 5 rules and 2 failures, applied
            // is 3 and skipped is 2.
            await FetchRulesAsync(cancellationToken).ConfigureAwait(true);
            var skipped = payload.Rules.Count - applied;
            var message = Loc.Instance.Format("Status.PasteRulesDone", applied, skipped, target.Name);
            if (firstError is not null)
            {
                message += Loc.Instance.Format("Status.PasteRulesFirstError", DescribeError(firstError.Code, firstError.Detail));
            }

            // The message is already formatted, so it is set verbatim instead of through a
            // localization key.
            SetRuleStatusVerbatim(message);
            AppendActionLog(target.Name, "Log.ActionPasteRules", message);
        }
        catch (SoldaZaServiceException ex)
        {
            SetRuleStatusError("Status.PasteRulesFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetRuleStatus("Status.PasteRulesFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>選択プロセスに一致する規則の削除確認を開く。</summary>
    [RelayCommand(CanExecute = nameof(CanActOnRulesForSelected))]
    private void RequestRemoveRules()
    {
        // Only opens the confirmation; RemoveRulesForSelectedAsync does the removal.
        CloseConfirmations();
        IsRemoveRulesConfirmOpen = true;
    }

    /// <summary>一致する規則の削除確認を閉じる (何もしない)。</summary>
    [RelayCommand]
    private void CancelRemoveRules() => IsRemoveRulesConfirmOpen = false;

    /// <summary>
    /// 選択プロセスに一致する規則をすべて削除する。<c>delete_rule</c> は 1 件ずつ順に
    /// 送る。一部だけ削除された失敗も状態と「ログ」へ残す。
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanActOnRulesForSelected))]
    private async Task RemoveRulesForSelectedAsync(CancellationToken cancellationToken)
    {
        var target = SelectedProcess;
        if (target is null)
        {
            return;
        }

        // The rules are gathered before IsBusy is set. With no match, the confirmation is closed
        // and no request is sent.
        var rules = MatchingRulesForSelected();
        if (rules.Count == 0)
        {
            IsRemoveRulesConfirmOpen = false;
            SetRuleStatus("Status.RemoveRulesEmpty", target.Name);
            return;
        }

        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            var removed = 0;
            SoldaZaServiceException? firstError = null;
            // Each delete is sent by RuleId; a service error counts that rule as failed and keeps
            // only the first error.
            foreach (var rule in rules)
            {
                try
                {
                    await _client.DeleteRuleAsync(rule.RuleId, cancellationToken).ConfigureAwait(true);
                    removed++;
                }
                catch (SoldaZaServiceException ex)
                {
                    firstError ??= ex;
                }
            }

            await FetchRulesAsync(cancellationToken).ConfigureAwait(true);
            // The exclude toggle is reset after removal, and if the rule open in the editor was
            // removed, NewRule clears the editor.
            IsRemoveRulesConfirmOpen = false;
            IsExcludeFromAutoBalanceRequested = false;
            if (_editingRuleId.Length > 0 && Rules.All(row => row.RuleId != _editingRuleId))
            {
                NewRule();
            }

            // With 3 matched rules and 1 failure, this reports 2 removed and 1 not removed; the
            // first-error suffix reuses the paste message key.
            var message = Loc.Instance.Format("Status.RemoveRulesDone", removed, rules.Count - removed, target.Name);
            if (firstError is not null)
            {
                message += Loc.Instance.Format("Status.PasteRulesFirstError", DescribeError(firstError.Code, firstError.Detail));
            }

            SetRuleStatusVerbatim(message);
            AppendActionLog(target.Name, "Log.ActionRemoveRules", message);
        }
        catch (SoldaZaServiceException ex)
        {
            SetRuleStatusError("Status.RemoveRulesFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetRuleStatus("Status.RemoveRulesFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>保存は、名前一致が入力されている場合のみ可能。</summary>
    private bool CanSaveRule() => !IsBusy && !string.IsNullOrWhiteSpace(RuleMatchName);

    /// <summary>編集欄の内容を規則として保存する (<c>upsert_rule</c>)。</summary>
    [RelayCommand(CanExecute = nameof(CanSaveRule))]
    private async Task SaveRuleAsync(CancellationToken cancellationToken)
    {
        // The draft is built before any await, so edits made while the save is running do not
        // change the request.
        var rule = CreateRuleDraft();
        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            var result = await _client.UpsertRuleAsync(rule, cancellationToken).ConfigureAwait(true);
            // The returned id replaces _editingRuleId, so later saves from the editor carry it,
            // and the row can be selected again after the refresh.
            _editingRuleId = result.Rule.RuleId;
            await FetchRulesAsync(cancellationToken).ConfigureAwait(true);
            // SelectedRule becomes null if the refreshed list has no row with that id.
            SelectedRule = Rules.FirstOrDefault(row => row.RuleId == _editingRuleId);
            SetRuleStatus("Status.RuleSaved", result.Rule.RuleId, result.Rule.MatchName);
        }
        catch (SoldaZaServiceException ex)
        {
            SetRuleStatusError("Status.RuleSaveFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetRuleStatus("Status.RuleSaveFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Name and path are trimmed. CPU set ids are added only when ManageCpuSets is on, so
    /// unchecking it sends an empty list.
    /// </summary>
    internal Rule CreateRuleDraft()
    {
        var rule = new Rule
        {
            RuleId = _editingRuleId,
            Enabled = RuleEnabled,
            MatchName = RuleMatchName.Trim(),
            MatchPath = RuleMatchPath.Trim(),
            Priority = RulePriority,
            ManageCpuSets = RuleManageCpuSets,
            ExcludeFromAutoBalance = RuleExcludeFromAutoBalance,
        };

        if (RuleManageCpuSets)
        {
            rule.CpuSetIds.AddRange(RuleCpuSetIds());
        }

        return rule;
    }

    /// <summary>
    /// Saved ids that belong to no displayed core are kept; ids of displayed cores come only from
    /// the checked boxes. The result is deduplicated and sorted. For example, saved {256, 300},
    /// cores {256, 257}, with 257 checked, give [257, 300].
    /// </summary>
    private IEnumerable<uint> RuleCpuSetIds()
        => _ruleCpuSetIds
            .Except(Cores.Select(core => core.CpuSetId))
            .Concat(Cores.Where(core => core.IsRuleSelected).Select(core => core.CpuSetId))
            .Distinct()
            .Order();

    /// <summary>削除は、選択された規則行がある場合のみ可能。</summary>
    private bool CanDeleteRule() => !IsBusy && SelectedRule is not null;

    /// <summary>選択された規則行を削除する (<c>delete_rule</c>)。</summary>
    [RelayCommand(CanExecute = nameof(CanDeleteRule))]
    private async Task DeleteRuleAsync(CancellationToken cancellationToken)
    {
        // Deletes the rule row selected in the list, which may differ from the selected process.
        var target = SelectedRule;
        if (target is null)
        {
            return;
        }

        IsBusy = true;
        try
        {
            await EnsureConnectedAsync(cancellationToken).ConfigureAwait(true);
            await _client.DeleteRuleAsync(target.RuleId, cancellationToken).ConfigureAwait(true);
            await FetchRulesAsync(cancellationToken).ConfigureAwait(true);
            // NewRule runs after the refresh, so the editor and selection no longer point at the
            // deleted rule.
            NewRule();
            SetRuleStatus("Status.RuleDeleted", target.RuleId);
        }
        catch (SoldaZaServiceException ex)
        {
            SetRuleStatusError("Status.RuleDeleteFailed", ex.Code, ex.Detail);
        }
        catch (Exception ex)
        {
            SetRuleStatus("Status.RuleDeleteFailed", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>適用は、操作中でなければ可能。</summary>
    private bool CanApplyRules() => !IsBusy;
}
