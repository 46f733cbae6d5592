namespace SoldaZa.Installer;

/// <summary>
/// One running copy of the application: its process id and its creation time as a FILETIME, so a
/// reused id is not taken for the same process.
/// </summary>
public readonly record struct ApplicationProcessIdentity(uint ProcessId, ulong StartTime);

/// <summary>
/// What a readiness check found. Instances lists the copies that may be closed automatically.
/// </summary>
public sealed record ApplicationCheck(ApplicationCheckState State, IReadOnlyList<ApplicationProcessIdentity> Instances)
{
    public static ApplicationCheck Clear { get; } = new(ApplicationCheckState.Clear, Array.Empty<ApplicationProcessIdentity>());

    /// <summary>
    /// Closing is offered only when the check knows exactly which copies to close.
    /// </summary>
    public bool CanClose { get => Instances.Count > 0; }
}
