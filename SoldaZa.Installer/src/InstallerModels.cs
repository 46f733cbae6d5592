/*
 * Enumerations describing how the installer runs, what it does, how visibly it runs, and the state
 * of each step.
 */
namespace SoldaZa.Installer;

public enum InstallerMode
{
    Interactive,
    Update,
}

public enum InstallerOperation
{
    Install,
    Update,
    Repair,
    Uninstall,
}

public enum InstallerDisplay
{
    Full,
    Passive,
    Quiet,
    Embedded,
}

public enum InstallerStepState
{
    Pending,
    Active,
    AwaitingResult,
    Completed,
    Failed,
    Cancelled,
    RollingBack,
}
