/*
 * Exercises NetAccelViewModel against an in-memory Gateway with no pipe. Gateway pages a
 * five-relay catalogue two rows at a time and returns a fresh armed state with one relay and one
 * flow. It echoes the capture option it receives, and it throws FeatureNotLicensed on every flow
 * switch. The tests cover catalogue paging in both directions, how a refused switch is reported
 * and unwound, the confirmation step before capturing a running game, and how NetAccelChartSeries
 * scales RTT samples and breaks lines at gaps.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Network;

namespace SoldaZa.Tests.Network;

public class NetAccelViewModelTests
{
    /// <summary>
    /// Records each status error as key:code:detail, so the test can check the masked address in
    /// the detail.
    /// </summary>
    private sealed class Host : INetAccelHost
    {
        public readonly List<string> Errors = [];
        public ReadOnlyMemory<byte> Entitlement => new byte[] { 1 };
        public IDisposable BeginBusy() => new MemoryStream();
        public void SetStatus(string key, params object[] args) { }
        public void SetStatusError(string key, ErrorCode code, string detail) => Errors.Add($"{key}:{code}:{detail}");
        public void AppendActionLog(string target, string actionKey, string detail) { }
    }

    /// <summary>Serves catalogue pages of two relays (0-1, 2-3, 4) and refuses every flow switch.</summary>
    private sealed class Gateway : INetAccelGateway
    {
        /// <summary>
        /// The cursor of every catalogue request, in the order the requests arrive.
        /// </summary>
        public readonly List<uint> Cursors = [];
        /// <summary>
        /// The captureRunningGame value sent with each SetOptionsAsync call.
        /// </summary>
        public readonly List<bool> CaptureSent = [];
        public bool IsAvailable => true;
        public Task<RelayCatalogResult> GetCatalogAsync(GetRelayCatalogRequest command, CancellationToken token)
        {
            Cursors.Add(command.Cursor);
            var page = new RelayCatalogResult { CatalogRevision = "r1" };
            // Cursor 0 gives relays 1 and 2 with next cursor 2. Cursor 2 gives relays 3 and 4 with
            // next cursor 4. Cursor 4 gives only relay 5 and no next cursor, because 4 + 2 is not
            // below 5.
            for (var id = command.Cursor; id < Math.Min(command.Cursor + 2, 5); id++)
                page.Relays.Add(new RelayCatalogRow { RelayId = id + 1, Name = "relay" + id });
            if (command.Cursor + 2 < 5) page.NextCursor = command.Cursor + 2;
            return Task.FromResult(page);
        }
        public Task<NetAccelStateResult> GetStateAsync(CancellationToken token) => Task.FromResult(State());
        /// <summary>
        /// The method is not async, so the exception is thrown at call time. The detail carries the
        /// full IP, which lets the test check that it gets masked.
        /// </summary>
        public Task<NetAccelStateResult> SwitchFlowAsync(ReadOnlyMemory<byte> entitlement, string remoteIp, uint remotePort, uint relayId, CancellationToken token) =>
            throw new SoldaZaServiceException(new ErrorResult { Code = ErrorCode.FeatureNotLicensed, Detail = "refused for " + remoteIp });
        public Task<NetAccelStateResult> SetEnabledAsync(ReadOnlyMemory<byte> e, bool enabled, CancellationToken t) => Task.FromResult(State());
        public Task<NetAccelStateResult> SetPinnedRelayAsync(ReadOnlyMemory<byte> e, uint relayId, CancellationToken t, bool migrateLiveFlows = false) => Task.FromResult(State());
        public Task<NetAccelStateResult> SetOptionsAsync(ReadOnlyMemory<byte> e, bool routeAllTraffic, bool captureRunningGame, bool debugJournal, CancellationToken t)
        {
            CaptureSent.Add(captureRunningGame);
            var state = State();
            // Echoing the flag into the returned state lets the test see that CaptureRunningGame
            // follows the service's answer.
            state.CaptureRunningGame = captureRunningGame;
            return Task.FromResult(state);
        }
        public Task<NetAccelStateResult> ImportConfigAsync(ReadOnlyMemory<byte> e, string conf, string name, CancellationToken t) => Task.FromResult(State());
        public Task<NetAccelStateResult> RemoveRelayAsync(uint relayId, CancellationToken t) => Task.FromResult(State());
        public Task<NetAccelStateResult> ClearFlowChoiceAsync(ReadOnlyMemory<byte> e, string ip, uint port, CancellationToken t) => Task.FromResult(State());
        public Task<NetAccelStateResult> SetRegionRelayAsync(ReadOnlyMemory<byte> e, string region, uint relayId, bool clearPin, CancellationToken t) => Task.FromResult(State());
        public Task<NetAccelStateResult> SetPinnedFlowAsync(ReadOnlyMemory<byte> e, string ip, uint port, CancellationToken t) => Task.FromResult(State());

        /// <summary>
        /// Builds a new state on each call, so the model cannot change one call's result by editing
        /// another. The flow's best measured relay is 7, which is the only relay in the state.
        /// </summary>
        public static NetAccelStateResult State()
        {
            var state = new NetAccelStateResult { Status = NetAccelStatus.Armed, ConfigPresent = true, GameRunning = true };
            state.Relays.Add(new NetAccelRelay { RelayId = 7, Name = "near", Active = true, TunnelUp = true });
            state.Flows.Add(new NetAccelFlow { RemoteIp = "192.0.2.44", RemotePort = 3074, BestMeasuredRelayId = 7 });
            return state;
        }
    }

    [Fact]
    public async Task Catalogue_pages_stop_at_both_ends_and_go_back_to_the_cursor_they_left()
    {
        var gateway = new Gateway();
        var model = new NetAccelViewModel(new Host(), gateway) { WorkspaceTab = 3 };
        model.UpdateCatalogVisibility(true);

        await model.RefreshCatalogAsync(CancellationToken.None);
        // The first page has no previous page.
        Assert.False(model.CanPreviousCatalogPage);
        // Two moves forward reach cursor 4, the last page, which holds only relay 5.
        await model.NextCatalogPageCommand.ExecuteAsync(null);
        await model.NextCatalogPageCommand.ExecuteAsync(null);
        Assert.False(model.CanNextCatalogPage);
        Assert.Equal([5u], model.CatalogRelays.Select(row => row.RelayId));
        await model.PreviousCatalogPageCommand.ExecuteAsync(null);

        // Going back reloads cursor 2, the cursor the last page was reached from, and does not
        // start again from 0.
        Assert.Equal([0u, 2u, 4u, 2u], gateway.Cursors);
        Assert.True(model.CanNextCatalogPage);
    }

    [Fact]
    public async Task A_refused_switch_reports_the_code_with_the_address_masked_and_frees_the_page_and_its_flow_buttons()
    {
        var host = new Host();
        var model = new NetAccelViewModel(host, new Gateway());
        await model.RefreshAsync(CancellationToken.None);
        // Counts the requery notifications from ClearFlowChoiceCommand during the switch.
        var clearChoiceRequeried = 0;
        model.ClearFlowChoiceCommand.CanExecuteChanged += (_, _) => clearChoiceRequeried++;

        // Requesting a switch only opens the confirmation, and the gateway is called on confirm.
        model.RequestSwitchFlowCommand.Execute(model.Flows.Single());
        Assert.True(model.IsSwitchConfirmOpen);
        await model.ConfirmSwitchCommand.ExecuteAsync(null);

        Assert.False(model.IsSwitchConfirmOpen);
        Assert.False(model.IsWorking);
        // The test expects exactly two requery notifications across the confirmed switch.
        Assert.Equal(2, clearChoiceRequeried);
        Assert.True(model.HasError);
        Assert.Equal(["Status.NetAccelSwitchFailed:FeatureNotLicensed:refused for 192.0.*.*"], host.Errors);
    }

    [Fact]
    public async Task Capturing_a_running_game_waits_for_confirmation_and_cancel_sends_nothing()
    {
        var gateway = new Gateway();
        var model = new NetAccelViewModel(new Host(), gateway);
        await model.RefreshAsync(CancellationToken.None);

        // Setting the property to true opens the confirmation and leaves the property false until
        // the user confirms.
        model.CaptureRunningGame = true;
        Assert.True(model.IsCaptureConfirmOpen);
        Assert.False(model.CaptureRunningGame);
        model.CancelCaptureCommand.Execute(null);
        Assert.False(model.IsCaptureConfirmOpen);
        // Cancelling sends no options call.
        Assert.Empty(gateway.CaptureSent);

        model.CaptureRunningGame = true;
        model.ConfirmCaptureCommand.Execute(null);
        // Execute is synchronous, so yielding once gives the started options call a turn to finish
        // before the assertions.
        await Task.Yield();

        Assert.Equal([true], gateway.CaptureSent);
        Assert.True(model.CaptureRunningGame);
    }

    [Fact]
    public void The_rtt_chart_shares_one_scale_breaks_lines_at_losses_and_widens_a_flat_series()
    {
        // Both series share the scale 1000 to 3000, and time 0 to 10000 maps to x 0 to 1. Direct
        // is (0,0), then a gap at 5000, then (1,1), which gives two one-point segments. Relay
        // starts at 5000 with 2000, mapped to (0.5,0.5), and runs to (1,1).
        var chart = NetAccelChartSeries.Build([new(0, 1000, null), new(5000, null, 2000), new(10000, 3000, 3000)]);

        Assert.Equal((1000u, 3000u), (chart.MinUs, chart.MaxUs));
        Assert.Equal([[new(0, 0)], [new(1, 1)]], chart.DirectSegments.Select(segment => segment.ToArray()).ToArray());
        Assert.Equal([new(0.5, 0.5), new(1, 1)], chart.RelaySegments.Single());

        // A single flat sample of 300 is expected to widen to the range 0 to 800 rather than
        // collapse to one value.
        var flat = NetAccelChartSeries.Build([new(0, 300, null)]);
        Assert.Equal((0u, 800u), (flat.MinUs, flat.MaxUs));
    }
}
