using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Monitoring;
using Google.Protobuf;

namespace SoldaZa.Presentation.Network;

/// <summary>
/// Relay acceleration, presented as a live throttle graph rather than a settings page: once a
/// selected game has a measurable relay flow, the throughput, jitter and loss both legs are seeing
/// are plotted over a 3-minute window, with the same colours as the other monitors. The degradation
/// factors (RTT/jitter/loss inflation, recovery state and floor) and the baseline-learning progress
/// stay, but as a sidebar about the chart.
///
/// "Learning baseline…" is understated, so it carries a real explanation: the detector learns what
/// this network looks like during calm play and only then compares bursts to it, and every later
/// start is shortened by that learned baseline — cold starts especially benefit. It also has to
/// survive restarts (it does), and debug builds keep it in a dev-local folder rather than real
/// ProgramData.
///
/// After the pure handover a relay change happens only once a live event is acquired and proves a
/// judgeable outbound/return flow — a relay rule and the local port both match. PID is a UDP
/// candidate filter, not proof; unrelated same-IP traffic is surfaced but has no verdict input.
/// There are two deliberately separate actions:
/// <list type="bullet">
/// <item>"change relay" migrates this game's flows now, shortening the recovery wait;</item>
/// <item>"lock relay" takes the relay–game pairing out of Auto, or puts it back. It doesn't migrate
/// anything — "change" is for fixing a switch that's happening now, adjusted settings, and (after
/// re-verifying) making a recovery permanent on this machine; "lock" preserves the exact evidence
/// selection when a newly proven evidence-capable state is reacquired.</item>
/// </list>
/// </summary>
public sealed partial class NetAccelViewModel : ObservableObject
{
    /// <summary>
    /// The window's preferred lower bound on post-FAR recovery wait. It is a floor, not a granted
    /// timeout: enabling, the current phase and authority all decide when an attempt is actually
    /// eligible. A restart can retry within the same window because the backend owns the timing.
    /// </summary>
    private static readonly TimeSpan RecoveryRetryFloor = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);
    public static readonly TimeSpan ChartHistoryDuration = TimeSpan.FromMinutes(3);
    /// <summary>
    /// Measurement preparation has two visible facets. Its direct ownership is bounded by the policy
    /// timeout; an observation ends after the service coverage proof can also be bounded. The owner
    /// additionally bounds `EnableGame`'s complete helper handoff at the same backend proof limit.
    /// </summary>
    internal static readonly TimeSpan PreparationWaitLimit = TimeSpan.FromSeconds(60);
    internal static readonly TimeSpan PreparationObservationLimit = TimeSpan.FromSeconds(180);

    /// <summary>
    /// Introspectable, settled ownership of the one visible preparation. The public busy predicate
    /// below is a pure projection of this value.
    /// </summary>
    private enum PreparationStep
    {
        None,
        Opening,
        AwaitingAuthority,
        Verifying,
        Discovering,
        Connecting,
        Measuring,
        Ready,
        ReadyWithoutTarget,
        FailedStart,
        FailedDiscovery,
        FailedConnection,
        FailedMeasurement,
        FailedAuthority,
        ObservationStopped
    }

    private readonly record struct PendingSwitch(string RemoteIp, uint RemotePort, uint RelayId, bool MigrateAllFlows, string Describe);

    /// <summary>
    /// The display identity of the single measurable flow. It covers every service-proven field the
    /// tiles render, so a tier, game or settings change repaints while an unchanged report does not.
    /// </summary>
    private readonly record struct ChartIdentity(string GameProcess, string FlowKey, uint MeasurementRelayId, bool RouteActive, NetAccelEvidence Evidence, string EvidenceRegion);
}
