/*
 * Declares the async calls for preparing an online identity, proving the device, attaching or
 * detaching a session and querying license status. Each call takes a cancellation token, and most
 * return the shared status result.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;

namespace SoldaZa.Presentation.Accounts;

public interface IOnlineLicenseGateway
{
    long ConnectionGeneration { get; }
    Task<OnlineIdentityResult> PrepareAsync(OnlineIdentityIntent intent, CancellationToken token);
    Task<DeviceProofResult> ProveAsync(DeviceProofRequest request, CancellationToken token);
    Task<OnlineLicenseStatusResult> AttachAsync(AttachOnlineSessionRequest request, CancellationToken token);
    Task<OnlineLicenseStatusResult> DetachAsync(CancellationToken token);
    Task<OnlineLicenseStatusResult> StatusAsync(CancellationToken token);
    Task<OnlineLicenseStatusResult> RequestContextAsync(RequestOnlineContextRequest request, CancellationToken token);
    /// <summary>
    /// The default body only queries status, so an implementation that does not override it treats
    /// a retry as a plain status check.
    /// </summary>
    Task<OnlineLicenseStatusResult> RetryConnectionAsync(CancellationToken token) => StatusAsync(token);
}
