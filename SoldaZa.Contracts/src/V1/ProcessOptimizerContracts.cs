/*
 * Defines three protocol-buffer message classes that hold small sets of scalar and byte fields and
 * convert them to and from the binary wire format. Each class runs the same path: its static
 * Parser or MergeFrom(CodedInputStream) reaches InternalMergeFrom, which reads tags until input
 * ends; WriteTo reaches InternalWriteTo, and CalculateSize must count exactly the bytes
 * InternalWriteTo emits. Most scalar fields are written only when they differ from their default.
 * The one exception is an int64 timestamp whose presence is tracked in a bit field, so an explicit
 * zero is still sent. Fields with tags these classes don't know are kept and written back, so data
 * survives a round trip.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace SoldaZa.Contracts.V1 {

  #region Messages
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class OnlineCleanupState : pb::IMessage<OnlineCleanupState>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory builds an empty instance, then fills it through MergeFrom; one
    /// static instance serves every parse call.
    /// </summary>
    private static readonly pb::MessageParser<OnlineCleanupState> _parser = new pb::MessageParser<OnlineCleanupState>(() => new OnlineCleanupState());
    /// <summary>
    /// Holds fields read from the wire whose tags have no case in InternalMergeFrom; stays null
    /// until the first such field arrives, and every write, size and equality check includes it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// Entry point for parsing bytes or streams into new instances, for example
    /// OnlineCleanupState.Parser.ParseFrom(bytes).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<OnlineCleanupState> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up this message's schema by its position in the containing file descriptor's message
      // list, so the index must match that list.
      get { return global::SoldaZa.Contracts.V1.ProcessOptimizerReflection.Descriptor.MessageTypes[38]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      // Satisfies the non-generic IMessage contract by returning the same static descriptor, so
      // reflection code working on IMessage sees the same schema.
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OnlineCleanupState() {
      // Partial hook run by every constructor, including the copy constructor through this(); it
      // does nothing unless another part of this partial class gives it a body.
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OnlineCleanupState(OnlineCleanupState other) : this() {
      // Copies both scalar fields by value; the enum and uint have no shared state, so the copy is
      // fully independent of the source.
      kind_ = other.kind_;
      relayId_ = other.relayId_;
      // Unknown fields are cloned rather than shared, so merging new unknown data into the copy
      // leaves the source unchanged.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OnlineCleanupState Clone() {
      // Returns an independent copy made by the copy constructor above.
      return new OnlineCleanupState(this);
    }

    /// <summary>Field number for the "kind" field.</summary>
    public const int KindFieldNumber = 1;
    /// <summary>
    /// Unspecified is the default; a field holding it is omitted from output, counted as zero size
    /// and ignored by MergeFrom.
    /// </summary>
    private global::SoldaZa.Contracts.V1.OnlineContextKind kind_ = global::SoldaZa.Contracts.V1.OnlineContextKind.Unspecified;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SoldaZa.Contracts.V1.OnlineContextKind Kind {
      get { return kind_; }
      set {
        // No range check: any integer cast to OnlineContextKind is stored and written as that
        // number.
        kind_ = value;
      }
    }

    /// <summary>Field number for the "relay_id" field.</summary>
    public const int RelayIdFieldNumber = 2;
    /// <summary>
    /// Zero is the default and acts as "not set": it is never written and never overwrites a target
    /// during a merge.
    /// </summary>
    private uint relayId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint RelayId {
      get { return relayId_; }
      set {
        relayId_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // Any object that is not an OnlineCleanupState becomes null through the as cast and so
      // compares unequal.
      return Equals(other as OnlineCleanupState);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(OnlineCleanupState other) {
      // A null argument is never equal; the reference check that follows skips field comparison
      // when both sides are the same object.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Fields are compared by value; differing unknown fields alone make two messages unequal.
      if (Kind != other.Kind) return false;
      if (RelayId != other.RelayId) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Starts at 1 and XORs in only non-default fields, so a default field leaves the hash as it
      // is; equal messages give equal hashes because Equals compares the same fields.
      if (Kind != global::SoldaZa.Contracts.V1.OnlineContextKind.Unspecified) hash ^= Kind.GetHashCode();
      if (RelayId != 0) hash ^= RelayId.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as diagnostic JSON; the DebuggerDisplay attribute on the class shows
      // this text in the debugger.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands the message to the output stream, which calls InternalWriteTo below through the
      // IBufferMessage interface.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in ascending field-number order, and unknown fields last.
      if (Kind != global::SoldaZa.Contracts.V1.OnlineContextKind.Unspecified) {
        // Tag 8 is field number 1 shifted left three bits with wire type 0 (varint); the enum is
        // written as its int value.
        output.WriteRawTag(8);
        output.WriteEnum((int) Kind);
      }
      if (RelayId != 0) {
        // Tag 16 is field 2 with wire type 0, so the uint follows as a varint.
        output.WriteRawTag(16);
        output.WriteUInt32(RelayId);
      }
      // Writes back any fields kept from parsing, so data with tags this class doesn't handle
      // still reaches the output.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must match InternalWriteTo field for field; the leading 1 in each term is the one-byte
      // tag, since every field number here is below 16.
      int size = 0;
      if (Kind != global::SoldaZa.Contracts.V1.OnlineContextKind.Unspecified) {
        // A negative enum value is sign-extended to a 10-byte varint, so the size is 11 in that
        // case.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Kind);
      }
      if (RelayId != 0) {
        // Example: RelayId = 300 needs two varint bytes (300 exceeds 127), so this adds 1 + 2 = 3.
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(RelayId);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(OnlineCleanupState other) {
      // Merging null is a no-op rather than an error.
      if (other == null) {
        return;
      }
      // Only non-default values overwrite: merging a message with RelayId 0 keeps this instance's
      // RelayId, so a merge can never reset a field to its default.
      if (other.Kind != global::SoldaZa.Contracts.V1.OnlineContextKind.Unspecified) {
        Kind = other.Kind;
      }
      if (other.RelayId != 0) {
        RelayId = other.RelayId;
      }
      // Unknown fields from both messages are combined, not replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // The stream calls InternalMergeFrom below; existing field values remain unless the input
      // carries those tags.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or the current length-limited section, which
      // ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group; returning here hands control back to whoever is
        // parsing the enclosing group.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default: {
            // Any unrecognised tag, including a known field number with an unexpected wire type,
            // is stored as an unknown field instead of failing.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          }
          case 8: {
            // The raw int is cast directly, so numbers with no named OnlineContextKind member are
            // kept as their numeric value; a repeated tag overwrites the earlier value.
            Kind = (global::SoldaZa.Contracts.V1.OnlineContextKind) input.ReadEnum();
            break;
          }
          case 16: {
            // If the tag appears more than once, the last value read wins.
            RelayId = input.ReadUInt32();
            break;
          }
        }
      }
    }

  }

  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class VerifiedOnlinePolicy : pb::IMessage<VerifiedOnlinePolicy>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser that creates an empty VerifiedOnlinePolicy for each parse and fills it through
    /// MergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<VerifiedOnlinePolicy> _parser = new pb::MessageParser<VerifiedOnlinePolicy>(() => new VerifiedOnlinePolicy());
    /// <summary>
    /// Keeps wire fields with tags not handled below, so they are written back unchanged and take
    /// part in equality.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// Entry point for turning bytes into a VerifiedOnlinePolicy.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<VerifiedOnlinePolicy> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Resolves the schema at position 39 of the containing file descriptor's message list.
      get { return global::SoldaZa.Contracts.V1.ProcessOptimizerReflection.Descriptor.MessageTypes[39]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public VerifiedOnlinePolicy() {
      // Runs the optional partial hook; the copy constructor reaches it through this().
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public VerifiedOnlinePolicy(VerifiedOnlinePolicy other) : this() {
      // The copy shares the two ByteString references with the source; ByteString is immutable, so
      // neither message can change the other's bytes through them.
      kind_ = other.kind_;
      relayId_ = other.relayId_;
      accessRevision_ = other.accessRevision_;
      remainingMs_ = other.remainingMs_;
      context_ = other.context_;
      strategyClaims_ = other.strategyClaims_;
      businessRevision_ = other.businessRevision_;
      // Unknown fields are cloned so later merges on either message stay separate.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public VerifiedOnlinePolicy Clone() {
      // Independent copy built by the copy constructor.
      return new VerifiedOnlinePolicy(this);
    }

    /// <summary>Field number for the "kind" field.</summary>
    public const int KindFieldNumber = 1;
    /// <summary>
    /// Unspecified counts as absent, as for the other zero or empty defaults in this class.
    /// </summary>
    private global::SoldaZa.Contracts.V1.OnlineContextKind kind_ = global::SoldaZa.Contracts.V1.OnlineContextKind.Unspecified;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SoldaZa.Contracts.V1.OnlineContextKind Kind {
      get { return kind_; }
      set {
        kind_ = value;
      }
    }

    /// <summary>Field number for the "relay_id" field.</summary>
    public const int RelayIdFieldNumber = 2;
    /// <summary>
    /// Zero means absent: it is skipped on output and never overwrites during MergeFrom.
    /// </summary>
    private uint relayId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint RelayId {
      get { return relayId_; }
      set {
        relayId_ = value;
      }
    }

    /// <summary>Field number for the "access_revision" field.</summary>
    public const int AccessRevisionFieldNumber = 3;
    /// <summary>
    /// Read and written as a plain varint, so larger values cost more bytes, up to 10 for the
    /// largest ulong.
    /// </summary>
    private ulong accessRevision_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong AccessRevision {
      get { return accessRevision_; }
      set {
        accessRevision_ = value;
      }
    }

    /// <summary>Field number for the "remaining_ms" field.</summary>
    public const int RemainingMsFieldNumber = 4;
    /// <summary>
    /// Example: 60000 needs a three-byte varint (above 16383), so the field costs 4 bytes with its
    /// tag.
    /// </summary>
    private ulong remainingMs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong RemainingMs {
      get { return remainingMs_; }
      set {
        remainingMs_ = value;
      }
    }

    /// <summary>Field number for the "context" field.</summary>
    public const int ContextFieldNumber = 5;
    /// <summary>
    /// Starts as ByteString.Empty rather than null, so Length checks below never have to test for
    /// null.
    /// </summary>
    private pb::ByteString context_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pb::ByteString Context {
      get { return context_; }
      set {
        // Rejects null with an exception; assign ByteString.Empty to clear the field.
        context_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "strategy_claims" field.</summary>
    public const int StrategyClaimsFieldNumber = 6;
    /// <summary>
    /// Opaque byte payload, written length-prefixed; empty counts as absent.
    /// </summary>
    private pb::ByteString strategyClaims_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pb::ByteString StrategyClaims {
      get { return strategyClaims_; }
      set {
        // Null is rejected here as for Context; an empty ByteString is the cleared state.
        strategyClaims_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "business_revision" field.</summary>
    public const int BusinessRevisionFieldNumber = 7;
    /// <summary>
    /// Same zero-means-absent rule as the other ulong fields.
    /// </summary>
    private ulong businessRevision_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong BusinessRevision {
      get { return businessRevision_; }
      set {
        businessRevision_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // Non-VerifiedOnlinePolicy arguments become null and compare unequal.
      return Equals(other as VerifiedOnlinePolicy);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(VerifiedOnlinePolicy other) {
      // Null is never equal; the same reference is always equal without comparing fields.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Kind != other.Kind) return false;
      if (RelayId != other.RelayId) return false;
      if (AccessRevision != other.AccessRevision) return false;
      if (RemainingMs != other.RemainingMs) return false;
      // ByteString's != compares the byte contents, not the references, so two separately built
      // buffers with the same bytes are equal.
      if (Context != other.Context) return false;
      if (StrategyClaims != other.StrategyClaims) return false;
      if (BusinessRevision != other.BusinessRevision) return false;
      // Unknown fields take part in equality, so two messages that differ only in fields this
      // class doesn't know compare unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (Kind != global::SoldaZa.Contracts.V1.OnlineContextKind.Unspecified) hash ^= Kind.GetHashCode();
      if (RelayId != 0) hash ^= RelayId.GetHashCode();
      // Each ulong is mixed in only when nonzero, matching the rule that zero means absent.
      if (AccessRevision != 0UL) hash ^= AccessRevision.GetHashCode();
      if (RemainingMs != 0UL) hash ^= RemainingMs.GetHashCode();
      // Byte fields add their content hash only when non-empty, in line with Equals comparing
      // contents.
      if (Context.Length != 0) hash ^= Context.GetHashCode();
      if (StrategyClaims.Length != 0) hash ^= StrategyClaims.GetHashCode();
      if (BusinessRevision != 0UL) hash ^= BusinessRevision.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Writes fields in field-number order 1 through 7, then unknown fields.
      if (Kind != global::SoldaZa.Contracts.V1.OnlineContextKind.Unspecified) {
        output.WriteRawTag(8);
        output.WriteEnum((int) Kind);
      }
      if (RelayId != 0) {
        output.WriteRawTag(16);
        output.WriteUInt32(RelayId);
      }
      if (AccessRevision != 0UL) {
        // Tag 24 is field 3 with varint wire type.
        output.WriteRawTag(24);
        output.WriteUInt64(AccessRevision);
      }
      if (RemainingMs != 0UL) {
        // Tag 32 is field 4 with varint wire type.
        output.WriteRawTag(32);
        output.WriteUInt64(RemainingMs);
      }
      if (Context.Length != 0) {
        // Tag 42 is field 5 with wire type 2 (length-delimited): a varint length, then the raw
        // bytes.
        output.WriteRawTag(42);
        output.WriteBytes(Context);
      }
      if (StrategyClaims.Length != 0) {
        // Tag 50 is field 6, length-delimited like Context.
        output.WriteRawTag(50);
        output.WriteBytes(StrategyClaims);
      }
      if (BusinessRevision != 0UL) {
        // Tag 56 is field 7 with varint wire type.
        output.WriteRawTag(56);
        output.WriteUInt64(BusinessRevision);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Each term mirrors one write in InternalWriteTo; if the two disagree, the buffer the caller
      // allocates will not match the bytes written.
      int size = 0;
      if (Kind != global::SoldaZa.Contracts.V1.OnlineContextKind.Unspecified) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Kind);
      }
      if (RelayId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(RelayId);
      }
      if (AccessRevision != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(AccessRevision);
      }
      if (RemainingMs != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(RemainingMs);
      }
      if (Context.Length != 0) {
        // Example: a 200-byte Context costs 1 tag byte, 2 length bytes (200 exceeds 127) and 200
        // data bytes, 203 in total.
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(Context);
      }
      if (StrategyClaims.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(StrategyClaims);
      }
      if (BusinessRevision != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(BusinessRevision);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(VerifiedOnlinePolicy other) {
      // A null source leaves this message unchanged.
      if (other == null) {
        return;
      }
      // Only non-default values copy over, so a source whose fields are all zero or empty changes
      // nothing except the unknown fields.
      if (other.Kind != global::SoldaZa.Contracts.V1.OnlineContextKind.Unspecified) {
        Kind = other.Kind;
      }
      if (other.RelayId != 0) {
        RelayId = other.RelayId;
      }
      if (other.AccessRevision != 0UL) {
        AccessRevision = other.AccessRevision;
      }
      if (other.RemainingMs != 0UL) {
        RemainingMs = other.RemainingMs;
      }
      // The source ByteString is assigned directly; its immutability keeps the two messages from
      // affecting each other.
      if (other.Context.Length != 0) {
        Context = other.Context;
      }
      if (other.StrategyClaims.Length != 0) {
        StrategyClaims = other.StrategyClaims;
      }
      if (other.BusinessRevision != 0UL) {
        BusinessRevision = other.BusinessRevision;
      }
      // Unknown fields from the source are appended to this message's set.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // The stream drives InternalMergeFrom below, filling in whatever tags the input holds.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      // Reads tags until ReadTag returns 0 at the end of input.
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        // An end-group tag ends this message's parsing immediately and returns to the caller.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default: {
            // Unhandled tags are stored rather than rejected, so data with tags this class doesn't
            // know still parses.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          }
          case 8: {
            // The enum int is stored even when it names no defined member.
            Kind = (global::SoldaZa.Contracts.V1.OnlineContextKind) input.ReadEnum();
            break;
          }
          case 16: {
            RelayId = input.ReadUInt32();
            break;
          }
          case 24: {
            AccessRevision = input.ReadUInt64();
            break;
          }
          case 32: {
            RemainingMs = input.ReadUInt64();
            break;
          }
          case 42: {
            // Reads a length prefix and that many bytes; a repeated tag replaces rather than
            // concatenates.
            Context = input.ReadBytes();
            break;
          }
          case 50: {
            StrategyClaims = input.ReadBytes();
            break;
          }
          case 56: {
            // Last occurrence wins if field 7 is repeated in the input.
            BusinessRevision = input.ReadUInt64();
            break;
          }
        }
      }
    }

  }

  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class OnlineAccountSubscription : pb::IMessage<OnlineAccountSubscription>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser producing empty OnlineAccountSubscription instances to merge input into.
    /// </summary>
    private static readonly pb::MessageParser<OnlineAccountSubscription> _parser = new pb::MessageParser<OnlineAccountSubscription>(() => new OnlineAccountSubscription());
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Bit 0 records whether ExpiresAtMs has been set, which gives that field explicit presence
    /// even when its value is 0.
    /// </summary>
    private int _hasBits0;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<OnlineAccountSubscription> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Resolves the schema at position 40 of the containing file descriptor's message list.
      get { return global::SoldaZa.Contracts.V1.ProcessOptimizerReflection.Descriptor.MessageTypes[40]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OnlineAccountSubscription() {
      // Runs the optional partial construction hook.
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OnlineAccountSubscription(OnlineAccountSubscription other) : this() {
      // Copies the presence bits along with the values, so a set-to-zero ExpiresAtMs stays set in
      // the copy.
      _hasBits0 = other._hasBits0;
      pro_ = other.pro_;
      expiresAtMs_ = other.expiresAtMs_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OnlineAccountSubscription Clone() {
      // Independent copy, including the presence of ExpiresAtMs.
      return new OnlineAccountSubscription(this);
    }

    /// <summary>Field number for the "pro" field.</summary>
    public const int ProFieldNumber = 1;
    /// <summary>
    /// Plain proto3 bool: false is the default, never written and never overwrites a true value
    /// during a merge.
    /// </summary>
    private bool pro_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Pro {
      get { return pro_; }
      set {
        pro_ = value;
      }
    }

    /// <summary>Field number for the "expires_at_ms" field.</summary>
    public const int ExpiresAtMsFieldNumber = 2;
    /// <summary>
    /// Value the getter returns while the presence bit is clear.
    /// </summary>
    private readonly static long ExpiresAtMsDefaultValue = 0L;

    private long expiresAtMs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long ExpiresAtMs {
      // Returns the stored value only while bit 0 is set; otherwise it returns the default,
      // whatever expiresAtMs_ still holds.
      get { if ((_hasBits0 & 1) != 0) { return expiresAtMs_; } else { return ExpiresAtMsDefaultValue; } }
      set {
        // Any assignment, even 0, marks the field as present, so it will be written and merged.
        _hasBits0 |= 1;
        expiresAtMs_ = value;
      }
    }
    /// <summary>Gets whether the "expires_at_ms" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasExpiresAtMs {
      // True after any assignment or any parsed occurrence of tag 16, and false again after
      // ClearExpiresAtMs.
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "expires_at_ms" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearExpiresAtMs() {
      // Clears only the presence bit; the old value stays in expiresAtMs_ but the getter hides it.
      _hasBits0 &= ~1;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // Objects of other types become null and compare unequal.
      return Equals(other as OnlineAccountSubscription);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(OnlineAccountSubscription other) {
      // Null is never equal; the same instance is always equal.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // ExpiresAtMs is compared through its getter, so an unset field and one set to 0 compare
      // equal; presence itself is not compared.
      if (Pro != other.Pro) return false;
      // With the rule above, hashes agree too: when set to 0, the line in GetHashCode XORs in
      // 0L.GetHashCode(), which is 0, leaving the hash unchanged.
      if (ExpiresAtMs != other.ExpiresAtMs) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (Pro != false) hash ^= Pro.GetHashCode();
      // Mixes in the timestamp only when present, using the getter value.
      if (HasExpiresAtMs) hash ^= ExpiresAtMs.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Diagnostic JSON text, also shown by the debugger display.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands off to InternalWriteTo through the stream's IBufferMessage path.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 8 is field 1 as a varint; true is written as a single byte 1.
      if (Pro != false) {
        output.WriteRawTag(8);
        output.WriteBool(Pro);
      }
      // Written whenever present, even with value 0, unlike the default-skipping fields elsewhere
      // in this file.
      if (HasExpiresAtMs) {
        output.WriteRawTag(16);
        // Negative values are sign-extended, so -1 takes a 10-byte varint.
        output.WriteInt64(ExpiresAtMs);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Pro != false) {
        // A true bool always costs one tag byte plus one value byte.
        size += 1 + 1;
      }
      if (HasExpiresAtMs) {
        // Example: ExpiresAtMs = 1000 needs two varint bytes, so this adds 3; a value of 0 that is
        // present adds 1 + 1 = 2.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(ExpiresAtMs);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(OnlineAccountSubscription other) {
      // Merging null is a no-op.
      if (other == null) {
        return;
      }
      // A false Pro in the source never clears a true Pro here.
      if (other.Pro != false) {
        Pro = other.Pro;
      }
      // Presence, not value, decides: a source with ExpiresAtMs explicitly set to 0 overwrites
      // this message's value and marks it present.
      if (other.HasExpiresAtMs) {
        ExpiresAtMs = other.ExpiresAtMs;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // The stream calls InternalMergeFrom below.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ApiDesign", "RS0030:Do not use banned APIs", Justification = "Generated declaration")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of input, ending the loop.
      while ((tag = input.ReadTag()) != 0) {
        // An end-group tag (wire type 4) returns control to the caller.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default: {
            // Tags this class doesn't handle, or handled field numbers with the wrong wire type,
            // are stored as unknown fields.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          }
          case 8: {
            // Reads the bool; a repeated tag keeps the last value.
            Pro = input.ReadBool();
            break;
          }
          case 16: {
            // Assigning through the property sets the presence bit, so even a parsed 0 counts as
            // present.
            ExpiresAtMs = input.ReadInt64();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
