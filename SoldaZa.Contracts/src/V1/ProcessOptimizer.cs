/*
 * Defines three protobuf message types. ProcessStateResult has ten fields: five enums, two 64-bit
 * masks, two strings and a repeated list of 32-bit ids. SetAffinityResult has one mask, and
 * SetIoPriorityResult has one I/O priority enum. Each class follows the same path: the static
 * Parser makes an empty instance, MergeFrom(CodedInputStream) hands the stream to ReadRawMessage,
 * which calls InternalMergeFrom to read tags one by one, and WriteTo hands off to WriteRawMessage,
 * which calls InternalWriteTo. CalculateSize has to agree with InternalWriteTo byte for byte,
 * because the protobuf library sizes output from it. A field at its default (zero, empty string or
 * empty list) is never written and never merged. Tags a class does not know are kept in
 * _unknownFields and written back after the known fields.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace SoldaZa.Contracts.V1 {

  #region Messages

  /// <summary>
  /// Every scalar field starts at zero and both strings start empty, never null. The write, size
  /// and merge paths rely on this when they test Length or compare against 0.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class ProcessStateResult : pb::IMessage<ProcessStateResult>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The parser's factory returns a fresh empty instance for each parse, so parsed messages never
    /// share state.
    /// </summary>
    private static readonly pb::MessageParser<ProcessStateResult> _parser = new pb::MessageParser<ProcessStateResult>(() => new ProcessStateResult());
    /// <summary>
    /// Holds fields whose tags this class does not recognise. It stays null until one is read or
    /// merged; the null checks below and the UnknownFieldSet helpers both allow for that.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ProcessStateResult> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 128 picks this message out of the descriptor's message list. It must stay in step
      // with the message order of the schema, or Descriptor will describe the wrong type.
      get { return global::SoldaZa.Contracts.V1.ProcessOptimizerReflection.Descriptor.MessageTypes[128]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProcessStateResult() {
    }

    /// <summary>
    /// Copy constructor behind Clone. Value fields and strings are assigned directly, while the
    /// repeated list and the unknown-field set are cloned, so later edits to the copy's CpuSetIds
    /// do not show up in the source.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProcessStateResult(ProcessStateResult other) : this() {
      priority_ = other.priority_;
      cpuSetIds_ = other.cpuSetIds_.Clone();
      imagePath_ = other.imagePath_;
      affinityMask_ = other.affinityMask_;
      systemAffinityMask_ = other.systemAffinityMask_;
      ioPriority_ = other.ioPriority_;
      memoryPriority_ = other.memoryPriority_;
      efficiencyMode_ = other.efficiencyMode_;
      gpuPriority_ = other.gpuPriority_;
      commandLine_ = other.commandLine_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProcessStateResult Clone() {
      return new ProcessStateResult(this);
    }

    /// <summary>Field number for the "priority" field.</summary>
    public const int PriorityFieldNumber = 1;
    private global::SoldaZa.Contracts.V1.PriorityClass priority_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SoldaZa.Contracts.V1.PriorityClass Priority {
      get { return priority_; }
      set {
        priority_ = value;
      }
    }

    /// <summary>Field number for the "cpu_set_ids" field.</summary>
    public const int CpuSetIdsFieldNumber = 2;
    /// <summary>
    /// The codec is built with tag 18, which is field number 2 shifted left by three plus wire type
    /// 2, so the ids are written packed: one tag, one length, then the varints. For ids 256 and 257
    /// that is tag 18, length 4 and two bytes per id, six bytes in all.
    /// </summary>
    private static readonly pb::FieldCodec<uint> _repeated_cpuSetIds_codec
        = pb::FieldCodec.ForUInt32(18);
    /// <summary>
    /// The list is readonly and created once, so CpuSetIds has no setter. Callers add to it or
    /// clear it in place, and MergeFrom appends to it instead of replacing it.
    /// </summary>
    private readonly pbc::RepeatedField<uint> cpuSetIds_ = new pbc::RepeatedField<uint>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<uint> CpuSetIds {
      get { return cpuSetIds_; }
    }

    /// <summary>Field number for the "image_path" field.</summary>
    public const int ImagePathFieldNumber = 3;
    private string imagePath_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ImagePath {
      get { return imagePath_; }
      set {
        // CheckNotNull throws ArgumentNullException for null, which keeps the field non-null so
        // the Length checks elsewhere never fail. Assign an empty string to clear it.
        imagePath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "affinity_mask" field.</summary>
    public const int AffinityMaskFieldNumber = 4;
    /// <summary>
    /// Written as a varint, so a small mask costs one or two bytes, while a mask with bit 63 set
    /// takes ten bytes on the wire.
    /// </summary>
    private ulong affinityMask_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong AffinityMask {
      get { return affinityMask_; }
      set {
        affinityMask_ = value;
      }
    }

    /// <summary>Field number for the "system_affinity_mask" field.</summary>
    public const int SystemAffinityMaskFieldNumber = 5;
    private ulong systemAffinityMask_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong SystemAffinityMask {
      get { return systemAffinityMask_; }
      set {
        systemAffinityMask_ = value;
      }
    }

    /// <summary>Field number for the "io_priority" field.</summary>
    public const int IoPriorityFieldNumber = 6;
    private global::SoldaZa.Contracts.V1.IoPriority ioPriority_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SoldaZa.Contracts.V1.IoPriority IoPriority {
      get { return ioPriority_; }
      set {
        ioPriority_ = value;
      }
    }

    /// <summary>Field number for the "memory_priority" field.</summary>
    public const int MemoryPriorityFieldNumber = 7;
    private global::SoldaZa.Contracts.V1.MemoryPriority memoryPriority_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SoldaZa.Contracts.V1.MemoryPriority MemoryPriority {
      get { return memoryPriority_; }
      set {
        memoryPriority_ = value;
      }
    }

    /// <summary>Field number for the "efficiency_mode" field.</summary>
    public const int EfficiencyModeFieldNumber = 8;
    private global::SoldaZa.Contracts.V1.EfficiencyMode efficiencyMode_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SoldaZa.Contracts.V1.EfficiencyMode EfficiencyMode {
      get { return efficiencyMode_; }
      set {
        efficiencyMode_ = value;
      }
    }

    /// <summary>Field number for the "gpu_priority" field.</summary>
    public const int GpuPriorityFieldNumber = 9;
    private global::SoldaZa.Contracts.V1.GpuPriority gpuPriority_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SoldaZa.Contracts.V1.GpuPriority GpuPriority {
      get { return gpuPriority_; }
      set {
        gpuPriority_ = value;
      }
    }

    /// <summary>Field number for the "command_line" field.</summary>
    public const int CommandLineFieldNumber = 10;
    private string commandLine_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string CommandLine {
      get { return commandLine_; }
      set {
        // Same rule as ImagePath: the setter throws on null, and the empty string counts as unset.
        commandLine_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ProcessStateResult);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProcessStateResult other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Priority != other.Priority) return false;
      if(!cpuSetIds_.Equals(other.cpuSetIds_)) return false;
      if (ImagePath != other.ImagePath) return false;
      if (AffinityMask != other.AffinityMask) return false;
      if (SystemAffinityMask != other.SystemAffinityMask) return false;
      if (IoPriority != other.IoPriority) return false;
      if (MemoryPriority != other.MemoryPriority) return false;
      if (EfficiencyMode != other.EfficiencyMode) return false;
      if (GpuPriority != other.GpuPriority) return false;
      if (CommandLine != other.CommandLine) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each non-default field, so default fields add nothing
      // and equal messages hash alike. The id list is mixed in whatever its content.
      int hash = 1;
      if (Priority != 0) hash ^= Priority.GetHashCode();
      hash ^= cpuSetIds_.GetHashCode();
      if (ImagePath.Length != 0) hash ^= ImagePath.GetHashCode();
      if (AffinityMask != 0UL) hash ^= AffinityMask.GetHashCode();
      if (SystemAffinityMask != 0UL) hash ^= SystemAffinityMask.GetHashCode();
      if (IoPriority != 0) hash ^= IoPriority.GetHashCode();
      if (MemoryPriority != 0) hash ^= MemoryPriority.GetHashCode();
      if (EfficiencyMode != 0) hash ^= EfficiencyMode.GetHashCode();
      if (GpuPriority != 0) hash ^= GpuPriority.GetHashCode();
      if (CommandLine.Length != 0) hash ^= CommandLine.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as JSON text for debugging; the DebuggerDisplay attribute on the class
      // shows this string.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage calls back into InternalWriteTo below, where the actual encoding lives.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each field is written only when it differs from its default, as a tag byte followed by the
      // value. Tag 8 is field 1 with wire type 0 (varint), so a Priority of 2 goes out as the two
      // bytes 8 and 2.
      if (Priority != 0) {
        output.WriteRawTag(8);
        output.WriteEnum((int) Priority);
      }
      // No guard is needed here: with the packed codec an empty list writes nothing, and otherwise
      // RepeatedField writes tag 18, the byte length and the ids.
      cpuSetIds_.WriteTo(ref output, _repeated_cpuSetIds_codec);
      if (ImagePath.Length != 0) {
        // Tag 26 is field 3 with wire type 2, so the string goes out as a length prefix followed
        // by its UTF-8 bytes.
        output.WriteRawTag(26);
        output.WriteString(ImagePath);
      }
      if (AffinityMask != 0UL) {
        // Tags 32 and 40 carry the two masks as varints for fields 4 and 5. The enum fields 6 to 9
        // use tags 48, 56, 64 and 72 in the same way.
        output.WriteRawTag(32);
        output.WriteUInt64(AffinityMask);
      }
      if (SystemAffinityMask != 0UL) {
        output.WriteRawTag(40);
        output.WriteUInt64(SystemAffinityMask);
      }
      if (IoPriority != 0) {
        output.WriteRawTag(48);
        output.WriteEnum((int) IoPriority);
      }
      if (MemoryPriority != 0) {
        output.WriteRawTag(56);
        output.WriteEnum((int) MemoryPriority);
      }
      if (EfficiencyMode != 0) {
        output.WriteRawTag(64);
        output.WriteEnum((int) EfficiencyMode);
      }
      if (GpuPriority != 0) {
        output.WriteRawTag(72);
        output.WriteEnum((int) GpuPriority);
      }
      if (CommandLine.Length != 0) {
        // Tag 82 is field 10 with wire type 2. It still fits in one byte because tags below 128
        // encode as a single varint byte.
        output.WriteRawTag(82);
        output.WriteString(CommandLine);
      }
      // Unknown fields go last, after all known fields, so a message that is read and written back
      // keeps data this class does not understand.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must mirror InternalWriteTo step for step, with the same conditions and the same fields.
      // Otherwise the length written ahead of an enclosing message will not match the bytes that
      // follow.
      int size = 0;
      if (Priority != 0) {
        // The 1 is the tag byte; every tag in this class is below 128, so each takes one byte.
        // ComputeEnumSize gives the varint length of the value: 1 for values 0 to 127 and 10 for
        // any negative value.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Priority);
      }
      // RepeatedField counts the tag and length prefix of the packed ids itself and returns 0 for
      // an empty list, so no leading 1 is added here.
      size += cpuSetIds_.CalculateSize(_repeated_cpuSetIds_codec);
      if (ImagePath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ImagePath);
      }
      if (AffinityMask != 0UL) {
        // A mask of 15 adds 2 bytes (tag plus one varint byte), while a mask with bit 63 set adds
        // 11.
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(AffinityMask);
      }
      if (SystemAffinityMask != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(SystemAffinityMask);
      }
      if (IoPriority != 0) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) IoPriority);
      }
      if (MemoryPriority != 0) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) MemoryPriority);
      }
      if (EfficiencyMode != 0) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) EfficiencyMode);
      }
      if (GpuPriority != 0) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) GpuPriority);
      }
      if (CommandLine.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(CommandLine);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProcessStateResult other) {
      // Merging null does nothing and raises no error.
      if (other == null) {
        return;
      }
      // Only non-default values overwrite, so a merge can never reset a field to zero or to an
      // empty string. To clear a field, set it directly.
      if (other.Priority != 0) {
        Priority = other.Priority;
      }
      // The other list's ids are appended after the existing ones and duplicates are kept, so
      // merging [1, 2] into [2] gives [2, 1, 2].
      cpuSetIds_.Add(other.cpuSetIds_);
      if (other.ImagePath.Length != 0) {
        ImagePath = other.ImagePath;
      }
      if (other.AffinityMask != 0UL) {
        AffinityMask = other.AffinityMask;
      }
      if (other.SystemAffinityMask != 0UL) {
        SystemAffinityMask = other.SystemAffinityMask;
      }
      if (other.IoPriority != 0) {
        IoPriority = other.IoPriority;
      }
      if (other.MemoryPriority != 0) {
        MemoryPriority = other.MemoryPriority;
      }
      if (other.EfficiencyMode != 0) {
        EfficiencyMode = other.EfficiencyMode;
      }
      if (other.GpuPriority != 0) {
        GpuPriority = other.GpuPriority;
      }
      if (other.CommandLine.Length != 0) {
        CommandLine = other.CommandLine;
      }
      // Combines both unknown-field sets, and stays null when neither side has any.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage feeds the stream into InternalMergeFrom, so parsing merges into the current
      // values rather than starting from a blank message.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Reads until ReadTag returns 0, which marks the end of the input or of the current
      // length-limited message.
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      // Cases match the whole tag, field number and wire type together. A known field number that
      // arrives with another wire type falls to default and is kept as an unknown field.
      switch (tag) {
          default:
            // Unrecognised tags are copied into _unknownFields, which is created on first use.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // The int from ReadEnum is cast without a check, so a number outside the declared
            // PriorityClass members is kept as that number.
            Priority = (global::SoldaZa.Contracts.V1.PriorityClass) input.ReadEnum();
            break;
          }
          // Tag 16 is the unpacked form, one varint per tag, and tag 18 is the packed form.
          // AddEntriesFrom accepts both, so ids sent either way are read the same.
          case 16:
          case 18: {
            cpuSetIds_.AddEntriesFrom(ref input, _repeated_cpuSetIds_codec);
            break;
          }
          case 26: {
            // A repeated occurrence of a singular field replaces the earlier value, so the last
            // ImagePath in the input wins.
            ImagePath = input.ReadString();
            break;
          }
          case 32: {
            AffinityMask = input.ReadUInt64();
            break;
          }
          case 40: {
            SystemAffinityMask = input.ReadUInt64();
            break;
          }
          case 48: {
            IoPriority = (global::SoldaZa.Contracts.V1.IoPriority) input.ReadEnum();
            break;
          }
          case 56: {
            MemoryPriority = (global::SoldaZa.Contracts.V1.MemoryPriority) input.ReadEnum();
            break;
          }
          case 64: {
            EfficiencyMode = (global::SoldaZa.Contracts.V1.EfficiencyMode) input.ReadEnum();
            break;
          }
          case 72: {
            GpuPriority = (global::SoldaZa.Contracts.V1.GpuPriority) input.ReadEnum();
            break;
          }
          case 82: {
            CommandLine = input.ReadString();
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Single 64-bit field, number 1. Zero is the default and is never written, so a mask of 0
  /// encodes to no bytes and reads back the same as a missing value.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class SetAffinityResult : pb::IMessage<SetAffinityResult>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<SetAffinityResult> _parser = new pb::MessageParser<SetAffinityResult>(() => new SetAffinityResult());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<SetAffinityResult> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 129, the entry after ProcessStateResult in the same descriptor list; it must stay
      // aligned with the schema order.
      get { return global::SoldaZa.Contracts.V1.ProcessOptimizerReflection.Descriptor.MessageTypes[129]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SetAffinityResult() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SetAffinityResult(SetAffinityResult other) : this() {
      // Only one value field and the unknown set to copy. The unknown set is cloned so the two
      // instances do not share it.
      effectiveAffinityMask_ = other.effectiveAffinityMask_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SetAffinityResult Clone() {
      return new SetAffinityResult(this);
    }

    /// <summary>Field number for the "effective_affinity_mask" field.</summary>
    public const int EffectiveAffinityMaskFieldNumber = 1;
    private ulong effectiveAffinityMask_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong EffectiveAffinityMask {
      get { return effectiveAffinityMask_; }
      set {
        effectiveAffinityMask_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as SetAffinityResult);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(SetAffinityResult other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (EffectiveAffinityMask != other.EffectiveAffinityMask) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (EffectiveAffinityMask != 0UL) hash ^= EffectiveAffinityMask.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 8 is field 1 as a varint, so a mask of 3 is written as the bytes 8 and 3.
      if (EffectiveAffinityMask != 0UL) {
        output.WriteRawTag(8);
        output.WriteUInt64(EffectiveAffinityMask);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (EffectiveAffinityMask != 0UL) {
        // Kept in line with InternalWriteTo: one tag byte plus the varint length, which is between
        // 1 and 10 bytes for a ulong.
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(EffectiveAffinityMask);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(SetAffinityResult other) {
      if (other == null) {
        return;
      }
      // A zero mask in other leaves the current value untouched.
      if (other.EffectiveAffinityMask != 0UL) {
        EffectiveAffinityMask = other.EffectiveAffinityMask;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch (tag) {
          default:
            // Any other tag, including field 1 sent with a non-varint wire type, is stored as
            // unknown.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // A later tag 8 overwrites an earlier one, so the last mask read wins.
            EffectiveAffinityMask = input.ReadUInt64();
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// One IoPriority enum field, number 1, encoded like the enums in ProcessStateResult: tag 8, then
  /// the numeric value, left out when it is 0.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class SetIoPriorityResult : pb::IMessage<SetIoPriorityResult>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<SetIoPriorityResult> _parser = new pb::MessageParser<SetIoPriorityResult>(() => new SetIoPriorityResult());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<SetIoPriorityResult> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 130 in the same descriptor list, right after SetAffinityResult.
      get { return global::SoldaZa.Contracts.V1.ProcessOptimizerReflection.Descriptor.MessageTypes[130]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SetIoPriorityResult() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SetIoPriorityResult(SetIoPriorityResult other) : this() {
      applied_ = other.applied_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SetIoPriorityResult Clone() {
      return new SetIoPriorityResult(this);
    }

    /// <summary>Field number for the "applied" field.</summary>
    public const int AppliedFieldNumber = 1;
    private global::SoldaZa.Contracts.V1.IoPriority applied_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SoldaZa.Contracts.V1.IoPriority Applied {
      get { return applied_; }
      set {
        applied_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as SetIoPriorityResult);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(SetIoPriorityResult other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Applied != other.Applied) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // An enum value of 0 adds nothing to the hash, matching the write path that leaves it out.
      if (Applied != 0) hash ^= Applied.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (Applied != 0) {
        output.WriteRawTag(8);
        output.WriteEnum((int) Applied);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Applied != 0) {
        // Size is 0 when Applied is 0 and there are no unknown fields, so an empty byte array
        // parses back to a message equal to a default one.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Applied);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(SetIoPriorityResult other) {
      if (other == null) {
        return;
      }
      // As in the other merges, 0 never overwrites, so a merge cannot set Applied back to 0.
      if (other.Applied != 0) {
        Applied = other.Applied;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch (tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // Enum numbers with no named member pass through the cast unchanged, so Applied can
            // hold such a value.
            Applied = (global::SoldaZa.Contracts.V1.IoPriority) input.ReadEnum();
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
