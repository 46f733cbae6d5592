namespace SoldaZa.Presentation;

/// <summary>
/// A provider that never reads the machine, so a faceless shell or a
/// rendering test gets a panel with no fake rows.
/// </summary>
public sealed class NullSystemHardwareProvider : ISystemHardwareProvider
{
    /// <summary>
    /// The constructor is private, so Instance is the only instance and callers share it.
    /// </summary>
    NullSystemHardwareProvider()
    {
    }

    public static NullSystemHardwareProvider Instance { get; } = new();

    /// <summary>
    /// Always returns the shared empty snapshot, so the panel shows no hardware rows.
    /// </summary>
    public SystemHardwareSnapshot Describe() => SystemHardwareSnapshot.Empty;
}
