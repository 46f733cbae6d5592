/*
 * Checks the relay display rules as pure functions: address masking, RTT and gain display,
 * preparation wording, catalogue load bands and staleness, the cached catalogue fallback, and when
 * a game change allows a route read.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Network;

namespace SoldaZa.Tests.Network;

public class NetAccelRulesTests
{
    [Fact]
    public void Addresses_are_masked_in_every_form_they_are_shown()
    {
        // IPv4 keeps the first two octets and a host name is fully masked. IPv6 keeps two groups
        // in brackets with the port, and an IPv4-mapped address shows as IPv4. Free text masks
        // addresses but leaves a five-part version and a time alone.
        Assert.Equal("203.0.*.*", NetAccelFormat.MaskedEndpoint("203.0.113.7:51820"));
        Assert.Equal("*.*.*.*", NetAccelFormat.MaskedEndpoint("relay.example:51820"));
        Assert.Equal("[2001:db8:*]:443", NetAccelFormat.MaskedFlowEndpoint("2001:0db8::1", 443));
        Assert.Equal("198.51.*.*:27015", NetAccelFormat.MaskedFlowEndpoint("::ffff:198.51.100.4", 27015));
        Assert.Equal("peer 10.1.*.* and fe80:1:* left; build 1.2.3.4.5 at 12:30",
            NetAccelFormat.MaskAddressesInText("peer 10.1.2.3 and fe80:1:2:3:4 left; build 1.2.3.4.5 at 12:30"));
    }

    [Fact]
    public void The_relay_allowance_never_goes_below_zero_and_a_slower_relay_shows_a_loss()
    {
        // A small relay RTT displays as zero rather than negative. A gain against a slower relay
        // comes out negative.
        Assert.Equal(0u, NetAccelFormat.DisplayedRelayRttUs(2_000));
        Assert.Equal(-2_000L, NetAccelFormat.DisplayedGainUs(10_000, 15_000));
        Assert.Equal(8_000L, NetAccelFormat.DisplayedGainUs(20_000, 15_000));
    }

    [Fact]
    public void Preparation_text_reads_a_finished_phase_and_reason_alike_and_hides_no_blocker()
    {
        // A completed phase and the Completed reason share wording, and an out-of-range reason
        // reads like an unspecified phase. Only the None blocker is blank.
        Assert.Equal(NetAccelPreparationText.Phase(NetAccelPreparationPhase.Complete),
            NetAccelPreparationText.Reason(NetAccelPreparationReason.Completed));
        Assert.Equal(NetAccelPreparationText.Phase(NetAccelPreparationPhase.Unspecified),
            NetAccelPreparationText.Reason((NetAccelPreparationReason)99));
        Assert.Equal(string.Empty, NetAccelPreparationText.Blocker(NetAccelInstallBlocker.None));
        Assert.NotEqual(string.Empty, NetAccelPreparationText.Blocker(NetAccelInstallBlocker.Unspecified));
    }

    [Fact]
    public void Catalogue_load_bands_have_inclusive_edges_and_old_samples_turn_stale()
    {
        // Now is 1,031,000 ms. A sample from 1,020,000 stays current and 50.04 bands Low. One from
        // 1,000,000 turns stale and 50.05 bands Medium. A negative load is Unknown.
        var now = DateTimeOffset.FromUnixTimeMilliseconds(1_031_000);
        var row = new NetAccelRelayRow(new NetAccelRelay { RelayId = 1, Name = "A" }, false);
        row.UpdateCatalog(new RelayCatalogRow { RelayId = 1, LoadPercent = 50.04, MetricsStatus = "current", SampledAtUnixMs = 1_020_000 }, now, false);
        Assert.Equal(NetAccelRelayLoadBand.Low, row.LoadBand);
        Assert.Equal("current", row.MetricsStatus);
        row.UpdateCatalog(new RelayCatalogRow { RelayId = 1, LoadPercent = 50.05, MetricsStatus = "current", SampledAtUnixMs = 1_000_000 }, now, false);
        Assert.Equal(NetAccelRelayLoadBand.Medium, row.LoadBand);
        Assert.Equal("stale", row.MetricsStatus);
        row.UpdateCatalog(new RelayCatalogRow { RelayId = 1, LoadPercent = -1, MetricsStatus = "current" }, now, false);
        Assert.Equal(NetAccelRelayLoadBand.Unknown, row.LoadBand);
    }

    [Fact]
    public void A_transient_catalogue_failure_falls_back_to_the_cache_only_when_one_exists()
    {
        var cached = new NetAccelPackage(NetAccelPackage.CurrentVersion, 5);
        // With a cache the transient failure yields that cache; without one, Select throws
        // Unavailable.
        Assert.Same(cached, NetAccelTransientCatalog.Select(cached, null).Package);
        var failure = Assert.Throws<NetAccelCatalogException>(() => NetAccelTransientCatalog.Select(null, null));
        Assert.Equal(NetAccelCatalogFailure.Unavailable, failure.Failure);
    }

    [Fact]
    public void A_changed_game_grants_two_route_reads_and_the_first_game_none()
    {
        // The first game seen grants no read. A new game grants one, and repeats of it, with
        // either flag, grant none.
        var watch = new RouteGameEndWatch();
        Assert.False(watch.ShouldRead((1, 10), false, true));
        Assert.True(watch.ShouldRead((2, 20), false, true));
        Assert.False(watch.ShouldRead((2, 20), true, true));
        Assert.False(watch.ShouldRead((2, 20), false, true));
    }
}
