/*
 * Forwards every monitor gateway call to SoldaZaPipeClient, connecting lazily first. Each method
 * awaits EnsureConnectedAsync, which calls ConnectAsync with the configured timeout only when the
 * client reports it is not connected. The arguments and cancellation token then pass straight
 * through to the matching client call. The four-argument ReadSamplesAsync delegates to the cursor
 * overload with a null cursor, so both paths share one client call.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>Gerçek IPC Monitor gateway'i.</summary>
public sealed class PipeMonitorGateway : IMonitorGateway
{
    /// <summary>
    /// The client is supplied by the caller, and this class never disposes it.
    /// </summary>
    private readonly SoldaZaPipeClient _client;
    /// <summary>
    /// Used only as the connect timeout, not as a limit on the requests themselves.
    /// </summary>
    private readonly TimeSpan _connectTimeout;

    public PipeMonitorGateway(SoldaZaPipeClient client, TimeSpan connectTimeout)
    {
        _client = client;
        _connectTimeout = connectTimeout;
    }

    /// <summary>
    /// True even before any connection exists, because connecting happens on the first call.
    /// </summary>
    public bool IsAvailable => true;

    public async Task<MonitorStateResult> GetStateAsync(CancellationToken cancellationToken)
    {
        // ConfigureAwait(false) keeps continuations off the caller's synchronization context,
        // since nothing here touches UI state.
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _client.GetMonitorStateAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<MonitorStateResult> SetEnabledAsync(
        bool enabled,
        CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _client.SetMonitorEnabledAsync(enabled, cancellationToken).ConfigureAwait(false);
    }

    public async Task<MonitorStateResult> SetWatchedNamesAsync(
        IReadOnlyList<string> watchedProcessNames,
        CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _client
            .SetMonitorWatchedNamesAsync(watchedProcessNames, cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<MonitorStateResult> SetGameAsync(
        MonitorGameTarget target,
        CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _client.SetMonitorGameAsync(target, cancellationToken).ConfigureAwait(false);
    }

    public async Task<MonitorSampleListResult> ReadSamplesAsync(
        long sessionId,
        long fromUnixMs,
        uint maxSamples,
        CancellationToken cancellationToken)
    {
        // Passes a null cursor, so both overloads go through the same client request.
        return await ReadSamplesAsync(
            sessionId,
            fromUnixMs,
            maxSamples,
            null,
            cancellationToken).ConfigureAwait(false);
    }

    public async Task<MonitorSampleListResult> ReadSamplesAsync(
        long sessionId,
        long fromUnixMs,
        uint maxSamples,
        MonitorReadCursor? cursor,
        CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _client
            .ReadMonitorSamplesAsync(sessionId, fromUnixMs, maxSamples, cursor, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Runs before each request, so if the client reports it is disconnected, the next call
    /// reconnects instead of relying on a connection made at construction.
    /// </summary>
    private async Task EnsureConnectedAsync(CancellationToken cancellationToken)
    {
        if (!_client.IsConnected)
        {
            // The caller's cancellation token is passed to the connect attempt as well.
            await _client.ConnectAsync(_connectTimeout, cancellationToken).ConfigureAwait(false);
        }
    }
}
