/*
 * Forwards memory-optimization calls to a pipe client. Only the status read connects first, with a
 * two-second timeout, when the client is not yet connected. Optimize and stop calls go straight to
 * the client without connecting.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;

namespace SoldaZa.Presentation.Memory;

public sealed class WindowsMemoryOptimizer : IWindowsMemoryOptimizer
{
    private readonly SoldaZaPipeClient client;
    /// <summary>
    /// Invoked per automatic optimize request rather than read once at construction.
    /// </summary>
    private readonly Func<ReadOnlyMemory<byte>> entitlement;

    public WindowsMemoryOptimizer(SoldaZaPipeClient client,
        Func<ReadOnlyMemory<byte>> entitlement) =>
        (this.client, this.entitlement) = (client, entitlement);

    public async Task<MemoryOptimizationResult> ReadAsync(CancellationToken token)
    {
        if (!client.IsConnected)
            await client.ConnectAsync(TimeSpan.FromSeconds(2), token).ConfigureAwait(false);
        return await client.GetMemoryOptimizationStatusAsync(token).ConfigureAwait(false);
    }

    public Task<MemoryOptimizationResult> OptimizeAsync(OptimizeMemoryRequest request,
        CancellationToken token) => client.OptimizeMemoryAsync(request,
            request.Automatic ? entitlement() : ReadOnlyMemory<byte>.Empty, token);

    public Task<MemoryOptimizationResult> StopAsync(ProcessRef owner,
        CancellationToken token) => client.StopMemoryOptimizationAsync(owner, token);
}
