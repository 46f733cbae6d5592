/*
 * A single shared no-op clipboard: it reports itself unavailable, refuses every write and reads
 * back null.
 */
namespace SoldaZa.Presentation;

public sealed class NullClipboardService : IClipboardService
{
    public static NullClipboardService Instance { get; } = new();

    private NullClipboardService()
    {
    }

    public bool IsAvailable => false;

    public bool TrySetText(string text) => false;

    public string? TryGetText() => null;
}
