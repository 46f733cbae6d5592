/*
 * Holds one response as a byte-string request id plus at most one typed result, and converts it to
 * and from protocol buffer wire bytes. The result is kept in one object slot, result_, with
 * resultCase_ naming the active branch; every result property setter writes both together, so
 * assigning one branch replaces whatever branch was there. Reading goes through Parser or
 * MergeFrom(CodedInputStream) into InternalMergeFrom, which decodes tags and assigns properties.
 * Writing goes through WriteTo into InternalWriteTo, and CalculateSize counts the same bytes.
 * Clone, MergeFrom(other), Equals and GetHashCode all dispatch on resultCase_, and tags with no
 * case of their own are kept in _unknownFields and written back out.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace SoldaZa.Contracts.V1 {

#region Messages
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed partial class ResponseEnvelope : pb::IMessage<ResponseEnvelope>
    , pb::IBufferMessage
{
    /// <summary>
    /// Shared static parser whose factory builds an empty envelope. Parsing through it fills that
    /// fresh instance via InternalMergeFrom, so a parsed message starts from the same state the
    /// public constructor gives: empty id, case None and no unknown fields.
    /// </summary>
    private static readonly pb::MessageParser<ResponseEnvelope> _parser = new pb::MessageParser<ResponseEnvelope>(() => new ResponseEnvelope());
    /// <summary>
    /// Stays null until InternalMergeFrom meets a tag that has no case of its own. Those raw fields
    /// are kept here, written back by InternalWriteTo, counted by CalculateSize, compared by Equals
    /// and mixed into GetHashCode. Fields this class has no property for therefore survive a
    /// read-then-write round trip instead of being dropped.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Entry point for decoding, e.g. Parser.ParseFrom(bytes). The instance is created per call by
    /// the factory above, so parsed envelopes never share state with one another.
    /// </summary>
    public static pb::MessageParser<ResponseEnvelope> Parser { get { return _parser; } }

    /// <summary>
    /// Reflection view, looked up by position in the file-level descriptor's message list. The
    /// index has to match where this message sits in that list; otherwise reflection-based code
    /// such as the JSON formatter used by ToString would see the wrong message shape.
    /// </summary>
    public static pbr::MessageDescriptor Descriptor {
        get { return global::SoldaZa.Contracts.V1.ProcessOptimizerReflection.Descriptor.MessageTypes[119]; }
    }

    /// <summary>
    /// Explicit interface member that hands back the static descriptor, so reflection through an
    /// IMessage reference and through the type name see the same descriptor.
    /// </summary>
    pbr::MessageDescriptor pb::IMessage.Descriptor {
        get { return Descriptor; }
    }

    /// <summary>
    /// Leaves requestId_ as ByteString.Empty, resultCase_ as None, result_ and _unknownFields as
    /// null, and then runs the OnConstruction hook. The copy constructor chains here, so any hook
    /// body also runs for clones.
    /// </summary>
    public ResponseEnvelope() {
        OnConstruction();
    }

    /// <summary>
    /// Partial hook with no body in this part of the class. Unless another part of the partial
    /// class supplies an implementing declaration, calls to it have no effect.
    /// </summary>
    partial void OnConstruction();

    /// <summary>
    /// Deep copy of another envelope. ByteString is immutable, so the request id can be shared as
    /// is. Result messages are mutable, so only the branch named by other.ResultCase is cloned,
    /// which keeps a later edit on either envelope from showing in the other. A null argument
    /// throws on the first field read.
    /// </summary>
    public ResponseEnvelope(ResponseEnvelope other) : this() {
        // The field is assigned directly rather than through the RequestId setter; the source
        // value has already passed that setter's null check, or is the non-null default.
        requestId_ = other.requestId_;
        // The switch reads the source's case rather than probing every getter, because only the
        // active branch has a non-null getter. Each assignment goes through the property setter,
        // which also sets resultCase_, so the copy ends in the same case as the source. If the
        // source case is None, no branch matches and the copy keeps its empty slot.
        switch (other.ResultCase) {
            // Field 2. Under this case the source's Error getter is non-null, because a setter
            // only sets a non-None case for a non-null value, so Clone cannot be called on null
            // here.
            case ResultOneofCase.Error: {
                Error = other.Error.Clone();
                break;
            }
            // The first field-numbered operation branch, field 10; every branch from here follows
            // the same clone-and-assign shape as Error.
            case ResultOneofCase.ListProcesses: {
                ListProcesses = other.ListProcesses.Clone();
                break;
            }
            case ResultOneofCase.SetPriority: {
                SetPriority = other.SetPriority.Clone();
                break;
            }
            case ResultOneofCase.GetCpuTopology: {
                GetCpuTopology = other.GetCpuTopology.Clone();
                break;
            }
            case ResultOneofCase.SetCpuSets: {
                SetCpuSets = other.SetCpuSets.Clone();
                break;
            }
            case ResultOneofCase.GetProcessState: {
                GetProcessState = other.GetProcessState.Clone();
                break;
            }
            case ResultOneofCase.ListRules: {
                ListRules = other.ListRules.Clone();
                break;
            }
            case ResultOneofCase.UpsertRule: {
                UpsertRule = other.UpsertRule.Clone();
                break;
            }
            case ResultOneofCase.DeleteRule: {
                DeleteRule = other.DeleteRule.Clone();
                break;
            }
            case ResultOneofCase.ApplyRules: {
                ApplyRules = other.ApplyRules.Clone();
                break;
            }
            case ResultOneofCase.SetAffinity: {
                SetAffinity = other.SetAffinity.Clone();
                break;
            }
            case ResultOneofCase.SetIoPriority: {
                SetIoPriority = other.SetIoPriority.Clone();
                break;
            }
            case ResultOneofCase.SetMemoryPriority: {
                SetMemoryPriority = other.SetMemoryPriority.Clone();
                break;
            }
            case ResultOneofCase.SetEfficiencyMode: {
                SetEfficiencyMode = other.SetEfficiencyMode.Clone();
                break;
            }
            case ResultOneofCase.SetGpuPriority: {
                SetGpuPriority = other.SetGpuPriority.Clone();
                break;
            }
            case ResultOneofCase.TrimMemory: {
                TrimMemory = other.TrimMemory.Clone();
                break;
            }
            case ResultOneofCase.TerminateProcess: {
                TerminateProcess = other.TerminateProcess.Clone();
                break;
            }
            case ResultOneofCase.BoostProcess: {
                BoostProcess = other.BoostProcess.Clone();
                break;
            }
            case ResultOneofCase.SetPreventSleep: {
                SetPreventSleep = other.SetPreventSleep.Clone();
                break;
            }
            case ResultOneofCase.SetPerformanceMode: {
                SetPerformanceMode = other.SetPerformanceMode.Clone();
                break;
            }
            case ResultOneofCase.SetPowerProfile: {
                SetPowerProfile = other.SetPowerProfile.Clone();
                break;
            }
            // The property named ListPowerProfiles holds a PowerSchemeListResult. Clone is called
            // on that type, whatever the property is named.
            case ResultOneofCase.ListPowerProfiles: {
                ListPowerProfiles = other.ListPowerProfiles.Clone();
                break;
            }
            case ResultOneofCase.GetWatcherState: {
                GetWatcherState = other.GetWatcherState.Clone();
                break;
            }
            case ResultOneofCase.ScanTweaks: {
                ScanTweaks = other.ScanTweaks.Clone();
                break;
            }
            case ResultOneofCase.ApplyTweaks: {
                ApplyTweaks = other.ApplyTweaks.Clone();
                break;
            }
            case ResultOneofCase.RevertTweaks: {
                RevertTweaks = other.RevertTweaks.Clone();
                break;
            }
            // The net-acceleration branches from here through SetNetAccelOptions all hold
            // NetAccelStateResult. They still need separate cases, because the copy has to report
            // the same ResultCase as the source, not just hold the same type.
            case ResultOneofCase.GetNetAccelState: {
                GetNetAccelState = other.GetNetAccelState.Clone();
                break;
            }
            case ResultOneofCase.ImportNetAccelConfig: {
                ImportNetAccelConfig = other.ImportNetAccelConfig.Clone();
                break;
            }
            case ResultOneofCase.SetNetAccelEnabled: {
                SetNetAccelEnabled = other.SetNetAccelEnabled.Clone();
                break;
            }
            case ResultOneofCase.SetNetAccelOptions: {
                SetNetAccelOptions = other.SetNetAccelOptions.Clone();
                break;
            }
            // GetMonitorState, SetMonitorEnabled and SetMonitorGame all hold MonitorStateResult.
            // The case, not the class, tells them apart, so each is copied through its own
            // property.
            case ResultOneofCase.GetMonitorState: {
                GetMonitorState = other.GetMonitorState.Clone();
                break;
            }
            case ResultOneofCase.SetMonitorEnabled: {
                SetMonitorEnabled = other.SetMonitorEnabled.Clone();
                break;
            }
            case ResultOneofCase.ReadMonitorSamples: {
                ReadMonitorSamples = other.ReadMonitorSamples.Clone();
                break;
            }
            // ApplyBoostPlan and ApplyBasicBoost share ApplyBoostPlanResult, and RevertBoostPlan
            // and RevertProBoost share RevertBoostPlanResult. Each copies into its own property so
            // the branch identity is kept.
            case ResultOneofCase.ApplyBoostPlan: {
                ApplyBoostPlan = other.ApplyBoostPlan.Clone();
                break;
            }
            case ResultOneofCase.RevertBoostPlan: {
                RevertBoostPlan = other.RevertBoostPlan.Clone();
                break;
            }
            case ResultOneofCase.DescribeEntitlement: {
                DescribeEntitlement = other.DescribeEntitlement.Clone();
                break;
            }
            case ResultOneofCase.SetMonitorGame: {
                SetMonitorGame = other.SetMonitorGame.Clone();
                break;
            }
            case ResultOneofCase.ClientShutdown: {
                ClientShutdown = other.ClientShutdown.Clone();
                break;
            }
            case ResultOneofCase.SetGpuOverclock: {
                SetGpuOverclock = other.SetGpuOverclock.Clone();
                break;
            }
            // Field 48 is another NetAccelStateResult branch; five more, up to field 52, follow
            // the same pattern with distinct cases.
            case ResultOneofCase.RemoveNetAccelRelay: {
                RemoveNetAccelRelay = other.RemoveNetAccelRelay.Clone();
                break;
            }
            case ResultOneofCase.SetNetAccelPinnedRelay: {
                SetNetAccelPinnedRelay = other.SetNetAccelPinnedRelay.Clone();
                break;
            }
            case ResultOneofCase.SetNetAccelPinnedFlow: {
                SetNetAccelPinnedFlow = other.SetNetAccelPinnedFlow.Clone();
                break;
            }
            case ResultOneofCase.SwitchNetAccelFlow: {
                SwitchNetAccelFlow = other.SwitchNetAccelFlow.Clone();
                break;
            }
            case ResultOneofCase.SetNetAccelRegionRelay: {
                SetNetAccelRegionRelay = other.SetNetAccelRegionRelay.Clone();
                break;
            }
            case ResultOneofCase.GpuCalibration: {
                GpuCalibration = other.GpuCalibration.Clone();
                break;
            }
            // Fields 54 to 56 share MemoryOptimizationResult; the branch they land in is fixed by
            // the case, not by the object's type.
            case ResultOneofCase.OptimizeMemory: {
                OptimizeMemory = other.OptimizeMemory.Clone();
                break;
            }
            case ResultOneofCase.MemoryOptimizationStatus: {
                MemoryOptimizationStatus = other.MemoryOptimizationStatus.Clone();
                break;
            }
            case ResultOneofCase.StopMemoryOptimization: {
                StopMemoryOptimization = other.StopMemoryOptimization.Clone();
                break;
            }
            case ResultOneofCase.SetBoostResourceProtection: {
                SetBoostResourceProtection = other.SetBoostResourceProtection.Clone();
                break;
            }
            case ResultOneofCase.DesktopTelemetry: {
                DesktopTelemetry = other.DesktopTelemetry.Clone();
                break;
            }
            case ResultOneofCase.UpdateProductAccess: {
                UpdateProductAccess = other.UpdateProductAccess.Clone();
                break;
            }
            case ResultOneofCase.GetProductAccess: {
                GetProductAccess = other.GetProductAccess.Clone();
                break;
            }
            case ResultOneofCase.ApplyBasicBoost: {
                ApplyBasicBoost = other.ApplyBasicBoost.Clone();
                break;
            }
            case ResultOneofCase.RevertProBoost: {
                RevertProBoost = other.RevertProBoost.Clone();
                break;
            }
            case ResultOneofCase.PrepareOnlineIdentity: {
                PrepareOnlineIdentity = other.PrepareOnlineIdentity.Clone();
                break;
            }
            case ResultOneofCase.DeviceProof: {
                DeviceProof = other.DeviceProof.Clone();
                break;
            }
            // Fields 65 to 68 share OnlineLicenseStatusResult, and each is cloned into the
            // property named by the source case.
            case ResultOneofCase.AttachOnlineSession: {
                AttachOnlineSession = other.AttachOnlineSession.Clone();
                break;
            }
            case ResultOneofCase.DetachOnlineSession: {
                DetachOnlineSession = other.DetachOnlineSession.Clone();
                break;
            }
            case ResultOneofCase.GetOnlineLicenseStatus: {
                GetOnlineLicenseStatus = other.GetOnlineLicenseStatus.Clone();
                break;
            }
            case ResultOneofCase.RequestOnlineContext: {
                RequestOnlineContext = other.RequestOnlineContext.Clone();
                break;
            }
            // Fields 69 to 71 share UltraBoostState; fields 72 to 74 below share AppUpdateStatus.
            case ResultOneofCase.ApplyUltraBoost: {
                ApplyUltraBoost = other.ApplyUltraBoost.Clone();
                break;
            }
            case ResultOneofCase.RevertUltraBoost: {
                RevertUltraBoost = other.RevertUltraBoost.Clone();
                break;
            }
            case ResultOneofCase.GetUltraBoostState: {
                GetUltraBoostState = other.GetUltraBoostState.Clone();
                break;
            }
            case ResultOneofCase.GetAppUpdateStatus: {
                GetAppUpdateStatus = other.GetAppUpdateStatus.Clone();
                break;
            }
            case ResultOneofCase.CheckForAppUpdate: {
                CheckForAppUpdate = other.CheckForAppUpdate.Clone();
                break;
            }
            case ResultOneofCase.InstallAppUpdate: {
                InstallAppUpdate = other.InstallAppUpdate.Clone();
                break;
            }
            case ResultOneofCase.SetFeedbackConsent: {
                SetFeedbackConsent = other.SetFeedbackConsent.Clone();
                break;
            }
            case ResultOneofCase.GetFeedbackDiagnostics: {
                GetFeedbackDiagnostics = other.GetFeedbackDiagnostics.Clone();
                break;
            }
            // RetryNetAccelRelay (field 81) and the two relay-catalog branches are handled before
            // the game-telemetry branches (77 to 80). Switch order has no effect because each
            // source has only one case.
            case ResultOneofCase.RetryNetAccelRelay: {
                RetryNetAccelRelay = other.RetryNetAccelRelay.Clone();
                break;
            }
            case ResultOneofCase.GetRelayCatalog: {
                GetRelayCatalog = other.GetRelayCatalog.Clone();
                break;
            }
            case ResultOneofCase.SelectRelayCandidate: {
                SelectRelayCandidate = other.SelectRelayCandidate.Clone();
                break;
            }
            case ResultOneofCase.ConfigureGameTelemetry: {
                ConfigureGameTelemetry = other.ConfigureGameTelemetry.Clone();
                break;
            }
            case ResultOneofCase.ObserveGameTelemetry: {
                ObserveGameTelemetry = other.ObserveGameTelemetry.Clone();
                break;
            }
            case ResultOneofCase.ReadGameTelemetry: {
                ReadGameTelemetry = other.ReadGameTelemetry.Clone();
                break;
            }
            case ResultOneofCase.CompleteGameTelemetry: {
                CompleteGameTelemetry = other.CompleteGameTelemetry.Clone();
                break;
            }
            // Field 84 is the highest branch; a source whose case has no arm here, None included,
            // copies no result at all.
            case ResultOneofCase.NetAccelCatalog: {
                NetAccelCatalog = other.NetAccelCatalog.Clone();
                break;
            }
        }

        // Unknown fields are copied along with the known ones, so a clone writes the same bytes
        // its source would.
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <summary>
    /// Delegates to the copy constructor, so a clone carries the id, a deep copy of the active
    /// branch and the unknown fields.
    /// </summary>
    public ResponseEnvelope Clone() {
        return new ResponseEnvelope(this);
    }

    /// <summary>Field number for the "request_id" field.</summary>
    public const int RequestIdFieldNumber = 1;
    /// <summary>
    /// Starts as the empty byte string rather than null. The setter's null check and the copy
    /// constructor keep that rule, so RequestId.Length can be read without a null test.
    /// </summary>
    private pb::ByteString requestId_ = pb::ByteString.Empty;
    /// <summary>
    /// Request identifier as raw bytes. An empty value means absent on the wire: InternalWriteTo
    /// skips it and MergeFrom(other) does not copy it.
    /// </summary>
    public pb::ByteString RequestId {
        get { return requestId_; }
        set {
            // CheckNotNull throws ArgumentNullException for null, which keeps the .Length checks
            // in GetHashCode, InternalWriteTo, CalculateSize and MergeFrom from ever seeing null.
            // To clear the id, assign ByteString.Empty instead.
            requestId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    /// <summary>Field number for the "error" field.</summary>
    public const int ErrorFieldNumber = 2;
    /// <summary>
    /// All result properties follow this shape. The getter casts result_ only when resultCase_
    /// names this branch and otherwise returns null, so reading an inactive branch yields null, not
    /// a cast error. The setter stores the value and sets the case. Storing null sets the case to
    /// None and empties the slot whatever was active, e.g. Error = null while ListProcesses is set
    /// also discards ListProcesses. Field 2 is written with tag 18 = 2*8 + 2, the 2 being the
    /// length-delimited wire type.
    /// </summary>
    public ErrorResult Error {
        get { return resultCase_ == ResultOneofCase.Error ? (ErrorResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.Error;
        }
    }

    /// <summary>Field number for the "list_processes" field.</summary>
    public const int ListProcessesFieldNumber = 10;
    /// <summary>
    /// Field 10, tag 82 = 10*8 + 2, a one-byte tag. Assigning a non-null value displaces Error or
    /// any other branch that held the slot.
    /// </summary>
    public ListProcessesResult ListProcesses {
        get { return resultCase_ == ResultOneofCase.ListProcesses ? (ListProcessesResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.ListProcesses;
        }
    }

    /// <summary>Field number for the "set_priority" field.</summary>
    public const int SetPriorityFieldNumber = 11;
    /// <summary>
    /// Field 11, tag 90 = 11*8 + 2. Same slot; setting it clears whatever other result was held.
    /// </summary>
    public SetPriorityResult SetPriority {
        get { return resultCase_ == ResultOneofCase.SetPriority ? (SetPriorityResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetPriority;
        }
    }

    /// <summary>Field number for the "get_cpu_topology" field.</summary>
    public const int GetCpuTopologyFieldNumber = 12;
    /// <summary>
    /// Despite its name this is a property, not a method: it holds a CpuTopologyResult under field
    /// 12, tag 98 = 12*8 + 2.
    /// </summary>
    public CpuTopologyResult GetCpuTopology {
        get { return resultCase_ == ResultOneofCase.GetCpuTopology ? (CpuTopologyResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.GetCpuTopology;
        }
    }

    /// <summary>Field number for the "set_cpu_sets" field.</summary>
    public const int SetCpuSetsFieldNumber = 13;
    /// <summary>
    /// Field 13, tag 106 = 13*8 + 2, still a single tag byte because 106 is below 128.
    /// </summary>
    public SetCpuSetsResult SetCpuSets {
        get { return resultCase_ == ResultOneofCase.SetCpuSets ? (SetCpuSetsResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetCpuSets;
        }
    }

    /// <summary>Field number for the "get_process_state" field.</summary>
    public const int GetProcessStateFieldNumber = 14;
    /// <summary>
    /// Field 14, tag 114 = 14*8 + 2; holds a ProcessStateResult despite the Get prefix in the
    /// property name.
    /// </summary>
    public ProcessStateResult GetProcessState {
        get { return resultCase_ == ResultOneofCase.GetProcessState ? (ProcessStateResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.GetProcessState;
        }
    }

    /// <summary>Field number for the "list_rules" field.</summary>
    public const int ListRulesFieldNumber = 15;
    /// <summary>
    /// Field 15, tag 122 = 15*8 + 2. This is the highest field number whose tag fits in one varint
    /// byte, which is why CalculateSize adds 1 for this branch and 2 for the next.
    /// </summary>
    public RuleListResult ListRules {
        get { return resultCase_ == ResultOneofCase.ListRules ? (RuleListResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.ListRules;
        }
    }

    /// <summary>Field number for the "upsert_rule" field.</summary>
    public const int UpsertRuleFieldNumber = 16;
    /// <summary>
    /// Field 16, tag 130 = 16*8 + 2. Since 130 is not below 128, the tag takes two varint bytes:
    /// low seven bits 2 with the continuation bit gives 130, then 130 &gt;&gt; 7 = 1, hence
    /// WriteRawTag(130, 1). Holds a RuleResult.
    /// </summary>
    public RuleResult UpsertRule {
        get { return resultCase_ == ResultOneofCase.UpsertRule ? (RuleResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.UpsertRule;
        }
    }

    /// <summary>Field number for the "delete_rule" field.</summary>
    public const int DeleteRuleFieldNumber = 17;
    /// <summary>
    /// Field 17, tag 138 = 17*8 + 2, written as (138, 1): low seven bits 10, plus the continuation
    /// bit, gives 138.
    /// </summary>
    public DeleteRuleResult DeleteRule {
        get { return resultCase_ == ResultOneofCase.DeleteRule ? (DeleteRuleResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.DeleteRule;
        }
    }

    /// <summary>Field number for the "apply_rules" field.</summary>
    public const int ApplyRulesFieldNumber = 18;
    /// <summary>
    /// Field 18, tag 146 = 18*8 + 2, written as (146, 1). Holds ApplyRulesResult.
    /// </summary>
    public ApplyRulesResult ApplyRules {
        get { return resultCase_ == ResultOneofCase.ApplyRules ? (ApplyRulesResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.ApplyRules;
        }
    }

    /// <summary>Field number for the "set_affinity" field.</summary>
    public const int SetAffinityFieldNumber = 19;
    /// <summary>
    /// Field 19, tag 154 = 19*8 + 2, two-byte tag (154, 1).
    /// </summary>
    public SetAffinityResult SetAffinity {
        get { return resultCase_ == ResultOneofCase.SetAffinity ? (SetAffinityResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetAffinity;
        }
    }

    /// <summary>Field number for the "set_io_priority" field.</summary>
    public const int SetIoPriorityFieldNumber = 20;
    /// <summary>
    /// Field 20, tag 162 = 20*8 + 2, two-byte tag (162, 1).
    /// </summary>
    public SetIoPriorityResult SetIoPriority {
        get { return resultCase_ == ResultOneofCase.SetIoPriority ? (SetIoPriorityResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetIoPriority;
        }
    }

    /// <summary>Field number for the "set_memory_priority" field.</summary>
    public const int SetMemoryPriorityFieldNumber = 21;
    /// <summary>
    /// Field 21, tag 170 = 21*8 + 2, two-byte tag (170, 1).
    /// </summary>
    public SetMemoryPriorityResult SetMemoryPriority {
        get { return resultCase_ == ResultOneofCase.SetMemoryPriority ? (SetMemoryPriorityResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetMemoryPriority;
        }
    }

    /// <summary>Field number for the "set_efficiency_mode" field.</summary>
    public const int SetEfficiencyModeFieldNumber = 22;
    /// <summary>
    /// Field 22, tag 178 = 22*8 + 2, two-byte tag (178, 1).
    /// </summary>
    public SetEfficiencyModeResult SetEfficiencyMode {
        get { return resultCase_ == ResultOneofCase.SetEfficiencyMode ? (SetEfficiencyModeResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetEfficiencyMode;
        }
    }

    /// <summary>Field number for the "set_gpu_priority" field.</summary>
    public const int SetGpuPriorityFieldNumber = 23;
    /// <summary>
    /// Field 23, tag 186 = 23*8 + 2, two-byte tag (186, 1).
    /// </summary>
    public SetGpuPriorityResult SetGpuPriority {
        get { return resultCase_ == ResultOneofCase.SetGpuPriority ? (SetGpuPriorityResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetGpuPriority;
        }
    }

    /// <summary>Field number for the "trim_memory" field.</summary>
    public const int TrimMemoryFieldNumber = 24;
    /// <summary>
    /// Field 24, tag 194 = 24*8 + 2, two-byte tag (194, 1).
    /// </summary>
    public TrimMemoryResult TrimMemory {
        get { return resultCase_ == ResultOneofCase.TrimMemory ? (TrimMemoryResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.TrimMemory;
        }
    }

    /// <summary>Field number for the "terminate_process" field.</summary>
    public const int TerminateProcessFieldNumber = 25;
    /// <summary>
    /// Field 25, tag 202 = 25*8 + 2, two-byte tag (202, 1).
    /// </summary>
    public TerminateProcessResult TerminateProcess {
        get { return resultCase_ == ResultOneofCase.TerminateProcess ? (TerminateProcessResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.TerminateProcess;
        }
    }

    /// <summary>Field number for the "boost_process" field.</summary>
    public const int BoostProcessFieldNumber = 26;
    /// <summary>
    /// Field 26, tag 210 = 26*8 + 2, two-byte tag (210, 1).
    /// </summary>
    public BoostProcessResult BoostProcess {
        get { return resultCase_ == ResultOneofCase.BoostProcess ? (BoostProcessResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.BoostProcess;
        }
    }

    /// <summary>Field number for the "set_prevent_sleep" field.</summary>
    public const int SetPreventSleepFieldNumber = 27;
    /// <summary>
    /// Field 27, tag 218 = 27*8 + 2, two-byte tag (218, 1).
    /// </summary>
    public SetPreventSleepResult SetPreventSleep {
        get { return resultCase_ == ResultOneofCase.SetPreventSleep ? (SetPreventSleepResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetPreventSleep;
        }
    }

    /// <summary>Field number for the "set_performance_mode" field.</summary>
    public const int SetPerformanceModeFieldNumber = 28;
    /// <summary>
    /// Field 28, tag 226 = 28*8 + 2, two-byte tag (226, 1).
    /// </summary>
    public SetPerformanceModeResult SetPerformanceMode {
        get { return resultCase_ == ResultOneofCase.SetPerformanceMode ? (SetPerformanceModeResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetPerformanceMode;
        }
    }

    /// <summary>Field number for the "set_power_profile" field.</summary>
    public const int SetPowerProfileFieldNumber = 29;
    /// <summary>
    /// Field 29, tag 234 = 29*8 + 2, two-byte tag (234, 1).
    /// </summary>
    public SetPowerProfileResult SetPowerProfile {
        get { return resultCase_ == ResultOneofCase.SetPowerProfile ? (SetPowerProfileResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetPowerProfile;
        }
    }

    /// <summary>Field number for the "list_power_profiles" field.</summary>
    public const int ListPowerProfilesFieldNumber = 30;
    /// <summary>
    /// Field 30, tag 242 = 30*8 + 2. The property is named ListPowerProfiles but holds a
    /// PowerSchemeListResult, so code reading it must cast or declare that type.
    /// </summary>
    public PowerSchemeListResult ListPowerProfiles {
        get { return resultCase_ == ResultOneofCase.ListPowerProfiles ? (PowerSchemeListResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.ListPowerProfiles;
        }
    }

    /// <summary>Field number for the "get_watcher_state" field.</summary>
    public const int GetWatcherStateFieldNumber = 31;
    /// <summary>
    /// Field 31, tag 250 = 31*8 + 2 = 1*128 + 122; 122 with the continuation bit is 250, giving
    /// (250, 1), the last tag whose second byte is 1.
    /// </summary>
    public WatcherStateResult GetWatcherState {
        get { return resultCase_ == ResultOneofCase.GetWatcherState ? (WatcherStateResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.GetWatcherState;
        }
    }

    /// <summary>Field number for the "scan_tweaks" field.</summary>
    public const int ScanTweaksFieldNumber = 32;
    /// <summary>
    /// Field 32, tag 258 = 2*128 + 2, written as (130, 2): the low byte wraps back to 130 and the
    /// second byte steps to 2.
    /// </summary>
    public ScanTweaksResult ScanTweaks {
        get { return resultCase_ == ResultOneofCase.ScanTweaks ? (ScanTweaksResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.ScanTweaks;
        }
    }

    /// <summary>Field number for the "apply_tweaks" field.</summary>
    public const int ApplyTweaksFieldNumber = 33;
    /// <summary>
    /// Field 33, tag 266 = 33*8 + 2 = 2*128 + 10, written as (138, 2).
    /// </summary>
    public ApplyTweaksResult ApplyTweaks {
        get { return resultCase_ == ResultOneofCase.ApplyTweaks ? (ApplyTweaksResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.ApplyTweaks;
        }
    }

    /// <summary>Field number for the "revert_tweaks" field.</summary>
    public const int RevertTweaksFieldNumber = 34;
    /// <summary>
    /// Field 34, tag 274 = 34*8 + 2, written as (146, 2).
    /// </summary>
    public RevertTweaksResult RevertTweaks {
        get { return resultCase_ == ResultOneofCase.RevertTweaks ? (RevertTweaksResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.RevertTweaks;
        }
    }

    /// <summary>Field number for the "get_net_accel_state" field.</summary>
    public const int GetNetAccelStateFieldNumber = 35;
    /// <summary>
    /// Field 35, tag 282 = 35*8 + 2, written as (154, 2). This is the first of several branches
    /// holding NetAccelStateResult (35 to 38, 48 to 52 and 81), so only ResultCase says which
    /// operation a given NetAccelStateResult answers.
    /// </summary>
    public NetAccelStateResult GetNetAccelState {
        get { return resultCase_ == ResultOneofCase.GetNetAccelState ? (NetAccelStateResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.GetNetAccelState;
        }
    }

    /// <summary>Field number for the "import_net_accel_config" field.</summary>
    public const int ImportNetAccelConfigFieldNumber = 36;
    /// <summary>
    /// Field 36, tag 290, written as (162, 2). It has the same type as GetNetAccelState; a value
    /// assigned here is not visible through GetNetAccelState, whose getter returns null under this
    /// case.
    /// </summary>
    public NetAccelStateResult ImportNetAccelConfig {
        get { return resultCase_ == ResultOneofCase.ImportNetAccelConfig ? (NetAccelStateResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.ImportNetAccelConfig;
        }
    }

    /// <summary>Field number for the "set_net_accel_enabled" field.</summary>
    public const int SetNetAccelEnabledFieldNumber = 37;
    /// <summary>
    /// Field 37, tag 298 = 37*8 + 2, written as (170, 2); another NetAccelStateResult branch.
    /// </summary>
    public NetAccelStateResult SetNetAccelEnabled {
        get { return resultCase_ == ResultOneofCase.SetNetAccelEnabled ? (NetAccelStateResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetNetAccelEnabled;
        }
    }

    /// <summary>Field number for the "set_net_accel_options" field.</summary>
    public const int SetNetAccelOptionsFieldNumber = 38;
    /// <summary>
    /// Field 38, tag 306 = 38*8 + 2, written as (178, 2); another NetAccelStateResult branch.
    /// </summary>
    public NetAccelStateResult SetNetAccelOptions {
        get { return resultCase_ == ResultOneofCase.SetNetAccelOptions ? (NetAccelStateResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetNetAccelOptions;
        }
    }

    /// <summary>Field number for the "get_monitor_state" field.</summary>
    public const int GetMonitorStateFieldNumber = 39;
    /// <summary>
    /// Field 39, tag 314 = 39*8 + 2, written as (186, 2). MonitorStateResult is shared with fields
    /// 40 and 45.
    /// </summary>
    public MonitorStateResult GetMonitorState {
        get { return resultCase_ == ResultOneofCase.GetMonitorState ? (MonitorStateResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.GetMonitorState;
        }
    }

    /// <summary>Field number for the "set_monitor_enabled" field.</summary>
    public const int SetMonitorEnabledFieldNumber = 40;
    /// <summary>
    /// Field 40, tag 322 = 40*8 + 2, written as (194, 2); second MonitorStateResult branch.
    /// </summary>
    public MonitorStateResult SetMonitorEnabled {
        get { return resultCase_ == ResultOneofCase.SetMonitorEnabled ? (MonitorStateResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetMonitorEnabled;
        }
    }

    /// <summary>Field number for the "read_monitor_samples" field.</summary>
    public const int ReadMonitorSamplesFieldNumber = 41;
    /// <summary>
    /// Field 41, tag 330 = 41*8 + 2, written as (202, 2). Holds a MonitorSampleListResult.
    /// </summary>
    public MonitorSampleListResult ReadMonitorSamples {
        get { return resultCase_ == ResultOneofCase.ReadMonitorSamples ? (MonitorSampleListResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.ReadMonitorSamples;
        }
    }

    /// <summary>Field number for the "apply_boost_plan" field.</summary>
    public const int ApplyBoostPlanFieldNumber = 42;
    /// <summary>
    /// Field 42, tag 338 = 42*8 + 2, written as (210, 2). ApplyBoostPlanResult is also the type of
    /// ApplyBasicBoost (field 61).
    /// </summary>
    public ApplyBoostPlanResult ApplyBoostPlan {
        get { return resultCase_ == ResultOneofCase.ApplyBoostPlan ? (ApplyBoostPlanResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.ApplyBoostPlan;
        }
    }

    /// <summary>Field number for the "revert_boost_plan" field.</summary>
    public const int RevertBoostPlanFieldNumber = 43;
    /// <summary>
    /// Field 43, tag 346 = 43*8 + 2, written as (218, 2). RevertBoostPlanResult is also the type of
    /// RevertProBoost (field 62).
    /// </summary>
    public RevertBoostPlanResult RevertBoostPlan {
        get { return resultCase_ == ResultOneofCase.RevertBoostPlan ? (RevertBoostPlanResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.RevertBoostPlan;
        }
    }

    /// <summary>Field number for the "describe_entitlement" field.</summary>
    public const int DescribeEntitlementFieldNumber = 44;
    /// <summary>
    /// Field 44, tag 354 = 44*8 + 2, written as (226, 2). Holds an EntitlementDescription rather
    /// than a type ending in Result.
    /// </summary>
    public EntitlementDescription DescribeEntitlement {
        get { return resultCase_ == ResultOneofCase.DescribeEntitlement ? (EntitlementDescription) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.DescribeEntitlement;
        }
    }

    /// <summary>Field number for the "set_monitor_game" field.</summary>
    public const int SetMonitorGameFieldNumber = 45;
    /// <summary>
    /// Field 45, tag 362 = 45*8 + 2, written as (234, 2); third branch holding MonitorStateResult.
    /// </summary>
    public MonitorStateResult SetMonitorGame {
        get { return resultCase_ == ResultOneofCase.SetMonitorGame ? (MonitorStateResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetMonitorGame;
        }
    }

    /// <summary>Field number for the "client_shutdown" field.</summary>
    public const int ClientShutdownFieldNumber = 46;
    /// <summary>
    /// Field 46, tag 370 = 46*8 + 2, written as (242, 2).
    /// </summary>
    public ClientShutdownResult ClientShutdown {
        get { return resultCase_ == ResultOneofCase.ClientShutdown ? (ClientShutdownResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.ClientShutdown;
        }
    }

    /// <summary>Field number for the "set_gpu_overclock" field.</summary>
    public const int SetGpuOverclockFieldNumber = 47;
    /// <summary>
    /// Field 47, tag 378 = 47*8 + 2, written as (250, 2). Holds a GpuOverclockState.
    /// </summary>
    public GpuOverclockState SetGpuOverclock {
        get { return resultCase_ == ResultOneofCase.SetGpuOverclock ? (GpuOverclockState) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetGpuOverclock;
        }
    }

    /// <summary>Field number for the "remove_net_accel_relay" field.</summary>
    public const int RemoveNetAccelRelayFieldNumber = 48;
    /// <summary>
    /// Field 48, tag 386 = 3*128 + 2, written as (130, 3), where the second tag byte steps to 3.
    /// Another NetAccelStateResult branch.
    /// </summary>
    public NetAccelStateResult RemoveNetAccelRelay {
        get { return resultCase_ == ResultOneofCase.RemoveNetAccelRelay ? (NetAccelStateResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.RemoveNetAccelRelay;
        }
    }

    /// <summary>Field number for the "set_net_accel_pinned_relay" field.</summary>
    public const int SetNetAccelPinnedRelayFieldNumber = 49;
    /// <summary>
    /// Field 49, tag 394 = 49*8 + 2, written as (138, 3); NetAccelStateResult.
    /// </summary>
    public NetAccelStateResult SetNetAccelPinnedRelay {
        get { return resultCase_ == ResultOneofCase.SetNetAccelPinnedRelay ? (NetAccelStateResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetNetAccelPinnedRelay;
        }
    }

    /// <summary>Field number for the "set_net_accel_pinned_flow" field.</summary>
    public const int SetNetAccelPinnedFlowFieldNumber = 50;
    /// <summary>
    /// Field 50, tag 402 = 50*8 + 2, written as (146, 3); NetAccelStateResult.
    /// </summary>
    public NetAccelStateResult SetNetAccelPinnedFlow {
        get { return resultCase_ == ResultOneofCase.SetNetAccelPinnedFlow ? (NetAccelStateResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetNetAccelPinnedFlow;
        }
    }

    /// <summary>Field number for the "switch_net_accel_flow" field.</summary>
    public const int SwitchNetAccelFlowFieldNumber = 51;
    /// <summary>
    /// Field 51, tag 410 = 51*8 + 2, written as (154, 3); NetAccelStateResult.
    /// </summary>
    public NetAccelStateResult SwitchNetAccelFlow {
        get { return resultCase_ == ResultOneofCase.SwitchNetAccelFlow ? (NetAccelStateResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SwitchNetAccelFlow;
        }
    }

    /// <summary>Field number for the "set_net_accel_region_relay" field.</summary>
    public const int SetNetAccelRegionRelayFieldNumber = 52;
    /// <summary>
    /// Field 52, tag 418 = 52*8 + 2, written as (162, 3); the last NetAccelStateResult branch
    /// before field 81.
    /// </summary>
    public NetAccelStateResult SetNetAccelRegionRelay {
        get { return resultCase_ == ResultOneofCase.SetNetAccelRegionRelay ? (NetAccelStateResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetNetAccelRegionRelay;
        }
    }

    /// <summary>Field number for the "gpu_calibration" field.</summary>
    public const int GpuCalibrationFieldNumber = 53;
    /// <summary>
    /// Field 53, tag 426 = 53*8 + 2, written as (170, 3). Holds a GpuCalibrationState.
    /// </summary>
    public GpuCalibrationState GpuCalibration {
        get { return resultCase_ == ResultOneofCase.GpuCalibration ? (GpuCalibrationState) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.GpuCalibration;
        }
    }

    /// <summary>Field number for the "optimize_memory" field.</summary>
    public const int OptimizeMemoryFieldNumber = 54;
    /// <summary>
    /// Field 54, tag 434 = 54*8 + 2, written as (178, 3). MemoryOptimizationResult is shared with
    /// fields 55 and 56.
    /// </summary>
    public MemoryOptimizationResult OptimizeMemory {
        get { return resultCase_ == ResultOneofCase.OptimizeMemory ? (MemoryOptimizationResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.OptimizeMemory;
        }
    }

    /// <summary>Field number for the "memory_optimization_status" field.</summary>
    public const int MemoryOptimizationStatusFieldNumber = 55;
    /// <summary>
    /// Field 55, tag 442 = 55*8 + 2, written as (186, 3); MemoryOptimizationResult.
    /// </summary>
    public MemoryOptimizationResult MemoryOptimizationStatus {
        get { return resultCase_ == ResultOneofCase.MemoryOptimizationStatus ? (MemoryOptimizationResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.MemoryOptimizationStatus;
        }
    }

    /// <summary>Field number for the "stop_memory_optimization" field.</summary>
    public const int StopMemoryOptimizationFieldNumber = 56;
    /// <summary>
    /// Field 56, tag 450 = 56*8 + 2, written as (194, 3); MemoryOptimizationResult.
    /// </summary>
    public MemoryOptimizationResult StopMemoryOptimization {
        get { return resultCase_ == ResultOneofCase.StopMemoryOptimization ? (MemoryOptimizationResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.StopMemoryOptimization;
        }
    }

    /// <summary>Field number for the "set_boost_resource_protection" field.</summary>
    public const int SetBoostResourceProtectionFieldNumber = 57;
    /// <summary>
    /// Field 57, tag 458 = 57*8 + 2, written as (202, 3). Holds a BoostResourceProtectionState.
    /// </summary>
    public BoostResourceProtectionState SetBoostResourceProtection {
        get { return resultCase_ == ResultOneofCase.SetBoostResourceProtection ? (BoostResourceProtectionState) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetBoostResourceProtection;
        }
    }

    /// <summary>Field number for the "desktop_telemetry" field.</summary>
    public const int DesktopTelemetryFieldNumber = 58;
    /// <summary>
    /// Field 58, tag 466 = 58*8 + 2, written as (210, 3).
    /// </summary>
    public DesktopTelemetryResult DesktopTelemetry {
        get { return resultCase_ == ResultOneofCase.DesktopTelemetry ? (DesktopTelemetryResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.DesktopTelemetry;
        }
    }

    /// <summary>Field number for the "update_product_access" field.</summary>
    public const int UpdateProductAccessFieldNumber = 59;
    /// <summary>
    /// Field 59, tag 474 = 59*8 + 2, written as (218, 3). ProductAccessResult is shared with field
    /// 60.
    /// </summary>
    public ProductAccessResult UpdateProductAccess {
        get { return resultCase_ == ResultOneofCase.UpdateProductAccess ? (ProductAccessResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.UpdateProductAccess;
        }
    }

    /// <summary>Field number for the "get_product_access" field.</summary>
    public const int GetProductAccessFieldNumber = 60;
    /// <summary>
    /// Field 60, tag 482 = 60*8 + 2, written as (226, 3); ProductAccessResult.
    /// </summary>
    public ProductAccessResult GetProductAccess {
        get { return resultCase_ == ResultOneofCase.GetProductAccess ? (ProductAccessResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.GetProductAccess;
        }
    }

    /// <summary>Field number for the "apply_basic_boost" field.</summary>
    public const int ApplyBasicBoostFieldNumber = 61;
    /// <summary>
    /// Field 61, tag 490 = 61*8 + 2, written as (234, 3). Same type as ApplyBoostPlan; the two are
    /// told apart only by ResultCase.
    /// </summary>
    public ApplyBoostPlanResult ApplyBasicBoost {
        get { return resultCase_ == ResultOneofCase.ApplyBasicBoost ? (ApplyBoostPlanResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.ApplyBasicBoost;
        }
    }

    /// <summary>Field number for the "revert_pro_boost" field.</summary>
    public const int RevertProBoostFieldNumber = 62;
    /// <summary>
    /// Field 62, tag 498 = 62*8 + 2, written as (242, 3). Same type as RevertBoostPlan, told apart
    /// only by ResultCase.
    /// </summary>
    public RevertBoostPlanResult RevertProBoost {
        get { return resultCase_ == ResultOneofCase.RevertProBoost ? (RevertBoostPlanResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.RevertProBoost;
        }
    }

    /// <summary>Field number for the "prepare_online_identity" field.</summary>
    public const int PrepareOnlineIdentityFieldNumber = 63;
    /// <summary>
    /// Field 63, tag 506 = 63*8 + 2, written as (250, 3). Holds an OnlineIdentityResult.
    /// </summary>
    public OnlineIdentityResult PrepareOnlineIdentity {
        get { return resultCase_ == ResultOneofCase.PrepareOnlineIdentity ? (OnlineIdentityResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.PrepareOnlineIdentity;
        }
    }

    /// <summary>Field number for the "device_proof" field.</summary>
    public const int DeviceProofFieldNumber = 64;
    /// <summary>
    /// Field 64, tag 514 = 4*128 + 2, written as (130, 4).
    /// </summary>
    public DeviceProofResult DeviceProof {
        get { return resultCase_ == ResultOneofCase.DeviceProof ? (DeviceProofResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.DeviceProof;
        }
    }

    /// <summary>Field number for the "attach_online_session" field.</summary>
    public const int AttachOnlineSessionFieldNumber = 65;
    /// <summary>
    /// Field 65, tag 522 = 65*8 + 2, written as (138, 4). OnlineLicenseStatusResult is shared by
    /// fields 65 to 68.
    /// </summary>
    public OnlineLicenseStatusResult AttachOnlineSession {
        get { return resultCase_ == ResultOneofCase.AttachOnlineSession ? (OnlineLicenseStatusResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.AttachOnlineSession;
        }
    }

    /// <summary>Field number for the "detach_online_session" field.</summary>
    public const int DetachOnlineSessionFieldNumber = 66;
    /// <summary>
    /// Field 66, tag 530 = 66*8 + 2, written as (146, 4); OnlineLicenseStatusResult.
    /// </summary>
    public OnlineLicenseStatusResult DetachOnlineSession {
        get { return resultCase_ == ResultOneofCase.DetachOnlineSession ? (OnlineLicenseStatusResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.DetachOnlineSession;
        }
    }

    /// <summary>Field number for the "get_online_license_status" field.</summary>
    public const int GetOnlineLicenseStatusFieldNumber = 67;
    /// <summary>
    /// Field 67, tag 538 = 67*8 + 2, written as (154, 4); OnlineLicenseStatusResult.
    /// </summary>
    public OnlineLicenseStatusResult GetOnlineLicenseStatus {
        get { return resultCase_ == ResultOneofCase.GetOnlineLicenseStatus ? (OnlineLicenseStatusResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.GetOnlineLicenseStatus;
        }
    }

    /// <summary>Field number for the "request_online_context" field.</summary>
    public const int RequestOnlineContextFieldNumber = 68;
    /// <summary>
    /// Field 68, tag 546 = 68*8 + 2, written as (162, 4); OnlineLicenseStatusResult.
    /// </summary>
    public OnlineLicenseStatusResult RequestOnlineContext {
        get { return resultCase_ == ResultOneofCase.RequestOnlineContext ? (OnlineLicenseStatusResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.RequestOnlineContext;
        }
    }

    /// <summary>Field number for the "apply_ultra_boost" field.</summary>
    public const int ApplyUltraBoostFieldNumber = 69;
    /// <summary>
    /// Field 69, tag 554 = 69*8 + 2, written as (170, 4). UltraBoostState is shared by fields 69 to
    /// 71.
    /// </summary>
    public UltraBoostState ApplyUltraBoost {
        get { return resultCase_ == ResultOneofCase.ApplyUltraBoost ? (UltraBoostState) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.ApplyUltraBoost;
        }
    }

    /// <summary>Field number for the "revert_ultra_boost" field.</summary>
    public const int RevertUltraBoostFieldNumber = 70;
    /// <summary>
    /// Field 70, tag 562 = 70*8 + 2, written as (178, 4); UltraBoostState.
    /// </summary>
    public UltraBoostState RevertUltraBoost {
        get { return resultCase_ == ResultOneofCase.RevertUltraBoost ? (UltraBoostState) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.RevertUltraBoost;
        }
    }

    /// <summary>Field number for the "get_ultra_boost_state" field.</summary>
    public const int GetUltraBoostStateFieldNumber = 71;
    /// <summary>
    /// Field 71, tag 570 = 71*8 + 2, written as (186, 4); UltraBoostState.
    /// </summary>
    public UltraBoostState GetUltraBoostState {
        get { return resultCase_ == ResultOneofCase.GetUltraBoostState ? (UltraBoostState) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.GetUltraBoostState;
        }
    }

    /// <summary>Field number for the "get_app_update_status" field.</summary>
    public const int GetAppUpdateStatusFieldNumber = 72;
    /// <summary>
    /// Field 72, tag 578 = 72*8 + 2, written as (194, 4). AppUpdateStatus is shared by fields 72 to
    /// 74.
    /// </summary>
    public AppUpdateStatus GetAppUpdateStatus {
        get { return resultCase_ == ResultOneofCase.GetAppUpdateStatus ? (AppUpdateStatus) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.GetAppUpdateStatus;
        }
    }

    /// <summary>Field number for the "check_for_app_update" field.</summary>
    public const int CheckForAppUpdateFieldNumber = 73;
    /// <summary>
    /// Field 73, tag 586 = 73*8 + 2, written as (202, 4); AppUpdateStatus.
    /// </summary>
    public AppUpdateStatus CheckForAppUpdate {
        get { return resultCase_ == ResultOneofCase.CheckForAppUpdate ? (AppUpdateStatus) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.CheckForAppUpdate;
        }
    }

    /// <summary>Field number for the "install_app_update" field.</summary>
    public const int InstallAppUpdateFieldNumber = 74;
    /// <summary>
    /// Field 74, tag 594 = 74*8 + 2, written as (210, 4); AppUpdateStatus.
    /// </summary>
    public AppUpdateStatus InstallAppUpdate {
        get { return resultCase_ == ResultOneofCase.InstallAppUpdate ? (AppUpdateStatus) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.InstallAppUpdate;
        }
    }

    /// <summary>Field number for the "set_feedback_consent" field.</summary>
    public const int SetFeedbackConsentFieldNumber = 75;
    /// <summary>
    /// Field 75, tag 602 = 75*8 + 2, written as (218, 4).
    /// </summary>
    public FeedbackConsentResult SetFeedbackConsent {
        get { return resultCase_ == ResultOneofCase.SetFeedbackConsent ? (FeedbackConsentResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SetFeedbackConsent;
        }
    }

    /// <summary>Field number for the "get_feedback_diagnostics" field.</summary>
    public const int GetFeedbackDiagnosticsFieldNumber = 76;
    /// <summary>
    /// Field 76, tag 610 = 76*8 + 2, written as (226, 4).
    /// </summary>
    public FeedbackDiagnosticsResult GetFeedbackDiagnostics {
        get { return resultCase_ == ResultOneofCase.GetFeedbackDiagnostics ? (FeedbackDiagnosticsResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.GetFeedbackDiagnostics;
        }
    }

    /// <summary>Field number for the "retry_net_accel_relay" field.</summary>
    public const int RetryNetAccelRelayFieldNumber = 81;
    /// <summary>
    /// Field 81, tag 650 = 81*8 + 2 = 5*128 + 10, written as (138, 5). It is declared ahead of
    /// fields 77 to 80, but declaration order has no effect on the wire: InternalWriteTo emits by
    /// field number, so fields 77 to 80 come out before it.
    /// </summary>
    public NetAccelStateResult RetryNetAccelRelay {
        get { return resultCase_ == ResultOneofCase.RetryNetAccelRelay ? (NetAccelStateResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.RetryNetAccelRelay;
        }
    }

    /// <summary>Field number for the "get_relay_catalog" field.</summary>
    public const int GetRelayCatalogFieldNumber = 82;
    /// <summary>
    /// Field 82, tag 658 = 82*8 + 2, written as (146, 5). RelayCatalogResult is shared with field
    /// 83.
    /// </summary>
    public RelayCatalogResult GetRelayCatalog {
        get { return resultCase_ == ResultOneofCase.GetRelayCatalog ? (RelayCatalogResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.GetRelayCatalog;
        }
    }

    /// <summary>Field number for the "select_relay_candidate" field.</summary>
    public const int SelectRelayCandidateFieldNumber = 83;
    /// <summary>
    /// Field 83, tag 666 = 83*8 + 2, written as (154, 5); RelayCatalogResult.
    /// </summary>
    public RelayCatalogResult SelectRelayCandidate {
        get { return resultCase_ == ResultOneofCase.SelectRelayCandidate ? (RelayCatalogResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.SelectRelayCandidate;
        }
    }

    /// <summary>Field number for the "configure_game_telemetry" field.</summary>
    public const int ConfigureGameTelemetryFieldNumber = 77;
    /// <summary>
    /// Field 77, tag 618 = 77*8 + 2, written as (234, 4). GameTelemetryState is shared by fields 77
    /// to 80.
    /// </summary>
    public GameTelemetryState ConfigureGameTelemetry {
        get { return resultCase_ == ResultOneofCase.ConfigureGameTelemetry ? (GameTelemetryState) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.ConfigureGameTelemetry;
        }
    }

    /// <summary>Field number for the "observe_game_telemetry" field.</summary>
    public const int ObserveGameTelemetryFieldNumber = 78;
    /// <summary>
    /// Field 78, tag 626 = 78*8 + 2, written as (242, 4); GameTelemetryState.
    /// </summary>
    public GameTelemetryState ObserveGameTelemetry {
        get { return resultCase_ == ResultOneofCase.ObserveGameTelemetry ? (GameTelemetryState) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.ObserveGameTelemetry;
        }
    }

    /// <summary>Field number for the "read_game_telemetry" field.</summary>
    public const int ReadGameTelemetryFieldNumber = 79;
    /// <summary>
    /// Field 79, tag 634 = 79*8 + 2, written as (250, 4); GameTelemetryState.
    /// </summary>
    public GameTelemetryState ReadGameTelemetry {
        get { return resultCase_ == ResultOneofCase.ReadGameTelemetry ? (GameTelemetryState) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.ReadGameTelemetry;
        }
    }

    /// <summary>Field number for the "complete_game_telemetry" field.</summary>
    public const int CompleteGameTelemetryFieldNumber = 80;
    /// <summary>
    /// Field 80, tag 642 = 5*128 + 2, written as (130, 5); GameTelemetryState.
    /// </summary>
    public GameTelemetryState CompleteGameTelemetry {
        get { return resultCase_ == ResultOneofCase.CompleteGameTelemetry ? (GameTelemetryState) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.CompleteGameTelemetry;
        }
    }

    /// <summary>Field number for the "net_accel_catalog" field.</summary>
    public const int NetAccelCatalogFieldNumber = 84;
    /// <summary>
    /// Field 84, the highest branch, tag 674 = 84*8 + 2 = 5*128 + 34; 34 with the continuation bit
    /// is 162, giving (162, 5).
    /// </summary>
    public NetAccelCatalogResult NetAccelCatalog {
        get { return resultCase_ == ResultOneofCase.NetAccelCatalog ? (NetAccelCatalogResult) result_ : null; }
        set {
            result_ = value;
            resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.NetAccelCatalog;
        }
    }

    /// <summary>
    /// Single slot for whichever branch is active, typed as object so one field serves every result
    /// type. It is meaningful only together with resultCase_. Readers check the case before
    /// casting, because many branches share a class (NetAccelStateResult alone backs ten of them),
    /// so the runtime type cannot tell them apart.
    /// </summary>
    private object result_;
    /// <summary>Enum of possible cases for the "result" oneof.</summary>
    public enum ResultOneofCase {
        /// <summary>
        /// The default for resultCase_, used by a fresh envelope, by ClearResult and by any setter
        /// given null. Every other value equals its branch's field number, so no separate number
        /// map is needed.
        /// </summary>
        None = 0,
        /// <summary>
        /// Value 2 matches field 2. No branch uses 1, which is request_id outside the slot, or 3
        /// through 9.
        /// </summary>
        Error = 2,
        ListProcesses = 10,
        SetPriority = 11,
        GetCpuTopology = 12,
        SetCpuSets = 13,
        GetProcessState = 14,
        ListRules = 15,
        UpsertRule = 16,
        DeleteRule = 17,
        ApplyRules = 18,
        SetAffinity = 19,
        SetIoPriority = 20,
        SetMemoryPriority = 21,
        SetEfficiencyMode = 22,
        SetGpuPriority = 23,
        TrimMemory = 24,
        TerminateProcess = 25,
        BoostProcess = 26,
        SetPreventSleep = 27,
        SetPerformanceMode = 28,
        SetPowerProfile = 29,
        ListPowerProfiles = 30,
        GetWatcherState = 31,
        ScanTweaks = 32,
        ApplyTweaks = 33,
        RevertTweaks = 34,
        GetNetAccelState = 35,
        ImportNetAccelConfig = 36,
        SetNetAccelEnabled = 37,
        SetNetAccelOptions = 38,
        GetMonitorState = 39,
        SetMonitorEnabled = 40,
        ReadMonitorSamples = 41,
        ApplyBoostPlan = 42,
        RevertBoostPlan = 43,
        DescribeEntitlement = 44,
        SetMonitorGame = 45,
        ClientShutdown = 46,
        SetGpuOverclock = 47,
        RemoveNetAccelRelay = 48,
        SetNetAccelPinnedRelay = 49,
        SetNetAccelPinnedFlow = 50,
        SwitchNetAccelFlow = 51,
        SetNetAccelRegionRelay = 52,
        GpuCalibration = 53,
        OptimizeMemory = 54,
        MemoryOptimizationStatus = 55,
        StopMemoryOptimization = 56,
        SetBoostResourceProtection = 57,
        DesktopTelemetry = 58,
        UpdateProductAccess = 59,
        GetProductAccess = 60,
        ApplyBasicBoost = 61,
        RevertProBoost = 62,
        PrepareOnlineIdentity = 63,
        DeviceProof = 64,
        AttachOnlineSession = 65,
        DetachOnlineSession = 66,
        GetOnlineLicenseStatus = 67,
        RequestOnlineContext = 68,
        ApplyUltraBoost = 69,
        RevertUltraBoost = 70,
        GetUltraBoostState = 71,
        GetAppUpdateStatus = 72,
        CheckForAppUpdate = 73,
        InstallAppUpdate = 74,
        SetFeedbackConsent = 75,
        GetFeedbackDiagnostics = 76,
        /// <summary>
        /// Members 81 to 83 sit before 77 to 80. Switches and comparisons use the numeric values,
        /// so member order is free and reordering it would change nothing on the wire.
        /// </summary>
        RetryNetAccelRelay = 81,
        GetRelayCatalog = 82,
        SelectRelayCandidate = 83,
        ConfigureGameTelemetry = 77,
        ObserveGameTelemetry = 78,
        ReadGameTelemetry = 79,
        CompleteGameTelemetry = 80,
        NetAccelCatalog = 84,
    }
    /// <summary>
    /// Tag half of the oneof, kept in step with result_ by every setter and by ClearResult.
    /// Whenever it is not None, result_ holds a non-null object of that branch's type.
    /// </summary>
    private ResultOneofCase resultCase_ = ResultOneofCase.None;
    /// <summary>
    /// Read-only to callers; the only ways to change it are assigning a result property,
    /// ClearResult, merging, or parsing. Switch on it before reading a branch, since every inactive
    /// getter returns null.
    /// </summary>
    public ResultOneofCase ResultCase {
        get { return resultCase_; }
    }

    /// <summary>
    /// Empties the result slot and leaves RequestId and unknown fields alone. After this call,
    /// every branch getter returns null and InternalWriteTo emits no result field.
    /// </summary>
    public void ClearResult() {
        resultCase_ = ResultOneofCase.None;
        result_ = null;
    }

    /// <summary>
    /// The as cast yields null for a null or non-envelope argument, which the typed overload turns
    /// into false.
    /// </summary>
    public override bool Equals(object other) {
        return Equals(other as ResponseEnvelope);
    }

    /// <summary>
    /// Value equality over the id, the active branch, the case and unknown fields. Reference
    /// identity short-circuits to true before any field is compared.
    /// </summary>
    public bool Equals(ResponseEnvelope other) {
        if (ReferenceEquals(other, null)) {
            return false;
        }
        if (ReferenceEquals(other, this)) {
            return true;
        }
        // ByteString overloads != to compare contents, so two ids built separately from the same
        // bytes count as equal.
        if (RequestId != other.RequestId) return false;
        // Each getter yields null unless its branch is active, so per envelope at most one of
        // these calls has a non-null argument. object.Equals(null, null) is true, and a value
        // against null is false. Example: this holds Error and other holds ListProcesses, so Error
        // against null fails right here.
        if (!object.Equals(Error, other.Error)) return false;
        if (!object.Equals(ListProcesses, other.ListProcesses)) return false;
        if (!object.Equals(SetPriority, other.SetPriority)) return false;
        if (!object.Equals(GetCpuTopology, other.GetCpuTopology)) return false;
        if (!object.Equals(SetCpuSets, other.SetCpuSets)) return false;
        if (!object.Equals(GetProcessState, other.GetProcessState)) return false;
        if (!object.Equals(ListRules, other.ListRules)) return false;
        if (!object.Equals(UpsertRule, other.UpsertRule)) return false;
        if (!object.Equals(DeleteRule, other.DeleteRule)) return false;
        if (!object.Equals(ApplyRules, other.ApplyRules)) return false;
        if (!object.Equals(SetAffinity, other.SetAffinity)) return false;
        if (!object.Equals(SetIoPriority, other.SetIoPriority)) return false;
        if (!object.Equals(SetMemoryPriority, other.SetMemoryPriority)) return false;
        if (!object.Equals(SetEfficiencyMode, other.SetEfficiencyMode)) return false;
        if (!object.Equals(SetGpuPriority, other.SetGpuPriority)) return false;
        if (!object.Equals(TrimMemory, other.TrimMemory)) return false;
        if (!object.Equals(TerminateProcess, other.TerminateProcess)) return false;
        if (!object.Equals(BoostProcess, other.BoostProcess)) return false;
        if (!object.Equals(SetPreventSleep, other.SetPreventSleep)) return false;
        if (!object.Equals(SetPerformanceMode, other.SetPerformanceMode)) return false;
        if (!object.Equals(SetPowerProfile, other.SetPowerProfile)) return false;
        if (!object.Equals(ListPowerProfiles, other.ListPowerProfiles)) return false;
        if (!object.Equals(GetWatcherState, other.GetWatcherState)) return false;
        if (!object.Equals(ScanTweaks, other.ScanTweaks)) return false;
        if (!object.Equals(ApplyTweaks, other.ApplyTweaks)) return false;
        if (!object.Equals(RevertTweaks, other.RevertTweaks)) return false;
        if (!object.Equals(GetNetAccelState, other.GetNetAccelState)) return false;
        // ImportNetAccelConfig shares its type with GetNetAccelState. If this has case 35 and
        // other has case 36 with equal contents, the line above already compares a value against
        // null and fails, so same-typed branches under different cases never count as equal.
        if (!object.Equals(ImportNetAccelConfig, other.ImportNetAccelConfig)) return false;
        if (!object.Equals(SetNetAccelEnabled, other.SetNetAccelEnabled)) return false;
        if (!object.Equals(SetNetAccelOptions, other.SetNetAccelOptions)) return false;
        if (!object.Equals(GetMonitorState, other.GetMonitorState)) return false;
        if (!object.Equals(SetMonitorEnabled, other.SetMonitorEnabled)) return false;
        if (!object.Equals(ReadMonitorSamples, other.ReadMonitorSamples)) return false;
        if (!object.Equals(ApplyBoostPlan, other.ApplyBoostPlan)) return false;
        if (!object.Equals(RevertBoostPlan, other.RevertBoostPlan)) return false;
        if (!object.Equals(DescribeEntitlement, other.DescribeEntitlement)) return false;
        if (!object.Equals(SetMonitorGame, other.SetMonitorGame)) return false;
        if (!object.Equals(ClientShutdown, other.ClientShutdown)) return false;
        if (!object.Equals(SetGpuOverclock, other.SetGpuOverclock)) return false;
        if (!object.Equals(RemoveNetAccelRelay, other.RemoveNetAccelRelay)) return false;
        if (!object.Equals(SetNetAccelPinnedRelay, other.SetNetAccelPinnedRelay)) return false;
        if (!object.Equals(SetNetAccelPinnedFlow, other.SetNetAccelPinnedFlow)) return false;
        if (!object.Equals(SwitchNetAccelFlow, other.SwitchNetAccelFlow)) return false;
        if (!object.Equals(SetNetAccelRegionRelay, other.SetNetAccelRegionRelay)) return false;
        if (!object.Equals(GpuCalibration, other.GpuCalibration)) return false;
        if (!object.Equals(OptimizeMemory, other.OptimizeMemory)) return false;
        if (!object.Equals(MemoryOptimizationStatus, other.MemoryOptimizationStatus)) return false;
        if (!object.Equals(StopMemoryOptimization, other.StopMemoryOptimization)) return false;
        if (!object.Equals(SetBoostResourceProtection, other.SetBoostResourceProtection)) return false;
        if (!object.Equals(DesktopTelemetry, other.DesktopTelemetry)) return false;
        if (!object.Equals(UpdateProductAccess, other.UpdateProductAccess)) return false;
        if (!object.Equals(GetProductAccess, other.GetProductAccess)) return false;
        if (!object.Equals(ApplyBasicBoost, other.ApplyBasicBoost)) return false;
        if (!object.Equals(RevertProBoost, other.RevertProBoost)) return false;
        if (!object.Equals(PrepareOnlineIdentity, other.PrepareOnlineIdentity)) return false;
        if (!object.Equals(DeviceProof, other.DeviceProof)) return false;
        if (!object.Equals(AttachOnlineSession, other.AttachOnlineSession)) return false;
        if (!object.Equals(DetachOnlineSession, other.DetachOnlineSession)) return false;
        if (!object.Equals(GetOnlineLicenseStatus, other.GetOnlineLicenseStatus)) return false;
        if (!object.Equals(RequestOnlineContext, other.RequestOnlineContext)) return false;
        if (!object.Equals(ApplyUltraBoost, other.ApplyUltraBoost)) return false;
        if (!object.Equals(RevertUltraBoost, other.RevertUltraBoost)) return false;
        if (!object.Equals(GetUltraBoostState, other.GetUltraBoostState)) return false;
        if (!object.Equals(GetAppUpdateStatus, other.GetAppUpdateStatus)) return false;
        if (!object.Equals(CheckForAppUpdate, other.CheckForAppUpdate)) return false;
        if (!object.Equals(InstallAppUpdate, other.InstallAppUpdate)) return false;
        if (!object.Equals(SetFeedbackConsent, other.SetFeedbackConsent)) return false;
        if (!object.Equals(GetFeedbackDiagnostics, other.GetFeedbackDiagnostics)) return false;
        if (!object.Equals(RetryNetAccelRelay, other.RetryNetAccelRelay)) return false;
        if (!object.Equals(GetRelayCatalog, other.GetRelayCatalog)) return false;
        if (!object.Equals(SelectRelayCandidate, other.SelectRelayCandidate)) return false;
        if (!object.Equals(ConfigureGameTelemetry, other.ConfigureGameTelemetry)) return false;
        if (!object.Equals(ObserveGameTelemetry, other.ObserveGameTelemetry)) return false;
        if (!object.Equals(ReadGameTelemetry, other.ReadGameTelemetry)) return false;
        if (!object.Equals(CompleteGameTelemetry, other.CompleteGameTelemetry)) return false;
        if (!object.Equals(NetAccelCatalog, other.NetAccelCatalog)) return false;
        // Requires the case itself to match as well as the branch contents.
        if (ResultCase != other.ResultCase) return false;
        // Static object.Equals handles null sets: two envelopes that never met unknown tags are
        // equal here, and null against a populated set is not.
        return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Mixes in only what Equals compares, so equal envelopes hash alike. It starts at 1 and XORs
    /// in the parts, so an envelope with no id, no result and no unknown fields hashes to 1 ^ 0 =
    /// 1.
    /// </summary>
    public override int GetHashCode() {
        int hash = 1;
        // An empty id contributes nothing, which is consistent with Equals treating two empty ids
        // as equal.
        if (RequestId.Length != 0) hash ^= RequestId.GetHashCode();
        // Exactly one of these lines runs when a branch is set, and none for None. The getter
        // called is non-null under its own case, so GetHashCode on it cannot hit null.
        if (resultCase_ == ResultOneofCase.Error) hash ^= Error.GetHashCode();
        if (resultCase_ == ResultOneofCase.ListProcesses) hash ^= ListProcesses.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetPriority) hash ^= SetPriority.GetHashCode();
        if (resultCase_ == ResultOneofCase.GetCpuTopology) hash ^= GetCpuTopology.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetCpuSets) hash ^= SetCpuSets.GetHashCode();
        if (resultCase_ == ResultOneofCase.GetProcessState) hash ^= GetProcessState.GetHashCode();
        if (resultCase_ == ResultOneofCase.ListRules) hash ^= ListRules.GetHashCode();
        if (resultCase_ == ResultOneofCase.UpsertRule) hash ^= UpsertRule.GetHashCode();
        if (resultCase_ == ResultOneofCase.DeleteRule) hash ^= DeleteRule.GetHashCode();
        if (resultCase_ == ResultOneofCase.ApplyRules) hash ^= ApplyRules.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetAffinity) hash ^= SetAffinity.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetIoPriority) hash ^= SetIoPriority.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetMemoryPriority) hash ^= SetMemoryPriority.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetEfficiencyMode) hash ^= SetEfficiencyMode.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetGpuPriority) hash ^= SetGpuPriority.GetHashCode();
        if (resultCase_ == ResultOneofCase.TrimMemory) hash ^= TrimMemory.GetHashCode();
        if (resultCase_ == ResultOneofCase.TerminateProcess) hash ^= TerminateProcess.GetHashCode();
        if (resultCase_ == ResultOneofCase.BoostProcess) hash ^= BoostProcess.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetPreventSleep) hash ^= SetPreventSleep.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetPerformanceMode) hash ^= SetPerformanceMode.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetPowerProfile) hash ^= SetPowerProfile.GetHashCode();
        if (resultCase_ == ResultOneofCase.ListPowerProfiles) hash ^= ListPowerProfiles.GetHashCode();
        if (resultCase_ == ResultOneofCase.GetWatcherState) hash ^= GetWatcherState.GetHashCode();
        if (resultCase_ == ResultOneofCase.ScanTweaks) hash ^= ScanTweaks.GetHashCode();
        if (resultCase_ == ResultOneofCase.ApplyTweaks) hash ^= ApplyTweaks.GetHashCode();
        if (resultCase_ == ResultOneofCase.RevertTweaks) hash ^= RevertTweaks.GetHashCode();
        if (resultCase_ == ResultOneofCase.GetNetAccelState) hash ^= GetNetAccelState.GetHashCode();
        if (resultCase_ == ResultOneofCase.ImportNetAccelConfig) hash ^= ImportNetAccelConfig.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetNetAccelEnabled) hash ^= SetNetAccelEnabled.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetNetAccelOptions) hash ^= SetNetAccelOptions.GetHashCode();
        if (resultCase_ == ResultOneofCase.GetMonitorState) hash ^= GetMonitorState.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetMonitorEnabled) hash ^= SetMonitorEnabled.GetHashCode();
        if (resultCase_ == ResultOneofCase.ReadMonitorSamples) hash ^= ReadMonitorSamples.GetHashCode();
        if (resultCase_ == ResultOneofCase.ApplyBoostPlan) hash ^= ApplyBoostPlan.GetHashCode();
        if (resultCase_ == ResultOneofCase.RevertBoostPlan) hash ^= RevertBoostPlan.GetHashCode();
        if (resultCase_ == ResultOneofCase.DescribeEntitlement) hash ^= DescribeEntitlement.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetMonitorGame) hash ^= SetMonitorGame.GetHashCode();
        if (resultCase_ == ResultOneofCase.ClientShutdown) hash ^= ClientShutdown.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetGpuOverclock) hash ^= SetGpuOverclock.GetHashCode();
        if (resultCase_ == ResultOneofCase.RemoveNetAccelRelay) hash ^= RemoveNetAccelRelay.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetNetAccelPinnedRelay) hash ^= SetNetAccelPinnedRelay.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetNetAccelPinnedFlow) hash ^= SetNetAccelPinnedFlow.GetHashCode();
        if (resultCase_ == ResultOneofCase.SwitchNetAccelFlow) hash ^= SwitchNetAccelFlow.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetNetAccelRegionRelay) hash ^= SetNetAccelRegionRelay.GetHashCode();
        if (resultCase_ == ResultOneofCase.GpuCalibration) hash ^= GpuCalibration.GetHashCode();
        if (resultCase_ == ResultOneofCase.OptimizeMemory) hash ^= OptimizeMemory.GetHashCode();
        if (resultCase_ == ResultOneofCase.MemoryOptimizationStatus) hash ^= MemoryOptimizationStatus.GetHashCode();
        if (resultCase_ == ResultOneofCase.StopMemoryOptimization) hash ^= StopMemoryOptimization.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetBoostResourceProtection) hash ^= SetBoostResourceProtection.GetHashCode();
        if (resultCase_ == ResultOneofCase.DesktopTelemetry) hash ^= DesktopTelemetry.GetHashCode();
        if (resultCase_ == ResultOneofCase.UpdateProductAccess) hash ^= UpdateProductAccess.GetHashCode();
        if (resultCase_ == ResultOneofCase.GetProductAccess) hash ^= GetProductAccess.GetHashCode();
        if (resultCase_ == ResultOneofCase.ApplyBasicBoost) hash ^= ApplyBasicBoost.GetHashCode();
        if (resultCase_ == ResultOneofCase.RevertProBoost) hash ^= RevertProBoost.GetHashCode();
        if (resultCase_ == ResultOneofCase.PrepareOnlineIdentity) hash ^= PrepareOnlineIdentity.GetHashCode();
        if (resultCase_ == ResultOneofCase.DeviceProof) hash ^= DeviceProof.GetHashCode();
        if (resultCase_ == ResultOneofCase.AttachOnlineSession) hash ^= AttachOnlineSession.GetHashCode();
        if (resultCase_ == ResultOneofCase.DetachOnlineSession) hash ^= DetachOnlineSession.GetHashCode();
        if (resultCase_ == ResultOneofCase.GetOnlineLicenseStatus) hash ^= GetOnlineLicenseStatus.GetHashCode();
        if (resultCase_ == ResultOneofCase.RequestOnlineContext) hash ^= RequestOnlineContext.GetHashCode();
        if (resultCase_ == ResultOneofCase.ApplyUltraBoost) hash ^= ApplyUltraBoost.GetHashCode();
        if (resultCase_ == ResultOneofCase.RevertUltraBoost) hash ^= RevertUltraBoost.GetHashCode();
        if (resultCase_ == ResultOneofCase.GetUltraBoostState) hash ^= GetUltraBoostState.GetHashCode();
        if (resultCase_ == ResultOneofCase.GetAppUpdateStatus) hash ^= GetAppUpdateStatus.GetHashCode();
        if (resultCase_ == ResultOneofCase.CheckForAppUpdate) hash ^= CheckForAppUpdate.GetHashCode();
        if (resultCase_ == ResultOneofCase.InstallAppUpdate) hash ^= InstallAppUpdate.GetHashCode();
        if (resultCase_ == ResultOneofCase.SetFeedbackConsent) hash ^= SetFeedbackConsent.GetHashCode();
        if (resultCase_ == ResultOneofCase.GetFeedbackDiagnostics) hash ^= GetFeedbackDiagnostics.GetHashCode();
        if (resultCase_ == ResultOneofCase.RetryNetAccelRelay) hash ^= RetryNetAccelRelay.GetHashCode();
        if (resultCase_ == ResultOneofCase.GetRelayCatalog) hash ^= GetRelayCatalog.GetHashCode();
        if (resultCase_ == ResultOneofCase.SelectRelayCandidate) hash ^= SelectRelayCandidate.GetHashCode();
        if (resultCase_ == ResultOneofCase.ConfigureGameTelemetry) hash ^= ConfigureGameTelemetry.GetHashCode();
        if (resultCase_ == ResultOneofCase.ObserveGameTelemetry) hash ^= ObserveGameTelemetry.GetHashCode();
        if (resultCase_ == ResultOneofCase.ReadGameTelemetry) hash ^= ReadGameTelemetry.GetHashCode();
        if (resultCase_ == ResultOneofCase.CompleteGameTelemetry) hash ^= CompleteGameTelemetry.GetHashCode();
        if (resultCase_ == ResultOneofCase.NetAccelCatalog) hash ^= NetAccelCatalog.GetHashCode();
        // Mixes in the case number, so same-typed branches with equal contents still differ in
        // hash, e.g. cases 35 and 36 end in h ^ 35 against h ^ 36.
        hash ^= (int) resultCase_;
        // The unknown-field set is null for envelopes that were never parsed from input carrying
        // unknown tags, and is skipped then.
        if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    /// <summary>
    /// Diagnostic JSON text built from the descriptor; it also feeds the debugger display on the
    /// class. It is not meant as a stable serialization format.
    /// </summary>
    public override string ToString() {
        return pb::JsonFormatter.ToDiagnosticString(this);
    }

    /// <summary>
    /// Routes through the buffer-based writer, which ends in InternalWriteTo below.
    /// </summary>
    public void WriteTo(pb::CodedOutputStream output) {
        output.WriteRawMessage(this);
    }

    /// <summary>
    /// Writes fields in ascending field-number order: id, then the single active branch, then raw
    /// unknown fields. Each branch is a length-delimited tag followed by WriteMessage, which writes
    /// the sub-message's byte length and then its bytes. CalculateSize has to count exactly these
    /// bytes.
    /// </summary>
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
        // An empty id is left out entirely, and a reader then keeps its default ByteString.Empty.
        // Tag 10 = field 1 * 8 + wire type 2.
        if (RequestId.Length != 0) {
            output.WriteRawTag(10);
            output.WriteBytes(RequestId);
        }
        // At most one of the following blocks runs, because resultCase_ holds one value. With
        // None, only the id and unknown fields are written.
        if (resultCase_ == ResultOneofCase.Error) {
            output.WriteRawTag(18);
            output.WriteMessage(Error);
        }
        // Tag 82 for field 10, one byte.
        if (resultCase_ == ResultOneofCase.ListProcesses) {
            output.WriteRawTag(82);
            output.WriteMessage(ListProcesses);
        }
        if (resultCase_ == ResultOneofCase.SetPriority) {
            output.WriteRawTag(90);
            output.WriteMessage(SetPriority);
        }
        if (resultCase_ == ResultOneofCase.GetCpuTopology) {
            output.WriteRawTag(98);
            output.WriteMessage(GetCpuTopology);
        }
        if (resultCase_ == ResultOneofCase.SetCpuSets) {
            output.WriteRawTag(106);
            output.WriteMessage(SetCpuSets);
        }
        if (resultCase_ == ResultOneofCase.GetProcessState) {
            output.WriteRawTag(114);
            output.WriteMessage(GetProcessState);
        }
        // Field 15, tag 122, is the last one-byte tag in this method.
        if (resultCase_ == ResultOneofCase.ListRules) {
            output.WriteRawTag(122);
            output.WriteMessage(ListRules);
        }
        // From field 16 the tag needs two varint bytes, low group first with the continuation bit
        // set: 130 = 2 | 128, then 130 >> 7 = 1.
        if (resultCase_ == ResultOneofCase.UpsertRule) {
            output.WriteRawTag(130, 1);
            output.WriteMessage(UpsertRule);
        }
        if (resultCase_ == ResultOneofCase.DeleteRule) {
            output.WriteRawTag(138, 1);
            output.WriteMessage(DeleteRule);
        }
        if (resultCase_ == ResultOneofCase.ApplyRules) {
            output.WriteRawTag(146, 1);
            output.WriteMessage(ApplyRules);
        }
        if (resultCase_ == ResultOneofCase.SetAffinity) {
            output.WriteRawTag(154, 1);
            output.WriteMessage(SetAffinity);
        }
        if (resultCase_ == ResultOneofCase.SetIoPriority) {
            output.WriteRawTag(162, 1);
            output.WriteMessage(SetIoPriority);
        }
        if (resultCase_ == ResultOneofCase.SetMemoryPriority) {
            output.WriteRawTag(170, 1);
            output.WriteMessage(SetMemoryPriority);
        }
        if (resultCase_ == ResultOneofCase.SetEfficiencyMode) {
            output.WriteRawTag(178, 1);
            output.WriteMessage(SetEfficiencyMode);
        }
        if (resultCase_ == ResultOneofCase.SetGpuPriority) {
            output.WriteRawTag(186, 1);
            output.WriteMessage(SetGpuPriority);
        }
        if (resultCase_ == ResultOneofCase.TrimMemory) {
            output.WriteRawTag(194, 1);
            output.WriteMessage(TrimMemory);
        }
        if (resultCase_ == ResultOneofCase.TerminateProcess) {
            output.WriteRawTag(202, 1);
            output.WriteMessage(TerminateProcess);
        }
        if (resultCase_ == ResultOneofCase.BoostProcess) {
            output.WriteRawTag(210, 1);
            output.WriteMessage(BoostProcess);
        }
        if (resultCase_ == ResultOneofCase.SetPreventSleep) {
            output.WriteRawTag(218, 1);
            output.WriteMessage(SetPreventSleep);
        }
        if (resultCase_ == ResultOneofCase.SetPerformanceMode) {
            output.WriteRawTag(226, 1);
            output.WriteMessage(SetPerformanceMode);
        }
        if (resultCase_ == ResultOneofCase.SetPowerProfile) {
            output.WriteRawTag(234, 1);
            output.WriteMessage(SetPowerProfile);
        }
        if (resultCase_ == ResultOneofCase.ListPowerProfiles) {
            output.WriteRawTag(242, 1);
            output.WriteMessage(ListPowerProfiles);
        }
        if (resultCase_ == ResultOneofCase.GetWatcherState) {
            output.WriteRawTag(250, 1);
            output.WriteMessage(GetWatcherState);
        }
        // Field 32: 258 = 2*128 + 2, so the low byte returns to 130 and the high byte becomes 2.
        if (resultCase_ == ResultOneofCase.ScanTweaks) {
            output.WriteRawTag(130, 2);
            output.WriteMessage(ScanTweaks);
        }
        if (resultCase_ == ResultOneofCase.ApplyTweaks) {
            output.WriteRawTag(138, 2);
            output.WriteMessage(ApplyTweaks);
        }
        if (resultCase_ == ResultOneofCase.RevertTweaks) {
            output.WriteRawTag(146, 2);
            output.WriteMessage(RevertTweaks);
        }
        if (resultCase_ == ResultOneofCase.GetNetAccelState) {
            output.WriteRawTag(154, 2);
            output.WriteMessage(GetNetAccelState);
        }
        if (resultCase_ == ResultOneofCase.ImportNetAccelConfig) {
            output.WriteRawTag(162, 2);
            output.WriteMessage(ImportNetAccelConfig);
        }
        if (resultCase_ == ResultOneofCase.SetNetAccelEnabled) {
            output.WriteRawTag(170, 2);
            output.WriteMessage(SetNetAccelEnabled);
        }
        if (resultCase_ == ResultOneofCase.SetNetAccelOptions) {
            output.WriteRawTag(178, 2);
            output.WriteMessage(SetNetAccelOptions);
        }
        if (resultCase_ == ResultOneofCase.GetMonitorState) {
            output.WriteRawTag(186, 2);
            output.WriteMessage(GetMonitorState);
        }
        if (resultCase_ == ResultOneofCase.SetMonitorEnabled) {
            output.WriteRawTag(194, 2);
            output.WriteMessage(SetMonitorEnabled);
        }
        if (resultCase_ == ResultOneofCase.ReadMonitorSamples) {
            output.WriteRawTag(202, 2);
            output.WriteMessage(ReadMonitorSamples);
        }
        if (resultCase_ == ResultOneofCase.ApplyBoostPlan) {
            output.WriteRawTag(210, 2);
            output.WriteMessage(ApplyBoostPlan);
        }
        if (resultCase_ == ResultOneofCase.RevertBoostPlan) {
            output.WriteRawTag(218, 2);
            output.WriteMessage(RevertBoostPlan);
        }
        if (resultCase_ == ResultOneofCase.DescribeEntitlement) {
            output.WriteRawTag(226, 2);
            output.WriteMessage(DescribeEntitlement);
        }
        if (resultCase_ == ResultOneofCase.SetMonitorGame) {
            output.WriteRawTag(234, 2);
            output.WriteMessage(SetMonitorGame);
        }
        if (resultCase_ == ResultOneofCase.ClientShutdown) {
            output.WriteRawTag(242, 2);
            output.WriteMessage(ClientShutdown);
        }
        if (resultCase_ == ResultOneofCase.SetGpuOverclock) {
            output.WriteRawTag(250, 2);
            output.WriteMessage(SetGpuOverclock);
        }
        // Field 48: 386 = 3*128 + 2, giving (130, 3).
        if (resultCase_ == ResultOneofCase.RemoveNetAccelRelay) {
            output.WriteRawTag(130, 3);
            output.WriteMessage(RemoveNetAccelRelay);
        }
        if (resultCase_ == ResultOneofCase.SetNetAccelPinnedRelay) {
            output.WriteRawTag(138, 3);
            output.WriteMessage(SetNetAccelPinnedRelay);
        }
        if (resultCase_ == ResultOneofCase.SetNetAccelPinnedFlow) {
            output.WriteRawTag(146, 3);
            output.WriteMessage(SetNetAccelPinnedFlow);
        }
        if (resultCase_ == ResultOneofCase.SwitchNetAccelFlow) {
            output.WriteRawTag(154, 3);
            output.WriteMessage(SwitchNetAccelFlow);
        }
        if (resultCase_ == ResultOneofCase.SetNetAccelRegionRelay) {
            output.WriteRawTag(162, 3);
            output.WriteMessage(SetNetAccelRegionRelay);
        }
        if (resultCase_ == ResultOneofCase.GpuCalibration) {
            output.WriteRawTag(170, 3);
            output.WriteMessage(GpuCalibration);
        }
        if (resultCase_ == ResultOneofCase.OptimizeMemory) {
            output.WriteRawTag(178, 3);
            output.WriteMessage(OptimizeMemory);
        }
        if (resultCase_ == ResultOneofCase.MemoryOptimizationStatus) {
            output.WriteRawTag(186, 3);
            output.WriteMessage(MemoryOptimizationStatus);
        }
        if (resultCase_ == ResultOneofCase.StopMemoryOptimization) {
            output.WriteRawTag(194, 3);
            output.WriteMessage(StopMemoryOptimization);
        }
        if (resultCase_ == ResultOneofCase.SetBoostResourceProtection) {
            output.WriteRawTag(202, 3);
            output.WriteMessage(SetBoostResourceProtection);
        }
        if (resultCase_ == ResultOneofCase.DesktopTelemetry) {
            output.WriteRawTag(210, 3);
            output.WriteMessage(DesktopTelemetry);
        }
        if (resultCase_ == ResultOneofCase.UpdateProductAccess) {
            output.WriteRawTag(218, 3);
            output.WriteMessage(UpdateProductAccess);
        }
        if (resultCase_ == ResultOneofCase.GetProductAccess) {
            output.WriteRawTag(226, 3);
            output.WriteMessage(GetProductAccess);
        }
        if (resultCase_ == ResultOneofCase.ApplyBasicBoost) {
            output.WriteRawTag(234, 3);
            output.WriteMessage(ApplyBasicBoost);
        }
        if (resultCase_ == ResultOneofCase.RevertProBoost) {
            output.WriteRawTag(242, 3);
            output.WriteMessage(RevertProBoost);
        }
        if (resultCase_ == ResultOneofCase.PrepareOnlineIdentity) {
            output.WriteRawTag(250, 3);
            output.WriteMessage(PrepareOnlineIdentity);
        }
        // Field 64: 514 = 4*128 + 2, giving (130, 4).
        if (resultCase_ == ResultOneofCase.DeviceProof) {
            output.WriteRawTag(130, 4);
            output.WriteMessage(DeviceProof);
        }
        if (resultCase_ == ResultOneofCase.AttachOnlineSession) {
            output.WriteRawTag(138, 4);
            output.WriteMessage(AttachOnlineSession);
        }
        if (resultCase_ == ResultOneofCase.DetachOnlineSession) {
            output.WriteRawTag(146, 4);
            output.WriteMessage(DetachOnlineSession);
        }
        if (resultCase_ == ResultOneofCase.GetOnlineLicenseStatus) {
            output.WriteRawTag(154, 4);
            output.WriteMessage(GetOnlineLicenseStatus);
        }
        if (resultCase_ == ResultOneofCase.RequestOnlineContext) {
            output.WriteRawTag(162, 4);
            output.WriteMessage(RequestOnlineContext);
        }
        if (resultCase_ == ResultOneofCase.ApplyUltraBoost) {
            output.WriteRawTag(170, 4);
            output.WriteMessage(ApplyUltraBoost);
        }
        if (resultCase_ == ResultOneofCase.RevertUltraBoost) {
            output.WriteRawTag(178, 4);
            output.WriteMessage(RevertUltraBoost);
        }
        if (resultCase_ == ResultOneofCase.GetUltraBoostState) {
            output.WriteRawTag(186, 4);
            output.WriteMessage(GetUltraBoostState);
        }
        if (resultCase_ == ResultOneofCase.GetAppUpdateStatus) {
            output.WriteRawTag(194, 4);
            output.WriteMessage(GetAppUpdateStatus);
        }
        if (resultCase_ == ResultOneofCase.CheckForAppUpdate) {
            output.WriteRawTag(202, 4);
            output.WriteMessage(CheckForAppUpdate);
        }
        if (resultCase_ == ResultOneofCase.InstallAppUpdate) {
            output.WriteRawTag(210, 4);
            output.WriteMessage(InstallAppUpdate);
        }
        if (resultCase_ == ResultOneofCase.SetFeedbackConsent) {
            output.WriteRawTag(218, 4);
            output.WriteMessage(SetFeedbackConsent);
        }
        if (resultCase_ == ResultOneofCase.GetFeedbackDiagnostics) {
            output.WriteRawTag(226, 4);
            output.WriteMessage(GetFeedbackDiagnostics);
        }
        // Fields 77 to 80 are written here, before RetryNetAccelRelay (81), so output keeps
        // ascending field order even though the properties and enum list 81 to 83 first.
        if (resultCase_ == ResultOneofCase.ConfigureGameTelemetry) {
            output.WriteRawTag(234, 4);
            output.WriteMessage(ConfigureGameTelemetry);
        }
        if (resultCase_ == ResultOneofCase.ObserveGameTelemetry) {
            output.WriteRawTag(242, 4);
            output.WriteMessage(ObserveGameTelemetry);
        }
        if (resultCase_ == ResultOneofCase.ReadGameTelemetry) {
            output.WriteRawTag(250, 4);
            output.WriteMessage(ReadGameTelemetry);
        }
        // Field 80: 642 = 5*128 + 2, giving (130, 5).
        if (resultCase_ == ResultOneofCase.CompleteGameTelemetry) {
            output.WriteRawTag(130, 5);
            output.WriteMessage(CompleteGameTelemetry);
        }
        // Field 81: 650 = 5*128 + 10, giving (138, 5).
        if (resultCase_ == ResultOneofCase.RetryNetAccelRelay) {
            output.WriteRawTag(138, 5);
            output.WriteMessage(RetryNetAccelRelay);
        }
        if (resultCase_ == ResultOneofCase.GetRelayCatalog) {
            output.WriteRawTag(146, 5);
            output.WriteMessage(GetRelayCatalog);
        }
        if (resultCase_ == ResultOneofCase.SelectRelayCandidate) {
            output.WriteRawTag(154, 5);
            output.WriteMessage(SelectRelayCandidate);
        }
        // Field 84: 674 = 5*128 + 34, giving (162, 5); this is the last known field written.
        if (resultCase_ == ResultOneofCase.NetAccelCatalog) {
            output.WriteRawTag(162, 5);
            output.WriteMessage(NetAccelCatalog);
        }
        // Unknown fields go last, after every known field, as the raw tag and value pairs captured
        // while parsing.
        if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
        }
    }

    /// <summary>
    /// Sums the bytes InternalWriteTo produces, so length prefixes written by an enclosing message
    /// match the body. Tags take one byte for field numbers 1 to 15 and two for 16 up to 2047,
    /// since the tag stays below 16384. Example: a 3-byte id costs 1 tag byte + 1 length byte + 3 =
    /// 5.
    /// </summary>
    public int CalculateSize() {
        int size = 0;
        if (RequestId.Length != 0) {
            // ComputeBytesSize already includes the length prefix, so only the tag byte is added.
            size += 1 + pb::CodedOutputStream.ComputeBytesSize(RequestId);
        }
        if (resultCase_ == ResultOneofCase.Error) {
            // ComputeMessageSize counts the length prefix plus the sub-message's own size.
            // Example: an Error whose CalculateSize is 4 adds 1 + (1 + 4) = 6.
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(Error);
        }
        if (resultCase_ == ResultOneofCase.ListProcesses) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(ListProcesses);
        }
        if (resultCase_ == ResultOneofCase.SetPriority) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(SetPriority);
        }
        if (resultCase_ == ResultOneofCase.GetCpuTopology) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(GetCpuTopology);
        }
        if (resultCase_ == ResultOneofCase.SetCpuSets) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(SetCpuSets);
        }
        if (resultCase_ == ResultOneofCase.GetProcessState) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(GetProcessState);
        }
        if (resultCase_ == ResultOneofCase.ListRules) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(ListRules);
        }
        if (resultCase_ == ResultOneofCase.UpsertRule) {
            // From field 16 on, the added constant is 2, matching the two tag bytes such as (130,
            // 1) written for UpsertRule.
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(UpsertRule);
        }
        if (resultCase_ == ResultOneofCase.DeleteRule) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(DeleteRule);
        }
        if (resultCase_ == ResultOneofCase.ApplyRules) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(ApplyRules);
        }
        if (resultCase_ == ResultOneofCase.SetAffinity) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetAffinity);
        }
        if (resultCase_ == ResultOneofCase.SetIoPriority) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetIoPriority);
        }
        if (resultCase_ == ResultOneofCase.SetMemoryPriority) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetMemoryPriority);
        }
        if (resultCase_ == ResultOneofCase.SetEfficiencyMode) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetEfficiencyMode);
        }
        if (resultCase_ == ResultOneofCase.SetGpuPriority) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetGpuPriority);
        }
        if (resultCase_ == ResultOneofCase.TrimMemory) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(TrimMemory);
        }
        if (resultCase_ == ResultOneofCase.TerminateProcess) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(TerminateProcess);
        }
        if (resultCase_ == ResultOneofCase.BoostProcess) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(BoostProcess);
        }
        if (resultCase_ == ResultOneofCase.SetPreventSleep) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetPreventSleep);
        }
        if (resultCase_ == ResultOneofCase.SetPerformanceMode) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetPerformanceMode);
        }
        if (resultCase_ == ResultOneofCase.SetPowerProfile) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetPowerProfile);
        }
        if (resultCase_ == ResultOneofCase.ListPowerProfiles) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(ListPowerProfiles);
        }
        if (resultCase_ == ResultOneofCase.GetWatcherState) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(GetWatcherState);
        }
        if (resultCase_ == ResultOneofCase.ScanTweaks) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(ScanTweaks);
        }
        if (resultCase_ == ResultOneofCase.ApplyTweaks) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(ApplyTweaks);
        }
        if (resultCase_ == ResultOneofCase.RevertTweaks) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(RevertTweaks);
        }
        if (resultCase_ == ResultOneofCase.GetNetAccelState) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(GetNetAccelState);
        }
        if (resultCase_ == ResultOneofCase.ImportNetAccelConfig) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(ImportNetAccelConfig);
        }
        if (resultCase_ == ResultOneofCase.SetNetAccelEnabled) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetNetAccelEnabled);
        }
        if (resultCase_ == ResultOneofCase.SetNetAccelOptions) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetNetAccelOptions);
        }
        if (resultCase_ == ResultOneofCase.GetMonitorState) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(GetMonitorState);
        }
        if (resultCase_ == ResultOneofCase.SetMonitorEnabled) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetMonitorEnabled);
        }
        if (resultCase_ == ResultOneofCase.ReadMonitorSamples) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(ReadMonitorSamples);
        }
        if (resultCase_ == ResultOneofCase.ApplyBoostPlan) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(ApplyBoostPlan);
        }
        if (resultCase_ == ResultOneofCase.RevertBoostPlan) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(RevertBoostPlan);
        }
        if (resultCase_ == ResultOneofCase.DescribeEntitlement) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(DescribeEntitlement);
        }
        if (resultCase_ == ResultOneofCase.SetMonitorGame) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetMonitorGame);
        }
        if (resultCase_ == ResultOneofCase.ClientShutdown) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(ClientShutdown);
        }
        if (resultCase_ == ResultOneofCase.SetGpuOverclock) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetGpuOverclock);
        }
        if (resultCase_ == ResultOneofCase.RemoveNetAccelRelay) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(RemoveNetAccelRelay);
        }
        if (resultCase_ == ResultOneofCase.SetNetAccelPinnedRelay) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetNetAccelPinnedRelay);
        }
        if (resultCase_ == ResultOneofCase.SetNetAccelPinnedFlow) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetNetAccelPinnedFlow);
        }
        if (resultCase_ == ResultOneofCase.SwitchNetAccelFlow) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SwitchNetAccelFlow);
        }
        if (resultCase_ == ResultOneofCase.SetNetAccelRegionRelay) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetNetAccelRegionRelay);
        }
        if (resultCase_ == ResultOneofCase.GpuCalibration) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(GpuCalibration);
        }
        if (resultCase_ == ResultOneofCase.OptimizeMemory) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(OptimizeMemory);
        }
        if (resultCase_ == ResultOneofCase.MemoryOptimizationStatus) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(MemoryOptimizationStatus);
        }
        if (resultCase_ == ResultOneofCase.StopMemoryOptimization) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(StopMemoryOptimization);
        }
        if (resultCase_ == ResultOneofCase.SetBoostResourceProtection) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetBoostResourceProtection);
        }
        if (resultCase_ == ResultOneofCase.DesktopTelemetry) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(DesktopTelemetry);
        }
        if (resultCase_ == ResultOneofCase.UpdateProductAccess) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(UpdateProductAccess);
        }
        if (resultCase_ == ResultOneofCase.GetProductAccess) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(GetProductAccess);
        }
        if (resultCase_ == ResultOneofCase.ApplyBasicBoost) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(ApplyBasicBoost);
        }
        if (resultCase_ == ResultOneofCase.RevertProBoost) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(RevertProBoost);
        }
        if (resultCase_ == ResultOneofCase.PrepareOnlineIdentity) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(PrepareOnlineIdentity);
        }
        if (resultCase_ == ResultOneofCase.DeviceProof) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(DeviceProof);
        }
        if (resultCase_ == ResultOneofCase.AttachOnlineSession) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(AttachOnlineSession);
        }
        if (resultCase_ == ResultOneofCase.DetachOnlineSession) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(DetachOnlineSession);
        }
        if (resultCase_ == ResultOneofCase.GetOnlineLicenseStatus) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(GetOnlineLicenseStatus);
        }
        if (resultCase_ == ResultOneofCase.RequestOnlineContext) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(RequestOnlineContext);
        }
        if (resultCase_ == ResultOneofCase.ApplyUltraBoost) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(ApplyUltraBoost);
        }
        if (resultCase_ == ResultOneofCase.RevertUltraBoost) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(RevertUltraBoost);
        }
        if (resultCase_ == ResultOneofCase.GetUltraBoostState) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(GetUltraBoostState);
        }
        if (resultCase_ == ResultOneofCase.GetAppUpdateStatus) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(GetAppUpdateStatus);
        }
        if (resultCase_ == ResultOneofCase.CheckForAppUpdate) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(CheckForAppUpdate);
        }
        if (resultCase_ == ResultOneofCase.InstallAppUpdate) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(InstallAppUpdate);
        }
        if (resultCase_ == ResultOneofCase.SetFeedbackConsent) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SetFeedbackConsent);
        }
        if (resultCase_ == ResultOneofCase.GetFeedbackDiagnostics) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(GetFeedbackDiagnostics);
        }
        // Fields 81 to 83 are summed before 77 to 80 here, unlike the write order; addition does
        // not depend on order, so the total is unchanged.
        if (resultCase_ == ResultOneofCase.RetryNetAccelRelay) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(RetryNetAccelRelay);
        }
        if (resultCase_ == ResultOneofCase.GetRelayCatalog) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(GetRelayCatalog);
        }
        if (resultCase_ == ResultOneofCase.SelectRelayCandidate) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(SelectRelayCandidate);
        }
        if (resultCase_ == ResultOneofCase.ConfigureGameTelemetry) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(ConfigureGameTelemetry);
        }
        if (resultCase_ == ResultOneofCase.ObserveGameTelemetry) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(ObserveGameTelemetry);
        }
        if (resultCase_ == ResultOneofCase.ReadGameTelemetry) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(ReadGameTelemetry);
        }
        if (resultCase_ == ResultOneofCase.CompleteGameTelemetry) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(CompleteGameTelemetry);
        }
        // Field 84 costs 2 tag bytes like every branch from 16 up; only fields 1 to 15 cost 1.
        if (resultCase_ == ResultOneofCase.NetAccelCatalog) {
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(NetAccelCatalog);
        }
        // Adds the raw size of any captured unknown fields, matching the bytes written at the end
        // of InternalWriteTo.
        if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    /// <summary>
    /// Merges another envelope into this one: a non-empty id replaces this one's, the other's
    /// active branch is merged or swapped in, and unknown fields are combined. This envelope is
    /// changed; the other is left as is.
    /// </summary>
    public void MergeFrom(ResponseEnvelope other) {
        // A null source is a no-op instead of an error.
        if (other == null) {
            return;
        }
        // Only a non-empty id overwrites, so merging an envelope with no id keeps this one's.
        if (other.RequestId.Length != 0) {
            RequestId = other.RequestId;
        }
        // Dispatches on the source's case. If this envelope is in the same case, the existing
        // branch is merged field by field. If it is in a different case, that branch's getter here
        // returns null, a fresh instance is assigned, and the assignment switches resultCase_ and
        // drops the old branch. A source in None leaves this envelope's result untouched.
        switch (other.ResultCase) {
            case ResultOneofCase.Error:
                // Null both when no result is set and when another branch is active. Assigning the
                // fresh instance is what moves this envelope into case Error.
                if (Error == null) {
                    Error = new ErrorResult();
                }
                // other.Error is non-null under other's Error case, so the argument is never null
                // here.
                Error.MergeFrom(other.Error);
                break;
            // Example: this holds Error and other holds ListProcesses. The ListProcesses getter
            // returns null, a new ListProcessesResult replaces Error, and other's contents are
            // merged into it.
            case ResultOneofCase.ListProcesses:
                if (ListProcesses == null) {
                    ListProcesses = new ListProcessesResult();
                }
                ListProcesses.MergeFrom(other.ListProcesses);
                break;
            case ResultOneofCase.SetPriority:
                if (SetPriority == null) {
                    SetPriority = new SetPriorityResult();
                }
                SetPriority.MergeFrom(other.SetPriority);
                break;
            case ResultOneofCase.GetCpuTopology:
                if (GetCpuTopology == null) {
                    GetCpuTopology = new CpuTopologyResult();
                }
                GetCpuTopology.MergeFrom(other.GetCpuTopology);
                break;
            case ResultOneofCase.SetCpuSets:
                if (SetCpuSets == null) {
                    SetCpuSets = new SetCpuSetsResult();
                }
                SetCpuSets.MergeFrom(other.SetCpuSets);
                break;
            case ResultOneofCase.GetProcessState:
                if (GetProcessState == null) {
                    GetProcessState = new ProcessStateResult();
                }
                GetProcessState.MergeFrom(other.GetProcessState);
                break;
            case ResultOneofCase.ListRules:
                if (ListRules == null) {
                    ListRules = new RuleListResult();
                }
                ListRules.MergeFrom(other.ListRules);
                break;
            case ResultOneofCase.UpsertRule:
                if (UpsertRule == null) {
                    UpsertRule = new RuleResult();
                }
                UpsertRule.MergeFrom(other.UpsertRule);
                break;
            case ResultOneofCase.DeleteRule:
                if (DeleteRule == null) {
                    DeleteRule = new DeleteRuleResult();
                }
                DeleteRule.MergeFrom(other.DeleteRule);
                break;
            case ResultOneofCase.ApplyRules:
                if (ApplyRules == null) {
                    ApplyRules = new ApplyRulesResult();
                }
                ApplyRules.MergeFrom(other.ApplyRules);
                break;
            case ResultOneofCase.SetAffinity:
                if (SetAffinity == null) {
                    SetAffinity = new SetAffinityResult();
                }
                SetAffinity.MergeFrom(other.SetAffinity);
                break;
            case ResultOneofCase.SetIoPriority:
                if (SetIoPriority == null) {
                    SetIoPriority = new SetIoPriorityResult();
                }
                SetIoPriority.MergeFrom(other.SetIoPriority);
                break;
            case ResultOneofCase.SetMemoryPriority:
                if (SetMemoryPriority == null) {
                    SetMemoryPriority = new SetMemoryPriorityResult();
                }
                SetMemoryPriority.MergeFrom(other.SetMemoryPriority);
                break;
            case ResultOneofCase.SetEfficiencyMode:
                if (SetEfficiencyMode == null) {
                    SetEfficiencyMode = new SetEfficiencyModeResult();
                }
                SetEfficiencyMode.MergeFrom(other.SetEfficiencyMode);
                break;
            case ResultOneofCase.SetGpuPriority:
                if (SetGpuPriority == null) {
                    SetGpuPriority = new SetGpuPriorityResult();
                }
                SetGpuPriority.MergeFrom(other.SetGpuPriority);
                break;
            case ResultOneofCase.TrimMemory:
                if (TrimMemory == null) {
                    TrimMemory = new TrimMemoryResult();
                }
                TrimMemory.MergeFrom(other.TrimMemory);
                break;
            case ResultOneofCase.TerminateProcess:
                if (TerminateProcess == null) {
                    TerminateProcess = new TerminateProcessResult();
                }
                TerminateProcess.MergeFrom(other.TerminateProcess);
                break;
            case ResultOneofCase.BoostProcess:
                if (BoostProcess == null) {
                    BoostProcess = new BoostProcessResult();
                }
                BoostProcess.MergeFrom(other.BoostProcess);
                break;
            case ResultOneofCase.SetPreventSleep:
                if (SetPreventSleep == null) {
                    SetPreventSleep = new SetPreventSleepResult();
                }
                SetPreventSleep.MergeFrom(other.SetPreventSleep);
                break;
            case ResultOneofCase.SetPerformanceMode:
                if (SetPerformanceMode == null) {
                    SetPerformanceMode = new SetPerformanceModeResult();
                }
                SetPerformanceMode.MergeFrom(other.SetPerformanceMode);
                break;
            case ResultOneofCase.SetPowerProfile:
                if (SetPowerProfile == null) {
                    SetPowerProfile = new SetPowerProfileResult();
                }
                SetPowerProfile.MergeFrom(other.SetPowerProfile);
                break;
            case ResultOneofCase.ListPowerProfiles:
                if (ListPowerProfiles == null) {
                    ListPowerProfiles = new PowerSchemeListResult();
                }
                ListPowerProfiles.MergeFrom(other.ListPowerProfiles);
                break;
            case ResultOneofCase.GetWatcherState:
                if (GetWatcherState == null) {
                    GetWatcherState = new WatcherStateResult();
                }
                GetWatcherState.MergeFrom(other.GetWatcherState);
                break;
            case ResultOneofCase.ScanTweaks:
                if (ScanTweaks == null) {
                    ScanTweaks = new ScanTweaksResult();
                }
                ScanTweaks.MergeFrom(other.ScanTweaks);
                break;
            case ResultOneofCase.ApplyTweaks:
                if (ApplyTweaks == null) {
                    ApplyTweaks = new ApplyTweaksResult();
                }
                ApplyTweaks.MergeFrom(other.ApplyTweaks);
                break;
            case ResultOneofCase.RevertTweaks:
                if (RevertTweaks == null) {
                    RevertTweaks = new RevertTweaksResult();
                }
                RevertTweaks.MergeFrom(other.RevertTweaks);
                break;
            // Several NetAccelStateResult branches follow. Because dispatch is by case, a
            // GetNetAccelState value never merges into an ImportNetAccelConfig value even though
            // the types match.
            case ResultOneofCase.GetNetAccelState:
                if (GetNetAccelState == null) {
                    GetNetAccelState = new NetAccelStateResult();
                }
                GetNetAccelState.MergeFrom(other.GetNetAccelState);
                break;
            case ResultOneofCase.ImportNetAccelConfig:
                if (ImportNetAccelConfig == null) {
                    ImportNetAccelConfig = new NetAccelStateResult();
                }
                ImportNetAccelConfig.MergeFrom(other.ImportNetAccelConfig);
                break;
            case ResultOneofCase.SetNetAccelEnabled:
                if (SetNetAccelEnabled == null) {
                    SetNetAccelEnabled = new NetAccelStateResult();
                }
                SetNetAccelEnabled.MergeFrom(other.SetNetAccelEnabled);
                break;
            case ResultOneofCase.SetNetAccelOptions:
                if (SetNetAccelOptions == null) {
                    SetNetAccelOptions = new NetAccelStateResult();
                }
                SetNetAccelOptions.MergeFrom(other.SetNetAccelOptions);
                break;
            case ResultOneofCase.GetMonitorState:
                if (GetMonitorState == null) {
                    GetMonitorState = new MonitorStateResult();
                }
                GetMonitorState.MergeFrom(other.GetMonitorState);
                break;
            case ResultOneofCase.SetMonitorEnabled:
                if (SetMonitorEnabled == null) {
                    SetMonitorEnabled = new MonitorStateResult();
                }
                SetMonitorEnabled.MergeFrom(other.SetMonitorEnabled);
                break;
            case ResultOneofCase.ReadMonitorSamples:
                if (ReadMonitorSamples == null) {
                    ReadMonitorSamples = new MonitorSampleListResult();
                }
                ReadMonitorSamples.MergeFrom(other.ReadMonitorSamples);
                break;
            case ResultOneofCase.ApplyBoostPlan:
                if (ApplyBoostPlan == null) {
                    ApplyBoostPlan = new ApplyBoostPlanResult();
                }
                ApplyBoostPlan.MergeFrom(other.ApplyBoostPlan);
                break;
            case ResultOneofCase.RevertBoostPlan:
                if (RevertBoostPlan == null) {
                    RevertBoostPlan = new RevertBoostPlanResult();
                }
                RevertBoostPlan.MergeFrom(other.RevertBoostPlan);
                break;
            case ResultOneofCase.DescribeEntitlement:
                if (DescribeEntitlement == null) {
                    DescribeEntitlement = new EntitlementDescription();
                }
                DescribeEntitlement.MergeFrom(other.DescribeEntitlement);
                break;
            case ResultOneofCase.SetMonitorGame:
                if (SetMonitorGame == null) {
                    SetMonitorGame = new MonitorStateResult();
                }
                SetMonitorGame.MergeFrom(other.SetMonitorGame);
                break;
            case ResultOneofCase.ClientShutdown:
                if (ClientShutdown == null) {
                    ClientShutdown = new ClientShutdownResult();
                }
                ClientShutdown.MergeFrom(other.ClientShutdown);
                break;
            case ResultOneofCase.SetGpuOverclock:
                if (SetGpuOverclock == null) {
                    SetGpuOverclock = new GpuOverclockState();
                }
                SetGpuOverclock.MergeFrom(other.SetGpuOverclock);
                break;
            case ResultOneofCase.RemoveNetAccelRelay:
                if (RemoveNetAccelRelay == null) {
                    RemoveNetAccelRelay = new NetAccelStateResult();
                }
                RemoveNetAccelRelay.MergeFrom(other.RemoveNetAccelRelay);
                break;
            case ResultOneofCase.SetNetAccelPinnedRelay:
                if (SetNetAccelPinnedRelay == null) {
                    SetNetAccelPinnedRelay = new NetAccelStateResult();
                }
                SetNetAccelPinnedRelay.MergeFrom(other.SetNetAccelPinnedRelay);
                break;
            case ResultOneofCase.SetNetAccelPinnedFlow:
                if (SetNetAccelPinnedFlow == null) {
                    SetNetAccelPinnedFlow = new NetAccelStateResult();
                }
                SetNetAccelPinnedFlow.MergeFrom(other.SetNetAccelPinnedFlow);
                break;
            case ResultOneofCase.SwitchNetAccelFlow:
                if (SwitchNetAccelFlow == null) {
                    SwitchNetAccelFlow = new NetAccelStateResult();
                }
                SwitchNetAccelFlow.MergeFrom(other.SwitchNetAccelFlow);
                break;
            case ResultOneofCase.SetNetAccelRegionRelay:
                if (SetNetAccelRegionRelay == null) {
                    SetNetAccelRegionRelay = new NetAccelStateResult();
                }
                SetNetAccelRegionRelay.MergeFrom(other.SetNetAccelRegionRelay);
                break;
            case ResultOneofCase.GpuCalibration:
                if (GpuCalibration == null) {
                    GpuCalibration = new GpuCalibrationState();
                }
                GpuCalibration.MergeFrom(other.GpuCalibration);
                break;
            case ResultOneofCase.OptimizeMemory:
                if (OptimizeMemory == null) {
                    OptimizeMemory = new MemoryOptimizationResult();
                }
                OptimizeMemory.MergeFrom(other.OptimizeMemory);
                break;
            case ResultOneofCase.MemoryOptimizationStatus:
                if (MemoryOptimizationStatus == null) {
                    MemoryOptimizationStatus = new MemoryOptimizationResult();
                }
                MemoryOptimizationStatus.MergeFrom(other.MemoryOptimizationStatus);
                break;
            case ResultOneofCase.StopMemoryOptimization:
                if (StopMemoryOptimization == null) {
                    StopMemoryOptimization = new MemoryOptimizationResult();
                }
                StopMemoryOptimization.MergeFrom(other.StopMemoryOptimization);
                break;
            case ResultOneofCase.SetBoostResourceProtection:
                if (SetBoostResourceProtection == null) {
                    SetBoostResourceProtection = new BoostResourceProtectionState();
                }
                SetBoostResourceProtection.MergeFrom(other.SetBoostResourceProtection);
                break;
            case ResultOneofCase.DesktopTelemetry:
                if (DesktopTelemetry == null) {
                    DesktopTelemetry = new DesktopTelemetryResult();
                }
                DesktopTelemetry.MergeFrom(other.DesktopTelemetry);
                break;
            case ResultOneofCase.UpdateProductAccess:
                if (UpdateProductAccess == null) {
                    UpdateProductAccess = new ProductAccessResult();
                }
                UpdateProductAccess.MergeFrom(other.UpdateProductAccess);
                break;
            case ResultOneofCase.GetProductAccess:
                if (GetProductAccess == null) {
                    GetProductAccess = new ProductAccessResult();
                }
                GetProductAccess.MergeFrom(other.GetProductAccess);
                break;
            case ResultOneofCase.ApplyBasicBoost:
                if (ApplyBasicBoost == null) {
                    ApplyBasicBoost = new ApplyBoostPlanResult();
                }
                ApplyBasicBoost.MergeFrom(other.ApplyBasicBoost);
                break;
            case ResultOneofCase.RevertProBoost:
                if (RevertProBoost == null) {
                    RevertProBoost = new RevertBoostPlanResult();
                }
                RevertProBoost.MergeFrom(other.RevertProBoost);
                break;
            case ResultOneofCase.PrepareOnlineIdentity:
                if (PrepareOnlineIdentity == null) {
                    PrepareOnlineIdentity = new OnlineIdentityResult();
                }
                PrepareOnlineIdentity.MergeFrom(other.PrepareOnlineIdentity);
                break;
            case ResultOneofCase.DeviceProof:
                if (DeviceProof == null) {
                    DeviceProof = new DeviceProofResult();
                }
                DeviceProof.MergeFrom(other.DeviceProof);
                break;
            case ResultOneofCase.AttachOnlineSession:
                if (AttachOnlineSession == null) {
                    AttachOnlineSession = new OnlineLicenseStatusResult();
                }
                AttachOnlineSession.MergeFrom(other.AttachOnlineSession);
                break;
            case ResultOneofCase.DetachOnlineSession:
                if (DetachOnlineSession == null) {
                    DetachOnlineSession = new OnlineLicenseStatusResult();
                }
                DetachOnlineSession.MergeFrom(other.DetachOnlineSession);
                break;
            case ResultOneofCase.GetOnlineLicenseStatus:
                if (GetOnlineLicenseStatus == null) {
                    GetOnlineLicenseStatus = new OnlineLicenseStatusResult();
                }
                GetOnlineLicenseStatus.MergeFrom(other.GetOnlineLicenseStatus);
                break;
            case ResultOneofCase.RequestOnlineContext:
                if (RequestOnlineContext == null) {
                    RequestOnlineContext = new OnlineLicenseStatusResult();
                }
                RequestOnlineContext.MergeFrom(other.RequestOnlineContext);
                break;
            case ResultOneofCase.ApplyUltraBoost:
                if (ApplyUltraBoost == null) {
                    ApplyUltraBoost = new UltraBoostState();
                }
                ApplyUltraBoost.MergeFrom(other.ApplyUltraBoost);
                break;
            case ResultOneofCase.RevertUltraBoost:
                if (RevertUltraBoost == null) {
                    RevertUltraBoost = new UltraBoostState();
                }
                RevertUltraBoost.MergeFrom(other.RevertUltraBoost);
                break;
            case ResultOneofCase.GetUltraBoostState:
                if (GetUltraBoostState == null) {
                    GetUltraBoostState = new UltraBoostState();
                }
                GetUltraBoostState.MergeFrom(other.GetUltraBoostState);
                break;
            case ResultOneofCase.GetAppUpdateStatus:
                if (GetAppUpdateStatus == null) {
                    GetAppUpdateStatus = new AppUpdateStatus();
                }
                GetAppUpdateStatus.MergeFrom(other.GetAppUpdateStatus);
                break;
            case ResultOneofCase.CheckForAppUpdate:
                if (CheckForAppUpdate == null) {
                    CheckForAppUpdate = new AppUpdateStatus();
                }
                CheckForAppUpdate.MergeFrom(other.CheckForAppUpdate);
                break;
            case ResultOneofCase.InstallAppUpdate:
                if (InstallAppUpdate == null) {
                    InstallAppUpdate = new AppUpdateStatus();
                }
                InstallAppUpdate.MergeFrom(other.InstallAppUpdate);
                break;
            case ResultOneofCase.SetFeedbackConsent:
                if (SetFeedbackConsent == null) {
                    SetFeedbackConsent = new FeedbackConsentResult();
                }
                SetFeedbackConsent.MergeFrom(other.SetFeedbackConsent);
                break;
            case ResultOneofCase.GetFeedbackDiagnostics:
                if (GetFeedbackDiagnostics == null) {
                    GetFeedbackDiagnostics = new FeedbackDiagnosticsResult();
                }
                GetFeedbackDiagnostics.MergeFrom(other.GetFeedbackDiagnostics);
                break;
            case ResultOneofCase.RetryNetAccelRelay:
                if (RetryNetAccelRelay == null) {
                    RetryNetAccelRelay = new NetAccelStateResult();
                }
                RetryNetAccelRelay.MergeFrom(other.RetryNetAccelRelay);
                break;
            case ResultOneofCase.GetRelayCatalog:
                if (GetRelayCatalog == null) {
                    GetRelayCatalog = new RelayCatalogResult();
                }
                GetRelayCatalog.MergeFrom(other.GetRelayCatalog);
                break;
            case ResultOneofCase.SelectRelayCandidate:
                if (SelectRelayCandidate == null) {
                    SelectRelayCandidate = new RelayCatalogResult();
                }
                SelectRelayCandidate.MergeFrom(other.SelectRelayCandidate);
                break;
            case ResultOneofCase.ConfigureGameTelemetry:
                if (ConfigureGameTelemetry == null) {
                    ConfigureGameTelemetry = new GameTelemetryState();
                }
                ConfigureGameTelemetry.MergeFrom(other.ConfigureGameTelemetry);
                break;
            case ResultOneofCase.ObserveGameTelemetry:
                if (ObserveGameTelemetry == null) {
                    ObserveGameTelemetry = new GameTelemetryState();
                }
                ObserveGameTelemetry.MergeFrom(other.ObserveGameTelemetry);
                break;
            case ResultOneofCase.ReadGameTelemetry:
                if (ReadGameTelemetry == null) {
                    ReadGameTelemetry = new GameTelemetryState();
                }
                ReadGameTelemetry.MergeFrom(other.ReadGameTelemetry);
                break;
            case ResultOneofCase.CompleteGameTelemetry:
                if (CompleteGameTelemetry == null) {
                    CompleteGameTelemetry = new GameTelemetryState();
                }
                CompleteGameTelemetry.MergeFrom(other.CompleteGameTelemetry);
                break;
            // Field 84 is the last arm. A source case without an arm here, None included, changes
            // nothing in the slot.
            case ResultOneofCase.NetAccelCatalog:
                if (NetAccelCatalog == null) {
                    NetAccelCatalog = new NetAccelCatalogResult();
                }
                NetAccelCatalog.MergeFrom(other.NetAccelCatalog);
                break;
        }

        // Combines the other envelope's unknown fields into this one's, creating a set when this
        // envelope had none.
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Routes through the buffer-based reader into InternalMergeFrom; fields already set here are
    /// merged or overridden as described there rather than cleared first.
    /// </summary>
    public void MergeFrom(pb::CodedInputStream input) {
        input.ReadRawMessage(this);
    }

    /// <summary>
    /// Reads tags until ReadTag returns 0 at the end of input, or until an end-group tag. Each
    /// known tag updates a property through its setter, so the state after the loop depends on the
    /// order of fields on the wire. For repeated request_id, the last value wins; for result
    /// branches, see below.
    /// </summary>
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
        uint tag;
        while ((tag = input.ReadTag()) != 0) {
            // The low three bits of a tag are the wire type, and 4 means end-group. Returning lets
            // this message be read as a group body inside an enclosing message without consuming
            // that message's later fields.
            if ((tag & 7) == 4) {
                // An end-group tag ends this message.
                return;
            }
            // Tags are matched as whole values, field number * 8 + wire type. A known field number
            // arriving with another wire type therefore falls to default and is kept as unknown;
            // e.g. field 1 as a varint has tag 8, not 10.
            switch (tag) {
                default:
                    // Unrecognized tags are captured with their values into the unknown-field set,
                    // created on first use, so InternalWriteTo can emit them again.
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 10: {
                    // A second occurrence of field 1 replaces the first; ReadBytes never returns
                    // null, so the setter's null check does not throw here.
                    RequestId = input.ReadBytes();
                    break;
                }
                case 18: {
                    // Every branch follows this pattern. A fresh sub-message is built and
                    // pre-filled from the current branch only when that branch is the same case,
                    // then filled from the wire and assigned, which sets the case. So two
                    // occurrences of field 2 merge into one ErrorResult, while a field 10 after a
                    // field 2 replaces Error with ListProcesses.
                    ErrorResult subBuilder = new ErrorResult();
                    if (resultCase_ == ResultOneofCase.Error) {
                        subBuilder.MergeFrom(Error);
                    }
                    // ReadMessage reads a length prefix and decodes exactly that many bytes into
                    // subBuilder, leaving the stream positioned at the next tag.
                    input.ReadMessage(subBuilder);
                    // Assignment comes after the read, so if ReadMessage throws on bad input,
                    // result_ and resultCase_ keep their prior values.
                    Error = subBuilder;
                    break;
                }
                // Tag 82 is field 10 with wire type 2; reading it moves the envelope into case
                // ListProcesses, whatever the earlier case was.
                case 82: {
                    ListProcessesResult subBuilder = new ListProcessesResult();
                    if (resultCase_ == ResultOneofCase.ListProcesses) {
                        subBuilder.MergeFrom(ListProcesses);
                    }
                    input.ReadMessage(subBuilder);
                    ListProcesses = subBuilder;
                    break;
                }
                case 90: {
                    SetPriorityResult subBuilder = new SetPriorityResult();
                    if (resultCase_ == ResultOneofCase.SetPriority) {
                        subBuilder.MergeFrom(SetPriority);
                    }
                    input.ReadMessage(subBuilder);
                    SetPriority = subBuilder;
                    break;
                }
                case 98: {
                    CpuTopologyResult subBuilder = new CpuTopologyResult();
                    if (resultCase_ == ResultOneofCase.GetCpuTopology) {
                        subBuilder.MergeFrom(GetCpuTopology);
                    }
                    input.ReadMessage(subBuilder);
                    GetCpuTopology = subBuilder;
                    break;
                }
                case 106: {
                    SetCpuSetsResult subBuilder = new SetCpuSetsResult();
                    if (resultCase_ == ResultOneofCase.SetCpuSets) {
                        subBuilder.MergeFrom(SetCpuSets);
                    }
                    input.ReadMessage(subBuilder);
                    SetCpuSets = subBuilder;
                    break;
                }
                case 114: {
                    ProcessStateResult subBuilder = new ProcessStateResult();
                    if (resultCase_ == ResultOneofCase.GetProcessState) {
                        subBuilder.MergeFrom(GetProcessState);
                    }
                    input.ReadMessage(subBuilder);
                    GetProcessState = subBuilder;
                    break;
                }
                // Tag 122 for field 15 is the last one-byte tag; the cases that follow come from
                // two-byte varints that ReadTag has already decoded into a single number.
                case 122: {
                    RuleListResult subBuilder = new RuleListResult();
                    if (resultCase_ == ResultOneofCase.ListRules) {
                        subBuilder.MergeFrom(ListRules);
                    }
                    input.ReadMessage(subBuilder);
                    ListRules = subBuilder;
                    break;
                }
                // Written on the wire as (130, 1), but ReadTag returns the decoded value 130 =
                // 16*8 + 2, so the case compares against the full number.
                case 130: {
                    RuleResult subBuilder = new RuleResult();
                    if (resultCase_ == ResultOneofCase.UpsertRule) {
                        subBuilder.MergeFrom(UpsertRule);
                    }
                    input.ReadMessage(subBuilder);
                    UpsertRule = subBuilder;
                    break;
                }
                case 138: {
                    DeleteRuleResult subBuilder = new DeleteRuleResult();
                    if (resultCase_ == ResultOneofCase.DeleteRule) {
                        subBuilder.MergeFrom(DeleteRule);
                    }
                    input.ReadMessage(subBuilder);
                    DeleteRule = subBuilder;
                    break;
                }
                case 146: {
                    ApplyRulesResult subBuilder = new ApplyRulesResult();
                    if (resultCase_ == ResultOneofCase.ApplyRules) {
                        subBuilder.MergeFrom(ApplyRules);
                    }
                    input.ReadMessage(subBuilder);
                    ApplyRules = subBuilder;
                    break;
                }
                case 154: {
                    SetAffinityResult subBuilder = new SetAffinityResult();
                    if (resultCase_ == ResultOneofCase.SetAffinity) {
                        subBuilder.MergeFrom(SetAffinity);
                    }
                    input.ReadMessage(subBuilder);
                    SetAffinity = subBuilder;
                    break;
                }
                case 162: {
                    SetIoPriorityResult subBuilder = new SetIoPriorityResult();
                    if (resultCase_ == ResultOneofCase.SetIoPriority) {
                        subBuilder.MergeFrom(SetIoPriority);
                    }
                    input.ReadMessage(subBuilder);
                    SetIoPriority = subBuilder;
                    break;
                }
                case 170: {
                    SetMemoryPriorityResult subBuilder = new SetMemoryPriorityResult();
                    if (resultCase_ == ResultOneofCase.SetMemoryPriority) {
                        subBuilder.MergeFrom(SetMemoryPriority);
                    }
                    input.ReadMessage(subBuilder);
                    SetMemoryPriority = subBuilder;
                    break;
                }
                case 178: {
                    SetEfficiencyModeResult subBuilder = new SetEfficiencyModeResult();
                    if (resultCase_ == ResultOneofCase.SetEfficiencyMode) {
                        subBuilder.MergeFrom(SetEfficiencyMode);
                    }
                    input.ReadMessage(subBuilder);
                    SetEfficiencyMode = subBuilder;
                    break;
                }
                case 186: {
                    SetGpuPriorityResult subBuilder = new SetGpuPriorityResult();
                    if (resultCase_ == ResultOneofCase.SetGpuPriority) {
                        subBuilder.MergeFrom(SetGpuPriority);
                    }
                    input.ReadMessage(subBuilder);
                    SetGpuPriority = subBuilder;
                    break;
                }
                case 194: {
                    TrimMemoryResult subBuilder = new TrimMemoryResult();
                    if (resultCase_ == ResultOneofCase.TrimMemory) {
                        subBuilder.MergeFrom(TrimMemory);
                    }
                    input.ReadMessage(subBuilder);
                    TrimMemory = subBuilder;
                    break;
                }
                case 202: {
                    TerminateProcessResult subBuilder = new TerminateProcessResult();
                    if (resultCase_ == ResultOneofCase.TerminateProcess) {
                        subBuilder.MergeFrom(TerminateProcess);
                    }
                    input.ReadMessage(subBuilder);
                    TerminateProcess = subBuilder;
                    break;
                }
                case 210: {
                    BoostProcessResult subBuilder = new BoostProcessResult();
                    if (resultCase_ == ResultOneofCase.BoostProcess) {
                        subBuilder.MergeFrom(BoostProcess);
                    }
                    input.ReadMessage(subBuilder);
                    BoostProcess = subBuilder;
                    break;
                }
                case 218: {
                    SetPreventSleepResult subBuilder = new SetPreventSleepResult();
                    if (resultCase_ == ResultOneofCase.SetPreventSleep) {
                        subBuilder.MergeFrom(SetPreventSleep);
                    }
                    input.ReadMessage(subBuilder);
                    SetPreventSleep = subBuilder;
                    break;
                }
                case 226: {
                    SetPerformanceModeResult subBuilder = new SetPerformanceModeResult();
                    if (resultCase_ == ResultOneofCase.SetPerformanceMode) {
                        subBuilder.MergeFrom(SetPerformanceMode);
                    }
                    input.ReadMessage(subBuilder);
                    SetPerformanceMode = subBuilder;
                    break;
                }
                case 234: {
                    SetPowerProfileResult subBuilder = new SetPowerProfileResult();
                    if (resultCase_ == ResultOneofCase.SetPowerProfile) {
                        subBuilder.MergeFrom(SetPowerProfile);
                    }
                    input.ReadMessage(subBuilder);
                    SetPowerProfile = subBuilder;
                    break;
                }
                case 242: {
                    PowerSchemeListResult subBuilder = new PowerSchemeListResult();
                    if (resultCase_ == ResultOneofCase.ListPowerProfiles) {
                        subBuilder.MergeFrom(ListPowerProfiles);
                    }
                    input.ReadMessage(subBuilder);
                    ListPowerProfiles = subBuilder;
                    break;
                }
                // Tag 250 = 31*8 + 2, the last tag whose encoded second byte is 1.
                case 250: {
                    WatcherStateResult subBuilder = new WatcherStateResult();
                    if (resultCase_ == ResultOneofCase.GetWatcherState) {
                        subBuilder.MergeFrom(GetWatcherState);
                    }
                    input.ReadMessage(subBuilder);
                    GetWatcherState = subBuilder;
                    break;
                }
                // Tag 258 = 32*8 + 2, arriving on the wire as (130, 2).
                case 258: {
                    ScanTweaksResult subBuilder = new ScanTweaksResult();
                    if (resultCase_ == ResultOneofCase.ScanTweaks) {
                        subBuilder.MergeFrom(ScanTweaks);
                    }
                    input.ReadMessage(subBuilder);
                    ScanTweaks = subBuilder;
                    break;
                }
                case 266: {
                    ApplyTweaksResult subBuilder = new ApplyTweaksResult();
                    if (resultCase_ == ResultOneofCase.ApplyTweaks) {
                        subBuilder.MergeFrom(ApplyTweaks);
                    }
                    input.ReadMessage(subBuilder);
                    ApplyTweaks = subBuilder;
                    break;
                }
                case 274: {
                    RevertTweaksResult subBuilder = new RevertTweaksResult();
                    if (resultCase_ == ResultOneofCase.RevertTweaks) {
                        subBuilder.MergeFrom(RevertTweaks);
                    }
                    input.ReadMessage(subBuilder);
                    RevertTweaks = subBuilder;
                    break;
                }
                // Tag 282 = 35*8 + 2. The subBuilder type matches the next several cases, but only
                // the tag decides which property, and so which case, receives the value.
                case 282: {
                    NetAccelStateResult subBuilder = new NetAccelStateResult();
                    if (resultCase_ == ResultOneofCase.GetNetAccelState) {
                        subBuilder.MergeFrom(GetNetAccelState);
                    }
                    input.ReadMessage(subBuilder);
                    GetNetAccelState = subBuilder;
                    break;
                }
                case 290: {
                    NetAccelStateResult subBuilder = new NetAccelStateResult();
                    if (resultCase_ == ResultOneofCase.ImportNetAccelConfig) {
                        subBuilder.MergeFrom(ImportNetAccelConfig);
                    }
                    input.ReadMessage(subBuilder);
                    ImportNetAccelConfig = subBuilder;
                    break;
                }
                case 298: {
                    NetAccelStateResult subBuilder = new NetAccelStateResult();
                    if (resultCase_ == ResultOneofCase.SetNetAccelEnabled) {
                        subBuilder.MergeFrom(SetNetAccelEnabled);
                    }
                    input.ReadMessage(subBuilder);
                    SetNetAccelEnabled = subBuilder;
                    break;
                }
                case 306: {
                    NetAccelStateResult subBuilder = new NetAccelStateResult();
                    if (resultCase_ == ResultOneofCase.SetNetAccelOptions) {
                        subBuilder.MergeFrom(SetNetAccelOptions);
                    }
                    input.ReadMessage(subBuilder);
                    SetNetAccelOptions = subBuilder;
                    break;
                }
                case 314: {
                    MonitorStateResult subBuilder = new MonitorStateResult();
                    if (resultCase_ == ResultOneofCase.GetMonitorState) {
                        subBuilder.MergeFrom(GetMonitorState);
                    }
                    input.ReadMessage(subBuilder);
                    GetMonitorState = subBuilder;
                    break;
                }
                case 322: {
                    MonitorStateResult subBuilder = new MonitorStateResult();
                    if (resultCase_ == ResultOneofCase.SetMonitorEnabled) {
                        subBuilder.MergeFrom(SetMonitorEnabled);
                    }
                    input.ReadMessage(subBuilder);
                    SetMonitorEnabled = subBuilder;
                    break;
                }
                case 330: {
                    MonitorSampleListResult subBuilder = new MonitorSampleListResult();
                    if (resultCase_ == ResultOneofCase.ReadMonitorSamples) {
                        subBuilder.MergeFrom(ReadMonitorSamples);
                    }
                    input.ReadMessage(subBuilder);
                    ReadMonitorSamples = subBuilder;
                    break;
                }
                case 338: {
                    ApplyBoostPlanResult subBuilder = new ApplyBoostPlanResult();
                    if (resultCase_ == ResultOneofCase.ApplyBoostPlan) {
                        subBuilder.MergeFrom(ApplyBoostPlan);
                    }
                    input.ReadMessage(subBuilder);
                    ApplyBoostPlan = subBuilder;
                    break;
                }
                case 346: {
                    RevertBoostPlanResult subBuilder = new RevertBoostPlanResult();
                    if (resultCase_ == ResultOneofCase.RevertBoostPlan) {
                        subBuilder.MergeFrom(RevertBoostPlan);
                    }
                    input.ReadMessage(subBuilder);
                    RevertBoostPlan = subBuilder;
                    break;
                }
                case 354: {
                    EntitlementDescription subBuilder = new EntitlementDescription();
                    if (resultCase_ == ResultOneofCase.DescribeEntitlement) {
                        subBuilder.MergeFrom(DescribeEntitlement);
                    }
                    input.ReadMessage(subBuilder);
                    DescribeEntitlement = subBuilder;
                    break;
                }
                case 362: {
                    MonitorStateResult subBuilder = new MonitorStateResult();
                    if (resultCase_ == ResultOneofCase.SetMonitorGame) {
                        subBuilder.MergeFrom(SetMonitorGame);
                    }
                    input.ReadMessage(subBuilder);
                    SetMonitorGame = subBuilder;
                    break;
                }
                case 370: {
                    ClientShutdownResult subBuilder = new ClientShutdownResult();
                    if (resultCase_ == ResultOneofCase.ClientShutdown) {
                        subBuilder.MergeFrom(ClientShutdown);
                    }
                    input.ReadMessage(subBuilder);
                    ClientShutdown = subBuilder;
                    break;
                }
                case 378: {
                    GpuOverclockState subBuilder = new GpuOverclockState();
                    if (resultCase_ == ResultOneofCase.SetGpuOverclock) {
                        subBuilder.MergeFrom(SetGpuOverclock);
                    }
                    input.ReadMessage(subBuilder);
                    SetGpuOverclock = subBuilder;
                    break;
                }
                // Tag 386 = 48*8 + 2, arriving as (130, 3); it starts the second run of
                // NetAccelStateResult branches.
                case 386: {
                    NetAccelStateResult subBuilder = new NetAccelStateResult();
                    if (resultCase_ == ResultOneofCase.RemoveNetAccelRelay) {
                        subBuilder.MergeFrom(RemoveNetAccelRelay);
                    }
                    input.ReadMessage(subBuilder);
                    RemoveNetAccelRelay = subBuilder;
                    break;
                }
                case 394: {
                    NetAccelStateResult subBuilder = new NetAccelStateResult();
                    if (resultCase_ == ResultOneofCase.SetNetAccelPinnedRelay) {
                        subBuilder.MergeFrom(SetNetAccelPinnedRelay);
                    }
                    input.ReadMessage(subBuilder);
                    SetNetAccelPinnedRelay = subBuilder;
                    break;
                }
                case 402: {
                    NetAccelStateResult subBuilder = new NetAccelStateResult();
                    if (resultCase_ == ResultOneofCase.SetNetAccelPinnedFlow) {
                        subBuilder.MergeFrom(SetNetAccelPinnedFlow);
                    }
                    input.ReadMessage(subBuilder);
                    SetNetAccelPinnedFlow = subBuilder;
                    break;
                }
                case 410: {
                    NetAccelStateResult subBuilder = new NetAccelStateResult();
                    if (resultCase_ == ResultOneofCase.SwitchNetAccelFlow) {
                        subBuilder.MergeFrom(SwitchNetAccelFlow);
                    }
                    input.ReadMessage(subBuilder);
                    SwitchNetAccelFlow = subBuilder;
                    break;
                }
                case 418: {
                    NetAccelStateResult subBuilder = new NetAccelStateResult();
                    if (resultCase_ == ResultOneofCase.SetNetAccelRegionRelay) {
                        subBuilder.MergeFrom(SetNetAccelRegionRelay);
                    }
                    input.ReadMessage(subBuilder);
                    SetNetAccelRegionRelay = subBuilder;
                    break;
                }
                case 426: {
                    GpuCalibrationState subBuilder = new GpuCalibrationState();
                    if (resultCase_ == ResultOneofCase.GpuCalibration) {
                        subBuilder.MergeFrom(GpuCalibration);
                    }
                    input.ReadMessage(subBuilder);
                    GpuCalibration = subBuilder;
                    break;
                }
                case 434: {
                    MemoryOptimizationResult subBuilder = new MemoryOptimizationResult();
                    if (resultCase_ == ResultOneofCase.OptimizeMemory) {
                        subBuilder.MergeFrom(OptimizeMemory);
                    }
                    input.ReadMessage(subBuilder);
                    OptimizeMemory = subBuilder;
                    break;
                }
                case 442: {
                    MemoryOptimizationResult subBuilder = new MemoryOptimizationResult();
                    if (resultCase_ == ResultOneofCase.MemoryOptimizationStatus) {
                        subBuilder.MergeFrom(MemoryOptimizationStatus);
                    }
                    input.ReadMessage(subBuilder);
                    MemoryOptimizationStatus = subBuilder;
                    break;
                }
                case 450: {
                    MemoryOptimizationResult subBuilder = new MemoryOptimizationResult();
                    if (resultCase_ == ResultOneofCase.StopMemoryOptimization) {
                        subBuilder.MergeFrom(StopMemoryOptimization);
                    }
                    input.ReadMessage(subBuilder);
                    StopMemoryOptimization = subBuilder;
                    break;
                }
                case 458: {
                    BoostResourceProtectionState subBuilder = new BoostResourceProtectionState();
                    if (resultCase_ == ResultOneofCase.SetBoostResourceProtection) {
                        subBuilder.MergeFrom(SetBoostResourceProtection);
                    }
                    input.ReadMessage(subBuilder);
                    SetBoostResourceProtection = subBuilder;
                    break;
                }
                case 466: {
                    DesktopTelemetryResult subBuilder = new DesktopTelemetryResult();
                    if (resultCase_ == ResultOneofCase.DesktopTelemetry) {
                        subBuilder.MergeFrom(DesktopTelemetry);
                    }
                    input.ReadMessage(subBuilder);
                    DesktopTelemetry = subBuilder;
                    break;
                }
                case 474: {
                    ProductAccessResult subBuilder = new ProductAccessResult();
                    if (resultCase_ == ResultOneofCase.UpdateProductAccess) {
                        subBuilder.MergeFrom(UpdateProductAccess);
                    }
                    input.ReadMessage(subBuilder);
                    UpdateProductAccess = subBuilder;
                    break;
                }
                case 482: {
                    ProductAccessResult subBuilder = new ProductAccessResult();
                    if (resultCase_ == ResultOneofCase.GetProductAccess) {
                        subBuilder.MergeFrom(GetProductAccess);
                    }
                    input.ReadMessage(subBuilder);
                    GetProductAccess = subBuilder;
                    break;
                }
                case 490: {
                    ApplyBoostPlanResult subBuilder = new ApplyBoostPlanResult();
                    if (resultCase_ == ResultOneofCase.ApplyBasicBoost) {
                        subBuilder.MergeFrom(ApplyBasicBoost);
                    }
                    input.ReadMessage(subBuilder);
                    ApplyBasicBoost = subBuilder;
                    break;
                }
                case 498: {
                    RevertBoostPlanResult subBuilder = new RevertBoostPlanResult();
                    if (resultCase_ == ResultOneofCase.RevertProBoost) {
                        subBuilder.MergeFrom(RevertProBoost);
                    }
                    input.ReadMessage(subBuilder);
                    RevertProBoost = subBuilder;
                    break;
                }
                case 506: {
                    OnlineIdentityResult subBuilder = new OnlineIdentityResult();
                    if (resultCase_ == ResultOneofCase.PrepareOnlineIdentity) {
                        subBuilder.MergeFrom(PrepareOnlineIdentity);
                    }
                    input.ReadMessage(subBuilder);
                    PrepareOnlineIdentity = subBuilder;
                    break;
                }
                // Tag 514 = 64*8 + 2, arriving as (130, 4).
                case 514: {
                    DeviceProofResult subBuilder = new DeviceProofResult();
                    if (resultCase_ == ResultOneofCase.DeviceProof) {
                        subBuilder.MergeFrom(DeviceProof);
                    }
                    input.ReadMessage(subBuilder);
                    DeviceProof = subBuilder;
                    break;
                }
                case 522: {
                    OnlineLicenseStatusResult subBuilder = new OnlineLicenseStatusResult();
                    if (resultCase_ == ResultOneofCase.AttachOnlineSession) {
                        subBuilder.MergeFrom(AttachOnlineSession);
                    }
                    input.ReadMessage(subBuilder);
                    AttachOnlineSession = subBuilder;
                    break;
                }
                case 530: {
                    OnlineLicenseStatusResult subBuilder = new OnlineLicenseStatusResult();
                    if (resultCase_ == ResultOneofCase.DetachOnlineSession) {
                        subBuilder.MergeFrom(DetachOnlineSession);
                    }
                    input.ReadMessage(subBuilder);
                    DetachOnlineSession = subBuilder;
                    break;
                }
                case 538: {
                    OnlineLicenseStatusResult subBuilder = new OnlineLicenseStatusResult();
                    if (resultCase_ == ResultOneofCase.GetOnlineLicenseStatus) {
                        subBuilder.MergeFrom(GetOnlineLicenseStatus);
                    }
                    input.ReadMessage(subBuilder);
                    GetOnlineLicenseStatus = subBuilder;
                    break;
                }
                case 546: {
                    OnlineLicenseStatusResult subBuilder = new OnlineLicenseStatusResult();
                    if (resultCase_ == ResultOneofCase.RequestOnlineContext) {
                        subBuilder.MergeFrom(RequestOnlineContext);
                    }
                    input.ReadMessage(subBuilder);
                    RequestOnlineContext = subBuilder;
                    break;
                }
                case 554: {
                    UltraBoostState subBuilder = new UltraBoostState();
                    if (resultCase_ == ResultOneofCase.ApplyUltraBoost) {
                        subBuilder.MergeFrom(ApplyUltraBoost);
                    }
                    input.ReadMessage(subBuilder);
                    ApplyUltraBoost = subBuilder;
                    break;
                }
                case 562: {
                    UltraBoostState subBuilder = new UltraBoostState();
                    if (resultCase_ == ResultOneofCase.RevertUltraBoost) {
                        subBuilder.MergeFrom(RevertUltraBoost);
                    }
                    input.ReadMessage(subBuilder);
                    RevertUltraBoost = subBuilder;
                    break;
                }
                case 570: {
                    UltraBoostState subBuilder = new UltraBoostState();
                    if (resultCase_ == ResultOneofCase.GetUltraBoostState) {
                        subBuilder.MergeFrom(GetUltraBoostState);
                    }
                    input.ReadMessage(subBuilder);
                    GetUltraBoostState = subBuilder;
                    break;
                }
                case 578: {
                    AppUpdateStatus subBuilder = new AppUpdateStatus();
                    if (resultCase_ == ResultOneofCase.GetAppUpdateStatus) {
                        subBuilder.MergeFrom(GetAppUpdateStatus);
                    }
                    input.ReadMessage(subBuilder);
                    GetAppUpdateStatus = subBuilder;
                    break;
                }
                case 586: {
                    AppUpdateStatus subBuilder = new AppUpdateStatus();
                    if (resultCase_ == ResultOneofCase.CheckForAppUpdate) {
                        subBuilder.MergeFrom(CheckForAppUpdate);
                    }
                    input.ReadMessage(subBuilder);
                    CheckForAppUpdate = subBuilder;
                    break;
                }
                case 594: {
                    AppUpdateStatus subBuilder = new AppUpdateStatus();
                    if (resultCase_ == ResultOneofCase.InstallAppUpdate) {
                        subBuilder.MergeFrom(InstallAppUpdate);
                    }
                    input.ReadMessage(subBuilder);
                    InstallAppUpdate = subBuilder;
                    break;
                }
                case 602: {
                    FeedbackConsentResult subBuilder = new FeedbackConsentResult();
                    if (resultCase_ == ResultOneofCase.SetFeedbackConsent) {
                        subBuilder.MergeFrom(SetFeedbackConsent);
                    }
                    input.ReadMessage(subBuilder);
                    SetFeedbackConsent = subBuilder;
                    break;
                }
                case 610: {
                    FeedbackDiagnosticsResult subBuilder = new FeedbackDiagnosticsResult();
                    if (resultCase_ == ResultOneofCase.GetFeedbackDiagnostics) {
                        subBuilder.MergeFrom(GetFeedbackDiagnostics);
                    }
                    input.ReadMessage(subBuilder);
                    GetFeedbackDiagnostics = subBuilder;
                    break;
                }
                // Tag 618 = 77*8 + 2. The game-telemetry cases come before 81 to 83 in this
                // switch; case order does not affect matching.
                case 618: {
                    GameTelemetryState subBuilder = new GameTelemetryState();
                    if (resultCase_ == ResultOneofCase.ConfigureGameTelemetry) {
                        subBuilder.MergeFrom(ConfigureGameTelemetry);
                    }
                    input.ReadMessage(subBuilder);
                    ConfigureGameTelemetry = subBuilder;
                    break;
                }
                case 626: {
                    GameTelemetryState subBuilder = new GameTelemetryState();
                    if (resultCase_ == ResultOneofCase.ObserveGameTelemetry) {
                        subBuilder.MergeFrom(ObserveGameTelemetry);
                    }
                    input.ReadMessage(subBuilder);
                    ObserveGameTelemetry = subBuilder;
                    break;
                }
                case 634: {
                    GameTelemetryState subBuilder = new GameTelemetryState();
                    if (resultCase_ == ResultOneofCase.ReadGameTelemetry) {
                        subBuilder.MergeFrom(ReadGameTelemetry);
                    }
                    input.ReadMessage(subBuilder);
                    ReadGameTelemetry = subBuilder;
                    break;
                }
                // Tag 642 = 80*8 + 2, arriving as (130, 5).
                case 642: {
                    GameTelemetryState subBuilder = new GameTelemetryState();
                    if (resultCase_ == ResultOneofCase.CompleteGameTelemetry) {
                        subBuilder.MergeFrom(CompleteGameTelemetry);
                    }
                    input.ReadMessage(subBuilder);
                    CompleteGameTelemetry = subBuilder;
                    break;
                }
                // Tag 650 = 81*8 + 2, which sets the RetryNetAccelRelay branch, another
                // NetAccelStateResult.
                case 650: {
                    NetAccelStateResult subBuilder = new NetAccelStateResult();
                    if (resultCase_ == ResultOneofCase.RetryNetAccelRelay) {
                        subBuilder.MergeFrom(RetryNetAccelRelay);
                    }
                    input.ReadMessage(subBuilder);
                    RetryNetAccelRelay = subBuilder;
                    break;
                }
                case 658: {
                    RelayCatalogResult subBuilder = new RelayCatalogResult();
                    if (resultCase_ == ResultOneofCase.GetRelayCatalog) {
                        subBuilder.MergeFrom(GetRelayCatalog);
                    }
                    input.ReadMessage(subBuilder);
                    GetRelayCatalog = subBuilder;
                    break;
                }
                case 666: {
                    RelayCatalogResult subBuilder = new RelayCatalogResult();
                    if (resultCase_ == ResultOneofCase.SelectRelayCandidate) {
                        subBuilder.MergeFrom(SelectRelayCandidate);
                    }
                    input.ReadMessage(subBuilder);
                    SelectRelayCandidate = subBuilder;
                    break;
                }
                // Tag 674 = 84*8 + 2, the highest known tag; any larger field number goes to the
                // default arm and is kept as unknown.
                case 674: {
                    NetAccelCatalogResult subBuilder = new NetAccelCatalogResult();
                    if (resultCase_ == ResultOneofCase.NetAccelCatalog) {
                        subBuilder.MergeFrom(NetAccelCatalog);
                    }
                    input.ReadMessage(subBuilder);
                    NetAccelCatalog = subBuilder;
                    break;
                }
            }
        }
    }
}

#endregion

}

#endregion
