/*
 * Runs as SYSTEM to start a progress viewer in a signed-in user's session and to grant that user
 * the access the viewer needs. Open turns an UpdateUiSession into that user's token, checked
 * against the recorded SID and session id. AllowRuntimeRead gives the SID read and execute on the
 * base directory tree, and AllowProcessObservation adds the SID to this process's DACL. Launch
 * starts Bootstrapper.exe with the token and returns a Process checked against the new process's
 * creation time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace SoldaZa.Installer;

internal static class ProgressUserSession
{
    /// <summary>
    /// Returns null only when the session query fails with error 1008; any other failure throws. On
    /// success the caller owns the returned handle and must dispose it.
    /// </summary>
    public static SafeAccessTokenHandle? Open(UpdateUiSession session)
    {
        using var currentIdentity = WindowsIdentity.GetCurrent();
        // Only a SYSTEM identity may query another session's user token, so anything else is
        // refused before any native call.
        if (!currentIdentity.IsSystem) throw new UnauthorizedAccessException("Progress launch requires SYSTEM");
        if (!WTSQueryUserToken(session.SessionId, out var raw))
        {
            var error = Marshal.GetLastWin32Error();
            // The out handle may be set even when the call fails, so it is released before the
            // error is examined.
            raw?.Dispose();
            if (error == 1008) return null;
            throw new Win32Exception(error);
        }
        try
        {
            // When class 20 reads nonzero, the linked token is read through class 19 and replaces
            // the original for the rest of the method.
            if (ReadTokenInt(raw, 20) != 0)
            {
                if (!GetLinkedToken(raw, 19, out var linked, IntPtr.Size, out _)) throw new Win32Exception();
                // The original handle is closed once the linked one is held; if a later check
                // throws, the catch closes the linked one.
                raw.Dispose();
                raw = new SafeAccessTokenHandle(linked);
            }
            using var identity = new WindowsIdentity(raw.DangerousGetHandle());
            // The checks are re-read from the token now held: it must report zero for class 20,
            // not be SYSTEM, carry the session's SID and report the same session id through class
            // 12.
            if (ReadTokenInt(raw, 20) != 0 || identity.IsSystem
                || identity.User?.Value != session.Sid
                || ReadTokenInt(raw, 12) != session.SessionId)
                throw new UnauthorizedAccessException("Original normal-user session changed");
            return raw;
        }
        catch
        {
            raw.Dispose();
            throw;
        }
    }
    /// <summary>
    /// Reads a four-byte token information class; a failed call becomes a Win32Exception built from
    /// the last error.
    /// </summary>
    private static int ReadTokenInt(SafeAccessTokenHandle token, int information)
    {
        if (!GetTokenInformation(token, information, out var value, 4, out _)) throw new Win32Exception();
        return value;
    }
    public static void AllowRuntimeRead(string sid)
    {
        // Every ancestor up to the drive root is checked, so no reparse point on the path can
        // redirect the grants.
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        for (var parent = root; parent is not null; parent = parent.Parent)
            if ((parent.Attributes & FileAttributes.ReparsePoint) != 0) throw new UnauthorizedAccessException("Reparse runtime path");
        var entries = new List<FileSystemInfo>();
        var queue = new Queue<DirectoryInfo>();
        queue.Enqueue(root);
        while (queue.TryDequeue(out var directory))
        {
            entries.Add(directory);
            foreach (var entry in directory.EnumerateFileSystemInfos())
            {
                if ((entry.Attributes & FileAttributes.ReparsePoint) != 0) throw new UnauthorizedAccessException("Reparse runtime entry");
                if (entry is DirectoryInfo child) queue.Enqueue(child);
                else entries.Add(entry);
                // The cap counts listed entries plus directories still queued, so a root directory
                // holding 1,030 files stops partway through its own listing.
                if (entries.Count + queue.Count > 1024) throw new InvalidDataException("Runtime entry limit exceeded");
            }
        }
        // Every ACL is validated before any rule is written, so one failing entry aborts with
        // nothing changed.
        foreach (var entry in entries) HelperDiagnostic.ValidateAcl(Acl(entry), false);
        var identity = new SecurityIdentifier(sid);
        foreach (var entry in entries)
        {
            if (entry is DirectoryInfo dir)
            {
                var security = dir.GetAccessControl();
                // The directory rule also inherits to children; files still get their own explicit
                // rule in the loop.
                security.AddAccessRule(new FileSystemAccessRule(identity, FileSystemRights.ReadAndExecute,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                dir.SetAccessControl(security);
            }
            else
            {
                var file = (FileInfo)entry;
                var security = file.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(identity, FileSystemRights.ReadAndExecute, AccessControlType.Allow));
                file.SetAccessControl(security);
            }
        }
    }
    private static FileSystemSecurity Acl(FileSystemInfo entry) =>
        entry is DirectoryInfo dir ? dir.GetAccessControl() : ((FileInfo)entry).GetAccessControl();
    /// <summary>
    /// Does a read-modify-write of this process's security descriptor, appending one allow entry
    /// for the SID.
    /// </summary>
    public static void AllowProcessObservation(string sid)
    {
        const uint rights = 0x00020000 | 0x00040000;
        using var process = OpenProcess(rights, false, (uint)Environment.ProcessId);
        if (process.IsInvalid) throw new Win32Exception();
        // This call passes no buffer only to learn the required size; its result is ignored, and a
        // size of zero or over 65536 bytes is rejected.
        GetKernelObjectSecurity(process, 4, null, 0, out var needed);
        if (needed == 0 || needed > 65536)
            throw new Win32Exception();
        var buffer = new byte[(int)needed];
        if (!GetKernelObjectSecurity(process, 4, buffer, needed, out _))
            throw new Win32Exception();
        var descriptor = new RawSecurityDescriptor(buffer, 0);
        if (descriptor.DiscretionaryAcl is not { } dacl)
            throw new UnauthorizedAccessException("Missing process DACL");
        // The entry is inserted at index Count, after every existing entry.
        dacl.InsertAce(dacl.Count, new CommonAce(AceFlags.None, AceQualifier.AccessAllowed,
            0x0010_0000 | 0x00001000, new SecurityIdentifier(sid), false, null));
        // Adding an entry grows the descriptor, so the new form is written into a buffer of the
        // new binary length.
        buffer = new byte[descriptor.BinaryLength];
        descriptor.GetBinaryForm(buffer, 0);
        if (!SetKernelObjectSecurity(process, 4, buffer)) throw new Win32Exception();
    }
    /// <summary>
    /// Starts the helper as the token's user on the interactive desktop. The token is not disposed
    /// here.
    /// </summary>
    public static Process Launch(SafeAccessTokenHandle token, string pipeName)
    {
        var helper = Path.Combine(AppContext.BaseDirectory, "Bootstrapper.exe");
        using var current = Process.GetCurrentProcess();
        // The viewer gets the pipe name, this process's id and its UTC start time in file-time
        // ticks, which together single out this process even if its id is reused. A StringBuilder
        // is passed because CreateProcessAsUser may write into the command buffer.
        var command = new StringBuilder($"\"{helper}\" --progress-view {pipeName} {current.Id} {current.StartTime.ToUniversalTime().ToFileTimeUtc()}");
        // The environment comes from the token's user rather than from SYSTEM, and the outer
        // finally frees it on every path.
        if (!CreateEnvironmentBlock(out var environment, token, false)) throw new Win32Exception();
        try
        {
            var startup = new StartupInfo { Size = Marshal.SizeOf<StartupInfo>(), Desktop = @"winsta0\default" };
            if (!CreateProcessAsUser(token, helper, command, IntPtr.Zero, IntPtr.Zero, false,
                0x00000400, environment, AppContext.BaseDirectory, ref startup, out var process)) throw new Win32Exception();
            try
            {
                if (!GetProcessTimes(process.Process, out var creation, out _, out _, out _)) throw new Win32Exception();
                // The new id is looked up again and its start time compared with the creation time
                // read through the handle still held. Equal tick counts mean the Process object is
                // the launched process; any difference means the id now names another process.
                var observed = Process.GetProcessById(process.ProcessId);
                if (observed.StartTime.ToUniversalTime().ToFileTimeUtc() != creation)
                {
                    observed.Dispose();
                    throw new InvalidOperationException("Observer process identity changed");
                }
                return observed;
            }
            finally
            {
                // Both raw handles from the launch are closed on every path; the returned Process
                // opened its own.
                CloseHandle(process.Thread);
                CloseHandle(process.Process);
            }
        }
        finally { DestroyEnvironmentBlock(environment); }
    }
    [DllImport("wtsapi32", SetLastError = true)]
    private static extern bool WTSQueryUserToken(uint session, out SafeAccessTokenHandle token);
    [DllImport("advapi32", SetLastError = true)]
    private static extern bool GetTokenInformation(SafeAccessTokenHandle token, int type, out int value, int size, out int returned);
    /// <summary>
    /// Same native function, bound with a pointer-sized output so class 19 can return a handle.
    /// </summary>
    [DllImport("advapi32", EntryPoint = "GetTokenInformation", SetLastError = true)]
    private static extern bool GetLinkedToken(SafeAccessTokenHandle token, int type, out IntPtr value, int size, out int returned);
    [DllImport("userenv", SetLastError = true)]
    private static extern bool CreateEnvironmentBlock(out IntPtr environment, SafeAccessTokenHandle token, bool inherit);
    [DllImport("userenv")]
    private static extern bool DestroyEnvironmentBlock(IntPtr environment);
    [DllImport("advapi32", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool CreateProcessAsUser(SafeAccessTokenHandle token, string? application, StringBuilder command,
        IntPtr processAttributes, IntPtr threadAttributes, bool inherit, uint flags, IntPtr environment,
        string directory, ref StartupInfo startup, out ProcessInfo process);
    [DllImport("kernel32", SetLastError = true)]
    private static extern bool GetProcessTimes(IntPtr process, out long creation, out long exit, out long kernel, out long user);
    [DllImport("kernel32")]
    private static extern bool CloseHandle(IntPtr handle);
    [DllImport("kernel32", SetLastError = true)]
    private static extern SafeProcessHandle OpenProcess(uint access, bool inherit, uint pid);
    [DllImport("advapi32", SetLastError = true)]
    private static extern bool GetKernelObjectSecurity(SafeProcessHandle handle, uint information, byte[]? descriptor, uint size, out uint needed);
    [DllImport("advapi32", SetLastError = true)]
    private static extern bool SetKernelObjectSecurity(SafeProcessHandle handle, uint information, byte[] descriptor);
    /// <summary>
    /// The fields follow the native STARTUPINFOW order, and Size must hold the marshalled size
    /// before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct StartupInfo
    {
        public int Size; public string? Reserved, Desktop, Title;
        public int X, Y, Width, Height, XChars, YChars, Fill, Flags;
        public short Show, ReservedSize;
        public IntPtr ReservedBytes, Input, Output, Error;
    }
    /// <summary>
    /// Receives the new process and thread handles and ids; Launch closes both handles.
    /// </summary>
    private struct ProcessInfo { public IntPtr Process, Thread; public int ProcessId, ThreadId; }
}
