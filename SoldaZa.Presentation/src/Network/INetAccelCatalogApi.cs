/*
 * Seam that downloads the NetAccel entitlement catalog, given an access token and an entity tag,
 * with cancellation.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SoldaZa.Presentation.Network;

/// <summary>Fetches NetAccel's relationship-only entitlement catalog.</summary>
public interface INetAccelCatalogApi : IDisposable
{
    Task<NetAccelCatalogDownload> DownloadAsync(string accessToken, string etag, CancellationToken token);
}
