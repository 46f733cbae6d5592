/*
 * Implements the tweak gateway with no backend behind it. IsAvailable is false, and every
 * operation ignores its arguments, including the cancellation token. Each returns an already
 * completed task holding a new, default-constructed result. The private constructor leaves
 * Instance as the only object of this type.
 */
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Tweaks;

/// <summary>Hizmet yokken kullanılan boş ağ geçidi; sistem taranmaz ve
/// daemon'a bağlanılmaz, her çağrı boş sonuç döndürür.</summary>
public sealed class NullTweakServiceGateway : ITweakServiceGateway
{
    private NullTweakServiceGateway()
    {
    }

    public static NullTweakServiceGateway Instance { get; } = new();

    public bool IsAvailable => false;

    public Task<ScanTweaksResult> ScanAsync(IReadOnlyList<TweakId> ids, CancellationToken cancellationToken) =>
        Task.FromResult(new ScanTweaksResult());

    public Task<ApplyTweaksResult> ApplyAsync(ReadOnlyMemory<byte> entitlement, IReadOnlyList<TweakId> ids, CancellationToken cancellationToken) =>
        Task.FromResult(new ApplyTweaksResult());

    public Task<RevertTweaksResult> RevertAsync(ReadOnlyMemory<byte> entitlement, IReadOnlyList<TweakId> ids, CancellationToken cancellationToken) =>
        Task.FromResult(new RevertTweaksResult());
}
