using System;
using System.Collections.Generic;
using System.Threading.Channels;
using SoldaZa.IpcClient;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Tweaks;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel : ObservableObject, IAssistantAppContext, IAssistantHost, ITweakHost, INetAccelHost, IMonitorHost, IAiChatHost {
    /// <summary>
    /// Limit for a single connection attempt to the service.
    /// </summary>
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(3);

    // Trailing delay after editing the license input: fingerprint + verify genuinely take time,
    // and verifying on every keystroke just burns CPU and floods repaints for no information.
    private static readonly TimeSpan LicenseCheckDebounce = TimeSpan.FromMilliseconds(400);

    // Longest pause between two samples that still counts as one continuous run. An actual
    // suspend/resume — or clock correction — is far longer, so it re-baselines instead of
    // synthesising a fake interval or cheering a counter that reset while the machine slept.
    internal static readonly TimeSpan SampleBaselineGapLimit = TimeSpan.FromSeconds(30);

    /// <summary>
    /// How long the dropped network events state is held.
    /// </summary>
    internal static readonly TimeSpan NetEventsDroppedHold = TimeSpan.FromSeconds(10);

    private static readonly TimeSpan TickCostSampleInterval = TimeSpan.FromSeconds(30);

    // One escalation per outage, bounded independently of the per-attempt connect timeout.
    private static readonly TimeSpan ServiceResyncAttemptBudget = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan FeatureMaintenanceFloor = TimeSpan.FromSeconds(2);

    internal static readonly TimeSpan RouteWakeRead = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Grace period for a context grant.
    /// </summary>
    internal static readonly TimeSpan ContextGrantGrace = TimeSpan.FromSeconds(15);

    private static readonly TimeSpan SparseContextFloor = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Checked again before a retry runs, because any of these conditions can change while the
    /// attempt waits.
    /// </summary>
    private bool IsBoostAttempt(BoostRetryAttempt attempt) {
            // All five must hold for a queued retry to proceed; a newer intent, a game access
            // revision change, a boost-off request or a disarmed engine each makes the attempt
            // stale, so it is dropped rather than applied.
            return attempt.Intent == _boostIntentRevision
                && attempt.Revision == CurrentGameAccessRevision
                && CanUseRealtimeBoost
                && !_boostOffRequested
                && _boostEngine.IsArmed;
        }

    private static TemperatureTrend? TemperatureTrend(
            SoldaZa.Presentation.Widget.WidgetMetric current,
            SoldaZa.Presentation.Widget.WidgetMetric shortMean,
            SoldaZa.Presentation.Widget.WidgetMetric longMean,
            in SoldaZa.Presentation.Telemetry.DesktopTelemetrySnapshot snapshot) {
            // With no current reading there is no trend; missing means are passed on as null
            // instead.
            if (snapshot[current].Value is not { } celsius) {
                return null;
            }
            // The current value is truncated toward zero, so 71.9 °C becomes 71.
            return new TemperatureTrend((int)celsius, snapshot[shortMean].Value, snapshot[longMean].Value);
        }

    /// <summary>
    /// Send and receive totals are kept per protocol so that a later snapshot can be subtracted
    /// from this one.
    /// </summary>
    private readonly record struct NetCounterSnapshot(
            ulong Recv,
            ulong Send,
            ulong UdpRecv,
            ulong UdpSend);

    // Identity pairs and observation tick must travel together — reading them in two steps
    // leaves a write between them (see ProcessIdentityRegistry.IdentitiesFor).
    private sealed record ProcessSnapshotContext(
            long Filetime,
            long Ticks,
            bool DetectionGateOpen,
            HashSet<(uint Pid, long StartFiletimeUtc)> LiveIdentities);
}
