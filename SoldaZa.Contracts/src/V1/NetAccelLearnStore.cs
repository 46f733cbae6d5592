/*
 * Defines two protobuf message classes. One is a small record of two unsigned 32-bit numbers. The
 * other is a store that holds a list of NetAccelLearnedGame messages, one 64-bit number and a list
 * of those two-number records. Each class serializes through the IBufferMessage hooks: WriteTo and
 * MergeFrom(CodedInputStream) hand off to the protobuf library, which calls back into
 * InternalWriteTo and InternalMergeFrom. CalculateSize must count exactly the bytes
 * InternalWriteTo emits, because that size becomes the length prefix when a record is nested
 * inside the store. Zero scalars are neither written nor merged, and unrecognised tags are kept in
 * _unknownFields and written back after the known fields.
 */
using System;
using System.Diagnostics;
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
namespace SoldaZa.Contracts.V1 {
  #region Messages
  /// <summary>
  /// Record with field 1 RelayId and field 2 LegRttUs, both varint-encoded uint; the store keeps
  /// any number of them in its field-3 list. The DebuggerDisplay attribute shows the ToString JSON
  /// text in the debugger.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class NetAccelLegBaseline : pb::IMessage<NetAccelLegBaseline>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory gives an empty instance for bytes to be merged into, so every
    /// parsed message starts with both fields at zero.
    /// </summary>
    private static readonly pb::MessageParser<NetAccelLegBaseline> _parser = new pb::MessageParser<NetAccelLegBaseline>(() => new NetAccelLegBaseline());
    /// <summary>
    /// Holds fields whose tags the switch in InternalMergeFrom does not know; stays null until one
    /// is read or merged, which lets the null checks below skip it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public static pb::MessageParser<NetAccelLegBaseline> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up the descriptor by its position in the message list of
      // ProcessOptimizerReflection's file descriptor; the index has to match the order of messages
      // there, or reflection and JSON formatting would describe the wrong type.
      get { return global::SoldaZa.Contracts.V1.ProcessOptimizerReflection.Descriptor.MessageTypes[194]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public NetAccelLegBaseline() {
    }

    /// <summary>
    /// Copy constructor: the two uints are value copies, and the unknown set is cloned so that
    /// merging more unknown fields into the copy leaves the original unchanged.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public NetAccelLegBaseline(NetAccelLegBaseline other) : this() {
      relayId_ = other.relayId_;
      legRttUs_ = other.legRttUs_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public NetAccelLegBaseline Clone() {
      return new NetAccelLegBaseline(this);
    }

    /// <summary>Field number for the "relayId" field.</summary>
    public const int RelayIdFieldNumber = 1;
    /// <summary>
    /// Proto3 scalar with no presence: zero means both "not set" and "set to zero", and
    /// InternalWriteTo omits it from the output.
    /// </summary>
    private uint relayId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public uint RelayId {
      get { return relayId_; }
      set {
        relayId_ = value;
      }
    }

    /// <summary>Field number for the "legRttUs" field.</summary>
    public const int LegRttUsFieldNumber = 2;
    /// <summary>
    /// Same no-presence rule as relayId_; the setter accepts any uint, up to uint.MaxValue, without
    /// checks.
    /// </summary>
    private uint legRttUs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public uint LegRttUs {
      get { return legRttUs_; }
      set {
        legRttUs_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public override bool Equals(object other) {
      return Equals(other as NetAccelLegBaseline);
    }

    /// <summary>
    /// Value equality: true only when both scalars match and the unknown-field sets are equal, so a
    /// message that carried an unrecognised tag is unequal to one with the same known fields and no
    /// extras.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public bool Equals(NetAccelLegBaseline other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (RelayId != other.RelayId) return false;
      if (LegRttUs != other.LegRttUs) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// XOR of the non-zero field hashes over a seed of 1; skipping zeros keeps the hash consistent
    /// with Equals, since an unset field and a zero field compare equal. Example: RelayId 3 and
    /// LegRttUs 3 give 1 ^ 3 ^ 3 = 1, the same as an empty message, which is allowed because only
    /// equal messages must share a hash.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public override int GetHashCode() {
      int hash = 1;
      if (RelayId != 0) hash ^= RelayId.GetHashCode();
      if (LegRttUs != 0) hash ^= LegRttUs.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public override string ToString() {
      // Produces JSON text through the library's diagnostic formatter, which the DebuggerDisplay
      // attribute on the class also relies on.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public void WriteTo(pb::CodedOutputStream output) {
      // The library drives the write and calls back into InternalWriteTo below.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 8 is field 1 with wire type 0 (1 << 3 | 0), followed by the varint value; a zero value
      // is left out entirely.
      if (RelayId != 0) {
        output.WriteRawTag(8);
        output.WriteUInt32(RelayId);
      }
      if (LegRttUs != 0) {
        // Tag 16 is field 2 with wire type 0 (2 << 3 | 0).
        output.WriteRawTag(16);
        output.WriteUInt32(LegRttUs);
      }
      // Unknown fields go last, after the known fields in number order, so a parse-then-write
      // round trip keeps them.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    /// <summary>
    /// Mirrors InternalWriteTo byte for byte: one tag byte plus the varint length of each non-zero
    /// field, plus any unknown fields. Example: RelayId 300 needs a 2-byte varint because it is
    /// above 127, and LegRttUs 5 needs 1 byte, giving (1 + 2) + (1 + 1) = 5 bytes. If the two
    /// methods drifted apart, the length prefix written for this record inside a store would be
    /// wrong and parsing would misread what follows.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public int CalculateSize() {
      int size = 0;
      if (RelayId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(RelayId);
      }
      if (LegRttUs != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(LegRttUs);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Copies only non-zero scalars from other, so merging a message whose RelayId is 0 never
    /// clears an existing value; a null argument does nothing, and unknown fields from both sides
    /// are combined.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public void MergeFrom(NetAccelLegBaseline other) {
      if (other == null) {
        return;
      }
      if (other.RelayId != 0) {
        RelayId = other.RelayId;
      }
      if (other.LegRttUs != 0) {
        LegRttUs = other.LegRttUs;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public void MergeFrom(pb::CodedInputStream input) {
      // The library reads the bytes and calls InternalMergeFrom; fields are merged into the
      // current values instead of being reset first.
      input.ReadRawMessage(this);
    }

    /// <summary>
    /// Reads tags until ReadTag returns 0 at the end of input, so zero bytes of input leave every
    /// field at its current value. When a field number appears twice, the later value wins, because
    /// each case assigns rather than adds.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          // Any other tag, such as a field number not listed here or a known number with an
          // unexpected wire type, is saved with its payload into _unknownFields rather than
          // rejected.
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Tag 8 is field 1 as a varint; field 1 arriving with any other wire type gives a
          // different tag and goes to the default branch.
          case 8: {
            RelayId = input.ReadUInt32();
            break;
          }
          case 16: {
            LegRttUs = input.ReadUInt32();
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Top-level record: field 1 is a list of NetAccelLearnedGame messages, field 2 is the 64-bit
  /// NetworkFingerprint, and field 3 is the list of NetAccelLegBaseline records. Both lists belong
  /// to the instance, are created once and never replaced, so callers change them in place through
  /// the getters.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class NetAccelLearnStore : pb::IMessage<NetAccelLearnStore>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory yields an empty store, with both lists empty and the fingerprint
    /// at zero.
    /// </summary>
    private static readonly pb::MessageParser<NetAccelLearnStore> _parser = new pb::MessageParser<NetAccelLearnStore>(() => new NetAccelLearnStore());
    /// <summary>
    /// Unrecognised tags read into this store, kept so they can be written out again; null until
    /// the first one appears.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public static pb::MessageParser<NetAccelLearnStore> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public static pbr::MessageDescriptor Descriptor {
      // Same lookup as NetAccelLegBaseline.Descriptor at the next index; both indices have to stay
      // in step with the message order in the reflection file.
      get { return global::SoldaZa.Contracts.V1.ProcessOptimizerReflection.Descriptor.MessageTypes[195]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public NetAccelLearnStore() {
    }

    /// <summary>
    /// Copy constructor: each list is copied with RepeatedField.Clone, so adding to or removing
    /// from the copy's lists leaves this store's lists untouched; the fingerprint is a plain value
    /// copy.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public NetAccelLearnStore(NetAccelLearnStore other) : this() {
      games_ = other.games_.Clone();
      networkFingerprint_ = other.networkFingerprint_;
      legBaselines_ = other.legBaselines_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public NetAccelLearnStore Clone() {
      return new NetAccelLearnStore(this);
    }

    /// <summary>Field number for the "games" field.</summary>
    public const int GamesFieldNumber = 1;
    /// <summary>
    /// Codec for field 1: tag 10 is field number 1 with wire type 2 (1 &lt;&lt; 3 | 2). Each game
    /// is written as its own tag, a length and the nested message bytes, and is parsed back with
    /// NetAccelLearnedGame.Parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::SoldaZa.Contracts.V1.NetAccelLearnedGame> _repeated_games_codec
        = pb::FieldCodec.ForMessage(10, global::SoldaZa.Contracts.V1.NetAccelLearnedGame.Parser);
    /// <summary>
    /// Readonly, so the list is never null and the Games property can hand it out without a setter.
    /// </summary>
    private readonly pbc::RepeatedField<global::SoldaZa.Contracts.V1.NetAccelLearnedGame> games_ = new pbc::RepeatedField<global::SoldaZa.Contracts.V1.NetAccelLearnedGame>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public pbc::RepeatedField<global::SoldaZa.Contracts.V1.NetAccelLearnedGame> Games {
      get { return games_; }
    }

    /// <summary>Field number for the "networkFingerprint" field.</summary>
    public const int NetworkFingerprintFieldNumber = 2;
    /// <summary>
    /// No presence: zero is both the default and "unset", and it is not written.
    /// </summary>
    private ulong networkFingerprint_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public ulong NetworkFingerprint {
      get { return networkFingerprint_; }
      set {
        networkFingerprint_ = value;
      }
    }

    /// <summary>Field number for the "legBaselines" field.</summary>
    public const int LegBaselinesFieldNumber = 3;
    /// <summary>
    /// Codec for field 3: tag 26 is 3 &lt;&lt; 3 | 2, one length-delimited entry per
    /// NetAccelLegBaseline, whose length comes from that record's CalculateSize.
    /// </summary>
    private static readonly pb::FieldCodec<global::SoldaZa.Contracts.V1.NetAccelLegBaseline> _repeated_legBaselines_codec
        = pb::FieldCodec.ForMessage(26, global::SoldaZa.Contracts.V1.NetAccelLegBaseline.Parser);
    /// <summary>
    /// Same ownership rule as games_: created here and never swapped out.
    /// </summary>
    private readonly pbc::RepeatedField<global::SoldaZa.Contracts.V1.NetAccelLegBaseline> legBaselines_ = new pbc::RepeatedField<global::SoldaZa.Contracts.V1.NetAccelLegBaseline>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public pbc::RepeatedField<global::SoldaZa.Contracts.V1.NetAccelLegBaseline> LegBaselines {
      get { return legBaselines_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public override bool Equals(object other) {
      return Equals(other as NetAccelLearnStore);
    }

    /// <summary>
    /// Lists compare element by element in order, so the same records in another order make two
    /// stores unequal; the fingerprint and unknown fields must also match.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public bool Equals(NetAccelLearnStore other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if(!games_.Equals(other.games_)) return false;
      if (NetworkFingerprint != other.NetworkFingerprint) return false;
      if(!legBaselines_.Equals(other.legBaselines_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Lists always enter the hash, even when empty, while the fingerprint is left out at zero like
    /// the scalars of NetAccelLegBaseline; equal stores therefore get equal hashes.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public override int GetHashCode() {
      int hash = 1;
      hash ^= games_.GetHashCode();
      if (NetworkFingerprint != 0UL) hash ^= NetworkFingerprint.GetHashCode();
      hash ^= legBaselines_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Writes each game as tag 10, its length and its bytes, in list order; an empty list writes
      // nothing.
      games_.WriteTo(ref output, _repeated_games_codec);
      // Tag 16 is field 2 as a varint; a fingerprint with its top bit set takes the full 10 varint
      // bytes, 11 with the tag.
      if (NetworkFingerprint != 0UL) {
        output.WriteRawTag(16);
        output.WriteUInt64(NetworkFingerprint);
      }
      // Baselines follow, one tag-26 entry per element, and then any unknown fields.
      legBaselines_.WriteTo(ref output, _repeated_legBaselines_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    /// <summary>
    /// Must sum the same parts InternalWriteTo writes; only the total matters. Example: one
    /// baseline of 5 bytes adds 1 tag byte, 1 length byte and 5 bytes, so 7, and a fingerprint of 1
    /// adds 1 + 1 = 2, so a store with no games totals 9.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public int CalculateSize() {
      int size = 0;
      size += games_.CalculateSize(_repeated_games_codec);
      if (NetworkFingerprint != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(NetworkFingerprint);
      }
      size += legBaselines_.CalculateSize(_repeated_legBaselines_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Appends other's games and baselines after the existing ones instead of matching them up, so
    /// merging the same store twice doubles both lists; the fingerprint is taken from other only
    /// when it is non-zero, and a null argument does nothing.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public void MergeFrom(NetAccelLearnStore other) {
      if (other == null) {
        return;
      }
      games_.Add(other.games_);
      if (other.NetworkFingerprint != 0UL) {
        NetworkFingerprint = other.NetworkFingerprint;
      }
      legBaselines_.Add(other.legBaselines_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    public void MergeFrom(pb::CodedInputStream input) {
      // The library calls InternalMergeFrom; existing list entries are kept and parsed ones are
      // appended after them.
      input.ReadRawMessage(this);
    }

    /// <summary>
    /// Reads until the end of input. Entries for the two lists may be interleaved on the wire and
    /// are appended to their own list in the order met, while a repeated fingerprint tag keeps the
    /// last value.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code; proto3 default-instance field names are upper-CamelCase by protoc convention and preserved byte-identical.")]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Parses one length-delimited game for each tag 10 and appends it.
            games_.AddEntriesFrom(ref input, _repeated_games_codec);
            break;
          }
          case 16: {
            NetworkFingerprint = input.ReadUInt64();
            break;
          }
          case 26: {
            // Same for baselines: each tag 26 carries one NetAccelLegBaseline, parsed by that
            // class's own InternalMergeFrom.
            legBaselines_.AddEntriesFrom(ref input, _repeated_legBaselines_codec);
            break;
          }
        }
      }
    }
  }
  #endregion

}
