#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace SoldaZa.Contracts.V1 {

  #region Enums
  /// <summary>Relative GPU priority applied by NVIDIA NVAPI or AMD ADLX.</summary>
  public enum GpuPriority {
    /// <summary>
    /// Zero is the proto3 default, so a field that was never set reads back as Unspecified rather
    /// than as a real priority.
    /// </summary>
    [pbr::OriginalName("GPU_PRIORITY_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("GPU_PRIORITY_IDLE")] Idle = 1,
    [pbr::OriginalName("GPU_PRIORITY_BELOW_NORMAL")] BelowNormal = 2,
    [pbr::OriginalName("GPU_PRIORITY_NORMAL")] Normal = 3,
    [pbr::OriginalName("GPU_PRIORITY_ABOVE_NORMAL")] AboveNormal = 4,
    /// <summary>
    /// Numbers rise with priority from Idle 1 to High 5, so a numeric comparison such as High &gt;
    /// Normal (5 &gt; 3) orders them. A new level needs a new number rather than a renumbering,
    /// because the existing numbers are already in encoded data.
    /// </summary>
    [pbr::OriginalName("GPU_PRIORITY_HIGH")] High = 5,
  }

  /// <summary>Why a tuning action was restored.</summary>
  public enum GpuRevertReason {
    /// <summary>
    /// A reason sent as 3 is read as Temperature by any peer with the same numbering. JSON uses the
    /// attribute text instead, so renaming a C# member changes neither encoding.
    /// </summary>
    [pbr::OriginalName("GPU_REVERT_REASON_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("GPU_REVERT_REASON_REQUESTED")] Requested = 1,
    [pbr::OriginalName("GPU_REVERT_REASON_USER_OPTED_OUT")] UserOptedOut = 2,
    [pbr::OriginalName("GPU_REVERT_REASON_TEMPERATURE")] Temperature = 3,
    [pbr::OriginalName("GPU_REVERT_REASON_THERMAL_THROTTLE")] ThermalThrottle = 4,
    [pbr::OriginalName("GPU_REVERT_REASON_READ_FAILED")] ReadFailed = 5,
    [pbr::OriginalName("GPU_REVERT_REASON_DRIVER_LOST")] DriverLost = 6,
    [pbr::OriginalName("GPU_REVERT_REASON_SUPERVISOR_STALLED")] SupervisorStalled = 7,
    /// <summary>
    /// The runtime keeps a received number that is not listed here, such as 9, as a raw value cast
    /// to this enum instead of rejecting it, so a switch over reasons needs a default branch.
    /// </summary>
    [pbr::OriginalName("GPU_REVERT_REASON_PROFILE_CHANGED")] ProfileChanged = 8,
  }

  /// <summary>
  /// Only two providers are defined. An unset field reads as Unspecified, which names neither
  /// provider.
  /// </summary>
  public enum GpuTuningProvider {
    [pbr::OriginalName("GPU_TUNING_PROVIDER_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("GPU_TUNING_PROVIDER_NVIDIA_NVAPI")] NvidiaNvapi = 1,
    [pbr::OriginalName("GPU_TUNING_PROVIDER_AMD_ADLX")] AmdAdlx = 2,
  }

  /// <summary>Windows storage resource priority supported by the Native API.</summary>
  public enum IoPriority {
    /// <summary>
    /// The usable levels run from VeryLow 1 to Critical 5. For JSON input written as names, the
    /// parser looks values up by these attribute strings, so the strings must match exactly.
    /// </summary>
    [pbr::OriginalName("IO_PRIORITY_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("IO_PRIORITY_VERY_LOW")] VeryLow = 1,
    [pbr::OriginalName("IO_PRIORITY_LOW")] Low = 2,
    [pbr::OriginalName("IO_PRIORITY_NORMAL")] Normal = 3,
    [pbr::OriginalName("IO_PRIORITY_HIGH")] High = 4,
    [pbr::OriginalName("IO_PRIORITY_CRITICAL")] Critical = 5,
  }

  /// <summary>Documented Windows memory-priority levels.</summary>
  public enum MemoryPriority {
    /// <summary>
    /// Six levels rise from Lowest 1 to Normal 6, so Normal is the highest number here, not a
    /// midpoint.
    /// </summary>
    [pbr::OriginalName("MEMORY_PRIORITY_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("MEMORY_PRIORITY_LOWEST")] Lowest = 1,
    [pbr::OriginalName("MEMORY_PRIORITY_VERY_LOW")] VeryLow = 2,
    [pbr::OriginalName("MEMORY_PRIORITY_LOW")] Low = 3,
    [pbr::OriginalName("MEMORY_PRIORITY_MEDIUM")] Medium = 4,
    [pbr::OriginalName("MEMORY_PRIORITY_BELOW_NORMAL")] BelowNormal = 5,
    [pbr::OriginalName("MEMORY_PRIORITY_NORMAL")] Normal = 6,
  }

  /// <summary>Typed cause of an Advisory or stable degraded state.</summary>
  public enum MonitorAdvisoryCode {
    /// <summary>
    /// Each code is a single cause, and the enum has no Flags attribute, so causes cannot be
    /// combined bitwise into one value.
    /// </summary>
    [pbr::OriginalName("MONITOR_ADVISORY_CODE_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("MONITOR_ADVISORY_CODE_CPU_PERFORMANCE_LIMITED")] CpuPerformanceLimited = 1,
    [pbr::OriginalName("MONITOR_ADVISORY_CODE_MEMORY_PRESSURE")] MemoryPressure = 2,
    [pbr::OriginalName("MONITOR_ADVISORY_CODE_COMMIT_NEAR_LIMIT")] CommitNearLimit = 3,
  }

  /// <summary>
  /// An unset field reads as Unspecified, which matches neither AutoDetected 1 nor UserSelected 2,
  /// so a check for either source does not pass by default.
  /// </summary>
  public enum MonitorGameSelectionSource {
    [pbr::OriginalName("MONITOR_GAME_SELECTION_SOURCE_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("MONITOR_GAME_SELECTION_SOURCE_AUTO_DETECTED")] AutoDetected = 1,
    [pbr::OriginalName("MONITOR_GAME_SELECTION_SOURCE_USER_SELECTED")] UserSelected = 2,
  }

  /// <summary>Producer that generated a sample.</summary>
  public enum MonitorSampleSource {
    /// <summary>
    /// Zero belongs to neither producer, so a sample that never had its source set is not counted
    /// as Service or DesktopUi.
    /// </summary>
    [pbr::OriginalName("MONITOR_SAMPLE_SOURCE_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("MONITOR_SAMPLE_SOURCE_SERVICE")] Service = 1,
    [pbr::OriginalName("MONITOR_SAMPLE_SOURCE_DESKTOP_UI")] DesktopUi = 2,
  }

  /// <summary>Local persistence state.</summary>
  public enum MonitorStoreHealth {
    /// <summary>
    /// Ok is 1, not 0, so a missing health value reads as Unspecified and is not mistaken for a
    /// healthy store.
    /// </summary>
    [pbr::OriginalName("MONITOR_STORE_HEALTH_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("MONITOR_STORE_HEALTH_OK")] Ok = 1,
    [pbr::OriginalName("MONITOR_STORE_HEALTH_QUARANTINED")] Quarantined = 2,
    [pbr::OriginalName("MONITOR_STORE_HEALTH_UNWRITABLE")] Unwritable = 3,
  }

  /// <summary>
  /// With no Flags attribute, one value holds one throttle reason. PowerLimit 4 and Thermal 1
  /// cannot be ORed together.
  /// </summary>
  public enum MonitorThrottleReason {
    [pbr::OriginalName("MONITOR_THROTTLE_REASON_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("MONITOR_THROTTLE_REASON_THERMAL")] Thermal = 1,
    [pbr::OriginalName("MONITOR_THROTTLE_REASON_PROCHOT")] Prochot = 2,
    [pbr::OriginalName("MONITOR_THROTTLE_REASON_CRITICAL")] Critical = 3,
    [pbr::OriginalName("MONITOR_THROTTLE_REASON_POWER_LIMIT")] PowerLimit = 4,
  }

  /// <summary>
  /// Target 1 and RegionBeacon 2 share names and numbers with NetAccelTermSource, so an integer
  /// cast between the two enums keeps those names. Dark 3 and GameProbe 4 have no counterpart
  /// there.
  /// </summary>
  public enum NetAccelEvidence {
    [pbr::OriginalName("NET_ACCEL_EVIDENCE_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("NET_ACCEL_EVIDENCE_TARGET")] Target = 1,
    [pbr::OriginalName("NET_ACCEL_EVIDENCE_REGION_BEACON")] RegionBeacon = 2,
    [pbr::OriginalName("NET_ACCEL_EVIDENCE_DARK")] Dark = 3,
    [pbr::OriginalName("NET_ACCEL_EVIDENCE_GAME_PROBE")] GameProbe = 4,
  }

  /// <summary>
  /// None at 1 states that there is no blocker, separately from Unspecified at 0. An unset field
  /// therefore does not claim that the install is unblocked.
  /// </summary>
  public enum NetAccelInstallBlocker {
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_NONE")] None = 1,
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_PENDING")] Pending = 2,
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_CAPABILITY_MISSING")] CapabilityMissing = 3,
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_WEAK_HOST_SEND")] WeakHostSend = 4,
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_ALLOWED_IPS")] AllowedIps = 5,
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_TUNNEL_UNAVAILABLE")] TunnelUnavailable = 6,
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_NETWORK_UNKNOWN")] NetworkUnknown = 7,
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_NETWORK_CHANGED")] NetworkChanged = 8,
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_BLOCKED_BY_LIVE_FLOW")] BlockedByLiveFlow = 9,
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_CONFLICTING_REGION_POLICY")] ConflictingRegionPolicy = 10,
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_CAPACITY")] Capacity = 11,
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_ROUTE_WRITE_FAILED")] RouteWriteFailed = 12,
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_ROUTE_VERIFICATION_FAILED")] RouteVerificationFailed = 13,
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_STALE_EVIDENCE")] StaleEvidence = 14,
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_DISABLED")] Disabled = 15,
    /// <summary>
    /// Numbers run without gaps from None 1 to NotAuthorized 16. A new blocker takes 17, because
    /// reusing a number would make older data decode as a different blocker.
    /// </summary>
    [pbr::OriginalName("NET_ACCEL_INSTALL_BLOCKER_NOT_AUTHORIZED")] NotAuthorized = 16,
  }

  /// <summary>
  /// Unspecified at zero means that no verdict was carried, which is distinct from either Relay 1
  /// or Direct 2.
  /// </summary>
  public enum NetAccelLearnedVerdict {
    [pbr::OriginalName("NET_ACCEL_LEARNED_VERDICT_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("NET_ACCEL_LEARNED_VERDICT_RELAY")] Relay = 1,
    [pbr::OriginalName("NET_ACCEL_LEARNED_VERDICT_DIRECT")] Direct = 2,
  }

  /// <summary>
  /// Complete has the highest listed number, 3. A check such as phase &gt;= Relay therefore also
  /// matches Complete.
  /// </summary>
  public enum NetAccelPreparationPhase {
    [pbr::OriginalName("NET_ACCEL_PREPARATION_PHASE_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_PHASE_DIRECT")] Direct = 1,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_PHASE_RELAY")] Relay = 2,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_PHASE_COMPLETE")] Complete = 3,
  }

  /// <summary>
  /// Success outcomes such as RelaySelected 12 and Completed 13 sit among failure causes such as
  /// NoEndpoint 4. A single numeric range cannot separate success from failure, so the values must
  /// be listed explicitly.
  /// </summary>
  public enum NetAccelPreparationReason {
    [pbr::OriginalName("NET_ACCEL_PREPARATION_REASON_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_REASON_PENDING")] Pending = 1,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_REASON_OUTSIDE_LATENCY_LIMIT")] OutsideLatencyLimit = 2,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_REASON_INSUFFICIENT_REPLIES")] InsufficientReplies = 3,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_REASON_NO_ENDPOINT")] NoEndpoint = 4,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_REASON_LOCAL_ERROR")] LocalError = 5,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_REASON_DEADLINE")] Deadline = 6,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_REASON_STALE")] Stale = 7,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_REASON_NO_USABLE_RELAY")] NoUsableRelay = 8,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_REASON_NO_GAIN")] NoGain = 9,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_REASON_USER_DIRECT")] UserDirect = 10,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_REASON_PINNED_UNAVAILABLE")] PinnedUnavailable = 11,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_REASON_RELAY_SELECTED")] RelaySelected = 12,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_REASON_COMPLETED")] Completed = 13,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_REASON_CANCELLED")] Cancelled = 14,
  }

  public enum NetAccelPreparationTarget {
    [pbr::OriginalName("NET_ACCEL_PREPARATION_TARGET_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_TARGET_LIVE_GAME")] LiveGame = 1,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_TARGET_LEARNED_GAME")] LearnedGame = 2,
    [pbr::OriginalName("NET_ACCEL_PREPARATION_TARGET_DISCOVERED_GAME")] DiscoveredGame = 3,
  }

  /// <summary>
  /// LocalError is 3 and Deadline is 4 here, but 6 and 7 in NetAccelRegionEligibility. A conversion
  /// between the two enums has to map by member, not by number.
  /// </summary>
  public enum NetAccelProbeCompletion {
    [pbr::OriginalName("NET_ACCEL_PROBE_COMPLETION_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("NET_ACCEL_PROBE_COMPLETION_PENDING")] Pending = 1,
    [pbr::OriginalName("NET_ACCEL_PROBE_COMPLETION_MEASURED")] Measured = 2,
    [pbr::OriginalName("NET_ACCEL_PROBE_COMPLETION_LOCAL_ERROR")] LocalError = 3,
    [pbr::OriginalName("NET_ACCEL_PROBE_COMPLETION_DEADLINE")] Deadline = 4,
  }

  /// <summary>
  /// Ok is 1, leaving zero for an unset reason. NoConfig is 2 and Disabled is 3 here, while
  /// NetAccelStatus uses 1 and 2 for members of the same names, so casting a reason to a status
  /// gives the wrong member.
  /// </summary>
  public enum NetAccelReason {
    [pbr::OriginalName("NET_ACCEL_REASON_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("NET_ACCEL_REASON_OK")] Ok = 1,
    [pbr::OriginalName("NET_ACCEL_REASON_NO_CONFIG")] NoConfig = 2,
    [pbr::OriginalName("NET_ACCEL_REASON_DISABLED")] Disabled = 3,
    [pbr::OriginalName("NET_ACCEL_REASON_HANDSHAKE_STALE")] HandshakeStale = 4,
    [pbr::OriginalName("NET_ACCEL_REASON_GAME_NOT_RUNNING")] GameNotRunning = 5,
    [pbr::OriginalName("NET_ACCEL_REASON_GAME_ALREADY_RUNNING")] GameAlreadyRunning = 6,
    [pbr::OriginalName("NET_ACCEL_REASON_PROBE_PENDING")] ProbePending = 7,
    [pbr::OriginalName("NET_ACCEL_REASON_NO_GAIN")] NoGain = 8,
    [pbr::OriginalName("NET_ACCEL_REASON_HIGHER_LOSS")] HigherLoss = 9,
    [pbr::OriginalName("NET_ACCEL_REASON_ROUTE_CAPACITY")] RouteCapacity = 10,
    [pbr::OriginalName("NET_ACCEL_REASON_FLOW_WATCH_UNAVAILABLE")] FlowWatchUnavailable = 11,
    [pbr::OriginalName("NET_ACCEL_REASON_PROBE_PATH_UNAVAILABLE")] ProbePathUnavailable = 12,
    [pbr::OriginalName("NET_ACCEL_REASON_ROUTE_ALL")] RouteAll = 13,
    [pbr::OriginalName("NET_ACCEL_REASON_CHOICE_CHANGED")] ChoiceChanged = 14,
    [pbr::OriginalName("NET_ACCEL_REASON_TIMED_OUT")] TimedOut = 15,
  }

  /// <summary>
  /// Names shared with NetAccelPreparationReason have different numbers: OutsideLatencyLimit is 3
  /// here but 2 there, and Stale is 8 here but 7 there. An integer cast between the two enums gives
  /// the wrong value, so map them member by member.
  /// </summary>
  public enum NetAccelRegionEligibility {
    [pbr::OriginalName("NET_ACCEL_REGION_ELIGIBILITY_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("NET_ACCEL_REGION_ELIGIBILITY_PENDING")] Pending = 1,
    [pbr::OriginalName("NET_ACCEL_REGION_ELIGIBILITY_ELIGIBLE")] Eligible = 2,
    [pbr::OriginalName("NET_ACCEL_REGION_ELIGIBILITY_OUTSIDE_LATENCY_LIMIT")] OutsideLatencyLimit = 3,
    [pbr::OriginalName("NET_ACCEL_REGION_ELIGIBILITY_INSUFFICIENT_REPLIES")] InsufficientReplies = 4,
    [pbr::OriginalName("NET_ACCEL_REGION_ELIGIBILITY_NO_ENDPOINT")] NoEndpoint = 5,
    [pbr::OriginalName("NET_ACCEL_REGION_ELIGIBILITY_LOCAL_ERROR")] LocalError = 6,
    [pbr::OriginalName("NET_ACCEL_REGION_ELIGIBILITY_DEADLINE")] Deadline = 7,
    [pbr::OriginalName("NET_ACCEL_REGION_ELIGIBILITY_STALE")] Stale = 8,
  }

  /// <summary>
  /// Ready has the highest number, 11, and Cleanup sits just below it at 10. A check such as stage
  /// &gt;= Handshake (9) therefore also matches Cleanup.
  /// </summary>
  public enum NetAccelSetupStage {
    [pbr::OriginalName("NET_ACCEL_SETUP_STAGE_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("NET_ACCEL_SETUP_STAGE_WAITING_AUTHORITY")] WaitingAuthority = 1,
    [pbr::OriginalName("NET_ACCEL_SETUP_STAGE_DRIVER")] Driver = 2,
    [pbr::OriginalName("NET_ACCEL_SETUP_STAGE_ADAPTER")] Adapter = 3,
    [pbr::OriginalName("NET_ACCEL_SETUP_STAGE_OWNERSHIP")] Ownership = 4,
    [pbr::OriginalName("NET_ACCEL_SETUP_STAGE_ADDRESS")] Address = 5,
    [pbr::OriginalName("NET_ACCEL_SETUP_STAGE_MTU")] Mtu = 6,
    [pbr::OriginalName("NET_ACCEL_SETUP_STAGE_WIREGUARD")] Wireguard = 7,
    [pbr::OriginalName("NET_ACCEL_SETUP_STAGE_INTERFACE_UP")] InterfaceUp = 8,
    [pbr::OriginalName("NET_ACCEL_SETUP_STAGE_HANDSHAKE")] Handshake = 9,
    [pbr::OriginalName("NET_ACCEL_SETUP_STAGE_CLEANUP")] Cleanup = 10,
    [pbr::OriginalName("NET_ACCEL_SETUP_STAGE_READY")] Ready = 11,
  }

  /// <summary>
  /// An unset status reads as Unspecified, which is none of the listed states, so it is not taken
  /// as NoConfig 1 or Disabled 2.
  /// </summary>
  public enum NetAccelStatus {
    [pbr::OriginalName("NET_ACCEL_STATUS_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("NET_ACCEL_STATUS_NO_CONFIG")] NoConfig = 1,
    [pbr::OriginalName("NET_ACCEL_STATUS_DISABLED")] Disabled = 2,
    [pbr::OriginalName("NET_ACCEL_STATUS_TUNNEL_DOWN")] TunnelDown = 3,
    [pbr::OriginalName("NET_ACCEL_STATUS_ARMED")] Armed = 4,
    [pbr::OriginalName("NET_ACCEL_STATUS_ACTIVE")] Active = 5,
    [pbr::OriginalName("NET_ACCEL_STATUS_BYPASSED_NO_GAIN")] BypassedNoGain = 6,
    [pbr::OriginalName("NET_ACCEL_STATUS_DEGRADED")] Degraded = 7,
    [pbr::OriginalName("NET_ACCEL_STATUS_WAITING_RESTART")] WaitingRestart = 8,
  }

  /// <summary>
  /// Running 1 is the only value here that is not a final result. Found, NoneFound and Failed take
  /// 2 to 4.
  /// </summary>
  public enum NetAccelTargetDiscovery {
    [pbr::OriginalName("NET_ACCEL_TARGET_DISCOVERY_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("NET_ACCEL_TARGET_DISCOVERY_RUNNING")] Running = 1,
    [pbr::OriginalName("NET_ACCEL_TARGET_DISCOVERY_FOUND")] Found = 2,
    [pbr::OriginalName("NET_ACCEL_TARGET_DISCOVERY_NONE_FOUND")] NoneFound = 3,
    [pbr::OriginalName("NET_ACCEL_TARGET_DISCOVERY_FAILED")] Failed = 4,
  }

  /// <summary>
  /// Both members match NetAccelEvidence in name and number, Target 1 and RegionBeacon 2.
  /// </summary>
  public enum NetAccelTermSource {
    [pbr::OriginalName("NET_ACCEL_TERM_SOURCE_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("NET_ACCEL_TERM_SOURCE_TARGET")] Target = 1,
    [pbr::OriginalName("NET_ACCEL_TERM_SOURCE_REGION_BEACON")] RegionBeacon = 2,
  }

  /// <summary>
  /// The zero member is Unknown rather than Unspecified, so an unset field reads as Unknown. A
  /// check for Down (1) will not match it.
  /// </summary>
  public enum NetAccelTunnelCarry {
    [pbr::OriginalName("NET_ACCEL_TUNNEL_CARRY_UNKNOWN")] Unknown = 0,
    [pbr::OriginalName("NET_ACCEL_TUNNEL_CARRY_DOWN")] Down = 1,
    [pbr::OriginalName("NET_ACCEL_TUNNEL_CARRY_HANDSHAKE_ONLY")] HandshakeOnly = 2,
    [pbr::OriginalName("NET_ACCEL_TUNNEL_CARRY_CARRYING")] Carrying = 3,
  }

  /// <summary>
  /// The attribute strings use the prefix ONLINE_CONTEXT while the type is named OnlineContextKind.
  /// JSON names follow the attribute strings, so clients must send those strings exactly.
  /// </summary>
  public enum OnlineContextKind {
    [pbr::OriginalName("ONLINE_CONTEXT_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("ONLINE_CONTEXT_SYSTEM")] System = 1,
    [pbr::OriginalName("ONLINE_CONTEXT_GAME")] Game = 2,
    [pbr::OriginalName("ONLINE_CONTEXT_RELAY")] Relay = 3,
  }

  public enum OnlineIdentityIntent {
    /// <summary>
    /// Zero is OnlineIdentityNormal, so an intent left unset reads as the normal path rather than
    /// as any recovery or device action.
    /// </summary>
    [pbr::OriginalName("ONLINE_IDENTITY_NORMAL")] OnlineIdentityNormal = 0,
    [pbr::OriginalName("ONLINE_IDENTITY_BEGIN_RECOVERY")] OnlineIdentityBeginRecovery = 1,
    [pbr::OriginalName("ONLINE_IDENTITY_BEGIN_SOFTWARE_RECOVERY")] OnlineIdentityBeginSoftwareRecovery = 2,
    [pbr::OriginalName("ONLINE_IDENTITY_CANCEL_RECOVERY")] OnlineIdentityCancelRecovery = 3,
    [pbr::OriginalName("ONLINE_IDENTITY_REPLACE_UNAVAILABLE_RECOVERY")] OnlineIdentityReplaceUnavailableRecovery = 4,
    [pbr::OriginalName("ONLINE_IDENTITY_BEGIN_GUIDED_RECOVERY")] OnlineIdentityBeginGuidedRecovery = 5,
    [pbr::OriginalName("ONLINE_IDENTITY_MANAGE_DEVICES")] OnlineIdentityManageDevices = 6,
  }

  public enum OnlineReconnectState {
    /// <summary>
    /// Zero is OnlineReconnectNone, so an unset field means no reconnect is under way.
    /// OnlineReconnectExhausted at 2 stays distinct from it.
    /// </summary>
    [pbr::OriginalName("ONLINE_RECONNECT_NONE")] OnlineReconnectNone = 0,
    [pbr::OriginalName("ONLINE_RECONNECT_IN_PROGRESS")] OnlineReconnectInProgress = 1,
    [pbr::OriginalName("ONLINE_RECONNECT_EXHAUSTED")] OnlineReconnectExhausted = 2,
  }

  /// <summary>
  /// Off is 1 and On is 2, so the value cannot be treated as a boolean: zero means Unspecified, not
  /// Off.
  /// </summary>
  public enum PowerEffectState {
    [pbr::OriginalName("POWER_EFFECT_STATE_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("POWER_EFFECT_STATE_OFF")] Off = 1,
    [pbr::OriginalName("POWER_EFFECT_STATE_ON")] On = 2,
  }

  /// <summary>Windows process-class priority requested for the game process.</summary>
  public enum PriorityClass {
    /// <summary>
    /// The numbers and level names are the same as in GpuPriority, from Idle 1 to High 5, with
    /// Unspecified at 0. For the listed members, an integer cast between the two enums keeps the
    /// name.
    /// </summary>
    [pbr::OriginalName("PRIORITY_CLASS_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("PRIORITY_CLASS_IDLE")] Idle = 1,
    [pbr::OriginalName("PRIORITY_CLASS_BELOW_NORMAL")] BelowNormal = 2,
    [pbr::OriginalName("PRIORITY_CLASS_NORMAL")] Normal = 3,
    [pbr::OriginalName("PRIORITY_CLASS_ABOVE_NORMAL")] AboveNormal = 4,
    [pbr::OriginalName("PRIORITY_CLASS_HIGH")] High = 5,
  }

  #endregion

}

#endregion Designer generated code
