/*
 * Holds the display state of one relay for the account details view. Data arrives from two
 * sources: UpdateCatalog takes a catalog row with load, sample time and metrics status, and the
 * constructor or Update takes a live relay record plus an optional target flow leg. UpdateCatalog
 * raises notifications for load data only when it changes. Update goes through the generated
 * setters and then calls RaiseDerived for every computed text and flag. RefreshCatalogFreshness
 * can be called with the current clock to turn an old "current" sample into "stale".
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Network;

/// <summary>Account 詳情中的中繼狀態；量測值和鐘錶 stale 分別保留。</summary>
public sealed partial class NetAccelRelayRow : ObservableObject
{
    /// <summary>
    /// Unix milliseconds of the catalog load sample. When it is null, RefreshCatalogFreshness never
    /// marks the row stale.
    /// </summary>
    private long? _loadSampleAt;
    /// <summary>
    /// Only UpdateCatalog sets this, and Update never clears it. While it is true, TunnelText shows
    /// the catalog wording ahead of every setup or tunnel state.
    /// </summary>
    private bool _catalogOnly;

    /// <summary>
    /// Either null or a finite value of zero or more. Values above 100 are kept here and are
    /// clamped only for the bar.
    /// </summary>
    public double? LoadPercent { get; private set; }
    /// <summary>
    /// Uses the rounded DisplayedLoad with at most one decimal in the current culture: 42.35 gives
    /// "42.4%" and 50.0 gives "50%".
    /// </summary>
    public string LoadText => DisplayedLoad is { } load
        ? $"{load.ToString("0.#", System.Globalization.CultureInfo.CurrentCulture)}%"
        : Presentation.Localization.Loc.Instance["Account.RelayMetrics.unknown"];
    /// <summary>
    /// Bands are taken from the rounded value, so 50.04 becomes 50.0 and falls in Low, while 80.05
    /// becomes 80.1 and falls in High.
    /// </summary>
    public NetAccelRelayLoadBand LoadBand => DisplayedLoad switch
    {
        not { } => NetAccelRelayLoadBand.Unknown,
        <= 50 => NetAccelRelayLoadBand.Low,
        <= 80 => NetAccelRelayLoadBand.Medium,
        _ => NetAccelRelayLoadBand.High
    };
    /// <summary>
    /// A load of 130 fills the bar at 100, and an unknown load shows as 0.
    /// </summary>
    public double LoadBarValue => Math.Clamp(DisplayedLoad ?? 0, 0, 100);
    /// <summary>
    /// A "stale" status still shows the load. Only "unknown" hides it, even when LoadPercent has a
    /// value.
    /// </summary>
    private double? DisplayedLoad =>
        LoadPercent is { } load && MetricsStatus != "unknown"
            ? Math.Round(load, 1, MidpointRounding.AwayFromZero)
            : null;

    /// <summary>
    /// hasNativeConfig decides whether TunnelText falls back to the catalog-only wording.
    /// </summary>
    public void UpdateCatalog(RelayCatalogRow row, DateTimeOffset now, bool hasNativeConfig)
    {
        Candidate = row.Candidate;
        _catalogOnly = !hasNativeConfig;
        Name = row.Name;
        // A missing, NaN, infinite or negative load becomes null, so it shows as unknown.
        double? normalizedLoad = row.HasLoadPercent &&
            double.IsFinite(row.LoadPercent) && row.LoadPercent >= 0
            ? row.LoadPercent
            : null;
        // The old value is compared before it is overwritten, so load notifications are raised
        // only on a real change; null against null counts as unchanged.
        bool loadChanged = LoadPercent != normalizedLoad;
        LoadPercent = normalizedLoad;
        _loadSampleAt = row.HasSampledAtUnixMs ? row.SampledAtUnixMs : null;
        // Any other status, including an empty string, becomes "unknown".
        string normalizedMetricsStatus = row.MetricsStatus is "current" or "stale"
            ? row.MetricsStatus
            : "unknown";
        bool metricsStatusChanged = MetricsStatus != normalizedMetricsStatus;
        MetricsStatus = normalizedMetricsStatus;
        // Runs after the new status is stored, so a catalog "current" with an old sample turns
        // "stale" at once and raises its own notification.
        RefreshCatalogFreshness(now);
        if (loadChanged) OnPropertyChanged(nameof(LoadPercent));
        if (metricsStatusChanged) OnPropertyChanged(nameof(MetricsStatus));
        // LoadText, LoadBand and LoadBarValue read both LoadPercent and MetricsStatus, so a change
        // in either refreshes all three.
        if (loadChanged || metricsStatusChanged)
        {
            OnPropertyChanged(nameof(LoadText));
            OnPropertyChanged(nameof(LoadBand));
            OnPropertyChanged(nameof(LoadBarValue));
        }
        // Always raised, because TunnelText depends on Candidate and _catalogOnly, and neither of
        // them is tracked for changes.
        OnPropertyChanged(nameof(Candidate));
        OnPropertyChanged(nameof(TunnelText));
    }

    /// <summary>
    /// Can only downgrade "current" to "stale", never the reverse. Example: now 1,000,040,000 ms
    /// and sample 1,000,000,000 ms gives an age of 40,000, which is over 30,000, so the row becomes
    /// stale. A sample time in the future gives a negative age and is also marked stale.
    /// </summary>
    public void RefreshCatalogFreshness(DateTimeOffset now)
    {
        if (MetricsStatus == "current" &&
            _loadSampleAt is { } sampleAt)
        {
            long sampleAge = now.ToUnixTimeMilliseconds() - sampleAt;
            if (sampleAge < 0 || sampleAge > 30_000)
            {
                MetricsStatus = "stale";
                OnPropertyChanged(nameof(MetricsStatus));
            }
        }
    }

    /// <summary>
    /// Always one of "current", "stale" or "unknown".
    /// </summary>
    public string MetricsStatus { get; private set; } = "unknown";
    /// <summary>
    /// Stays true until a catalog row says otherwise.
    /// </summary>
    public bool Candidate { get; private set; } = true;
    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _endpoint = string.Empty;

    [ObservableProperty]
    private long _lastHandshakeUnixMs;

    [ObservableProperty]
    private uint _legRttUs;

    [ObservableProperty]
    private uint _legLossPermille;

    [ObservableProperty]
    private uint _sampleCount;

    /// <summary>隧道資料路徑狀態。</summary>
    [ObservableProperty]
    private bool _tunnelUp;

    /// <summary>檢驗 handshake 是否真正承載加密封包；非有效值按 unknown 呈現。</summary>
    [ObservableProperty]
    private NetAccelTunnelCarry _tunnelCarry;

    [ObservableProperty]
    private bool _active;

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private uint _targetRttUs;

    [ObservableProperty]
    private uint _targetLossPermille;

    [ObservableProperty]
    private uint _targetSampleCount;

    [ObservableProperty]
    private uint _targetDirectRttUs;

    [ObservableProperty]
    private NetAccelEvidence _targetEvidence;

    [ObservableProperty]
    private string _targetEvidenceRegion = string.Empty;

    [ObservableProperty]
    private ErrorCode _setupError;

    [ObservableProperty]
    private bool _recoveryPending;

    [ObservableProperty]
    private uint _setupRetriesRemaining;

    [ObservableProperty]
    private NetAccelSetupStage _setupStage;

    [ObservableProperty]
    private uint _setupAttempts;

    [ObservableProperty]
    private long _setupLastErrorUnixMs;

    [ObservableProperty]
    private int? _setupNativeErrorCode;

    public NetAccelRelayRow(
        NetAccelRelay relay,
        bool isSelected,
        NetAccelFlowLeg? targetLeg = null,
        uint targetDirectRttUs = 0,
        NetAccelEvidence targetEvidence = NetAccelEvidence.Unspecified,
        string targetEvidenceRegion = "")
    {
        // Fixed at construction; Update never changes it.
        RelayId = relay.RelayId;
        Update(relay, isSelected, targetLeg, targetDirectRttUs, targetEvidence, targetEvidenceRegion);
    }

    public uint RelayId { get; }

    /// <summary>
    /// The generated setters raise notifications only for values that changed. RaiseDerived then
    /// notifies every computed property unconditionally.
    /// </summary>
    public void Update(
        NetAccelRelay relay,
        bool isSelected,
        NetAccelFlowLeg? targetLeg = null,
        uint targetDirectRttUs = 0,
        NetAccelEvidence targetEvidence = NetAccelEvidence.Unspecified,
        string targetEvidenceRegion = "")
    {
        SetupError = relay.SetupError;
        RecoveryPending = relay.RecoveryPending;
        SetupRetriesRemaining = relay.SetupRetriesRemaining;
        SetupStage = relay.SetupStage;
        SetupAttempts = relay.SetupAttempts;
        SetupLastErrorUnixMs = relay.SetupLastErrorUnixMs;
        // Null when the relay carries no native error code, and SetupDetailText then shows "—".
        SetupNativeErrorCode = relay.HasSetupNativeErrorCode ? relay.SetupNativeErrorCode : null;
        Name = relay.Name;
        Endpoint = relay.Endpoint;
        LastHandshakeUnixMs = relay.LastHandshakeUnixMs;
        LegRttUs = relay.LegRttUs;
        LegLossPermille = relay.LegLossPermille;
        SampleCount = relay.SampleCount;
        TunnelUp = relay.TunnelUp;
        TunnelCarry = relay.TunnelCarry;
        Active = relay.Active;
        IsSelected = isSelected;
        // With no target leg, every target field resets to zero, Unspecified or empty, and the
        // passed direct RTT, evidence and region are ignored.
        TargetRttUs = targetLeg?.RelayRttUs ?? 0;
        TargetLossPermille = targetLeg?.RelayLossPermille ?? 0;
        TargetSampleCount = targetLeg?.SampleCount ?? 0;
        TargetDirectRttUs = targetLeg == null ? 0 : targetDirectRttUs;
        TargetEvidence = targetLeg == null ? NetAccelEvidence.Unspecified : targetEvidence;
        TargetEvidenceRegion = targetLeg == null ? string.Empty : targetEvidenceRegion;
        RaiseDerived();
    }

    /// <summary>
    /// A sample count of zero means the leg RTT is shown as not measured.
    /// </summary>
    public bool HasMeasurement => SampleCount != 0;
    /// <summary>
    /// Falls back to the masked endpoint, or to the unknown text when the endpoint is empty too.
    /// </summary>
    public string NameText => Name.Length != 0 ? Name : EndpointText;
    public string EndpointText => Endpoint.Length != 0
        ? NetAccelFormat.MaskedEndpoint(Endpoint)
        : Presentation.Localization.Loc.Instance["NetAccel.Unknown"];
    public string LegRttText => NetAccelFormat.Milliseconds(LegRttUs, HasMeasurement);
    /// <summary>
    /// Reads the wall clock when the property is read, but the UI is told to re-read it only when
    /// RaiseDerived runs.
    /// </summary>
    public string HandshakeText => NetAccelFormat.HandshakeAge(
        LastHandshakeUnixMs,
        DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    /// <summary>
    /// Checked in order: catalog-only, cleanup pending, setup error, waiting for authority, waiting
    /// for handshake, then the carry state. An inactive relay shows the inactive wording.
    /// </summary>
    public string TunnelText
    {
        get
        {
            if (_catalogOnly) return Presentation.Localization.Loc.Instance[
                Candidate ? "Account.RelayWaitingAuthority" : "Account.RelayAvailable"];
            if (RecoveryPending) return Presentation.Localization.Loc.Instance["Account.RelayCleanup"];
            // With no retries left the row shows exhausted; otherwise the remaining count goes
            // into the failure text.
            if (SetupError != ErrorCode.Unspecified)
                return SetupRetriesRemaining == 0
                    ? Presentation.Localization.Loc.Instance["Account.RelayExhausted"]
                    : Presentation.Localization.Loc.Instance.Format(
                        "Account.RelaySetupFailed", SetupRetriesRemaining);
            if (Active && SetupStage == NetAccelSetupStage.WaitingAuthority)
                return Presentation.Localization.Loc.Instance["Account.RelayWaitingAuthority"];
            if (Active && SetupStage == NetAccelSetupStage.Ready && !TunnelUp)
                return Presentation.Localization.Loc.Instance["Account.RelayWaitingHandshake"];
            string stateKey = Active ? TunnelCarry switch
            {
                NetAccelTunnelCarry.Carrying => "NetAccel.RelayTunnelCarrying",
                NetAccelTunnelCarry.HandshakeOnly => "NetAccel.RelayTunnelHandshakeOnly",
                NetAccelTunnelCarry.Down => "NetAccel.RelayTunnelDown",
                _ => "NetAccel.RelayTunnelUnknown"
            } : "NetAccel.RelayTunnelInactive";
            return Presentation.Localization.Loc.Instance[stateKey];
        }
    }
    /// <summary>
    /// The stage name is built into a localization key. A missing native code or error time shows
    /// "—", and the error time is shown in local short format.
    /// </summary>
    public string SetupDetailText => SetupStage == NetAccelSetupStage.Unspecified
        ? string.Empty
        : Presentation.Localization.Loc.Instance.Format(
            "Account.RelaySetupDetail",
            Presentation.Localization.Loc.Instance[$"Account.RelayStage.{SetupStage}"],
            SetupAttempts,
            SetupNativeErrorCode?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "—",
            SetupLastErrorUnixMs is > 0
                ? DateTimeOffset.FromUnixTimeMilliseconds(SetupLastErrorUnixMs).ToLocalTime().ToString("g")
                : "—");
    public bool HasTargetMeasurement => TargetSampleCount != 0;
    /// <summary>
    /// The relay RTT goes through DisplayedRelayRttUs only when there are target samples; otherwise
    /// 0 is passed with the not-measured flag.
    /// </summary>
    public string TargetRttText =>
        NetAccelFormat.Milliseconds(HasTargetMeasurement ? NetAccelFormat.DisplayedRelayRttUs(TargetRttUs) : 0, HasTargetMeasurement);
    public bool IsTargetRegionEvidence => TargetEvidence == NetAccelEvidence.RegionBeacon;
    public string TargetSummaryText => IsTargetRegionEvidence
        ? Presentation.Localization.Loc.Instance.Format("NetAccel.RelayTargetRegionFormat", TargetRttText, TargetEvidenceRegion)
        : Presentation.Localization.Loc.Instance.Format("NetAccel.RelayTargetFormat", TargetRttText);
    /// <summary>
    /// A gain needs both a measured target and a non-zero direct RTT to compare against.
    /// </summary>
    public bool HasTargetGain => HasTargetMeasurement && TargetDirectRttUs != 0;
    public long TargetGainUs => HasTargetGain
        ? NetAccelFormat.DisplayedGainUs(TargetDirectRttUs, TargetRttUs)
        : 0;
    public string TargetGainText => NetAccelFormat.SignedMilliseconds(TargetGainUs, HasTargetGain);
    /// <summary>
    /// Switching is allowed only to an active relay with its tunnel up that is not already
    /// selected, has no cleanup pending and has no setup error.
    /// </summary>
    public bool CanSwitch => Active && TunnelUp && !IsSelected && !RecoveryPending &&
        SetupError == ErrorCode.Unspecified;

    /// <summary>
    /// These properties have no generated notifications of their own. The load properties are left
    /// out here because they depend only on catalog data.
    /// </summary>
    private void RaiseDerived()
    {
        OnPropertyChanged(nameof(CanSwitch));
        OnPropertyChanged(nameof(HasMeasurement));
        OnPropertyChanged(nameof(NameText));
        OnPropertyChanged(nameof(EndpointText));
        OnPropertyChanged(nameof(LegRttText));
        OnPropertyChanged(nameof(HandshakeText));
        OnPropertyChanged(nameof(TunnelText));
        OnPropertyChanged(nameof(HasTargetMeasurement));
        OnPropertyChanged(nameof(TargetRttText));
        OnPropertyChanged(nameof(IsTargetRegionEvidence));
        OnPropertyChanged(nameof(TargetSummaryText));
        OnPropertyChanged(nameof(HasTargetGain));
        OnPropertyChanged(nameof(TargetGainUs));
        OnPropertyChanged(nameof(TargetGainText));
        OnPropertyChanged(nameof(SetupDetailText));
    }
}
