/*
 * Runs SystemTweaksViewModel with the machine-wide rows sent through PipeTweakServiceGateway to
 * the ServiceStandIn that StandInConnection starts for each test. User rows live in
 * MemoryTweakStore, and backups go to a FileTweakBackupStore under a temporary folder that
 * DisposeAsync removes. One test walks the whole cycle: scan, select, confirm, apply, revert of
 * one row and confirmed revert of the last batch. The other test points the gateway at a pipe that
 * no server listens on, so the machine rows lock while the user rows are still read.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Tweaks;

namespace SoldaZa.Tests.Tweaks;

/// <summary>
/// System tweaks through SystemTweaksViewModel: machine rows through the pipe gateway to the service
/// stand-in, user rows through an in-memory hive, backups in a file of their own.
/// </summary>
public sealed class SystemTweaksJobTests : IAsyncLifetime
{
    /// <summary>
    /// Each test instance gets its own temporary folder, which is deleted recursively in
    /// DisposeAsync.
    /// </summary>
    readonly string _folder = Directory.CreateTempSubdirectory("tweaks-").FullName;
    readonly MemoryTweakStore _store = new();
    StandInConnection _service = null!;
    SoldaZaPipeClient _client = null!;

    public async Task InitializeAsync()
    {
        _service = await StandInConnection.StartAsync();
        _client = _service.Client;
    }

    public async Task DisposeAsync()
    {
        await _service.DisposeAsync();
        Directory.Delete(_folder, recursive: true);
    }

    static TweakRow Row(SystemTweaksViewModel model, TweakId id) => model.Rows.Single(row => row.Id == id);

    [Fact]
    public async Task Scan_select_apply_after_confirming_revert_one_and_revert_the_last_batch()
    {
        var backups = new FileTweakBackupStore(Path.Combine(_folder, "tweaks-user.bin"));
        var model = new SystemTweaksViewModel(
            store: _store, gateway: new PipeTweakServiceGateway(_client, TimeSpan.FromSeconds(10)), backups: backups);

        await model.ScanCommand.ExecuteAsync(null);
        Assert.Equal(TweakStatus.NotOptimized, Row(model, TweakId.TelemetryLevel).Status);
        Assert.Equal(TweakStatus.NotOptimized, Row(model, TweakId.MenuShowDelay).Status);

        // Recommended leaves out StickyKeysShortcut, and selecting all fixable rows adds it.
        model.SelectRecommendedCommand.Execute(null);
        Assert.True(Row(model, TweakId.TelemetryLevel).IsSelected);
        Assert.False(Row(model, TweakId.StickyKeysShortcut).IsSelected);
        model.SelectAllFixableCommand.Execute(null);
        Assert.True(Row(model, TweakId.StickyKeysShortcut).IsSelected);

        // Apply only opens the confirmation, and ApplySelectedCommand does the writes.
        model.RequestApplyCommand.Execute(null);
        Assert.True(model.IsApplyConfirmOpen);
        await model.ApplySelectedCommand.ExecuteAsync(null);

        Assert.False(model.IsApplyConfirmOpen);
        Assert.Equal(TweakStatus.Optimized, Row(model, TweakId.TelemetryLevel).Status);
        // MenuShowDelay is written to the user store as the text "0", and its backup is saved.
        Assert.Equal(TweakSetting.OfText("0"), _store.Values[(@"Control Panel\Desktop", "MenuShowDelay")]);
        Assert.Contains(backups.Load(), backup => backup.Id == TweakId.MenuShowDelay);
        Assert.True(model.HasLastBatch);

        var menu = Row(model, TweakId.MenuShowDelay);
        // Reverting the row deletes the value, because nothing was stored before the apply, and it
        // removes that row's backup.
        await model.RevertRowCommand.ExecuteAsync(menu);
        Assert.False(_store.Values.ContainsKey((@"Control Panel\Desktop", "MenuShowDelay")));
        Assert.Equal(TweakStatus.NotOptimized, menu.Status);
        Assert.DoesNotContain(backups.Load(), backup => backup.Id == TweakId.MenuShowDelay);

        // The first call only opens the confirmation, so TelemetryLevel stays Optimized until
        // ConfirmRevert runs.
        await model.RevertLastBatchCommand.ExecuteAsync(null);
        Assert.True(model.IsRevertConfirmOpen);
        Assert.Equal(TweakStatus.Optimized, Row(model, TweakId.TelemetryLevel).Status);
        await model.ConfirmRevertCommand.ExecuteAsync(null);

        Assert.Equal(TweakStatus.NotOptimized, Row(model, TweakId.TelemetryLevel).Status);
        Assert.Equal(TweakStatus.NotOptimized, Row(model, TweakId.StickyKeysShortcut).Status);
        // Every value was absent before the apply, so the batch revert leaves the store and the
        // backup file empty.
        Assert.Empty(_store.Values);
        Assert.Empty(backups.Load());
        Assert.False(model.HasLastBatch);
    }

    [Fact]
    public async Task With_no_service_on_the_pipe_the_machine_rows_stay_locked_and_the_user_rows_are_read()
    {
        // No server listens on this pipe name, and the 200 ms timeout keeps the failed connect
        // short.
        await using var absent = new SoldaZaPipeClient("SoldaZa.Tests.absent." + Guid.NewGuid().ToString("N"));
        var model = new SystemTweaksViewModel(store: _store, gateway: new PipeTweakServiceGateway(absent, TimeSpan.FromMilliseconds(200)));

        await model.ScanCommand.ExecuteAsync(null);

        // The machine row locks with ScanFailed, while the user row MenuShowDelay still scans from
        // the store.
        Assert.Equal("Tweaks.Lock.ScanFailed", Row(model, TweakId.TelemetryLevel).LockKey);
        Assert.Equal(TweakStatus.NotOptimized, Row(model, TweakId.MenuShowDelay).Status);
    }
}
