/*
 * Tweak vocabulary and seams. Enums classify a tweak's group, priority, risk and value kind, and
 * name the outcomes of reading and writing a value. Four interfaces cover them: a backup store,
 * the host that shows status and the action log, a service gateway that scans, applies and reverts
 * tweaks by id, and a store that reads, writes and deletes single values by subkey and name.
 */
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Tweaks;

public enum TweakAbsence
{
    Unknown,
    NotDesired,
    Equals
}

public enum TweakGroupKind
{
    ResponseDelays,
    VisualEffects,
    ShellPrivacy,
    GamingInput,
    CpuScheduling,
    MemoryKernel,
    StorageAutoPlay,
    PolicyTelemetry,
    Network
}

public enum TweakPriority
{
    Low,
    Medium
}

public enum TweakReadOutcome
{
    Present,
    Absent,
    KeyMissing,
    TypeMismatch,
    Failed
}

public enum TweakRisk
{
    Safe,
    Advanced,
    Sensitive
}

public enum TweakValueKind
{
    Dword,
    Text
}

public enum TweakWriteOutcome
{
    Written,
    AccessDenied,
    Failed
}

public interface ITweakBackupStore
{
    bool IsAvailable { get; }

    TweakStoreHealth Health { get; }

    IReadOnlyList<TweakBackup> Load();

    /// <summary>
    /// TrySave and TryRemove report success as a bool.
    /// </summary>
    bool TrySave(TweakBackup backup);

    bool TryRemove(TweakId id);
}

public interface ITweakHost
{
    ReadOnlyMemory<byte> Entitlement { get; }

    /// <summary>
    /// BeginBusy returns a disposable, so a caller can keep the busy state for the length of an
    /// operation inside a using block.
    /// </summary>
    IDisposable BeginBusy();

    void SetStatus(string key, params object[] args);

    void SetStatusError(string key, ErrorCode code, string detail);

    void SetStatusVerbatim(string text);

    void AppendActionLog(string target, string actionKey, string detail);
}

public interface ITweakServiceGateway
{
    bool IsAvailable { get; }

    Task<ScanTweaksResult> ScanAsync(IReadOnlyList<TweakId> ids, CancellationToken cancellationToken);

    /// <summary>
    /// Apply and revert carry the host's entitlement bytes, while a scan takes none.
    /// </summary>
    Task<ApplyTweaksResult> ApplyAsync(ReadOnlyMemory<byte> entitlement, IReadOnlyList<TweakId> ids,
        CancellationToken cancellationToken);

    Task<RevertTweaksResult> RevertAsync(ReadOnlyMemory<byte> entitlement, IReadOnlyList<TweakId> ids,
        CancellationToken cancellationToken);
}

public interface ITweakStore
{
    bool IsAvailable { get; }

    TweakValueReading Read(string subkey, string name);

    TweakWriteResult Write(string subkey, string name, TweakSetting value);

    TweakWriteResult Delete(string subkey, string name);
}
