/*
 * A view-model row for one region of network acceleration data. It is built from a
 * NetAccelRegionRow and refreshed by Update, which copies the row into observable properties and
 * then raises change notifications for every computed property through RaiseDerived. Most computed
 * properties have two modes: when the row carries a preparation, measurements, relay choice and
 * coverage come from that copy, and otherwise from the flat row fields. A pin choice made by the
 * user flows out through PinRequested, while choices pushed in through SyncPinOption do not. Relay
 * names come from the lookup passed to Update, or fall back to "#id".
 */
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Network;

public sealed partial class NetAccelRegionEntry : ObservableObject
{
    /// <summary>
    /// Copy taken by Update through Clone; null switches every two-mode property to the flat row
    /// fields.
    /// </summary>
    private NetAccelRegionPreparation? _preparation;
    /// <summary>
    /// Id-to-name lookup, replaced on each Update; a null lookup or empty name makes NameOf show
    /// "#id".
    /// </summary>
    private System.Func<uint, string>? _relayName;

    [ObservableProperty]
    private uint _directRttUs;

    [ObservableProperty]
    private uint _bestRelayId;

    [ObservableProperty]
    private string _bestRelayName = string.Empty;

    [ObservableProperty]
    private uint _bestRelayRttUs;

    [ObservableProperty]
    private uint _extraLossPermille;

    [ObservableProperty]
    private uint _sampleCount;

    [ObservableProperty]
    private NetAccelEvidence _source;

    [ObservableProperty]
    private uint _prefixCount;

    [ObservableProperty]
    private uint _routedPrefixCount;

    [ObservableProperty]
    private bool _hasUserRelay;

    [ObservableProperty]
    private uint _userRelayId;

    [ObservableProperty]
    private string _userRelayName = string.Empty;

    [ObservableProperty]
    private bool _mature;

    [ObservableProperty]
    private NetAccelReason _reason;

    [ObservableProperty]
    private NetAccelRegionPinOption? _selectedPinOption;

    [ObservableProperty]
    private bool _isPickerOpen;

    /// <summary>
    /// Invoked with this entry when SelectedPinOption changes outside SyncPinOption.
    /// </summary>
    internal System.Action<NetAccelRegionEntry>? PinRequested { get; set; }
    /// <summary>
    /// True only while SyncPinOption assigns, so the change handler can tell a programmatic sync
    /// from a user pick.
    /// </summary>
    private bool _isSyncingPin;

    public NetAccelRegionEntry(
        NetAccelRegionRow row,
        string bestRelayName = "",
        string userRelayName = "",
        System.Func<uint, string>? relayName = null)
    {
        // Region is set once; Update never changes it, even if a later row names another region.
        Region = row.Region;
        Update(row, bestRelayName, userRelayName, relayName);
    }

    public string Region { get; }

    internal void SyncPinOption(NetAccelRegionPinOption option)
    {
        // The finally resets the flag even if a change handler throws, so later user picks still
        // raise PinRequested.
        _isSyncingPin = true;
        try { SelectedPinOption = option; }
        finally { _isSyncingPin = false; }
    }

    partial void OnSelectedPinOptionChanged(NetAccelRegionPinOption? value)
    {
        // Clearing the selection to null never requests a pin.
        if (_isSyncingPin || value is null)
            return;

        PinRequested?.Invoke(this);
    }

    public void Update(
        NetAccelRegionRow row,
        string bestRelayName = "",
        string userRelayName = "",
        System.Func<uint, string>? relayName = null)
    {
        // Set before the property assignments so that change handlers fired by those setters
        // already read the new mode.
        _preparation = row.Preparation?.Clone();
        _relayName = relayName;
        DirectRttUs = row.DirectRttUs;
        BestRelayId = row.BestRelayId;
        BestRelayName = bestRelayName;
        BestRelayRttUs = row.BestRelayRttUs;
        ExtraLossPermille = row.ExtraLossPermille;
        SampleCount = row.SampleCount;
        // The preparation's evidence source wins over the row's when a preparation is present.
        Source = _preparation?.Source ?? row.Source;
        PrefixCount = row.PrefixCount;
        RoutedPrefixCount = row.RoutedPrefixCount;
        HasUserRelay = row.HasUserRelayId;
        // Forced to 0 without a user relay; with HasUserRelay true, an id of 0 means the user
        // chose direct (see IsUserDirect).
        UserRelayId = row.HasUserRelayId ? row.UserRelayId : 0;
        UserRelayName = userRelayName;
        Mature = row.Mature;
        Reason = row.Reason;
        // Computed properties have no generated notifications, so they are raised here after every
        // field is set.
        RaiseDerived();
    }

