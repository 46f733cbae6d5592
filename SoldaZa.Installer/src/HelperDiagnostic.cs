using System.Security.AccessControl;
using System.Text.Json;

namespace SoldaZa.Installer;

/// <summary>
/// A failure or rollback code that the package's setup helper recorded in
/// %ProgramData%\SoldaZa\installer\helper-diagnostics.json while it ran.
/// </summary>
public sealed record HelperDiagnostic(string Code, string Version, long AtUnixMs)
{
    /// <summary>
    /// Entries for this version written at or after sinceUnixMs. An update run reads only its own
    /// job's entries; an interactive run reads only entries without a job. No file means no entries.
    /// </summary>
    public static IReadOnlyList<(HelperDiagnostic Diagnostic, bool RolledBack)> ReadCurrent(string version, long sinceUnixMs, string? jobId)
    {
        var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SoldaZa", "installer");
        var path = Path.Combine(root, "helper-diagnostics.json");
        if (!File.Exists(path)) return [];
        // The record is trusted only as far as the update records are: no reparse point on the way
        // and only SYSTEM and Administrators may write it.
        for (var current = new DirectoryInfo(root); current != null; current = current.Parent)
            if ((current.Attributes & FileAttributes.ReparsePoint) != 0) throw new UnauthorizedAccessException("Reparse path");
        if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0) throw new UnauthorizedAccessException("Reparse file");
        ValidateAcl(new DirectoryInfo(root).GetAccessControl(), false);
        ValidateAcl(new FileInfo(path).GetAccessControl(), false);
        using var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        if (input.Length > 65536) throw new InvalidDataException("Oversized helper diagnostics");
        var bytes = new byte[checked((int)input.Length)];
        input.ReadExactly(bytes);
        return Parse(bytes, version, sinceUnixMs, jobId);
    }

    internal static IReadOnlyList<(HelperDiagnostic Diagnostic, bool RolledBack)> Parse(byte[] bytes, string version, long sinceUnixMs, string? jobId)
    {
        using var document = JsonDocument.Parse(bytes);
        var result = new List<(HelperDiagnostic, bool)>();
        foreach (var item in document.RootElement.GetProperty("entries").EnumerateArray())
        {
            var entry = new HelperDiagnostic(item.GetProperty("code").GetString(), item.GetProperty("version").GetString(),
                item.GetProperty("atUnixMs").GetInt64());
            var entryJob = item.TryGetProperty("jobId", out var job) ? job.GetString() : null;
            // Codes go into the bundle log as they are, so only upper-case letters, digits and
            // underscores are accepted.
            if (entry.Code is not { Length: > 0 and <= 64 } code || !code.All(c => char.IsAsciiLetterUpper(c) || char.IsAsciiDigit(c) || c == '_'))
                throw new InvalidDataException("Invalid helper diagnostic");
            if (entry.Version == version && entry.AtUnixMs >= sinceUnixMs && entryJob == jobId)
                result.Add((entry, item.TryGetProperty("rolledBack", out var back) && back.GetBoolean()));
        }
        return result;
    }

    public static string Guidance(string code, bool turkish) => turkish
        ? $"Kurulum yard\u0131mc\u0131s\u0131 {code} bildirdi. Kurulumu yeniden \u00e7al\u0131\u015ft\u0131r\u0131n; tekrar ederse kurulum g\u00fcnl\u00fc\u011f\u00fcn\u00fc destek ekibine g\u00f6nderin."
        : $"The setup helper reported {code}. Run setup again; if it repeats, send the setup log to support.";

    /// <summary>
    /// Same rules as the update records: owned by SYSTEM or Administrators, and no one else allowed.
    /// </summary>
    public static void ValidateAcl(FileSystemSecurity acl, bool requireProtected) => UpdateSession.ValidateAcl(acl, requireProtected);
}
