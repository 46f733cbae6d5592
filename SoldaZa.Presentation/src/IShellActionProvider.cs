/*
 * Shell actions on processes, with their result statuses. The actions reveal an image in Explorer,
 * close a process's main windows (identified by pid and start time) and relaunch asynchronously.
 */
namespace SoldaZa.Presentation;

public enum ShellActionStatus
{
    Succeeded,
    Unavailable,
    NotFound,
    IdentityMismatch,
    PermissionDenied,
    NoWindow,
    Failed
}

public interface IShellActionProvider
{
    bool IsAvailable { get; }

    ShellActionResult RevealInExplorer(string imagePath);

    ShellActionResult CloseMainWindows(uint pid, long processStartTime);

    Task<ShellActionResult> RelaunchAsync(RelaunchRequest request, CancellationToken cancellationToken);
}
