/*
 * Fetches an owner's acceleration catalog package over HTTP, keeps a validated copy per owner on
 * disk, and passes the outcome to a native step. PrepareAsync refreshes the session and asks the
 * API for the package, sending the cached file's ETag. It then reuses the cache on 304, falls back
 * through NetAccelTransientCatalog on retryable failures, or validates and stores new bytes. After
 * every await it rechecks that the session owner is unchanged and throws Stale if not. Only a
 * fully successful run records the revision and the accepted session that EnsureCurrent checks.
 */
namespace SoldaZa.Presentation.Network;

using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Accounts;
using SoldaZa.Presentation.GameTelemetry;
using Google.Protobuf;

/// <summary>
/// Package holds bytes only for a 2xx response. NotModified marks a 304, and Transient marks a 408,
/// a 429 or any 5xx; any other status throws instead of returning.
/// </summary>
public sealed record NetAccelCatalogDownload(byte[] Package, bool NotModified, bool Transient);

public sealed class NetAccelCatalogApi : INetAccelCatalogApi, IDisposable
{
    /// <summary>
    /// This is 16 MiB (16 × 1024 × 1024). It is checked against the declared Content-Length and
    /// again against the bytes actually read.
    /// </summary>
    public const int MaxBytes = 16777216;
    private readonly HttpClient _http;
    private readonly Uri _url;

    /// <summary>
    /// Redirects are not followed, so a 3xx other than 304 reaches the non-success throw in
    /// DownloadAsync.
    /// </summary>
    public NetAccelCatalogApi(Uri origin) : this(origin, new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false })
    {
    }

    internal NetAccelCatalogApi(Uri origin, HttpMessageHandler handler)
    {
        DesktopAuthProtocol.ValidateOrigin(origin.AbsoluteUri);
        // The path is absolute, so it replaces any path the origin carries.
        _url = new Uri(origin, "/api/v1/netaccel/catalog");
        // The client timeout is off because DownloadAsync bounds the whole exchange, body
        // included, with NetAccelPolicy.TotalTimeout.
        _http = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
    }

    public async Task<NetAccelCatalogDownload> DownloadAsync(string accessToken, string etag, CancellationToken token)
    {
        // Cancels on the caller's token or on the total timeout, whichever comes first.
        using var source = CancellationTokenSource.CreateLinkedTokenSource(token);
        source.CancelAfter(NetAccelPolicy.TotalTimeout);
        using var request = new HttpRequestMessage(HttpMethod.Get, _url);
        request.Headers.Authorization = new("Bearer", accessToken);
        // A null or empty ETag sends an unconditional request.
        if (!string.IsNullOrEmpty(etag)) request.Headers.TryAddWithoutValidation("If-None-Match", etag);
        // ResponseHeadersRead lets the status and length be checked before any body is buffered.
        using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, source.Token).ConfigureAwait(false);
        // Retryable statuses are tested before 304 and before the generic failure, so a 503
        // returns Transient rather than throwing.
        if (response.StatusCode is System.Net.HttpStatusCode.RequestTimeout or
            System.Net.HttpStatusCode.TooManyRequests or >= System.Net.HttpStatusCode.InternalServerError)
            return new([], false, true);
        if (response.StatusCode == System.Net.HttpStatusCode.NotModified) return new([], true, false);
        if (!response.IsSuccessStatusCode) throw new InvalidOperationException($"NetAccel package returned {(int)response.StatusCode}.");
        // A missing Content-Length compares false here, so an unsized body is limited only by the
        // read loop.
        if (response.Content.Headers.ContentLength > MaxBytes) throw new InvalidDataException("NetAccel package is too large.");
        await using var raw = await response.Content.ReadAsStreamAsync(source.Token).ConfigureAwait(false);
        using var bytes = new MemoryStream();
        var buffer = new byte[64 * 1024];
        int read;
        while ((read = await raw.ReadAsync(buffer, source.Token).ConfigureAwait(false)) > 0)
        {
            // Reads are at most 64 KiB. Example: 16,760,000 buffered bytes plus a 65,536-byte read
            // gives 16,825,536, which exceeds 16,777,216 and throws before writing.
            if (bytes.Length + read > MaxBytes) throw new InvalidDataException("NetAccel package is too large.");
            await bytes.WriteAsync(buffer.AsMemory(0, read), source.Token).ConfigureAwait(false);
        }
        return new(bytes.ToArray(), false, false);
    }

    public void Dispose() => _http.Dispose();
}

