/*
 * Passes each gateway member straight to the shared pipe client, adding no state, retries or
 * validation of its own.
 */
using System.Threading;
using System.Threading.Tasks;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;

namespace SoldaZa.Presentation.Feedback;

/// <summary>Maps the feedback IPC methods onto the shared pipe client.</summary>
public sealed class PipeFeedbackDiagnosticsGateway(SoldaZaPipeClient client) : IFeedbackDiagnosticsGateway
{
    public bool IsConnected => client.IsConnected;
    /// <summary>
    /// Read on every access, so the bridge sees a reconnect as soon as the client reports a new
    /// generation.
    /// </summary>
    public long ConnectionGeneration => client.ConnectionGeneration;
    public Task<FeedbackConsentResult> SetConsentAsync(bool enabled, CancellationToken token)
        => client.SetFeedbackConsentAsync(enabled, token);
    public Task<FeedbackDiagnosticsResult> ReadAsync(
        string instance, ulong sequence, uint limit, CancellationToken token)
        => client.GetFeedbackDiagnosticsAsync(instance, sequence, limit, token);
}
