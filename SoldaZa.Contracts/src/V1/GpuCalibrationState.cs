using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using pb = global::Google.Protobuf;

namespace SoldaZa.Contracts.V1;

[DebuggerDisplay("{ToString(),nq}")]
public sealed class GpuCalibrationState : IMessage<GpuCalibrationState>, IMessage, IEquatable<GpuCalibrationState>, IDeepCloneable<GpuCalibrationState>, IBufferMessage
{
    private UnknownFieldSet? _unknownFields;
    private int _hasBits0;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<GpuCalibrationState> Parser { get { return _parser; } }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
      get { return ProcessOptimizerReflection.Descriptor.MessageTypes[109]; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
      get { return Descriptor; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public GpuCalibrationState() {
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public GpuCalibrationState(GpuCalibrationState other) : this() {
      _hasBits0 = other._hasBits0;
      phase_ = other.phase_;
      reason_ = other.reason_;
      elapsedMs_ = other.elapsedMs_;
      currentCoreKhz_ = other.currentCoreKhz_;
      profile_ = other.profile_ != null ? other.profile_.Clone() : null;
      workloadPid_ = other.workloadPid_;
      workloadCpuPercent_ = other.workloadCpuPercent_;
      workloadWorkingSetBytes_ = other.workloadWorkingSetBytes_;
      workloadGpuPercent_ = other.workloadGpuPercent_;
      controllerCpuPercent_ = other.controllerCpuPercent_;
      currentMemoryKhz_ = other.currentMemoryKhz_;
      domain_ = other.domain_;
      providerCapabilities_ = other.providerCapabilities_ != null ? other.providerCapabilities_.Clone() : null;
      amdProfile_ = other.amdProfile_ != null ? other.amdProfile_.Clone() : null;
      _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public GpuCalibrationState Clone() {
      return new GpuCalibrationState(this);
    }

    /// <summary>Field number for the "phase" field.</summary>
    public const int PhaseFieldNumber = 1;
    private GpuCalibrationPhase phase_ = GpuCalibrationPhase.Unspecified;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public GpuCalibrationPhase Phase {
      get { return phase_; }
      set {
        phase_ = value;
      }
    }

    /// <summary>Field number for the "reason" field.</summary>
    public const int ReasonFieldNumber = 2;
    private string reason_ = "";
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string Reason {
      get { return reason_; }
      set {
        reason_ = ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "elapsed_ms" field.</summary>
    public const int ElapsedMsFieldNumber = 3;
    private ulong elapsedMs_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ulong ElapsedMs {
      get { return elapsedMs_; }
      set {
        elapsedMs_ = value;
      }
    }

    /// <summary>Field number for the "current_core_khz" field.</summary>
    public const int CurrentCoreKhzFieldNumber = 4;
    private int currentCoreKhz_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CurrentCoreKhz {
      get { if ((_hasBits0 & 1) != 0) { return currentCoreKhz_; } else { return CurrentCoreKhzDefaultValue; } }
      set {
        _hasBits0 |= 1;
        currentCoreKhz_ = value;
      }
    }
    /// <summary>Gets whether the "current_core_khz" field is set</summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool HasCurrentCoreKhz {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "current_core_khz" field</summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void ClearCurrentCoreKhz() {
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "profile" field.</summary>
    public const int ProfileFieldNumber = 5;
    private GpuCalibrationProfile profile_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public GpuCalibrationProfile Profile {
      get { return profile_; }
      set {
        profile_ = value;
      }
    }

    /// <summary>Field number for the "workload_pid" field.</summary>
    public const int WorkloadPidFieldNumber = 6;
    private uint workloadPid_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public uint WorkloadPid {
      get { return workloadPid_; }
      set {
        workloadPid_ = value;
      }
    }

    /// <summary>Field number for the "workload_cpu_percent" field.</summary>
    public const int WorkloadCpuPercentFieldNumber = 7;
    private double workloadCpuPercent_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public double WorkloadCpuPercent {
      get { if ((_hasBits0 & 2) != 0) { return workloadCpuPercent_; } else { return WorkloadCpuPercentDefaultValue; } }
      set {
        _hasBits0 |= 2;
        workloadCpuPercent_ = value;
      }
    }
    /// <summary>Gets whether the "workload_cpu_percent" field is set</summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool HasWorkloadCpuPercent {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "workload_cpu_percent" field</summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void ClearWorkloadCpuPercent() {
      _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "workload_working_set_bytes" field.</summary>
    public const int WorkloadWorkingSetBytesFieldNumber = 8;
    private ulong workloadWorkingSetBytes_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ulong WorkloadWorkingSetBytes {
      get { if ((_hasBits0 & 4) != 0) { return workloadWorkingSetBytes_; } else { return WorkloadWorkingSetBytesDefaultValue; } }
      set {
        _hasBits0 |= 4;
        workloadWorkingSetBytes_ = value;
      }
    }
    /// <summary>Gets whether the "workload_working_set_bytes" field is set</summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool HasWorkloadWorkingSetBytes {
      get { return (_hasBits0 & 4) != 0; }
    }
    /// <summary>Clears the value of the "workload_working_set_bytes" field</summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void ClearWorkloadWorkingSetBytes() {
      _hasBits0 &= ~4;
    }

    /// <summary>Field number for the "workload_gpu_percent" field.</summary>
    public const int WorkloadGpuPercentFieldNumber = 9;
    private double workloadGpuPercent_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public double WorkloadGpuPercent {
      get { if ((_hasBits0 & 8) != 0) { return workloadGpuPercent_; } else { return WorkloadGpuPercentDefaultValue; } }
      set {
        _hasBits0 |= 8;
        workloadGpuPercent_ = value;
      }
    }
    /// <summary>Gets whether the "workload_gpu_percent" field is set</summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool HasWorkloadGpuPercent {
      get { return (_hasBits0 & 8) != 0; }
    }
    /// <summary>Clears the value of the "workload_gpu_percent" field</summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void ClearWorkloadGpuPercent() {
      _hasBits0 &= ~8;
    }

    /// <summary>Field number for the "controller_cpu_percent" field.</summary>
    public const int ControllerCpuPercentFieldNumber = 10;
    private double controllerCpuPercent_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public double ControllerCpuPercent {
      get { if ((_hasBits0 & 16) != 0) { return controllerCpuPercent_; } else { return ControllerCpuPercentDefaultValue; } }
      set {
        _hasBits0 |= 16;
        controllerCpuPercent_ = value;
      }
    }
    /// <summary>Gets whether the "controller_cpu_percent" field is set</summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool HasControllerCpuPercent {
      get { return (_hasBits0 & 16) != 0; }
    }
    /// <summary>Clears the value of the "controller_cpu_percent" field</summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void ClearControllerCpuPercent() {
      _hasBits0 &= ~16;
    }

