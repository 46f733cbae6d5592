/*
 * Defines the boundary the presentation layer uses to drive Core's network acceleration, with two
 * implementations. NullNetAccelGateway answers every verb it implements with a default-constructed
 * result and makes no Core call. Its catalog and retry verbs come from the interface defaults,
 * which return faulted tasks. PipeNetAccelGateway calls EnsureConnectedAsync before each verb so
 * the pipe client is connected on demand, then forwards the arguments unchanged. The one exception
 * is turning acceleration on, which is serialized, checked against the relay catalog, and turned
 * back off on any failure.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;

namespace SoldaZa.Presentation.Network;

/// <summary>
/// Presentation-side boundary to Core's network-acceleration service. It exposes absolute
/// use-case verbs only. Mutating verbs take the bounded Entitlement V1 that presentation has
/// already accepted; unavailable providers validate no token.
/// </summary>
public interface INetAccelGateway
{
    /// <summary>
    /// The null provider reports false and the pipe provider reports true. The pipe provider
    /// reports true whether or not the pipe is connected yet.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>True while cached catalog data is being served. Defaults false for non-catalogue test providers.</summary>
    bool UsingCachedCatalog => false;

    /// <summary>Catalog/selection verbs are opted into explicitly. Defaults keep gateway test
    /// doubles source-compatible.</summary>
    Task<RelayCatalogResult> GetCatalogAsync(GetRelayCatalogRequest command, CancellationToken token) =>
        Task.FromException<RelayCatalogResult>(new NotSupportedException());
    /// <summary>
    /// Like GetCatalogAsync, the default puts the NotSupportedException inside the returned task
    /// rather than throwing it. Callers therefore see it only when they await.
    /// </summary>
    Task<RelayCatalogResult> SelectCandidateAsync(SelectRelayCandidateRequest command, CancellationToken token) =>
        Task.FromException<RelayCatalogResult>(new NotSupportedException());

    /// <summary>Retries the given relay. Providers without support report a failed task.</summary>
    Task<NetAccelStateResult> RetryRelayAsync(
        ReadOnlyMemory<byte> entitlement, uint relayId, CancellationToken cancellationToken) =>
        Task.FromException<NetAccelStateResult>(new NotSupportedException(
            "Relay retry is not supported by this provider."));

    /// <summary>
    /// This is the only verb that takes neither an entitlement nor a relay id. The pipe gateway
    /// never holds the activation gate while serving it.
    /// </summary>
    Task<NetAccelStateResult> GetStateAsync(CancellationToken cancellationToken);

    /// <summary>
    /// In the pipe gateway, false goes straight to Core. True runs the gated catalog preparation in
    /// the pipe gateway's implementation.
    /// </summary>
    Task<NetAccelStateResult> SetEnabledAsync(
        ReadOnlyMemory<byte> entitlement, bool enabled, CancellationToken cancellationToken);

    /// <summary>
    /// migrateLiveFlows is optional, defaults to false, and sits after the token. The pipe gateway
    /// passes it through as given.
    /// </summary>
    Task<NetAccelStateResult> SetPinnedRelayAsync(
        ReadOnlyMemory<byte> entitlement, uint relayId, CancellationToken cancellationToken,
        bool migrateLiveFlows = false);

    Task<NetAccelStateResult> SetOptionsAsync(
        ReadOnlyMemory<byte> entitlement, bool routeAllTraffic, bool captureRunningGame, bool debugJournal,
        CancellationToken cancellationToken);

    Task<NetAccelStateResult> ImportConfigAsync(
        ReadOnlyMemory<byte> entitlement, string wgQuickConf, string displayName, CancellationToken cancellationToken);

    /// <summary>
    /// Unlike the other mutating verbs, removal carries no entitlement.
    /// </summary>
    Task<NetAccelStateResult> RemoveRelayAsync(uint relayId, CancellationToken cancellationToken);

    /// <summary>User route-choice verbs. One flow per call.</summary>
    Task<NetAccelStateResult> SwitchFlowAsync(
        ReadOnlyMemory<byte> entitlement, string remoteIp, uint remotePort, uint relayId, CancellationToken cancellationToken);

    Task<NetAccelStateResult> ClearFlowChoiceAsync(
        ReadOnlyMemory<byte> entitlement, string remoteIp, uint remotePort, CancellationToken cancellationToken);

    /// <summary>
    /// clearPin is forwarded together with the region choice. Core decides what it clears.
    /// </summary>
    Task<NetAccelStateResult> SetRegionRelayAsync(
        ReadOnlyMemory<byte> entitlement, string region, uint relayId, bool clearPin, CancellationToken cancellationToken);

    Task<NetAccelStateResult> SetPinnedFlowAsync(
        ReadOnlyMemory<byte> entitlement, string remoteIp, uint remotePort, CancellationToken cancellationToken);
}

/// <summary>Used only when the presentation host did not explicitly opt into network acceleration.</summary>
public sealed class NullNetAccelGateway : INetAccelGateway
{
    /// <summary>
    /// Shared instance; the private constructor below keeps it the only one.
    /// </summary>
    public static NullNetAccelGateway Instance { get; } = new();
    private NullNetAccelGateway() { }

    public bool IsAvailable => false;

    /// <summary>
    /// Returns an empty result without touching Core. Every other verb this class implements does
    /// the same.
    /// </summary>
    public Task<NetAccelStateResult> GetStateAsync(CancellationToken cancellationToken) =>
        Task.FromResult(new NetAccelStateResult());

    public Task<NetAccelStateResult> ImportConfigAsync(
        ReadOnlyMemory<byte> entitlement, string wgQuickConf, string displayName, CancellationToken cancellationToken) =>
        Task.FromResult(new NetAccelStateResult());

    public Task<NetAccelStateResult> RemoveRelayAsync(uint relayId, CancellationToken cancellationToken) =>
        Task.FromResult(new NetAccelStateResult());

    public Task<NetAccelStateResult> SetEnabledAsync(
        ReadOnlyMemory<byte> entitlement, bool enabled, CancellationToken cancellationToken) =>
        Task.FromResult(new NetAccelStateResult());

    public Task<NetAccelStateResult> SetOptionsAsync(
        ReadOnlyMemory<byte> entitlement, bool routeAllTraffic, bool captureRunningGame, bool debugJournal,
        CancellationToken cancellationToken) =>
        Task.FromResult(new NetAccelStateResult());

    public Task<NetAccelStateResult> SetPinnedRelayAsync(
        ReadOnlyMemory<byte> entitlement, uint relayId, CancellationToken cancellationToken,
        bool migrateLiveFlows = false) =>
        Task.FromResult(new NetAccelStateResult());

    public Task<NetAccelStateResult> SwitchFlowAsync(
        ReadOnlyMemory<byte> entitlement, string remoteIp, uint remotePort, uint relayId, CancellationToken cancellationToken) =>
        Task.FromResult(new NetAccelStateResult());

    public Task<NetAccelStateResult> ClearFlowChoiceAsync(
        ReadOnlyMemory<byte> entitlement, string remoteIp, uint remotePort, CancellationToken cancellationToken) =>
        Task.FromResult(new NetAccelStateResult());

    public Task<NetAccelStateResult> SetRegionRelayAsync(
        ReadOnlyMemory<byte> entitlement, string region, uint relayId, bool clearPin, CancellationToken cancellationToken) =>
        Task.FromResult(new NetAccelStateResult());

    public Task<NetAccelStateResult> SetPinnedFlowAsync(
        ReadOnlyMemory<byte> entitlement, string remoteIp, uint remotePort, CancellationToken cancellationToken) =>
        Task.FromResult(new NetAccelStateResult());
}

/// <summary>Pipe-backed production gateway. It connects to Core on demand before each verb.</summary>
public sealed class PipeNetAccelGateway(
    SoldaZaPipeClient client, TimeSpan connectTimeout, NetAccelCatalogClient? catalog = null) : INetAccelGateway
{
    /// <summary>
    /// Shared by every verb. Connection state lives in this client, so one gateway instance reuses
    /// one connection.
    /// </summary>
    private readonly SoldaZaPipeClient _client = client;
    /// <summary>
    /// Used only as the ConnectAsync timeout in EnsureConnectedAsync.
    /// </summary>
    private readonly TimeSpan _connectTimeout = connectTimeout;
    /// <summary>
    /// Optional. When it is null, reads still work but enabling always fails, after its disable
    /// cleanup has run.
    /// </summary>
    private readonly NetAccelCatalogClient? _catalog = catalog;

    /// <summary>
    /// Catalog reads go through the pipe client, not _catalog, and do not take the activation gate.
    /// </summary>
    public async Task<RelayCatalogResult> GetCatalogAsync(
        GetRelayCatalogRequest command, CancellationToken token)
    {
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        return await _client.GetRelayCatalogAsync(command, token).ConfigureAwait(false);
    }

    public async Task<RelayCatalogResult> SelectCandidateAsync(
        SelectRelayCandidateRequest command, CancellationToken token)
    {
        await EnsureConnectedAsync(token).ConfigureAwait(false);
        return await _client.SelectRelayCandidateAsync(command, token).ConfigureAwait(false);
    }

    public async Task<NetAccelStateResult> RetryRelayAsync(
        ReadOnlyMemory<byte> entitlement, uint relayId, CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _client.RetryNetAccelRelayAsync(entitlement, relayId, cancellationToken).ConfigureAwait(false);
    }


    // Serializes enable requests so the catalog check and the activation do not race each other.
    // Ordinary state reads do not enter this gate, so status polling remains responsive.
    private readonly SemaphoreSlim _activationGate = new(1, 1);

    /// <summary>Reflects the catalog client's cache-serving marker; false without a catalog.</summary>
    public bool UsingCachedCatalog => _catalog?.UsingCache ?? false;

    /// <summary>
    /// This does not reflect connectivity. A failed connection surfaces as an exception from
    /// whichever verb triggered EnsureConnectedAsync.
    /// </summary>
    public bool IsAvailable => true;

    public async Task<NetAccelStateResult> GetStateAsync(CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _client.GetNetAccelStateAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The configuration text and display name pass through unparsed. Core does the validation.
    /// </summary>
    public async Task<NetAccelStateResult> ImportConfigAsync(
        ReadOnlyMemory<byte> entitlement, string wgQuickConf, string displayName, CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _client.ImportNetAccelConfigAsync(entitlement, wgQuickConf, displayName, cancellationToken).ConfigureAwait(false);
    }

    public async Task<NetAccelStateResult> RemoveRelayAsync(uint relayId, CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _client.RemoveNetAccelRelayAsync(relayId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The activation order is: read state, prepare the catalog, check it is current, activate with
    /// that catalog generation, then check again. Any failure after the state read sends a disable.
    /// </summary>
    public async Task<NetAccelStateResult> SetEnabledAsync(
        ReadOnlyMemory<byte> entitlement, bool enabled, CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        // Disabling skips the gate and the catalog and sends generation 0. A disable is therefore
        // never blocked behind an activation that is still in progress.
        if (!enabled)
            return await _client.SetNetAccelEnabledAsync(entitlement, false, cancellationToken, 0UL).ConfigureAwait(false);

        // This wait honours the caller's token. A cancellation while waiting throws before the
        // try, so the finally never releases a slot that was not acquired.
        await _activationGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The state is read inside the gate. If two enable calls race, the second one finds
            // Enabled already set and returns that state without a second activation.
            var observed = await _client.GetNetAccelStateAsync(cancellationToken).ConfigureAwait(false);
            if (observed.Enabled)
                return observed;

            try
            {
                // A missing catalog is raised as a catalog exception inside this try, so it takes
                // the same cleanup path as every other failure.
                if (_catalog is null)
                    throw new NetAccelCatalogException(NetAccelCatalogFailure.Unavailable, true);
                // The generation returned here is the one sent to Core at activation.
                var generation = await _catalog.PrepareAsync(cancellationToken).ConfigureAwait(false);
                // If the caller cancels after preparation, the request is stopped before Core is
                // asked to enable.
                cancellationToken.ThrowIfCancellationRequested();
                _catalog.EnsureCurrent();
                var activation = await _client.SetNetAccelEnabledAsync(
                    entitlement, true, cancellationToken, generation).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
                _catalog.EnsureCurrent();
                return activation;
            }
            catch
            {
                // An unconfirmed activation may already have been accepted by Core. This cleanup,
                // bounded by its own deadline and independent of the caller's token, turns it back off.
                try
                {
                    // The cleanup uses its own five-second deadline because the caller's token may
                    // be the very reason the code reached this point.
                    using var cleanup = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                    // The client reconnects first because the original failure may have been a
                    // dropped pipe.
                    await EnsureConnectedAsync(cleanup.Token).ConfigureAwait(false);
                    await _client.SetNetAccelEnabledAsync(entitlement, false, cleanup.Token, 0UL).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Only the exception type name is logged. The cleanup failure is swallowed so
                    // that the original exception is the one rethrown.
                    System.Diagnostics.Trace.TraceWarning(
                        "Catalog activation cleanup unconfirmed: {0}", ex.GetType().Name);
                }
                // A bare throw rethrows the original failure with its stack intact.
                throw;
            }
        }
        finally
        {
            // The gate is released on every path: the early return of the observed state, a
            // successful activation, and every rethrown failure.
            _activationGate.Release();
        }
    }

    public async Task<NetAccelStateResult> SetOptionsAsync(
        ReadOnlyMemory<byte> entitlement, bool routeAllTraffic, bool captureRunningGame, bool debugJournal,
        CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _client.SetNetAccelOptionsAsync(entitlement, routeAllTraffic, captureRunningGame, debugJournal, cancellationToken).ConfigureAwait(false);
    }

    public async Task<NetAccelStateResult> SetPinnedRelayAsync(
        ReadOnlyMemory<byte> entitlement, uint relayId, CancellationToken cancellationToken,
        bool migrateLiveFlows = false)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _client.SetNetAccelPinnedRelayAsync(entitlement, relayId, cancellationToken, migrateLiveFlows).ConfigureAwait(false);
    }

    public async Task<NetAccelStateResult> SwitchFlowAsync(
        ReadOnlyMemory<byte> entitlement, string remoteIp, uint remotePort, uint relayId, CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _client.SwitchNetAccelFlowAsync(entitlement, remoteIp, remotePort, relayId, cancellationToken).ConfigureAwait(false);
    }

    public async Task<NetAccelStateResult> ClearFlowChoiceAsync(
        ReadOnlyMemory<byte> entitlement, string remoteIp, uint remotePort, CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _client.ClearNetAccelFlowChoiceAsync(entitlement, remoteIp, remotePort, cancellationToken).ConfigureAwait(false);
    }

    public async Task<NetAccelStateResult> SetRegionRelayAsync(
        ReadOnlyMemory<byte> entitlement, string region, uint relayId, bool clearPin, CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _client.SetNetAccelRegionRelayAsync(entitlement, region, relayId, clearPin, cancellationToken).ConfigureAwait(false);
    }

    public async Task<NetAccelStateResult> SetPinnedFlowAsync(
        ReadOnlyMemory<byte> entitlement, string remoteIp, uint remotePort, CancellationToken cancellationToken)
    {
        await EnsureConnectedAsync(cancellationToken).ConfigureAwait(false);
        return await _client.SetNetAccelPinnedFlowAsync(entitlement, remoteIp, remotePort, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The pipe connects only when IsConnected is false. It uses the configured timeout together
    /// with the caller's token, so either one can end the attempt.
    /// </summary>
    private Task EnsureConnectedAsync(CancellationToken cancellationToken) =>
        _client.IsConnected ? Task.CompletedTask : _client.ConnectAsync(_connectTimeout, cancellationToken);
}
