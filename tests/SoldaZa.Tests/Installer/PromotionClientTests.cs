/*
 * Tests that PromotionClient asks the promotion API for an offer link and accepts only a link on
 * the configured site. A ScriptedHandler answers every request and records it. Each bad outcome is
 * reported as a PromotionException whose Failure tells an invalid answer, an unavailable service
 * and a network error apart.
 */
using System.Net;
using SoldaZa.Campaigns;
using SoldaZa.Tests.Feedback;

namespace SoldaZa.Tests.Installer;

public class PromotionClientTests
{
    /// <summary>
    /// Every request is answered by the given function; the handler keeps each request with its
    /// body in Requests.
    /// </summary>
    private static ScriptedHandler Service(Func<HttpRequestMessage, HttpResponseMessage> answer) => new((request, _) => answer(request));

    private static HttpResponseMessage Json(string json) => ScriptedHandler.Json(HttpStatusCode.OK, json);

    /// <summary>
    /// Separate API and site addresses, so a link can be checked against the site rather than the
    /// API.
    /// </summary>
    private static readonly Uri Api = new("https://api.promotions.test/");
    private static readonly Uri Site = new("https://site.promotions.test/");

    [Fact]
    public async Task The_uninstall_offer_link_is_issued_by_the_promotion_service()
    {
        var service = Service(_ => Json("""{"url":"https://site.promotions.test/offer/abc"}"""));
        using var client = new PromotionClient(Api, Site, service);

        // Campaign "uninstall" and language "en". The request goes to api/desktop/promotions/issue
        // under Api, and its JSON body names the campaign.
        var link = await client.IssueAsync("uninstall", "en", null, CancellationToken.None);

        Assert.Equal("https://site.promotions.test/offer/abc", link.ToString());
        var (request, body) = Assert.Single(service.Requests);
        Assert.Equal("https://api.promotions.test/api/desktop/promotions/issue", request.RequestUri!.ToString());
        Assert.Contains("\"campaign\":\"uninstall\"", body);
    }

    [Fact]
    public async Task A_bad_or_missing_answer_withholds_the_offer()
    {
        // Runs one IssueAsync against a client with the given addresses and answer, and returns
        // only the failure kind.
        async Task<PromotionFailure> Fail(Uri? api, Uri? site, Func<HttpRequestMessage, HttpResponseMessage> answer)
        {
            using var client = new PromotionClient(api, site, Service(answer));
            return (await Assert.ThrowsAsync<PromotionException>(() => client.IssueAsync("uninstall", "en", null, CancellationToken.None))).Failure;
        }

        // A link outside Site and a body without a url are invalid. A 302 and a client with no
        // addresses count as unavailable. A thrown HttpRequestException counts as a network
        // failure.
        Assert.Equal(PromotionFailure.InvalidResponse, await Fail(Api, Site, _ => Json("""{"url":"https://elsewhere.test/offer"}""")));
        Assert.Equal(PromotionFailure.InvalidResponse, await Fail(Api, Site, _ => Json("""{"link":1}""")));
        Assert.Equal(PromotionFailure.Unavailable, await Fail(Api, Site, _ => new HttpResponseMessage(HttpStatusCode.Found)));
        Assert.Equal(PromotionFailure.Unavailable, await Fail(null, null, _ => Json("{}")));
        Assert.Equal(PromotionFailure.Network, await Fail(Api, Site, _ => throw new HttpRequestException("down")));
    }
}
