namespace SoldaZa.Installer;

/// <summary>
/// The state of an InstallerProgress as the progress viewer receives it. Stage is the progress
/// model's own stage number; InstallerProgress.FromSnapshot checks every field.
/// </summary>
public sealed record InstallerProgressSnapshot(
    InstallerOperation Operation,
    int Stage,
    string Package,
    int? Percentage,
    int Result,
    bool SystemChecked,
    bool PreparationCompleted,
    bool HasBegun,
    bool Cancelling,
    int Step,
    long ElapsedMilliseconds);
