/*
 * Startup registration seam: Read reports the current state and SetEnabled changes it, each
 * returning a result, with Windows-disabled kept apart.
 */
namespace SoldaZa.Presentation.Startup;

public enum StartupRegistrationError
{
    None,
    AccessDenied,
    ReadFailed,
    WriteFailed,
    InvalidExecutable,
    InvalidRegistration,
    WindowsApprovalUnknown,
    DisabledByWindows
}

public enum StartupRegistrationState
{
    Disabled,
    Enabled,
    DisabledByWindows,
    Unknown
}

public interface IStartupRegistration
{
    StartupRegistrationResult Read();

    StartupRegistrationResult SetEnabled(bool enabled);
}
