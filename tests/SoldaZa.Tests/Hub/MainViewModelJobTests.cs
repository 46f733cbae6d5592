/*
 * Runs MainViewModel's commands against a StandInConnection and a real short-lived process. Each
 * job goes from a command through the pipe client and is checked by reading state back over the
 * client or from in-memory doubles. xUnit builds a fresh instance per test. InitializeAsync starts
 * a sleep process to act on, starts the connection, builds the view model with every store in a
 * temp folder, and hands in accounts and telemetry; DisposeAsync undoes this. Tests select a
 * process and await the selection load before issuing any per-process command.
 */
using System.Diagnostics;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Accounts;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Telemetry;

namespace SoldaZa.Tests.Hub;

/// <summary>
/// Process tuning, rules, power and effects, and GPU calibration through MainViewModel's commands, built the way the main window builds it,
/// against the service stand-in.
/// </summary>
public sealed class MainViewModelJobTests : IAsyncLifetime
{
    /// <summary>
    /// Keeps clipboard text in a field, so tests read it after a copy and can set it before a
    /// paste.
    /// </summary>
    sealed class Clipboard : IClipboardService
    {
        public string? Text;
        public bool IsAvailable => true;
        public bool TrySetText(string text) { Text = text; return true; }
        public string? TryGetText() => Text;
    }

    /// <summary>
    /// One object serves as both the shell action provider and the GPU preference store, so
    /// relaunch requests and preference writes land in lists a test can inspect; every action
    /// reports success.
    /// </summary>
    sealed class Shell : IShellActionProvider, IGpuPreferenceStore
    {
        public readonly List<RelaunchRequest> Relaunched = [];
        public readonly Dictionary<string, GpuPreferenceMode> Preferences = [];
        public bool IsAvailable => true;
        public ShellActionResult RevealInExplorer(string? imagePath) => ShellActionResult.Ok();
        public ShellActionResult CloseMainWindows(uint pid, long processStartTime) => ShellActionResult.Ok(1);
        public Task<ShellActionResult> RelaunchAsync(RelaunchRequest request, CancellationToken cancellationToken)
        {
            Relaunched.Add(request);
            return Task.FromResult(ShellActionResult.Ok());
        }
        public GpuPreferenceMode? Read(string imagePath) => Preferences.TryGetValue(imagePath, out var mode) ? mode : null;
        public ShellActionResult Write(string imagePath, GpuPreferenceMode mode)
        {
            Preferences[imagePath] = mode;
            return ShellActionResult.Ok();
        }
    }

    /// <summary>
    /// Receives every file the view model writes; DisposeAsync deletes it.
    /// </summary>
    readonly string _folder = Directory.CreateTempSubdirectory("hub-").FullName;
    readonly Clipboard _clipboard = new();
    readonly Shell _shell = new();
    /// <summary>
    /// Assigned in InitializeAsync, which runs before each test.
    /// </summary>
    Process _target = null!;
    StandInConnection _standIn = null!;
    MainViewModel _vm = null!;

    public async Task InitializeAsync()
    {
        // A real process that lives for sixty seconds gives the commands a valid pid and start
        // time; this needs a sleep executable on the path, and the process is killed in
        // DisposeAsync.
        _target = Process.Start("sleep", "60");
        _standIn = await StandInConnection.StartAsync();
        // Each store and writer points into the temp folder, so a test can check files such as
        // cpu.json and offsets.bin there.
        _vm = new MainViewModel(_standIn.Client, NullSystemTelemetrySampler.Instance, clipboard: _clipboard,
            shellActions: _shell, gpuPreferenceStore: _shell,
            uiSettingsStore: new UiSettingsStore(Path.Combine(_folder, "settings.json")),
            cpuProfileStore: new(Path.Combine(_folder, "cpu.json")), boostProfileStore: new(Path.Combine(_folder, "boost.json")),
            boostLog: new(_folder, false), gpuCalibrationReportWriter: new(_folder),
            demoRelays: new Presentation.Network.FolderDemoRelayConfigSource(Path.Combine(_folder, "relays")));
        // What MainWindow hands in besides the constructor, with the account store and browser kept in memory.
        var accounts = new Accounts.AccountService();
        // The license gateway uses the same client as the view model, and the account store is
        // empty, so a restore finds no account.
        _vm.ConfigureOnlineAccount(new PipeOnlineLicenseGateway(_standIn.Client), new Accounts.MemoryStore(), accounts,
            origin => new DesktopAccountApi(origin, accounts));
        _vm.AttachTelemetry(new DesktopTelemetryState());
    }

