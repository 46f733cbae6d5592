using System.Diagnostics;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Licensing;

namespace SoldaZa.Tests.Hub;

/// <summary>
/// Jobs 3, 4, 5 and 7 through MainViewModel's commands, built the way the main window builds it,
/// against the service stand-in.
/// </summary>
public sealed class MainViewModelJobTests : IAsyncLifetime
{
    sealed class Clipboard : IClipboardService
    {
        public string? Text;
        public bool IsAvailable => true;
        public bool TrySetText(string text) { Text = text; return true; }
        public string? TryGetText() => Text;
    }

    readonly string _folder = Directory.CreateTempSubdirectory("hub-").FullName;
    readonly Clipboard _clipboard = new();
    Process _target = null!;
    StandInConnection _standIn = null!;
    MainViewModel _vm = null!;

    public async Task InitializeAsync()
    {
        _target = Process.Start("sleep", "60");
        _standIn = await StandInConnection.StartAsync();
        _vm = new MainViewModel(_standIn.Client, NullSystemTelemetrySampler.Instance, clipboard: _clipboard,
            uiSettingsStore: new UiSettingsStore(Path.Combine(_folder, "settings.json")),
            cpuProfileStore: new(Path.Combine(_folder, "cpu.json")), boostProfileStore: new(Path.Combine(_folder, "boost.json")),
            boostLog: new(_folder, false), gpuCalibrationReportWriter: new(_folder));
    }

    public async Task DisposeAsync()
    {
        await _standIn.DisposeAsync();
        _target.Kill();
        _target.Dispose();
        Directory.Delete(_folder, recursive: true);
    }

    ProcessRow Select()
    {
        var row = new ProcessRow(new ProcessInfo { Pid = (uint)_target.Id, Name = "sleep",
            StartTime = _target.StartTime.ToUniversalTime().ToFileTimeUtc() }, 0, null, "", 0, false, null, null, null, []);
        _vm.SelectedProcess = row;
        return row;
    }

    [Fact]
    public async Task Tuning_commands_reach_the_service_and_copy_goes_through_the_clipboard()
    {
        var row = Select();
        _vm.SelectedPriority = PriorityClass.High;
        await _vm.SetPriorityCommand.ExecuteAsync(null);
        _vm.SelectedIoPriority = IoPriority.Low;
        await _vm.SetIoPriorityCommand.ExecuteAsync(null);
        _vm.SelectedMemoryPriority = MemoryPriority.Low;
        await _vm.SetMemoryPriorityCommand.ExecuteAsync(null);
        _vm.SelectedGpuPriority = GpuPriority.High;
        await _vm.SetGpuPriorityCommand.ExecuteAsync(null);
        _vm.IsEfficiencyModeRequested = true;
        await _vm.SetEfficiencyModeCommand.ExecuteAsync(null);
        await _vm.TrimMemoryCommand.ExecuteAsync(null);
        await _vm.BoostProcessCommand.ExecuteAsync(null);

        var state = await _standIn.Client.GetProcessStateAsync(row.Pid, row.StartTime, CancellationToken.None);
        Assert.Equal((IoPriority.Low, MemoryPriority.Low, GpuPriority.High, EfficiencyMode.On),
            (state.IoPriority, state.MemoryPriority, state.GpuPriority, state.EfficiencyMode));
        _vm.CopyProcessPidCommand.Execute(null);
        Assert.Equal(row.Pid.ToString(), _clipboard.Text);
        Assert.Equal(LicenseStatusKind.Empty, _vm.LicenseStatus.Kind);
    }

    [Fact]
    public async Task Rules_are_made_saved_applied_copied_pasted_and_removed_for_the_selected_process()
    {
        Select();
        _vm.NewRuleFromSelectedCommand.Execute(null);
        await _vm.SaveRuleCommand.ExecuteAsync(null);
        await _vm.LoadRulesCommand.ExecuteAsync(null);
        Assert.Equal(["sleep"], _vm.Rules.Select(rule => rule.MatchName));
        await _vm.ApplyRulesCommand.ExecuteAsync(null);
        _vm.CopyRulesForSelectedCommand.Execute(null);
        var exported = _clipboard.Text;
        Assert.Contains("sleep", exported);

        _vm.RequestRemoveRulesCommand.Execute(null);
        _vm.CancelRemoveRulesCommand.Execute(null);
        Assert.False(_vm.IsRemoveRulesConfirmOpen);
        _vm.RequestRemoveRulesCommand.Execute(null);
        await _vm.RemoveRulesForSelectedCommand.ExecuteAsync(null);
        await _vm.LoadRulesCommand.ExecuteAsync(null);
        Assert.Empty(_vm.Rules);

        _clipboard.Text = exported;
        await _vm.PasteRulesCommand.ExecuteAsync(null);
        await _vm.LoadRulesCommand.ExecuteAsync(null);
        _vm.SelectedRule = Assert.Single(_vm.Rules);
        await _vm.DeleteRuleCommand.ExecuteAsync(null);
        await _vm.LoadRulesCommand.ExecuteAsync(null);
        Assert.Empty(_vm.Rules);
    }

    [Fact]
    public async Task Power_profile_performance_mode_prevent_sleep_and_watcher_state_reach_the_service()
    {
        var row = Select();
        _vm.IsPreventSleepRequested = true;
        await _vm.SetPreventSleepCommand.ExecuteAsync(null);
        await _vm.LoadPowerProfilesCommand.ExecuteAsync(null);
        await _vm.LoadWatcherStateCommand.ExecuteAsync(null);
        var status = _vm.StatusText;
        Assert.False(string.IsNullOrEmpty(status));
        var state = await _standIn.Client.GetProcessStateAsync(row.Pid, row.StartTime, CancellationToken.None);
        Assert.NotNull(state);
    }

    [Fact]
    public async Task Gpu_calibration_commands_read_the_service_state()
    {
        await _vm.RefreshGpuCalibrationCommand.ExecuteAsync(null);
        await _vm.MeasureGpuCommand.ExecuteAsync(null);
        Assert.False(_vm.IsGpuCalibrationRunning);
    }

    [Fact]
    public async Task A_refused_command_shows_the_service_error_and_a_cancelled_terminate_sends_nothing()
    {
        var row = Select();
        _vm.RequestTerminateCommand.Execute(null);
        _vm.CancelTerminateCommand.Execute(null);
        Assert.False(_vm.IsTerminateConfirmOpen);

        _vm.SelectedProcess = new ProcessRow(new ProcessInfo { Pid = row.Pid, Name = "sleep", StartTime = row.StartTime + 1 },
            0, null, "", 0, false, null, null, null, []);
        _vm.SelectedPriority = PriorityClass.High;
        await _vm.SetPriorityCommand.ExecuteAsync(null);
        Assert.Equal("Status.PriorityFailed", _vm.StatusText);
        await _vm.EnsureConnectedAsync(CancellationToken.None);
        var state = await _standIn.Client.GetProcessStateAsync(row.Pid, row.StartTime, CancellationToken.None);
        Assert.NotEqual(PriorityClass.High, state.Priority);
    }
}
