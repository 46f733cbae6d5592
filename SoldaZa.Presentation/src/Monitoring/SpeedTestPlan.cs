namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Ladder of transfer sizes for a test: starts at the first rung and moves down each time the server
/// refuses the size currently attempted.
/// </summary>
public sealed class SpeedTestSizeLadder
{
    private readonly IReadOnlyList<long> _sizes;
    private int _index;
    private readonly Lock _gate = new();

    public SpeedTestSizeLadder(IReadOnlyList<long> sizes)
    {
        ArgumentNullException.ThrowIfNull(sizes);
        // An empty ladder would already be exhausted at construction, and a non-positive size
        // cannot be a transfer size.
        if (sizes.Count == 0 || sizes.Any(size => size <= 0))
        {
            throw new ArgumentException("Basamaklar boş olamaz ve hepsi pozitif olmalı.", nameof(sizes));
        }

        // The list is kept as given, not copied, so later changes by the caller show through
        // Current.
        _sizes = sizes;
    }

    /// <summary>Current rung; <c>null</c> once every rung has been refused.</summary>
    public long? Current
    {
        get
        {
            // The lock makes Current and Advance see one consistent index when they are called
            // from different threads.
            using var scope = _gate.EnterScope();
            return _index < _sizes.Count ? _sizes[_index] : null;
        }
    }

    /// <summary>All rungs of the ladder were refused.</summary>
    public bool IsExhausted => Current is null;

    /// <summary>
    /// Moves to the next rung only when the server refused the very size currently attempted; a refusal
    /// naming a different size advances nothing. Returns whether a rung remains.
    /// </summary>
    public bool Advance(long refusedSize)
    {
        using var scope = _gate.EnterScope();
        // A late refusal for a size already left behind (90_000_000 after moving to 25_000_000) is
        // ignored, so one refusal never skips two rungs.
        if (_index < _sizes.Count && _sizes[_index] == refusedSize)
        {
            _index++;
        }

        // _index never passes Count, so after exhaustion every call keeps returning false.
        return _index < _sizes.Count;
    }

    /// <summary>Size ladder for the download test, largest first.</summary>
    public static IReadOnlyList<long> DownloadSizes { get; } = [90_000_000, 25_000_000, 10_000_000];

    /// <summary>Size ladder for the upload test, largest first.</summary>
    public static IReadOnlyList<long> UploadSizes { get; } = [25_000_000, 10_000_000, 1_000_000];
}

/// <summary>
/// The no-op implementation used when the speed test is turned off: returns no result without running a test.
/// </summary>
public sealed class NullSpeedTestClient : ISpeedTestClient
{
    public static NullSpeedTestClient Instance { get; } = new();

    private NullSpeedTestClient()
    {
    }

    /// <summary>
    /// Completes at once. It never reports progress and ignores cancellation.
    /// </summary>
    public Task<SpeedTestResult?> RunAsync(IProgress<SpeedTestProgress>? progress, CancellationToken cancellationToken) =>
        Task.FromResult<SpeedTestResult?>(null);
}
