/*
 * Defines the browser memory-optimizer contract and a fallback implementation that reports no
 * connection and performs no work.
 */
namespace SoldaZa.Presentation.Memory;

public interface IBrowserMemoryOptimizer
{
    bool IsConnected { get; }
    Task<BrowserMemoryResult> DiscardAsync(int limit, CancellationToken token);
    Task StopAsync(CancellationToken token);
    Task<string> ConfigureAsync(CancellationToken token);
    /// <summary>
    /// Default interface body, so implementers that don't override it ignore enable changes; the
    /// fallback below relies on this.
    /// </summary>
    void SetEnabled(bool enabled) { }
}

public sealed class UnavailableBrowserMemoryOptimizer : IBrowserMemoryOptimizer
{
    public bool IsConnected => false;

    public Task<BrowserMemoryResult> DiscardAsync(int limit, CancellationToken token) =>
        Task.FromResult(new BrowserMemoryResult("BROWSER_NOT_CONNECTED"));

    public Task StopAsync(CancellationToken token) => Task.CompletedTask;

    public Task<string> ConfigureAsync(CancellationToken token) =>
        Task.FromResult("BROWSER_NOT_INSTALLED");
}
