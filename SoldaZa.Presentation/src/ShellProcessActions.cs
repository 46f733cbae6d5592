using System;
using System.Threading;
using System.Threading.Tasks;
using SoldaZa.IpcClient;

namespace SoldaZa.Presentation;

/// <summary>
/// What a shell-side process action came to.
/// </summary>
/// <remarks>
/// Why more than a boolean and a message: the refusals read differently -
/// "service unavailable" invites a retry that a policy refusal makes pointless.
/// </remarks>
public enum ShellActionStatus
{
    /// <summary>It happened.</summary>
    Succeeded,
    /// <summary>No handler or service can act; the rest of the session is unaffected.</summary>
    Unavailable,
    /// <summary>The target is gone or otherwise cannot be acted on.</summary>
    NotFound,
    /// <summary>The policy refused; a retry would be refused again.</summary>
    PermissionDenied,
    /// <summary>Visible to the session but carries no window to show or close.</summary>
    NoWindow,
    /// <summary>The pid was reused between enumeration and the act, so the action was refused rather than aimed at a different process.</summary>
    IdentityMismatch,
    /// <summary>Refused for a reason that is about the request itself rather than the policy or the transport.</summary>
    Failed,
}

/// <summary>
/// The outcome of a shell-side process action.
/// </summary>
public sealed record ShellActionResult(
    ShellActionStatus Status,
    string Detail = "",
    int Count = 0)
{
    /// <summary>
    /// Count defaults to zero, so callers with nothing to count can omit it.
    /// </summary>
    public static ShellActionResult Ok(int count = 0) => new(ShellActionStatus.Succeeded, Count: count);
    public static ShellActionResult Failed(string detail) => new(ShellActionStatus.Failed, detail);
    public static ShellActionResult PermissionDenied(string detail = "") => new(ShellActionStatus.PermissionDenied, detail);

    /// <summary>
    /// Only Succeeded counts; every other status, including NoWindow, is a non-success.
    /// </summary>
    public bool IsSuccess => Status == ShellActionStatus.Succeeded;

    /// <summary>
    /// These statuses carry no detail, so one shared instance per status serves every caller;
    /// records are immutable, so sharing is harmless.
    /// </summary>
    public static ShellActionResult Unavailable { get; } = new(ShellActionStatus.Unavailable);
    public static ShellActionResult NotFound { get; } = new(ShellActionStatus.NotFound);
    public static ShellActionResult IdentityMismatch { get; } = new(ShellActionStatus.IdentityMismatch);
    public static ShellActionResult NoWindow { get; } = new(ShellActionStatus.NoWindow);
}

/// <summary>
/// Shell interactions a Process view cannot perform through the service.
/// </summary>
/// <remarks>
/// Why an interface rather than direct calls into a shell: a host without one
/// uses <see cref="NullShellActionProvider"/>, whose every member resolves to
/// <see cref="ShellActionStatus.Unavailable"/>, so the verbs degrade into a
/// visible "service unavailable" state instead of disappearing.
/// </remarks>
public interface IShellActionProvider
{
    /// <summary>
    /// False when no shell can act, letting a view show the verbs as unavailable before any call.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>Selects the file in the system file manager.</summary>
    ShellActionResult RevealInExplorer(string? imagePath);

    /// <summary>
    /// Asks the shell to close the process's own windows, if it has any.
    /// </summary>
    ShellActionResult CloseMainWindows(uint pid, long processStartTime);

    /// <summary>
    /// Relaunches the process from its image path and command line.
    /// </summary>
    Task<ShellActionResult> RelaunchAsync(RelaunchRequest request, CancellationToken cancellationToken);
}

/// <summary>
/// Description of a relaunch request.
/// </summary>
public sealed record RelaunchRequest(
    string ImagePath,
    string CommandLine,
    uint PreviousPid,
    long PreviousStartTime,
    bool Elevated);

/// <summary>
/// The provider for a host without a shell: every action is unavailable.
/// </summary>
public sealed class NullShellActionProvider : IShellActionProvider
{
    /// <summary>
    /// The private constructor keeps Instance the only provider of this type.
    /// </summary>
    private NullShellActionProvider()
    {
    }

    public static NullShellActionProvider Instance { get; } = new();

    public bool IsAvailable => false;

    public ShellActionResult RevealInExplorer(string? imagePath) => ShellActionResult.Unavailable;

    public ShellActionResult CloseMainWindows(uint pid, long processStartTime) => ShellActionResult.Unavailable;

    /// <summary>
    /// Completes synchronously and ignores the token, so cancellation never turns this into a
    /// faulted or cancelled task.
    /// </summary>
    public Task<ShellActionResult> RelaunchAsync(RelaunchRequest request, CancellationToken cancellationToken) =>
        Task.FromResult(ShellActionResult.Unavailable);
}

/// <summary>Splits the part of a command line after its executable off verbatim.</summary>
/// <remarks>
/// Why not rebuilt from an argv array: the command line is one opaque string,
/// and joining split arguments back with any one quoting convention can hand
/// the binary a command line it never had. A quoted executable is skipped
/// through its closing quote; an unquoted one ends at the first whitespace.
/// </remarks>
public static class CommandLineText
{
    public static string ArgumentsAfterExecutable(string? commandLine)
    {
        // Null or blank input yields an empty argument string rather than an exception.
        if (string.IsNullOrWhiteSpace(commandLine))
        {
            return string.Empty;
        }

        var i = 0;

        // A leading separator is not an argument and must not anchor one.
        while (i < commandLine.Length && char.IsWhiteSpace(commandLine[i]))
        {
            i++;
        }

        // A quoted executable may contain spaces, so only the closing quote ends it.
        if (i < commandLine.Length && commandLine[i] == '"')
        {
            i++;
            while (i < commandLine.Length && commandLine[i] != '"')
            {
                i++;
            }

            // With no closing quote the whole remainder is the executable, giving an empty
            // argument string.
            if (i < commandLine.Length)
            {
                i++;
            }
        }
        else
        {
            // Unquoted, the executable ends at the first whitespace, e.g. "app.exe -x y" leaves
            // "-x y".
            while (i < commandLine.Length && !char.IsWhiteSpace(commandLine[i]))
            {
                i++;
            }
        }

        // Only the separator after the executable is trimmed; the arguments' own spacing and
        // trailing text are returned verbatim.
        return commandLine[i..].TrimStart();
    }
}