    public async Task DisposeAsync()
    {
        // The connection is disposed first, then the target is killed, then the folder is deleted.
        await _standIn.DisposeAsync();
        _target.Kill();
        _target.Dispose();
        Directory.Delete(_folder, recursive: true);
    }

    async Task<ProcessRow> SelectAsync()
    {
        // The pid and the start time as a UTC file time together identify the target; the other
        // row values are zero, empty or null.
        var row = new ProcessRow(new ProcessInfo { Pid = (uint)_target.Id, Name = "sleep",
            StartTime = _target.StartTime.ToUniversalTime().ToFileTimeUtc() }, 0, null, "", 0, false, null, null, null, []);
        _vm.SelectedProcess = row;
        // Setting SelectedProcess starts the state load, and awaiting its task ensures later
        // commands see the loaded selection.
        await _vm.LoadSelectedStateCommand.ExecutionTask!;
        return row;
    }

    /// <summary>
    /// A selector change applies through its command at once, as the page's control does, and the
    /// page then reads the process state back; running the command again would cancel the first.
    /// </summary>
    async Task ApplyAsync(Action change, CommunityToolkit.Mvvm.Input.IAsyncRelayCommand command)
    {
        // Keeps the current load task, so the loop below can tell when the page's read-back has
        // started as a new task; the test then awaits that task and continues only after the state
        // is read back.
        var read = _vm.LoadSelectedStateCommand.ExecutionTask;
        change();
        await command.ExecutionTask!;
        while (_vm.LoadSelectedStateCommand.ExecutionTask == read) await Task.Delay(10);
        await _vm.LoadSelectedStateCommand.ExecutionTask!;
    }

    [Fact]
    public async Task The_tick_lists_processes_and_the_selected_one_is_tuned_and_copied()
    {
        await _vm.AutoRefreshTickAsync();
        // The tick fills Processes, and the target is picked out by its pid.
        var row = _vm.SelectedProcess = _vm.Processes.Single(process => process.Pid == (uint)_target.Id);
        await _vm.LoadSelectedStateCommand.ExecutionTask!;
        _vm.SelectPerformanceCoresCommand.Execute(null);
        await _vm.SetCpuSetsCommand.ExecuteAsync(null);
        _vm.SelectAllAffinityCommand.Execute(null);
        await _vm.SetAffinityCommand.ExecuteAsync(null);
        await ApplyAsync(() => _vm.SelectedPriority = PriorityClass.High, _vm.SetPriorityCommand);
        await ApplyAsync(() => _vm.SelectedIoPriority = IoPriority.Low, _vm.SetIoPriorityCommand);
        await ApplyAsync(() => _vm.SelectedMemoryPriority = MemoryPriority.Low, _vm.SetMemoryPriorityCommand);
        await ApplyAsync(() => _vm.SelectedGpuPriority = GpuPriority.High, _vm.SetGpuPriorityCommand);
        await ApplyAsync(() => _vm.IsEfficiencyModeRequested = true, _vm.SetEfficiencyModeCommand);
        await _vm.TrimMemoryCommand.ExecuteAsync(null);
        await _vm.BoostProcessCommand.ExecuteAsync(null);

        var state = await _standIn.Client.GetProcessStateAsync(row.Pid, row.StartTime, CancellationToken.None);
        // The set CPU sets must number Environment.ProcessorCount, and the other four settings
        // must match what the selectors applied.
        Assert.Equal((Environment.ProcessorCount, IoPriority.Low, MemoryPriority.Low, GpuPriority.High, EfficiencyMode.On),
            (state.CpuSetIds.Count, state.IoPriority, state.MemoryPriority, state.GpuPriority, state.EfficiencyMode));
        // The affinity mask has one bit per selected core, so its population count equals the
        // number of cores after Select All.
        Assert.Equal(_vm.Cores.Count, System.Numerics.BitOperations.PopCount(state.AffinityMask));
        _vm.CopyProcessPidCommand.Execute(null);
        Assert.Equal(row.Pid.ToString(), _clipboard.Text);
        // No license was configured, so the status stays Empty.
        Assert.Equal(LicenseStatusKind.Empty, _vm.LicenseStatus.Kind);
    }

