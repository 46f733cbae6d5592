using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace SoldaZa.Installer;

public readonly record struct InstallerPresentation(
    bool Automatic,
    bool Hidden)
{
    public bool ShowDialogs { get; init; }
}
public static class Policy
{
    public static InstallerMode Parse(string arguments)
    {
        // Null passes here and tokenises to nothing, giving Interactive mode.
        if (arguments?.Length > 2048) throw new ArgumentException("Unknown installer arguments");
        var mode = InstallerMode.Interactive;
        var dialogs = false;
        // Each flag is accepted once. A repeat, or any other token, throws. The norestart forms
        // are ignored in either case and may repeat.
        foreach (var token in Tokens(arguments))
        if (token.Equals("/norestart", StringComparison.OrdinalIgnoreCase) ||
            token.Equals("-norestart", StringComparison.OrdinalIgnoreCase)) continue;
        else if (token == "--update" && mode != InstallerMode.Update) mode = InstallerMode.Update;
        else if (token == "--show-dialogs" && !dialogs) dialogs = true; else throw new ArgumentException("Unknown installer arguments");
        // --show-dialogs is valid only with --update, regardless of order.
        if (dialogs && mode != InstallerMode.Update)
            throw new ArgumentException("Progress dialogs require update mode");
        return mode;
    }
    public static bool IsSilentRequested(string arguments, bool displayNone) =>
        displayNone || Tokens(arguments).Contains("--update", StringComparer.Ordinal);
    public static InstallerPresentation Presentation(string arguments, InstallerDisplay display)
    {
        // Passive display is treated as silent, so Hidden is true for None, Passive, or --update.
        var silent = IsSilentRequested(arguments, display is InstallerDisplay.Quiet or InstallerDisplay.Passive);
        return new InstallerPresentation(silent || display == InstallerDisplay.Passive, silent)
        {
            ShowDialogs = Tokens(arguments).Contains("--show-dialogs", StringComparer.Ordinal),
        };
    }
    /// <summary>
    /// A null separator splits on any whitespace.
    /// </summary>
    private static string[] Tokens(string arguments) =>
        (arguments ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
    public static bool NeedsPrerequisite(string installed, bool library, string minimum)
    {
        // Null or empty means not installed.
        if (string.IsNullOrEmpty(installed)) return true;
        if (!Version.TryParse(installed.TrimStart('v'), out var v))
            throw new InvalidOperationException("Installed prerequisite version is invalid");
        var required = Version.Parse(minimum);
        // A non-library prerequisite newer than the minimum is refused rather than downgraded.
        if (v > required && !library)
            throw new InvalidOperationException(
                "Repair the newer shared prerequisite with its own installer before retrying");
        return !library || v < required;
    }
    /// <summary>
    /// 3010 is the Windows "success, reboot required" code, so it counts as success alongside 0.
    /// </summary>
    public static bool Succeeded(int code) => code is 0 or 3010;
    /// <summary>
    /// Negative HRESULTs pass through unchanged so failures keep their code. Otherwise success maps
    /// to 3010 when a reboot is pending and to 0 when not.
    /// </summary>
    public static int ExitCode(int hresult, bool reboot) => hresult < 0 ? hresult : reboot ? 3010 : 0;
}
public static class Prerequisites
{
    public static (bool redist, bool pawnIo) Detect()
    {
        // Both registry views are read, and the highest parseable version wins. Unparseable values
        // are dropped.
        var versions = new[]
        {
            Read(RegistryView.Registry64, @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64", "Version"),
            Read(RegistryView.Registry32, @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64", "Version"),
        }.Select(v => Version.TryParse(v?.TrimStart('v'), out var parsed) ? parsed : null).Where(v => v != null)
            .OrderDescending().ToArray();
        var dllPath = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.System), "vcruntime140.dll");
        const string minimum = "14.51.36247.0";
        var runtimeCurrent = File.Exists(dllPath) && Version.TryParse(
            System.Diagnostics.FileVersionInfo.GetVersionInfo(dllPath).FileVersion?.Split(' ')[0],
            out var fileVersion) && fileVersion >= new Version(minimum);
        // The runtime counts as a library only if the DLL's file version meets the minimum.
        // Otherwise any registry version forces an install or a refusal.
        var redistReady = !Policy.NeedsPrerequisite(versions.FirstOrDefault()?.ToString(), runtimeCurrent, minimum);
        var pawnDisplayVersion = Read(RegistryView.Registry64,
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\PawnIO", "DisplayVersion");
        // DisplayVersion below 2.1.0 stops the install. A missing or unparseable value falls
        // through.
        if (pawnDisplayVersion is not null &&
            Version.TryParse(pawnDisplayVersion, out var installed) && installed < new Version("2.1.0"))
            throw new InvalidOperationException(
                "Legacy PawnIO must be upgraded through its supported vendor migration before SoldaZa can continue");
        const string pawnMinimum = "2.2.0.0";
        const string pawnService = @"SYSTEM\CurrentControlSet\Services\PawnIO";
        var vendorDir = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.ProgramFiles), "PawnIO");
        var library = Path.Combine(vendorDir, "PawnIOLib.dll");
        // Service ImagePath values often start with \SystemRoot\, which is expanded to the Windows
        // folder so File.Exists can test it.
        var imagePath = Read(RegistryView.Registry64, pawnService, "ImagePath") is { } image
            ? Regex.Replace(image, @"\\SystemRoot\\", _ => Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\",
                RegexOptions.IgnoreCase) : null;
        // Readiness needs all of these together: an uninstall location equal to the Program Files
        // folder, the library at version 2.2.0 or later, and a fully qualified driver image that
        // exists.
        var libraryReady = string.Equals(Read(RegistryView.Registry64,
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\PawnIO", "InstallLocation")?
                .TrimEnd('\\'), vendorDir, StringComparison.OrdinalIgnoreCase) && File.Exists(library) &&
            Version.TryParse(System.Diagnostics.FileVersionInfo.GetVersionInfo(library).FileVersion?.Split(' ')[0],
                out var libraryVersion) && libraryVersion >= new Version("2.2.0") &&
            imagePath != null && Regex.IsMatch(imagePath, @"^([A-Za-z]:[\\/]|[\\/][\\/?])") && File.Exists(imagePath);
        var pawnReady = !Policy.NeedsPrerequisite(pawnDisplayVersion, libraryReady, pawnMinimum);
        return (redistReady, pawnReady);
    }

