using System.IO;
using System.Text.Json;
using SoldaZa.Presentation.Feedback;

namespace SoldaZa.App;

/// <summary>
/// The feedback outbox of the Windows user: queued reports and sent samples, each list kept whole
/// in its own file under %LOCALAPPDATA%\SoldaZa\feedback, encrypted for that user (a manual report
/// holds the user's own words). A missing file is an empty list; one that cannot be read throws,
/// and the coordinator reports the storage as unavailable.
/// </summary>
internal sealed class CurrentUserFeedbackOutboxStore : IFeedbackOutboxStore
{
    private readonly string _directory;
    private readonly Func<byte[], byte[]> _protect;
    private readonly Func<byte[], byte[]> _unprotect;
    private readonly object _gate = new();

    internal CurrentUserFeedbackOutboxStore(string directory, Func<byte[], byte[]> protect, Func<byte[], byte[]> unprotect)
    {
        _directory = directory;
        _protect = protect;
        _unprotect = unprotect;
    }

    public static CurrentUserFeedbackOutboxStore CreateDefault() => new(
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SoldaZa", "feedback"),
        CurrentUserProtection.Protect, CurrentUserProtection.Unprotect);

    public IReadOnlyList<FeedbackQueueEntry> Load() => Read<FeedbackQueueEntry>("outbox.bin");

    public void Save(IReadOnlyList<FeedbackQueueEntry> entries) => Write("outbox.bin", entries);

    public IReadOnlyList<FeedbackSample> LoadSamples() => Read<FeedbackSample>("samples.bin");

    public void SaveSamples(IReadOnlyList<FeedbackSample> samples) => Write("samples.bin", samples);

    private IReadOnlyList<T> Read<T>(string name)
    {
        lock (_gate)
        {
            byte[] content;
            try { content = File.ReadAllBytes(Path.Combine(_directory, name)); }
            catch (FileNotFoundException) { return []; }
            catch (DirectoryNotFoundException) { return []; }
            return JsonSerializer.Deserialize<List<T>>(_unprotect(content)) ?? [];
        }
    }

    private void Write<T>(string name, IReadOnlyList<T> items)
    {
        lock (_gate)
        {
            Directory.CreateDirectory(_directory);
            var path = Path.Combine(_directory, name);
            var temporary = path + ".tmp";
            File.WriteAllBytes(temporary, _protect(JsonSerializer.SerializeToUtf8Bytes(items)));
            // Replaced atomically: a crash mid-write keeps the previous list.
            File.Move(temporary, path, overwrite: true);
        }
    }

    /// <summary>Nothing stays open between calls.</summary>
    public void Dispose() { }
}
