/*
 * Holds every localization key as a string constant, plus static methods that turn an enum value
 * into a key. The constants are dotted resource keys grouped by UI area, and each dotted stem
 * marks a family of keys. Four builders for the contract's resource-protection enums pick a
 * constant through a switch expression with a discard arm. Every other builder appends the value's
 * name after a fixed stem. The class holds no state and does no lookup or formatting itself. Calls
 * can come in any order, and the same argument always yields an equal string. The using directives
 * bring in the enum types the builders take.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Telemetry;
using SoldaZa.Presentation.Tweaks;
using SoldaZa.Presentation.Widget;

namespace SoldaZa.Presentation.Localization;

/// Every locale key, named once. Views bind these constants rather than repeating a
/// 40-character literal per control.
///
/// The per-member lookups (`ForTweakTitle` and the other `For…` methods) build a key from the
/// member name; the resource-protection lookups map each known member to its own key and fall
/// back to the matching `Unspecified` key.
public static class LocKeys
{
    // Fixed keys ----------------------------------------------------------
    public const string UpdateCurrentVersion = "Update.CurrentVersion";
    /// <summary>
    /// Each value is the exact key the translation resources are looked up by, so editing a string
    /// orphans its existing translations even though every binding still compiles. Renaming only
    /// the constant is harmless. The dotted value is what must stay stable.
    /// </summary>
    public const string UpdateNewVersion = "Update.NewVersion";
    /// <summary>
    /// The Update.* keys form one family with UpdateCurrentVersion and UpdateNewVersion above.
    /// These are const fields, so C# copies each value into every compiled call site. An assembly
    /// that refers to one keeps the old string until it is rebuilt, so a changed value and its
    /// resource entry have to ship together with every assembly that uses the constant.
    /// </summary>
    public const string UpdateSettingsNotification = "Update.SettingsNotification";
    public const string UpdateNotChecked = "Update.NotChecked";
    /// <summary>
    /// Nav.Widget is declared among the Update and Widget keys, not with the other Nav.* constants
    /// below. Where a constant is declared has no effect. Only the string is used as the key, so
    /// Nav.Widget belongs to the same dotted Nav family in the resources as Nav.Overview and
    /// Nav.Settings.
    /// </summary>
    public const string NavWidget = "Nav.Widget";
    /// <summary>
    /// The fixed Widget.* keys share the Widget stem with the builders ForWidgetMetric,
    /// ForWidgetTableRow, ForWidgetState and ForWidgetBoostState. None of the fixed values in this
    /// block starts with Widget.Metric., Widget.Table., Widget.State. or Widget.Boost. As a result,
    /// no enum member name passed to those builders can produce one of these keys and show its
    /// text.
    /// </summary>
    public const string WidgetTitle = "Widget.Title";
    public const string WidgetOpenMain = "Widget.OpenMain";
    public const string WidgetClose = "Widget.Close";
    public const string WidgetWindowFailed = "Widget.WindowFailed";
    public const string WidgetSubtitle = "Widget.Subtitle";
    public const string WidgetEnable = "Widget.Enable";
    /// <summary>
    /// The .Description suffix is a literal part of this fixed string, the same shape that
    /// ForWidgetMetricDescription builds for metrics. Widget.Enable and Widget.Enable.Description
    /// are two independent resource entries. Renaming or removing one leaves the other in place,
    /// and each needs its own translation.
    /// </summary>
    public const string WidgetEnableDescription = "Widget.Enable.Description";
    public const string WidgetAlwaysOnTop = "Widget.AlwaysOnTop";
    public const string WidgetAlwaysOnTopDescription = "Widget.AlwaysOnTop.Description";
    /// <summary>
    /// Nothing in this class ties this key to a timer or an interval value. The period in the
    /// constant name is only part of the identifier. The text shown comes entirely from the
    /// resource entry, so changing a refresh period elsewhere does not change this key or its text.
    /// </summary>
    public const string WidgetRefreshEveryTwoSeconds = "Widget.RefreshEveryTwoSeconds";
    /// <summary>
    /// Worked check against ForWidgetMetric: the character after "Widget.Metric" is 's' in this
    /// value and '.' in every key that ForWidgetMetric builds. No WidgetMetric member name can
    /// therefore turn "Widget.Metric." plus a name into "Widget.Metrics.Title", and the two
    /// families stay apart.
    /// </summary>
    public const string WidgetMetricsTitle = "Widget.Metrics.Title";
    public const string WidgetFontTitle = "Widget.Font.Title";
    public const string WidgetEmptySelection = "Widget.EmptySelection";
    public const string WidgetResetPlacement = "Widget.ResetPlacement";
    public const string WidgetResetPlacementDescription = "Widget.ResetPlacement.Description";
    public const string WidgetSaveFailed = "Widget.SaveFailed";
    /// <summary>
    /// Responsiveness.Detail and the two temperature detail keys after it are fixed strings, each
    /// with a trailing .Detail segment under its own name. They are not built from WidgetMetric
    /// member names. Adding a metric neither creates nor requires keys of this shape, and these
    /// three have to be kept by hand.
    /// </summary>
    public const string WidgetResponsivenessDetail = "Widget.Responsiveness.Detail";
    public const string WidgetTemperature1mDetail = "Widget.Temperature1m.Detail";
    public const string WidgetTemperature10mDetail = "Widget.Temperature10m.Detail";
    /// <summary>
    /// Freemium.RecoveryPending is a stem key with six sub-keys below it: Restart, Journal, Target,
    /// System, Game and Relay. Lookup goes by the exact string, so the stem and each sub-key are
    /// separate resource entries. Translating the stem does not supply any of the six.
    /// </summary>
    public const string FreemiumRecoveryPending = "Freemium.RecoveryPending";
    public const string FreemiumRecoveryPendingRestart = "Freemium.RecoveryPending.Restart";
    public const string FreemiumRecoveryPendingJournal = "Freemium.RecoveryPending.Journal";
    public const string FreemiumRecoveryPendingTarget = "Freemium.RecoveryPending.Target";
    public const string FreemiumRecoveryPendingSystem = "Freemium.RecoveryPending.System";
    public const string FreemiumRecoveryPendingGame = "Freemium.RecoveryPending.Game";
    /// <summary>
    /// This Freemium family is distinct from ResourceProtection.RecoveryPending and from
    /// ResourceProtection.Reason.PendingRecovery further down. The three strings differ, so
    /// changing the wording under one leaves the other two untouched, and each must exist in every
    /// locale where it is shown.
    /// </summary>
    public const string FreemiumRecoveryPendingRelay = "Freemium.RecoveryPending.Relay";
    /// <summary>
    /// The resource-protection keys below are the fixed targets of the For… switches at the end of
    /// the class. A key removed here breaks those mappings at compile time rather than at runtime.
    /// </summary>
    public const string ResourceProtectionTitle = "ResourceProtection.Title";
    /// <summary>
    /// ResourceProtection.Unknown and ResourceProtection.Unsupported are fixed top-level keys. None
    /// of the four For… switches returns them. ForResourceProtectionReason maps the Unsupported
    /// reason to ResourceProtection.Reason.Unsupported, so the two Unsupported texts are
    /// independent entries.
    /// </summary>
    public const string ResourceProtectionUnknown = "ResourceProtection.Unknown";
    public const string ResourceProtectionUnsupported = "ResourceProtection.Unsupported";
    /// <summary>
    /// LastUnknown and LastOperation sit directly under ResourceProtection, not under the Phase,
    /// Target, Outcome or Reason segments. No fallback arm of the switches resolves to them. Code
    /// that wants these texts has to name the constant itself.
    /// </summary>
    public const string ResourceProtectionLastUnknown = "ResourceProtection.LastUnknown";
    public const string ResourceProtectionLastOperation = "ResourceProtection.LastOperation";
    public const string ResourceProtectionRecoveryPending = "ResourceProtection.RecoveryPending";
    public const string ResourceProtectionOtherOwner = "ResourceProtection.OtherOwner";
    public const string ResourceProtectionDetails = "ResourceProtection.Details";
    public const string ResourceProtectionHint = "ResourceProtection.Hint";
    public const string ResourceProtectionPolicy = "ResourceProtection.Policy";
    /// <summary>
    /// The eleven keys from ResourceProtection.Title through ResourceProtection.Evidence are the
    /// only ResourceProtection keys that none of the four For… methods returns. Every Phase,
    /// Target, Outcome and Reason key below, including each Unspecified fallback, is the result of
    /// exactly one switch arm.
    /// </summary>
    public const string ResourceProtectionEvidence = "ResourceProtection.Evidence";
    /// <summary>
    /// Phase.Unspecified is the fallback key that ForResourceProtectionPhase returns for the
    /// contract's unspecified value and for any phase value it has no arm for. It must therefore
    /// have a translation in every locale.
    /// </summary>
    public const string ResourceProtectionPhaseUnspecified = "ResourceProtection.Phase.Unspecified";
    /// <summary>
    /// Each Phase key pairs with one arm of ForResourceProtectionPhase: seven named phases plus the
    /// Unspecified fallback, eight keys in all. Traced example: the Restoring phase matches its arm
    /// and returns "ResourceProtection.Phase.Restoring". A numeric value with no arm falls to the
    /// discard arm and returns the Unspecified key.
    /// </summary>
    public const string ResourceProtectionPhaseOff = "ResourceProtection.Phase.Off";
    public const string ResourceProtectionPhaseApplying = "ResourceProtection.Phase.Applying";
    public const string ResourceProtectionPhaseActive = "ResourceProtection.Phase.Active";
    public const string ResourceProtectionPhasePartial = "ResourceProtection.Phase.Partial";
    public const string ResourceProtectionPhaseRestoring = "ResourceProtection.Phase.Restoring";
    /// <summary>
    /// Phase.RestorePending and Outcome.RestorePending further down share the trailing name but are
    /// separate strings, reached from different switches. Translating one does not cover the other,
    /// and editing one leaves the other's text unchanged.
    /// </summary>
    public const string ResourceProtectionPhaseRestorePending = "ResourceProtection.Phase.RestorePending";
    public const string ResourceProtectionPhaseFailed = "ResourceProtection.Phase.Failed";
    /// <summary>
    /// Target.Unspecified is the fallback key that ForResourceProtectionTarget returns for anything
    /// other than the four named targets.
    /// </summary>
    public const string ResourceProtectionTargetUnspecified = "ResourceProtection.Target.Unspecified";
    /// <summary>
    /// There are four Target keys, one for each named arm of ForResourceProtectionTarget, or five
    /// counting the Unspecified fallback. The trailing segment copies the contract member name only
    /// by convention. The switch, not the name, decides which constant a value returns.
    /// </summary>
    public const string ResourceProtectionTargetWindowsSearch = "ResourceProtection.Target.WindowsSearch";
    public const string ResourceProtectionTargetSysMain = "ResourceProtection.Target.SysMain";
    public const string ResourceProtectionTargetDefender = "ResourceProtection.Target.Defender";
    public const string ResourceProtectionTargetDeliveryOptimization = "ResourceProtection.Target.DeliveryOptimization";
    /// <summary>
    /// Outcome.Unspecified is the fallback key that ForResourceProtectionOutcome returns for any
    /// outcome without its own arm.
    /// </summary>
    public const string ResourceProtectionOutcomeUnspecified = "ResourceProtection.Outcome.Unspecified";
    /// <summary>
    /// Eight Outcome keys follow, matched one to one with the named arms of
    /// ForResourceProtectionOutcome. With the Unspecified fallback above, the Outcome family has
    /// nine keys. Without the discard arm, an unlisted value would make the switch expression throw
    /// a SwitchExpressionException at runtime instead of returning a key.
    /// </summary>
    public const string ResourceProtectionOutcomePending = "ResourceProtection.Outcome.Pending";
    public const string ResourceProtectionOutcomeApplied = "ResourceProtection.Outcome.Applied";
    public const string ResourceProtectionOutcomeAlreadyConfigured = "ResourceProtection.Outcome.AlreadyConfigured";
    public const string ResourceProtectionOutcomeSkipped = "ResourceProtection.Outcome.Skipped";
    public const string ResourceProtectionOutcomeFailed = "ResourceProtection.Outcome.Failed";
    public const string ResourceProtectionOutcomeRestored = "ResourceProtection.Outcome.Restored";
    /// <summary>
    /// Outcome.ExternalChange and Reason.ExternalChange are distinct strings under different
    /// segments. A status that carries both an outcome and a reason of that name resolves to two
    /// separate entries. The two texts can be worded differently and must be translated separately.
    /// </summary>
    public const string ResourceProtectionOutcomeExternalChange = "ResourceProtection.Outcome.ExternalChange";
    public const string ResourceProtectionOutcomeRestorePending = "ResourceProtection.Outcome.RestorePending";
    /// <summary>
    /// Reason.Unspecified is the fallback key for unmapped reasons. Reason.None, just below, is a
    /// separate key used when the contract explicitly reports no reason.
    /// </summary>
    public const string ResourceProtectionReasonUnspecified = "ResourceProtection.Reason.Unspecified";
    public const string ResourceProtectionReasonNone = "ResourceProtection.Reason.None";
    /// <summary>
    /// The thirteen keys from Unsupported through WindowsError are each returned by exactly one arm
    /// of ForResourceProtectionReason. Together with None and the Unspecified fallback, the Reason
    /// family has fifteen keys.
    /// </summary>
    public const string ResourceProtectionReasonUnsupported = "ResourceProtection.Reason.Unsupported";
    public const string ResourceProtectionReasonManagedPolicy = "ResourceProtection.Reason.ManagedPolicy";
    public const string ResourceProtectionReasonActiveDependents = "ResourceProtection.Reason.ActiveDependents";
    public const string ResourceProtectionReasonServiceBusy = "ResourceProtection.Reason.ServiceBusy";
    public const string ResourceProtectionReasonAccessDenied = "ResourceProtection.Reason.AccessDenied";
    public const string ResourceProtectionReasonTimeout = "ResourceProtection.Reason.Timeout";
    public const string ResourceProtectionReasonReadBackMismatch = "ResourceProtection.Reason.ReadBackMismatch";
    public const string ResourceProtectionReasonJournalUnavailable = "ResourceProtection.Reason.JournalUnavailable";
    public const string ResourceProtectionReasonExternalChange = "ResourceProtection.Reason.ExternalChange";
    public const string ResourceProtectionReasonCancelled = "ResourceProtection.Reason.Cancelled";
    public const string ResourceProtectionReasonEntitlementRejected = "ResourceProtection.Reason.EntitlementRejected";
    public const string ResourceProtectionReasonPendingRecovery = "ResourceProtection.Reason.PendingRecovery";
    /// <summary>
    /// WindowsError is only a key. Nothing in this class carries an error number with it, so any
    /// code-specific detail in the displayed text has to be supplied wherever the text is
    /// formatted.
    /// </summary>
    public const string ResourceProtectionReasonWindowsError = "ResourceProtection.Reason.WindowsError";
    /// <summary>
    /// The NetAccel keys start here and continue in several blocks below, grouped by second
    /// segment: Ui, Prep, Quick, Overview, flat NetAccel names, Log and Session. ForNetAccelStatus
    /// and ForNetAccelReason build under NetAccel.Status. and NetAccel.Reason., and no fixed
    /// NetAccel value starts with either of those stems.
    /// </summary>
    public const string NetAccelUiTargetProbe = "NetAccel.Ui.TargetProbe";
    public const string NetAccelUiComparedRelay = "NetAccel.Ui.ComparedRelay";
    public const string NetAccelUiLoading = "NetAccel.Ui.Loading";
    public const string NetAccelUiWaitingGame = "NetAccel.Ui.WaitingGame";
    /// <summary>
    /// A constant name ending in Format gets no special handling here. This class returns the key
    /// string only, and filling any placeholders in the looked-up text happens where the text is
    /// used. A translation that changes the placeholders has to match what that caller passes.
    /// </summary>
    public const string NetAccelUiPreparedGameFormat = "NetAccel.Ui.PreparedGameFormat";
    public const string NetAccelUiWaitingConnection = "NetAccel.Ui.WaitingConnection";
    public const string NetAccelUiRelayActive = "NetAccel.Ui.RelayActive";
    public const string NetAccelUiDirectActive = "NetAccel.Ui.DirectActive";
    public const string NetAccelUiRelayPath = "NetAccel.Ui.RelayPath";
    public const string NetAccelUiDirectPath = "NetAccel.Ui.DirectPath";
    /// <summary>
    /// The Prep segment groups the texts of one flow. These keys are separate from the
    /// NetAccel.Preparation* keys further down, where Preparation is followed directly by a word
    /// with no dot. "NetAccel.Prep.Ready" and "NetAccel.PreparationReady" are therefore two
    /// unrelated entries.
    /// </summary>
    public const string NetAccelPrepPreparing = "NetAccel.Prep.Preparing";
    public const string NetAccelPrepReady = "NetAccel.Prep.Ready";
    public const string NetAccelPrepFailed = "NetAccel.Prep.Failed";
    public const string NetAccelPrepStarting = "NetAccel.Prep.Starting";
    public const string NetAccelPrepDiscovering = "NetAccel.Prep.Discovering";
    public const string NetAccelPrepConnecting = "NetAccel.Prep.Connecting";
    /// <summary>
    /// Measuring and MeasuringFormat are two entries, one plain and one with a Format suffix. This
    /// class does not choose between them. The choice is made by the code that shows the text, so
    /// both need translations if either can appear.
    /// </summary>
    public const string NetAccelPrepMeasuringFormat = "NetAccel.Prep.MeasuringFormat";
    public const string NetAccelPrepMeasuring = "NetAccel.Prep.Measuring";
    public const string NetAccelPrepStartingMeasurement = "NetAccel.Prep.StartingMeasurement";
    public const string NetAccelPrepFailedMeasurement = "NetAccel.Prep.FailedMeasurement";
    public const string NetAccelPrepNotReadyYet = "NetAccel.Prep.NotReadyYet";
    public const string NetAccelPrepStartGame = "NetAccel.Prep.StartGame";
    public const string NetAccelPrepReadyRelayNote = "NetAccel.Prep.ReadyRelayNote";
    public const string NetAccelPrepReadyDirectNote = "NetAccel.Prep.ReadyDirectNote";
    public const string NetAccelPrepReadyPartialNote = "NetAccel.Prep.ReadyPartialNote";
    public const string NetAccelPrepReadyNoTargetNote = "NetAccel.Prep.ReadyNoTargetNote";
    public const string NetAccelPrepFailedDiscovery = "NetAccel.Prep.FailedDiscovery";
    public const string NetAccelPrepFailedConnection = "NetAccel.Prep.FailedConnection";
    public const string NetAccelPrepFailedStart = "NetAccel.Prep.FailedStart";
    public const string NetAccelPrepAwaitingAuthority = "NetAccel.Prep.AwaitingAuthority";
    public const string NetAccelPrepFailedNote = "NetAccel.Prep.FailedNote";
    public const string NetAccelPrepObservationStopped = "NetAccel.Prep.ObservationStopped";
    public const string NetAccelPrepObservationStoppedTitle = "NetAccel.Prep.ObservationStoppedTitle";
    public const string NetAccelPrepObservationStoppedNote = "NetAccel.Prep.ObservationStoppedNote";
    public const string NetAccelPrepFailedAuthority = "NetAccel.Prep.FailedAuthority";
    public const string NetAccelPrepFailedAuthorityNote = "NetAccel.Prep.FailedAuthorityNote";
    public const string NetAccelPrepRetry = "NetAccel.Prep.Retry";
    public const string NetAccelPrepPercentFormat = "NetAccel.Prep.PercentFormat";
    public const string NetAccelPrepProgressName = "NetAccel.Prep.ProgressName";
    /// <summary>
    /// The Quick segment repeats several words also used under Prep: Starting, Preparing, Ready,
    /// Failed and Measuring. Because the prefix differs, each word is a separate entry in each
    /// family, and the two families can be worded independently.
    /// </summary>
    public const string NetAccelQuickStarting = "NetAccel.Quick.Starting";
    public const string NetAccelQuickPreparing = "NetAccel.Quick.Preparing";
    public const string NetAccelQuickPreparingFormat = "NetAccel.Quick.PreparingFormat";
    public const string NetAccelQuickReady = "NetAccel.Quick.Ready";
    public const string NetAccelQuickFailed = "NetAccel.Quick.Failed";
    public const string NetAccelQuickActive = "NetAccel.Quick.Active";
    public const string NetAccelQuickDirect = "NetAccel.Quick.Direct";
    public const string NetAccelQuickWaitingConnection = "NetAccel.Quick.WaitingConnection";
    public const string NetAccelQuickMeasuring = "NetAccel.Quick.Measuring";
    /// <summary>
    /// These Ui keys continue the NetAccel.Ui family declared near the top of this class. Two
    /// constants with the same value would share one resource entry and one text. A new key
    /// therefore has to be checked against every NetAccel.Ui value in this class, not just the ones
    /// declared near it.
    /// </summary>
    public const string NetAccelUiYourPc = "NetAccel.Ui.YourPc";
    public const string NetAccelUiGameServer = "NetAccel.Ui.GameServer";
    public const string NetAccelUiTargetMeasurement = "NetAccel.Ui.TargetMeasurement";
    /// <summary>
    /// The NetAccel.Overview keys are a different family from the Overview.* hardware keys below,
    /// because the first segment differs. For the same reason, "NetAccel.Overview.NoService" and
    /// the flat "NetAccel.NoService" further down are two distinct entries.
    /// </summary>
    public const string NetAccelOverviewImprovementFormat = "NetAccel.Overview.ImprovementFormat";
    public const string NetAccelOverviewTargetFormat = "NetAccel.Overview.TargetFormat";
    public const string NetAccelOverviewNoService = "NetAccel.Overview.NoService";
    public const string NetAccelOverviewReadLost = "NetAccel.Overview.ReadLost";
    public const string NetAccelUiAutomaticPolicy = "NetAccel.Ui.AutomaticPolicy";
    public const string NetAccelUiRecommendedNext = "NetAccel.Ui.RecommendedNext";
    public const string NetAccelUiRecommendedPinned = "NetAccel.Ui.RecommendedPinned";
    public const string NetAccelUiRecommendedInUse = "NetAccel.Ui.RecommendedInUse";
    public const string NetAccelUiLiveRouteNoGain = "NetAccel.Ui.LiveRouteNoGain";
    public const string NetAccelUiLiveRouteProbeLoss = "NetAccel.Ui.LiveRouteProbeLoss";
    public const string NetAccelUiRegionsCount = "NetAccel.Ui.RegionsCount";
    public const string NetAccelUiRegionsOutsideLimit = "NetAccel.Ui.RegionsOutsideLimit";
    /// <summary>
    /// The six filter labels (All, Ready, Direct, Unmeasured, Outside, Preparing) are separate
    /// fixed keys. No builder produces them from an enum, so a new filter needs a new constant here
    /// and a matching resource entry.
    /// </summary>
    public const string NetAccelUiFilterAll = "NetAccel.Ui.FilterAll";
    public const string NetAccelUiFilterReady = "NetAccel.Ui.FilterReady";
    public const string NetAccelUiFilterDirect = "NetAccel.Ui.FilterDirect";
    public const string NetAccelUiFilterUnmeasured = "NetAccel.Ui.FilterUnmeasured";
    public const string NetAccelUiFilterOutside = "NetAccel.Ui.FilterOutside";
    public const string NetAccelUiFilterPreparing = "NetAccel.Ui.FilterPreparing";
    public const string NetAccelUiSearch = "NetAccel.Ui.Search";
    public const string NetAccelUiNoMatches = "NetAccel.Ui.NoMatches";
    public const string NetAccelUiSubtitle = "NetAccel.Ui.Subtitle";
    public const string NetAccelUiDiagnostics = "NetAccel.Ui.Diagnostics";
    public const string NetAccelUiDetails = "NetAccel.Ui.Details";
    public const string NetAccelUiClose = "NetAccel.Ui.Close";
    public const string NetAccelUiDecision = "NetAccel.Ui.Decision";
    public const string NetAccelUiCurrentPath = "NetAccel.Ui.CurrentPath";
    public const string NetAccelUiSource = "NetAccel.Ui.Source";
    public const string NetAccelUiRegionPolicy = "NetAccel.Ui.RegionPolicy";
    public const string NetAccelUiRegionPolicyHint = "NetAccel.Ui.RegionPolicyHint";
    public const string NetAccelUiSelectRegion = "NetAccel.Ui.SelectRegion";
    public const string NetAccelUiSelectFlow = "NetAccel.Ui.SelectFlow";
    public const string NetAccelUiSelectRelay = "NetAccel.Ui.SelectRelay";
    public const string NetAccelUiAdvanced = "NetAccel.Ui.Advanced";
    public const string NetAccelUiPreparation = "NetAccel.Ui.Preparation";
    public const string NetAccelUiConnectionSettings = "NetAccel.Ui.ConnectionSettings";
    public const string NetAccelUiSnapshotRefresh = "NetAccel.Ui.SnapshotRefresh";
    public const string NetAccelUiSnapshotRefreshHint = "NetAccel.Ui.SnapshotRefreshHint";
    public const string NetAccelUiRelayHealthHint = "NetAccel.Ui.RelayHealthHint";
    public const string NetAccelUiDisplayConvention = "NetAccel.Ui.DisplayConvention";
    public const string LanguageLabel = "Language.Label";
    /// <summary>
    /// The five Tray keys (Show, Exit, BalloonTitle, BalloonText, Tooltip) have no builder. Each
    /// must exist in the resources under exactly this value. Because they are consts, an edited
    /// value reaches referencing assemblies only after they are rebuilt.
    /// </summary>
    public const string TrayShow = "Tray.Show";
    public const string TrayExit = "Tray.Exit";
    public const string TrayBalloonTitle = "Tray.BalloonTitle";
    public const string TrayBalloonText = "Tray.BalloonText";
    public const string TrayTooltip = "Tray.Tooltip";
    /// <summary>
    /// The Nav.* keys here, together with Nav.Widget above and Nav.Assistant further down, make up
    /// the Nav family. They are all fixed strings, so the set of navigation keys is exactly the set
    /// of constants declared. Nothing derives it from an enum.
    /// </summary>
    public const string NavOverview = "Nav.Overview";
    public const string NavProcessTuning = "Nav.ProcessTuning";
    public const string NavWindowsTuning = "Nav.WindowsTuning";
    public const string NavNetworkTuning = "Nav.NetworkTuning";
    public const string NavMonitoring = "Nav.Monitoring";
    public const string NavSettings = "Nav.Settings";

    // Global shell actions ------------------------------------------------
    public const string ShellQuickBoostTitle = "Shell.QuickBoostTitle";
    /// <summary>
    /// The fixed Shell.* keys and the ShellAction.* keys built by ForShellStatus differ in their
    /// first segment. "Shell." is not a prefix of "ShellAction.", because the sixth character is
    /// '.' in one and 'A' in the other. No ShellActionStatus member can therefore land on one of
    /// these keys.
    /// </summary>
    public const string ShellQuickNetTitle = "Shell.QuickNetTitle";
    public const string ShellQuickOn = "Shell.QuickOn";
    public const string ShellQuickOff = "Shell.QuickOff";
    public const string ShellQuickNetHint = "Shell.QuickNetHint";

    // Overview / hardware ---------------------------------------------------
    public const string OverviewHardwareUnknown = "Overview.HardwareUnknown";
    /// <summary>
    /// The Overview.* keys are hardware and clock texts. Overview.HardwareUnknown, Monitor.Unknown,
    /// Net.Unknown and NetAccel.Unknown are four distinct unknown-value entries, so each area's
    /// unknown text is translated on its own.
    /// </summary>
    public const string OverviewCpuTopologyFormat = "Overview.CpuTopologyFormat";
    public const string OverviewCpuThreadsFormat = "Overview.CpuThreadsFormat";
    public const string OverviewCpuHybridFormat = "Overview.CpuHybridFormat";
    public const string OverviewGpuDriverFormat = "Overview.GpuDriverFormat";

    /// <summary>
    /// The clock keys split into value formats (Peak through MemoryOffset) and seven ClockOffset
    /// keys (SkippedUserHigher through RangeEmpty). The offset keys are fixed constants, not names
    /// built from an enum, so a new case needs a new constant here.
    /// </summary>
    public const string OverviewClockPeakFormat = "Overview.ClockPeakFormat";
    public const string OverviewClockBaseFormat = "Overview.ClockBaseFormat";
    public const string OverviewClockRatioFormat = "Overview.ClockRatioFormat";
    public const string OverviewClockMemoryFormat = "Overview.ClockMemoryFormat";
    public const string OverviewClockOverclockFormat = "Overview.ClockOverclockFormat";
    public const string OverviewClockCoreOffsetFormat = "Overview.ClockCoreOffsetFormat";
    public const string OverviewClockMemoryOffsetFormat = "Overview.ClockMemoryOffsetFormat";
    public const string OverviewClockOffsetSkippedUserHigher = "Overview.ClockOffsetSkippedUserHigher";
    public const string OverviewClockOffsetUserIntervened = "Overview.ClockOffsetUserIntervened";
    public const string OverviewClockOffsetThermalReverted = "Overview.ClockOffsetThermalReverted";
    public const string OverviewClockOffsetReverted = "Overview.ClockOffsetReverted";
    public const string OverviewClockOffsetRestorePending = "Overview.ClockOffsetRestorePending";
    public const string OverviewClockOffsetDriverRefused = "Overview.ClockOffsetDriverRefused";
    public const string OverviewClockOffsetRangeEmpty = "Overview.ClockOffsetRangeEmpty";
    /// <summary>
    /// The temperature hints come as two separate keys, one for the Cpu and one for the Gpu, next
    /// to a single average format key. Wording one hint does not affect the other.
    /// </summary>
    public const string OverviewTemperatureAverageFormat = "Overview.TemperatureAverageFormat";
    public const string OverviewTemperatureCpuHint = "Overview.TemperatureCpuHint";
    public const string OverviewTemperatureGpuHint = "Overview.TemperatureGpuHint";

    // Activity log action badges ------------------------------------------
    public const string LogActionPriority = "Log.ActionPriority";
    /// <summary>
    /// Most Log.Action badge keys put the action name directly after Action with no dot, as in
    /// "Log.ActionCpuSets". LogActionLocalAlert in the local-alert block is
    /// "Log.Action.LocalAlert", with a dot. Its resource entry must use that exact dotted form;
    /// "Log.ActionLocalAlert" will not match it.
    /// </summary>
    public const string LogActionCpuSets = "Log.ActionCpuSets";
    public const string LogActionAffinity = "Log.ActionAffinity";
    public const string LogActionIoPriority = "Log.ActionIoPriority";
    public const string LogActionMemoryPriority = "Log.ActionMemoryPriority";
    public const string LogActionEfficiencyMode = "Log.ActionEfficiencyMode";
    public const string LogActionGpuPriority = "Log.ActionGpuPriority";
    public const string LogActionTrimMemory = "Log.ActionTrimMemory";
    public const string LogActionMemoryManual = "Log.ActionMemoryManual";
    public const string LogActionMemoryAuto = "Log.ActionMemoryAuto";
    public const string LogActionUltraBoost = "Log.ActionUltraBoost";
    public const string LogActionGpuCalibration = "Log.ActionGpuCalibration";
    public const string LogActionTerminate = "Log.ActionTerminate";
    public const string LogActionRules = "Log.ActionRules";
    /// <summary>
    /// LogRulesTarget is declared among the action badges, but its value is "Log.RulesTarget", not
    /// a Log.Action key. A prefix match on "Log.Action" does not include it.
    /// </summary>
    public const string LogRulesTarget = "Log.RulesTarget";
    public const string LogActionReveal = "Log.ActionReveal";
    public const string LogActionCopy = "Log.ActionCopy";
    public const string LogActionGpuPreference = "Log.ActionGpuPreference";
    public const string LogActionClose = "Log.ActionClose";
    public const string LogActionRestart = "Log.ActionRestart";
    public const string LogActionRestartElevated = "Log.ActionRestartElevated";
    public const string LogActionExclude = "Log.ActionExclude";
    public const string LogActionCopyRules = "Log.ActionCopyRules";
    public const string LogActionPasteRules = "Log.ActionPasteRules";
    public const string LogActionRemoveRules = "Log.ActionRemoveRules";
    public const string LogActionBoost = "Log.ActionBoost";
    public const string LogActionPreventSleep = "Log.ActionPreventSleep";
    public const string LogActionPerformanceMode = "Log.ActionPerformanceMode";
    public const string LogActionBoostMode = "Log.ActionBoostMode";
    public const string LogActionBoostPlan = "Log.ActionBoostPlan";
    public const string LogActionPowerProfile = "Log.ActionPowerProfile";
    /// <summary>
    /// LogActionDrift ends this block, and the badge family continues with LogActionAssistant and
    /// LogActionLocalAlert further down. Every badge key is a fixed constant. There is no builder
    /// that takes an action enum.
    /// </summary>
    public const string LogActionDrift = "Log.ActionDrift";

    // Dashboard clipboard summaries -----------------------------------------
    public const string ClipboardSummaryFormat = "Clipboard.SummaryFormat";

    // Drawer ----------------------------------------------------------------
    public const string DrawerStateUnknown = "Drawer.StateUnknown";
    /// <summary>
    /// StateUnknown, StateOn and StateOff are three Drawer entries. They are separate from Row.Yes
    /// and Row.No, from NetAccel.On and NetAccel.Off, and from Shell.QuickOn and Shell.QuickOff.
    /// The same word used in different areas is translated per key.
    /// </summary>
    public const string DrawerStateOn = "Drawer.StateOn";
    public const string DrawerStateOff = "Drawer.StateOff";
    public const string DrawerCommandLineUnavailable = "Drawer.CommandLineUnavailable";
    public const string DrawerGroupPower = "Drawer.GroupPower";
    public const string DrawerPowerSchemeUnnamed = "Drawer.PowerSchemeUnnamed";
    /// <summary>
    /// EffectExpiresFormat and EffectNoExpiry are fixed Drawer keys. The per-kind effect names come
    /// from ForEffectKind under the separate top-level Effect. stem. No Drawer value starts with
    /// that stem, so the two families cannot share an entry.
    /// </summary>
    public const string DrawerEffectExpiresFormat = "Drawer.EffectExpiresFormat";
    public const string DrawerEffectNoExpiry = "Drawer.EffectNoExpiry";
    /// <summary>
    /// The three Command.* keys are declared after the Drawer block. As with every constant here,
    /// the order of declarations has no effect on lookup. Only the dotted value matters.
    /// </summary>
    public const string CommandPriorityLabel = "Command.PriorityLabel";
    public const string CommandApplyPriority = "Command.ApplyPriority";
    public const string CommandLeaseLabel = "Command.LeaseLabel";

    /// <summary>
    /// There are five Cpu.* keys. Cpu.ClearSelection and Tweaks.ClearSelection are separate entries
    /// under different first segments, so each area's wording for the same action is set
    /// independently.
    /// </summary>
    public const string CpuSectionLabel = "Cpu.SectionLabel";
    public const string CpuPerformancePreset = "Cpu.PerformancePreset";
    public const string CpuEfficiencyPreset = "Cpu.EfficiencyPreset";
    public const string CpuClearSelection = "Cpu.ClearSelection";
    public const string CpuApplySets = "Cpu.ApplySets";

    /// <summary>
    /// The 22 keys under Proc.Header run from Pid to ParentPid. Monitor.Header.Pid,
    /// Monitor.Header.Threads and Monitor.Header.WorkingSet further down are separate entries for
    /// the same words, so each grid's header text is translated on its own.
    /// </summary>
    public const string ProcHeaderPid = "Proc.Header.Pid";
    public const string ProcHeaderName = "Proc.Header.Name";
    public const string ProcHeaderUser = "Proc.Header.User";
    public const string ProcHeaderRules = "Proc.Header.Rules";
    public const string ProcHeaderPriority = "Proc.Header.Priority";
    public const string ProcHeaderCpuSet = "Proc.Header.CpuSet";
    public const string ProcHeaderAffinity = "Proc.Header.Affinity";
    public const string ProcHeaderCpuPercent = "Proc.Header.CpuPercent";
    public const string ProcHeaderCpuAvgPercent = "Proc.Header.CpuAvgPercent";
    public const string ProcHeaderGpuPercent = "Proc.Header.GpuPercent";
    public const string ProcHeaderThreads = "Proc.Header.Threads";
    public const string ProcHeaderCpuTime = "Proc.Header.CpuTime";
    public const string ProcHeaderIoDelta = "Proc.Header.IoDelta";
    public const string ProcHeaderNetDown = "Proc.Header.NetDown";
    public const string ProcHeaderNetUp = "Proc.Header.NetUp";
    public const string ProcHeaderIoPriority = "Proc.Header.IoPriority";
    public const string ProcHeaderMemoryPriority = "Proc.Header.MemoryPriority";
    public const string ProcHeaderHandles = "Proc.Header.Handles";
    public const string ProcHeaderElevated = "Proc.Header.Elevated";
    public const string ProcHeaderWorkingSet = "Proc.Header.WorkingSet";
    public const string ProcHeaderPrivateBytes = "Proc.Header.PrivateBytes";
    public const string ProcHeaderParentPid = "Proc.Header.ParentPid";
    /// <summary>
    /// ProcRuleMatch and ProcRuleMatchTip sit directly under Proc, outside Proc.Header. By their
    /// values they are not part of the header family, and a prefix match on "Proc.Header." leaves
    /// them out.
    /// </summary>
    public const string ProcRuleMatch = "Proc.RuleMatch";
    public const string ProcRuleMatchTip = "Proc.RuleMatchTip";

    /// <summary>
    /// The Rules keys split into panel keys, an editor family under Rules.Editor and headers under
    /// Rules.Header. Rules.Header.Name and Proc.Header.Name, and likewise the two Priority and
    /// CpuSet headers, are separate entries.
    /// </summary>
    public const string RulesPanelTitle = "Rules.PanelTitle";
    public const string RulesLoad = "Rules.Load";
    public const string RulesApply = "Rules.Apply";
    public const string RulesNewFromSelected = "Rules.NewFromSelected";
    public const string RulesNew = "Rules.New";
    public const string RulesEditorNameLabel = "Rules.Editor.NameLabel";
    public const string RulesEditorPathLabel = "Rules.Editor.PathLabel";
    public const string RulesEditorPriorityLabel = "Rules.Editor.PriorityLabel";
    public const string RulesEditorEnabled = "Rules.Editor.Enabled";
    public const string RulesEditorManageCpuSets = "Rules.Editor.ManageCpuSets";
    public const string RulesEditorSave = "Rules.Editor.Save";
    public const string RulesEditorDelete = "Rules.Editor.Delete";
    public const string RulesHeaderName = "Rules.Header.Name";
    public const string RulesHeaderPriority = "Rules.Header.Priority";
    public const string RulesHeaderCpuSet = "Rules.Header.CpuSet";
    /// <summary>
    /// The Row keys are cell texts rather than headers. Row.Yes and Row.No are one pair, and
    /// Monitor.LimitedYes and Monitor.LimitedNo further down are a different pair with their own
    /// entries.
    /// </summary>
    public const string RowYes = "Row.Yes";
    public const string RowNo = "Row.No";
    public const string RowProcessNameUnknown = "Row.ProcessNameUnknown";
    public const string RowSystemIdleProcess = "Row.SystemIdleProcess";
    public const string RowAnyPath = "Row.AnyPath";
    public const string RowDontTouch = "Row.DontTouch";
    public const string RowResetCpuSets = "Row.ResetCpuSets";
    /// <summary>
    /// The seven Optimization labels (Priority through GpuPriority) share words with Log.Action
    /// badges and Proc.Header columns of similar names. Each family has its own entries, so a
    /// shared word in the constant name does not make two keys share text.
    /// </summary>
    public const string OptimizationPriority = "Optimization.Priority";
    public const string OptimizationCpuSets = "Optimization.CpuSets";
    public const string OptimizationAffinity = "Optimization.Affinity";
    public const string OptimizationIoPriority = "Optimization.IoPriority";
    public const string OptimizationMemoryPriority = "Optimization.MemoryPriority";
    public const string OptimizationEfficiency = "Optimization.Efficiency";
    public const string OptimizationGpuPriority = "Optimization.GpuPriority";
    public const string OptimizationTip = "Optimization.Tip";

    // Activity log lines ---------------------------------------------------
    public const string StatusConnecting = "Status.Connecting";
    /// <summary>
    /// The Status keys are activity-log lines. Most actions have a Set or Done key paired with a
    /// Failed key, such as Status.PrioritySet and Status.PriorityFailed. Some add Empty, Partial or
    /// FirstError variants. The pairing is only a naming pattern, and nothing in this class
    /// enforces it.
    /// </summary>
    public const string StatusWatching = "Status.Watching";
    public const string StatusReconnected = "Status.Reconnected";
    public const string StatusAutoRefreshFailed = "Status.AutoRefreshFailed";
    /// <summary>
    /// SelectedState has two narrower variants below, UnknownPriority and DefaultCores. They are
    /// whole separate keys, not suffixes added at runtime, so each needs its own translation.
    /// </summary>
    public const string StatusSelectedState = "Status.SelectedState";
    public const string StatusSelectedStateUnknownPriority = "Status.SelectedStateUnknownPriority";
    public const string StatusSelectedStateDefaultCores = "Status.SelectedStateDefaultCores";
    public const string StatusStateReadFailed = "Status.StateReadFailed";
    public const string StatusPrioritySet = "Status.PrioritySet";
    public const string StatusPriorityFailed = "Status.PriorityFailed";
    public const string StatusCpuSetsSet = "Status.CpuSetsSet";
    public const string StatusCpuSetsReset = "Status.CpuSetsReset";
    public const string StatusCpuSetsFailed = "Status.CpuSetsFailed";
    public const string StatusAffinityEmpty = "Status.AffinityEmpty";
    public const string StatusAffinitySet = "Status.AffinitySet";
    public const string StatusAffinityFailed = "Status.AffinityFailed";
    public const string StatusIoPrioritySet = "Status.IoPrioritySet";
    public const string StatusIoPriorityFailed = "Status.IoPriorityFailed";
    public const string StatusMemoryPrioritySet = "Status.MemoryPrioritySet";
    public const string StatusMemoryPriorityFailed = "Status.MemoryPriorityFailed";
    public const string StatusEfficiencyModeSet = "Status.EfficiencyModeSet";
    public const string StatusEfficiencyModeFailed = "Status.EfficiencyModeFailed";
    public const string StatusEfficiencyPriorityUnchanged = "Status.EfficiencyPriorityUnchanged";
    public const string StatusGpuPrioritySet = "Status.GpuPrioritySet";
    public const string StatusGpuPriorityFailed = "Status.GpuPriorityFailed";
    public const string StatusTrimMemoryDone = "Status.TrimMemoryDone";
    public const string StatusTrimMemoryFailed = "Status.TrimMemoryFailed";
    public const string StatusTerminateDone = "Status.TerminateDone";
    public const string StatusTerminateFailed = "Status.TerminateFailed";
    public const string StatusRulesLoaded = "Status.RulesLoaded";
    public const string StatusRulesLoadFailed = "Status.RulesLoadFailed";
    public const string StatusRuleDraftReady = "Status.RuleDraftReady";
    public const string StatusRuleSaved = "Status.RuleSaved";
    public const string StatusRuleSaveFailed = "Status.RuleSaveFailed";
    public const string StatusRuleDeleted = "Status.RuleDeleted";
    public const string StatusRuleDeleteFailed = "Status.RuleDeleteFailed";
    /// <summary>
    /// Applying rules has four outcome keys: Empty, Applied, AppliedFirstError and Failed. The
    /// choice among them is made where the result is known. This class only names them.
    /// </summary>
    public const string StatusRulesApplyEmpty = "Status.RulesApplyEmpty";
    public const string StatusRulesApplied = "Status.RulesApplied";
    public const string StatusRulesAppliedFirstError = "Status.RulesAppliedFirstError";
    public const string StatusRulesApplyFailed = "Status.RulesApplyFailed";
    public const string StatusRevealDone = "Status.RevealDone";
    public const string StatusRevealFailed = "Status.RevealFailed";
    public const string StatusCopyDone = "Status.CopyDone";
    public const string StatusCopyEmpty = "Status.CopyEmpty";
    public const string StatusCopyFailed = "Status.CopyFailed";
    public const string StatusGpuPreferenceSet = "Status.GpuPreferenceSet";
    public const string StatusGpuPreferenceFailed = "Status.GpuPreferenceFailed";
    public const string StatusCloseRequested = "Status.CloseRequested";
    public const string StatusCloseFailed = "Status.CloseFailed";
    public const string StatusRestartDone = "Status.RestartDone";
    /// <summary>
    /// Restart reporting is split into five keys: Done, WithCommandLine, ImageOnly, RelaunchFailed
    /// and Failed. Drawer.CommandLineUnavailable is a separate key under another family, even
    /// though its wording is related.
    /// </summary>
    public const string StatusRestartWithCommandLine = "Status.RestartWithCommandLine";
    public const string StatusRestartImageOnly = "Status.RestartImageOnly";
    public const string StatusRestartRelaunchFailed = "Status.RestartRelaunchFailed";
    public const string StatusRestartFailed = "Status.RestartFailed";
    public const string StatusExcludeSaved = "Status.ExcludeSaved";
    public const string StatusExcludeFailed = "Status.ExcludeFailed";
    public const string StatusCopyRulesDone = "Status.CopyRulesDone";
    public const string StatusCopyRulesEmpty = "Status.CopyRulesEmpty";
    public const string StatusPasteRulesDone = "Status.PasteRulesDone";
    public const string StatusPasteRulesEmpty = "Status.PasteRulesEmpty";
    /// <summary>
    /// Pasting rules has six outcome keys (Done, Empty, Invalid, TooMany, FirstError, Failed).
    /// Copying has two and removing has three. Each is its own entry, and the count of outcomes is
    /// fixed by the constants declared here.
    /// </summary>
    public const string StatusPasteRulesInvalid = "Status.PasteRulesInvalid";
    public const string StatusPasteRulesTooMany = "Status.PasteRulesTooMany";
    public const string StatusPasteRulesFirstError = "Status.PasteRulesFirstError";
    public const string StatusPasteRulesFailed = "Status.PasteRulesFailed";
    public const string StatusRemoveRulesDone = "Status.RemoveRulesDone";
    public const string StatusRemoveRulesEmpty = "Status.RemoveRulesEmpty";
    public const string StatusRemoveRulesFailed = "Status.RemoveRulesFailed";
    public const string StatusBoostApplied = "Status.BoostApplied";
    public const string StatusBoostFailed = "Status.BoostFailed";
    public const string StatusPreventSleepSet = "Status.PreventSleepSet";
    public const string StatusPreventSleepFailed = "Status.PreventSleepFailed";
    public const string StatusPerformanceModeSet = "Status.PerformanceModeSet";
    public const string StatusPerformanceModeFailed = "Status.PerformanceModeFailed";
    public const string StatusBoostModeSet = "Status.BoostModeSet";
    public const string StatusBoostModeFailed = "Status.BoostModeFailed";
    public const string StatusGpuOverclockFailed = "Status.GpuOverclockFailed";
    /// <summary>
    /// The Status.Boost keys are all fixed. The top-level Boost. keys from ForBoostDuration start
    /// with "Boost." rather than "Status.", so a BoostDuration member name can never produce one of
    /// these status keys.
    /// </summary>
    public const string StatusBoostSessionStarted = "Status.BoostSessionStarted";
    public const string StatusBoostPlanApplied = "Status.BoostPlanApplied";
    public const string StatusBoostPlanFailed = "Status.BoostPlanFailed";
    public const string StatusBoostPlanPartial = "Status.BoostPlanPartial";
    public const string StatusBoostCapacityFull = "Status.BoostCapacityFull";
    public const string StatusBoostLeaseSuspended = "Status.BoostLeaseSuspended";
    public const string StatusBoostRecordingStarted = "Status.BoostRecordingStarted";
    public const string StatusBoostOrphansRecovered = "Status.BoostOrphansRecovered";
    /// <summary>
    /// JournalQuarantined and JournalUnwritable use the same words as Tweaks.StoreQuarantined and
    /// Tweaks.StoreUnwritable further down. The keys are separate, and so are their texts.
    /// </summary>
    public const string StatusBoostJournalQuarantined = "Status.BoostJournalQuarantined";
    public const string StatusBoostJournalUnwritable = "Status.BoostJournalUnwritable";
    public const string StatusPowerProfileSet = "Status.PowerProfileSet";
    public const string StatusPowerProfileFailed = "Status.PowerProfileFailed";
    public const string StatusPowerProfilesLoaded = "Status.PowerProfilesLoaded";
    public const string StatusPowerProfilesFailed = "Status.PowerProfilesFailed";
    public const string StatusEffectsLoaded = "Status.EffectsLoaded";
    public const string StatusEffectsEmpty = "Status.EffectsEmpty";
    public const string StatusEffectsFailed = "Status.EffectsFailed";
    /// <summary>
    /// The Tweaks status lines form three progress sequences. The scan sequence has four keys:
    /// Scanning, Scanned, ScanPartial and ScanFailed. The apply sequence has six, Applying through
    /// ApplyFailed, and the revert sequence has five, Reverting through RevertFailed.
    /// Status.TweaksScanning and Tweaks.Scanning further down are separate entries.
    /// </summary>
    public const string StatusTweaksScanning = "Status.TweaksScanning";
    public const string StatusTweaksScanned = "Status.TweaksScanned";
    public const string StatusTweaksScanPartial = "Status.TweaksScanPartial";
    public const string StatusTweaksScanFailed = "Status.TweaksScanFailed";
    public const string StatusTweaksApplying = "Status.TweaksApplying";
    public const string StatusTweaksApplied = "Status.TweaksApplied";
    public const string StatusTweaksAppliedPartial = "Status.TweaksAppliedPartial";
    public const string StatusTweaksAppliedIneffective = "Status.TweaksAppliedIneffective";
    public const string StatusTweaksApplyCancelled = "Status.TweaksApplyCancelled";
    public const string StatusTweaksApplyFailed = "Status.TweaksApplyFailed";
    public const string StatusTweaksReverting = "Status.TweaksReverting";
    public const string StatusTweaksReverted = "Status.TweaksReverted";
    public const string StatusTweaksRevertedPartial = "Status.TweaksRevertedPartial";
    public const string StatusTweaksRevertCancelled = "Status.TweaksRevertCancelled";
    public const string StatusTweaksRevertFailed = "Status.TweaksRevertFailed";

    // Tweaks -----------------------------------------------------------------
    public const string TweaksModuleTitle = "Tweaks.ModuleTitle";
    /// <summary>
    /// The fixed Tweaks keys share the Tweaks stem with the builders below. Each fixed value either
    /// has no dot after its second segment, as in "Tweaks.SelectionFormat", or uses a segment no
    /// builder uses (Log, Lock, Warning). No fixed key can therefore equal a built one.
    /// </summary>
    public const string TweaksModuleSubtitle = "Tweaks.ModuleSubtitle";
    public const string TweaksCategoryAll = "Tweaks.CategoryAll";
    public const string TweaksScan = "Tweaks.Scan";
    public const string TweaksScanning = "Tweaks.Scanning";
    public const string TweaksRescan = "Tweaks.Rescan";
    public const string TweaksSelectRecommended = "Tweaks.SelectRecommended";
    public const string TweaksSelectRecommendedTip = "Tweaks.SelectRecommendedTip";
    public const string TweaksSelectAllFixable = "Tweaks.SelectAllFixable";
    public const string TweaksSelectAllFixableTip = "Tweaks.SelectAllFixableTip";
    public const string TweaksClearSelection = "Tweaks.ClearSelection";
    public const string TweaksClearSelectionTip = "Tweaks.ClearSelectionTip";
    public const string TweaksDetailTip = "Tweaks.DetailTip";
    public const string TweaksShowOnlyIssues = "Tweaks.ShowOnlyIssues";
    public const string TweaksNotScannedHint = "Tweaks.NotScannedHint";
    public const string TweaksEmptyFiltered = "Tweaks.EmptyFiltered";
    public const string TweaksSummaryFormat = "Tweaks.SummaryFormat";
    public const string TweaksSelectionFormat = "Tweaks.SelectionFormat";
    public const string TweaksSelectionEmpty = "Tweaks.SelectionEmpty";
    /// <summary>
    /// Worked check: this value is "Tweaks.GroupCountFormat", while ForTweakGroup builds
    /// "Tweaks.Group." plus a member name. The character after Group is 'C' here and '.' there, so
    /// no TweakGroupKind member can produce this key.
    /// </summary>
    public const string TweaksGroupCountFormat = "Tweaks.GroupCountFormat";
    public const string TweaksPremiumBadge = "Tweaks.PremiumBadge";
    public const string TweaksPremiumBadgeTip = "Tweaks.PremiumBadgeTip";
    /// <summary>
    /// RebootBadge and PendingRebootBadge are two badge keys. TweaksRebootPendingFormat further
    /// down orders the words differently and is a third, separate entry.
    /// </summary>
    public const string TweaksRebootBadge = "Tweaks.RebootBadge";
    public const string TweaksPendingRebootBadge = "Tweaks.PendingRebootBadge";
    public const string TweaksValuesHeader = "Tweaks.ValuesHeader";
    public const string TweaksHeaderTarget = "Tweaks.HeaderTarget";
    public const string TweaksHeaderPresence = "Tweaks.HeaderPresence";
    public const string TweaksHeaderCurrent = "Tweaks.HeaderCurrent";
    public const string TweaksHeaderDesired = "Tweaks.HeaderDesired";
    /// <summary>
    /// Only the key is returned here. Any error code shown next to the text is supplied by the
    /// caller, and this class neither formats nor checks it.
    /// </summary>
    public const string TweaksWin32CodeFormat = "Tweaks.Win32CodeFormat";
    public const string TweaksApply = "Tweaks.Apply";
    /// <summary>
    /// The apply confirmation has a title, three body variants (plain, Reboot and Sensitive) and
    /// Yes and No button keys. The body variant is chosen outside this class. Each variant must
    /// exist in every locale where the dialog can open.
    /// </summary>
    public const string TweaksApplyConfirmTitle = "Tweaks.ApplyConfirmTitle";
    public const string TweaksApplyConfirmFormat = "Tweaks.ApplyConfirmFormat";
    public const string TweaksApplyConfirmRebootFormat = "Tweaks.ApplyConfirmRebootFormat";
    public const string TweaksApplyConfirmSensitiveFormat = "Tweaks.ApplyConfirmSensitiveFormat";
    public const string TweaksApplyConfirmYes = "Tweaks.ApplyConfirmYes";
    public const string TweaksApplyConfirmNo = "Tweaks.ApplyConfirmNo";
    public const string TweaksApplyProgressFormat = "Tweaks.ApplyProgressFormat";
    public const string TweaksRebootPendingFormat = "Tweaks.RebootPendingFormat";
    /// <summary>
    /// The Tweaks.Log keys nest a Log segment inside Tweaks and are unrelated to the top-level
    /// Log.Action badges. Tweaks.Log.Batch and Log.ActionRules are separate entries.
    /// </summary>
    public const string TweaksLogBatch = "Tweaks.Log.Batch";
    public const string TweaksLogFailed = "Tweaks.Log.Failed";
    public const string TweaksRevert = "Tweaks.Revert";
    public const string TweaksRevertTip = "Tweaks.RevertTip";
    public const string TweaksRevertLastBatch = "Tweaks.RevertLastBatch";
    public const string TweaksLastBatchFormat = "Tweaks.LastBatchFormat";
    public const string TweaksRevertConfirmTitle = "Tweaks.RevertConfirmTitle";
    public const string TweaksRevertConfirmFormat = "Tweaks.RevertConfirmFormat";
    public const string TweaksRevertConfirmYes = "Tweaks.RevertConfirmYes";
    public const string TweaksLogReverted = "Tweaks.Log.Reverted";
    public const string TweaksStoreQuarantined = "Tweaks.StoreQuarantined";
    public const string TweaksStoreUnwritable = "Tweaks.StoreUnwritable";
    public const string TweaksOrphanBackupsFormat = "Tweaks.OrphanBackupsFormat";
    public const string TweaksWarningAccessibility = "Tweaks.Warning.Accessibility";
    /// <summary>
    /// The four Lock keys (NotScanned, NoService, NoRegistry, ScanFailed) are fixed constants. They
    /// do not come from TweakReason, whose member names build Tweaks.Reason.* keys instead.
    /// </summary>
    public const string TweaksLockNotScanned = "Tweaks.Lock.NotScanned";
    public const string TweaksLockNoService = "Tweaks.Lock.NoService";
    public const string TweaksLockNoRegistry = "Tweaks.Lock.NoRegistry";
    public const string TweaksLockScanFailed = "Tweaks.Lock.ScanFailed";

    // Optimization module --------------------------------------------------
    public const string NetAccelModuleTitle = "NetAccel.ModuleTitle";
    /// <summary>
    /// This is the flat NetAccel family, where the label comes right after "NetAccel.", as in
    /// "NetAccel.GainFormat". NetAccel.StatusHeader and NetAccel.StatusEyebrow have no dot after
    /// Status. They therefore stay apart from the "NetAccel.Status." keys built by
    /// ForNetAccelStatus.
    /// </summary>
    public const string NetAccelModuleSubtitle = "NetAccel.ModuleSubtitle";
    public const string NetAccelUnknown = "NetAccel.Unknown";
    public const string NetAccelMsFormat = "NetAccel.MsFormat";
    public const string NetAccelGainFormat = "NetAccel.GainFormat";
    public const string NetAccelHandshakeAgeFormat = "NetAccel.HandshakeAgeFormat";
    public const string NetAccelHandshakeNever = "NetAccel.HandshakeNever";
    public const string NetAccelRouteCountFormat = "NetAccel.RouteCountFormat";
    /// <summary>
    /// NetAccel.RouteOn and RouteOff here, and NetAccel.On and Off further down, are two different
    /// pairs. Each key needs its own translation, even where the wording is the same.
    /// </summary>
    public const string NetAccelRouteOn = "NetAccel.RouteOn";
    public const string NetAccelRouteOff = "NetAccel.RouteOff";
    public const string NetAccelErrorFormat = "NetAccel.ErrorFormat";
    public const string NetAccelStatusHeader = "NetAccel.StatusHeader";
    public const string NetAccelStatusEyebrow = "NetAccel.StatusEyebrow";
    public const string NetAccelEnableLabel = "NetAccel.EnableLabel";
    public const string NetAccelEnableTip = "NetAccel.EnableTip";
    public const string NetAccelGameLabel = "NetAccel.GameLabel";
    public const string NetAccelGameRunning = "NetAccel.GameRunning";
    public const string NetAccelGameStopped = "NetAccel.GameStopped";
    public const string NetAccelRoutesLabel = "NetAccel.RoutesLabel";
    public const string NetAccelHandshakeLabel = "NetAccel.HandshakeLabel";
    public const string NetAccelRelayLegLabel = "NetAccel.RelayLegLabel";
    public const string NetAccelEndpointLabel = "NetAccel.EndpointLabel";
    public const string NetAccelGainHeader = "NetAccel.GainHeader";
    public const string NetAccelDirectHeader = "NetAccel.DirectHeader";
    public const string NetAccelRelayHeader = "NetAccel.RelayHeader";
    public const string NetAccelTargetHeader = "NetAccel.TargetHeader";
    public const string NetAccelRouteHeader = "NetAccel.RouteHeader";
    public const string NetAccelFlowsTitle = "NetAccel.FlowsTitle";
    public const string NetAccelFlowsHint = "NetAccel.FlowsHint";
    public const string NetAccelFlowsEmpty = "NetAccel.FlowsEmpty";
    public const string NetAccelFlowsEmptyHint = "NetAccel.FlowsEmptyHint";
    public const string NetAccelRefresh = "NetAccel.Refresh";
    public const string NetAccelChartTitle = "NetAccel.ChartTitle";
    public const string NetAccelChartAutoTargetFormat = "NetAccel.ChartAutoTargetFormat";
    public const string NetAccelChartPinnedTargetFormat = "NetAccel.ChartPinnedTargetFormat";
    public const string NetAccelChartComparisonFormat = "NetAccel.ChartComparisonFormat";
    public const string NetAccelChartMeasuredGainHeader = "NetAccel.ChartMeasuredGainHeader";
    public const string NetAccelChartSelectionHint = "NetAccel.ChartSelectionHint";
    public const string NetAccelChartDirectLegend = "NetAccel.ChartDirectLegend";
    public const string NetAccelChartRelayLegend = "NetAccel.ChartRelayLegend";
    public const string NetAccelChartEmpty = "NetAccel.ChartEmpty";
    public const string NetAccelChartTip = "NetAccel.ChartTip";
    public const string NetAccelChartEmptyHint = "NetAccel.ChartEmptyHint";
    public const string NetAccelRelaysTitle = "NetAccel.RelaysTitle";
    public const string NetAccelRelaysHint = "NetAccel.RelaysHint";
    public const string NetAccelRelaysEmpty = "NetAccel.RelaysEmpty";
    public const string NetAccelRelayNameHeader = "NetAccel.RelayNameHeader";
    /// <summary>
    /// Tunnel state has six keys: Up, Down, Carrying, HandshakeOnly and Unknown here, and Inactive
    /// a few lines further down. They are fixed constants, and no enum value maps to them
    /// automatically.
    /// </summary>
    public const string NetAccelRelayTunnelUp = "NetAccel.RelayTunnelUp";
    public const string NetAccelRelayTunnelDown = "NetAccel.RelayTunnelDown";
    public const string NetAccelRelayTunnelCarrying = "NetAccel.RelayTunnelCarrying";
    public const string NetAccelRelayTunnelHandshakeOnly = "NetAccel.RelayTunnelHandshakeOnly";
    public const string NetAccelRelayTunnelUnknown = "NetAccel.RelayTunnelUnknown";
    public const string NetAccelFlowMeasuring = "NetAccel.FlowMeasuring";
    public const string NetAccelFlowDarkNoRegion = "NetAccel.FlowDarkNoRegion";
    public const string NetAccelFlowDarkNoBeaconFormat = "NetAccel.FlowDarkNoBeaconFormat";
    public const string NetAccelFlowRegionEvidenceFormat = "NetAccel.FlowRegionEvidenceFormat";
    public const string NetAccelFlowBestMeasuredRelayFormat = "NetAccel.FlowBestMeasuredRelayFormat";
    public const string NetAccelFlowsTip = "NetAccel.FlowsTip";
    public const string NetAccelFlowActiveTarget = "NetAccel.FlowActiveTarget";
    public const string NetAccelFlowPinnedTarget = "NetAccel.FlowPinnedTarget";
    public const string NetAccelFlowSelectAsActiveTarget = "NetAccel.FlowSelectAsActiveTarget";
    /// <summary>
    /// The relay variant is a Format key and the direct variant is a plain key. They are two
    /// separate entries, and the code that shows them chooses between them.
    /// </summary>
    public const string NetAccelFlowSwitchToRelayFormat = "NetAccel.FlowSwitchToRelayFormat";
    public const string NetAccelFlowSwitchToDirect = "NetAccel.FlowSwitchToDirect";
    public const string NetAccelRelaySwitchNow = "NetAccel.RelaySwitchNow";
    public const string NetAccelFlowUserChoiceHeader = "NetAccel.FlowUserChoiceHeader";
    public const string NetAccelFlowUserChoiceFormat = "NetAccel.FlowUserChoiceFormat";
    public const string NetAccelFlowUserChoiceDirect = "NetAccel.FlowUserChoiceDirect";
    public const string NetAccelFlowClearChoice = "NetAccel.FlowClearChoice";
    public const string NetAccelFlowClearChoiceHint = "NetAccel.FlowClearChoiceHint";
    /// <summary>
    /// The switch confirmation has its own Body, Accept and Cancel keys. It does not reuse the
    /// Confirm.* family or the Tweaks confirm buttons, so each dialog's button texts are translated
    /// separately.
    /// </summary>
    public const string NetAccelSwitchConfirmBody = "NetAccel.SwitchConfirmBody";
    public const string NetAccelSwitchConfirmAccept = "NetAccel.SwitchConfirmAccept";
    public const string NetAccelSwitchConfirmCancel = "NetAccel.SwitchConfirmCancel";
    public const string NetAccelSwitchTargetRelayFormat = "NetAccel.SwitchTargetRelayFormat";
    public const string NetAccelSwitchTargetDirectFormat = "NetAccel.SwitchTargetDirectFormat";
    public const string NetAccelSwitchTargetAllFlowsFormat = "NetAccel.SwitchTargetAllFlowsFormat";
    public const string NetAccelFlowClearActiveTarget = "NetAccel.FlowClearActiveTarget";
    public const string NetAccelFlowAutoTarget = "NetAccel.FlowAutoTarget";
    public const string NetAccelRelayTunnelInactive = "NetAccel.RelayTunnelInactive";
    public const string NetAccelRelaySelected = "NetAccel.RelaySelected";
    public const string NetAccelRelayTargetFormat = "NetAccel.RelayTargetFormat";
    public const string NetAccelRelayTargetRegionFormat = "NetAccel.RelayTargetRegionFormat";
    public const string NetAccelRelayTargetHeaderFormat = "NetAccel.RelayTargetHeaderFormat";
    public const string NetAccelRelayTargetNone = "NetAccel.RelayTargetNone";
    public const string NetAccelRelayRemove = "NetAccel.RelayRemove";
    public const string NetAccelRelayLogFormat = "NetAccel.RelayLogFormat";
    public const string NetAccelRelayPickerLabel = "NetAccel.RelayPickerLabel";
    public const string NetAccelRelayAutoOption = "NetAccel.RelayAutoOption";
    public const string NetAccelRelayAutoAppliedFormat = "NetAccel.RelayAutoAppliedFormat";
    public const string NetAccelRelayOptionFormat = "NetAccel.RelayOptionFormat";
    public const string NetAccelRelayOptionMetricsGainFormat = "NetAccel.RelayOptionMetricsGainFormat";
    public const string NetAccelRelayAutoHintFormat = "NetAccel.RelayAutoHintFormat";
    public const string NetAccelRelayPinnedBestText = "NetAccel.RelayPinnedBestText";
    public const string NetAccelRelayPinnedBadge = "NetAccel.RelayPinnedBadge";
    public const string NetAccelManageRelays = "NetAccel.ManageRelays";
    /// <summary>
    /// NetAccel.RegionsTitle, RegionsHint and RegionsEmpty differ from NetAccel.Ui.RegionsCount and
    /// RegionsOutsideLimit by the Ui segment. The two sets are distinct entries.
    /// </summary>
    public const string NetAccelRegionsTitle = "NetAccel.RegionsTitle";
    public const string NetAccelRegionsHint = "NetAccel.RegionsHint";
    public const string NetAccelRegionsEmpty = "NetAccel.RegionsEmpty";
    public const string NetAccelRegionCoverageFormat = "NetAccel.RegionCoverageFormat";
    public const string NetAccelRegionImmature = "NetAccel.RegionImmature";
    /// <summary>
    /// The thirty Preparation keys, from PreparationDirect through PreparationNotAuthorized, are
    /// all fixed. Neither ForNetAccelStatus nor ForNetAccelReason returns them, since those build
    /// under their own segments. A new preparation text therefore needs a constant here and a
    /// resource entry.
    /// </summary>
    public const string NetAccelPreparationDirect = "NetAccel.PreparationDirect";
    public const string NetAccelPreparationRelay = "NetAccel.PreparationRelay";
    public const string NetAccelPreparationComplete = "NetAccel.PreparationComplete";
    public const string NetAccelPreparationPending = "NetAccel.PreparationPending";
    public const string NetAccelPreparationOutsideLimit = "NetAccel.PreparationOutsideLimit";
    public const string NetAccelPreparationInsufficientReplies = "NetAccel.PreparationInsufficientReplies";
    public const string NetAccelPreparationNoEndpoint = "NetAccel.PreparationNoEndpoint";
    public const string NetAccelPreparationLocalError = "NetAccel.PreparationLocalError";
    public const string NetAccelPreparationDeadline = "NetAccel.PreparationDeadline";
    public const string NetAccelPreparationStale = "NetAccel.PreparationStale";
    public const string NetAccelPreparationNoRelay = "NetAccel.PreparationNoRelay";
    public const string NetAccelPreparationNoGain = "NetAccel.PreparationNoGain";
    public const string NetAccelPreparationPinnedUnavailable = "NetAccel.PreparationPinnedUnavailable";
    public const string NetAccelPreparationCancelled = "NetAccel.PreparationCancelled";
    public const string NetAccelPreparationReady = "NetAccel.PreparationReady";
    public const string NetAccelPreparationPartial = "NetAccel.PreparationPartial";
    public const string NetAccelPreparationInstallPending = "NetAccel.PreparationInstallPending";
    public const string NetAccelPreparationCapability = "NetAccel.PreparationCapability";
    public const string NetAccelPreparationSourceIsolation = "NetAccel.PreparationSourceIsolation";
    public const string NetAccelPreparationAllowedIps = "NetAccel.PreparationAllowedIps";
    public const string NetAccelPreparationTunnel = "NetAccel.PreparationTunnel";
    public const string NetAccelPreparationNetworkUnknown = "NetAccel.PreparationNetworkUnknown";
    public const string NetAccelPreparationNetworkChanged = "NetAccel.PreparationNetworkChanged";
    public const string NetAccelPreparationLiveFlow = "NetAccel.PreparationLiveFlow";
    public const string NetAccelPreparationConflict = "NetAccel.PreparationConflict";
    public const string NetAccelPreparationCapacity = "NetAccel.PreparationCapacity";
    public const string NetAccelPreparationRouteWrite = "NetAccel.PreparationRouteWrite";
    public const string NetAccelPreparationRouteVerification = "NetAccel.PreparationRouteVerification";
    public const string NetAccelPreparationDisabled = "NetAccel.PreparationDisabled";
    public const string NetAccelPreparationNotAuthorized = "NetAccel.PreparationNotAuthorized";
    /// <summary>
    /// Despite where it is declared, this key has no dot after Session. It is therefore separate
    /// from the NetAccel.Session.* log keys further down, such as "NetAccel.Session.RoutedFormat".
    /// </summary>
    public const string NetAccelSessionMeasurement = "NetAccel.SessionMeasurement";
    public const string NetAccelPreparationRepliesFormat = "NetAccel.PreparationRepliesFormat";
    public const string NetAccelPreparationMeasuredViaFormat = "NetAccel.PreparationMeasuredViaFormat";
    public const string NetAccelPreparationAppliedFormat = "NetAccel.PreparationAppliedFormat";
    public const string NetAccelPreparationSummaryFormat = "NetAccel.PreparationSummaryFormat";
    /// <summary>
    /// The region source and region reason labels are fixed constants with no dot after Region, as
    /// in "NetAccel.RegionSourceBeacon". No builder produces them, so a new source or reason needs
    /// a new constant.
    /// </summary>
    public const string NetAccelRegionSourceGameProbe = "NetAccel.RegionSourceGameProbe";
    public const string NetAccelRegionSourceBeacon = "NetAccel.RegionSourceBeacon";
    public const string NetAccelRegionSourceDark = "NetAccel.RegionSourceDark";
    public const string NetAccelRegionReasonNoGain = "NetAccel.RegionReasonNoGain";
    public const string NetAccelRegionReasonHigherLoss = "NetAccel.RegionReasonHigherLoss";
    public const string NetAccelRegionPinAuto = "NetAccel.RegionPinAuto";
    public const string NetAccelRegionPinDirect = "NetAccel.RegionPinDirect";
    public const string NetAccelFlowRoutedPrefixFormat = "NetAccel.FlowRoutedPrefixFormat";
    public const string NetAccelDebugTitle = "NetAccel.DebugTitle";
    public const string NetAccelDebugHint = "NetAccel.DebugHint";
    public const string NetAccelDebugWarning = "NetAccel.DebugWarning";
    public const string NetAccelCaptureRunningGameLabel = "NetAccel.CaptureRunningGameLabel";
    public const string NetAccelCaptureRunningGameTip = "NetAccel.CaptureRunningGameTip";
    /// <summary>
    /// These three keys use a top-level Confirm segment, "Confirm.NetAccelCapture…", rather than
    /// NetAccel. A prefix match on "NetAccel." does not find them, although the word appears inside
    /// each value.
    /// </summary>
    public const string ConfirmNetAccelCaptureTitle = "Confirm.NetAccelCaptureTitle";
    public const string ConfirmNetAccelCapture = "Confirm.NetAccelCapture";
    public const string ConfirmNetAccelCaptureYes = "Confirm.NetAccelCaptureYes";
    public const string NetAccelDebugJournalLabel = "NetAccel.DebugJournalLabel";
    public const string NetAccelDebugJournalTip = "NetAccel.DebugJournalTip";
    public const string NetAccelOptionsSummaryFormat = "NetAccel.OptionsSummaryFormat";
    public const string NetAccelOn = "NetAccel.On";
    public const string NetAccelOff = "NetAccel.Off";
    public const string NetAccelImportTitle = "NetAccel.ImportTitle";
    public const string NetAccelImportHint = "NetAccel.ImportHint";
    public const string NetAccelImport = "NetAccel.Import";
    public const string NetAccelImportPremiumTip = "NetAccel.ImportPremiumTip";
    public const string NetAccelImportNameLabel = "NetAccel.ImportNameLabel";
    public const string NetAccelConfigMissing = "NetAccel.ConfigMissing";
    public const string NetAccelNoService = "NetAccel.NoService";
    public const string NetAccelDemoLoad = "NetAccel.DemoLoad";
    public const string NetAccelDemoTip = "NetAccel.DemoTip";
    public const string NetAccelDemoLoadedFormat = "NetAccel.DemoLoadedFormat";
    public const string NetAccelDemoFolderEmptyFormat = "NetAccel.DemoFolderEmptyFormat";
    public const string NetAccelDemoFailedFormat = "NetAccel.DemoFailedFormat";
    // Log lines.
    public const string NetAccelLogEnabled = "NetAccel.Log.Enabled";
    /// <summary>
    /// The NetAccel.Log keys name the event only. Any details such as a relay or region name are
    /// not part of the key and are added, if at all, where the line is written.
    /// </summary>
    public const string NetAccelLogDisabled = "NetAccel.Log.Disabled";
    public const string NetAccelLogImported = "NetAccel.Log.Imported";
    public const string NetAccelLogRelayRemoved = "NetAccel.Log.RelayRemoved";
    public const string NetAccelLogDemoLoaded = "NetAccel.Log.DemoLoaded";
    public const string NetAccelLogOptions = "NetAccel.Log.Options";
    public const string NetAccelLogPinned = "NetAccel.Log.Pinned";
    public const string NetAccelLogTargetPinned = "NetAccel.Log.TargetPinned";
    public const string NetAccelLogSwitchRequested = "NetAccel.Log.SwitchRequested";
    public const string NetAccelLogChoiceCleared = "NetAccel.Log.ChoiceCleared";
    public const string NetAccelLogRegionPinned = "NetAccel.Log.RegionPinned";
    /// <summary>
    /// SessionLogTitle, SessionLogEmpty and SessionLogClear have no dot after Session. The keys
    /// from NetAccelSessionRoutedFormat on use "NetAccel.Session." with a dot. Both spellings are
    /// in use, and each resource entry must match its constant exactly.
    /// </summary>
    public const string NetAccelSessionLogTitle = "NetAccel.SessionLogTitle";
    public const string NetAccelSessionLogEmpty = "NetAccel.SessionLogEmpty";
    public const string NetAccelSessionLogClear = "NetAccel.SessionLogClear";
    public const string NetAccelSessionRoutedFormat = "NetAccel.Session.RoutedFormat";
    public const string NetAccelSessionRouteDroppedFormat = "NetAccel.Session.RouteDroppedFormat";
    public const string NetAccelSessionMatchEndedFormat = "NetAccel.Session.MatchEndedFormat";
    public const string NetAccelSessionSelectedFormat = "NetAccel.Session.SelectedFormat";
    public const string NetAccelSessionPinnedFormat = "NetAccel.Session.PinnedFormat";
    public const string NetAccelSessionUnpinned = "NetAccel.Session.Unpinned";
    public const string NetAccelSessionTargetPinnedFormat = "NetAccel.Session.TargetPinnedFormat";
    public const string NetAccelSessionTargetUnpinned = "NetAccel.Session.TargetUnpinned";
    public const string NetAccelSessionEnabled = "NetAccel.Session.Enabled";
    public const string NetAccelSessionDisabled = "NetAccel.Session.Disabled";
    /// <summary>
    /// The NetAccel status-bar lines live under the shared Status segment, not under NetAccel. Most
    /// actions follow an in-progress, done and Failed triple, such as Pinning, Pinned and
    /// PinFailed. ChoiceCleared has a single key. The pattern exists in the names only.
    /// </summary>
    public const string StatusNetAccelImporting = "Status.NetAccelImporting";
    public const string StatusNetAccelImported = "Status.NetAccelImported";
    public const string StatusNetAccelImportFailed = "Status.NetAccelImportFailed";
    public const string StatusNetAccelEnabling = "Status.NetAccelEnabling";
    public const string StatusNetAccelDisabling = "Status.NetAccelDisabling";
    public const string StatusNetAccelEnabled = "Status.NetAccelEnabled";
    public const string StatusNetAccelDisabled = "Status.NetAccelDisabled";
    public const string StatusNetAccelEnableFailed = "Status.NetAccelEnableFailed";
    public const string StatusNetAccelStateFailed = "Status.NetAccelStateFailed";
    public const string StatusNetAccelOptionsApplying = "Status.NetAccelOptionsApplying";
    public const string StatusNetAccelOptionsApplied = "Status.NetAccelOptionsApplied";
    public const string StatusNetAccelOptionsFailed = "Status.NetAccelOptionsFailed";
    public const string StatusNetAccelRemoving = "Status.NetAccelRemoving";
    public const string StatusNetAccelRemoved = "Status.NetAccelRemoved";
    public const string StatusNetAccelRemoveFailed = "Status.NetAccelRemoveFailed";
    public const string StatusNetAccelDemoLoading = "Status.NetAccelDemoLoading";
    public const string StatusNetAccelDemoLoaded = "Status.NetAccelDemoLoaded";
    public const string StatusNetAccelDemoFailed = "Status.NetAccelDemoFailed";
    public const string StatusNetAccelPinning = "Status.NetAccelPinning";
    public const string StatusNetAccelPinned = "Status.NetAccelPinned";
    public const string StatusNetAccelPinFailed = "Status.NetAccelPinFailed";
    public const string StatusNetAccelTargetPinning = "Status.NetAccelTargetPinning";
    public const string StatusNetAccelTargetPinned = "Status.NetAccelTargetPinned";
    public const string StatusNetAccelTargetPinFailed = "Status.NetAccelTargetPinFailed";
    public const string StatusNetAccelSwitching = "Status.NetAccelSwitching";
    public const string StatusNetAccelSwitchAccepted = "Status.NetAccelSwitchAccepted";
    public const string StatusNetAccelSwitchFailed = "Status.NetAccelSwitchFailed";
    public const string StatusNetAccelChoiceCleared = "Status.NetAccelChoiceCleared";
    public const string StatusNetAccelRegionPinning = "Status.NetAccelRegionPinning";
    public const string StatusNetAccelRegionPinned = "Status.NetAccelRegionPinned";
    public const string StatusNetAccelRegionPinFailed = "Status.NetAccelRegionPinFailed";

    // Network monitor (pure presentation, inside the Monitoring module) -----
    public const string NetUnknown = "Net.Unknown";
    /// <summary>
    /// The Net keys use the short Net stem. "Net." is not a prefix of "NetAccel.", because the
    /// fourth character differs, so Net.Unknown and NetAccel.Unknown are separate entries.
    /// </summary>
    public const string NetThroughputLabel = "Net.ThroughputLabel";
    public const string NetThroughputTip = "Net.ThroughputTip";
    public const string NetDownLabel = "Net.DownLabel";
    public const string NetUpLabel = "Net.UpLabel";
    /// <summary>
    /// Net.MbpsUnit and Monitor.MbpsFormat further down are separate keys. Changing the unit
    /// wording in one does not change the other.
    /// </summary>
    public const string NetMbpsUnit = "Net.MbpsUnit";
    public const string NetLinkSpeedLabel = "Net.LinkSpeedLabel";
    public const string NetDroppedWarning = "Net.DroppedWarning";
    public const string NetDroppedTip = "Net.DroppedTip";

    // Monitoring ------------------------------------------------------------
    public const string MonitorModuleTitle = "Monitor.ModuleTitle";
    /// <summary>
    /// The fixed Monitor keys share the Monitor stem with many builders: Source, Health, Throttle,
    /// SideApp, Advisory, Retro.Leg, Retro.Reco, Ai.Role, Boost.Reason and Boost.Decline. Apart
    /// from the Monitor.Advisory constants, no fixed value here starts with one of those dotted
    /// stems.
    /// </summary>
    public const string MonitorUnknown = "Monitor.Unknown";
    public const string MonitorPercentFormat = "Monitor.PercentFormat";
    public const string MonitorMbpsFormat = "Monitor.MbpsFormat";
    public const string MonitorMhzFormat = "Monitor.MhzFormat";
    public const string MonitorMebibytesFormat = "Monitor.MebibytesFormat";
    public const string MonitorGibibytesFormat = "Monitor.GibibytesFormat";
    public const string MonitorTemperatureOfMaxFormat = "Monitor.TemperatureOfMaxFormat";
    /// <summary>
    /// Seconds and minutes are two separate format keys. Nothing in this class compares durations,
    /// so picking one by the size of the value is left to the caller.
    /// </summary>
    public const string MonitorDurationSecondsFormat = "Monitor.DurationSecondsFormat";
    public const string MonitorDurationMinutesFormat = "Monitor.DurationMinutesFormat";
    public const string MonitorIntervalFormat = "Monitor.IntervalFormat";
    public const string MonitorSessionDurationFormat = "Monitor.SessionDurationFormat";
    public const string MonitorSessionSummaryFormat = "Monitor.SessionSummaryFormat";
    public const string MonitorSessionGameUnknown = "Monitor.SessionGameUnknown";
    public const string MonitorSessionSegmentsFormat = "Monitor.SessionSegmentsFormat";
    public const string MonitorSessionStartMissing = "Monitor.SessionStartMissing";
    public const string MonitorLoadedCountFormat = "Monitor.LoadedCountFormat";
    public const string MonitorWatchedNone = "Monitor.WatchedNone";
    public const string MonitorErrorFormat = "Monitor.ErrorFormat";
    public const string MonitorModuleSubtitle = "Monitor.ModuleSubtitle";
    /// <summary>
    /// The monitor has seven Status keys (Unknown, Off, Recording, RecordingGame, Stalled, Waiting,
    /// WaitingGame) and six Reason keys (Unknown, Off, Recording, Stalled, Waiting, WaitingBound).
    /// No builder derives either list from an enum.
    /// </summary>
    public const string MonitorStatusUnknown = "Monitor.StatusUnknown";
    public const string MonitorStatusOff = "Monitor.StatusOff";
    public const string MonitorStatusRecording = "Monitor.StatusRecording";
    public const string MonitorStatusRecordingGame = "Monitor.StatusRecordingGame";
    public const string MonitorStatusStalled = "Monitor.StatusStalled";
    public const string MonitorStatusWaiting = "Monitor.StatusWaiting";
    public const string MonitorStatusWaitingGame = "Monitor.StatusWaitingGame";
    public const string MonitorReasonUnknown = "Monitor.ReasonUnknown";
    public const string MonitorReasonOff = "Monitor.ReasonOff";
    public const string MonitorReasonRecording = "Monitor.ReasonRecording";
    public const string MonitorReasonStalled = "Monitor.ReasonStalled";
    public const string MonitorReasonWaiting = "Monitor.ReasonWaiting";
    public const string MonitorReasonWaitingBound = "Monitor.ReasonWaitingBound";
    public const string MonitorEnableLabel = "Monitor.EnableLabel";
    public const string MonitorEnableTip = "Monitor.EnableTip";
    public const string MonitorRefresh = "Monitor.Refresh";
    public const string MonitorChooseGame = "Monitor.ChooseGame";
    /// <summary>
    /// The game picker keys nest under Monitor.GamePicker and are separate from the top-level
    /// Monitor.ChooseGame entry above.
    /// </summary>
    public const string MonitorGamePickerTitle = "Monitor.GamePicker.Title";
    public const string MonitorGamePickerSearch = "Monitor.GamePicker.Search";
    public const string MonitorGamePickerSelect = "Monitor.GamePicker.Select";
    public const string MonitorGamePickerCancel = "Monitor.GamePicker.Cancel";
    public const string MonitorGamePickerPath = "Monitor.GamePicker.Path";
    public const string MonitorHiddenDetectionUnavailable = "Monitor.HiddenDetectionUnavailable";
    public const string MonitorLoadMore = "Monitor.LoadMore";
    public const string MonitorFollowLatestLabel = "Monitor.FollowLatestLabel";
    public const string MonitorFollowLatestTip = "Monitor.FollowLatestTip";
    public const string MonitorIntervalLabel = "Monitor.IntervalLabel";
    public const string MonitorWatchedLabel = "Monitor.WatchedLabel";
    public const string MonitorHealthLabel = "Monitor.HealthLabel";
    public const string MonitorSessionLabel = "Monitor.SessionLabel";
    public const string MonitorNoService = "Monitor.NoService";
    public const string MonitorSessionsEmpty = "Monitor.SessionsEmpty";
    public const string MonitorSamplesEmpty = "Monitor.SamplesEmpty";
    /// <summary>
    /// Worked check: "Monitor.HealthWarning" has no dot after Health, while ForMonitorStoreHealth
    /// builds "Monitor.Health." plus a name. A MonitorStoreHealth member named Warning would yield
    /// "Monitor.Health.Warning", a different key from this one.
    /// </summary>
    public const string MonitorHealthWarning = "Monitor.HealthWarning";
    public const string MonitorSessionsDiscardedWarning = "Monitor.SessionsDiscardedWarning";
    public const string MonitorWindowTrimmedWarning = "Monitor.WindowTrimmedWarning";
    public const string MonitorCorruptWarning = "Monitor.CorruptWarning";
    public const string MonitorNetInactiveWarning = "Monitor.NetInactiveWarning";
    public const string MonitorTimelineTitle = "Monitor.TimelineTitle";
    public const string MonitorTimelineHint = "Monitor.TimelineHint";
    public const string MonitorAxisFormat = "Monitor.AxisFormat";
    public const string MonitorDetailTitle = "Monitor.DetailTitle";
    public const string MonitorDetailEmpty = "Monitor.DetailEmpty";
    public const string MonitorProcessesTitle = "Monitor.ProcessesTitle";
    public const string MonitorFilteredFormat = "Monitor.FilteredFormat";
    public const string MonitorBaselineBadge = "Monitor.BaselineBadge";
    public const string MonitorLimitedYes = "Monitor.LimitedYes";
    public const string MonitorLimitedNo = "Monitor.LimitedNo";
    public const string MonitorThrottleNone = "Monitor.ThrottleNone";
    /// <summary>
    /// There are fourteen column header keys under Monitor.Header, from Time to Io. They are
    /// separate from the Proc.Header set, even where the column word is the same.
    /// </summary>
    public const string MonitorHeaderTime = "Monitor.Header.Time";
    public const string MonitorHeaderCpu = "Monitor.Header.Cpu";
    public const string MonitorHeaderMemory = "Monitor.Header.Memory";
    public const string MonitorHeaderNetDown = "Monitor.Header.NetDown";
    public const string MonitorHeaderNetUp = "Monitor.Header.NetUp";
    public const string MonitorHeaderCpuPerf = "Monitor.Header.CpuPerf";
    public const string MonitorHeaderTemperature = "Monitor.Header.Temperature";
    public const string MonitorHeaderRows = "Monitor.Header.Rows";
    public const string MonitorHeaderProcess = "Monitor.Header.Process";
    public const string MonitorHeaderPid = "Monitor.Header.Pid";
    public const string MonitorHeaderWorkingSet = "Monitor.Header.WorkingSet";
    public const string MonitorHeaderPrivate = "Monitor.Header.Private";
    public const string MonitorHeaderThreads = "Monitor.Header.Threads";
    public const string MonitorHeaderIo = "Monitor.Header.Io";
    /// <summary>
    /// There are eleven Monitor.Field keys. Monitor.Field.Source is a fixed key. The
    /// Monitor.Source.* keys are a different family built by ForMonitorSource from each
    /// MonitorSampleSource member name.
    /// </summary>
    public const string MonitorFieldSystemCpu = "Monitor.Field.SystemCpu";
    public const string MonitorFieldMemory = "Monitor.Field.Memory";
    public const string MonitorFieldCommit = "Monitor.Field.Commit";
    public const string MonitorFieldCpuPerformance = "Monitor.Field.CpuPerformance";
    public const string MonitorFieldCpuClock = "Monitor.Field.CpuClock";
    public const string MonitorFieldCpuLimited = "Monitor.Field.CpuLimited";
    public const string MonitorFieldTemperature = "Monitor.Field.Temperature";
    public const string MonitorFieldThrottle = "Monitor.Field.Throttle";
    public const string MonitorFieldNet = "Monitor.Field.Net";
    public const string MonitorFieldCollector = "Monitor.Field.Collector";
    public const string MonitorFieldSource = "Monitor.Field.Source";
    /// <summary>
    /// The Monitor.Detection keys are all fixed. The five trailing labels (FullScreen, Library,
    /// Udp, Cpu, NonGame) are separate constants rather than names built from an enum, so a new
    /// label needs its own constant.
    /// </summary>
    public const string MonitorDetectionTitle = "Monitor.Detection.Title";
    public const string MonitorDetectionHint = "Monitor.Detection.Hint";
    public const string MonitorDetectionIdle = "Monitor.Detection.Idle";
    public const string MonitorDetectionNone = "Monitor.Detection.None";
    public const string MonitorDetectionCandidateFormat = "Monitor.Detection.CandidateFormat";
    public const string MonitorDetectionStreakLabel = "Monitor.Detection.StreakLabel";
    public const string MonitorDetectionStreakFormat = "Monitor.Detection.StreakFormat";
    public const string MonitorDetectionFullScreen = "Monitor.Detection.FullScreen";
    public const string MonitorDetectionLibrary = "Monitor.Detection.Library";
    public const string MonitorDetectionUdp = "Monitor.Detection.Udp";
    public const string MonitorDetectionCpu = "Monitor.Detection.Cpu";
    public const string MonitorDetectionNonGame = "Monitor.Detection.NonGame";
    public const string MonitorActiveGameLabel = "Monitor.ActiveGame.Label";
    public const string MonitorActiveGameIdle = "Monitor.ActiveGame.Idle";
    public const string MonitorActiveGameNone = "Monitor.ActiveGame.None";
    public const string MonitorActiveGameGpuFormat = "Monitor.ActiveGame.GpuFormat";
    /// <summary>
    /// The four Monitor.Neighbor.Reason keys (Catalog, Cpu, Memory, Gpu) are fixed. Unlike
    /// Monitor.Boost.Reason, this family has no builder, so the set changes only when constants are
    /// added here.
    /// </summary>
    public const string MonitorNeighborTitle = "Monitor.Neighbor.Title";
    public const string MonitorNeighborHint = "Monitor.Neighbor.Hint";
    public const string MonitorNeighborEmpty = "Monitor.Neighbor.Empty";
    public const string MonitorNeighborSummaryLabel = "Monitor.Neighbor.SummaryLabel";
    public const string MonitorNeighborSummaryCountFormat = "Monitor.Neighbor.SummaryCountFormat";
    public const string MonitorNeighborSummaryFormat = "Monitor.Neighbor.SummaryFormat";
    public const string MonitorNeighborReasonCatalog = "Monitor.Neighbor.Reason.Catalog";
    public const string MonitorNeighborReasonCpu = "Monitor.Neighbor.Reason.Cpu";
    public const string MonitorNeighborReasonMemory = "Monitor.Neighbor.Reason.Memory";
    public const string MonitorNeighborReasonGpu = "Monitor.Neighbor.Reason.Gpu";
    /// <summary>
    /// The fixed Monitor.Advisory.* keys share their prefix with ForAdvisory, which appends an
    /// AdvisoryCode member name. An AdvisoryCode member named Title, Hint, Idle, None or
    /// CountFormat would therefore produce the same key as one of these constants and show this
    /// text instead.
    /// </summary>
    public const string MonitorAdvisoryTitle = "Monitor.Advisory.Title";
    public const string MonitorAdvisoryHint = "Monitor.Advisory.Hint";
    public const string MonitorAdvisoryIdle = "Monitor.Advisory.Idle";
    public const string MonitorAdvisoryNone = "Monitor.Advisory.None";
    public const string MonitorAdvisoryCountFormat = "Monitor.Advisory.CountFormat";
    /// <summary>
    /// These live under their own Monitor.Line prefix, so they cannot collide with keys built from
    /// enum names under Monitor.Advisory or Monitor.Retro.
    /// </summary>
    public const string MonitorLineTitle = "Monitor.Line.Title";
    public const string MonitorLineHint = "Monitor.Line.Hint";
    public const string MonitorLineNone = "Monitor.Line.None";
    public const string MonitorLineFormat = "Monitor.Line.Format";
    public const string MonitorLineStaleWarning = "Monitor.Line.StaleWarning";
    public const string MonitorLineMeasure = "Monitor.Line.Measure";
    public const string MonitorLineMeasureTip = "Monitor.Line.MeasureTip";
    public const string MonitorLineMeasureFailed = "Monitor.Line.MeasureFailed";
    /// <summary>
    /// PhaseFormat, PhaseDownload and PhaseUpload form one small set. The phase names are fixed
    /// keys, not names built from a phase enum.
    /// </summary>
    public const string MonitorLinePhaseFormat = "Monitor.Line.PhaseFormat";
    public const string MonitorLinePhaseDownload = "Monitor.Line.PhaseDownload";
    public const string MonitorLinePhaseUpload = "Monitor.Line.PhaseUpload";
    /// <summary>
    /// Monitor.Retro has fixed keys like this one, Boost and Heavy sub-families below, and keys
    /// built by ForRetroLeg and ForSessionRecommendation under Leg. and Reco. No fixed value starts
    /// with either built stem. "Monitor.Retro.RecoTitle" and "Monitor.Retro.RecoNone" have no dot
    /// after Reco.
    /// </summary>
    public const string MonitorRetroTitle = "Monitor.Retro.Title";
    public const string MonitorRetroHint = "Monitor.Retro.Hint";
    public const string MonitorRetroAnalyze = "Monitor.Retro.Analyze";
    public const string MonitorRetroAnalyzeTip = "Monitor.Retro.AnalyzeTip";
    public const string MonitorRetroCancel = "Monitor.Retro.Cancel";
    public const string MonitorRetroProgressFormat = "Monitor.Retro.ProgressFormat";
    public const string MonitorRetroWindowFormat = "Monitor.Retro.WindowFormat";
    public const string MonitorRetroGameLabel = "Monitor.Retro.GameLabel";
    public const string MonitorRetroGameNone = "Monitor.Retro.GameNone";
    public const string MonitorRetroCpuLabel = "Monitor.Retro.CpuLabel";
    public const string MonitorRetroMemoryLabel = "Monitor.Retro.MemoryLabel";
    public const string MonitorRetroCommitLabel = "Monitor.Retro.CommitLabel";
    public const string MonitorRetroNetLabel = "Monitor.Retro.NetLabel";
    public const string MonitorRetroSeriesFormat = "Monitor.Retro.SeriesFormat";
    public const string MonitorRetroNetFormat = "Monitor.Retro.NetFormat";
    public const string MonitorRetroTemperatureLabel = "Monitor.Retro.TemperatureLabel";
    public const string MonitorRetroTemperatureFormat = "Monitor.Retro.TemperatureFormat";
    public const string MonitorRetroHeadroomFormat = "Monitor.Retro.HeadroomFormat";
    public const string MonitorRetroTemperatureCoverageFormat = "Monitor.Retro.TemperatureCoverageFormat";
    public const string MonitorRetroThrottleLabel = "Monitor.Retro.ThrottleLabel";
    public const string MonitorRetroThrottleFormat = "Monitor.Retro.ThrottleFormat";
    public const string MonitorRetroCoverageLabel = "Monitor.Retro.CoverageLabel";
    public const string MonitorRetroCoverageItemFormat = "Monitor.Retro.CoverageItemFormat";
    public const string MonitorRetroEpisodesTitle = "Monitor.Retro.EpisodesTitle";
    public const string MonitorRetroEpisodesNone = "Monitor.Retro.EpisodesNone";
    public const string MonitorRetroEpisodeFormat = "Monitor.Retro.EpisodeFormat";
    public const string MonitorRetroRecoTitle = "Monitor.Retro.RecoTitle";
    public const string MonitorRetroRecoNone = "Monitor.Retro.RecoNone";
    /// <summary>
    /// The Retro.Boost keys repeat some Monitor.Boost words under another stem, for example
    /// "Monitor.Retro.Boost.DeclineTitle" beside "Monitor.Boost.DeclineTitle". These are separate
    /// entries. ForBoostDecline never builds under Retro.
    /// </summary>
    public const string MonitorRetroBoostTitle = "Monitor.Retro.Boost.Title";
    public const string MonitorRetroBoostHint = "Monitor.Retro.Boost.Hint";
    public const string MonitorRetroBoostAdvisory = "Monitor.Retro.Boost.Advisory";
    public const string MonitorRetroBoostEmpty = "Monitor.Retro.Boost.Empty";
    public const string MonitorRetroBoostStepCountFormat = "Monitor.Retro.Boost.StepCountFormat";
    public const string MonitorRetroBoostEffectLabel = "Monitor.Retro.Boost.EffectLabel";
    public const string MonitorRetroBoostEffectFormat = "Monitor.Retro.Boost.EffectFormat";
    public const string MonitorRetroBoostEffectUnknown = "Monitor.Retro.Boost.EffectUnknown";
    public const string MonitorRetroBoostPlacementUnknown = "Monitor.Retro.Boost.PlacementUnknown";
    public const string MonitorRetroBoostDeclineTitle = "Monitor.Retro.Boost.DeclineTitle";
    /// <summary>
    /// The Heavy keys nest under Monitor.Retro.Heavy. The three Rival keys (Cpu, Memory, Peak) and
    /// Protected are fixed labels alongside the format keys, and no builder adds to this family.
    /// </summary>
    public const string MonitorRetroHeavyTitle = "Monitor.Retro.Heavy.Title";
    public const string MonitorRetroHeavyHint = "Monitor.Retro.Heavy.Hint";
    public const string MonitorRetroHeavyNone = "Monitor.Retro.Heavy.None";
    public const string MonitorRetroHeavySamplesFormat = "Monitor.Retro.Heavy.SamplesFormat";
    public const string MonitorRetroHeavyCpuFormat = "Monitor.Retro.Heavy.CpuFormat";
    public const string MonitorRetroHeavyMemoryFormat = "Monitor.Retro.Heavy.MemoryFormat";
    public const string MonitorRetroHeavyThreadsFormat = "Monitor.Retro.Heavy.ThreadsFormat";
    public const string MonitorRetroHeavyNetFormat = "Monitor.Retro.Heavy.NetFormat";
    public const string MonitorRetroHeavyNetUnmeasured = "Monitor.Retro.Heavy.NetUnmeasured";
    public const string MonitorRetroHeavyGameBadge = "Monitor.Retro.Heavy.GameBadge";
    public const string MonitorRetroHeavyRivalCpu = "Monitor.Retro.Heavy.RivalCpu";
    public const string MonitorRetroHeavyRivalMemory = "Monitor.Retro.Heavy.RivalMemory";
    public const string MonitorRetroHeavyRivalPeak = "Monitor.Retro.Heavy.RivalPeak";
    public const string MonitorRetroHeavyProtected = "Monitor.Retro.Heavy.Protected";
    public const string MonitorRetroHeavyMoreFormat = "Monitor.Retro.Heavy.MoreFormat";
    /// <summary>
    /// The Monitor.Boost.* fixed keys coexist with ForBoostReason (Monitor.Boost.Reason.*) and
    /// ForBoostDecline (Monitor.Boost.Decline.*). A new fixed key must not start with either of
    /// those dotted prefixes.
    /// </summary>
    public const string MonitorBoostTitle = "Monitor.Boost.Title";
    public const string MonitorBoostHint = "Monitor.Boost.Hint";
    public const string MonitorBoostPreviewOnly = "Monitor.Boost.PreviewOnly";
    public const string MonitorBoostEmpty = "Monitor.Boost.Empty";
    public const string MonitorBoostStepCountFormat = "Monitor.Boost.StepCountFormat";
    public const string MonitorBoostRowTitleFormat = "Monitor.Boost.RowTitleFormat";
    public const string MonitorBoostCurrentDefault = "Monitor.Boost.CurrentDefault";
    public const string MonitorBoostCurrentFormat = "Monitor.Boost.CurrentFormat";
    public const string MonitorBoostCurrentUnknown = "Monitor.Boost.CurrentUnknown";
    public const string MonitorBoostPlanCoresFormat = "Monitor.Boost.PlanCoresFormat";
    public const string MonitorBoostPlanEfficiency = "Monitor.Boost.PlanEfficiency";
    public const string MonitorBoostPlanCoreLock = "Monitor.Boost.PlanCoreLock";
    public const string MonitorBoostPlanPriorityFormat = "Monitor.Boost.PlanPriorityFormat";
    public const string MonitorBoostPlanGpuFormat = "Monitor.Boost.PlanGpuFormat";
    public const string MonitorBoostRowGame = "Monitor.Boost.RowGame";
    public const string MonitorBoostRowCpuFormat = "Monitor.Boost.RowCpuFormat";
    public const string MonitorBoostRowCpuUnknown = "Monitor.Boost.RowCpuUnknown";
    public const string MonitorBoostRowSummaryFormat = "Monitor.Boost.RowSummaryFormat";
    public const string MonitorBoostEffectLabel = "Monitor.Boost.EffectLabel";
    public const string MonitorBoostEffectFormat = "Monitor.Boost.EffectFormat";
    public const string MonitorBoostEffectUnknown = "Monitor.Boost.EffectUnknown";
    public const string MonitorBoostEffectCaveat = "Monitor.Boost.EffectCaveat";
    public const string MonitorBoostEffectUnmeasuredFormat = "Monitor.Boost.EffectUnmeasuredFormat";
    public const string MonitorBoostEffectEfficiencyFormat = "Monitor.Boost.EffectEfficiencyFormat";
    /// <summary>
    /// DeclineTitle has no dot after Decline, so it cannot clash with ForBoostDecline, which always
    /// inserts "Decline." before the member name.
    /// </summary>
    public const string MonitorBoostDeclineTitle = "Monitor.Boost.DeclineTitle";
    public const string MonitorBoostDeclineFormat = "Monitor.Boost.DeclineFormat";
    /// <summary>
    /// The CoreTrade keys sit under "Monitor.Boost.CoreTrade.", which is neither
    /// "Monitor.Boost.Reason." nor "Monitor.Boost.Decline.". Worked check: a BoostDeclineReason
    /// member named NotHot gives "Monitor.Boost.Decline.NotHot", while the constant below is
    /// "Monitor.Boost.CoreTrade.Decline.NotHot".
    /// </summary>
    public const string MonitorBoostCoreTradeLabel = "Monitor.Boost.CoreTrade.Label";
    public const string MonitorBoostCoreTradeScanning = "Monitor.Boost.CoreTrade.Scanning";
    public const string MonitorBoostCoreTradeDeclinedFormat = "Monitor.Boost.CoreTrade.DeclinedFormat";
    public const string MonitorBoostCoreTradeDeclineUnmeasured = "Monitor.Boost.CoreTrade.Decline.Unmeasured";
    public const string MonitorBoostCoreTradeDeclineNotHot = "Monitor.Boost.CoreTrade.Decline.NotHot";
    public const string MonitorBoostCoreTradeDeclineTooFewCores = "Monitor.Boost.CoreTrade.Decline.TooFewCores";
    public const string MonitorBoostCoreTradeDeclineFrequencyFavored = "Monitor.Boost.CoreTrade.Decline.FrequencyFavored";
    public const string MonitorBoostCoreTradeCalibrating = "Monitor.Boost.CoreTrade.Calibrating";
    /// <summary>
    /// QuarantinedFormat and QuarantinedDefaultFormat are two separate format keys. The caller
    /// picks between them, and this class does not.
    /// </summary>
    public const string MonitorBoostCoreTradeQuarantinedFormat = "Monitor.Boost.CoreTrade.QuarantinedFormat";
    public const string MonitorBoostCoreTradeQuarantinedDefaultFormat = "Monitor.Boost.CoreTrade.QuarantinedDefaultFormat";
    public const string MonitorBoostCoreTradeReleasedFormat = "Monitor.Boost.CoreTrade.ReleasedFormat";
    public const string MonitorBoostCoreTradeArmQuarantined = "Monitor.Boost.CoreTrade.ArmQuarantined";
    public const string MonitorBoostCoreTradeArmReleased = "Monitor.Boost.CoreTrade.ArmReleased";
    public const string MonitorBoostCoreTradeWonQuarantine = "Monitor.Boost.CoreTrade.WonQuarantine";
    public const string MonitorBoostCoreTradeWonRelease = "Monitor.Boost.CoreTrade.WonRelease";
    public const string MonitorBoostCoreTradeNoFrameRate = "Monitor.Boost.CoreTrade.NoFrameRate";
    public const string MonitorBoostCoreTradeReleasedOnLoad = "Monitor.Boost.CoreTrade.ReleasedOnLoad";
    public const string MonitorBoostCoreTradeNoSaturation = "Monitor.Boost.CoreTrade.NoSaturation";
    public const string MonitorBoostCoreTradeNotApplied = "Monitor.Boost.CoreTrade.NotApplied";
    public const string MonitorBoostCoreTradeArmsFormat = "Monitor.Boost.CoreTrade.ArmsFormat";
    /// <summary>
    /// FrameRate and Frames are different third segments. FrameRate holds this label and the
    /// Window, Low, Stutter and Stall formats. Frames holds the other six keys.
    /// MonitorBoostFrameRateStallFormat is declared after the Frames keys but belongs to FrameRate
    /// by its value.
    /// </summary>
    public const string MonitorBoostFrameRateLabel = "Monitor.Boost.FrameRate.Label";
    public const string MonitorBoostFrameRateWindowFormat = "Monitor.Boost.FrameRate.WindowFormat";
    public const string MonitorBoostFrameRateLowFormat = "Monitor.Boost.FrameRate.LowFormat";
    public const string MonitorBoostFrameRateStutterFormat = "Monitor.Boost.FrameRate.StutterFormat";
    public const string MonitorBoostFramesIncomplete = "Monitor.Boost.Frames.Incomplete";
    public const string MonitorBoostFramesAmbiguous = "Monitor.Boost.Frames.Ambiguous";
    public const string MonitorBoostFramesStale = "Monitor.Boost.Frames.Stale";
    public const string MonitorBoostFramesWaiting = "Monitor.Boost.Frames.Waiting";
    public const string MonitorBoostFramesUnverified = "Monitor.Boost.Frames.Unverified";
    public const string MonitorBoostFramesSourceHint = "Monitor.Boost.Frames.SourceHint";
    public const string MonitorBoostFrameRateStallFormat = "Monitor.Boost.FrameRate.StallFormat";
    /// <summary>
    /// These are the fixed Monitor.Ai keys. ForAiRole builds under "Monitor.Ai.Role.", and no fixed
    /// value here uses a Role segment, so a role name cannot reuse one of these texts.
    /// </summary>
    public const string MonitorAiTitle = "Monitor.Ai.Title";
    public const string MonitorAiHint = "Monitor.Ai.Hint";
    public const string MonitorAiInterpret = "Monitor.Ai.Interpret";
    public const string MonitorAiInterpretTip = "Monitor.Ai.InterpretTip";
    public const string MonitorAiAsk = "Monitor.Ai.Ask";
    public const string MonitorAiCancel = "Monitor.Ai.Cancel";
    public const string MonitorAiBusy = "Monitor.Ai.Busy";
    public const string MonitorAiEmpty = "Monitor.Ai.Empty";
    public const string MonitorAiSummarySentFormat = "Monitor.Ai.SummarySentFormat";
    // Log lines.
    public const string MonitorLogEnabled = "Monitor.Log.Enabled";
    /// <summary>
    /// Monitor.Log holds only three event lines. The monitor's status-bar lines are the
    /// Status.Monitor keys right after them, under the shared Status segment.
    /// </summary>
    public const string MonitorLogDisabled = "Monitor.Log.Disabled";
    public const string MonitorLogLineMeasured = "Monitor.Log.LineMeasured";
    public const string StatusMonitorEnabling = "Status.MonitorEnabling";
    public const string StatusMonitorDisabling = "Status.MonitorDisabling";
    public const string StatusMonitorEnabled = "Status.MonitorEnabled";
    public const string StatusMonitorDisabled = "Status.MonitorDisabled";
    public const string StatusMonitorEnableFailed = "Status.MonitorEnableFailed";
    public const string StatusMonitorStateFailed = "Status.MonitorStateFailed";
    public const string StatusMonitorReadFailed = "Status.MonitorReadFailed";
    /// <summary>
    /// Line measurement is named by several keys: Status.LineMeasuring, LineMeasured and
    /// LineMeasureFailed here, plus Monitor.Line.MeasureFailed and Monitor.Log.LineMeasured above.
    /// Each is a separate entry.
    /// </summary>
    public const string StatusLineMeasuring = "Status.LineMeasuring";
    public const string StatusLineMeasured = "Status.LineMeasured";
    public const string StatusLineMeasureFailed = "Status.LineMeasureFailed";
    public const string StatusAiThinking = "Status.AiThinking";
    public const string StatusAiAnswered = "Status.AiAnswered";
    public const string StatusAiFailed = "Status.AiFailed";
    public const string StatusAiCancelled = "Status.AiCancelled";

    // Settings / license -----------------------------------------------------
    public const string SettingsLicenseChecking = "Settings.License.Checking";
    /// <summary>
    /// Valid and ValidPlanFormat are two license entries, one plain and one formatted. Nothing in
    /// this class parses or checks a license. These keys only name the messages.
    /// </summary>
    public const string SettingsLicenseValid = "Settings.License.Valid";
    public const string SettingsLicenseValidPlanFormat = "Settings.License.ValidPlanFormat";
    public const string SettingsLicenseInvalidFormat = "Settings.License.InvalidFormat";
    public const string SettingsLicenseUnreachable = "Settings.License.Unreachable";
    public const string SettingsLicenseBadHex = "Settings.License.BadHex";
    public const string SettingsLicenseExpiresFormat = "Settings.License.ExpiresFormat";
    public const string SettingsLicenseDeviceAny = "Settings.License.DeviceAny";
    public const string SettingsLicenseDeviceBoundFormat = "Settings.License.DeviceBoundFormat";

    /// <summary>
    /// The two Startup keys use a top-level Startup segment. Their lease wording is unrelated to
    /// Command.LeaseLabel and Status.BoostLeaseSuspended, which are separate entries.
    /// </summary>
    public const string StartupLeaseMissingValueFormat = "Startup.LeaseMissingValueFormat";
    public const string StartupLeaseFileUnreadableFormat = "Startup.LeaseFileUnreadableFormat";

    // Assistant ---------------------------------------------------------------
    public const string NavAssistant = "Nav.Assistant";
    /// <summary>
    /// The Assistant keys nest by segment: Card (with Priority, Remove, Close and Gpu
    /// sub-families), Suggest, Error, Undo, Cores, Refused, Result, Activity and Mascot. All of
    /// them are fixed, and no builder here produces an Assistant key.
    /// </summary>
    public const string AssistantFeatureName = "Assistant.FeatureName";
    public const string AssistantCardIrreversible = "Assistant.Card.Irreversible";
    public const string AssistantSuggestLag = "Assistant.Suggest.Lag";
    public const string AssistantSuggestAudio = "Assistant.Suggest.Audio";
    public const string AssistantSuggestRam = "Assistant.Suggest.Ram";
    public const string AssistantSuggestStatus = "Assistant.Suggest.Status";
    public const string AssistantLimitReached = "Assistant.LimitReached";
    public const string AssistantStopped = "Assistant.Stopped";
    /// <summary>
    /// The nine Error keys, SignedOut through Unexpected, are fixed strings. They are separate from
    /// the Error.* keys built by ForErrorCode, because "Assistant.Error." does not start with
    /// "Error.".
    /// </summary>
    public const string AssistantErrorSignedOut = "Assistant.Error.SignedOut";
    public const string AssistantErrorSessionExpired = "Assistant.Error.SessionExpired";
    public const string AssistantErrorDisabled = "Assistant.Error.Disabled";
    public const string AssistantErrorRateLimited = "Assistant.Error.RateLimited";
    public const string AssistantErrorQuota = "Assistant.Error.Quota";
    public const string AssistantErrorConversation = "Assistant.Error.Conversation";
    public const string AssistantErrorUpstream = "Assistant.Error.Upstream";
    public const string AssistantErrorNetwork = "Assistant.Error.Network";
    public const string AssistantErrorUnexpected = "Assistant.Error.Unexpected";
    public const string AssistantUndoFailed = "Assistant.UndoFailed";
    public const string AssistantUndoDone = "Assistant.UndoDone";
    public const string AssistantUndoPartial = "Assistant.UndoPartial";
    public const string AssistantUndoGpuNextBoost = "Assistant.UndoGpuNextBoost";
    public const string AssistantCardApplied = "Assistant.Card.Applied";
    public const string AssistantCardCancelled = "Assistant.Card.Cancelled";
    public const string AssistantCardFailed = "Assistant.Card.Failed";
    public const string AssistantCardUndoable = "Assistant.Card.Undoable";
    public const string AssistantCardRunning = "Assistant.Card.Running";
    public const string AssistantCardPriorityTitle = "Assistant.Card.Priority.Title";
    public const string AssistantCardPriorityRuleNew = "Assistant.Card.Priority.RuleNew";
    public const string AssistantCardPriorityRuleUpdate = "Assistant.Card.Priority.RuleUpdate";
    public const string AssistantCardRemoveTitle = "Assistant.Card.Remove.Title";
    public const string AssistantCardCloseTitle = "Assistant.Card.Close.Title";
    public const string AssistantCardCloseItem = "Assistant.Card.Close.Item";
    public const string AssistantCardCloseRefused = "Assistant.Card.Close.Refused";
    public const string AssistantCardGpuTitle = "Assistant.Card.Gpu.Title";
    public const string AssistantCardGpuDetail = "Assistant.Card.Gpu.Detail";
    public const string AssistantCoresEfficiency = "Assistant.Cores.Efficiency";
    public const string AssistantCoresPerformance = "Assistant.Cores.Performance";
    public const string AssistantCoresCustom = "Assistant.Cores.Custom";
    /// <summary>
    /// There are four Refused keys: System, SoldaZa, AntiCheat and Changed. They are separate from
    /// Assistant.Card.Close.Refused and Assistant.Activity.Refused.
    /// </summary>
    public const string AssistantRefusedSystem = "Assistant.Refused.System";
    public const string AssistantRefusedSoldaZa = "Assistant.Refused.SoldaZa";
    public const string AssistantRefusedAntiCheat = "Assistant.Refused.AntiCheat";
    public const string AssistantRefusedChanged = "Assistant.Refused.Changed";
    public const string AssistantResultPriority = "Assistant.Result.Priority";
    public const string AssistantResultRemove = "Assistant.Result.Remove";
    public const string AssistantResultClose = "Assistant.Result.Close";
    public const string AssistantResultGpu = "Assistant.Result.Gpu";
    public const string AssistantActivityStatus = "Assistant.Activity.Status";
    public const string AssistantActivityLog = "Assistant.Activity.Log";
    public const string AssistantActivityRules = "Assistant.Activity.Rules";
    public const string AssistantActivityRulesFor = "Assistant.Activity.RulesFor";
    public const string AssistantActivityMemory = "Assistant.Activity.Memory";
    public const string AssistantActivityGpu = "Assistant.Activity.Gpu";
    public const string AssistantActivityRefused = "Assistant.Activity.Refused";
    public const string AssistantActivityNothing = "Assistant.Activity.Nothing";
    public const string AssistantActivityUnavailable = "Assistant.Activity.Unavailable";
    public const string AssistantActivityRejected = "Assistant.Activity.Rejected";
    /// <summary>
    /// This badge key belongs to the Log.Action family although it is declared in the Assistant
    /// block. Its value, not where it is declared, decides where it sits in the resources.
    /// </summary>
    public const string LogActionAssistant = "Log.ActionAssistant";
    public const string AssistantMascotIdle = "Assistant.Mascot.Idle";
    public const string AssistantMascotThinking = "Assistant.Mascot.Thinking";
    public const string AssistantMascotTalking = "Assistant.Mascot.Talking";
    public const string AssistantCardNotRunning = "Assistant.Card.NotRunning";
    /// <summary>
    /// The Remove card sub-keys continue here after Remove.Title: RulePriority, RuleCores,
    /// ResetAll, ResetPriority, ResetCores and NotRunning. Assistant.Card.NotRunning and
    /// Assistant.Card.Remove.NotRunning are distinct entries.
    /// </summary>
    public const string AssistantCardRemoveRulePriority = "Assistant.Card.Remove.RulePriority";
    public const string AssistantCardRemoveRuleCores = "Assistant.Card.Remove.RuleCores";
    public const string AssistantCardRemoveResetAll = "Assistant.Card.Remove.ResetAll";
    public const string AssistantCardRemoveResetPriority = "Assistant.Card.Remove.ResetPriority";
    public const string AssistantCardRemoveResetCores = "Assistant.Card.Remove.ResetCores";
    public const string AssistantCardRemoveNotRunning = "Assistant.Card.Remove.NotRunning";
    /// <summary>
    /// Cores.All joins Efficiency, Performance and Custom above as the fourth Assistant.Cores key.
    /// </summary>
    public const string AssistantCoresAll = "Assistant.Cores.All";
    public const string AssistantPriorityUnchanged = "Assistant.Priority.Unchanged";

    // Local toast alerts ----------------------------------------------------
    public const string LocalAlertUpdateTitle = "LocalAlert.Update.Title";
    /// <summary>
    /// The local alerts group Title, Body and Action keys under each alert's segment.
    /// RemindTomorrow and Close sit directly under LocalAlert rather than inside one alert's
    /// segment.
    /// </summary>
    public const string LocalAlertUpdateBody = "LocalAlert.Update.Body";
    public const string LocalAlertUpdateAction = "LocalAlert.Update.Action";
    public const string LocalAlertRemindTomorrow = "LocalAlert.RemindTomorrow";
    public const string LocalAlertDisplayTitle = "LocalAlert.Display.Title";
    public const string LocalAlertDisplayBody = "LocalAlert.Display.Body";
    public const string LocalAlertDisplayAction = "LocalAlert.Display.Action";
    public const string LocalAlertDisplayDontAsk = "LocalAlert.Display.DontAsk";
    public const string LocalAlertPro72Title = "LocalAlert.Pro72.Title";
    public const string LocalAlertPro72Body = "LocalAlert.Pro72.Body";
    public const string LocalAlertPro24Title = "LocalAlert.Pro24.Title";
    public const string LocalAlertPro24Body = "LocalAlert.Pro24.Body";
    public const string LocalAlertProAction = "LocalAlert.Pro.Action";
    public const string LocalAlertSampleTitle = "LocalAlert.Sample.Title";
    public const string LocalAlertSampleBody = "LocalAlert.Sample.Body";
    public const string LocalAlertSampleAction = "LocalAlert.Sample.Action";
    public const string LocalAlertSampleTag = "LocalAlert.Sample.Tag";
    public const string LocalAlertClose = "LocalAlert.Close";
    public const string LogActionLocalAlert = "Log.Action.LocalAlert";
    /// <summary>
    /// Most Settings.LocalAlerts switches have a label key and a Hint key (Enabled, Updates,
    /// Display, Membership, QuietHours). QuietFrom and QuietTo have no Hint key. The Store, Faulted
    /// and NotOwner keys are separate single entries.
    /// </summary>
    public const string SettingsLocalAlertsTitle = "Settings.LocalAlerts.Title";
    public const string SettingsLocalAlertsSubtitle = "Settings.LocalAlerts.Subtitle";
    public const string SettingsLocalAlertsEnabled = "Settings.LocalAlerts.Enabled";
    public const string SettingsLocalAlertsEnabledHint = "Settings.LocalAlerts.EnabledHint";
    public const string SettingsLocalAlertsUpdates = "Settings.LocalAlerts.Updates";
    public const string SettingsLocalAlertsUpdatesHint = "Settings.LocalAlerts.UpdatesHint";
    public const string SettingsLocalAlertsDisplay = "Settings.LocalAlerts.Display";
    public const string SettingsLocalAlertsDisplayHint = "Settings.LocalAlerts.DisplayHint";
    public const string SettingsLocalAlertsMembership = "Settings.LocalAlerts.Membership";
    public const string SettingsLocalAlertsMembershipHint = "Settings.LocalAlerts.MembershipHint";
    public const string SettingsLocalAlertsQuietHours = "Settings.LocalAlerts.QuietHours";
    public const string SettingsLocalAlertsQuietHoursHint = "Settings.LocalAlerts.QuietHoursHint";
    public const string SettingsLocalAlertsQuietFrom = "Settings.LocalAlerts.QuietFrom";
    public const string SettingsLocalAlertsQuietTo = "Settings.LocalAlerts.QuietTo";
    public const string SettingsLocalAlertsMutedDisplays = "Settings.LocalAlerts.MutedDisplays";
    public const string SettingsLocalAlertsMutedDisplaysClear = "Settings.LocalAlerts.MutedDisplaysClear";
    public const string SettingsLocalAlertsSample = "Settings.LocalAlerts.Sample";
    public const string SettingsLocalAlertsSampleQueued = "Settings.LocalAlerts.SampleQueued";
    public const string SettingsLocalAlertsSampleThrottled = "Settings.LocalAlerts.SampleThrottled";
    public const string SettingsLocalAlertsStoreCorrupt = "Settings.LocalAlerts.StoreCorrupt";
    public const string SettingsLocalAlertsStoreWriteFailed = "Settings.LocalAlerts.StoreWriteFailed";
    public const string SettingsLocalAlertsStoreReset = "Settings.LocalAlerts.StoreReset";
    public const string SettingsLocalAlertsFaulted = "Settings.LocalAlerts.Faulted";
    public const string SettingsLocalAlertsNotOwner = "Settings.LocalAlerts.NotOwner";

    // Parameterized keys ----------------------------------------------------
    public static string ForWidgetMetric(WidgetMetric metric)
        => "Widget.Metric." + metric;

    /// <summary>
    /// Same prefix-plus-member-name rule. Row keys sit under Widget.Table, apart from the
    /// Widget.Metric keys.
    /// </summary>
    public static string ForWidgetTableRow(WidgetTableRow row)
        => "Widget.Table." + row;

    /// <summary>
    /// This shares the "Widget.Metric.&lt;member&gt;" stem with ForWidgetMetric and adds
    /// ".Description". Each metric therefore needs two resource entries, and a rename must move
    /// both.
    /// </summary>
    public static string ForWidgetMetricDescription(WidgetMetric metric)
        => "Widget.Metric." + metric + ".Description";

    /// <summary>
    /// The key comes from the MetricState member name. An undefined state value turns into digits
    /// and misses the resource table.
    /// </summary>
    public static string ForWidgetState(MetricState state)
        => "Widget.State." + state;

    /// <summary>
    /// The Widget.Boost prefix has no fixed constants under it, so any BoostWidgetState member name
    /// is free to use.
    /// </summary>
    public static string ForWidgetBoostState(BoostWidgetState state)
        => "Widget.Boost." + state;

    /// <summary>
    /// Unlike the name-built keys, the contract enums are mapped member by member. Renaming a
    /// contract member then breaks compilation instead of silently changing the key, and any value
    /// without an arm maps to the Unspecified key. That includes the contract's own unspecified
    /// value and numeric values received from a newer peer. A phase added to the contract shows the
    /// Unspecified text until an arm is added here.
    /// </summary>
    public static string ForResourceProtectionPhase(SoldaZa.Contracts.V1.ResourceProtectionPhase value)
        => value switch
        {
            SoldaZa.Contracts.V1.ResourceProtectionPhase.Off => ResourceProtectionPhaseOff,
            SoldaZa.Contracts.V1.ResourceProtectionPhase.Applying => ResourceProtectionPhaseApplying,
            SoldaZa.Contracts.V1.ResourceProtectionPhase.Active => ResourceProtectionPhaseActive,
            SoldaZa.Contracts.V1.ResourceProtectionPhase.Partial => ResourceProtectionPhasePartial,
            SoldaZa.Contracts.V1.ResourceProtectionPhase.Restoring => ResourceProtectionPhaseRestoring,
            SoldaZa.Contracts.V1.ResourceProtectionPhase.RestorePending => ResourceProtectionPhaseRestorePending,
            SoldaZa.Contracts.V1.ResourceProtectionPhase.Failed => ResourceProtectionPhaseFailed,
            _ => ResourceProtectionPhaseUnspecified,
        };

    /// <summary>
    /// The four named targets each get their own key. Every other value, including future targets,
    /// falls back to Target.Unspecified.
    /// </summary>
    public static string ForResourceProtectionTarget(SoldaZa.Contracts.V1.ResourceProtectionTarget value)
        => value switch
        {
            SoldaZa.Contracts.V1.ResourceProtectionTarget.WindowsSearch => ResourceProtectionTargetWindowsSearch,
            SoldaZa.Contracts.V1.ResourceProtectionTarget.SysMain => ResourceProtectionTargetSysMain,
            SoldaZa.Contracts.V1.ResourceProtectionTarget.Defender => ResourceProtectionTargetDefender,
            SoldaZa.Contracts.V1.ResourceProtectionTarget.DeliveryOptimization => ResourceProtectionTargetDeliveryOptimization,
            _ => ResourceProtectionTargetUnspecified,
        };

    /// <summary>
    /// Pending through RestorePending each map to a dedicated key. The default arm covers the
    /// unspecified value and any outcome added later.
    /// </summary>
    public static string ForResourceProtectionOutcome(SoldaZa.Contracts.V1.ResourceProtectionOutcome value)
        => value switch
        {
            SoldaZa.Contracts.V1.ResourceProtectionOutcome.Pending => ResourceProtectionOutcomePending,
            SoldaZa.Contracts.V1.ResourceProtectionOutcome.Applied => ResourceProtectionOutcomeApplied,
            SoldaZa.Contracts.V1.ResourceProtectionOutcome.AlreadyConfigured => ResourceProtectionOutcomeAlreadyConfigured,
            SoldaZa.Contracts.V1.ResourceProtectionOutcome.Skipped => ResourceProtectionOutcomeSkipped,
            SoldaZa.Contracts.V1.ResourceProtectionOutcome.Failed => ResourceProtectionOutcomeFailed,
            SoldaZa.Contracts.V1.ResourceProtectionOutcome.Restored => ResourceProtectionOutcomeRestored,
            SoldaZa.Contracts.V1.ResourceProtectionOutcome.ExternalChange => ResourceProtectionOutcomeExternalChange,
            SoldaZa.Contracts.V1.ResourceProtectionOutcome.RestorePending => ResourceProtectionOutcomeRestorePending,
            _ => ResourceProtectionOutcomeUnspecified,
        };

    /// <summary>
    /// None is mapped explicitly so that "no reason" and "unknown reason" render differently. Only
    /// values missing from this list reach Reason.Unspecified.
    /// </summary>
    public static string ForResourceProtectionReason(SoldaZa.Contracts.V1.ResourceProtectionReason value)
        => value switch
        {
            SoldaZa.Contracts.V1.ResourceProtectionReason.None => ResourceProtectionReasonNone,
            SoldaZa.Contracts.V1.ResourceProtectionReason.Unsupported => ResourceProtectionReasonUnsupported,
            SoldaZa.Contracts.V1.ResourceProtectionReason.ManagedPolicy => ResourceProtectionReasonManagedPolicy,
            SoldaZa.Contracts.V1.ResourceProtectionReason.ActiveDependents => ResourceProtectionReasonActiveDependents,
            SoldaZa.Contracts.V1.ResourceProtectionReason.ServiceBusy => ResourceProtectionReasonServiceBusy,
            SoldaZa.Contracts.V1.ResourceProtectionReason.AccessDenied => ResourceProtectionReasonAccessDenied,
            SoldaZa.Contracts.V1.ResourceProtectionReason.Timeout => ResourceProtectionReasonTimeout,
            SoldaZa.Contracts.V1.ResourceProtectionReason.ReadBackMismatch => ResourceProtectionReasonReadBackMismatch,
            SoldaZa.Contracts.V1.ResourceProtectionReason.JournalUnavailable => ResourceProtectionReasonJournalUnavailable,
            SoldaZa.Contracts.V1.ResourceProtectionReason.ExternalChange => ResourceProtectionReasonExternalChange,
            SoldaZa.Contracts.V1.ResourceProtectionReason.Cancelled => ResourceProtectionReasonCancelled,
            SoldaZa.Contracts.V1.ResourceProtectionReason.EntitlementRejected => ResourceProtectionReasonEntitlementRejected,
            SoldaZa.Contracts.V1.ResourceProtectionReason.PendingRecovery => ResourceProtectionReasonPendingRecovery,
            SoldaZa.Contracts.V1.ResourceProtectionReason.WindowsError => ResourceProtectionReasonWindowsError,
            _ => ResourceProtectionReasonUnspecified,
        };

    /// <summary>
    /// The ShellAction prefix has no fixed constants in this class. The key is exactly
    /// "ShellAction." followed by the status member name.
    /// </summary>
    public static string ForShellStatus(ShellActionStatus status)
        => "ShellAction." + status;

    /// <summary>
    /// This builds "GpuPref.&lt;mode name&gt;", so renaming a GpuPreferenceMode member requires
    /// renaming its resource entry.
    /// </summary>
    public static string ForGpuPreference(GpuPreferenceMode mode)
        => "GpuPref." + mode;

    /// <summary>
    /// This builds "Effect.&lt;kind name&gt;" from the WatchedEffectKind member name, and an
    /// undefined kind becomes a numeric key.
    /// </summary>
    public static string ForEffectKind(WatchedEffectKind kind)
        => "Effect." + kind;

    /// <summary>
    /// This builds "Boost.&lt;duration name&gt;". The top-level Boost prefix is separate from the
    /// Widget.Boost and Monitor.Boost families.
    /// </summary>
    public static string ForBoostDuration(BoostDuration duration)
        => "Boost." + duration;

    /// <summary>
    /// Title and description keys both come from the same TweakId name, e.g. "Tweaks.Title.X" and
    /// "Tweaks.Desc.X". Each tweak id needs both entries, and a rename must update both.
    /// </summary>
    public static string ForTweakTitle(TweakId id) => "Tweaks.Title." + id;
    /// <summary>
    /// An undefined TweakId value turns into its number. Traced example: a value of 99 with no
    /// member gives "Tweaks.Desc.99", which has no resource entry. Each call builds a new string,
    /// and nothing is cached.
    /// </summary>
    public static string ForTweakDescription(TweakId id) => "Tweaks.Desc." + id;
    /// <summary>
    /// The state, effect, reason, presence, group, priority and risk keys each have their own
    /// Tweaks.&lt;category&gt; prefix. Identical member names in different enums therefore cannot
    /// collide.
    /// </summary>
    public static string ForTweakState(TweakStatus status) => "Tweaks.State." + status;
    /// <summary>
    /// The concatenation calls the enum's ToString, so the key follows the member name exactly,
    /// including its casing. A member named Foo gives "Tweaks.Effect.Foo".
    /// </summary>
    public static string ForTweakEffect(TweakEffect effect) => "Tweaks.Effect." + effect;
    /// <summary>
    /// Unlike the ResourceProtection reason switch, this builder has no fallback arm. Every value,
    /// defined or not, produces a key, and an undefined one yields a numeric key with no entry.
    /// </summary>
    public static string ForTweakReason(TweakReason reason) => "Tweaks.Reason." + reason;
    /// <summary>
    /// The keys built here sit under Tweaks.Presence. The fixed Tweaks.HeaderPresence column key
    /// has no dot after Header, so it never equals a built presence key.
    /// </summary>
    public static string ForTweakPresence(TweakValuePresence presence) => "Tweaks.Presence." + presence;
    public static string ForTweakGroup(TweakGroupKind group) => "Tweaks.Group." + group;
    /// <summary>
    /// This builds from the tweak's own priority enum under Tweaks.Priority. It is unrelated to
    /// process-priority keys such as Proc.Header.Priority or Log.ActionPriority.
    /// </summary>
    public static string ForTweakPriority(TweakPriority priority) => "Tweaks.Priority." + priority;
    /// <summary>
    /// Like the other Tweaks builders, this accepts any value of its enum and returns a key for
    /// each one. Enum-to-string conversion works for every numeric value.
    /// </summary>
    public static string ForTweakRisk(TweakRisk risk) => "Tweaks.Risk." + risk;

    /// The app-owned text key for an error code.
    public static string ForErrorCode(ErrorCode code)
        => "Error." + code;

    // Optimization module -----------------------------------------------------
    public static string ForNetAccelStatus(NetAccelStatus status) => "NetAccel.Status." + status;
    /// <summary>
    /// Traced example: a NetAccelReason member named Timeout gives "NetAccel.Reason.Timeout". The
    /// fixed Preparation keys and RegionReason keys in this class are never returned from here.
    /// </summary>
    public static string ForNetAccelReason(NetAccelReason reason) => "NetAccel.Reason." + reason;

    // Network monitor -------------------------------------------------------
    public static string ForMonitorSource(global::SoldaZa.Contracts.V1.MonitorSampleSource source) => "Monitor.Source." + source;
    /// <summary>
    /// Health and throttle keys use Monitor.Health and Monitor.Throttle. The fixed
    /// MonitorThrottleNone is "Monitor.ThrottleNone", without a dot, so it stays distinct from any
    /// throttle reason named None.
    /// </summary>
    public static string ForMonitorStoreHealth(MonitorStoreHealth health) => "Monitor.Health." + health;
    public static string ForMonitorThrottleReason(MonitorThrottleReason reason) => "Monitor.Throttle." + reason;
    /// <summary>
    /// The parameter is fully qualified as the Presentation.Monitoring type, and its member names
    /// form "Monitor.SideApp.&lt;name&gt;".
    /// </summary>
    public static string ForSideAppCategory(global::SoldaZa.Presentation.Monitoring.SideAppCategory category)
        => "Monitor.SideApp." + category;
    /// <summary>
    /// Any AdvisoryCode member must avoid the fixed names under Monitor.Advisory (Title, Hint,
    /// Idle, None, CountFormat), because a clash would reuse that text.
    /// </summary>
    public static string ForAdvisory(AdvisoryCode code) => "Monitor.Advisory." + code;
    /// <summary>
    /// Severity keys nest one level deeper, under Monitor.Advisory.Severity. An AdvisoryCode member
    /// named Severity would yield "Monitor.Advisory.Severity", which differs from these only by the
    /// trailing segment.
    /// </summary>
    public static string ForAdvisorySeverity(AdvisorySeverity severity) => "Monitor.Advisory.Severity." + severity;
    /// <summary>
    /// The same AdvisoryCode is keyed a second time under Monitor.Retro.Leg. Each code needs an
    /// entry in both families if both views can show it.
    /// </summary>
    public static string ForRetroLeg(AdvisoryCode code) => "Monitor.Retro.Leg." + code;
    /// <summary>
    /// A SessionRecommendationCode member named None would produce "Monitor.Retro.Reco.None". That
    /// string differs from the fixed "Monitor.Retro.RecoNone", so the two render from separate
    /// entries.
    /// </summary>
    public static string ForSessionRecommendation(SessionRecommendationCode code) => "Monitor.Retro.Reco." + code;
    /// <summary>
    /// Role labels come from the AiChatRowKind member names under Monitor.Ai.Role.
    /// </summary>
    public static string ForAiRole(AiChatRowKind kind) => "Monitor.Ai.Role." + kind;
    /// <summary>
    /// Reason and decline keys use separate sub-prefixes of Monitor.Boost, so the two enums may
    /// share member names without sharing text.
    /// </summary>
    public static string ForBoostReason(BoostPlanReason reason) => "Monitor.Boost.Reason." + reason;
    /// <summary>
    /// The fixed MonitorBoostDeclineFormat value, "Monitor.Boost.DeclineFormat", has no dot after
    /// Decline. Like DeclineTitle, it stays outside the "Monitor.Boost.Decline." family built here.
    /// </summary>
    public static string ForBoostDecline(BoostDeclineReason reason) => "Monitor.Boost.Decline." + reason;
}
