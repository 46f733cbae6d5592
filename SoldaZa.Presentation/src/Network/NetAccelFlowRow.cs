/*
 * Holds the display state of one remote flow (IP and port) for binding in the network-acceleration
 * view. The constructor fixes the flow's identity and masked endpoint text, then calls Update,
 * which later refreshes every mutable field from a new NetAccelFlow snapshot. Computed properties
 * turn those fields into localized texts and flags. The generated properties only announce their
 * own changes, so Update ends with RaiseDerived to announce every computed property that depends
 * on them.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Network;

public sealed partial class NetAccelFlowRow : ObservableObject
{
    [ObservableProperty]
    private bool _routeActive;

    [ObservableProperty]
    private bool _recoveryPending;

    [ObservableProperty]
    private uint _sampleCount;

    [ObservableProperty]
    private uint _directRttUs;

    [ObservableProperty]
    private uint _relayRttUs;

    [ObservableProperty]
    private uint _directLossPermille;

    [ObservableProperty]
    private uint _relayLossPermille;

    [ObservableProperty]
    private long _lastSeenUnixMs;

    [ObservableProperty]
    private uint _relayId;

    [ObservableProperty]
    private uint _bestMeasuredRelayId;

    [ObservableProperty]
    private bool _isActiveTarget;

    [ObservableProperty]
    private bool _isPinnedTarget;

    [ObservableProperty]
    private bool _hasUserChoice;

    [ObservableProperty]
    private uint _userChoiceRelayId;

    [ObservableProperty]
    private NetAccelEvidence _evidence;

    [ObservableProperty]
    private uint _handshakeRttUs;

    [ObservableProperty]
    private bool _hasHandshake;

    [ObservableProperty]
    private uint _routedPrefixLen;

    [ObservableProperty]
    private string _relayName = string.Empty;

    [ObservableProperty]
    private string _bestMeasuredRelayName = string.Empty;

    [ObservableProperty]
    private string _userChoiceRelayName = string.Empty;

    [ObservableProperty]
    private string _evidenceRegion = string.Empty;

    public NetAccelFlowRow(
        NetAccelFlow flow,
        string relayName = "",
        string bestMeasuredRelayName = "",
        bool isActiveTarget = false,
        bool isPinnedTarget = false,
        string userChoiceRelayName = "",
        bool recoveryPending = false)
    {
        RemoteIp = flow.RemoteIp;
        RemotePort = flow.RemotePort;
        // Identity is set once here. Later snapshots go through Update only, so a row keeps the
        // key it was built with.
        Key = FlowKey(flow);
        EndpointText = NetAccelFormat.MaskedFlowEndpoint(flow.RemoteIp, flow.RemotePort);
        Update(flow, relayName, bestMeasuredRelayName, isActiveTarget, isPinnedTarget, userChoiceRelayName, recoveryPending);
    }

    public static string FlowKey(NetAccelFlow flow)
    {
        return flow.RemoteIp + ":" + flow.RemotePort.ToString(CultureInfo.InvariantCulture);
    }

    public string Key { get; }

    public string RemoteIp { get; }

    public uint RemotePort { get; }

    public string EndpointText { get; }

    public void Update(
        NetAccelFlow flow,
        string relayName = "",
        string bestMeasuredRelayName = "",
        bool isActiveTarget = false,
        bool isPinnedTarget = false,
        string userChoiceRelayName = "",
        bool recoveryPending = false)
    {
        RecoveryPending = recoveryPending;
        RouteActive = flow.RouteActive;
        SampleCount = flow.SampleCount;
        DirectRttUs = flow.DirectRttUs;
        RelayRttUs = flow.RelayRttUs;
        DirectLossPermille = flow.DirectLossPermille;
        RelayLossPermille = flow.RelayLossPermille;
        LastSeenUnixMs = flow.LastSeenUnixMs;
        RelayId = flow.RelayId;
        RelayName = relayName;
        BestMeasuredRelayId = flow.BestMeasuredRelayId;
        BestMeasuredRelayName = bestMeasuredRelayName;
        IsActiveTarget = isActiveTarget;
        IsPinnedTarget = isPinnedTarget;
        HasUserChoice = flow.HasUserChoiceRelayId;
        // When the snapshot has no user choice, the id is forced to 0. With HasUserChoice true, an
        // id of 0 means the user chose the direct path (see IsUserChoiceDirect).
        UserChoiceRelayId = flow.HasUserChoiceRelayId ? flow.UserChoiceRelayId : 0u;
        UserChoiceRelayName = userChoiceRelayName;
        Evidence = flow.Evidence;
        EvidenceRegion = flow.EvidenceRegion;
        HasHandshake = flow.HasHandshakeRttUs;
        // Like the user choice, the handshake RTT is zeroed when the snapshot does not report one,
        // so HasHandshake is the real signal.
        HandshakeRttUs = flow.HasHandshakeRttUs ? flow.HandshakeRttUs : 0u;
        RoutedPrefixLen = flow.RoutedPrefixLen;
        // Must stay last so computed properties are announced only after all fields hold the new
        // snapshot. A new computed property must also be added to RaiseDerived, or bound views
        // will keep its old value.
        RaiseDerived();
    }

    /// <summary>
    /// A sample count of 0 means no measurement yet. The RTT, gain and note texts all branch on
    /// this.
    /// </summary>
    public bool HasMeasurement => SampleCount != 0u;

    public string DirectRttText => NetAccelFormat.Milliseconds(DirectRttUs, HasMeasurement);

    public string RelayRttText => NetAccelFormat.Milliseconds(
        HasMeasurement ? NetAccelFormat.DisplayedRelayRttUs(RelayRttUs) : 0u,
        HasMeasurement);

    /// <summary>
    /// Without a measurement the gain is 0, so IsGainPositive and IsGainNegative are both false and
    /// no sign is shown.
    /// </summary>
    public long GainUs => HasMeasurement ? NetAccelFormat.DisplayedGainUs(DirectRttUs, RelayRttUs) : 0L;

    public string GainText => NetAccelFormat.SignedMilliseconds(GainUs, HasMeasurement);

    public bool IsRegionEvidence => Evidence == NetAccelEvidence.RegionBeacon;

    /// <summary>
    /// Uses the target-probe label only when there is no note, which happens when the flow is
    /// measured and the evidence is not a region beacon.
    /// </summary>
    public string MeasurementSourceText => MeasurementNoteText.Length > 0
        ? MeasurementNoteText
        : Loc.Instance["NetAccel.Ui.TargetProbe"];

    public string PathRelayText
    {
        get
        {
            // A pending recovery takes priority over the route and measurement state. RouteText
            // and CanSwitch check it first for the same reason.
            if (RecoveryPending)
            {
                return Loc.Instance["Freemium.Restoring"];
            }

            if (RouteActive)
            {
                return RelayNameText;
            }

            // When the route is off, a relay is named only as a comparison, and only if a
            // measurement exists. Otherwise the text is empty.
            return HasMeasurement
                ? Loc.Instance.Format("NetAccel.Ui.ComparedRelay", RelayNameText)
                : string.Empty;
        }
    }

    public bool IsDark => Evidence == NetAccelEvidence.Dark;

    public string MeasurementNoteText
    {
        get
        {
            // Region-beacon evidence produces a note even when samples exist, so it wins over the
            // measured case.
            if (IsRegionEvidence)
            {
                return Loc.Instance.Format("NetAccel.FlowRegionEvidenceFormat", EvidenceRegion);
            }

            if (HasMeasurement)
            {
                return string.Empty;
            }

            if (!IsDark)
            {
                return Loc.Instance["NetAccel.FlowMeasuring"];
            }

            // The dark case is reached only when there are no samples. The region is included if
            // the snapshot names one.
            return EvidenceRegion.Length == 0
                ? Loc.Instance["NetAccel.FlowDarkNoRegion"]
                : Loc.Instance.Format("NetAccel.FlowDarkNoBeaconFormat", EvidenceRegion);
        }
    }

    public bool IsGainPositive => HasMeasurement && GainUs > 0L;

    public bool IsGainNegative => HasMeasurement && GainUs < 0L;

    public string RouteText
    {
        get
        {
            if (RecoveryPending)
            {
                return Loc.Instance["Freemium.Restoring"];
            }

            if (!RouteActive)
            {
                return Loc.Instance["NetAccel.RouteOff"];
            }

            return IsBlockRouted
                ? Loc.Instance.Format("NetAccel.FlowRoutedPrefixFormat", RoutedPrefixLen)
                : Loc.Instance["NetAccel.RouteOn"];
        }
    }

    /// <summary>
    /// Only prefix lengths from 1 to 31 count as a block route. For example, 24 gives the
    /// routed-prefix text with 24, while 0 or 32 show plain RouteOn.
    /// </summary>
    public bool IsBlockRouted => RouteActive && RoutedPrefixLen is > 0u and < 32u;

    public bool IsRelayDecided => RelayId != 0u;

    public string ActiveTargetText
    {
        get
        {
            if (IsPinnedTarget)
            {
                return Loc.Instance["NetAccel.FlowPinnedTarget"];
            }

            return IsActiveTarget
                ? Loc.Instance["NetAccel.FlowActiveTarget"]
                : string.Empty;
        }
    }

    /// <summary>
    /// Best measured is only offered while no relay is decided. Once RelayId is set, RelayNameText
    /// uses the decided relay instead.
    /// </summary>
    public bool HasBestMeasuredRelay => RelayId == 0u && BestMeasuredRelayId != 0u;

    public string RelayNameText
    {
        get
        {
            if (IsRelayDecided)
            {
                return NameOf(RelayId, RelayName);
            }

            return HasBestMeasuredRelay
                ? Loc.Instance.Format("NetAccel.FlowBestMeasuredRelayFormat", NameOf(BestMeasuredRelayId, BestMeasuredRelayName))
                : Loc.Instance["NetAccel.Unknown"];
        }
    }

    /// <summary>
    /// When routed, the switch goes to direct, so there is no relay target. When not routed, the
    /// target is the best measured relay, which may be 0.
    /// </summary>
    public uint SwitchTargetRelayId => RouteActive ? 0u : BestMeasuredRelayId;

    /// <summary>
    /// Switching is blocked during recovery. It is also blocked when the route is off and no best
    /// measured relay exists, so SwitchText never offers "#0".
    /// </summary>
    public bool CanSwitch => !RecoveryPending && (RouteActive || SwitchTargetRelayId != 0u);

    public bool IsSwitchToDirect => RouteActive;

    public string SwitchText => IsSwitchToDirect
        ? Loc.Instance["NetAccel.FlowSwitchToDirect"]
        : Loc.Instance.Format("NetAccel.FlowSwitchToRelayFormat", NameOf(BestMeasuredRelayId, BestMeasuredRelayName));

    public bool IsUserChoiceDirect => HasUserChoice && UserChoiceRelayId == 0u;

    public string UserChoiceText => HasUserChoice
        ? Loc.Instance.Format(
            "NetAccel.FlowUserChoiceFormat",
            IsUserChoiceDirect
                ? Loc.Instance["NetAccel.FlowUserChoiceDirect"]
                : NameOf(UserChoiceRelayId, UserChoiceRelayName))
        : string.Empty;

    public bool CanClearUserChoice => HasUserChoice;

    public string ClearUserChoiceHintText => CanClearUserChoice
        ? Loc.Instance["NetAccel.FlowClearChoiceHint"]
        : string.Empty;

    /// <summary>
    /// Falls back to "#" plus the id when no name was supplied. For example, relay 7 with an empty
    /// name shows "#7".
    /// </summary>
    private static string NameOf(uint relayId, string name)
    {
        return name.Length == 0
            ? "#" + relayId.ToString(CultureInfo.InvariantCulture)
            : name;
    }

    /// <summary>
    /// Lists every property computed from the generated fields, so bindings re-read them after
    /// Update.
    /// </summary>
    private void RaiseDerived()
    {
        OnPropertyChanged(nameof(MeasurementSourceText));
        OnPropertyChanged(nameof(PathRelayText));
        OnPropertyChanged(nameof(IsRelayDecided));
        OnPropertyChanged(nameof(HasBestMeasuredRelay));
        OnPropertyChanged(nameof(ActiveTargetText));
        OnPropertyChanged(nameof(HasMeasurement));
        OnPropertyChanged(nameof(DirectRttText));
        OnPropertyChanged(nameof(RelayRttText));
        OnPropertyChanged(nameof(GainUs));
        OnPropertyChanged(nameof(GainText));
        OnPropertyChanged(nameof(IsGainPositive));
        OnPropertyChanged(nameof(IsGainNegative));
        OnPropertyChanged(nameof(RouteText));
        OnPropertyChanged(nameof(IsBlockRouted));
        OnPropertyChanged(nameof(RelayNameText));
        OnPropertyChanged(nameof(IsRegionEvidence));
        OnPropertyChanged(nameof(IsDark));
        OnPropertyChanged(nameof(MeasurementNoteText));
        OnPropertyChanged(nameof(SwitchTargetRelayId));
        OnPropertyChanged(nameof(CanSwitch));
        OnPropertyChanged(nameof(IsSwitchToDirect));
        OnPropertyChanged(nameof(SwitchText));
        OnPropertyChanged(nameof(IsUserChoiceDirect));
        OnPropertyChanged(nameof(UserChoiceText));
        OnPropertyChanged(nameof(CanClearUserChoice));
        OnPropertyChanged(nameof(ClearUserChoiceHintText));
    }
}
