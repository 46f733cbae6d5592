namespace SoldaZa.Presentation.Boost;

public sealed partial class BoostSessionLog
{
    /// <summary>The apply file of this run: apply-{timestamp}.txt, named once when the log starts.</summary>
    private readonly string _applyFileName = FormattableString.Invariant($"apply-{DateTime.Now:yyyyMMdd-HHmmss}.txt");

    /// <summary>
    /// Appends one time-stamped line under {root}\{game}\. Control characters in the line become
    /// spaces so it stays one line; a write failure is swallowed, since logging never disables
    /// Boost.
    /// </summary>
    private void Append(string gameName, string kind, string line)
    {
        if (!_enabled) return;
        var text = new string(line.Select(ch => char.IsControl(ch) ? ' ' : ch).ToArray());
        try
        {
            lock (_gate)
            {
                var directory = Path.Combine(_rootDirectory, Sanitize(gameName));
                Directory.CreateDirectory(directory);
                var path = Path.Combine(directory, kind == "apply" ? _applyFileName : kind + ".txt");
                RotateIfNeeded(path);
                File.AppendAllText(path, FormattableString.Invariant($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}\n"));
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            DiagnosticTrail.Note("boost_log", "append failed: " + exception.GetType().Name);
        }
    }
}