public sealed class NetAccelCatalogClient
{
    private readonly Func<GameTelemetrySession?> _session;
    private readonly Func<GameTelemetrySession, Task> _refresh;
    private readonly Func<NetAccelCatalogRequest, CancellationToken, Task<NetAccelCatalogResult>> _native;
    private readonly Func<Uri, INetAccelCatalogApi>? _apiFactory;
    /// <summary>
    /// Set only at the end of a successful PrepareAsync; EnsureCurrent compares it with the live
    /// session.
    /// </summary>
    private GameTelemetrySession? _accepted;

    public NetAccelCatalogClient(
        Func<GameTelemetrySession?> session,
        Func<GameTelemetrySession, Task> refresh,
        Func<NetAccelCatalogRequest, CancellationToken, Task<NetAccelCatalogResult>> native,
        Func<Uri, INetAccelCatalogApi>? apiFactory = null)
    {
        _session = session;
        _refresh = refresh;
        _native = native;
        _apiFactory = apiFactory;
    }

    public bool UsingCache { get; private set; }
    public uint Revision { get; private set; }

    /// <summary>
    /// Fail-closed gate for entry into the active connection step. Unlike
    /// <see cref="PrepareAsync"/>, this never refreshes and never falls back.
    /// </summary>
    public void EnsureCurrent()
    {
        // Read once so the null test and the comparison see the same value.
        var accepted = _accepted;
        if (accepted is null || !SameOwner(accepted, _session()))
            throw new NetAccelCatalogException(NetAccelCatalogFailure.Stale, true);
    }

    /// <summary>
    /// The access token is not compared, so a changed token alone does not make a session stale.
    /// </summary>
    private static bool SameOwner(GameTelemetrySession expected, GameTelemetrySession? actual) =>
        actual is not null && actual.Generation == expected.Generation && actual.AccountId == expected.AccountId &&
        actual.DeviceId == expected.DeviceId && actual.DesktopSessionId == expected.DesktopSessionId &&
        actual.Origin == expected.Origin;

    public async Task<ulong> PrepareAsync(CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var s = _session();
        if (s is null) throw new NetAccelCatalogException(NetAccelCatalogFailure.Account, false);
        // Reset before any await, so a run that throws leaves UsingCache false instead of the
        // previous run's value.
        UsingCache = false;
        await _refresh(s).ConfigureAwait(true);
        token.ThrowIfCancellationRequested();
        // The refresh can replace the session, so the owner is rechecked before the token is used.
        if (!SameOwner(s, _session())) throw new NetAccelCatalogException(NetAccelCatalogFailure.Stale, true);
        ulong remote;
        // The factory lets a different API be substituted; either instance is disposed when the
        // block ends.
        using (var api = _apiFactory?.Invoke(s.Origin) ?? new NetAccelCatalogApi(s.Origin))
        {
            // Match hashes the current cache file, so a 304 means the service still holds those
            // exact bytes.
            var download = await api.DownloadAsync(s.AccessToken, NetAccelCatalogCache.Match(s), token).ConfigureAwait(true);
            token.ThrowIfCancellationRequested();
            if (!SameOwner(s, _session())) throw new NetAccelCatalogException(NetAccelCatalogFailure.Stale, true);
            NetAccelPackage? package = null;
            if (download.NotModified)
            {
                NetAccelCatalogCache.Touch(s);
                package = NetAccelCatalogCache.Read(s) ?? throw new InvalidDataException("NetAccel cache disappeared.");
            }
            else
            {
                // On a transient result package stays null, and Select receives the cached
                // package, which may be null, beside it.
                if (!download.Transient) package = NetAccelCatalogCache.Validate(download.Package);
                UsingCache = download.Transient;
                var selected = UsingCache
                    ? NetAccelTransientCatalog.Select(NetAccelCatalogCache.Read(s), package)
                    : NetAccelCatalogCache.Store(s, download.Package, token);
                package = selected.Package;
            }
            // The offered flags come from whichever package was chosen: cached, fallback or
            // freshly stored.
            remote = package.OfferedFlags;
        }
        token.ThrowIfCancellationRequested();
        if (!SameOwner(s, _session())) throw new NetAccelCatalogException(NetAccelCatalogFailure.Stale, true);
        var request = new NetAccelCatalogRequest
        {
            ProtocolVersion = 1, CacheDir = NetAccelCatalogCache.DataDirectory().FullName,
            AccountUuid = s.AccountId, GatewayUrl = s.Origin.AbsoluteUri.TrimEnd('/'), AccessToken = s.AccessToken,
            KnownEtag = NetAccelCatalogCache.Match(s) ?? "", KnownRevision = Revision, RemoteOfferedFlags = remote,
            RefreshNow = !UsingCache
        };
        var result = await _native(request, token).ConfigureAwait(true);
        token.ThrowIfCancellationRequested();
        if (!SameOwner(s, _session())) throw new NetAccelCatalogException(NetAccelCatalogFailure.Stale, true);
        // Set only after the final owner check. Revision is sent back as KnownRevision on the next
        // run.
        Revision = result.CatalogRevision;
        _accepted = s;
        return remote;
    }
}

