/*
 * Drives NetAccelViewModel through PipeNetAccelGateway to ServiceStandIn, which StandInConnection
 * starts on its own pipe for each test. Host records status errors as key:code, action-log keys
 * and upgrade requests, and the assertions read those lists. The first test runs every paid route
 * command on a licensed host and expects each one to be refused with FeatureNotLicensed, leaving
 * the model's state where it was. The second test uses an unlicensed host and expects that
 * retrying a kept intent requests an upgrade and that the free commands still reach the service.
 */
using System.Net;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.GameTelemetry;
using SoldaZa.Presentation.Network;
using SoldaZa.Tests.Feedback;

namespace SoldaZa.Tests.Network;

/// <summary>Network acceleration through the pipe gateway against the service stand-in, which holds no relay and sells no route.</summary>
public class NetAccelServiceTests
{
    /// <summary>
    /// The licensed flag drives both CanUseSmartRoute and its inverse IsSmartRouteAuthorityStopped,
    /// so a host is either fully allowed or stopped, never half of each.
    /// </summary>
    private sealed class Host(bool licensed) : INetAccelHost
    {
        /// <summary>
        /// Errors holds key:code pairs, without the detail, and Logs holds only the action key, so
        /// list equality checks order and outcome but not wording.
        /// </summary>
        public readonly List<string> Errors = [], Logs = [];
        /// <summary>
        /// Counts RequestSmartRouteUpgrade calls.
        /// </summary>
        public int Upgrades;
        public ReadOnlyMemory<byte> Entitlement => new byte[] { 1 };
        /// <summary>
        /// Any IDisposable satisfies the interface, and a MemoryStream is an easy one to create.
        /// </summary>
        public IDisposable BeginBusy() => new MemoryStream();
        public void SetStatus(string key, params object[] args) { }
        public void SetStatusError(string key, ErrorCode code, string detail) => Errors.Add($"{key}:{code}");
        public void AppendActionLog(string target, string actionKey, string detail) => Logs.Add(actionKey);
        public bool CanUseSmartRoute => licensed;
        public bool IsSmartRouteAuthorityStopped => !licensed;
        public bool CanPreserveSmartRouteIntent => true;
        public void RequestSmartRouteUpgrade() => Upgrades++;
    }

    /// <summary>
    /// Offers exactly one demo relay configuration, so the demo summary covers one config.
    /// </summary>
    private sealed class DemoRelays : IDemoRelayConfigSource
    {
        public string FolderPath => "demo";
        public IReadOnlyList<DemoRelayConfig> Load() => [new("demo-a", "[Interface]")];
    }

