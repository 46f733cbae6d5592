using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SoldaZa.Contracts.V1;
using Google.Protobuf;

namespace SoldaZa.Presentation.Tweaks;

// Stand-in store: never touches disk and offers no backups.
public sealed class NullTweakBackupStore : ITweakBackupStore
{
    /// <summary>
    /// Private so the shared Instance is the only one.
    /// </summary>
    NullTweakBackupStore()
    {
    }

    public static NullTweakBackupStore Instance { get; } = new();
    /// <summary>
    /// Reporting false lets callers hide backup and restore rather than offer an empty list.
    /// </summary>
    public bool IsAvailable => false;
    public TweakStoreHealth Health => TweakStoreHealth.Unwritable;
    public IReadOnlyList<TweakBackup> Load() => Array.Empty<TweakBackup>();
    public bool TrySave(TweakBackup backup) => false;
    public bool TryRemove(TweakId id) => false;
}

/// <summary>
/// Keeps every backup in one protobuf file, rewriting the whole list on each change.
/// </summary>
public sealed class FileTweakBackupStore : ITweakBackupStore
{
    //A store above these limits is treated as damaged and set aside.
    const int MaxBackups = 128;
    const int MaxStoreBytes = 256 * 1024;

    /// <summary>
    /// The per-user local application data folder, so backups follow the signed-in account.
    /// </summary>
    public static FileTweakBackupStore Default { get; } = new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SoldaZa",
        "tweaks-user.bin"));

    readonly string _filePath;

    public FileTweakBackupStore(string filePath)
    {
        _filePath = filePath;
    }

    public bool IsAvailable => true;
    public TweakStoreHealth Health { get; private set; }

    /// <summary>
    /// Health is set as a side effect, so callers must read it after Load, not before.
    /// </summary>
    public IReadOnlyList<TweakBackup> Load()
    {
        try
        {
            // A missing file is a normal first run: no backups and a ready store.
            if (!File.Exists(_filePath))
            {
                Health = TweakStoreHealth.Ok;
                return Array.Empty<TweakBackup>();
            }

            // Checked before reading so an oversized file is never loaded into memory.
            if (new FileInfo(_filePath).Length > MaxStoreBytes)
            {
                Quarantine();
                return Array.Empty<TweakBackup>();
            }

            var records = TweakBackupList.Parser.ParseFrom(File.ReadAllBytes(_filePath));
            // The count is only knowable after parsing, so this second limit check follows
            // ParseFrom.
            if (records.Backups.Count > MaxBackups)
            {
                Quarantine();
                return Array.Empty<TweakBackup>();
            }

            Health = TweakStoreHealth.Ok;
            return records.Backups.ToList();
        }
        catch (InvalidProtocolBufferException)
        {
            //Damaged bytes: move the file aside so it cannot keep failing on
            //every launch.
            Quarantine();
            return Array.Empty<TweakBackup>();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            //Unreadable store: report it unavailable instead of pretending no backups existed.
            Health = TweakStoreHealth.Unwritable;
            return Array.Empty<TweakBackup>();
        }
    }

    /// <summary>
    /// A save that would leave more than MaxBackups records, or more than MaxStoreBytes, is refused
    /// and the file stays as it was.
    /// </summary>
    public bool TrySave(TweakBackup backup)
    {
        // Reloading first means a quarantined file yields an empty list, so saving then starts a
        // fresh store.
        var current = Load();
        if (Health == TweakStoreHealth.Unwritable)
        {
            return false;
        }

        //One backup per tweak: re-applying must not stack snapshots.
        var remaining = current.Where(record => record.Id != backup.Id).ToList();
        remaining.Add(backup);
        return remaining.Count <= MaxBackups && TryWrite(remaining);
    }

    /// <summary>
    /// Removing an id that has no backup returns true without rewriting the file.
    /// </summary>
    public bool TryRemove(TweakId id)
    {
        var current = Load();
        if (Health == TweakStoreHealth.Unwritable)
        {
            return false;
        }

        var remaining = current.Where(record => record.Id != id).ToList();
        return remaining.Count == current.Count || TryWrite(remaining);
    }

    bool TryWrite(IReadOnlyList<TweakBackup> records)
    {
        var list = new TweakBackupList();
        list.Backups.AddRange(records);
        var bytes = list.ToByteArray();
        // Refused rather than written, since Load would quarantine a file over this size.
        if (bytes.Length > MaxStoreBytes)
        {
            return false;
        }

        try
        {
            var directory = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Writing to a side file and then moving it over means a crash mid-write leaves the
            // old store whole.
            var tempPath = _filePath + ".tmp";
            File.WriteAllBytes(tempPath, bytes);
            File.Move(tempPath, _filePath, overwrite: true);
            Health = TweakStoreHealth.Ok;
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            //Not repaired: Restore must not offer a session it cannot trust.
            Health = TweakStoreHealth.Unwritable;
            return false;
        }
    }

    void Quarantine()
    {
        //Move the damaged file aside and report the store as quarantined.
        Health = TweakStoreHealth.Quarantined;
        try
        {
            // Overwrite keeps only the latest damaged copy, so repeated failures do not pile up
            // files.
            File.Move(_filePath, _filePath + ".corrupt", overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            //Even quarantine failed: the next load repeats and reports it again.
        }
    }
}