    public bool HasMeasurement => HasPreparation ? HasDirect || HasRelayMeasurement : SampleCount != 0;
    /// <summary>
    /// In flat mode a direct RTT needs both samples and a non-zero value.
    /// </summary>
    public bool HasDirect => HasPreparation ? CanDisplay(_preparation!.Direct) : SampleCount > 0 && DirectRttUs != 0;
    public bool HasRelayMeasurement => HasPreparation ? CanDisplay(MeasuredVia) : BestRelayId != 0 && BestRelayRttUs != 0;
    /// <summary>
    /// A selected relay id of 0 means no relay is in use, shown as route off.
    /// </summary>
    public bool IsRelayDecided => SelectedRelayId != 0;
    public bool IsRouted => HasPreparation ? VerifiedPrefixCount != 0 : RoutedPrefixCount != 0;
    public bool IsUserDirect => HasUserRelay && UserRelayId == 0;

    public string DirectRttText => NetAccelFormat.Milliseconds(MeasuredDirectRttUs, HasDirect);
    public string RelayRttText => NetAccelFormat.Milliseconds(HasRelayMeasurement
        ? NetAccelFormat.DisplayedRelayRttUs(MeasuredViaRttUs) : 0, HasRelayMeasurement);
    public long GainUs => CanShowGain
        ? NetAccelFormat.DisplayedGainUs(MeasuredDirectRttUs, MeasuredViaRttUs) : 0;
    public string GainText => NetAccelFormat.SignedMilliseconds(GainUs, CanShowGain);
    public bool IsGainPositive => CanShowGain && GainUs > 0;

    /// <summary>
    /// Flat mode names the best relay from the supplied name, while preparation mode resolves the
    /// selected relay through the lookup.
    /// </summary>
    public string DecisionText => !IsRelayDecided
        ? Loc.Instance["NetAccel.RouteOff"]
        : !HasPreparation ? NameOf(BestRelayId, BestRelayName) : RelayName(SelectedRelayId);

    /// <summary>
    /// Flat mode shows a reason only when the route is off and the user did not choose direct;
    /// other reasons give empty text.
    /// </summary>
    public string ReasonText => HasPreparation
        ? PreparationStatusText
        : !IsRelayDecided && !IsUserDirect ? Reason switch
        {
            NetAccelReason.ProbePending => Loc.Instance["NetAccel.FlowMeasuring"],
            NetAccelReason.NoGain => Loc.Instance["NetAccel.RegionReasonNoGain"],
            NetAccelReason.HigherLoss => Loc.Instance["NetAccel.RegionReasonHigherLoss"],
            _ => string.Empty,
        } : string.Empty;

    public string SourceText => Source switch
    {
        NetAccelEvidence.GameProbe => Loc.Instance["NetAccel.RegionSourceGameProbe"],
        NetAccelEvidence.RegionBeacon => Loc.Instance["NetAccel.RegionSourceBeacon"],
        NetAccelEvidence.Dark => Loc.Instance["NetAccel.RegionSourceDark"],
        _ => string.Empty,
    };

    /// <summary>
    /// For example, 3 verified prefixes out of 5 requested in preparation mode, or routed against
    /// total prefixes in flat mode.
    /// </summary>
    public string CoverageText => Loc.Instance.Format("NetAccel.RegionCoverageFormat",
        HasPreparation ? VerifiedPrefixCount : RoutedPrefixCount,
        HasPreparation ? _preparation!.RequestedPrefixCount : PrefixCount);

    /// <summary>
    /// In preparation mode a session measurement label takes precedence over the stale label.
    /// </summary>
    public string MaturityText => HasPreparation
        ? HasSessionMeasurement ? Loc.Instance["NetAccel.SessionMeasurement"]
        : IsDirectStale || IsRelayStale ? Loc.Instance["NetAccel.PreparationStale"] : string.Empty
        : Mature ? string.Empty : Loc.Instance["NetAccel.RegionImmature"];