    [Fact]
    public async Task Paid_route_commands_reach_the_service_are_refused_and_change_nothing()
    {
        await using var service = await StandInConnection.StartAsync();
        // The OwnerKey of this session names the catalogue cache file that the finally block
        // deletes.
        var session = new GameTelemetrySession(Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), "desktop", 1, "token",
            DateTimeOffset.UtcNow.AddHours(1), new Uri("https://catalog.example/"));
        // Every catalogue HTTP request gets a 200 response with the same fixed JSON body.
        var package = new ScriptedHandler((_, _) => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("""{"version":1,"offeredFlags":1}""") });
        // Catalogue requests go over the pipe with a one-byte entitlement, and each origin gets an
        // HTTP API built on the scripted handler.
        var catalog = new NetAccelCatalogClient(() => session, _ => Task.CompletedTask,
            (request, token) => service.Client.NetAccelCatalogAsync(new byte[] { 1 }, request, token),
            origin => new NetAccelCatalogApi(origin, package));
        var host = new Host(licensed: true);
        // Each pipe call through the gateway has five seconds to complete.
        var model = new NetAccelViewModel(host, new PipeNetAccelGateway(service.Client, TimeSpan.FromSeconds(5), catalog), new DemoRelays());
        try
        {
            await model.RefreshAsync(CancellationToken.None);
            model.IsEnabled = true;
            // Setting IsEnabled starts SetEnabledCommand, so awaiting its ExecutionTask makes sure
            // the refusal is recorded before the next command runs.
            await model.SetEnabledCommand.ExecutionTask!;
            model.DebugJournal = true;
            await model.SetOptionsCommand.ExecutionTask!;
            model.ConfigDraft = "[Interface]";
            await model.ImportConfigCommand.ExecuteAsync(null);
            await model.LoadDemoRelaysCommand.ExecuteAsync(null);
            var region = new NetAccelRegionEntry(new NetAccelRegionRow { Region = "eu-west" });
            var direct = new NetAccelRegionPinOption(NetAccelRegionPinKind.Direct, 0, "direct");
            region.SelectedPinOption = direct;
            await model.SetRegionPinCommand.ExecuteAsync(region);
            await model.SetPinnedFlowCommand.ExecuteAsync(new NetAccelFlowRow(new NetAccelFlow { RemoteIp = "192.0.2.44", RemotePort = 3074 }));
            model.RequestSwitchRelayCommand.Execute(new NetAccelRelayRow(new NetAccelRelay { RelayId = 9, Active = true, TunnelUp = true }, false));
            await model.ConfirmSwitchCommand.ExecuteAsync(null);
            // Seven commands produce seven refusals, in the order they were issued, so a command
            // that failed silently or reported out of order breaks the list.
            Assert.Equal(
                ["Status.NetAccelEnableFailed:FeatureNotLicensed", "Status.NetAccelOptionsFailed:FeatureNotLicensed",
                 "Status.NetAccelImportFailed:FeatureNotLicensed", "Status.NetAccelDemoFailed:FeatureNotLicensed",
                 "Status.NetAccelRegionPinFailed:FeatureNotLicensed", "Status.NetAccelTargetPinFailed:FeatureNotLicensed",
                 "Status.NetAccelSwitchFailed:FeatureNotLicensed"], host.Errors);

            // A relay the service does not hold: retrying its setup is refused, selecting it as the catalogue candidate too.
            var failed = new NetAccelRelayRow(new NetAccelRelay { RelayId = 9, Active = true, SetupError = ErrorCode.Internal }, false);
            // Relay 9 has a setup error, but the service holds no such relay, so a setup retry
            // must fail.
            model.SelectedRelay = failed;
            await model.RetryRelaySetupCommand.ExecuteAsync(null);
            Assert.True(model.HasError);
            model.SelectedRelay = failed;
            // Clearing ErrorText means the next HasError check sees only the refusal of the
            // catalogue selection.
            model.ErrorText = "";
            await model.SelectCatalogRelayCommand.ExecuteAsync(null);
            Assert.True(model.HasError);

            // IsEnabled and DebugJournal were set to true above, so false here shows that the
            // refusals put them back.
            Assert.False(model.IsEnabled || model.DebugJournal || model.IsAuthorizationPending);
            Assert.Equal("[Interface]", model.ConfigDraft);
            // The Direct option chosen before the refused pin must not still be the selected
            // option.
            Assert.NotSame(direct, region.SelectedPinOption);
            Assert.Equal(NetAccelStatus.NoConfig, model.Status);
            Assert.Empty(model.Relays);
            Assert.Equal(["NetAccel.Log.DemoLoaded"], host.Logs); // the demo summary: none of one loaded
        }
        finally
        {
            // Deletes the catalogue cache file named after this session's OwnerKey, so no file is
            // left in the shared data directory.
            File.Delete(Path.Combine(NetAccelCatalogCache.DataDirectory().FullName, session.OwnerKey + ".catalog.json"));
        }
    }

    [Fact]
    public async Task Free_route_commands_work_through_the_service_and_an_unlicensed_retry_asks_for_the_upgrade()
    {
        await using var service = await StandInConnection.StartAsync();
        var host = new Host(licensed: false);
        // This gateway has no catalogue client, unlike the one in the first test.
        var model = new NetAccelViewModel(host, new PipeNetAccelGateway(service.Client, TimeSpan.FromSeconds(5))) { WorkspaceTab = 3 };
        // Tab 3 with the catalogue visible is the same setup that the paging test uses before
        // RefreshCatalogAsync.
        model.UpdateCatalogVisibility(true);

        await model.RefreshAsync(CancellationToken.None);
        await model.RefreshCatalogAsync(CancellationToken.None);
        Assert.Equal(NetAccelStatus.NoConfig, model.Status);
        // An empty catalogue from the service is not an error.
        Assert.Empty(model.CatalogRelays);
        Assert.False(model.HasError);

        // With the intent kept, a retry is offered, but on an unlicensed host it only requests an
        // upgrade, once, and leaves the feature off.
        model.KeepSavedIntent();
        Assert.True(model.CanRetryPreparation);
        await model.RetryPreparationCommand.ExecuteAsync(null);
        Assert.Equal(1, host.Upgrades);
        Assert.False(model.IsEnabled);

        // The expected logs are Disabled, then ChoiceCleared. Removing relay 9, which the service
        // does not hold, comes back as InvalidArgument and adds no log.
        await model.SetEnabledCommand.ExecuteAsync(null);
        await model.ClearFlowChoiceCommand.ExecuteAsync(new NetAccelFlowRow(
            new NetAccelFlow { RemoteIp = "192.0.2.44", RemotePort = 3074, UserChoiceRelayId = 0 }));
        await model.RemoveRelayCommand.ExecuteAsync(new NetAccelRelayRow(new NetAccelRelay { RelayId = 9 }, false));
        Assert.Equal(["NetAccel.Log.Disabled", "NetAccel.Log.ChoiceCleared"], host.Logs);
        Assert.Equal(["Status.NetAccelRemoveFailed:InvalidArgument"], host.Errors);
    }
}
