/*
 * Holds the latest accepted access snapshot and rebuilds the public policy from it on every
 * change. Accept never lets the revision go backwards. For the same revision it accepts only an
 * identical expiry and feature set, and it keeps that revision's expired mark. Expire marks the
 * current revision expired once its deadline has passed. MarkUnavailable falls back to Free but
 * keeps the recovery flag.
 */
using System.Linq;

namespace SoldaZa.Presentation.Licensing;

public sealed class AccessTransitionCoordinator
{
    private ProductAccessSnapshot? _snapshot;

    public ulong AccessRevision => _snapshot?.AccessRevision ?? 0;

    public long ExpiresAtMs => _snapshot?.ExpiresAtMs ?? 0;

    public bool Accept(ProductAccessSnapshot snapshot, long nowUnixMs)
    {
        // The first snapshot is taken without any revision checks.
        if (_snapshot is { } current)
        {
            if (snapshot.AccessRevision < current.AccessRevision)
                return false;
            // Features are compared after ordinal sorting, so ["a","b"] matches ["b","a"], while
            // ["a"] differs from ["a","a"].
            if (snapshot.AccessRevision == current.AccessRevision &&
                (snapshot.ExpiresAtMs != current.ExpiresAtMs ||
                 !snapshot.Features.Order(System.StringComparer.Ordinal).SequenceEqual(current.Features.Order(System.StringComparer.Ordinal), System.StringComparer.Ordinal)))
                return false;
            if (snapshot.AccessRevision == current.AccessRevision && current.Expired)
                snapshot = snapshot with { Expired = true };
        }
        // The feature list is copied to an array, so later changes to the caller's list do not
        // affect the stored snapshot.
        _snapshot = snapshot with { Features = snapshot.Features.ToArray() };
        if (_snapshot.ExpiresAtMs > 0 && nowUnixMs >= _snapshot.ExpiresAtMs)
            _snapshot = _snapshot with { Expired = true };
        Current = ProductAccessPolicy.FromVerifiedSnapshot(_snapshot, nowUnixMs);
        return true;
    }

    public bool Expire(ulong revision, long nowUnixMs)
    {
        // With ExpiresAtMs 1000, a call at 999 or for another revision returns false and changes
        // nothing.
        if (_snapshot is not { } current || revision != current.AccessRevision || nowUnixMs < current.ExpiresAtMs)
            return false;
        _snapshot = current with { Expired = true };
        Current = ProductAccessPolicy.FromVerifiedSnapshot(_snapshot, nowUnixMs);
        return true;
    }

    public void MarkUnavailable()
    {
        // RecoveryPending is carried over from the previous policy.
        Current = ProductAccessPolicy.Free with { RecoveryPending = Current.RecoveryPending };
    }

    public ProductAccessPolicy Current { get; private set; } = ProductAccessPolicy.Free;
}
