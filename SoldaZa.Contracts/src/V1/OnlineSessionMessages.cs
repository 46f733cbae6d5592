/*
 * Defines three protobuf message types for the online-session contract: one with no fields, one
 * with four scalar fields, and one with scalars, a nested ProcessRef and two repeated message
 * lists. Each type follows the same cycle. The public WriteTo and MergeFrom(CodedInputStream) hand
 * off to Google.Protobuf, which calls back into the explicit IBufferMessage.InternalWriteTo and
 * InternalMergeFrom, where tags are written and read. Fields left at their default value are
 * skipped by Equals-adjacent hashing, by size calculation and by serialization. Tags the code does
 * not recognise are kept in an UnknownFieldSet, so they survive a parse, clone, merge and
 * re-serialize cycle.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace SoldaZa.Contracts.V1;

/// <summary>
/// Message with no declared fields, so its whole content is whatever unknown fields arrive on the
/// wire; a freshly built instance serializes to zero bytes and equals any other empty instance.
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public sealed class DetachOnlineSessionRequest : IMessage<DetachOnlineSessionRequest>, IEquatable<DetachOnlineSessionRequest>,
    IDeepCloneable<DetachOnlineSessionRequest>, IBufferMessage {
    /// <summary>
    /// Shared parser that creates a blank instance per parse and then fills it through MergeFrom,
    /// so parsing and merging follow the same code path.
    /// </summary>
    private static readonly MessageParser<DetachOnlineSessionRequest> _parser =
        new MessageParser<DetachOnlineSessionRequest>(() => new DetachOnlineSessionRequest());

    /// <summary>
    /// Stays null until an unrecognised tag is read or merged in; every member that touches it is
    /// null-aware, so a null here means "no unknown data".
    /// </summary>
    private UnknownFieldSet _unknownFields;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageParser<DetachOnlineSessionRequest> Parser => _parser;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => ProcessOptimizerReflection.Descriptor.MessageTypes[32];

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public DetachOnlineSessionRequest() {
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public DetachOnlineSessionRequest(DetachOnlineSessionRequest other) : this() {
        // The copy gets its own unknown-field set rather than sharing the source's, so later
        // merges into the clone leave the original unchanged.
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public DetachOnlineSessionRequest Clone() => new DetachOnlineSessionRequest(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override bool Equals(object other) => Equals(other as DetachOnlineSessionRequest);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public bool Equals(DetachOnlineSessionRequest other) {
        if (ReferenceEquals(other, null)) return false;
        if (ReferenceEquals(other, this)) return true;
        // Object.Equals handles the case where both sets are null, so two empty messages compare
        // equal.
        return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override int GetHashCode() {
        int hash = 1;
        // Hash starts at 1 and XORs in only present parts, so every empty instance hashes to 1,
        // which keeps the hash consistent with Equals.
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output) {
        // WriteRawMessage routes back into InternalWriteTo below; the two must produce exactly the
        // bytes counted by CalculateSize.
        output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output) {
        // With no known fields, output consists only of stored unknown fields, written back in the
        // form they were read.
        _unknownFields?.WriteTo(ref output);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public int CalculateSize() {
        int size = 0;
        // Must agree byte for byte with InternalWriteTo, because an enclosing message writes this
        // number as the length prefix before the body.
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(DetachOnlineSessionRequest other) {
        if (other == null) return;
        // A null source is ignored; otherwise the unknown fields of both messages are combined
        // into this instance's set, creating it if needed.
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input) {
        // ReadRawMessage drives InternalMergeFrom; fields are merged into the current state, not
        // replacing it, so reuse on a non-empty instance accumulates data.
        input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input) {
        uint tag;
        while ((tag = input.ReadTag()) != 0) {
            // Wire type 4 marks the end of a group, so the loop stops here when this message is
            // read as a group; a tag of 0 ends the loop at the end of the input.
            if ((tag & 7) == 4) return;
            // Every tag lands here because there are no declared fields, so the full field,
            // including its payload, is consumed and kept.
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
        }
    }
}

/// <summary>
/// Request carrying four scalar fields that use proto3 defaults: false, 0 and empty string mean
/// "not set" and are never written to the wire.
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public sealed class GetOnlineLicenseStatusRequest : IMessage<GetOnlineLicenseStatusRequest>, IEquatable<GetOnlineLicenseStatusRequest>,
    IDeepCloneable<GetOnlineLicenseStatusRequest>, IBufferMessage {
    private static readonly MessageParser<GetOnlineLicenseStatusRequest> _parser =
        new MessageParser<GetOnlineLicenseStatusRequest>(() => new GetOnlineLicenseStatusRequest());

    /// <summary>
    /// Wire tags below come from these numbers as (field number &lt;&lt; 3) | wire type, e.g. field
    /// 4 as a length-delimited string gives 4 &lt;&lt; 3 | 2 = 34, and field 2 as a varint gives
    /// 16.
    /// </summary>
    public const int RetryConnectionFieldNumber = 1;
    public const int AfterRevisionFieldNumber = 2;
    public const int WaitMsFieldNumber = 3;
    public const int ObservedServiceInstanceIdFieldNumber = 4;

    private UnknownFieldSet _unknownFields;
    /// <summary>
    /// Backing fields start at their defaults; the string begins as "" rather than null, so the
    /// Length checks below never dereference null.
    /// </summary>
    private bool retryConnection_;
    private ulong afterRevision_;
    private uint waitMs_;
    private string observedServiceInstanceId_ = "";

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageParser<GetOnlineLicenseStatusRequest> Parser => _parser;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => ProcessOptimizerReflection.Descriptor.MessageTypes[33];

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public GetOnlineLicenseStatusRequest() {
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public GetOnlineLicenseStatusRequest(GetOnlineLicenseStatusRequest other) : this() {
        retryConnection_ = other.retryConnection_;
        afterRevision_ = other.afterRevision_;
        waitMs_ = other.waitMs_;
        observedServiceInstanceId_ = other.observedServiceInstanceId_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public GetOnlineLicenseStatusRequest Clone() => new GetOnlineLicenseStatusRequest(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public bool RetryConnection {
        get => retryConnection_;
        set => retryConnection_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public ulong AfterRevision {
        get => afterRevision_;
        set => afterRevision_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public uint WaitMs {
        get => waitMs_;
        set => waitMs_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public string ObservedServiceInstanceId {
        get => observedServiceInstanceId_;
        // CheckNotNull throws on null, which keeps the non-null invariant the Length checks rely
        // on; clearing the field means assigning "".
        set => observedServiceInstanceId_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override bool Equals(object other) => Equals(other as GetOnlineLicenseStatusRequest);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public bool Equals(GetOnlineLicenseStatusRequest other) {
        if (ReferenceEquals(other, null)) return false;
        if (ReferenceEquals(other, this)) return true;
        // Fields are compared in declaration order and the method returns false at the first
        // mismatch; string comparison is ordinal value equality via the != operator.
        if (RetryConnection != other.RetryConnection) return false;
        if (AfterRevision != other.AfterRevision) return false;
        if (WaitMs != other.WaitMs) return false;
        if (ObservedServiceInstanceId != other.ObservedServiceInstanceId) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override int GetHashCode() {
        int hash = 1;
        // Only non-default fields are mixed in, so an instance with every field at its default has
        // the same hash as a new instance, matching Equals.
        if (RetryConnection) hash ^= RetryConnection.GetHashCode();
        if (AfterRevision != 0UL) hash ^= AfterRevision.GetHashCode();
        if (WaitMs != 0) hash ^= WaitMs.GetHashCode();
        if (ObservedServiceInstanceId.Length != 0) hash ^= ObservedServiceInstanceId.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output) {
        output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output) {
        // Fields go out in ascending field-number order, each preceded by its one-byte tag; for
        // example RetryConnection true, AfterRevision 300 and ObservedServiceInstanceId "abc"
        // produce 08 01, 10 AC 02, 22 03 'a' 'b' 'c'.
        if (RetryConnection) {
            output.WriteRawTag(8);
            output.WriteBool(RetryConnection);
        }
        if (AfterRevision != 0UL) {
            output.WriteRawTag(16);
            output.WriteUInt64(AfterRevision);
        }
        if (WaitMs != 0) {
            output.WriteRawTag(24);
            output.WriteUInt32(WaitMs);
        }
        if (ObservedServiceInstanceId.Length != 0) {
            // Tag 34 is field 4 with the length-delimited wire type, so WriteString emits the
            // UTF-8 byte count before the bytes.
            output.WriteRawTag(34);
            output.WriteString(ObservedServiceInstanceId);
        }
        _unknownFields?.WriteTo(ref output);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public int CalculateSize() {
        int size = 0;
        // One tag byte plus one varint byte for true; all four tags fit in one byte because field
        // numbers up to 15 encode in a single byte.
        if (RetryConnection) size += 1 + 1;
        if (AfterRevision != 0UL) size += 1 + CodedOutputStream.ComputeUInt64Size(AfterRevision);
        if (WaitMs != 0) size += 1 + CodedOutputStream.ComputeUInt32Size(WaitMs);
        // Continuing the WriteTo example: 2 for the bool, 1 + 2 for 300 (varint AC 02), 1 + 4 for
        // "abc" (length byte plus three bytes) gives 10 bytes in total.
        if (ObservedServiceInstanceId.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(ObservedServiceInstanceId);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(GetOnlineLicenseStatusRequest other) {
        if (other == null) return;
        // Merge copies a source field only when it is non-default, so a source with WaitMs 0
        // cannot reset a non-zero WaitMs here; the last non-default value wins.
        if (other.RetryConnection) RetryConnection = other.RetryConnection;
        if (other.AfterRevision != 0UL) AfterRevision = other.AfterRevision;
        if (other.WaitMs != 0) WaitMs = other.WaitMs;
        if (other.ObservedServiceInstanceId.Length != 0) ObservedServiceInstanceId = other.ObservedServiceInstanceId;
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input) {
        input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input) {
        uint tag;
        while ((tag = input.ReadTag()) != 0) {
            // Group end: return without consuming more, leaving the caller to check that the
            // end-group tag matches.
            if ((tag & 7) == 4) return;
            switch (tag) {
                default:
                    // Tags for unknown field numbers or unexpected wire types fall here and are
                    // preserved rather than dropped.
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                // Each known tag assigns through the property, so a field repeated in the input
                // keeps the last value read, and a string read this way goes through the null
                // check.
                case 8:
                    RetryConnection = input.ReadBool();
                    break;
                case 16:
                    AfterRevision = input.ReadUInt64();
                    break;
                case 24:
                    WaitMs = input.ReadUInt32();
                    break;
                case 34:
                    ObservedServiceInstanceId = input.ReadString();
                    break;
            }
        }
    }
}

[DebuggerDisplay("{ToString(),nq}")]
public sealed class RequestOnlineContextRequest : IMessage<RequestOnlineContextRequest>, IEquatable<RequestOnlineContextRequest>,
    IDeepCloneable<RequestOnlineContextRequest>, IBufferMessage {
    private static readonly MessageParser<RequestOnlineContextRequest> _parser =
        new MessageParser<RequestOnlineContextRequest>(() => new RequestOnlineContextRequest());

    /// <summary>
    /// Codec for field 6 with tag 50 (6 &lt;&lt; 3 | 2), used to write each list element as its own
    /// length-delimited entry and to read entries back.
    /// </summary>
    private static readonly FieldCodec<OnlineMeasuredCache> _repeated_measuredCaches_codec =
        FieldCodec.ForMessage(50, OnlineMeasuredCache.Parser);

    private static readonly FieldCodec<OnlineMeasuredCoreFrequency> _repeated_measuredCoreFrequencies_codec =
        FieldCodec.ForMessage(58, OnlineMeasuredCoreFrequency.Parser);

    /// <summary>
    /// Field numbers 1 to 7 map to tags 8, 18, 26, 32, 40, 50 and 58 in the write and read switches
    /// below; all fit in one tag byte.
    /// </summary>
    public const int KindFieldNumber = 1;
    public const int GameFieldNumber = 2;
    public const int GameCatalogIdFieldNumber = 3;
    public const int PreferencesRevisionFieldNumber = 4;
    public const int RelayIdFieldNumber = 5;
    public const int MeasuredCachesFieldNumber = 6;
    public const int MeasuredCoreFrequenciesFieldNumber = 7;

    private UnknownFieldSet _unknownFields;
    private OnlineContextKind kind_;
    /// <summary>
    /// Nested message is null until set or read, and null means "absent", unlike the scalars, where
    /// the default value means absent.
    /// </summary>
    private ProcessRef game_;
    private string gameCatalogId_ = "";
    private ulong preferencesRevision_;
    private uint relayId_;
    /// <summary>
    /// The repeated lists are created once and exposed read-only through the properties, so callers
    /// add, remove or clear items rather than replacing the list.
    /// </summary>
    private readonly RepeatedField<OnlineMeasuredCache> measuredCaches_ = new RepeatedField<OnlineMeasuredCache>();
    private readonly RepeatedField<OnlineMeasuredCoreFrequency> measuredCoreFrequencies_ = new RepeatedField<OnlineMeasuredCoreFrequency>();

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageParser<RequestOnlineContextRequest> Parser => _parser;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => ProcessOptimizerReflection.Descriptor.MessageTypes[34];

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public RequestOnlineContextRequest() {
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public RequestOnlineContextRequest(RequestOnlineContextRequest other) : this() {
        kind_ = other.kind_;
        // The nested message is cloned, not shared, so editing the copy's Game leaves the source
        // untouched; a null Game stays null.
        game_ = other.game_ != null ? other.game_.Clone() : null;
        gameCatalogId_ = other.gameCatalogId_;
        preferencesRevision_ = other.preferencesRevision_;
        relayId_ = other.relayId_;
        // The copy constructor may reassign the readonly lists because it runs as a constructor;
        // the clones give the copy lists independent of the source.
        measuredCaches_ = other.measuredCaches_.Clone();
        measuredCoreFrequencies_ = other.measuredCoreFrequencies_.Clone();
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public RequestOnlineContextRequest Clone() => new RequestOnlineContextRequest(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public OnlineContextKind Kind {
        get => kind_;
        set => kind_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public ProcessRef Game {
        get => game_;
        set => game_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public string GameCatalogId {
        get => gameCatalogId_;
        set => gameCatalogId_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public ulong PreferencesRevision {
        get => preferencesRevision_;
        set => preferencesRevision_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public uint RelayId {
        get => relayId_;
        set => relayId_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public RepeatedField<OnlineMeasuredCache> MeasuredCaches => measuredCaches_;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public RepeatedField<OnlineMeasuredCoreFrequency> MeasuredCoreFrequencies => measuredCoreFrequencies_;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override bool Equals(object other) => Equals(other as RequestOnlineContextRequest);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public bool Equals(RequestOnlineContextRequest other) {
        if (ReferenceEquals(other, null)) return false;
        if (ReferenceEquals(other, this)) return true;
        if (Kind != other.Kind) return false;
        // Object.Equals treats two null Games as equal and a null versus a set Game as different,
        // then falls back to ProcessRef's own value equality.
        if (!Equals(Game, other.Game)) return false;
        if (GameCatalogId != other.GameCatalogId) return false;
        if (PreferencesRevision != other.PreferencesRevision) return false;
        if (RelayId != other.RelayId) return false;
        if (!measuredCaches_.Equals(other.measuredCaches_)) return false;
        if (!measuredCoreFrequencies_.Equals(other.measuredCoreFrequencies_)) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override int GetHashCode() {
        int hash = 1;
        if (Kind != default(OnlineContextKind)) hash ^= Kind.GetHashCode();
        // Game is hashed only when present; the lists below are always hashed, because
        // RepeatedField computes a hash from its elements even when it is empty.
        if (game_ != null) hash ^= Game.GetHashCode();
        if (GameCatalogId.Length != 0) hash ^= GameCatalogId.GetHashCode();
        if (PreferencesRevision != 0UL) hash ^= PreferencesRevision.GetHashCode();
        if (RelayId != 0) hash ^= RelayId.GetHashCode();
        hash ^= measuredCaches_.GetHashCode();
        hash ^= measuredCoreFrequencies_.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output) {
        output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output) {
        // The enum is written as its integer value and skipped when it equals the enum's zero
        // value, the same rule as for the other scalars.
        if (Kind != default(OnlineContextKind)) {
            output.WriteRawTag(8);
            output.WriteEnum((int)Kind);
        }
        if (game_ != null) {
            output.WriteRawTag(18);
            output.WriteMessage(Game);
        }
        if (GameCatalogId.Length != 0) {
            output.WriteRawTag(26);
            output.WriteString(GameCatalogId);
        }
        if (PreferencesRevision != 0UL) {
            output.WriteRawTag(32);
            output.WriteUInt64(PreferencesRevision);
        }
        if (RelayId != 0) {
            output.WriteRawTag(40);
            output.WriteUInt32(RelayId);
        }
        // Each list writes one tagged entry per element through its codec; an empty list writes
        // nothing, so no check is needed here.
        measuredCaches_.WriteTo(ref output, _repeated_measuredCaches_codec);
        measuredCoreFrequencies_.WriteTo(ref output, _repeated_measuredCoreFrequencies_codec);
        _unknownFields?.WriteTo(ref output);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public int CalculateSize() {
        int size = 0;
        // Each conditional here mirrors a branch in InternalWriteTo; changing one without the
        // other corrupts the length prefix of any enclosing message.
        if (Kind != default(OnlineContextKind)) size += 1 + CodedOutputStream.ComputeEnumSize((int)Kind);
        if (game_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(Game);
        if (GameCatalogId.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(GameCatalogId);
        if (PreferencesRevision != 0UL) size += 1 + CodedOutputStream.ComputeUInt64Size(PreferencesRevision);
        if (RelayId != 0) size += 1 + CodedOutputStream.ComputeUInt32Size(RelayId);
        size += measuredCaches_.CalculateSize(_repeated_measuredCaches_codec);
        size += measuredCoreFrequencies_.CalculateSize(_repeated_measuredCoreFrequencies_codec);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(RequestOnlineContextRequest other) {
        if (other == null) return;
        if (other.Kind != default(OnlineContextKind)) Kind = other.Kind;
        // A set Game in the source is merged field by field into this Game, creating an empty one
        // first when needed, rather than replacing the reference.
        if (other.game_ != null) {
            if (game_ == null) Game = new ProcessRef();
            Game.MergeFrom(other.Game);
        }
        if (other.GameCatalogId.Length != 0) GameCatalogId = other.GameCatalogId;
        if (other.PreferencesRevision != 0UL) PreferencesRevision = other.PreferencesRevision;
        if (other.RelayId != 0) RelayId = other.RelayId;
        // Lists append: merging A into B gives B's entries followed by A's, so merging the same
        // source twice duplicates its entries.
        measuredCaches_.Add((IEnumerable<OnlineMeasuredCache>)other.measuredCaches_);
        measuredCoreFrequencies_.Add((IEnumerable<OnlineMeasuredCoreFrequency>)other.measuredCoreFrequencies_);
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input) {
        input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input) {
        uint tag;
        while ((tag = input.ReadTag()) != 0) {
            // Stop at an end-group tag; a 0 tag from ReadTag ends the loop at the end of the input
            // or of the current length-limited message.
            if ((tag & 7) == 4) return;
            switch (tag) {
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8:
                    // ReadEnum returns a raw int and the cast keeps values that OnlineContextKind
                    // does not name, so they are written back unchanged later.
                    Kind = (OnlineContextKind)input.ReadEnum();
                    break;
                case 18:
                    // A second occurrence of field 2 merges into the existing Game instead of
                    // replacing it, which matches protobuf's rule for repeated singular message
                    // fields.
                    if (game_ == null) Game = new ProcessRef();
                    input.ReadMessage(Game);
                    break;
                case 26:
                    GameCatalogId = input.ReadString();
                    break;
                case 32:
                    PreferencesRevision = input.ReadUInt64();
                    break;
                case 40:
                    RelayId = input.ReadUInt32();
                    break;
                case 50:
                    // AddEntriesFrom appends the entry read at this tag to the list, so entries
                    // split across the input accumulate in the order they arrive.
                    measuredCaches_.AddEntriesFrom(ref input, _repeated_measuredCaches_codec);
                    break;
                case 58:
                    measuredCoreFrequencies_.AddEntriesFrom(ref input, _repeated_measuredCoreFrequencies_codec);
                    break;
            }
        }
    }
}
