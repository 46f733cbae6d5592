namespace SoldaZa.Presentation.Boost;

/// <summary>
/// Per-game logs of the ACTIVE Boost engine: what actually happened to THIS game,
/// written where a beginner can find and paste it when asking for help. This is
/// distinct from the Self-Learning outcome log (it is not anonymous and aggregates
/// nothing — it is the runnable receipt of one session).
///
///   %LOCALAPPDATA%\SoldaZa\BoostLogs\{game}\apply-{timestamp}.txt
///                                              \monitoring.txt
///
/// Two moments because they answer different questions: apply (what was chosen,
/// with which layout and reason) and monitoring (what the governor then did —
/// gave a core back after idle, released under saturation, cooled). Every
/// governor transition also lands in monitoring.txt, so a quarantine that never
/// acted says WHY instead of leaving nobody knowing whether it worked. Files rotate
/// past 512 KB. Logging never disables Boost.
/// </summary>
public sealed partial class BoostSessionLog
{
    public const long MaxFileBytes = 512L * 1024L;

    private readonly string _rootDirectory;
    private readonly bool _enabled;
    private readonly object _gate = new();

    public BoostSessionLog(string rootDirectory, bool enabled)
    {
        _rootDirectory = rootDirectory;
        _enabled = enabled;
    }

    public void AppendApply(string gameName, string line) => Append(gameName, "apply", line);

    public void AppendMonitoring(string gameName, string line) => Append(gameName, "monitoring", line);

    private static void RotateIfNeeded(string path)
    {
        var info = new FileInfo(path);
        // A file under 512 KB, or none yet, is appended to as is; rotation starts only once the
        // limit is reached.
        if (!info.Exists || info.Length < MaxFileBytes)
        {
            return;
        }

        // Only one older copy is kept: an existing .1.txt is overwritten, so at most about 2 × 512
        // KB per log name survives.
        var rotated = System.IO.Path.ChangeExtension(path, ".1.txt");
        File.Move(path, rotated, overwrite: true);
    }

    /// Game executables/titles are user data: strip path and control characters so a
    /// hostile name can never escape rootDirectory or forge a line in monitoring.txt.
    internal static string Sanitize(string gameName)
    {
        // Null, empty or whitespace-only names share the "unknown" folder rather than failing.
        if (string.IsNullOrWhiteSpace(gameName))
        {
            return "unknown";
        }

        var invalid = System.IO.Path.GetInvalidFileNameChars();
        // Every character Path.GetInvalidFileNameChars lists, which on Windows includes the
        // separators and control characters, becomes '_', so the result stays one path segment
        // under the root.
        var safe = new string(gameName.Trim().Select(ch => invalid.Contains(ch) ? '_' : ch).ToArray());
        // Capped at 64 characters after trimming so the directory name stays bounded; two long
        // names sharing a prefix land in the same folder.
        return safe.Length > 64 ? safe[..64] : safe;
    }
}
