using System.Net;
using System.Text;
using SoldaZa.Campaigns;

namespace SoldaZa.Tests.Installer;

public class PromotionClientTests
{
    private sealed class Service(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        public List<(Uri Uri, string Body)> Requests { get; } = [];

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add((request.RequestUri!, await request.Content!.ReadAsStringAsync(cancellationToken)));
            return answer(request);
        }
    }

    private static HttpResponseMessage Json(string json) =>
        new(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") };

    private static readonly Uri Api = new("https://api.promotions.test/");
    private static readonly Uri Site = new("https://site.promotions.test/");

    [Fact]
    public async Task The_uninstall_offer_link_is_issued_by_the_promotion_service()
    {
        var service = new Service(_ => Json("""{"url":"https://site.promotions.test/offer/abc"}"""));
        using var client = new PromotionClient(Api, Site, service);

        var link = await client.IssueAsync("uninstall", "en", null, CancellationToken.None);

        Assert.Equal("https://site.promotions.test/offer/abc", link.ToString());
        var (uri, body) = Assert.Single(service.Requests);
        Assert.Equal("https://api.promotions.test/api/desktop/promotions/issue", uri.ToString());
        Assert.Contains("\"campaign\":\"uninstall\"", body);
    }

    [Fact]
    public async Task A_bad_or_missing_answer_withholds_the_offer()
    {
        async Task<PromotionFailure> Fail(Uri? api, Uri? site, Func<HttpRequestMessage, HttpResponseMessage> answer)
        {
            using var client = new PromotionClient(api, site, new Service(answer));
            return (await Assert.ThrowsAsync<PromotionException>(() => client.IssueAsync("uninstall", "en", null, CancellationToken.None))).Failure;
        }

        Assert.Equal(PromotionFailure.InvalidResponse, await Fail(Api, Site, _ => Json("""{"url":"https://elsewhere.test/offer"}""")));
        Assert.Equal(PromotionFailure.InvalidResponse, await Fail(Api, Site, _ => Json("""{"link":1}""")));
        Assert.Equal(PromotionFailure.Unavailable, await Fail(Api, Site, _ => new HttpResponseMessage(HttpStatusCode.Found)));
        Assert.Equal(PromotionFailure.Unavailable, await Fail(null, null, _ => Json("{}")));
        Assert.Equal(PromotionFailure.Network, await Fail(Api, Site, _ => throw new HttpRequestException("down")));
    }
}