    [Fact]
    public async Task Restart_and_terminate_go_through_their_confirmation_and_the_gpu_preference_and_copies_reach_their_stores()
    {
        await _vm.AutoRefreshTickAsync();
        var row = _vm.SelectedProcess = _vm.Processes.Single(process => process.Pid == (uint)_target.Id);
        await _vm.LoadSelectedStateCommand.ExecutionTask!;
        Assert.EndsWith("sleep", _vm.SelectedImagePath);

        _vm.SelectedGpuPreference = GpuPreferenceMode.HighPerformance;
        _vm.ApplyGpuPreferenceCommand.Execute(null);
        // The GPU preference is stored under the selected image path.
        Assert.Equal(GpuPreferenceMode.HighPerformance, _shell.Preferences[_vm.SelectedImagePath]);
        _vm.CopyProcessPathCommand.Execute(null);
        Assert.Equal(_vm.SelectedImagePath, _clipboard.Text);
        _vm.CopyProcessSummaryCommand.Execute(null);
        // The summary must contain the name, the pid and the image path.
        Assert.All(new[] { row.Name, row.Pid.ToString(), _vm.SelectedImagePath }, part => Assert.Contains(part, _clipboard.Text));

        // The request opens the confirmation, and running the command closes it and relaunches
        // once with the old pid, the image path and the original argument "60".
        _vm.RequestRestartCommand.Execute(null);
        Assert.True(_vm.IsRestartConfirmOpen);
        await _vm.RestartProcessCommand.ExecuteAsync(null);
        Assert.False(_vm.IsRestartConfirmOpen);
        Assert.Equal((row.Pid, _vm.SelectedImagePath), (_shell.Relaunched.Single().PreviousPid, _shell.Relaunched.Single().ImagePath));
        Assert.Equal("60", CommandLineText.ArgumentsAfterExecutable(_shell.Relaunched.Single().CommandLine));

        _vm.RequestTerminateCommand.Execute(null);
        await _vm.TerminateProcessCommand.ExecuteAsync(null);
        Assert.False(_vm.IsTerminateConfirmOpen);
        Assert.Equal(Presentation.Localization.Loc.Instance.Format("Status.TerminateDone", row.Name, row.Pid), _vm.StatusText);
    }

    [Fact]
    public async Task Rules_are_made_saved_excluded_applied_copied_pasted_and_removed_for_the_selected_process()
    {
        await SelectAsync();
        _vm.NewRuleFromSelectedCommand.Execute(null);
        await _vm.SaveRuleCommand.ExecuteAsync(null);
        _vm.IsExcludeFromAutoBalanceRequested = true;
        // Setting the property starts the command, and awaiting its task ensures the saved rule
        // carries the flag before the assertion.
        await _vm.SetExcludeFromAutoBalanceCommand.ExecutionTask!;
        Assert.True(Assert.Single(_vm.Rules).Rule.ExcludeFromAutoBalance);
        await _vm.ApplyRulesCommand.ExecuteAsync(null);
        _vm.CopyRulesForSelectedCommand.Execute(null);
        var exported = _clipboard.Text;
        Assert.Contains("sleep", exported);

        _vm.RequestRemoveRulesCommand.Execute(null);
        // Cancelling closes the confirmation without removing anything, so the rule is still there
        // for the confirmed removal after it.
        _vm.CancelRemoveRulesCommand.Execute(null);
        Assert.False(_vm.IsRemoveRulesConfirmOpen);
        _vm.RequestRemoveRulesCommand.Execute(null);
        await _vm.RemoveRulesForSelectedCommand.ExecuteAsync(null);
        await _vm.LoadRulesCommand.ExecuteAsync(null);
        Assert.Empty(_vm.Rules);

        _clipboard.Text = exported;
        // Pasting the earlier export brings back exactly one rule, which is then deleted so that
        // only the newly made other.exe rule remains.
        await _vm.PasteRulesCommand.ExecuteAsync(null);
        await _vm.LoadRulesCommand.ExecuteAsync(null);
        _vm.SelectedRule = Assert.Single(_vm.Rules);
        await _vm.DeleteRuleCommand.ExecuteAsync(null);
        _vm.NewRuleCommand.Execute(null);
        _vm.RuleMatchName = "other.exe";
        await _vm.SaveRuleCommand.ExecuteAsync(null);
        Assert.Equal(["other.exe"], _vm.Rules.Select(rule => rule.MatchName));
    }