    public bool HasSessionMeasurement =>
        _preparation?.Direct is { HasRttUs: true, SessionValid: true };
    public bool HasPreparation => _preparation is not null;
    public bool IsOutsideLatencyLimit =>
        _preparation?.CompletionReason == NetAccelPreparationReason.OutsideLatencyLimit;
    public uint SelectedRelayId => _preparation?.SelectedRelayId ?? BestRelayId;
    public uint BestMeasuredRelayId => _preparation?.BestMeasuredRelayId ?? BestRelayId;
    /// <summary>
    /// Counts verified prefixes on any relay, unlike PreparationStatusText, which also filters by
    /// selected relay and blocker.
    /// </summary>
    public uint VerifiedPrefixCount => (uint)(_preparation?.AppliedPrefixes.Count(prefix => prefix.Verified) ?? 0);
    /// <summary>
    /// The first via path whose relay matches the best measured relay; null when none matches, so
    /// relay values fall back to the row or zero.
    /// </summary>
    private NetAccelShortPathMeasurement? MeasuredVia =>
        _preparation?.Via.FirstOrDefault(path => path.RelayId == BestMeasuredRelayId)?.Measurement;
    /// <summary>
    /// Falls back to the row's direct RTT when the preparation has no direct measurement.
    /// </summary>
    private uint MeasuredDirectRttUs =>
        _preparation?.Direct?.RttUs ?? DirectRttUs;
    private uint MeasuredViaRttUs => MeasuredVia?.RttUs ?? BestRelayRttUs;
    /// <summary>
    /// Stale means an RTT exists that is neither fresh nor session-valid; CanDisplay may still show
    /// it if it is under 60 s old, dimmed by the opacity below.
    /// </summary>
    public bool IsDirectStale =>
        HasPreparation && _preparation!.Direct is { HasRttUs: true } direct && !direct.Fresh && !direct.SessionValid;
    public bool IsRelayStale =>
        HasPreparation && MeasuredVia is { HasRttUs: true } via && !via.Fresh && !via.SessionValid;
    public string PreparationStatusText
    {
        get
        {
            var prep = _preparation;
            if (prep is null) return string.Empty;
            // Any phase before Complete is reported by its phase text alone.
            if (prep.Phase != NetAccelPreparationPhase.Complete)
                return NetAccelPreparationText.Phase(prep.Phase);
            // Complete with no selected relay reports why no relay was chosen.
            if (prep.SelectedRelayId == 0)
                return NetAccelPreparationText.Reason(prep.CompletionReason);
            // Only prefixes on the selected relay with no install blocker count toward readiness.
            int verified = prep.AppliedPrefixes.Count(prefix =>
                prefix.Verified && prefix.RelayId == prep.SelectedRelayId
                && prefix.Blocker == NetAccelInstallBlocker.None);
            // For example, with 4 requested, 4 verified and 4 ready the result is Ready, 2
            // verified gives Partial, and 0 gives InstallPending; 0 requested is never ready.
            bool ready = prep.RequestedPrefixCount > 0
                && verified >= prep.RequestedPrefixCount
                && prep.ReadyPrefixCount >= prep.RequestedPrefixCount;
            return Loc.Instance[ready ? "NetAccel.PreparationReady"
                : verified > 0 ? "NetAccel.PreparationPartial"
                : "NetAccel.PreparationInstallPending"];
        }
    }
    public string InstallationText => HasPreparation
        ? NetAccelPreparationText.Blocker(_preparation!.InstallBlocker) : string.Empty;
    public string MeasurementDetailsText => HasPreparation
        ? Loc.Instance.Format("NetAccel.PreparationRepliesFormat",
            _preparation!.Direct?.RepliesReceived ?? 0, _preparation.Direct?.AttemptsSent ?? 0,
            MeasuredVia?.RepliesReceived ?? 0, MeasuredVia?.AttemptsSent ?? 0) : string.Empty;
    public string RelayMeasurementHint => HasPreparation && BestMeasuredRelayId != 0
        ? Loc.Instance.Format("NetAccel.PreparationMeasuredViaFormat", RelayName(BestMeasuredRelayId)) : string.Empty;
    /// <summary>
    /// Each relay carrying a verified prefix appears once, joined with a middle dot.
    /// </summary>
    public string AppliedRelayText => !HasPreparation ? string.Empty
        : string.Join(" · ", _preparation!.AppliedPrefixes.Where(prefix => prefix.Verified)
            .Select(prefix => prefix.RelayId).Distinct().Select(id =>
                Loc.Instance.Format("NetAccel.PreparationAppliedFormat", RelayName(id))));
    /// <summary>
    /// Empty parts are dropped; the raw blocker enum name is appended unless it is Unspecified or
    /// None.
    /// </summary>
    public string PreparationDetailsText => !HasPreparation ? string.Empty : string.Join(
        System.Environment.NewLine,
        new[] { MeasurementDetailsText, RelayMeasurementHint, AppliedRelayText, InstallationText,
            _preparation!.InstallBlocker is NetAccelInstallBlocker.Unspecified
            or NetAccelInstallBlocker.None
            ? string.Empty : _preparation.InstallBlocker.ToString() }
        .Where(text => text.Length > 0));
    public string UserChoiceText => HasUserRelay
        ? Loc.Instance.Format("NetAccel.FlowUserChoiceFormat",
            IsUserDirect ? Loc.Instance["NetAccel.FlowUserChoiceDirect"] : NameOf(UserRelayId, UserRelayName))
        : string.Empty;

