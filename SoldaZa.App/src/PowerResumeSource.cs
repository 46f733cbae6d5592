/*
 * Calls the supplied action whenever the power subsystem reports an automatic resume, through a
 * native callback registration that needs no window. The constructor holds a GCHandle to the
 * instance as the callback context and keeps the delegate alive while it is registered. Dispose
 * unregisters it and frees the handle, and a second call returns early.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SoldaZa.App;

/// <summary>
/// Calls back on PBT_APMRESUMEAUTOMATIC, which Windows sends on every resume, also one with no
/// user present (SystemEvents.PowerModeChanged only reports the resume a user sees). Registered
/// through PowerRegisterSuspendResumeNotification with a callback, so no window is needed. The
/// callback runs on a system thread.
/// </summary>
public sealed class PowerResumeSource : IDisposable
{
    private const uint DeviceNotifyCallback = 2;
    private const uint PbtApmResumeAutomatic = 0x12;

    private readonly Action _resumed;
    private readonly DeviceNotifyCallbackRoutine _routine;
    private readonly GCHandle _self;
    private nint _registration;

    public PowerResumeSource(Action resumed)
    {
        _resumed = resumed;
        // Held in a field so the delegate is not collected while native code still holds its
        // function pointer.
        _routine = OnPowerEvent;
        _self = GCHandle.Alloc(this);
        var parameters = new DeviceNotifySubscribeParameters
        {
            Callback = Marshal.GetFunctionPointerForDelegate(_routine),
            Context = GCHandle.ToIntPtr(_self)
        };
        var error = PowerRegisterSuspendResumeNotification(DeviceNotifyCallback, ref parameters, out _registration);
        if (error != 0)
        {
            // The constructor throws, so the caller never gets an object to dispose; the handle
            // has to be freed here.
            _self.Free();
            throw new Win32Exception((int)error);
        }
    }

    private uint OnPowerEvent(nint context, uint type, nint setting)
    {
        if (type == PbtApmResumeAutomatic)
            _resumed();
        // Zero reports success; every other event type is ignored.
        return 0;
    }

    public void Dispose()
    {
        if (_registration == 0)
            return;
        var error = PowerUnregisterSuspendResumeNotification(_registration);
        // Cleared before the error check, so a repeated Dispose returns early even when
        // unregistering failed.
        _registration = 0;
        _self.Free();
        if (error != 0)
            throw new Win32Exception((int)error);
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate uint DeviceNotifyCallbackRoutine(nint context, uint type, nint setting);

    [StructLayout(LayoutKind.Sequential)]
    private struct DeviceNotifySubscribeParameters
    {
        public nint Callback;
        public nint Context;
    }

    [DllImport("powrprof.dll")]
    private static extern uint PowerRegisterSuspendResumeNotification(uint flags, ref DeviceNotifySubscribeParameters recipient, out nint registrationHandle);

    [DllImport("powrprof.dll")]
    private static extern uint PowerUnregisterSuspendResumeNotification(nint registrationHandle);
}
