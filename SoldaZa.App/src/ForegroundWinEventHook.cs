using System.Runtime.InteropServices;

namespace SoldaZa.App;

/// <summary>
/// Calls back whenever the foreground window changes, through an out-of-context WinEvent hook on
/// EVENT_SYSTEM_FOREGROUND. The hook runs on the thread that set it, which must pump messages
/// (the UI thread); disposing removes it.
/// </summary>
internal sealed class ForegroundWinEventHook : IDisposable
{
    private const uint EventSystemForeground = 0x0003;
    private const uint WinEventOutOfContext = 0x0000;
    private const uint WinEventSkipOwnProcess = 0x0002;

    /// <summary>Kept in a field so the delegate outlives the native hook that calls it.</summary>
    private readonly WinEventProc _callback;
    private nint _hook;

    private ForegroundWinEventHook(Action changed)
    {
        _callback = (_, _, _, _, _, _, _) => changed();
    }

    public static bool TryStart(Action changed, out ForegroundWinEventHook? hook)
    {
        var created = new ForegroundWinEventHook(changed);
        created._hook = SetWinEventHook(EventSystemForeground, EventSystemForeground, 0, created._callback, 0, 0,
            WinEventOutOfContext | WinEventSkipOwnProcess);
        hook = created._hook == 0 ? null : created;
        return hook is not null;
    }

    public void Dispose()
    {
        if (_hook == 0) return;
        UnhookWinEvent(_hook);
        _hook = 0;
    }

    private delegate void WinEventProc(nint hook, uint eventType, nint window, int objectId, int childId, uint thread, uint time);

    [DllImport("user32.dll")]
    private static extern nint SetWinEventHook(uint eventMin, uint eventMax, nint module, WinEventProc callback,
        uint process, uint thread, uint flags);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool UnhookWinEvent(nint hook);
}
