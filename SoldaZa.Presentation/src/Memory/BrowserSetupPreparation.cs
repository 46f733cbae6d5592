namespace SoldaZa.Presentation.Memory;

/// <summary>
/// Whether browser setup can be prepared, with an error code when it cannot.
/// </summary>
public readonly record struct BrowserSetupPreparation(bool Available, string? ErrorCode = null);
