/*
 * Wraps the WPF clipboard so that copy and paste failures return false or null instead of
 * throwing.
 */
using System.Runtime.InteropServices;
using System.Windows;
using SoldaZa.Presentation;

namespace SoldaZa.App;

public sealed class WindowsClipboardService : IClipboardService
{
    public bool IsAvailable => true;

    public bool TrySetText(string text)
    {
        // Empty text is refused and never placed on the clipboard.
        if (text.Length == 0) return false;
        // Passing true keeps the text available after the application exits.
        try { Clipboard.SetDataObject(text, true); return true; }
        catch (ExternalException) { return false; }
        catch (OutOfMemoryException) { return false; }
    }

    public string? TryGetText()
    {
        try { return Clipboard.ContainsText() ? Clipboard.GetText() : null; }
        catch (ExternalException) { return null; }
        catch (OutOfMemoryException) { return null; }
    }
}
