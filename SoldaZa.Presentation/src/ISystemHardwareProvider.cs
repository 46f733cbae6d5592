/*
 * Supplies a snapshot describing the system's hardware.
 */
namespace SoldaZa.Presentation;

public interface ISystemHardwareProvider
{
    SystemHardwareSnapshot Describe();
}
