/*
 * Defines two protocol-buffer message classes: NetAccelLearnedGame holds a process name, a
 * last-seen time and a list of NetAccelLearnedPrefix entries, and each NetAccelLearnedPrefix holds
 * numeric fields, a verdict enum, a list of NetAccelLearnedRelayTerm messages and a list of uint
 * values. WriteTo and MergeFrom(CodedInputStream) pass the message to the Google.Protobuf library,
 * which calls back into InternalWriteTo and InternalMergeFrom through IBufferMessage.
 * CalculateSize has to add up exactly what InternalWriteTo emits, field by field. Scalar fields
 * equal to their default are not written, except user_relay_id, whose presence is tracked in a bit
 * of _hasBits0. Fields with unrecognised tags are kept in _unknownFields so they survive a
 * read-and-write round trip.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace SoldaZa.Contracts.V1 {

#region Messages
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class NetAccelLearnedPrefix : pb::IMessage<NetAccelLearnedPrefix>
    , pb::IBufferMessage
{
  /// <summary>
  /// One shared parser whose factory calls the parameterless constructor, so OnConstruction runs
  /// for every parsed instance.
  /// </summary>
  private static readonly pb::MessageParser<NetAccelLearnedPrefix> _parser = new pb::MessageParser<NetAccelLearnedPrefix>(() => new NetAccelLearnedPrefix());
  /// <summary>
  /// Stays null until InternalMergeFrom meets a tag it does not handle; whatever it collects is
  /// written back after the known fields and counted in size, equality and hash.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;
  /// <summary>
  /// Presence bits for fields with explicit presence; only bit 0 (mask 1) is used, and it records
  /// whether UserRelayId was set.
  /// </summary>
  private int _hasBits0;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<NetAccelLearnedPrefix> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 192 selects this type in the file descriptor's message list; JsonFormatter in ToString
    // reads fields through this descriptor, so the index has to match the order of messages in
    // ProcessOptimizerReflection.
    get { return global::SoldaZa.Contracts.V1.ProcessOptimizerReflection.Descriptor.MessageTypes[192]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public NetAccelLearnedPrefix() {
    // OnConstruction is a partial method; if no other part of the class implements it, the call is
    // removed at build time.
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public NetAccelLearnedPrefix(NetAccelLearnedPrefix other) : this() {
    // Copying _hasBits0 carries the presence of UserRelayId, so the copy reports HasUserRelayId
    // exactly as the source does.
    _hasBits0 = other._hasBits0;
    prefix_ = other.prefix_;
    lastIp_ = other.lastIp_;
    firstSeenUnixMs_ = other.firstSeenUnixMs_;
    lastSeenUnixMs_ = other.lastSeenUnixMs_;
    sessionCount_ = other.sessionCount_;
    directRttUs_ = other.directRttUs_;
    verdict_ = other.verdict_;
    verdictRelayId_ = other.verdictRelayId_;
    // The repeated fields are cloned rather than shared, so adding to or removing from the copy's
    // lists leaves the source's lists unchanged.
    terms_ = other.terms_.Clone();
    carriedSessions_ = other.carriedSessions_;
    knownIps_ = other.knownIps_.Clone();
    userRelayId_ = other.userRelayId_;
    // UnknownFieldSet.Clone accepts a null set, so a source with no unknown fields yields a copy
    // with none.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public NetAccelLearnedPrefix Clone() {
    return new NetAccelLearnedPrefix(this);
  }

  /// <summary>Field number for the "prefix" field.</summary>
  public const int PrefixFieldNumber = 1;
  /// <summary>
  /// A proto3 scalar with no presence tracking: 0 means both "unset" and "zero", and a 0 is never
  /// written to the wire.
  /// </summary>
  private uint prefix_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint Prefix {
    get { return prefix_; }
    set {
      prefix_ = value;
    }
  }

  /// <summary>Field number for the "last_ip" field.</summary>
  public const int LastIpFieldNumber = 2;
  private uint lastIp_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint LastIp {
    get { return lastIp_; }
    set {
      lastIp_ = value;
    }
  }

  /// <summary>Field number for the "first_seen_unix_ms" field.</summary>
  public const int FirstSeenUnixMsFieldNumber = 3;
  private long firstSeenUnixMs_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long FirstSeenUnixMs {
    get { return firstSeenUnixMs_; }
    set {
      firstSeenUnixMs_ = value;
    }
  }

  /// <summary>Field number for the "last_seen_unix_ms" field.</summary>
  public const int LastSeenUnixMsFieldNumber = 4;
  private long lastSeenUnixMs_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long LastSeenUnixMs {
    get { return lastSeenUnixMs_; }
    set {
      lastSeenUnixMs_ = value;
    }
  }

  /// <summary>Field number for the "session_count" field.</summary>
  public const int SessionCountFieldNumber = 5;
  private uint sessionCount_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint SessionCount {
    get { return sessionCount_; }
    set {
      sessionCount_ = value;
    }
  }

  /// <summary>Field number for the "direct_rtt_us" field.</summary>
  public const int DirectRttUsFieldNumber = 6;
  private uint directRttUs_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint DirectRttUs {
    get { return directRttUs_; }
    set {
      directRttUs_ = value;
    }
  }

  /// <summary>Field number for the "verdict" field.</summary>
  public const int VerdictFieldNumber = 7;
  /// <summary>
  /// Starts at Unspecified, the enum's zero value, which InternalWriteTo and MergeFrom treat as
  /// "not set".
  /// </summary>
  private global::SoldaZa.Contracts.V1.NetAccelLearnedVerdict verdict_ = global::SoldaZa.Contracts.V1.NetAccelLearnedVerdict.Unspecified;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public global::SoldaZa.Contracts.V1.NetAccelLearnedVerdict Verdict {
    get { return verdict_; }
    set {
      verdict_ = value;
    }
  }

  /// <summary>Field number for the "verdict_relay_id" field.</summary>
  public const int VerdictRelayIdFieldNumber = 8;
  private uint verdictRelayId_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint VerdictRelayId {
    get { return verdictRelayId_; }
    set {
      verdictRelayId_ = value;
    }
  }

  /// <summary>Field number for the "terms" field.</summary>
  public const int TermsFieldNumber = 9;
  /// <summary>
  /// Tag 74 is field 9 shifted left by 3 with wire type 2 (length-delimited), so each term is
  /// written as a nested message with its own length prefix.
  /// </summary>
  private static readonly pb::FieldCodec<global::SoldaZa.Contracts.V1.NetAccelLearnedRelayTerm> _repeated_terms_codec
      = pb::FieldCodec.ForMessage(74, global::SoldaZa.Contracts.V1.NetAccelLearnedRelayTerm.Parser);
  /// <summary>
  /// Readonly and exposed without a setter: callers change the list's contents but cannot replace
  /// the list, so it is never null.
  /// </summary>
  private readonly pbc::RepeatedField<global::SoldaZa.Contracts.V1.NetAccelLearnedRelayTerm> terms_ = new pbc::RepeatedField<global::SoldaZa.Contracts.V1.NetAccelLearnedRelayTerm>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public pbc::RepeatedField<global::SoldaZa.Contracts.V1.NetAccelLearnedRelayTerm> Terms {
    get { return terms_; }
  }

  /// <summary>Field number for the "carried_sessions" field.</summary>
  public const int CarriedSessionsFieldNumber = 10;
  private uint carriedSessions_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint CarriedSessions {
    get { return carriedSessions_; }
    set {
      carriedSessions_ = value;
    }
  }

  /// <summary>Field number for the "known_ips" field.</summary>
  public const int KnownIpsFieldNumber = 11;
  /// <summary>
  /// Tag 90 is field 11 with wire type 2, so the values are written packed: one tag, one length,
  /// then all varints back to back.
  /// </summary>
  private static readonly pb::FieldCodec<uint> _repeated_knownIps_codec
      = pb::FieldCodec.ForUInt32(90);
  private readonly pbc::RepeatedField<uint> knownIps_ = new pbc::RepeatedField<uint>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public pbc::RepeatedField<uint> KnownIps {
    get { return knownIps_; }
  }

  /// <summary>Field number for the "user_relay_id" field.</summary>
  public const int UserRelayIdFieldNumber = 12;
  /// <summary>
  /// Value the getter returns while bit 0 of _hasBits0 is clear, regardless of what userRelayId_
  /// holds.
  /// </summary>
  private readonly static uint UserRelayIdDefaultValue = 0;

  private uint userRelayId_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint UserRelayId {
    // Reading depends on the presence bit: after ClearUserRelayId the getter returns 0 even though
    // userRelayId_ still holds the old number.
    get { if ((_hasBits0 & 1) != 0) { return userRelayId_; } else { return UserRelayIdDefaultValue; } }
    set {
      // The bit is set on every assignment, including an assignment of 0, so an explicit 0 is
      // still written to the wire.
      _hasBits0 |= 1;
      userRelayId_ = value;
    }
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasUserRelayId {
    get { return (_hasBits0 & 1) != 0; }
  }
  /// <summary>
  /// Only the presence bit is cleared; the stored value is left in place but hidden by the getter
  /// until the next assignment.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearUserRelayId() {
    _hasBits0 &= ~1;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as NetAccelLearnedPrefix);
  }

  /// <summary>
  /// Compares fields one at a time and returns false at the first difference; UserRelayId is
  /// compared through its getter, so an unset field reads as 0.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(NetAccelLearnedPrefix other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (Prefix != other.Prefix) return false;
    if (LastIp != other.LastIp) return false;
    if (FirstSeenUnixMs != other.FirstSeenUnixMs) return false;
    if (LastSeenUnixMs != other.LastSeenUnixMs) return false;
    if (SessionCount != other.SessionCount) return false;
    if (DirectRttUs != other.DirectRttUs) return false;
    if (Verdict != other.Verdict) return false;
    if (VerdictRelayId != other.VerdictRelayId) return false;
    // RepeatedField equality compares elements in order, so two lists holding the same terms in a
    // different order are unequal.
    if(!terms_.Equals(other.terms_)) return false;
    if (CarriedSessions != other.CarriedSessions) return false;
    if(!knownIps_.Equals(other.knownIps_)) return false;
    if (UserRelayId != other.UserRelayId) return false;
    // The static object.Equals returns true when both unknown-field sets are null.
    return Equals(_unknownFields, other._unknownFields);
  }

  /// <summary>
  /// Starts from 1 and XORs in the hash of each scalar that differs from its default; the two lists
  /// are always mixed in, and an empty list contributes its own hash.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    if (Prefix != 0) hash ^= Prefix.GetHashCode();
    if (LastIp != 0) hash ^= LastIp.GetHashCode();
    if (FirstSeenUnixMs != 0L) hash ^= FirstSeenUnixMs.GetHashCode();
    if (LastSeenUnixMs != 0L) hash ^= LastSeenUnixMs.GetHashCode();
    if (SessionCount != 0) hash ^= SessionCount.GetHashCode();
    if (DirectRttUs != 0) hash ^= DirectRttUs.GetHashCode();
    if (Verdict != global::SoldaZa.Contracts.V1.NetAccelLearnedVerdict.Unspecified) hash ^= Verdict.GetHashCode();
    if (VerdictRelayId != 0) hash ^= VerdictRelayId.GetHashCode();
    hash ^= terms_.GetHashCode();
    if (CarriedSessions != 0) hash ^= CarriedSessions.GetHashCode();
    hash ^= knownIps_.GetHashCode();
    // Gated on the presence bit rather than on the value, matching InternalWriteTo.
    if (HasUserRelayId) hash ^= UserRelayId.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    // Produces the JSON form of the message for debugging, which is also what the DebuggerDisplay
    // attribute shows.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // WriteRawMessage calls back into InternalWriteTo below, so all encoding logic lives there.
    output.WriteRawMessage(this);
  }
  /// <summary>
  /// Writes fields in ascending field number. Each raw tag is the field number shifted left by 3 OR
  /// the wire type; for example, Prefix uses (1 &lt;&lt; 3) | 0 = 8, a varint.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (Prefix != 0) {
      output.WriteRawTag(8);
      output.WriteUInt32(Prefix);
    }
    if (LastIp != 0) {
      output.WriteRawTag(16);
      output.WriteUInt32(LastIp);
    }
    if (FirstSeenUnixMs != 0L) {
      output.WriteRawTag(24);
      // Int64 values are written as plain varints, so a negative timestamp takes ten bytes.
      output.WriteInt64(FirstSeenUnixMs);
    }
    if (LastSeenUnixMs != 0L) {
      output.WriteRawTag(32);
      output.WriteInt64(LastSeenUnixMs);
    }
    if (SessionCount != 0) {
      output.WriteRawTag(40);
      output.WriteUInt32(SessionCount);
    }
    if (DirectRttUs != 0) {
      output.WriteRawTag(48);
      output.WriteUInt32(DirectRttUs);
    }
    if (Verdict != global::SoldaZa.Contracts.V1.NetAccelLearnedVerdict.Unspecified) {
      output.WriteRawTag(56);
      // The enum is written as its int value, so values outside the declared members are still
      // written.
      output.WriteEnum((int) Verdict);
    }
    if (VerdictRelayId != 0) {
      output.WriteRawTag(64);
      output.WriteUInt32(VerdictRelayId);
    }
    // Writes each term under tag 74 with its length; an empty list writes nothing.
    terms_.WriteTo(ref output, _repeated_terms_codec);
    if (CarriedSessions != 0) {
      output.WriteRawTag(80);
      output.WriteUInt32(CarriedSessions);
    }
    knownIps_.WriteTo(ref output, _repeated_knownIps_codec);
    // Unlike the other scalars, this is written whenever the presence bit is set: UserRelayId set
    // to 0 writes tag 96 followed by one zero byte, two bytes in total.
    if (HasUserRelayId) {
      output.WriteRawTag(96);
      output.WriteUInt32(UserRelayId);
    }
    if (_unknownFields != null) {
      // Unknown fields are appended after all known fields, in the order they were read.
      _unknownFields.WriteTo(ref output);
    }
  }

  /// <summary>
  /// Has to sum exactly the bytes InternalWriteTo emits. Every field number here is at most 15, so
  /// each tag fits in one byte, hence the 1 + ... terms; for example, Prefix = 300 needs a 2-byte
  /// varint, giving 3 bytes.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (Prefix != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(Prefix);
    }
    if (LastIp != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(LastIp);
    }
    if (FirstSeenUnixMs != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(FirstSeenUnixMs);
    }
    if (LastSeenUnixMs != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(LastSeenUnixMs);
    }
    if (SessionCount != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(SessionCount);
    }
    if (DirectRttUs != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(DirectRttUs);
    }
    if (Verdict != global::SoldaZa.Contracts.V1.NetAccelLearnedVerdict.Unspecified) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Verdict);
    }
    if (VerdictRelayId != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(VerdictRelayId);
    }
    // The codec's size includes each element's tag, its length prefix and its body; for the packed
    // uints it is one tag, the length varint and the packed data.
    size += terms_.CalculateSize(_repeated_terms_codec);
    if (CarriedSessions != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(CarriedSessions);
    }
    size += knownIps_.CalculateSize(_repeated_knownIps_codec);
    if (HasUserRelayId) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(UserRelayId);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  /// <summary>
  /// Overwrites a scalar only when the other side's value is not the default, so merging can never
  /// reset a field to 0; a null argument is ignored.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(NetAccelLearnedPrefix other) {
    if (other == null) {
      return;
    }
    if (other.Prefix != 0) {
      Prefix = other.Prefix;
    }
    if (other.LastIp != 0) {
      LastIp = other.LastIp;
    }
    if (other.FirstSeenUnixMs != 0L) {
      FirstSeenUnixMs = other.FirstSeenUnixMs;
    }
    if (other.LastSeenUnixMs != 0L) {
      LastSeenUnixMs = other.LastSeenUnixMs;
    }
    if (other.SessionCount != 0) {
      SessionCount = other.SessionCount;
    }
    if (other.DirectRttUs != 0) {
      DirectRttUs = other.DirectRttUs;
    }
    if (other.Verdict != global::SoldaZa.Contracts.V1.NetAccelLearnedVerdict.Unspecified) {
      Verdict = other.Verdict;
    }
    if (other.VerdictRelayId != 0) {
      VerdictRelayId = other.VerdictRelayId;
    }
    // Lists are appended, not matched or de-duplicated, so merging the same message twice doubles
    // its terms and known IPs.
    terms_.Add(other.terms_);
    if (other.CarriedSessions != 0) {
      CarriedSessions = other.CarriedSessions;
    }
    knownIps_.Add(other.knownIps_);
    // Uses the other message's presence bit, so an explicit 0 is carried over and marks this field
    // as present too.
    if (other.HasUserRelayId) {
      UserRelayId = other.UserRelayId;
    }
    // Merges the other message's unknown fields into this one's, creating the set if this side had
    // none.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // ReadRawMessage calls back into InternalMergeFrom, which holds all decoding logic.
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input or at the current length limit, which ends the
    // loop for both top-level and nested messages.
    while ((tag = input.ReadTag()) != 0) {
    if ((tag & 7) == 4) {
      // Abort reading if we find an end-group tag, as grouped wire types are not supported.
      return;
    }
    // The switch keys on the full tag, so a known field number arriving with an unexpected wire
    // type falls to default and is stored as an unknown field.
    switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          // A scalar that appears more than once keeps its last value, as the protobuf rules
          // require.
          Prefix = input.ReadUInt32();
          break;
        }
        case 16: {
          LastIp = input.ReadUInt32();
          break;
        }
        case 24: {
          FirstSeenUnixMs = input.ReadInt64();
          break;
        }
        case 32: {
          LastSeenUnixMs = input.ReadInt64();
          break;
        }
        case 40: {
          SessionCount = input.ReadUInt32();
          break;
        }
        case 48: {
          DirectRttUs = input.ReadUInt32();
          break;
        }
        case 56: {
          // The raw int is cast without a range check, so numbers the enum does not declare are
          // kept as they are and written back unchanged.
          Verdict = (global::SoldaZa.Contracts.V1.NetAccelLearnedVerdict) input.ReadEnum();
          break;
        }
        case 64: {
          VerdictRelayId = input.ReadUInt32();
          break;
        }
        case 74: {
          // Each occurrence of tag 74 appends one term parsed from its length-delimited bytes.
          terms_.AddEntriesFrom(ref input, _repeated_terms_codec);
          break;
        }
        case 80: {
          CarriedSessions = input.ReadUInt32();
          break;
        }
        // Field 11 is accepted both packed (90, wire type 2) and as single varints (88 = (11 << 3)
        // | 0), so data in either encoding is read into the same list.
        case 90:
        case 88: {
          knownIps_.AddEntriesFrom(ref input, _repeated_knownIps_codec);
          break;
        }
        case 96: {
          // Assigning through the property sets the presence bit, so a parsed 0 still makes
          // HasUserRelayId true.
          UserRelayId = input.ReadUInt32();
          break;
        }
      }
    }
  }

}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class NetAccelLearnedGame : pb::IMessage<NetAccelLearnedGame>
    , pb::IBufferMessage
{
  /// <summary>
  /// Shared parser that builds empty NetAccelLearnedGame instances for ParseFrom calls and for the
  /// codec that reads nested games.
  /// </summary>
  private static readonly pb::MessageParser<NetAccelLearnedGame> _parser = new pb::MessageParser<NetAccelLearnedGame>(() => new NetAccelLearnedGame());
  /// <summary>
  /// Holds fields with unrecognised tags until the message is written again; null while there are
  /// none.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<NetAccelLearnedGame> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 193 picks this message's descriptor from the same file-level list used by
    // NetAccelLearnedPrefix.
    get { return global::SoldaZa.Contracts.V1.ProcessOptimizerReflection.Descriptor.MessageTypes[193]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public NetAccelLearnedGame() {
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public NetAccelLearnedGame(NetAccelLearnedGame other) : this() {
    // This message has no presence bits, so only the three fields and the unknown set are copied;
    // the prefix list is cloned so the copy's list is independent.
    processName_ = other.processName_;
    lastSeenUnixMs_ = other.lastSeenUnixMs_;
    prefixes_ = other.prefixes_.Clone();
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public NetAccelLearnedGame Clone() {
    return new NetAccelLearnedGame(this);
  }

  /// <summary>Field number for the "process_name" field.</summary>
  public const int ProcessNameFieldNumber = 1;
  /// <summary>
  /// Starts as an empty string and the setter rejects null, so ProcessName is never null and the
  /// .Length checks below are valid.
  /// </summary>
  private string processName_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string ProcessName {
    get { return processName_; }
    set {
      // CheckNotNull throws ArgumentNullException on null; an empty string is allowed and counts
      // as "unset".
      processName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "last_seen_unix_ms" field.</summary>
  public const int LastSeenUnixMsFieldNumber = 2;
  private long lastSeenUnixMs_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long LastSeenUnixMs {
    get { return lastSeenUnixMs_; }
    set {
      lastSeenUnixMs_ = value;
    }
  }

  /// <summary>Field number for the "prefixes" field.</summary>
  public const int PrefixesFieldNumber = 3;
  /// <summary>
  /// Tag 26 is field 3 with wire type 2, so each NetAccelLearnedPrefix is nested with its own
  /// length prefix, and its size comes from that message's CalculateSize.
  /// </summary>
  private static readonly pb::FieldCodec<global::SoldaZa.Contracts.V1.NetAccelLearnedPrefix> _repeated_prefixes_codec
      = pb::FieldCodec.ForMessage(26, global::SoldaZa.Contracts.V1.NetAccelLearnedPrefix.Parser);
  private readonly pbc::RepeatedField<global::SoldaZa.Contracts.V1.NetAccelLearnedPrefix> prefixes_ = new pbc::RepeatedField<global::SoldaZa.Contracts.V1.NetAccelLearnedPrefix>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public pbc::RepeatedField<global::SoldaZa.Contracts.V1.NetAccelLearnedPrefix> Prefixes {
    get { return prefixes_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as NetAccelLearnedGame);
  }

  /// <summary>
  /// Process names are compared with the string != operator, which is ordinal and case-sensitive.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(NetAccelLearnedGame other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (ProcessName != other.ProcessName) return false;
    if (LastSeenUnixMs != other.LastSeenUnixMs) return false;
    // Prefix entries are compared in order using NetAccelLearnedPrefix.Equals.
    if(!prefixes_.Equals(other.prefixes_)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  /// <summary>
  /// Skips empty and zero fields the same way InternalWriteTo does; the prefix list's hash is
  /// always mixed in.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    if (ProcessName.Length != 0) hash ^= ProcessName.GetHashCode();
    if (LastSeenUnixMs != 0L) hash ^= LastSeenUnixMs.GetHashCode();
    hash ^= prefixes_.GetHashCode();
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
    if (ProcessName.Length != 0) {
      // Tag 10 is field 1 with wire type 2; the string is written as a length followed by its
      // UTF-8 bytes.
      output.WriteRawTag(10);
      output.WriteString(ProcessName);
    }
    if (LastSeenUnixMs != 0L) {
      output.WriteRawTag(16);
      output.WriteInt64(LastSeenUnixMs);
    }
    // Each prefix entry is written through its own InternalWriteTo, nested under tag 26.
    prefixes_.WriteTo(ref output, _repeated_prefixes_codec);
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  /// <summary>
  /// ComputeStringSize includes the length prefix and the UTF-8 bytes; for example, "abc" adds 1
  /// for the tag, 1 for the length and 3 for the bytes, 5 in total.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (ProcessName.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ProcessName);
    }
    if (LastSeenUnixMs != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(LastSeenUnixMs);
    }
    size += prefixes_.CalculateSize(_repeated_prefixes_codec);
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  /// <summary>
  /// A non-empty name and a non-zero time overwrite; prefixes are appended without matching on
  /// Prefix, so the same prefix can appear twice after a merge.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(NetAccelLearnedGame other) {
    if (other == null) {
      return;
    }
    if (other.ProcessName.Length != 0) {
      ProcessName = other.ProcessName;
    }
    if (other.LastSeenUnixMs != 0L) {
      LastSeenUnixMs = other.LastSeenUnixMs;
    }
    prefixes_.Add(other.prefixes_);
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // Same loop as in NetAccelLearnedPrefix: it stops at tag 0 and returns early on an end-group
    // tag.
    while ((tag = input.ReadTag()) != 0) {
    if ((tag & 7) == 4) {
      // Abort reading if we find an end-group tag, as grouped wire types are not supported.
      return;
    }
    switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 10: {
          // ReadString decodes length-prefixed UTF-8; a value that appears more than once keeps
          // the last one.
          ProcessName = input.ReadString();
          break;
        }
        case 16: {
          LastSeenUnixMs = input.ReadInt64();
          break;
        }
        case 26: {
          // Each tag 26 record is parsed into a new NetAccelLearnedPrefix and appended, so the
          // entries keep the order they had on the wire.
          prefixes_.AddEntriesFrom(ref input, _repeated_prefixes_codec);
          break;
        }
      }
    }
  }

}

#endregion

}

#endregion Designer generated code