    /// <summary>Field number for the "current_memory_khz" field.</summary>
    public const int CurrentMemoryKhzFieldNumber = 11;
    private int currentMemoryKhz_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CurrentMemoryKhz {
      get { if ((_hasBits0 & 32) != 0) { return currentMemoryKhz_; } else { return CurrentMemoryKhzDefaultValue; } }
      set {
        _hasBits0 |= 32;
        currentMemoryKhz_ = value;
      }
    }
    /// <summary>Gets whether the "current_memory_khz" field is set</summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool HasCurrentMemoryKhz {
      get { return (_hasBits0 & 32) != 0; }
    }
    /// <summary>Clears the value of the "current_memory_khz" field</summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void ClearCurrentMemoryKhz() {
      _hasBits0 &= ~32;
    }

    /// <summary>Field number for the "domain" field.</summary>
    public const int DomainFieldNumber = 12;
    private GpuCalibrationDomain domain_ = GpuCalibrationDomain.Unspecified;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public GpuCalibrationDomain Domain {
      get { return domain_; }
      set {
        domain_ = value;
      }
    }

    /// <summary>Field number for the "provider_capabilities" field.</summary>
    public const int ProviderCapabilitiesFieldNumber = 13;
    private GpuProviderCapabilities providerCapabilities_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public GpuProviderCapabilities ProviderCapabilities {
      get { return providerCapabilities_; }
      set {
        providerCapabilities_ = value;
      }
    }

    /// <summary>Field number for the "amd_profile" field.</summary>
    public const int AmdProfileFieldNumber = 14;
    private AmdCalibrationProfile amdProfile_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public AmdCalibrationProfile AmdProfile {
      get { return amdProfile_; }
      set {
        amdProfile_ = value;
      }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object? other) {
      return Equals(other as GpuCalibrationState);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(GpuCalibrationState? other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Phase != other.Phase) return false;
      if (Reason != other.Reason) return false;
      if (ElapsedMs != other.ElapsedMs) return false;
      if (CurrentCoreKhz != other.CurrentCoreKhz) return false;
      if (!object.Equals(Profile, other.Profile)) return false;
      if (WorkloadPid != other.WorkloadPid) return false;
      if (!Google.Protobuf.Collections.ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(WorkloadCpuPercent, other.WorkloadCpuPercent)) return false;
      if (WorkloadWorkingSetBytes != other.WorkloadWorkingSetBytes) return false;
      if (!Google.Protobuf.Collections.ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(WorkloadGpuPercent, other.WorkloadGpuPercent)) return false;
      if (!Google.Protobuf.Collections.ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(ControllerCpuPercent, other.ControllerCpuPercent)) return false;
      if (CurrentMemoryKhz != other.CurrentMemoryKhz) return false;
      if (Domain != other.Domain) return false;
      if (!object.Equals(ProviderCapabilities, other.ProviderCapabilities)) return false;
      if (!object.Equals(AmdProfile, other.AmdProfile)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (Phase != GpuCalibrationPhase.Unspecified) hash ^= Phase.GetHashCode();
      if (Reason.Length != 0) hash ^= Reason.GetHashCode();
      if (ElapsedMs != 0UL) hash ^= ElapsedMs.GetHashCode();
      if (HasCurrentCoreKhz) hash ^= CurrentCoreKhz.GetHashCode();
      if (profile_ != null) hash ^= Profile.GetHashCode();
      if (WorkloadPid != 0) hash ^= WorkloadPid.GetHashCode();
      if (HasWorkloadCpuPercent) hash ^= Google.Protobuf.Collections.ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(WorkloadCpuPercent);
      if (HasWorkloadWorkingSetBytes) hash ^= WorkloadWorkingSetBytes.GetHashCode();
      if (HasWorkloadGpuPercent) hash ^= Google.Protobuf.Collections.ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(WorkloadGpuPercent);
      if (HasControllerCpuPercent) hash ^= Google.Protobuf.Collections.ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(ControllerCpuPercent);
      if (HasCurrentMemoryKhz) hash ^= CurrentMemoryKhz.GetHashCode();
      if (Domain != GpuCalibrationDomain.Unspecified) hash ^= Domain.GetHashCode();
      if (providerCapabilities_ != null) hash ^= ProviderCapabilities.GetHashCode();
      if (amdProfile_ != null) hash ^= AmdProfile.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override string ToString() {
      return JsonFormatter.ToDiagnosticString(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (Phase != GpuCalibrationPhase.Unspecified) {
        output.WriteRawTag(8);
        output.WriteEnum((int) Phase);
      }
      if (Reason.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Reason);
      }
      if (ElapsedMs != 0UL) {
        output.WriteRawTag(24);
        output.WriteUInt64(ElapsedMs);
      }
      if (HasCurrentCoreKhz) {
        output.WriteRawTag(32);
        output.WriteSInt32(CurrentCoreKhz);
      }
      if (profile_ != null) {
        output.WriteRawTag(42);
        output.WriteMessage(Profile);
      }
      if (WorkloadPid != 0) {
        output.WriteRawTag(48);
        output.WriteUInt32(WorkloadPid);
      }
      if (HasWorkloadCpuPercent) {
        output.WriteRawTag(57);
        output.WriteDouble(WorkloadCpuPercent);
      }
      if (HasWorkloadWorkingSetBytes) {
        output.WriteRawTag(64);
        output.WriteUInt64(WorkloadWorkingSetBytes);
      }
      if (HasWorkloadGpuPercent) {
        output.WriteRawTag(73);
        output.WriteDouble(WorkloadGpuPercent);
      }
      if (HasControllerCpuPercent) {
        output.WriteRawTag(81);
        output.WriteDouble(ControllerCpuPercent);
      }
      if (HasCurrentMemoryKhz) {
        output.WriteRawTag(88);
        output.WriteSInt32(CurrentMemoryKhz);
      }
      if (Domain != GpuCalibrationDomain.Unspecified) {
        output.WriteRawTag(96);
        output.WriteEnum((int) Domain);
      }
      if (providerCapabilities_ != null) {
        output.WriteRawTag(106);
        output.WriteMessage(ProviderCapabilities);
      }
      if (amdProfile_ != null) {
        output.WriteRawTag(114);
        output.WriteMessage(AmdProfile);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Phase != GpuCalibrationPhase.Unspecified) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Phase);
      }
      if (Reason.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Reason);
      }
      if (ElapsedMs != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(ElapsedMs);
      }
      if (HasCurrentCoreKhz) {
        size += 1 + pb::CodedOutputStream.ComputeSInt32Size(CurrentCoreKhz);
      }
      if (profile_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Profile);
      }
      if (WorkloadPid != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(WorkloadPid);
      }
      if (HasWorkloadCpuPercent) {
        size += 1 + 8;
      }
      if (HasWorkloadWorkingSetBytes) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(WorkloadWorkingSetBytes);
      }
      if (HasWorkloadGpuPercent) {
        size += 1 + 8;
      }
      if (HasControllerCpuPercent) {
        size += 1 + 8;
      }
      if (HasCurrentMemoryKhz) {
        size += 1 + pb::CodedOutputStream.ComputeSInt32Size(CurrentMemoryKhz);
      }
      if (Domain != GpuCalibrationDomain.Unspecified) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Domain);
      }
      if (providerCapabilities_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ProviderCapabilities);
      }
      if (amdProfile_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(AmdProfile);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(GpuCalibrationState other) {
      if (other == null) {
        return;
      }
      if (other.Phase != GpuCalibrationPhase.Unspecified) {
        Phase = other.Phase;
      }
      if (other.Reason.Length != 0) {
        Reason = other.Reason;
      }
      if (other.ElapsedMs != 0UL) {
        ElapsedMs = other.ElapsedMs;
      }
      if (other.HasCurrentCoreKhz) {
        CurrentCoreKhz = other.CurrentCoreKhz;
      }
      if (other.profile_ != null) {
        if (profile_ == null) {
          Profile = new GpuCalibrationProfile();
        }
        Profile.MergeFrom(other.Profile);
      }
      if (other.WorkloadPid != 0) {
        WorkloadPid = other.WorkloadPid;
      }
      if (other.HasWorkloadCpuPercent) {
        WorkloadCpuPercent = other.WorkloadCpuPercent;
      }
      if (other.HasWorkloadWorkingSetBytes) {
        WorkloadWorkingSetBytes = other.WorkloadWorkingSetBytes;
      }
      if (other.HasWorkloadGpuPercent) {
        WorkloadGpuPercent = other.WorkloadGpuPercent;
      }
      if (other.HasControllerCpuPercent) {
        ControllerCpuPercent = other.ControllerCpuPercent;
      }
      if (other.HasCurrentMemoryKhz) {
        CurrentMemoryKhz = other.CurrentMemoryKhz;
      }
      if (other.Domain != GpuCalibrationDomain.Unspecified) {
        Domain = other.Domain;
      }
      if (other.providerCapabilities_ != null) {
        if (providerCapabilities_ == null) {
          ProviderCapabilities = new GpuProviderCapabilities();
        }
        ProviderCapabilities.MergeFrom(other.ProviderCapabilities);
      }
      if (other.amdProfile_ != null) {
        if (amdProfile_ == null) {
          AmdProfile = new AmdCalibrationProfile();
        }
        AmdProfile.MergeFrom(other.AmdProfile);
      }
      _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            Phase = (GpuCalibrationPhase) input.ReadEnum();
            break;
          }
          case 18: {
            Reason = input.ReadString();
            break;
          }
          case 24: {
            ElapsedMs = input.ReadUInt64();
            break;
          }
          case 32: {
            CurrentCoreKhz = input.ReadSInt32();
            break;
          }
          case 42: {
            if (profile_ == null) {
              Profile = new GpuCalibrationProfile();
            }
            input.ReadMessage(Profile);
            break;
          }
          case 48: {
            WorkloadPid = input.ReadUInt32();
            break;
          }
          case 57: {
            WorkloadCpuPercent = input.ReadDouble();
            break;
          }
          case 64: {
            WorkloadWorkingSetBytes = input.ReadUInt64();
            break;
          }
          case 73: {
            WorkloadGpuPercent = input.ReadDouble();
            break;
          }
          case 81: {
            ControllerCpuPercent = input.ReadDouble();
            break;
          }
          case 88: {
            CurrentMemoryKhz = input.ReadSInt32();
            break;
          }
          case 96: {
            Domain = (GpuCalibrationDomain) input.ReadEnum();
            break;
          }
          case 106: {
            if (providerCapabilities_ == null) {
              ProviderCapabilities = new GpuProviderCapabilities();
            }
            input.ReadMessage(ProviderCapabilities);
            break;
          }
          case 114: {
            if (amdProfile_ == null) {
              AmdProfile = new AmdCalibrationProfile();
            }
            input.ReadMessage(AmdProfile);
            break;
          }
        }
      }
    }

    private static readonly pb::MessageParser<GpuCalibrationState> _parser = new pb::MessageParser<GpuCalibrationState>(() => new GpuCalibrationState());
    private readonly static int CurrentCoreKhzDefaultValue = 0;
    private readonly static double WorkloadCpuPercentDefaultValue = 0D;
    private readonly static ulong WorkloadWorkingSetBytesDefaultValue = 0UL;
    private readonly static double WorkloadGpuPercentDefaultValue = 0D;
    private readonly static double ControllerCpuPercentDefaultValue = 0D;
    private readonly static int CurrentMemoryKhzDefaultValue = 0;
}
