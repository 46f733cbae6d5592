namespace SoldaZa.App;

/// <summary>
/// Network change events come in bursts from thread-pool threads (an adapter going up raises
/// availability and several address changes). The filter turns a burst into one wake, sent once
/// the network has been quiet for the settle period.
/// </summary>
public sealed class NetworkWakeFilter : IDisposable
{
    public static readonly TimeSpan DefaultSettle = TimeSpan.FromSeconds(2);

    private readonly Action _wake;
    private readonly TimeSpan _settle;
    private readonly ITimer _timer;
    private readonly object _gate = new();
    private bool _disposed;

    /// <summary>
    /// A null settle period takes <see cref="DefaultSettle"/>.
    /// </summary>
    public NetworkWakeFilter(Action wake, TimeProvider time, TimeSpan? settle)
    {
        _wake = wake;
        _settle = settle ?? DefaultSettle;
        _timer = time.CreateTimer(_ => Fire(), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Each signal restarts the settle period.
    /// </summary>
    public void Signal()
    {
        lock (_gate)
        {
            if (!_disposed)
                _timer.Change(_settle, Timeout.InfiniteTimeSpan);
        }
    }

    private void Fire()
    {
        lock (_gate)
        {
            if (_disposed)
                return;
        }
        _wake();
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed)
                return;
            _disposed = true;
            _timer.Dispose();
        }
    }
}
