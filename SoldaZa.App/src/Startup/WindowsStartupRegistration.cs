using System.IO;
using System.Security;
using Microsoft.Win32;
using SoldaZa.Presentation.Startup;

namespace SoldaZa.App.Startup;

/// <summary>
/// Start with Windows through the current user's Run key. Task Manager's startup switch lives in
/// StartupApproved\Run: a value whose first byte is odd means the user turned the entry off there.
/// </summary>
public sealed class WindowsStartupRegistration : IStartupRegistration
{
    internal const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    internal const string ApprovedKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
    internal const string ValueName = "SoldaZa";
    /// <summary>The argument that starts in the tray at lowered priority (AppLaunchOptions).</summary>
    internal const string StartupArgument = "--startup";

    /// <summary>
    /// Taken once when the registration object is created.
    /// </summary>
    private readonly string? _executable = Environment.ProcessPath;

    public StartupRegistrationResult Read()
    {
        try
        {
            using var run = Registry.CurrentUser.OpenSubKey(RunKeyPath, false);
            // No Run value means start with Windows was never recorded.
            if (run?.GetValue(ValueName) is not { } value)
                return new(StartupRegistrationState.Disabled);
            // A value that is not a string, or that starts another program or another command,
            // counts as Disabled but recorded.
            if (value is not string command || !PointsAtThisProgram(command))
                return new(StartupRegistrationState.Disabled, StartupRegistrationError.InvalidRegistration, true);
            return new(ApprovalState(), HasRecordedPreference: true);
        }
        catch (Exception error) when (error is SecurityException or UnauthorizedAccessException)
        {
            return new(StartupRegistrationState.Unknown, StartupRegistrationError.AccessDenied);
        }
        catch (IOException)
        {
            return new(StartupRegistrationState.Unknown, StartupRegistrationError.ReadFailed);
        }
    }

    public StartupRegistrationResult SetEnabled(bool enabled)
    {
        // Only enabling needs a valid executable; disabling works without one.
        if (enabled && !ExecutableIsValid())
            return new(StartupRegistrationState.Disabled, StartupRegistrationError.InvalidExecutable);
        try
        {
            using var run = Registry.CurrentUser.CreateSubKey(RunKeyPath, true);
            if (!enabled)
            {
                // A missing value is not an error. The StartupApproved entry is left as it is.
                run.DeleteValue(ValueName, false);
                return new(StartupRegistrationState.Disabled, HasRecordedPreference: true);
            }
            run.SetValue(ValueName, Command(), RegistryValueKind.String);
            // Windows keeps the user's Task Manager choice; it is reported, not overridden.
            var state = ApprovalState();
            return state == StartupRegistrationState.DisabledByWindows
                ? new(state, StartupRegistrationError.DisabledByWindows, true)
                : new(state, HasRecordedPreference: true);
        }
        catch (Exception error) when (error is SecurityException or UnauthorizedAccessException)
        {
            return new(StartupRegistrationState.Unknown, StartupRegistrationError.AccessDenied);
        }
        catch (IOException)
        {
            return new(StartupRegistrationState.Unknown, StartupRegistrationError.WriteFailed);
        }
    }

    private static StartupRegistrationState ApprovalState()
    {
        using var approved = Registry.CurrentUser.OpenSubKey(ApprovedKeyPath, false);
        // A missing approval value means Enabled. A first byte with bit 0 clear (even) means
        // Enabled, and set (odd) means DisabledByWindows. An empty array or any other value kind
        // means Unknown.
        return approved?.GetValue(ValueName) switch
        {
            null => StartupRegistrationState.Enabled,
            byte[] { Length: > 0 } flags => (flags[0] & 1) == 0
                ? StartupRegistrationState.Enabled : StartupRegistrationState.DisabledByWindows,
            _ => StartupRegistrationState.Unknown
        };
    }

    private bool ExecutableIsValid()
        => _executable is { Length: > 0 } path && Path.IsPathFullyQualified(path) && File.Exists(path);

    /// <summary>
    /// The path is quoted so spaces survive, giving for example "C:\Apps\x.exe" --startup.
    /// </summary>
    private string Command() => "\"" + _executable + "\" " + StartupArgument;

    /// <summary>
    /// The comparison trims and ignores case, and it is false whenever the executable itself is not
    /// valid.
    /// </summary>
    private bool PointsAtThisProgram(string command)
        => ExecutableIsValid() && string.Equals(command.Trim(), Command(), StringComparison.OrdinalIgnoreCase);
}
