using System.IO;
using System.Text.Json;
using Microsoft.Win32;

namespace SoldaZa.App;

/// <summary>
/// Registers the browser extension's native-messaging host for the current user: a host manifest
/// naming the relay program shipped beside the app and the store extension allowed to start it,
/// and the per-user registry entry of each supported browser pointing at that manifest. The relay
/// forwards the extension's messages to <see cref="BrowserMemoryBridge"/>.
/// </summary>
internal static class BrowserMemoryRegistration
{
    internal const string HostName = "com.soldaza.browser_memory";
    internal const string HostExecutable = "SoldaZa.BrowserHost.exe";

    private static readonly string[] BrowserKeys =
    [
        @"Software\Google\Chrome\NativeMessagingHosts\" + HostName,
        @"Software\Microsoft\Edge\NativeMessagingHosts\" + HostName,
    ];

    /// <summary>
    /// BROWSER_REGISTERED when every browser got the entry, BROWSER_PARTIALLY_REGISTERED when some
    /// did, BROWSER_REGISTRATION_FAILED when none did, BROWSER_NOT_INSTALLED when the relay program
    /// is not in <paramref name="productRoot"/>.
    /// </summary>
    public static string Install(string productRoot)
    {
        var host = Path.Combine(productRoot, HostExecutable);
        if (!File.Exists(host)) return "BROWSER_NOT_INSTALLED";
        string extensionId;
        using (var document = JsonDocument.Parse(File.ReadAllBytes(Path.Combine(productRoot, "browser-distribution.json"))))
            extensionId = document.RootElement.GetProperty("chromeWebStoreId").GetString()!;
        var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SoldaZa", "browser");
        Directory.CreateDirectory(directory);
        var manifest = Path.Combine(directory, HostName + ".json");
        File.WriteAllBytes(manifest, JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>
        {
            ["name"] = HostName,
            ["description"] = "SoldaZa browser memory",
            ["path"] = host,
            ["type"] = "stdio",
            ["allowed_origins"] = new[] { "chrome-extension://" + extensionId + "/" },
        }));
        var registered = 0;
        foreach (var path in BrowserKeys)
        {
            try
            {
                using var key = Registry.CurrentUser.CreateSubKey(path, writable: true);
                key.SetValue(string.Empty, manifest, RegistryValueKind.String);
                registered++;
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException or System.Security.SecurityException)
            {
            }
        }
        return registered == BrowserKeys.Length ? "BROWSER_REGISTERED"
            : registered > 0 ? "BROWSER_PARTIALLY_REGISTERED" : "BROWSER_REGISTRATION_FAILED";
    }
}
