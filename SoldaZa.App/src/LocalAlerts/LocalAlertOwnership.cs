/*
 * Holds a named mutex built from the current user's SID, so that only one process for that account
 * can own local alerts at a time. The Global prefix places the name where other sessions can find
 * it. ForCurrentUser sets the name to null when the identity or SID cannot be read, and TryAcquire
 * then always returns false. TryAcquire never blocks and can be called again; Dispose gives up
 * ownership and closes the handle.
 */
using System.IO;
using System.Security.Principal;
using SoldaZa.Presentation.LocalAlerts;

namespace SoldaZa.App.LocalAlerts;

internal sealed class LocalAlertOwnership : ILocalAlertOwnership
{
    private string? _name;
    private Mutex? _mutex;
    private bool _owned;

    public LocalAlertOwnership(string? name) => _name = name;

    internal static LocalAlertOwnership ForCurrentUser()
    {
        try
        {
            using var identity = WindowsIdentity.GetCurrent();
            var sid = identity.User?.Value;
            return new LocalAlertOwnership(
                sid is null ? null : $@"Global\SoldaZa.LocalAlerts.v1.{sid}");
        }
        catch (Exception ex) when (
            ex is System.Security.SecurityException or UnauthorizedAccessException or InvalidOperationException)
        {
            return new LocalAlertOwnership(null);
        }
    }

    public bool TryAcquire()
    {
        if (_owned)
        {
            return true;
        }

        if (_name is null)
        {
            return false;
        }

        try
        {
            // Created once and reused, so a later retry does not open a second handle.
            _mutex ??= new Mutex(false, _name);
            try
            {
                // A zero timeout tests for ownership without waiting.
                _owned = _mutex.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex means the previous owner exited without releasing it, but the
                // wait still hands ownership to this thread.
                _owned = true;
            }
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException or WaitHandleCannotBeOpenedException)
        {
            _owned = false;
        }

        return _owned;
    }

    public void Dispose()
    {
        if (_owned)
        {
            _owned = false;
            try
            {
                // ReleaseMutex throws ApplicationException when the calling thread does not own
                // the mutex. The exception is ignored so that the handle is still disposed.
                _mutex?.ReleaseMutex();
            }
            catch (ApplicationException)
            {
            }
        }

        _mutex?.Dispose();
        _mutex = null;
    }
}
