using System.IO;
using System.Security;
using Microsoft.Win32;
using SoldaZa.Presentation;

namespace SoldaZa.App;

/// <summary>
/// The per-app graphics preference of Windows' graphics settings: a string value under the user's
/// DirectX\UserGpuPreferences key, named by the image path, holding "GpuPreference=N;" among
/// other "name=value;" settings, which are kept as they are.
/// </summary>
public sealed class RegistryGpuPreferenceStore : IGpuPreferenceStore
{
    internal const string KeyPath = @"Software\Microsoft\DirectX\UserGpuPreferences";
    private const string Setting = "GpuPreference";

    /// <summary>
    /// Below build 17134 Write reports Unavailable. Read does not check this.
    /// </summary>
    public bool IsAvailable => OperatingSystem.IsWindowsVersionAtLeast(10, 0, 17134);

    public GpuPreferenceMode? Read(string imagePath)
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(KeyPath, false);
            // A missing key, a missing value or a non-string value means no preference.
            if (key?.GetValue(imagePath) is not string data)
                return null;
            foreach (var part in data.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                // The split is at the first '=' only, so a value may itself contain '='.
                var pair = part.Split('=', 2);
                // The first entry that parses to a defined mode wins. Numbers outside the enum are
                // skipped.
                if (pair.Length == 2 && pair[0] == Setting && int.TryParse(pair[1], out var value)
                    && Enum.IsDefined((GpuPreferenceMode)value))
                    return (GpuPreferenceMode)value;
            }
            return null;
        }
        catch (Exception error) when (error is SecurityException or UnauthorizedAccessException or IOException)
        {
            return null;
        }
    }

    public ShellActionResult Write(string imagePath, GpuPreferenceMode mode)
    {
        if (!IsAvailable)
            return new ShellActionResult(ShellActionStatus.Unavailable);
        // Value names are full image paths, so an empty or relative path is refused before
        // touching the registry.
        if (string.IsNullOrWhiteSpace(imagePath) || !Path.IsPathFullyQualified(imagePath))
            return new ShellActionResult(ShellActionStatus.NotFound, imagePath);
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(KeyPath, true);
            // Every existing GpuPreference entry is removed and the others keep their order. The
            // new setting is appended, so "A=1;GpuPreference=1;" with mode 2 becomes
            // "A=1;GpuPreference=2;".
            var kept = (key.GetValue(imagePath) as string ?? string.Empty)
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Where(part => !part.StartsWith(Setting + "=", StringComparison.Ordinal));
            var data = string.Concat(kept.Select(part => part + ";")) + $"{Setting}={(int)mode};";
            key.SetValue(imagePath, data, RegistryValueKind.String);
            return ShellActionResult.Ok();
        }
        catch (Exception error) when (error is SecurityException or UnauthorizedAccessException)
        {
            return ShellActionResult.PermissionDenied(error.Message);
        }
        catch (IOException error)
        {
            return ShellActionResult.Failed(error.Message);
        }
    }
}
