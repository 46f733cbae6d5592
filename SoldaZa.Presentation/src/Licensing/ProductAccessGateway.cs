using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Licensing;

/// <summary>
/// Result of interpreting a startup lease's length on disk.
/// An empty file must be presented separately from a missing value so that an
/// advisory transport failure does not erase an activation.
/// </summary>
public enum StartupLeaseError
{
    /// <summary>
    /// MissingValue and FileUnreadable are separate so that an unreadable file is never treated as
    /// having no lease.
    /// </summary>
    None,
    MissingValue,
    FileUnreadable
}

public enum LicenseStatusKind
{
    /// <summary>
    /// Empty is 0: no license has been entered yet, which is a different case from Invalid.
    /// </summary>
    Empty,
    Checking,
    Valid,
    Invalid,
    Unreachable
}

/// <summary>
/// Product entitlement IPC boundary used by startup and About.
/// </summary>
public interface IProductAccessGateway
{
    Task<ProductAccessResult> ReadAsync(CancellationToken token);
    /// <summary>
    /// expectedRevision makes the update conditional on the stored revision, so a stale caller
    /// cannot overwrite a newer lease.
    /// </summary>
    Task<ProductAccessResult> UpdateAsync(ulong expectedRevision, ReadOnlyMemory<byte> lease, CancellationToken token);
    /// <summary>
    /// Describes a lease without storing it.
    /// </summary>
    Task<EntitlementDescription> DescribeAsync(ReadOnlyMemory<byte> lease, CancellationToken token);
}
