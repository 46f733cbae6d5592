/*
 * A singleton sampler with no data. ScanAsync returns an already completed task with an empty list
 * and does not use the cancellation token.
 */
namespace SoldaZa.Presentation;

public sealed class NullInterruptLoadSampler : IInterruptLoadSampler
{
    public static NullInterruptLoadSampler Instance { get; } = new();

    private NullInterruptLoadSampler()
    {
    }

    public Task<IReadOnlyList<InterruptLoadSample>> ScanAsync(CancellationToken cancellationToken) =>
        Task.FromResult<IReadOnlyList<InterruptLoadSample>>(Array.Empty<InterruptLoadSample>());
}
