/*
 * Defines the outcomes an application check or close attempt can report, and a contract to inspect
 * running instances and close chosen ones.
 */
namespace SoldaZa.Installer;

public enum ApplicationCheckState
{
    Clear,
    Running,
    ManualRequired,
    Unknown,
    CloseFailed,
    CloseTimedOut,
}

public interface IApplicationControl
{
    ApplicationCheck Inspect();
    Task<ApplicationCheckState> CloseAsync(
        IReadOnlyList<ApplicationProcessIdentity> instances,
        CancellationToken cancellationToken
    );
}
