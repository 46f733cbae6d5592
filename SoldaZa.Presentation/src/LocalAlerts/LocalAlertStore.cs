/*
 * Saves local alert state as one camelCase JSON file holding preferences, muted displays, per-key
 * records, shown entries and history. Load checks the file's existence and size, reads and
 * deserializes it, and runs IsValid. A missing file returns a default document with status Ok. Any
 * read, parse or validation failure returns a default document marked Corrupt with a short reason
 * instead of throwing. TrySave writes to a temporary file and then moves it over the target. Trim
 * bounds the in-memory document by age and count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SoldaZa.Presentation.LocalAlerts;

public sealed class LocalAlertPreferences
{
    public bool Enabled { get; set; } = true;
    public bool Updates { get; set; } = true;
    public bool Display { get; set; } = true;
    public bool Membership { get; set; } = true;
    public bool QuietHoursEnabled { get; set; }
    public int QuietStartHour { get; set; } = 23;
    public int QuietEndHour { get; set; } = 9;
}

public sealed class LocalAlertRecord
{
    /// <summary>
    /// Uses ordinal comparison, so the match is case-sensitive; a single record whose State is
    /// outside this set makes IsValid reject the whole file.
    /// </summary>
    internal static readonly IReadOnlySet<string> States = new HashSet<string>(StringComparer.Ordinal)
    {
        "presenting", "shown", "dismissed", "acted", "snoozed", "failed", "muted", "seen_in_app",
    };

    public string State { get; set; } = string.Empty;
    public long AtMs { get; set; }
    public long? SnoozeUntilMs { get; set; }
}

public sealed class LocalAlertShownRecord
{
    public long AtMs { get; set; }
    public bool Exempt { get; set; }
}

public sealed class LocalAlertHistoryRecord
{
    public long AtMs { get; set; }
    public string Rule { get; set; } = string.Empty;
    public string Result { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
}

public sealed class LocalAlertDocument
{
    public const int CurrentVersion = 1;
    public const int HistoryLimit = 50;
    public const int RecordLimit = 256;
    public const int HardRecordLimit = 512;
    public const long MaxFileBytes = 256 * 1024;
    /// <summary>
    /// At 1024 (256 × 4), loading tolerates more records than Trim keeps, so a file that exceeds
    /// the trim limits still loads and is trimmed afterwards.
    /// </summary>
    internal const int MaxLoadedRecords = RecordLimit * 4;
    internal const int MaxLoadedList = RecordLimit;
    internal const int MaxTextLength = 256;
    public static readonly TimeSpan HistoryAge = TimeSpan.FromDays(30);
    public const long MaxTimestampMs = 7258118400000L;

    public int Version { get; set; } = CurrentVersion;
    public LocalAlertPreferences Settings { get; set; } = new();
    public List<string> MutedDisplays { get; set; } = [];
    public Dictionary<string, LocalAlertRecord> Records { get; set; } = new(StringComparer.Ordinal);
    public List<LocalAlertShownRecord> Shown { get; set; } = [];
    public List<LocalAlertHistoryRecord> History { get; set; } = [];

    public void Trim(DateTimeOffset now,
        Func<string, bool>? isClosed = null,
        IReadOnlySet<string>? openKeys = null)
    {
        var nowMs = now.ToUnixTimeMilliseconds();
        // Drops entries older than 30 days, then keeps only the last 50 in list order; for
        // example, 60 remaining entries lose the first 10.
        History.RemoveAll(item => item.AtMs < nowMs - (long)HistoryAge.TotalMilliseconds);
        if (History.Count > HistoryLimit) History.RemoveRange(0, History.Count - HistoryLimit);
        Shown.RemoveAll(item => item.AtMs < nowMs - (long)LocalAlertLimits.Window.TotalMilliseconds);
        // The first pass retires only closed records, oldest AtMs first, down to 256; with a null
        // isClosed nothing qualifies. Example: 600 records with 300 closed gives a count of 344,
        // but only the 300 closed ones go. That leaves 300 records, so the second pass, whose
        // count is 300 − 512, does nothing.
        Retire(Records.Count - RecordLimit, pair => isClosed?.Invoke(pair.Key) == true);
        // Runs only while more than 512 records remain; it spares open keys and any record snoozed
        // until now or later, and a null snooze counts as 0, which is already past.
        Retire(Records.Count - HardRecordLimit,
            pair => openKeys?.Contains(pair.Key) != true && (pair.Value.SnoozeUntilMs ?? 0) < nowMs);
    }

    private void Retire(int count,
        Func<KeyValuePair<string, LocalAlertRecord>, bool> eligible)
    {
        // The count is worked out by the caller before any removal; zero or a negative value means
        // nothing to retire.
        if (count <= 0) return;
        // ToList materializes the keys first, because removing from the dictionary while
        // enumerating it would throw.
        foreach (var key in Records.Where(eligible)
                     .OrderBy(pair => pair.Value.AtMs)
                     .Take(count)
                     .Select(pair => pair.Key)
                     .ToList()) Records.Remove(key);
    }

    /// <summary>
    /// The null checks are needed because a JSON null can overwrite the non-null initializers; any
    /// single failing field rejects the whole document.
    /// </summary>
    internal bool IsValid() =>
        Version == CurrentVersion &&
        Settings is not null &&
        Settings.QuietStartHour is >= 0 and <= 23 &&
        Settings.QuietEndHour is >= 0 and <= 23 &&
        MutedDisplays is not null &&
        MutedDisplays.Count <= RecordLimit &&
        Records is not null &&
        Records.Count <= MaxLoadedRecords &&
        Shown is not null &&
        Shown.Count <= MaxLoadedList &&
        History is not null &&
        History.Count <= MaxLoadedList &&
        MutedDisplays.All(IsText) &&
        Records.All(pair => IsText(pair.Key) && pair.Value is { } record &&
                            LocalAlertRecord.States.Contains(record.State ?? string.Empty) &&
                            IsTimestamp(record.AtMs) &&
                            (record.SnoozeUntilMs is null || IsTimestamp(record.SnoozeUntilMs.Value))) &&
        Shown.All(item => item is not null && IsTimestamp(item.AtMs)) &&
        History.All(item => item is not null && IsTimestamp(item.AtMs) &&
                            item.Rule is { Length: <= MaxTextLength } &&
                            item.Result is { Length: <= MaxTextLength } &&
                            item.Reason is { Length: <= MaxTextLength });

    private static bool IsTimestamp(long ms) => ms is >= 0 and <= MaxTimestampMs;

    /// <summary>
    /// Keys and muted display entries must be non-empty; history text fields may be empty but not
    /// null.
    /// </summary>
    private static bool IsText(string? value) =>
        value is { Length: > 0 and <= MaxTextLength };
}

public sealed record LocalAlertStoreLoad(
    LocalAlertDocument Document,
    LocalAlertStoreStatus Status,
    string Reason);

public sealed class LocalAlertFileStore : ILocalAlertStore
{
    /// <summary>
    /// Null values are left out when writing, so an unset SnoozeUntilMs does not appear in the
    /// file.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public LocalAlertFileStore(string path)
    {
        FilePath = path;
    }

    public static string DefaultPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SoldaZa",
        "local-alerts-v1.json");

    public string FilePath { get; }

    public LocalAlertStoreLoad Load()
    {
        string text;
        try
        {
            var info = new FileInfo(FilePath);
            if (!info.Exists)
                return new(new LocalAlertDocument(), LocalAlertStoreStatus.Ok, string.Empty);
            // The size is checked before reading, so an oversized file is never loaded into
            // memory.
            if (info.Length > LocalAlertDocument.MaxFileBytes)
                return new(new LocalAlertDocument(), LocalAlertStoreStatus.Corrupt, "too_large");
            text = File.ReadAllText(FilePath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException
                                       or SecurityException)
        {
            // Read failures are reported as Corrupt with "read_failed", the same status as bad
            // content.
            return new(new LocalAlertDocument(), LocalAlertStoreStatus.Corrupt, "read_failed");
        }
        try
        {
            var doc = JsonSerializer.Deserialize<LocalAlertDocument>(text, Options);
            // Deserialize returns null for the JSON literal null; a wrong version gets its own
            // reason so it can be told apart from other invalid content.
            if (doc is null || !doc.IsValid())
                return new(new LocalAlertDocument(), LocalAlertStoreStatus.Corrupt,
                    doc is { Version: not LocalAlertDocument.CurrentVersion } ? "unsupported_version" : "invalid_content");
            // Rebuilds the records with the explicit ordinal comparer the document declares,
            // instead of relying on whichever comparer the deserializer created.
            doc.Records = new Dictionary<string, LocalAlertRecord>(doc.Records, StringComparer.Ordinal);
            return new(doc, LocalAlertStoreStatus.Ok, string.Empty);
        }
        catch (JsonException)
        {
            return new(new LocalAlertDocument(), LocalAlertStoreStatus.Corrupt, "invalid_json");
        }
    }

    public bool TrySave(LocalAlertDocument document, out string reason)
    {
        // Keeps the temporary file beside the target, so the move replaces the existing file
        // within the same directory.
        var temp = FilePath + ".tmp";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(temp, JsonSerializer.Serialize(document, Options));
            File.Move(temp, FilePath, overwrite: true);
            reason = string.Empty;
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            // Cleanup is best effort; a failure to delete is swallowed so the caller still gets
            // "write_failed".
            try { if (File.Exists(temp)) File.Delete(temp); }
            catch (Exception cleanupEx) when (cleanupEx is IOException or UnauthorizedAccessException) { }
            reason = "write_failed";
            return false;
        }
    }
}
