/*
 * Adapts the named-pipe client to the account gateway interfaces. Prepare, prove, attach, detach,
 * status, retry and context requests go through CallAsync on the main client, each with a
 * 15-second limit. Status waits use a second, independent connection with a 30-second limit.
 * Cancellation by the caller is rethrown as-is. A service Cancelled or Busy code becomes
 * AccountFailure.Cancelled, or for waits an unsupported-watch result. Other I/O, timeout or
 * service errors become ServiceUnavailable.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;

namespace SoldaZa.Presentation.Accounts;

public sealed class PipeOnlineLicenseGateway : IOnlineLicenseGateway, IOnlineStatusWatchGateway
{
    private SoldaZaPipeClient _client;
    /// <summary>
    /// The watch connection is created up front, so a long status wait runs on its own connection
    /// instead of the one CallAsync uses.
    /// </summary>
    public PipeOnlineLicenseGateway(SoldaZaPipeClient client) { _client = client; _watchClient = _client.CreateIndependentConnection(); }
    public async Task<OnlineLicenseStatusResult> WaitStatusAsync(GetOnlineLicenseStatusRequest request, CancellationToken token)
    {
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
        timeout.CancelAfter(TimeSpan.FromSeconds(30));
        try
        {
            // Connects lazily with a three-second connect limit, all within the 30-second budget.
            if (!_watchClient.IsConnected) await _watchClient.ConnectAsync(TimeSpan.FromSeconds(3), timeout.Token).ConfigureAwait(false);
            return await _watchClient.GetOnlineLicenseStatusAsync(request, timeout.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
        catch (SoldaZaServiceException exception) when (exception.Code is ErrorCode.Cancelled or ErrorCode.Busy) { return new OnlineLicenseStatusResult { StatusWatchSupported = false }; }
        catch (Exception exception) when (exception is IOException or TimeoutException or OperationCanceledException or SoldaZaServiceException) { throw new AccountException(AccountFailure.ServiceUnavailable); }
    }
    public ValueTask DisposeAsync() => _watchClient.DisposeAsync();
    private readonly SoldaZaPipeClient _watchClient;
    private long? _unsupportedGeneration;
    private long? _supportedGeneration;

    /// <summary>
    /// Read from the main client; the watch connection's generation is not exposed.
    /// </summary>
    public long ConnectionGeneration => _client.ConnectionGeneration;

    public Task<OnlineIdentityResult> PrepareAsync(OnlineIdentityIntent intent, CancellationToken token) => CallAsync(t => _client.PrepareOnlineIdentityAsync(new PrepareOnlineIdentityRequest { Intent = intent }, t), token);
    public Task<DeviceProofResult> ProveAsync(DeviceProofRequest request, CancellationToken token) => CallAsync(t => _client.DeviceProofAsync(request, t), token);
    public Task<OnlineLicenseStatusResult> AttachAsync(AttachOnlineSessionRequest request, CancellationToken token) => CallAsync(t => _client.AttachOnlineSessionAsync(request, t), token);
    public Task<OnlineLicenseStatusResult> DetachAsync(CancellationToken token) => CallAsync(t => _client.DetachOnlineSessionAsync(new DetachOnlineSessionRequest(), t), token);
    public Task<OnlineLicenseStatusResult> StatusAsync(CancellationToken token) => CallAsync(t => _client.GetOnlineLicenseStatusAsync(new GetOnlineLicenseStatusRequest(), t), token);
    public Task<OnlineLicenseStatusResult> RetryConnectionAsync(CancellationToken token) => CallAsync(t => _client.GetOnlineLicenseStatusAsync(new GetOnlineLicenseStatusRequest { RetryConnection = true }, t), token);
    public Task<OnlineLicenseStatusResult> RequestContextAsync(RequestOnlineContextRequest request, CancellationToken token) => CallAsync(t => _client.RequestOnlineContextAsync(request, t), token);
    /// <summary>
    /// The 15-second token covers both connecting and the call. Connect itself is given no limit of
    /// its own, so the shared token bounds it.
    /// </summary>
    private async Task<T> CallAsync<T>(Func<CancellationToken, Task<T>> send, CancellationToken token)
    {
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
        timeout.CancelAfter(TimeSpan.FromSeconds(15));
        try
        {
            if (!_client.IsConnected) await _client.ConnectAsync(Timeout.InfiniteTimeSpan, timeout.Token).ConfigureAwait(false);
            return await send(timeout.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
        catch (SoldaZaServiceException exception) when (exception.Code is ErrorCode.Cancelled or ErrorCode.Busy) { throw new AccountException(AccountFailure.Cancelled); }
        catch (Exception exception) when (exception is IOException or TimeoutException or OperationCanceledException or SoldaZaServiceException) { throw new AccountException(AccountFailure.ServiceUnavailable); }
    }
}
