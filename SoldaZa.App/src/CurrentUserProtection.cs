/*
 * Protect and Unprotect both copy the managed bytes into unmanaged memory, pass them to crypt32 as
 * a DATA_BLOB, copy the returned blob into a new array and free it with LocalFree. A failed call
 * throws Win32Exception with the last error code, which the session store's loader treats as no
 * session.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SoldaZa.App;

/// <summary>
/// Encrypts bytes for the signed-in Windows user with DPAPI (CryptProtectData without the
/// machine flag), so another account on the same machine cannot read what this user's stores
/// keep on disk.
/// </summary>
internal static class CurrentUserProtection
{
    /// <summary>
    /// CRYPTPROTECT_UI_FORBIDDEN: the call fails rather than showing any prompt.
    /// </summary>
    private const int CryptProtectUiForbidden = 0x1;

    public static byte[] Protect(byte[] data) => Transform(data, protect: true);

    public static byte[] Unprotect(byte[] data) => Transform(data, protect: false);

    private static byte[] Transform(byte[] data, bool protect)
    {
        // At least one byte, so an empty array still gets a valid allocation while Length stays 0.
        var input = Marshal.AllocHGlobal(Math.Max(1, data.Length));
        try
        {
            Marshal.Copy(data, 0, input, data.Length);
            var source = new DataBlob { Length = data.Length, Data = input };
            var result = default(DataBlob);
            // No description, entropy or prompt in either direction, so unprotecting depends only
            // on being the same Windows user.
            var ok = protect
                ? CryptProtectData(ref source, null, 0, 0, 0, CryptProtectUiForbidden, ref result)
                : CryptUnprotectData(ref source, 0, 0, 0, 0, CryptProtectUiForbidden, ref result);
            if (!ok)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                var output = new byte[result.Length];
                Marshal.Copy(result.Data, output, 0, result.Length);
                return output;
            }
            finally
            {
                // The output buffer is allocated by the API and must be released with LocalFree.
                LocalFree(result.Data);
            }
        }
        finally
        {
            // The plain bytes do not outlive the call in unmanaged memory.
            Marshal.Copy(new byte[data.Length], 0, input, data.Length);
            // Freed only after the zeroing above has overwritten the copied plain bytes.
            Marshal.FreeHGlobal(input);
        }
    }

    /// <summary>
    /// Same layout as DATA_BLOB: a 32-bit length, then a pointer to the bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct DataBlob
    {
        public int Length;
        public nint Data;
    }

    /// <summary>
    /// SetLastError lets Marshal.GetLastWin32Error read this call's failure code.
    /// </summary>
    [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool CryptProtectData(ref DataBlob dataIn, string? description, nint optionalEntropy,
        nint reserved, nint promptStruct, int flags, ref DataBlob dataOut);

    [DllImport("crypt32.dll", SetLastError = true)]
    private static extern bool CryptUnprotectData(ref DataBlob dataIn, nint description, nint optionalEntropy,
        nint reserved, nint promptStruct, int flags, ref DataBlob dataOut);

    [DllImport("kernel32.dll")]
    private static extern nint LocalFree(nint memory);
}
