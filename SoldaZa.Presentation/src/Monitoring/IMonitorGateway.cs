/*
 * Defines the contract that monitor callers use to read and change monitoring state and to page
 * through samples, plus a gateway that does nothing. An implementation that doesn't override
 * SetGameAsync returns a faulted task rather than throwing synchronously. One that doesn't
 * override the cursor overload of ReadSamplesAsync drops the cursor and falls through to the plain
 * overload. NullMonitorGateway reports IsAvailable as false and answers every call with a newly
 * constructed default result, so it can stand in where no runner is reachable.
 */
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Monitor IPC soyutlaması; test için sahte implementasyon buradan bağlanır.
/// </summary>
public interface IMonitorGateway
{
    /// <summary>
    /// Callers can check this before issuing calls; the null gateway returns false and the pipe
    /// gateway true.
    /// </summary>
    bool IsAvailable { get; }

    Task<MonitorStateResult> GetStateAsync(CancellationToken cancellationToken);

    Task<MonitorStateResult> SetEnabledAsync(
        bool enabled,
        CancellationToken cancellationToken);

    /// <summary>Adlı-izleme kümesini ayarlar; dönüş yeniden <see cref="MonitorStateResult"/>.</summary>
    Task<MonitorStateResult> SetWatchedNamesAsync(
        IReadOnlyList<string> watchedProcessNames,
        CancellationToken cancellationToken);

    /// <summary>
    /// Implementations must supply this four-argument form, because the cursor overload below
    /// forwards to it by default.
    /// </summary>
    Task<MonitorSampleListResult> ReadSamplesAsync(
        long sessionId,
        long fromUnixMs,
        uint maxSamples,
        CancellationToken cancellationToken);

    /// <summary>Oyun seçimini bağlar; varsayılan uygulama desteklemez.</summary>
    Task<MonitorStateResult> SetGameAsync(
        MonitorGameTarget target,
        CancellationToken cancellationToken) =>
        Task.FromException<MonitorStateResult>(
            new NotSupportedException("game binding desteklenmiyor"));

    /// <summary>İmleçli okuma; varsayılan uygulama imleci yok sayar.</summary>
    Task<MonitorSampleListResult> ReadSamplesAsync(
        long sessionId,
        long fromUnixMs,
        uint maxSamples,
        MonitorReadCursor? cursor,
        CancellationToken cancellationToken) =>
        ReadSamplesAsync(sessionId, fromUnixMs, maxSamples, cancellationToken);
}

/// <summary>Runner veya pipe yok; boş sonuçlar döner.</summary>
public sealed class NullMonitorGateway : IMonitorGateway
{
    /// <summary>
    /// Shared single instance; the private constructor prevents any other instance.
    /// </summary>
    public static NullMonitorGateway Instance { get; } = new();

    private NullMonitorGateway()
    {
    }

    /// <summary>
    /// False tells callers that every call here yields only default-constructed results.
    /// </summary>
    public bool IsAvailable => false;

    public Task<MonitorStateResult> GetStateAsync(CancellationToken cancellationToken) =>
        Task.FromResult(new MonitorStateResult());

    public Task<MonitorStateResult> SetEnabledAsync(
        bool enabled,
        CancellationToken cancellationToken) =>
        Task.FromResult(new MonitorStateResult());

    public Task<MonitorStateResult> SetWatchedNamesAsync(
        IReadOnlyList<string> watchedProcessNames,
        CancellationToken cancellationToken) =>
        Task.FromResult(new MonitorStateResult());

    /// <summary>
    /// Overrides the faulting interface default, so binding a game on the null gateway completes
    /// with an empty state instead of NotSupportedException.
    /// </summary>
    public Task<MonitorStateResult> SetGameAsync(
        MonitorGameTarget target,
        CancellationToken cancellationToken) =>
        Task.FromResult(new MonitorStateResult());

    public Task<MonitorSampleListResult> ReadSamplesAsync(
        long sessionId,
        long fromUnixMs,
        uint maxSamples,
        CancellationToken cancellationToken) =>
        Task.FromResult(new MonitorSampleListResult());

    /// <summary>
    /// The cursor is ignored, and the result matches the plain overload.
    /// </summary>
    public Task<MonitorSampleListResult> ReadSamplesAsync(
        long sessionId,
        long fromUnixMs,
        uint maxSamples,
        MonitorReadCursor? cursor,
        CancellationToken cancellationToken) =>
        Task.FromResult(new MonitorSampleListResult());
}