    /// <summary>
    /// Resolves a name through the current lookup and applies the "#id" fallback.
    /// </summary>
    private string RelayName(uint id) => NameOf(id, _relayName?.Invoke(id) ?? string.Empty);

    /// <summary>
    /// For example, id 17 with an empty name gives "#17", formatted with the invariant culture so
    /// digits do not vary by locale.
    /// </summary>
    private static string NameOf(uint relayId, string name)
        => name.Length == 0 ? "#" + relayId.ToString(System.Globalization.CultureInfo.InvariantCulture) : name;

    /// <summary>
    /// Every computed property a view binds to must be listed here, or bindings keep the value from
    /// before Update.
    /// </summary>
    private void RaiseDerived()
    {
        OnPropertyChanged(nameof(HasMeasurement));
        OnPropertyChanged(nameof(HasDirect));
        OnPropertyChanged(nameof(HasRelayMeasurement));
        OnPropertyChanged(nameof(IsRelayDecided));
        OnPropertyChanged(nameof(IsRouted));
        OnPropertyChanged(nameof(IsUserDirect));
        OnPropertyChanged(nameof(DirectRttText));
        OnPropertyChanged(nameof(RelayRttText));
        OnPropertyChanged(nameof(GainUs));
        OnPropertyChanged(nameof(GainText));
        OnPropertyChanged(nameof(IsGainPositive));
        OnPropertyChanged(nameof(DecisionText));
        OnPropertyChanged(nameof(ReasonText));
        OnPropertyChanged(nameof(SourceText));
        OnPropertyChanged(nameof(CoverageText));
        OnPropertyChanged(nameof(MaturityText));
        OnPropertyChanged(nameof(UserChoiceText));
        OnPropertyChanged(nameof(HasPreparation));
        OnPropertyChanged(nameof(IsOutsideLatencyLimit));
        OnPropertyChanged(nameof(HasSessionMeasurement));
        OnPropertyChanged(nameof(SelectedRelayId));
        OnPropertyChanged(nameof(BestMeasuredRelayId));
        OnPropertyChanged(nameof(VerifiedPrefixCount));
        OnPropertyChanged(nameof(IsDirectStale));
        OnPropertyChanged(nameof(IsRelayStale));
        OnPropertyChanged(nameof(DirectMeasurementOpacity));
        OnPropertyChanged(nameof(RelayMeasurementOpacity));
        OnPropertyChanged(nameof(PreparationStatusText));
        OnPropertyChanged(nameof(InstallationText));
        OnPropertyChanged(nameof(MeasurementDetailsText));
        OnPropertyChanged(nameof(RelayMeasurementHint));
        OnPropertyChanged(nameof(AppliedRelayText));
        OnPropertyChanged(nameof(PreparationDetailsText));
    }
    /// <summary>
    /// Stale values stay visible at 0.45 opacity instead of being hidden.
    /// </summary>
    public double DirectMeasurementOpacity => IsDirectStale ? 0.45 : 1.0;
    public double RelayMeasurementOpacity => IsRelayStale ? 0.45 : 1.0;

    /// Direct and relay RTT belong to the same request round. Once either
    /// transport leaves its validity window, retain it as history rather than
    /// subtracting a fresh RTT from an old one.
    internal bool CanShowGain => HasDirect && HasRelayMeasurement && !IsDirectStale && !IsRelayStale;

    /// <summary>
    /// Displayable when an RTT exists and the path is session-valid, fresh or at most 60000 ms old;
    /// for example, a non-fresh age of 45000 shows and 61000 does not.
    /// </summary>
    private static bool CanDisplay(NetAccelShortPathMeasurement? path) =>
        path is { HasRttUs: true } && (path.SessionValid || path.Fresh
            || (path.HasAgeMs && path.AgeMs <= 60000));
}