    internal static string? Read(RegistryView view, string key, string name)
    { using var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view); using var item = root.OpenSubKey(key); return item?.GetValue(name) as string; }
}
public sealed record UpdateUiSession(uint SessionId, string Sid);
public sealed class UpdateSession : IDisposable
{
    [DllImport("kernel32", SetLastError = true)]
    private static extern SafeProcessHandle OpenProcess(uint access, bool inherit, uint pid);
    [DllImport("kernel32", SetLastError = true)]
    private static extern bool GetProcessTimes(SafeProcessHandle p, out ulong creation, out ulong exit, out ulong kernel, out ulong user);
    [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool QueryFullProcessImageName(SafeProcessHandle p, uint flags, System.Text.StringBuilder path, ref uint size);
    [DllImport("kernel32")]
    private static extern uint WaitForSingleObject(SafeProcessHandle p, uint timeout);
    [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool MoveFileEx(string source, string target, uint flags);
    private readonly string root; private readonly Handoff handoff; private readonly SafeProcessHandle process; private readonly FileStream image;
    public string JobId => handoff.JobId;
    public IReadOnlyList<UpdateUiSession> ReadUiSessions()
    { ValidateDirectory(root); if (Read(root, handoff.TargetVersion) != handoff)
            throw new InvalidDataException("Handoff changed before progress launch"); return ParseUiSessions(ReadBytes(root)); }
    internal static IReadOnlyList<UpdateUiSession> ParseUiSessions(byte[] bytes)
    { if (bytes.Length > 65536) throw new InvalidDataException("Oversized handoff"); using var document = JsonDocument.Parse(bytes);
        // A missing uiSessions property means no progress UI, not an error.
        if (!document.RootElement.TryGetProperty("uiSessions", out var sessions)) return Array.Empty<UpdateUiSession>();
        if (sessions.ValueKind != JsonValueKind.Array || sessions.GetArrayLength() > 32)
            throw new InvalidDataException("Invalid progress sessions");
        var result = new List<UpdateUiSession>();
        foreach (var item in sessions.EnumerateArray())
        { var sid = item.GetProperty("sid").GetString(); var id = item.GetProperty("sessionId").GetUInt32();
            // A SID longer than 184 characters, session 0, or a non-account SID is rejected. A
            // malformed SID string throws from the SecurityIdentifier constructor.
            if (sid is null || sid.Length > 184 || id == 0 || !new SecurityIdentifier(sid).IsAccountSid())
                throw new InvalidDataException("Invalid progress user"); var value = new UpdateUiSession(id, sid); if (!result.Contains(value)) result.Add(value); }
        return result; }
    private UpdateSession(string root, Handoff handoff, SafeProcessHandle process, FileStream image)
    { this.root = root; this.handoff = handoff; this.process = process; this.image = image; }
    public static UpdateSession Open(string version)
    {
        if (!WindowsIdentity.GetCurrent().IsSystem) throw new UnauthorizedAccessException("Updates require SYSTEM");
        var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SoldaZa", "updates");
        ValidateDirectory(root); var handoff = Read(root, version);
        // 0x100000 is SYNCHRONIZE, needed for the wait. 0x1000 is
        // PROCESS_QUERY_LIMITED_INFORMATION, needed for the times and image name.
        var process = OpenProcess(0x100000u | 0x1000u, false, handoff.InstallerPid); if (process.IsInvalid)
            throw new Win32Exception(); FileStream? image = null;
        try
        {
            ValidateProcess(process, handoff); var path = new System.Text.StringBuilder(32768); uint size = 32768;
            if (!QueryFullProcessImageName(process, 0, path, ref size)) throw new Win32Exception();
            // Sharing is limited to Read, so the image cannot be rewritten while the session holds
            // it open for hashing and later.
            image = new FileStream(path.ToString(), FileMode.Open, FileAccess.Read, FileShare.Read);
            // Both size and SHA-256 must match the handoff. The hex comparison ignores case.
            if (image.Length != handoff.InstallerSize || !Convert.ToHexString(SHA256.HashData(image))
                .Equals(handoff.InstallerSha256, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Installer image mismatch");
            return new UpdateSession(root, handoff, process, image);
        }
        catch { image?.Dispose(); process.Dispose(); throw; }
    }
    public void Complete(int exitCode)
    {
        ValidateDirectory(root);
        // The handoff and process are re-verified right before the result is written.
        if (Read(root, handoff.TargetVersion) != handoff) throw new InvalidDataException("Handoff changed during apply");
        ValidateProcess(process, handoff);
        var result = new { schema = 1, jobId = handoff.JobId, targetVersion = handoff.TargetVersion, status = Policy.Succeeded(exitCode) ? "succeeded" : "failed",
            rebootRequired = exitCode == 3010, exitCode };
        var path = Path.Combine(root, "result.json");
        // An existing result is checked for reparse points and ACL before it is replaced.
        if (File.Exists(path)) ValidateFile(path);
        var security = new FileSecurity();
        // Owner is Administrators, and the DACL is protected from inheritance. Only SYSTEM and
        // Administrators get full access.
        security.SetSecurityDescriptorSddlForm("O:BAG:BAD:P(A;;FA;;;SY)(A;;FA;;;BA)");
        WriteResult(root, result, security);
    }

    internal static void WriteResult<T>(string root, T result, FileSecurity security)
    {
        var final = Path.Combine(root, "result.json");
        // The temp file sits in the same validated directory, so the final move stays on one
        // volume.
        var temp = Path.Combine(root, Guid.NewGuid().ToString("N") + ".tmp");
        try
        {
            // The ACL is applied at creation, so the file never exists with inherited permissions.
            // CreateNew fails rather than reuse an existing path.
#if NETFRAMEWORK
            using (var output = new FileStream(temp,
#else
            using (var output = new FileInfo(temp).Create(
#endif
                FileMode.CreateNew, FileSystemRights.CreateFiles | FileSystemRights.AppendData |
                FileSystemRights.WriteExtendedAttributes | FileSystemRights.WriteAttributes |
                FileSystemRights.Synchronize, FileShare.None, 4096, FileOptions.WriteThrough, security))
            { JsonSerializer.Serialize(output, result); output.Flush(true); }
            // Flags 1 | 8 are MOVEFILE_REPLACE_EXISTING and MOVEFILE_WRITE_THROUGH. They replace
            // any earlier result and return only after the move is flushed.
            if (!MoveFileEx(temp, final, 1 | 8)) throw new Win32Exception();
        }
        finally { if (File.Exists(temp)) File.Delete(temp); }
    }

    public static string PersistenceFailure(Exception error) =>
        $"INSTALLER_RESULT_PERSISTENCE: {error switch
        {
            UnauthorizedAccessException => "access_denied",
            InvalidDataException => "invalid_identity_or_record",
            Win32Exception => "windows_io",
            IOException => "io",
            _ => "unexpected",
        }}; hr=0x{error.HResult:X8}" +
        (error is Win32Exception win32 ? $"; win32={win32.NativeErrorCode}" : "");
    private static Handoff Read(string root, string version) => Handoff.Parse(ReadBytes(root), version);
    private static byte[] ReadBytes(string root)
    {
        var path = Path.Combine(root, "handoff.json"); ValidateFile(path);
        using var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        if (input.Length > 65536) throw new InvalidDataException("Oversized handoff");
        // The size was capped at 65536 above, so the checked int cast cannot overflow.
        var bytes = new byte[checked((int)input.Length)]; input.ReadExactly(bytes); return bytes;
    }
    private static void ValidateDirectory(string path)
    {
        // Every ancestor up to the volume root is checked, since a junction anywhere on the path
        // could redirect the records.
        for (var current = new DirectoryInfo(path); current != null; current = current.Parent)
            if ((current.Attributes & FileAttributes.ReparsePoint) != 0) throw new UnauthorizedAccessException("Reparse path");
        // Only the directory must have protected rules. Files are checked just for owner and allow
        // entries.
        ValidateAcl(new DirectoryInfo(path).GetAccessControl(), true);
    }
    private static void ValidateFile(string path)
    {
        if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0) throw new UnauthorizedAccessException("Reparse file");
        ValidateAcl(new FileInfo(path).GetAccessControl(), false);
    }
    public static void ValidateAcl(FileSystemSecurity acl, bool requireProtected)
    {
        // These are the well-known SIDs for LocalSystem and the built-in Administrators group.
        static bool Trusted(string sid) => sid is "S-1-5-18" or "S-1-5-32-544";
        if (!Trusted(acl.GetOwner(typeof(SecurityIdentifier))?.Value ?? "") ||
            (requireProtected && !acl.AreAccessRulesProtected))
            throw new UnauthorizedAccessException("Unprotected update record");
        var raw = new RawSecurityDescriptor(acl.GetSecurityDescriptorBinaryForm(), 0);
        // A descriptor without a DACL would grant everyone access, so it is rejected.
        if (raw.DiscretionaryAcl == null || (raw.ControlFlags & ControlFlags.DiscretionaryAclPresent) == 0)
            throw new UnauthorizedAccessException("Missing update DACL");
        // Inherited and explicit rules are both checked. Any Allow entry for another SID rejects
        // the record, while Deny entries are ignored.
        foreach (FileSystemAccessRule rule in acl.GetAccessRules(true, true, typeof(SecurityIdentifier)))
        if (rule.AccessControlType == AccessControlType.Allow && !Trusted(rule.IdentityReference.Value))
            throw new UnauthorizedAccessException("Unexpected update ACL");
    }
    private static void ValidateProcess(SafeProcessHandle p, Handoff h)
    {
        // The creation time must match the handoff so a reused PID cannot stand in for the
        // installer. A zero-timeout wait must return 0x102 (WAIT_TIMEOUT), which means the process
        // is still running.
        if (!GetProcessTimes(p, out var creation, out _, out _, out _) || creation != h.InstallerStartTime ||
            WaitForSingleObject(p, 0) != 0x102) throw new InvalidDataException("Installer process identity changed");
    }
    public void Dispose() { image.Dispose(); process.Dispose(); }
}
