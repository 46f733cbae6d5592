/*
 * Prepares browser integration on Windows. It reads a small JSON manifest beside the product,
 * checks it, registers through the injected callback, turns on the bridge and keeps a Chrome Web
 * Store page address. PrepareAsync lets callers share one run under the lock. OpenStoreAsync
 * depends on a successful run, because it reads the store address that Prepare sets. Opening finds
 * the Chrome or Edge executable through registry App Paths entries and starts it with that
 * address.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using SoldaZa.Presentation.Memory;
using Microsoft.Win32;

namespace SoldaZa.App;

internal sealed class WindowsBrowserSetupService : IBrowserSetupService
{
    private readonly BrowserMemoryBridge _bridge;
    private readonly string _productRoot;
    private readonly Func<string, string> _register;
    private readonly Action<BrowserKind, Uri> _open;
    private readonly object _gate = new();
    private Task<BrowserSetupPreparation>? _preparation;
    private Uri? _storeUri;
    public bool IsConnected => _bridge.IsConnected;

    /// <summary>
    /// Supplies the real registration and launch routines. The other constructor lets callers
    /// substitute them.
    /// </summary>
    internal WindowsBrowserSetupService(BrowserMemoryBridge bridge) : this(bridge, AppContext.BaseDirectory, BrowserMemoryRegistration.Install, OpenBrowser) { }

    internal WindowsBrowserSetupService(BrowserMemoryBridge bridge, string productRoot, Func<string, string> register, Action<BrowserKind, Uri> open)
    {
        _bridge = bridge;
        _productRoot = productRoot;
        _register = register;
        _open = open;
    }

    public Task<BrowserSetupPreparation> PrepareAsync(CancellationToken token)
    {
        lock (_gate)
        {
            // A completed task, even a faulted one, is replaced, so a later call retries. Clearing
            // _storeUri first stops OpenStoreAsync from using an address from an earlier run while
            // the new run is pending.
            if (_preparation == null || _preparation.IsCompleted)
            {
                _storeUri = null;
                _preparation = Task.Run(Prepare);
            }
            // WaitAsync lets this caller stop waiting on its own token without cancelling the
            // shared work, which no single caller's token can stop.
            return _preparation.WaitAsync(token);
        }
    }

    private BrowserSetupPreparation Prepare()
    {
        try
        {
            var manifest = Path.Combine(_productRoot, "browser-distribution.json");
            if (!File.Exists(manifest)) return new(false, null);
            byte[] content;
            int read;
            using (var stream = File.OpenRead(manifest))
            {
                // The buffer holds one byte more than the 4096-byte limit. Filling all 4097 bytes
                // shows the file is too large without reading the rest of it.
                content = new byte[4097];
                read = stream.ReadAtLeast(content, content.Length, false);
                if (read > 4096) return new(false, "BROWSER_MANIFEST_INVALID");
            }
            // Malformed JSON, a missing property or a value of the wrong kind throws. The catch
            // below turns that into BROWSER_REGISTRATION_FAILED.
            using var document = JsonDocument.Parse(content.AsMemory(0, read), new() { MaxDepth = 4 });
            var root = document.RootElement;
            if (root.GetProperty("schemaVersion").GetInt32() != 1) return new(false, "BROWSER_MANIFEST_INVALID");
            if (!root.GetProperty("externalInstallEnabled").GetBoolean()) return new(false, null);
            var id = root.GetProperty("chromeWebStoreId").GetString();
            // The id must be exactly 32 letters from a to p. \z rejects a trailing newline, which
            // $ would accept.
            if (id == null || !Regex.IsMatch(id, "^[a-p]{32}\\z")) return new(false, "BROWSER_MANIFEST_INVALID");
            var result = _register(_productRoot);
            // Any other registration result is passed back as the message. The store address stays
            // unset and the bridge is not enabled.
            if (result != "BROWSER_REGISTERED" && result != "BROWSER_PARTIALLY_REGISTERED") return new(true, result);
            _storeUri = new("https://chromewebstore.google.com/detail/" + id);
            _bridge.SetEnabled(true);
            // A full registration returns no message. A partial one passes its code on.
            return new(true, result == "BROWSER_PARTIALLY_REGISTERED" ? result : null);
        }
        catch (Exception e) when (e is not OutOfMemoryException) { return new(false, "BROWSER_REGISTRATION_FAILED"); }
    }

    public Task OpenStoreAsync(BrowserKind browser, CancellationToken token)
    {
        // Throws until a preparation has reached the point of setting the store address.
        var uri = _storeUri ?? throw new InvalidOperationException("Browser setup is not prepared.");
        return Task.Run(() => _open(browser, uri), token);
    }

    private static void OpenBrowser(BrowserKind browser, Uri uri)
    {
        var executable = browser switch { BrowserKind.Chrome => "chrome.exe", BrowserKind.Edge => "msedge.exe", _ => throw new ArgumentOutOfRangeException(nameof(browser)) };
        // Current-user keys are tried before local-machine keys, and the 64-bit view before the
        // 32-bit one. The first usable entry is launched.
        foreach (var hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
        foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
        {
            string? path;
            try
            {
                using var hiveKey = RegistryKey.OpenBaseKey(hive, view);
                using var appPath = hiveKey.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\" + executable);
                path = (appPath?.GetValue("") as string)?.Trim('"');
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Security.SecurityException) { continue; }
            // An entry counts only if it is an absolute path to an existing file whose name equals
            // the expected executable, ignoring case.
            if (path == null || !Path.IsPathFullyQualified(path) || !File.Exists(path) || !Path.GetFileName(path).Equals(executable, StringComparison.OrdinalIgnoreCase)) continue;
            var start = new ProcessStartInfo(path) { UseShellExecute = true };
            start.ArgumentList.Add(uri.AbsoluteUri);
            using var process = Process.Start(start) ?? throw new IOException("Browser did not start.");
            return;
        }
        // Reached only when none of the four hive and view pairs gave a usable path.
        throw new FileNotFoundException("Supported browser is unavailable.");
    }
}
