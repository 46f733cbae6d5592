using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Tweaks;

/// <summary>
/// One catalogue entry: where it belongs, who applies it and, for per-user tweaks, the values it
/// writes. Machine tweaks carry no values; the service holds their registry data.
/// </summary>
public sealed class TweakDefinition
{
    public TweakDefinition(
        TweakId id,
        TweakGroupKind group,
        TweakProvider provider,
        TweakPriority priority,
        TweakRisk risk,
        bool requiresReboot,
        IReadOnlyList<TweakUserValue>? values,
        string? warningKey)
    {
        Id = id;
        Group = group;
        Provider = provider;
        Priority = priority;
        Risk = risk;
        RequiresReboot = requiresReboot;
        Values = values ?? Array.Empty<TweakUserValue>();
        WarningKey = warningKey;
    }

    public TweakId Id { get; }
    public TweakGroupKind Group { get; }
    public TweakProvider Provider { get; }
    public TweakPriority Priority { get; }
    public TweakRisk Risk { get; }
    public bool RequiresReboot { get; }
    public IReadOnlyList<TweakUserValue> Values { get; }
    public string? WarningKey { get; }

    /// <summary>
    /// Everything except the current user's hive goes through the service.
    /// </summary>
    public bool IsMachineScoped => Provider != TweakProvider.RegistryUser;
}

/// <summary>
/// One value of a per-user tweak under the current user's hive: the value to write, and what a
/// missing value stands for (AbsentValue is set only when Absence is Equals).
/// </summary>
public sealed record TweakUserValue(string Subkey, string Name, TweakSetting Desired, TweakAbsence Absence, TweakSetting? AbsentValue)
{
    /// <summary>
    /// The value's path as shown in the values table and kept in backup records.
    /// </summary>
    public string Target => $@"{Subkey}\{Name}";
}
