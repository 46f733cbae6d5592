namespace SoldaZa.Presentation.Memory;

/// <summary>The two browsers the setup guide and Browser Memory Cleaner target.</summary>
public enum BrowserKind
{
    /// <summary>
    /// Chrome is 0 and is the default browser value.
    /// </summary>
    Chrome,
    Edge
}

public interface IBrowserSetupService
{
    /// <summary>
    /// Check before PrepareAsync or OpenStoreAsync.
    /// </summary>
    bool IsConnected { get; }

    Task<BrowserSetupPreparation> PrepareAsync(CancellationToken token);

    Task OpenStoreAsync(BrowserKind browser, CancellationToken token);
}
