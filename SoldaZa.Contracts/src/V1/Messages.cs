/*
 * Defines two Protocol Buffers message classes built on the Google.Protobuf runtime. The first is
 * a memory-optimization request made of several ProcessRef messages and two flags, and the second
 * is a snapshot of memory counters with two millisecond values and a source string. In each class,
 * properties hold proto3 field values, and serialization writes only non-default fields in
 * field-number order. Parsing loops over wire tags, dispatches them to fields, and keeps
 * unrecognized ones in an unknown-field set. WriteTo and MergeFrom(CodedInputStream) hand off to
 * the runtime, which calls back into InternalWriteTo and InternalMergeFrom, so any field change
 * must be mirrored in the copy constructor, Equals, GetHashCode, CalculateSize, both writers and
 * both merges.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#pragma warning disable 1591, 0612, 3021, 8981
namespace SoldaZa.Contracts.V1 {
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class OptimizeMemoryRequest : pb::IMessage<OptimizeMemoryRequest>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory creates a fresh empty instance for every parse, so parsed
    /// messages never share state.
    /// </summary>
    private static readonly pb::MessageParser<OptimizeMemoryRequest> _parser = new pb::MessageParser<OptimizeMemoryRequest>(() => new OptimizeMemoryRequest());
    /// <summary>
    /// Keeps wire fields whose tags this class does not recognize. It stays null until one is seen,
    /// and it is cloned, merged, compared, hashed and written back like a regular field, so unknown
    /// data survives a parse-then-write round trip.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<OptimizeMemoryRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // The descriptor is looked up by position in the reflection class's message list, so this
      // index must match the message's position there.
      get { return global::SoldaZa.Contracts.V1.ProcessOptimizerReflection.Descriptor.MessageTypes[152]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OptimizeMemoryRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OptimizeMemoryRequest(OptimizeMemoryRequest other) : this() {
      owner_ = other.owner_ != null ? other.owner_.Clone() : null;
      game_ = other.game_ != null ? other.game_.Clone() : null;
      foreground_ = other.foreground_ != null ? other.foreground_.Clone() : null;
      targets_ = other.targets_.Clone();
      automatic_ = other.automatic_;
      allowTrim_ = other.allowTrim_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OptimizeMemoryRequest Clone() {
      return new OptimizeMemoryRequest(this);
    }

    /// <summary>Field number for the "owner" field.</summary>
    public const int OwnerFieldNumber = 1;
    /// <summary>
    /// Null means the field is absent: Equals, GetHashCode, the writer, CalculateSize and MergeFrom
    /// all test for null before touching it. The setter accepts null, which clears the field.
    /// </summary>
    private global::SoldaZa.Contracts.V1.ProcessRef owner_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SoldaZa.Contracts.V1.ProcessRef Owner {
      get { return owner_; }
      set {
        owner_ = value;
      }
    }

    /// <summary>Field number for the "game" field.</summary>
    public const int GameFieldNumber = 2;
    private global::SoldaZa.Contracts.V1.ProcessRef game_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SoldaZa.Contracts.V1.ProcessRef Game {
      get { return game_; }
      set {
        game_ = value;
      }
    }

    /// <summary>Field number for the "foreground" field.</summary>
    public const int ForegroundFieldNumber = 3;
    private global::SoldaZa.Contracts.V1.ProcessRef foreground_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SoldaZa.Contracts.V1.ProcessRef Foreground {
      get { return foreground_; }
      set {
        foreground_ = value;
      }
    }

    /// <summary>Field number for the "targets" field.</summary>
    public const int TargetsFieldNumber = 4;
    /// <summary>
    /// Codec for the repeated field. 34 is the full wire tag for field 4 with the length-delimited
    /// wire type, since (4 &lt;&lt; 3) | 2 = 34, and it matches the case 34 in the parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::SoldaZa.Contracts.V1.ProcessRef> _repeated_targets_codec
        = pb::FieldCodec.ForMessage(34, global::SoldaZa.Contracts.V1.ProcessRef.Parser);
    /// <summary>
    /// The list is readonly and exposed without a setter, so it is never null. Callers add or clear
    /// entries instead of replacing it.
    /// </summary>
    private readonly pbc::RepeatedField<global::SoldaZa.Contracts.V1.ProcessRef> targets_ = new pbc::RepeatedField<global::SoldaZa.Contracts.V1.ProcessRef>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::SoldaZa.Contracts.V1.ProcessRef> Targets {
      get { return targets_; }
    }

    /// <summary>Field number for the "automatic" field.</summary>
    public const int AutomaticFieldNumber = 5;
    /// <summary>
    /// As a proto3 bool, false is the default and is never written, so after a round trip false and
    /// absent cannot be told apart.
    /// </summary>
    private bool automatic_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Automatic {
      get { return automatic_; }
      set {
        automatic_ = value;
      }
    }

    /// <summary>Field number for the "allow_trim" field.</summary>
    public const int AllowTrimFieldNumber = 6;
    private bool allowTrim_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool AllowTrim {
      get { return allowTrim_; }
      set {
        allowTrim_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as OptimizeMemoryRequest);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(OptimizeMemoryRequest other) {
      // The null test comes first so that a non-message argument, which the object overload turns
      // into null, compares unequal. The reference test is a shortcut before the field-by-field
      // comparison.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals treats two null sub-messages as equal and otherwise defers to ProcessRef's
      // own Equals.
      if (!object.Equals(Owner, other.Owner)) return false;
      if (!object.Equals(Game, other.Game)) return false;
      if (!object.Equals(Foreground, other.Foreground)) return false;
      // The list comparison is element by element and in order, so the same targets in a different
      // order make the messages unequal.
      if(!targets_.Equals(other.targets_)) return false;
      if (Automatic != other.Automatic) return false;
      if (AllowTrim != other.AllowTrim) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // The hash starts at 1 and XORs in only non-null sub-messages and true flags, so default
      // values add nothing and equal messages hash alike. The list hash is always mixed in, even
      // when the list is empty.
      int hash = 1;
      if (owner_ != null) hash ^= Owner.GetHashCode();
      if (game_ != null) hash ^= Game.GetHashCode();
      if (foreground_ != null) hash ^= Foreground.GetHashCode();
      hash ^= targets_.GetHashCode();
      if (Automatic != false) hash ^= Automatic.GetHashCode();
      if (AllowTrim != false) hash ^= AllowTrim.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Gives the message's JSON form through the runtime's diagnostic formatter, which is what
      // the debugger display attribute shows.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in ascending field-number order, each preceded by the tag (field << 3)
      // | wire type. For example, owner is field 1 with length-delimited type 2, so its tag is 8 |
      // 2 = 10, game's is 18 and foreground's is 26.
      if (owner_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(Owner);
      }
      if (game_ != null) {
        output.WriteRawTag(18);
        output.WriteMessage(Game);
      }
      if (foreground_ != null) {
        output.WriteRawTag(26);
        output.WriteMessage(Foreground);
      }
      // Writes each element with its own tag 34 and length prefix. An empty list writes nothing.
      targets_.WriteTo(ref output, _repeated_targets_codec);
      if (Automatic != false) {
        // Tag 40 is field 5 shifted left by 3 with varint wire type 0. Tag 48 below is field 6 the
        // same way.
        output.WriteRawTag(40);
        output.WriteBool(Automatic);
      }
      if (AllowTrim != false) {
        output.WriteRawTag(48);
        output.WriteBool(AllowTrim);
      }
      // Unknown fields are appended after all known ones, so a parse followed by a write keeps
      // them.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must mirror InternalWriteTo exactly, or a length-prefixed write will not match the bytes
      // produced. Every field number here is below 16, so each tag fits in one varint byte, which
      // is the leading 1 in each term.
      int size = 0;
      if (owner_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Owner);
      }
      if (game_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Game);
      }
      if (foreground_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Foreground);
      }
      size += targets_.CalculateSize(_repeated_targets_codec);
      if (Automatic != false) {
        // A true bool costs one tag byte plus one varint byte holding 1, for 2 bytes in total.
        size += 1 + 1;
      }
      if (AllowTrim != false) {
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(OptimizeMemoryRequest other) {
      // A null argument is a no-op. Sub-messages merge recursively into an existing or newly
      // created instance rather than being replaced.
      if (other == null) {
        return;
      }
      if (other.owner_ != null) {
        if (owner_ == null) {
          Owner = new global::SoldaZa.Contracts.V1.ProcessRef();
        }
        Owner.MergeFrom(other.Owner);
      }
      if (other.game_ != null) {
        if (game_ == null) {
          Game = new global::SoldaZa.Contracts.V1.ProcessRef();
        }
        Game.MergeFrom(other.Game);
      }
      if (other.foreground_ != null) {
        if (foreground_ == null) {
          Foreground = new global::SoldaZa.Contracts.V1.ProcessRef();
        }
        Foreground.MergeFrom(other.Foreground);
      }
      // The list is appended, not replaced, and duplicates are kept. For example, 2 targets here
      // plus 3 in the other message give 5.
      targets_.Add(other.targets_);
      // Only a true value is copied, so merging a message whose flag is false never clears a flag
      // that is true here.
      if (other.Automatic != false) {
        Automatic = other.Automatic;
      }
      if (other.AllowTrim != false) {
        AllowTrim = other.AllowTrim;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
      // loop.
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        // The low three bits of a tag are the wire type, and 4 marks the end of a group.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any unmatched tag lands here and is kept, including a known field number sent with
            // an unexpected wire type, such as field 1 as a varint (tag 8).
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // When a singular message field appears more than once, the later copy merges into the
            // existing instance, as the protobuf rules require.
            if (owner_ == null) {
              Owner = new global::SoldaZa.Contracts.V1.ProcessRef();
            }
            input.ReadMessage(Owner);
            break;
          }
          case 18: {
            if (game_ == null) {
              Game = new global::SoldaZa.Contracts.V1.ProcessRef();
            }
            input.ReadMessage(Game);
            break;
          }
          case 26: {
            if (foreground_ == null) {
              Foreground = new global::SoldaZa.Contracts.V1.ProcessRef();
            }
            input.ReadMessage(Foreground);
            break;
          }
          case 34: {
            // Each occurrence of tag 34 appends one element to the list.
            targets_.AddEntriesFrom(ref input, _repeated_targets_codec);
            break;
          }
          case 40: {
            // A repeated scalar field simply overwrites the earlier value, so the last one on the
            // wire wins.
            Automatic = input.ReadBool();
            break;
          }
          case 48: {
            AllowTrim = input.ReadBool();
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Holds four unsigned 64-bit byte counters, a signed 64-bit millisecond value, a source string
  /// and an unsigned 64-bit millisecond value. All are proto3 scalars, where zero or the empty
  /// string means unset, and it uses the same parse, write, merge and compare pattern as the
  /// request above.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class MemoryMeasurement : pb::IMessage<MemoryMeasurement>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<MemoryMeasurement> _parser = new pb::MessageParser<MemoryMeasurement>(() => new MemoryMeasurement());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<MemoryMeasurement> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::SoldaZa.Contracts.V1.ProcessOptimizerReflection.Descriptor.MessageTypes[153]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MemoryMeasurement() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MemoryMeasurement(MemoryMeasurement other) : this() {
      // Every field is a value type or an immutable string, so plain assignment copies it fully.
      // Only the unknown-field set needs Clone.
      totalBytes_ = other.totalBytes_;
      availableBytes_ = other.availableBytes_;
      commitTotalBytes_ = other.commitTotalBytes_;
      commitLimitBytes_ = other.commitLimitBytes_;
      measuredUnixMs_ = other.measuredUnixMs_;
      source_ = other.source_;
      monotonicMs_ = other.monotonicMs_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MemoryMeasurement Clone() {
      return new MemoryMeasurement(this);
    }

    /// <summary>Field number for the "total_bytes" field.</summary>
    public const int TotalBytesFieldNumber = 1;
    /// <summary>
    /// A zero value is never written, so a counter that reads zero is indistinguishable from one
    /// that was never set.
    /// </summary>
    private ulong totalBytes_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong TotalBytes {
      get { return totalBytes_; }
      set {
        totalBytes_ = value;
      }
    }

    /// <summary>Field number for the "available_bytes" field.</summary>
    public const int AvailableBytesFieldNumber = 2;
    private ulong availableBytes_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong AvailableBytes {
      get { return availableBytes_; }
      set {
        availableBytes_ = value;
      }
    }

    /// <summary>Field number for the "commit_total_bytes" field.</summary>
    public const int CommitTotalBytesFieldNumber = 3;
    private ulong commitTotalBytes_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong CommitTotalBytes {
      get { return commitTotalBytes_; }
      set {
        commitTotalBytes_ = value;
      }
    }

    /// <summary>Field number for the "commit_limit_bytes" field.</summary>
    public const int CommitLimitBytesFieldNumber = 4;
    private ulong commitLimitBytes_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong CommitLimitBytes {
      get { return commitLimitBytes_; }
      set {
        commitLimitBytes_ = value;
      }
    }

    /// <summary>Field number for the "measured_unix_ms" field.</summary>
    public const int MeasuredUnixMsFieldNumber = 5;
    /// <summary>
    /// A signed int64 is encoded as a plain varint, not zigzag, so any negative value takes 10
    /// bytes on the wire.
    /// </summary>
    private long measuredUnixMs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long MeasuredUnixMs {
      get { return measuredUnixMs_; }
      set {
        measuredUnixMs_ = value;
      }
    }

    /// <summary>Field number for the "source" field.</summary>
    public const int SourceFieldNumber = 6;
    /// <summary>
    /// Starts as the empty string and can never become null, because the setter rejects null
    /// through CheckNotNull, which throws.
    /// </summary>
    private string source_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Source {
      get { return source_; }
      set {
        source_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "monotonic_ms" field.</summary>
    public const int MonotonicMsFieldNumber = 7;
    private ulong monotonicMs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong MonotonicMs {
      get { return monotonicMs_; }
      set {
        monotonicMs_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as MemoryMeasurement);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(MemoryMeasurement other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (TotalBytes != other.TotalBytes) return false;
      if (AvailableBytes != other.AvailableBytes) return false;
      if (CommitTotalBytes != other.CommitTotalBytes) return false;
      if (CommitLimitBytes != other.CommitLimitBytes) return false;
      if (MeasuredUnixMs != other.MeasuredUnixMs) return false;
      // The string operator compares by content, not by reference.
      if (Source != other.Source) return false;
      if (MonotonicMs != other.MonotonicMs) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (TotalBytes != 0UL) hash ^= TotalBytes.GetHashCode();
      if (AvailableBytes != 0UL) hash ^= AvailableBytes.GetHashCode();
      if (CommitTotalBytes != 0UL) hash ^= CommitTotalBytes.GetHashCode();
      if (CommitLimitBytes != 0UL) hash ^= CommitLimitBytes.GetHashCode();
      if (MeasuredUnixMs != 0L) hash ^= MeasuredUnixMs.GetHashCode();
      // An empty source contributes nothing, matching the writer, which also skips it.
      if (Source.Length != 0) hash ^= Source.GetHashCode();
      if (MonotonicMs != 0UL) hash ^= MonotonicMs.GetHashCode();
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
      if (TotalBytes != 0UL) {
        // Tags 8, 16, 24 and 32 are fields 1 to 4 with varint wire type 0. Tag 40 is field 5, tag
        // 50 is field 6 as length-delimited ((6 << 3) | 2), and tag 56 is field 7 as a varint.
        output.WriteRawTag(8);
        output.WriteUInt64(TotalBytes);
      }
      if (AvailableBytes != 0UL) {
        output.WriteRawTag(16);
        output.WriteUInt64(AvailableBytes);
      }
      if (CommitTotalBytes != 0UL) {
        output.WriteRawTag(24);
        output.WriteUInt64(CommitTotalBytes);
      }
      if (CommitLimitBytes != 0UL) {
        output.WriteRawTag(32);
        output.WriteUInt64(CommitLimitBytes);
      }
      if (MeasuredUnixMs != 0L) {
        output.WriteRawTag(40);
        output.WriteInt64(MeasuredUnixMs);
      }
      if (Source.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(Source);
      }
      if (MonotonicMs != 0UL) {
        output.WriteRawTag(56);
        output.WriteUInt64(MonotonicMs);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (TotalBytes != 0UL) {
        // A varint carries 7 bits per byte. For example, 2^33 needs 34 bits and so 5 bytes, which
        // with the tag byte makes 6.
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(TotalBytes);
      }
      if (AvailableBytes != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(AvailableBytes);
      }
      if (CommitTotalBytes != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(CommitTotalBytes);
      }
      if (CommitLimitBytes != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(CommitLimitBytes);
      }
      if (MeasuredUnixMs != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(MeasuredUnixMs);
      }
      if (Source.Length != 0) {
        // The string size covers the length prefix plus the UTF-8 bytes. For example, a
        // 4-character ASCII source costs 1 tag byte, 1 length byte and 4 bytes, or 6 in total.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Source);
      }
      if (MonotonicMs != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(MonotonicMs);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(MemoryMeasurement other) {
      // A null argument is a no-op. Each scalar is copied only when the other message's value is
      // nonzero or non-empty, so a zero or empty value there never resets a value here.
      if (other == null) {
        return;
      }
      if (other.TotalBytes != 0UL) {
        TotalBytes = other.TotalBytes;
      }
      if (other.AvailableBytes != 0UL) {
        AvailableBytes = other.AvailableBytes;
      }
      if (other.CommitTotalBytes != 0UL) {
        CommitTotalBytes = other.CommitTotalBytes;
      }
      if (other.CommitLimitBytes != 0UL) {
        CommitLimitBytes = other.CommitLimitBytes;
      }
      if (other.MeasuredUnixMs != 0L) {
        MeasuredUnixMs = other.MeasuredUnixMs;
      }
      if (other.Source.Length != 0) {
        Source = other.Source;
      }
      if (other.MonotonicMs != 0UL) {
        MonotonicMs = other.MonotonicMs;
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
      // The same loop as the request parser: a zero tag ends it, an end-group tag returns, and
      // unmatched tags go to the unknown-field set.
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            TotalBytes = input.ReadUInt64();
            break;
          }
          case 16: {
            AvailableBytes = input.ReadUInt64();
            break;
          }
          case 24: {
            CommitTotalBytes = input.ReadUInt64();
            break;
          }
          case 32: {
            CommitLimitBytes = input.ReadUInt64();
            break;
          }
          case 40: {
            MeasuredUnixMs = input.ReadInt64();
            break;
          }
          case 50: {
            // The value is assigned through the setter, and the runtime returns a non-null string,
            // so the never-null rule on the source still holds after parsing.
            Source = input.ReadString();
            break;
          }
          case 56: {
            MonotonicMs = input.ReadUInt64();
            break;
          }
        }
      }
    }
  }
}
