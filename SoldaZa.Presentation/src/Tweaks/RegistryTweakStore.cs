using System.Runtime.Versioning;
using System.Security;
using Microsoft.Win32;

namespace SoldaZa.Presentation.Tweaks;

/// <summary>
/// The current user's hive (HKEY_CURRENT_USER) as the per-user tweaks read and write it. Only
/// REG_DWORD and REG_SZ values are understood; any other kind reads as a type mismatch.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class RegistryTweakStore : ITweakStore
{
    const uint ErrorAccessDenied = 5;

    public bool IsAvailable => OperatingSystem.IsWindows();

    public TweakValueReading Read(string subkey, string name)
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(subkey, writable: false);
            if (key is null)
            {
                return TweakValueReading.KeyMissing;
            }

            var value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            if (value is null)
            {
                return TweakValueReading.Absent;
            }

            return key.GetValueKind(name) switch
            {
                RegistryValueKind.DWord => TweakValueReading.Present(TweakSetting.OfDword(unchecked((uint)(int)value))),
                RegistryValueKind.String => TweakValueReading.Present(TweakSetting.OfText((string)value)),
                _ => TweakValueReading.TypeMismatch,
            };
        }
        catch (Exception ex) when (ex is SecurityException or UnauthorizedAccessException or IOException)
        {
            return TweakValueReading.Failed;
        }
    }

    public TweakWriteResult Write(string subkey, string name, TweakSetting value)
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(subkey, writable: true);
            if (value.Kind == TweakValueKind.Dword)
            {
                key.SetValue(name, unchecked((int)value.Dword), RegistryValueKind.DWord);
            }
            else
            {
                key.SetValue(name, value.Text, RegistryValueKind.String);
            }

            return TweakWriteResult.Written;
        }
        catch (Exception ex) when (Failure(ex) is { } failure)
        {
            return failure;
        }
    }

    /// <summary>
    /// A missing key or value is already what a delete asks for, so it counts as written.
    /// </summary>
    public TweakWriteResult Delete(string subkey, string name)
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(subkey, writable: true);
            key?.DeleteValue(name, throwOnMissingValue: false);
            return TweakWriteResult.Written;
        }
        catch (Exception ex) when (Failure(ex) is { } failure)
        {
            return failure;
        }
    }

    /// <summary>
    /// Access failures become Denied; an I/O failure carries the Win32 code from its HRESULT.
    /// </summary>
    static TweakWriteResult? Failure(Exception ex) => ex switch
    {
        SecurityException or UnauthorizedAccessException => TweakWriteResult.Denied(ErrorAccessDenied, ex.Message),
        IOException => TweakWriteResult.Failed((uint)ex.HResult & 0xFFFF, ex.Message),
        _ => null,
    };
}
