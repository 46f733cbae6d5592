/*
 * Checks SystemTweaksViewModel rules with no service gateway, so machine-wide rows carry the
 * NoService lock and only user-hive rows in MemoryTweakStore can change. Each test builds its
 * model over that store and over a FileTweakBackupStore in a temporary folder that Dispose
 * deletes. ApplyAsync clears the selection, selects the given rows and calls ApplySelectedCommand
 * directly. The tests cover which rows count as fixable and recommended, refusing to write without
 * a saved backup, a failed write keeping its backup, and revert after the backup is gone.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Tweaks;

namespace SoldaZa.Tests.Tweaks;

/// <summary>
/// The system tweak rules, on the user-hive side with the catalogue as the program holds it; the
/// machine rows stay locked because no service is attached.
/// </summary>
public sealed class TweakRuleTests : IDisposable
{
    readonly string _folder = Directory.CreateTempSubdirectory("tweaks-").FullName;
    readonly MemoryTweakStore _store = new();
    readonly FileTweakBackupStore _backups;

    public TweakRuleTests() => _backups = new FileTweakBackupStore(Path.Combine(_folder, "tweaks-user.bin"));

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    /// <summary>
    /// Uses the file backup store unless another store is passed, such as NullTweakBackupStore
    /// where saving must fail.
    /// </summary>
    SystemTweaksViewModel NewModel(ITweakBackupStore? backups = null) =>
        new(store: _store, backups: backups ?? _backups);

    static TweakRow Row(SystemTweaksViewModel model, TweakId id) => model.Rows.Single(row => row.Id == id);

    async Task ApplyAsync(SystemTweaksViewModel model, params TweakId[] ids)
    {
        // Clears the selection first, so only the given ids are applied.
        model.ClearSelectionCommand.Execute(null);
        foreach (var id in ids)
        {
            Row(model, id).IsSelected = true;
        }

        await model.ApplySelectedCommand.ExecuteAsync(null);
    }

    [Fact]
    public async Task Only_unlocked_rows_that_need_a_change_are_fixable_and_recommended_leaves_out_risky_ones()
    {
        // Presets MinAnimate to 0. The test expects WindowAnimations to scan as Error and stay out
        // of every selection.
        _store.Values[(@"Control Panel\Desktop\WindowMetrics", "MinAnimate")] = TweakSetting.OfDword(0);
        var model = NewModel();
        await model.ScanCommand.ExecuteAsync(null);

        model.SelectAllFixableCommand.Execute(null);
        Assert.True(Row(model, TweakId.MenuShowDelay).IsSelected);
        Assert.True(Row(model, TweakId.WaitToKillAppTimeout).IsSelected);
        Assert.Equal(TweakStatus.Error, Row(model, TweakId.WindowAnimations).Status);
        Assert.False(Row(model, TweakId.WindowAnimations).IsSelected);
        // GameMode already scans as Optimized, so it needs no change and is not fixable.
        Assert.Equal(TweakStatus.Optimized, Row(model, TweakId.GameMode).Status);
        Assert.False(Row(model, TweakId.GameMode).IsSelected);
        // With no gateway, the machine row is locked with NoService and is never selected.
        Assert.Equal("Tweaks.Lock.NoService", Row(model, TweakId.TelemetryLevel).LockKey);
        Assert.False(Row(model, TweakId.TelemetryLevel).IsSelected);

        model.SelectRecommendedCommand.Execute(null);
        Assert.True(Row(model, TweakId.MenuShowDelay).IsSelected);
        // Recommended keeps MenuShowDelay but leaves out WaitToKillAppTimeout and
        // StickyKeysShortcut.
        Assert.False(Row(model, TweakId.WaitToKillAppTimeout).IsSelected);
        Assert.False(Row(model, TweakId.StickyKeysShortcut).IsSelected);

        model.ClearSelectionCommand.Execute(null);
        Assert.False(model.HasSelection);
    }

    [Fact]
    public async Task Nothing_is_written_when_the_backup_cannot_be_saved()
    {
        var model = NewModel(NullTweakBackupStore.Instance);
        await model.ScanCommand.ExecuteAsync(null);

        await ApplyAsync(model, TweakId.MenuShowDelay);

        var row = Row(model, TweakId.MenuShowDelay);
        Assert.Equal(TweakReason.BackupWriteFailed, row.Reason);
        // The backup could not be saved, so no value is written and the row is not revertible.
        Assert.Empty(_store.Values);
        Assert.False(row.IsRevertible);
    }

    [Fact]
    public async Task A_failed_write_keeps_the_backup_and_the_row_revertible()
    {
        // The first value is present as 1, and writes to the second name are refused by the store.
        _store.Values[(@"Software\Microsoft\Windows\CurrentVersion\ContentDeliveryManager", "SubscribedContent-338393Enabled")] = TweakSetting.OfDword(1);
        _store.Refused.Add("SubscribedContent-353694Enabled");
        var model = NewModel();
        await model.ScanCommand.ExecuteAsync(null);

        await ApplyAsync(model, TweakId.SuggestedContent);

        var row = Row(model, TweakId.SuggestedContent);
        // The store's denial shows up as PermissionDenied with reason WriteFailed.
        Assert.Equal(ErrorCode.PermissionDenied, row.LastError);
        Assert.Equal(TweakReason.WriteFailed, row.Reason);
        Assert.True(row.IsRevertible);
        // The backup was saved before the writes. It records the first value's previous dword, 1,
        // and records the second value as absent, in that order.
        var backup = Assert.Single(_backups.Load());
        Assert.Equal(TweakId.SuggestedContent, backup.Id);
        Assert.Equal(1u, backup.Values[0].Previous.Dword);
        Assert.Equal(TweakValuePresence.Absent, backup.Values[1].Presence);
    }

    [Fact]
    public async Task Revert_without_a_backup_writes_nothing_and_ends_the_rollback()
    {
        var model = NewModel();
        await model.ScanCommand.ExecuteAsync(null);
        await ApplyAsync(model, TweakId.MenuShowDelay);
        // Removes the backup directly from the file store, so the model has no backup to restore
        // from.
        Assert.True(_backups.TryRemove(TweakId.MenuShowDelay));

        var row = Row(model, TweakId.MenuShowDelay);
        await model.RevertRowCommand.ExecuteAsync(row);

        Assert.Equal(TweakReason.NoBackup, row.Reason);
        Assert.Equal(ErrorCode.FailedPrecondition, row.LastError);
        Assert.False(row.IsRevertible);
        // The revert writes nothing, so the applied "0" stays in the store.
        Assert.Equal(TweakSetting.OfText("0"), _store.Values[(@"Control Panel\Desktop", "MenuShowDelay")]);
    }
}

/// <summary>
/// The current user's hive as a dictionary; a write to a name in Refused is denied.
/// </summary>
sealed class MemoryTweakStore : ITweakStore
{
    /// <summary>
    /// Values are keyed by subkey and value name together.
    /// </summary>
    public Dictionary<(string Subkey, string Name), TweakSetting> Values { get; } = new();
    /// <summary>
    /// Holds value names only, so a refused name is denied under every subkey.
    /// </summary>
    public HashSet<string> Refused { get; } = new();

    public bool IsAvailable => true;

    /// <summary>
    /// A missing key reads as Absent.
    /// </summary>
    public TweakValueReading Read(string subkey, string name) =>
        Values.TryGetValue((subkey, name), out var value) ? TweakValueReading.Present(value) : TweakValueReading.Absent;

    public TweakWriteResult Write(string subkey, string name, TweakSetting value)
    {
        if (Refused.Contains(name))
        {
            // Returns a denial with code 5 and a message, and leaves Values unchanged.
            return TweakWriteResult.Denied(5, "access denied");
        }

        Values[(subkey, name)] = value;
        return TweakWriteResult.Written;
    }

    public TweakWriteResult Delete(string subkey, string name)
    {
        // Reports Written even when nothing was stored, so deleting an absent value counts as
        // success.
        Values.Remove((subkey, name));
        return TweakWriteResult.Written;
    }
}