    [Fact]
    public async Task Prevent_sleep_performance_mode_power_profile_and_boost_mode_reach_the_service_and_show_in_the_watcher_state()
    {
        var row = await SelectAsync();
        await ApplyAsync(() => _vm.IsPreventSleepRequested = true, _vm.SetPreventSleepCommand);
        _vm.IsPerformanceModeRequested = true;
        _vm.RequestPerformanceModeCommand.Execute(null);
        await _vm.SetPerformanceModeCommand.ExecuteAsync(null);
        Assert.False(_vm.IsPerformanceModeConfirmOpen);
        await _vm.LoadPowerProfilesCommand.ExecuteAsync(null);
        // A profile that is not active is chosen, so the reload can prove the switch took effect.
        var scheme = (_vm.SelectedPowerProfile = _vm.PowerProfiles.First(profile => !profile.IsActive)).Guid;
        await _vm.ApplyPowerProfileCommand.ExecuteAsync(null);
        await _vm.LoadPowerProfilesCommand.ExecuteAsync(null);
        Assert.Equal(scheme, _vm.PowerProfiles.Single(profile => profile.IsActive).Guid);

        _vm.IsBoostOn = true;
        await _vm.SetBoostModeCommand.ExecutionTask!;
        await _vm.LoadWatcherStateCommand.ExecuteAsync(null);
        // The performance-mode effects cover both the target and the test process itself, and they
        // are compared sorted so their order does not matter.
        var watched = (await _standIn.Client.GetWatcherStateAsync(CancellationToken.None)).Effects
            .Where(effect => effect.Kind == WatchedEffectKind.PerformanceMode).Select(effect => effect.Pid);
        Assert.Equal(new[] { row.Pid, (uint)Environment.ProcessId }.Order(), watched.Order());
        Assert.True(_vm.IsBoostOn);
        // Formatting with an empty argument yields the failure prefix, which the status must not
        // contain.
        Assert.DoesNotContain(Loc.Instance.Format("Status.BoostModeFailed", ""), _vm.StatusText);
        Assert.Contains(_vm.ActiveEffects, effect => effect.Kind == WatchedEffectKind.PreventSleep);
    }

    [Fact]
    public async Task The_start_restores_no_account_refreshes_telemetry_and_turns_smart_route_on()
    {
        // Waits for the start-up access work to finish before checking the status for a boost
        // failure.
        await _vm.AccessTransitionTask;
        Assert.DoesNotContain(Loc.Instance.Format("Status.BoostModeFailed", ""), _vm.StatusText);
        await _vm.RestoreAccountAsync();
        // With an empty account store, the restore ends signed out.
        Assert.Equal(AccountDisplayState.SignedOut, _vm.Account!.DisplayState);
        _vm.RefreshSharedTelemetry(Environment.TickCount64);
        _vm.NetAccel.IsEnabled = true;
        await _vm.NetAccel.SetEnabledCommand.ExecutionTask!;
    }

    [Fact]
    public async Task The_refresh_tick_runs_the_cpu_calibration_in_the_foreground_and_keeps_it()
    {
        // As the foreground window, two refresh ticks are enough for the CPU calibration to write
        // cpu.json.
        _vm.IsForeground = true;
        await _vm.AutoRefreshTickAsync();
        await _vm.AutoRefreshTickAsync();
        Assert.True(File.Exists(Path.Combine(_folder, "cpu.json")));
    }

    [Fact]
    public async Task Demo_relays_are_read_from_their_folder_and_offered_to_the_service()
    {
        Directory.CreateDirectory(Path.Combine(_folder, "relays"));
        // A single relay config file with a name and an interface section.
        File.WriteAllText(Path.Combine(_folder, "relays", "a.json"), "{\"name\":\"demo-a\",\"wgQuickConf\":\"[Interface]\"}");
        await _vm.AccessTransitionTask;
        await _vm.NetAccel.LoadDemoRelaysCommand.ExecuteAsync(null);
        // The stand-in refuses relays, a paid feature, so the one config read is reported as failed.
        Assert.Equal(Loc.Instance.Format("NetAccel.DemoFailedFormat", Loc.Instance.Format("NetAccel.DemoLoadedFormat", 0, 1), "demo-a"),
            _vm.NetAccel.ErrorText);
    }

