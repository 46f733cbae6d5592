namespace SoldaZa.Installer;

/// <summary>
/// Collects what went wrong during a run, from the engine's error callbacks and the setup helper,
/// and turns it into the text of the details box. Capture is called on the engine's thread.
/// </summary>
public sealed class InstallerDiagnostics
{
    private readonly object gate = new();
    private readonly List<string> errors = [];
    private readonly List<(string Code, bool RolledBack)> helper = [];
    private string? log;

    public void Capture(string packageId, int errorCode, string errorMessage, string log)
    {
        lock (gate)
        {
            errors.Add($"{(string.IsNullOrEmpty(packageId) ? "Bundle" : packageId)}: 0x{errorCode:X8} {errorMessage}".TrimEnd());
            // The latest known log wins, since it belongs to the package that failed last.
            if (!string.IsNullOrEmpty(log)) this.log = log;
        }
    }

    public void CaptureHelper(string code, bool rolledBack)
    {
        lock (gate) helper.Add((code, rolledBack));
    }

    /// <summary>
    /// A headline for the result code, then the caller's detail, the engine errors, the helper codes
    /// with guidance, and the log path, each only when present.
    /// </summary>
    public string Describe(bool turkish, int code, string? detail)
    {
        string Pick(string tr, string en) => turkish ? tr : en;
        var lines = new List<string>
        {
            (code & 0xFFFF) == 1602 ? Pick("\u0130\u015flem iptal edildi.", "The operation was cancelled.")
            : code == unchecked((int)0x80070666) ? Pick("SoldaZa'n\u0131n daha yeni bir s\u00fcr\u00fcm\u00fc zaten kurulu.", "A newer version of SoldaZa is already installed.")
            : Pick($"Kurulum tamamlanamad\u0131 (kod 0x{code:X8}).", $"Setup could not finish (code 0x{code:X8}).")
        };
        if (!string.IsNullOrWhiteSpace(detail)) lines.Add(detail);
        lock (gate)
        {
            lines.AddRange(errors);
            foreach (var (helperCode, rolledBack) in helper)
                lines.Add((rolledBack ? Pick("Geri al\u0131nd\u0131: ", "Rolled back: ") : "") + HelperDiagnostic.Guidance(helperCode, turkish));
            if (log is not null) lines.Add(Pick("G\u00fcnl\u00fck: ", "Log: ") + log);
        }
        return string.Join(Environment.NewLine, lines);
    }
}