/// <summary>
/// Per-owner package cache under the local data folder. The ETag of a cached package is its quoted
/// SHA-256, the same strong validator the catalog service sends.
/// </summary>
internal static class NetAccelCatalogCache
{
    /// <summary>
    /// Creates the folder if it is missing and returns it either way, on every call.
    /// </summary>
    public static DirectoryInfo DataDirectory() => Directory.CreateDirectory(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SoldaZa", "NetAccel"));

    private static string PathFor(GameTelemetrySession session) =>
        Path.Combine(DataDirectory().FullName, session.OwnerKey + ".catalog.json");

    public static string? Match(GameTelemetrySession session)
    {
        var path = PathFor(session);
        // The result is a quoted, lowercase, 64-character hex SHA-256 of the whole file,
        // recomputed on each call.
        return File.Exists(path)
            ? "\"" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(path))).ToLowerInvariant() + "\""
            : null;
    }

    public static void Touch(GameTelemetrySession session)
    {
        var path = PathFor(session);
        if (File.Exists(path)) File.SetLastWriteTimeUtc(path, DateTime.UtcNow);
    }

    /// <summary>A missing or damaged cache file reads as no cache.</summary>
    public static NetAccelPackage? Read(GameTelemetrySession session)
    {
        var path = PathFor(session);
        if (!File.Exists(path)) return null;
        // Only NetAccelCatalogException becomes null; I/O errors still propagate.
        try { return Validate(File.ReadAllBytes(path)); }
        catch (NetAccelCatalogException) { return null; }
    }

    public static NetAccelPackage Validate(byte[] package)
    {
        NetAccelPackage? parsed;
        try { parsed = System.Text.Json.JsonSerializer.Deserialize<NetAccelPackage>(package); }
        catch (System.Text.Json.JsonException) { parsed = null; }
        // JSON errors, a literal null and any version other than CurrentVersion all become
        // Invalid.
        return parsed is { Version: NetAccelPackage.CurrentVersion }
            ? parsed
            : throw new NetAccelCatalogException(NetAccelCatalogFailure.Invalid, false);
    }

    /// <summary>Validates, then replaces the cached file whole (write aside, then move).</summary>
    public static NetAccelCatalogSelection Store(GameTelemetrySession session, byte[] package, CancellationToken token)
    {
        // Validation comes first, so rejected bytes are never written to disk.
        var validated = Validate(package);
        var path = PathFor(session);
        var temporary = path + ".tmp";
        File.WriteAllBytes(temporary, package);
        // Cancelling here leaves the existing cache file unreplaced.
        token.ThrowIfCancellationRequested();
        // The cache file is replaced only after the complete new content has been written to the
        // side file.
        File.Move(temporary, path, true);
        return new(validated);
    }
}
