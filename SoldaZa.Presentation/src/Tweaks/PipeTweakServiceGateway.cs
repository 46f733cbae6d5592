/*
 * Implements the tweak gateway over a pipe client that it connects on demand. Before each
 * operation, it connects with the stored timeout if the client reports no connection, then
 * forwards the arguments and returns the client's result. Connect and call failures are not caught
 * here, so they reach the caller.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;

namespace SoldaZa.Presentation.Tweaks;

/// <summary>Daemon'a pipe üzerinden bağlanan ağ geçidi; bağlı değilse her
/// çağrıdan önce bağlanır.</summary>
public sealed class PipeTweakServiceGateway : ITweakServiceGateway
{
    /// <summary>
    /// One client is shared by all three operations; the gateway neither creates nor disposes it.
    /// </summary>
    private readonly SoldaZaPipeClient _client;
    private readonly TimeSpan _connectTimeout;

    public PipeTweakServiceGateway(SoldaZaPipeClient client, TimeSpan connectTimeout)
    {
        _client = client;
        _connectTimeout = connectTimeout;
    }

    /// <summary>
    /// Reports true even before a connection exists, because connecting happens lazily inside each
    /// call.
    /// </summary>
    public bool IsAvailable => true;

    public async Task<ScanTweaksResult> ScanAsync(IReadOnlyList<TweakId> ids, CancellationToken cancellationToken)
    {
        // The caller's cancellation token bounds both the connect and the call;
        // ConfigureAwait(false) lets the continuations run without resuming on a captured context.
        if (!_client.IsConnected)
            await _client.ConnectAsync(_connectTimeout, cancellationToken).ConfigureAwait(false);
        return await _client.ScanTweaksAsync(ids, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ApplyTweaksResult> ApplyAsync(ReadOnlyMemory<byte> entitlement, IReadOnlyList<TweakId> ids, CancellationToken cancellationToken)
    {
        if (!_client.IsConnected)
            await _client.ConnectAsync(_connectTimeout, cancellationToken).ConfigureAwait(false);
        return await _client.ApplyTweaksAsync(entitlement, ids, cancellationToken).ConfigureAwait(false);
    }

    public async Task<RevertTweaksResult> RevertAsync(ReadOnlyMemory<byte> entitlement, IReadOnlyList<TweakId> ids, CancellationToken cancellationToken)
    {
        if (!_client.IsConnected)
            await _client.ConnectAsync(_connectTimeout, cancellationToken).ConfigureAwait(false);
        return await _client.RevertTweaksAsync(entitlement, ids, cancellationToken).ConfigureAwait(false);
    }
}