    [Fact]
    public void The_assistant_balloon_opens_and_hands_over_to_the_assistant_page()
    {
        // Toggle opens the balloon, and OpenPage switches the selected section to Assistant.
        _vm.AssistantBalloon.ToggleCommand.Execute(null);
        Assert.True(_vm.AssistantBalloon.IsOpen);
        _vm.AssistantBalloon.OpenPageCommand.Execute(null);
        Assert.Equal(AppSection.Assistant, _vm.SelectedSection);
    }

    [Fact]
    public async Task Gpu_calibration_commands_read_the_service_state()
    {
        await _vm.RefreshGpuCalibrationCommand.ExecuteAsync(null);
        // Measuring starts a run; two refreshes later a reset is offered and the report exists in
        // the temp folder, and the reset then clears both the run and the reset option.
        await _vm.MeasureGpuCommand.ExecuteAsync(null);
        Assert.True(_vm.IsGpuCalibrationRunning);
        await _vm.RefreshGpuCalibrationCommand.ExecuteAsync(null);
        await _vm.RefreshGpuCalibrationCommand.ExecuteAsync(null);
        Assert.True(_vm.CanResetGpuCalibration);
        Assert.Contains("BOOST ile kullanıma hazır: Evet", File.ReadAllText(Path.Combine(_folder, "offsets.bin")));
        await _vm.ResetGpuCalibrationCommand.ExecuteAsync(null);
        Assert.False(_vm.CanResetGpuCalibration || _vm.IsGpuCalibrationRunning);
    }

    [Fact]
    public async Task A_locked_paid_feature_opens_the_upgrade_prompt_and_stays_off()
    {
        // Access is read from the service before selecting, so Ultra Boost is known to be locked;
        // selecting it opens the prompt and leaves the selection off.
        await _vm.RefreshProductAccessAsync(CancellationToken.None);
        _vm.IsUltraBoostSelected = true;
        Assert.True(_vm.IsUpgradePromptOpen);
        Assert.Equal("Ultra Boost", _vm.UpgradeFeatureName);
        Assert.False(_vm.IsUltraBoostSelected);
        Assert.False(_vm.ShowProBadge);
        _vm.CloseUpgradeCommand.Execute(null);
        Assert.False(_vm.IsUpgradePromptOpen);
    }

    [Fact]
    public async Task A_refused_command_shows_the_service_error_and_a_cancelled_terminate_sends_nothing()
    {
        var row = await SelectAsync();
        _vm.RequestTerminateCommand.Execute(null);
        // Cancelling closes the confirmation without terminating, so the target stays alive for
        // the steps below.
        _vm.CancelTerminateCommand.Execute(null);
        Assert.False(_vm.IsTerminateConfirmOpen);

        // The same pid with a start time one higher no longer matches the running process, so the
        // priority command fails and the status starts with the PriorityFailed prefix.
        _vm.SelectedProcess = new ProcessRow(new ProcessInfo { Pid = row.Pid, Name = "sleep", StartTime = row.StartTime + 1 },
            0, null, "", 0, false, null, null, null, []);
        await (_vm.LoadSelectedStateCommand.ExecutionTask ?? Task.CompletedTask);
        _vm.SelectedPriority = PriorityClass.High;
        await _vm.SetPriorityCommand.ExecuteAsync(null);
        Assert.StartsWith(Presentation.Localization.Loc.Instance.Format("Status.PriorityFailed", ""), _vm.StatusText);
        // Read on a connection of its own: the view model may still be cancelling its selection read on the shared one.
        await using var check = _standIn.Client.CreateIndependentConnection();
        await check.ConnectAsync(TimeSpan.FromSeconds(10), CancellationToken.None);
        var state = await check.GetProcessStateAsync(row.Pid, row.StartTime, CancellationToken.None);
        // The real process keeps its old priority, which shows the failed command changed nothing.
        Assert.NotEqual(PriorityClass.High, state.Priority);
    }
}
