namespace SoldaZa.Presentation;

/// <summary>
/// A small silent file trail for presentation-process diagnostics. The IPC client
/// deliberately keeps no history of frames and the service log never sees render-thread
/// exceptions, so both would otherwise vanish from a Release process the moment it exits.
///
/// <para>The sink rotates on itself rather than at host startup: a window that stays open
/// for days must not grow the file without bound while no restart would ever roll it.</para>
/// </summary>
public static class DiagnosticTrail
{
    /// <summary>
    /// Rotates after 512 KiB, keeping one previous file as ".1" and overwriting any older one.
    /// </summary>
    private const long MaxBytes = 512 * 1024;
    private static readonly object Gate = new();
    private static Action<string>? _sink;

    /// <summary>Begins silent local recording. Call exactly once, before the first Note.</summary>
    public static void UseFile(string path)
    {
        lock (Gate)
        {
            _sink = line =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                // The size is checked before writing, so the file may exceed the limit by one
                // line.
                if (File.Exists(path) && new FileInfo(path).Length > MaxBytes)
                {
                    File.Move(path, path + ".1", overwrite: true);
                }
                File.AppendAllText(path, line + Environment.NewLine);
            };
        }
    }

    internal static void UseSink(Action<string> sink)
    {
        lock (Gate)
        {
            _sink = sink;
        }
    }

    /// <summary>Never throws: diagnostics must not be able to break the app they describe.</summary>
    public static void Note(string area, string message)
    {
        Action<string>? sink;
        lock (Gate)
        {
            sink = _sink;
        }
        if (sink is null)
        {
            return;
        }
        try
        {
            // Held while writing so concurrent notes cannot interleave rotation and appends on the
            // same file.
            lock (Gate)
            {
                sink($"{DateTimeOffset.UtcNow:O} [{area}] {message}");
            }
        }
        catch (Exception)
        {
            // Swallowed deliberately.
        }
    }
}
