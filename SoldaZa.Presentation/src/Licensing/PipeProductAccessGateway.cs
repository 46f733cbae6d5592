/*
 * Supplies product access over a pipe client. Each operation first makes sure the client is
 * connected, then passes the call and its token straight to the client. A connect failure or
 * cancellation surfaces from the same call, before any request is sent.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using System.Threading;
using System.Threading.Tasks;

namespace SoldaZa.Presentation.Licensing;

public sealed class PipeProductAccessGateway(SoldaZaPipeClient client) : IProductAccessGateway
{
    public async Task<ProductAccessResult> ReadAsync(CancellationToken token)
    {
        await ConnectAsync(token).ConfigureAwait(false);
        return await client.GetProductAccessAsync(token).ConfigureAwait(false);
    }

    public async Task<ProductAccessResult> UpdateAsync(ulong expectedRevision, System.ReadOnlyMemory<byte> lease, CancellationToken token)
    {
        await ConnectAsync(token).ConfigureAwait(false);
        return await client.UpdateProductAccessAsync(expectedRevision, lease, token).ConfigureAwait(false);
    }

    public async Task<EntitlementDescription> DescribeAsync(System.ReadOnlyMemory<byte> lease, CancellationToken token)
    {
        await ConnectAsync(token).ConfigureAwait(false);
        return await client.DescribeEntitlementAsync(lease, token).ConfigureAwait(false);
    }

    private Task ConnectAsync(CancellationToken token)
        => client.IsConnected ? Task.CompletedTask : client.ConnectAsync(System.TimeSpan.FromSeconds(3), token);
}
