#pragma warning disable 1591, 0612, 3021, 8981

namespace SoldaZa.Contracts.V1 {
  /// <summary>
  /// In proto3 C#, parsing keeps an integer this list does not define instead of rejecting it, so a
  /// value from a newer peer arrives as a cast such as (ResourceProtectionOutcome)9. Any switch
  /// over this enum needs a default branch for that case.
  /// </summary>
  public enum ResourceProtectionOutcome {
    /// <summary>
    /// Google.Protobuf's JSON formatter writes the attribute string, for example
    /// RESOURCE_PROTECTION_OUTCOME_PENDING for Pending, while Enum.ToString gives "Pending".
    /// Renaming a C# member leaves JSON unchanged, but editing the attribute text changes it and
    /// breaks parsing of JSON written earlier.
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_OUTCOME_UNSPECIFIED")] Unspecified = 0,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_OUTCOME_PENDING")] Pending = 1,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_OUTCOME_APPLIED")] Applied = 2,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_OUTCOME_ALREADY_CONFIGURED")] AlreadyConfigured = 3,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_OUTCOME_SKIPPED")] Skipped = 4,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_OUTCOME_FAILED")] Failed = 5,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_OUTCOME_RESTORED")] Restored = 6,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_OUTCOME_EXTERNAL_CHANGE")] ExternalChange = 7,
    /// <summary>
    /// RestorePending is 8 here but 6 in ResourceProtectionPhase, and ExternalChange is 7 here but
    /// 10 in ResourceProtectionReason. Convert between these enums member by member, never by
    /// casting the integer.
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_OUTCOME_RESTORE_PENDING")] RestorePending = 8,
  }

  /// <summary>
  /// Shares several member names with ResourceProtectionOutcome but not their numbers. Casting
  /// outcome Failed (5) to this type gives Restoring, and casting outcome RestorePending (8) gives
  /// a value this enum does not define. Off (1) is a value a sender writes explicitly, while
  /// Unspecified (0) is what a message that never set the phase reads as.
  /// </summary>
  public enum ResourceProtectionPhase {
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_PHASE_UNSPECIFIED")] Unspecified = 0,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_PHASE_OFF")] Off = 1,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_PHASE_APPLYING")] Applying = 2,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_PHASE_ACTIVE")] Active = 3,
    /// <summary>
    /// Partial (4) sits between Active and Restoring, so ordering comparisons such as phase &gt;=
    /// Active also admit Partial, Restoring and the later values; test members by equality instead.
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_PHASE_PARTIAL")] Partial = 4,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_PHASE_RESTORING")] Restoring = 5,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_PHASE_RESTORE_PENDING")] RestorePending = 6,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_PHASE_FAILED")] Failed = 7,
  }

  /// <summary>
  /// Keeps Unspecified (0) apart from None (1): 0 is what an unset field reads as, and None has to
  /// be written by the sender. This lets a reader tell a reason that was never filled in from one
  /// that was set to none.
  /// </summary>
  public enum ResourceProtectionReason {
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_UNSPECIFIED")] Unspecified = 0,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_NONE")] None = 1,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_UNSUPPORTED")] Unsupported = 2,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_MANAGED_POLICY")] ManagedPolicy = 3,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_ACTIVE_DEPENDENTS")] ActiveDependents = 4,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_SERVICE_BUSY")] ServiceBusy = 5,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_ACCESS_DENIED")] AccessDenied = 6,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_TIMEOUT")] Timeout = 7,
    /// <summary>
    /// Several of these reasons recur in UltraBoostReason under other numbers. ReadBackMismatch is
    /// 8 here and 13 there, JournalUnavailable 9 and 11, ExternalChange 10 and 12, and Cancelled 11
    /// and 14. A shared handler must map them by member, not by integer.
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_READ_BACK_MISMATCH")] ReadBackMismatch = 8,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_JOURNAL_UNAVAILABLE")] JournalUnavailable = 9,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_EXTERNAL_CHANGE")] ExternalChange = 10,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_CANCELLED")] Cancelled = 11,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_ENTITLEMENT_REJECTED")] EntitlementRejected = 12,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_PENDING_RECOVERY")] PendingRecovery = 13,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_WINDOWS_ERROR")] WindowsError = 14,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_REASON_RESTART_REQUIRED")] RestartRequired = 15,
  }

  /// <summary>
  /// Four concrete targets numbered 1 to 4. Because 0 is left as Unspecified, a target field that
  /// was never set does not select one of them.
  /// </summary>
  public enum ResourceProtectionTarget {
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_TARGET_UNSPECIFIED")] Unspecified = 0,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_TARGET_WINDOWS_SEARCH")] WindowsSearch = 1,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_TARGET_SYS_MAIN")] SysMain = 2,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_TARGET_DEFENDER")] Defender = 3,
    [Google.Protobuf.Reflection.OriginalName("RESOURCE_PROTECTION_TARGET_DELIVERY_OPTIMIZATION")] DeliveryOptimization = 4,
  }

  /// <summary>
  /// These are contract numbers, not the Windows service control manager's start-type codes, which
  /// run from 0 for boot to 4 for disabled. A direct cast between the two is off by one at every
  /// step: Disabled is 5 here but 4 in Windows, and Windows' 4 cast to this type reads as Manual.
  /// Convert through an explicit mapping.
  /// </summary>
  public enum ServiceStartType {
    [Google.Protobuf.Reflection.OriginalName("SERVICE_START_TYPE_UNSPECIFIED")] Unspecified = 0,
    [Google.Protobuf.Reflection.OriginalName("SERVICE_START_TYPE_BOOT")] Boot = 1,
    [Google.Protobuf.Reflection.OriginalName("SERVICE_START_TYPE_SYSTEM")] System = 2,
    [Google.Protobuf.Reflection.OriginalName("SERVICE_START_TYPE_AUTOMATIC")] Automatic = 3,
    [Google.Protobuf.Reflection.OriginalName("SERVICE_START_TYPE_MANUAL")] Manual = 4,
    [Google.Protobuf.Reflection.OriginalName("SERVICE_START_TYPE_DISABLED")] Disabled = 5,
  }

  /// <summary>
  /// Eleven categories numbered 1 to 11 with no gaps, with 0 as the unset default. Unknown higher
  /// numbers from a newer peer are kept as raw integers, like in every enum here.
  /// </summary>
  public enum TweakCategory {
    [Google.Protobuf.Reflection.OriginalName("TWEAK_CATEGORY_UNSPECIFIED")] Unspecified = 0,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_CATEGORY_CPU_SCHEDULING")] CpuScheduling = 1,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_CATEGORY_MEMORY")] Memory = 2,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_CATEGORY_STORAGE")] Storage = 3,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_CATEGORY_NETWORK")] Network = 4,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_CATEGORY_PRIVACY_POLICY")] PrivacyPolicy = 5,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_CATEGORY_RESPONSIVENESS")] Responsiveness = 6,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_CATEGORY_VISUAL_EFFECTS")] VisualEffects = 7,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_CATEGORY_SHELL")] Shell = 8,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_CATEGORY_GAMING_INPUT")] GamingInput = 9,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_CATEGORY_SERVICES")] Services = 10,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_CATEGORY_SCHEDULED_TASKS")] ScheduledTasks = 11,
  }

  /// <summary>
  /// Three concrete effects follow the unset 0. An effect field left at Unspecified carries none of
  /// Live, PendingReboot or SavedToDisk, so callers that branch on it need a case for 0.
  /// </summary>
  public enum TweakEffect {
    [Google.Protobuf.Reflection.OriginalName("TWEAK_EFFECT_UNSPECIFIED")] Unspecified = 0,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_EFFECT_LIVE")] Live = 1,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_EFFECT_PENDING_REBOOT")] PendingReboot = 2,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_EFFECT_SAVED_TO_DISK")] SavedToDisk = 3,
  }

  /// <summary>
  /// Numbers are sparse and grouped in blocks starting at 1, 20, 40, 100, 120, 140, 160, 180 and
  /// 200, with unused slots even inside blocks (42, 187, 202). Do not treat this enum as a dense
  /// range: an array indexed by (int)TweakId would need 204 slots, and only the declared members
  /// appear in Enum.GetValues. An undefined number such as 42 can still arrive from the wire as a
  /// cast value, and Enum.IsDefined reports false for it.
  /// </summary>
  public enum TweakId {
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_UNSPECIFIED")] Unspecified = 0,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_WIN32_PRIORITY_SEPARATION")] Win32PrioritySeparation = 1,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_MMCSS_SYSTEM_RESPONSIVENESS")] MmcssSystemResponsiveness = 2,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_MMCSS_GAMES_PROFILE")] MmcssGamesProfile = 3,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_NETWORK_THROTTLING_INDEX")] NetworkThrottlingIndex = 4,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_POWER_THROTTLING")] PowerThrottling = 5,
    /// <summary>
    /// The jump from 5 to 20 is part of the numbering. Adding a member means picking an unused
    /// number, and no existing number may be moved to close a gap.
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_DISABLE_PAGING_EXECUTIVE")] DisablePagingExecutive = 20,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_CLEAR_PAGEFILE_AT_SHUTDOWN")] ClearPagefileAtShutdown = 21,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_MEMORY_COMPRESSION")] MemoryCompression = 22,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_NTFS_LAST_ACCESS_UPDATE")] NtfsLastAccessUpdate = 40,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_NTFS_8DOT3_NAME_CREATION")] Ntfs8Dot3NameCreation = 41,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_AUTORUN_ALL_DRIVES")] AutorunAllDrives = 43,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_TELEMETRY_LEVEL")] TelemetryLevel = 100,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_CONSUMER_FEATURES")] ConsumerFeatures = 101,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_NO_AUTO_REBOOT_LOGGED_ON")] NoAutoRebootLoggedOn = 102,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_EDGE_PERSONALIZATION")] EdgePersonalization = 103,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_ACTIVITY_FEED")] ActivityFeed = 104,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_ERROR_REPORTING_POLICY")] ErrorReportingPolicy = 105,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_DIAGNOSTIC_TRACKING")] DiagnosticTracking = 106,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_CLOUD_CONTENT")] CloudContent = 107,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_DNS_NEGATIVE_CACHE")] DnsNegativeCache = 120,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_MENU_SHOW_DELAY")] MenuShowDelay = 140,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_TASKBAR_PREVIEW_DELAY")] TaskbarPreviewDelay = 141,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_STARTUP_APP_DELAY")] StartupAppDelay = 142,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_FOREGROUND_LOCK_TIMEOUT")] ForegroundLockTimeout = 143,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_LOW_LEVEL_HOOKS_TIMEOUT")] LowLevelHooksTimeout = 144,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_WAIT_TO_KILL_APP_TIMEOUT")] WaitToKillAppTimeout = 145,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_HUNG_APP_TIMEOUT")] HungAppTimeout = 146,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_VISUAL_EFFECTS_PERFORMANCE")] VisualEffectsPerformance = 160,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_WINDOW_ANIMATIONS")] WindowAnimations = 161,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_TRANSPARENCY")] Transparency = 162,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_ICON_LABEL_SHADOW")] IconLabelShadow = 163,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_TASKBAR_WIDGETS")] TaskbarWidgets = 180,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_TASKBAR_CHAT")] TaskbarChat = 181,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_TASKBAR_TASK_VIEW")] TaskbarTaskView = 182,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_START_WEB_SEARCH")] StartWebSearch = 183,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_SUGGESTED_CONTENT")] SuggestedContent = 184,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_SILENT_APP_INSTALL")] SilentAppInstall = 185,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_ADVERTISING_ID")] AdvertisingId = 186,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_BACKGROUND_APPS")] BackgroundApps = 188,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_GAME_DVR")] GameDvr = 200,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_GAME_MODE")] GameMode = 201,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_ID_STICKY_KEYS_SHORTCUT")] StickyKeysShortcut = 203,
  }

  /// <summary>
  /// RegistryUser and RegistryMachine are separate members rather than one registry provider plus a
  /// scope. A caller therefore chooses the hive scope by choosing the provider value, and 0 names
  /// no provider at all.
  /// </summary>
  public enum TweakProvider {
    [Google.Protobuf.Reflection.OriginalName("TWEAK_PROVIDER_UNSPECIFIED")] Unspecified = 0,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_PROVIDER_REGISTRY_USER")] RegistryUser = 1,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_PROVIDER_REGISTRY_MACHINE")] RegistryMachine = 2,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_PROVIDER_SERVICE_CONTROL")] ServiceControl = 3,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_PROVIDER_SCHEDULED_TASK")] ScheduledTask = 4,
  }

  /// <summary>
  /// Fifteen reasons numbered 1 to 15 with no gaps. Reason 0 means no reason was set. It is a
  /// different thing from AlreadyInDesiredState (9), which a sender must write explicitly.
  /// </summary>
  public enum TweakReason {
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_UNSPECIFIED")] Unspecified = 0,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_READ_FAILED")] ReadFailed = 1,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_WRITE_FAILED")] WriteFailed = 2,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_VALUE_TYPE_MISMATCH")] ValueTypeMismatch = 3,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_VALUE_ABSENT")] ValueAbsent = 4,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_KEY_ABSENT")] KeyAbsent = 5,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_OS_BUILD_GATE")] OsBuildGate = 6,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_MEMORY_GATE")] MemoryGate = 7,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_STORAGE_GATE")] StorageGate = 8,
    /// <summary>
    /// AlreadyInDesiredState sits among failure-style reasons such as ReadFailed and WriteFailed.
    /// So whether a reason is present does not by itself show whether an operation failed.
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_ALREADY_IN_DESIRED_STATE")] AlreadyInDesiredState = 9,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_NO_BACKUP")] NoBackup = 10,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_VALUE_DRIFTED")] ValueDrifted = 11,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_BACKUP_WRITE_FAILED")] BackupWriteFailed = 12,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_STORE_UNAVAILABLE")] StoreUnavailable = 13,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_MANAGED_BY_POLICY")] ManagedByPolicy = 14,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_REASON_VALUE_OUT_OF_RANGE")] ValueOutOfRange = 15,
  }

  /// <summary>
  /// Error (4) is a status of its own. Any detail about the cause travels separately, for example
  /// as a TweakReason, since nothing in this enum encodes it.
  /// </summary>
  public enum TweakStatus {
    [Google.Protobuf.Reflection.OriginalName("TWEAK_STATUS_UNSPECIFIED")] Unspecified = 0,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_STATUS_OPTIMIZED")] Optimized = 1,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_STATUS_NOT_OPTIMIZED")] NotOptimized = 2,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_STATUS_NOT_APPLICABLE")] NotApplicable = 3,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_STATUS_ERROR")] Error = 4,
  }

  /// <summary>
  /// Ok is 1, not 0, so a health field that was never set reads as Unspecified. Such a field must
  /// not be taken as healthy.
  /// </summary>
  public enum TweakStoreHealth {
    [Google.Protobuf.Reflection.OriginalName("TWEAK_STORE_HEALTH_UNSPECIFIED")] Unspecified = 0,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_STORE_HEALTH_OK")] Ok = 1,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_STORE_HEALTH_QUARANTINED")] Quarantined = 2,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_STORE_HEALTH_UNWRITABLE")] Unwritable = 3,
  }

  /// <summary>
  /// Proto3 scalar fields cannot show absence: an empty or zero value and a missing one look the
  /// same on the wire. Present (1) and Absent (2) carry that difference explicitly, and 0 means
  /// neither was stated.
  /// </summary>
  public enum TweakValuePresence {
    [Google.Protobuf.Reflection.OriginalName("TWEAK_VALUE_PRESENCE_UNSPECIFIED")] Unspecified = 0,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_VALUE_PRESENCE_PRESENT")] Present = 1,
    [Google.Protobuf.Reflection.OriginalName("TWEAK_VALUE_PRESENCE_ABSENT")] Absent = 2,
  }

  /// <summary>
  /// Zero is a real choice here, UltraMethodNone, and there is no Unspecified member. An unset
  /// method field reads as None. For a plain proto3 field, writing None emits nothing on the wire,
  /// so a reader cannot tell "none chosen" from "never set".
  /// </summary>
  public enum UltraBoostMethod {
    [Google.Protobuf.Reflection.OriginalName("ULTRA_METHOD_NONE")] UltraMethodNone = 0,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_METHOD_IN_GAME")] UltraMethodInGame = 1,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_METHOD_NVIDIA_NIS")] UltraMethodNvidiaNis = 2,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_METHOD_AMD_RSR")] UltraMethodAmdRsr = 3,
  }

  /// <summary>
  /// UltraBoostOff is 0, so any message that omits the phase reports Off. The remaining phases run
  /// from 1 to 6 with no gaps.
  /// </summary>
  public enum UltraBoostPhase {
    [Google.Protobuf.Reflection.OriginalName("ULTRA_BOOST_OFF")] UltraBoostOff = 0,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_BOOST_DISCOVERING")] UltraBoostDiscovering = 1,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_BOOST_PREPARING")] UltraBoostPreparing = 2,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_BOOST_READY")] UltraBoostReady = 3,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_BOOST_PARTIAL")] UltraBoostPartial = 4,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_BOOST_RESTORING")] UltraBoostRestoring = 5,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_BOOST_RECOVERY_PENDING")] UltraBoostRecoveryPending = 6,
  }

  /// <summary>
  /// UltraReasonNone (0) doubles as the unset default, so a message with no reason field reads as
  /// carrying no reason. The defined reasons run from 1 to 36 with no gaps, and a higher number
  /// from a newer peer is kept as a raw integer.
  /// </summary>
  public enum UltraBoostReason {
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_NONE")] UltraReasonNone = 0,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_UNKNOWN_SCHEMA")] UltraReasonUnknownSchema = 1,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_DISCOVERY_INCOMPLETE")] UltraReasonDiscoveryIncomplete = 2,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_AMBIGUOUS_ACCOUNT")] UltraReasonAmbiguousAccount = 3,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_FILE_UNAVAILABLE")] UltraReasonFileUnavailable = 4,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_GAME_RUNNING")] UltraReasonGameRunning = 5,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_NO_RESOLUTION")] UltraReasonNoResolution = 6,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_PROVIDER_UNAVAILABLE")] UltraReasonProviderUnavailable = 7,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_PROVIDER_CONFLICT")] UltraReasonProviderConflict = 8,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_PROVIDER_TIMEOUT")] UltraReasonProviderTimeout = 9,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_PROVIDER_CRASHED")] UltraReasonProviderCrashed = 10,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_JOURNAL_UNAVAILABLE")] UltraReasonJournalUnavailable = 11,
    /// <summary>
    /// UltraReasonExternalChange is 12 here and ExternalChange is 10 in ResourceProtectionReason.
    /// Cancelled (14 here, 11 there) and the journal and read-back reasons also differ, so
    /// translate between the two reason enums by member.
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_EXTERNAL_CHANGE")] UltraReasonExternalChange = 12,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_READBACK_MISMATCH")] UltraReasonReadbackMismatch = 13,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_CANCELLED")] UltraReasonCancelled = 14,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_GPU_BUSY")] UltraReasonGpuBusy = 15,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_VALIDATION_REQUIRED")] UltraReasonValidationRequired = 16,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_ATOMIC_WRITE_UNAVAILABLE")] UltraReasonAtomicWriteUnavailable = 17,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_OUTPUT_RESOLUTION")] UltraReasonOutputResolution = 18,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_USER_CHANGED")] UltraReasonUserChanged = 19,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_DISPLAY_CHANGED")] UltraReasonDisplayChanged = 20,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_INTERNAL_ERROR")] UltraReasonInternalError = 21,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_NOT_APPLICABLE")] UltraReasonNotApplicable = 22,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_IN_GAME_SCALER")] UltraReasonInGameScaler = 23,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_WINDOW_MODE")] UltraReasonWindowMode = 24,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_CONFIG_PENDING")] UltraReasonConfigPending = 25,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_NON_RETRYABLE")] UltraReasonNonRetryable = 26,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_RECOVERY_PENDING")] UltraReasonRecoveryPending = 27,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_SELF_UPDATE_IN_PROGRESS")] UltraReasonSelfUpdateInProgress = 28,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_NO_GAMES_DETECTED")] UltraReasonNoGamesDetected = 29,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_INVALID_TARGET")] UltraReasonInvalidTarget = 30,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_PROVIDER_PENDING")] UltraReasonProviderPending = 31,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_DISABLE_SKIPPED")] UltraReasonDisableSkipped = 32,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_RADEON_SUPER_RESOLUTION_UNAVAILABLE")] UltraReasonRadeonSuperResolutionUnavailable = 33,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_VENDOR_MISMATCH")] UltraReasonVendorMismatch = 34,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_METHOD_NOT_COMPILED")] UltraReasonMethodNotCompiled = 35,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_REASON_GPU_SELECTION_REQUIRED")] UltraReasonGpuSelectionRequired = 36,
  }

  /// <summary>
  /// UltraGameNotInstalled is 0. A status that was never filled in therefore reads as not installed
  /// rather than unknown, and code that relies on this value should not treat a default-constructed
  /// message as a real report.
  /// </summary>
  public enum UltraGameStatus {
    [Google.Protobuf.Reflection.OriginalName("ULTRA_GAME_NOT_INSTALLED")] UltraGameNotInstalled = 0,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_GAME_PREPARING")] UltraGamePreparing = 1,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_GAME_READY")] UltraGameReady = 2,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_GAME_WAITING_FOR_EXIT")] UltraGameWaitingForExit = 3,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_GAME_SKIPPED")] UltraGameSkipped = 4,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_GAME_RESTORED")] UltraGameRestored = 5,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_GAME_RECOVERY_PENDING")] UltraGameRecoveryPending = 6,
    /// <summary>
    /// UltraGameNonRetryable (7) and UltraGameTimeout (8) follow the recovery state numerically.
    /// These statuses have no ordering meaning, so compare them by equality.
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("ULTRA_GAME_NON_RETRYABLE")] UltraGameNonRetryable = 7,
    [Google.Protobuf.Reflection.OriginalName("ULTRA_GAME_TIMEOUT")] UltraGameTimeout = 8,
  }

  /// <summary>
  /// Ten kinds numbered 1 to 10 with Unspecified at 0. The Plan members (4, 5, 6, 7 and 9) are not
  /// contiguous because GpuOverclock takes 8 between them. A range test such as kind &gt;=
  /// PlanPriority &amp;&amp; kind &lt;= PlanAffinity would wrongly include GpuOverclock, so test
  /// plan kinds by listing members.
  /// </summary>
  public enum WatchedEffectKind {
    [Google.Protobuf.Reflection.OriginalName("WATCHED_EFFECT_KIND_UNSPECIFIED")] Unspecified = 0,
    [Google.Protobuf.Reflection.OriginalName("WATCHED_EFFECT_KIND_BOOST")] Boost = 1,
    [Google.Protobuf.Reflection.OriginalName("WATCHED_EFFECT_KIND_PREVENT_SLEEP")] PreventSleep = 2,
    [Google.Protobuf.Reflection.OriginalName("WATCHED_EFFECT_KIND_PERFORMANCE_MODE")] PerformanceMode = 3,
    [Google.Protobuf.Reflection.OriginalName("WATCHED_EFFECT_KIND_PLAN_PRIORITY")] PlanPriority = 4,
    [Google.Protobuf.Reflection.OriginalName("WATCHED_EFFECT_KIND_PLAN_CPU_SETS")] PlanCpuSets = 5,
    [Google.Protobuf.Reflection.OriginalName("WATCHED_EFFECT_KIND_PLAN_EFFICIENCY")] PlanEfficiency = 6,
    [Google.Protobuf.Reflection.OriginalName("WATCHED_EFFECT_KIND_PLAN_GPU_PRIORITY")] PlanGpuPriority = 7,
    /// <summary>
    /// GpuOverclock takes number 8 between PlanGpuPriority and PlanAffinity. Its position among the
    /// Plan members comes only from the numbering; nothing in this enum ties it to them.
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("WATCHED_EFFECT_KIND_GPU_OVERCLOCK")] GpuOverclock = 8,
    [Google.Protobuf.Reflection.OriginalName("WATCHED_EFFECT_KIND_PLAN_AFFINITY")] PlanAffinity = 9,
    [Google.Protobuf.Reflection.OriginalName("WATCHED_EFFECT_KIND_MEMORY_PRIORITY")] MemoryPriority = 10,
  }

}

#pragma warning restore 1591, 0612, 3021, 8981
