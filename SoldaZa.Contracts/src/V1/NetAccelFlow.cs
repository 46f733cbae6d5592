#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace SoldaZa.Contracts.V1 {

  /// <summary>
  /// One client destination, for the debug view. Unlike the world list above,
  /// this carries the flow's own data-path timings: its real remote and the
  /// direct/relay RTT and loss measured on exactly this connection. The
  /// `remote_ip` is the UNMASKED destination the client actually dialled — the
  /// merged view masks IPs, but this is a diagnostic surface on the user's own box.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class NetAccelFlow : pb::IMessage<NetAccelFlow>, pb::IBufferMessage {
    private static readonly pb::MessageParser<NetAccelFlow> _parser = new pb::MessageParser<NetAccelFlow>(() => new NetAccelFlow());
    private pb::UnknownFieldSet _unknownFields;
    private int _hasBits0;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public static pb::MessageParser<NetAccelFlow> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // This index ties the class to its position among the message types in the generated
      // reflection descriptor. Reordering the messages in the schema changes it, which is why the
      // file has to be regenerated rather than edited by hand.
      get { return global::SoldaZa.Contracts.V1.ProcessOptimizerReflection.Descriptor.MessageTypes[178]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NetAccelFlow() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NetAccelFlow(NetAccelFlow other) : this() {
      // The presence bits are copied along with the values, so a clone keeps knowing whether
      // UserChoiceRelayId and HandshakeRttUs were set, including when they were set to 0.
      _hasBits0 = other._hasBits0;
      remoteIp_ = other.remoteIp_;
      remotePort_ = other.remotePort_;
      routeActive_ = other.routeActive_;
      directRttUs_ = other.directRttUs_;
      relayRttUs_ = other.relayRttUs_;
      directLossPermille_ = other.directLossPermille_;
      relayLossPermille_ = other.relayLossPermille_;
      sampleCount_ = other.sampleCount_;
      lastSeenUnixMs_ = other.lastSeenUnixMs_;
      relayId_ = other.relayId_;
      // Legs are cloned element by element. Editing a leg on the copy does not change the
      // original.
      legs_ = other.legs_.Clone();
      bestMeasuredRelayId_ = other.bestMeasuredRelayId_;
      userChoiceRelayId_ = other.userChoiceRelayId_;
      evidence_ = other.evidence_;
      evidenceRegion_ = other.evidenceRegion_;
      handshakeRttUs_ = other.handshakeRttUs_;
      routedPrefixLen_ = other.routedPrefixLen_;
      // Unknown fields are kept on the copy as well, so a message built against a newer schema
      // round-trips without losing data.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NetAccelFlow Clone() {
      return new NetAccelFlow(this);
    }

    /// <summary>Field number for the "remote_ip" field.</summary>
    public const int RemoteIpFieldNumber = 1;
    private string remoteIp_ = "";
    /// <summary>
    /// The real destination of this flow. UNMASKED — this is the diagnostic
    /// view, and it is the one place the actual destination is shown.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string RemoteIp {
      get { return remoteIp_; }
      set {
        // Null is rejected with an exception. An absent address is represented by the empty
        // string, which is also the value that keeps the field off the wire.
        remoteIp_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "remote_port" field.</summary>
    public const int RemotePortFieldNumber = 2;
    private uint remotePort_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint RemotePort {
      get { return remotePort_; }
      set {
        remotePort_ = value;
      }
    }

    /// <summary>Field number for the "route_active" field.</summary>
    public const int RouteActiveFieldNumber = 3;
    private bool routeActive_;
    /// <summary>
    /// Whether THIS flow is actually riding the bound relay right now — the
    /// per-flow truth the overall verdict can smear out when one destination
    /// is relayed and another is not.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool RouteActive {
      get { return routeActive_; }
      set {
        routeActive_ = value;
      }
    }

    /// <summary>Field number for the "direct_rtt_us" field.</summary>
    public const int DirectRttUsFieldNumber = 4;
    private uint directRttUs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint DirectRttUs {
      get { return directRttUs_; }
      set {
        directRttUs_ = value;
      }
    }

    /// <summary>Field number for the "relay_rtt_us" field.</summary>
    public const int RelayRttUsFieldNumber = 5;
    private uint relayRttUs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint RelayRttUs {
      get { return relayRttUs_; }
      set {
        relayRttUs_ = value;
      }
    }

    /// <summary>Field number for the "direct_loss_permille" field.</summary>
    public const int DirectLossPermilleFieldNumber = 6;
    private uint directLossPermille_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint DirectLossPermille {
      get { return directLossPermille_; }
      set {
        directLossPermille_ = value;
      }
    }

    /// <summary>Field number for the "relay_loss_permille" field.</summary>
    public const int RelayLossPermilleFieldNumber = 7;
    private uint relayLossPermille_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint RelayLossPermille {
      get { return relayLossPermille_; }
      set {
        relayLossPermille_ = value;
      }
    }

    /// <summary>Field number for the "sample_count" field.</summary>
    public const int SampleCountFieldNumber = 8;
    private uint sampleCount_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint SampleCount {
      get { return sampleCount_; }
      set {
        sampleCount_ = value;
      }
    }

    /// <summary>Field number for the "last_seen_unix_ms" field.</summary>
    public const int LastSeenUnixMsFieldNumber = 9;
    private long lastSeenUnixMs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long LastSeenUnixMs {
      get { return lastSeenUnixMs_; }
      set {
        lastSeenUnixMs_ = value;
      }
    }

    /// <summary>Field number for the "relay_id" field.</summary>
    public const int RelayIdFieldNumber = 10;
    private uint relayId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint RelayId {
      get { return relayId_; }
      set {
        relayId_ = value;
      }
    }

    /// <summary>Field number for the "legs" field.</summary>
    public const int LegsFieldNumber = 11;
    /// <summary>
    /// The 90 here has to match case 90 in InternalMergeFrom, because it is the tag the codec
    /// writes in front of each leg.
    /// </summary>
    private static readonly pb::FieldCodec<global::SoldaZa.Contracts.V1.NetAccelFlowLeg> _repeated_legs_codec
        = pb::FieldCodec.ForMessage(90, global::SoldaZa.Contracts.V1.NetAccelFlowLeg.Parser);
    private readonly pbc::RepeatedField<global::SoldaZa.Contracts.V1.NetAccelFlowLeg> legs_ = new pbc::RepeatedField<global::SoldaZa.Contracts.V1.NetAccelFlowLeg>();
    /// <summary>
    /// Every relay this flow might actually ride, each with its own measurement.
    /// The flow-level `relay_id` / `*_us` fields above carry the flow's THEN
    /// current relay for back-compatibility; this list carries all of it, so the
    /// renderer can draw a per-leg row on its own rather than reconstructing it
    /// from the flow — which is what it used to do, and why a leg's own figure
    /// was measured on the flow's path instead.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::SoldaZa.Contracts.V1.NetAccelFlowLeg> Legs {
      get { return legs_; }
    }

    /// <summary>Field number for the "best_measured_relay_id" field.</summary>
    public const int BestMeasuredRelayIdFieldNumber = 12;
    private uint bestMeasuredRelayId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint BestMeasuredRelayId {
      get { return bestMeasuredRelayId_; }
      set {
        bestMeasuredRelayId_ = value;
      }
    }

    /// <summary>Field number for the "user_choice_relay_id" field.</summary>
    public const int UserChoiceRelayIdFieldNumber = 13;
    /// <summary>
    /// This is what the getter returns while bit 1 of _hasBits0 is clear. It is the same value an
    /// explicit 0 would return.
    /// </summary>
    private readonly static uint UserChoiceRelayIdDefaultValue = 0;

    private uint userChoiceRelayId_;
    /// <summary>
    /// The relay the user picked, when there is one. `best_measured_relay_id`
    /// is what the optimizer would pick on its own and is NOT what a flow is
    /// actually riding: a client the renderer has steered to another relay is
    /// still running the old table on their own follower, so a leg on the new
    /// relay is not running anything yet. Carrying this here is what stops that
    /// leg being drawn as if it were live.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint UserChoiceRelayId {
      // This field tracks explicit presence through bit 1 of _hasBits0. An explicit 0 is still
      // "set": it is serialized, HasUserChoiceRelayId reports true, and merges carry it over.
      // Readers have to check HasUserChoiceRelayId to tell "no user choice" apart from a chosen
      // relay id of 0.
      get { if ((_hasBits0 & 1) != 0) { return userChoiceRelayId_; } else { return UserChoiceRelayIdDefaultValue; } }
      set {
        _hasBits0 |= 1;
        userChoiceRelayId_ = value;
      }
    }
    /// <summary>Gets whether the "user_choice_relay_id" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasUserChoiceRelayId {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "user_choice_relay_id" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearUserChoiceRelayId() {
      // Clearing only drops the presence bit. The stale userChoiceRelayId_ value stays in the
      // field, but the getter hides it and returns the default.
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "evidence" field.</summary>
    public const int EvidenceFieldNumber = 14;
    private global::SoldaZa.Contracts.V1.NetAccelEvidence evidence_ = global::SoldaZa.Contracts.V1.NetAccelEvidence.Unspecified;
    /// <summary>
    /// Where this flow's path comes from. A relayed flow can ride a relay rented
    /// WITHOUT its UDP booster, and that makes it a path no other user has walked
    /// — so it is measured on its own box and the model extrapolates, never the
    /// community model. On CLIENT_MEASURED the RTT/loss above is this flow's own
    /// measurement. On CLIENT_UNMEASURED there isn't one, and the contributor
    /// deleted the only table that ever had one.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SoldaZa.Contracts.V1.NetAccelEvidence Evidence {
      get { return evidence_; }
      set {
        evidence_ = value;
      }
    }

    /// <summary>Field number for the "evidence_region" field.</summary>
    public const int EvidenceRegionFieldNumber = 15;
    private string evidenceRegion_ = "";
    /// <summary>
    /// When the solve had to reach outside the answering relay's own measured
    /// region, this names the region the answer came from and `evidence` says
    /// which of the two it now carries as its OWN evidence. The "cross-region
    /// table" mark — a region whose first contact did not come from inside it
    /// has not measured the paths it serves.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string EvidenceRegion {
      get { return evidenceRegion_; }
      set {
        // Null is rejected, as it is for RemoteIp. An empty string means no region and is never
        // serialized.
        evidenceRegion_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "handshake_rtt_us" field.</summary>
    public const int HandshakeRttUsFieldNumber = 16;
    private readonly static uint HandshakeRttUsDefaultValue = 0;

    private uint handshakeRttUs_;
    /// <summary>
    /// What the connection's AUTH exchange measured the first time the
    /// requesting wire had this destination. A different thing from
    /// `direct_rtt_us`, which is the probe's echo over its own dedicated
    /// connection to this machine. THIS one is the handshake leg that actually
    /// dominates short connections. 0 = `CONNECT` measured nothing, never a
    /// value with another meaning.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint HandshakeRttUs {
      // Presence is tracked in bit 2. Because of that, an explicitly set 0 (no measurement) still
      // goes on the wire and survives a merge. Only ClearHandshakeRttUs makes the field absent
      // again.
      get { if ((_hasBits0 & 2) != 0) { return handshakeRttUs_; } else { return HandshakeRttUsDefaultValue; } }
      set {
        _hasBits0 |= 2;
        handshakeRttUs_ = value;
      }
    }
    /// <summary>Gets whether the "handshake_rtt_us" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasHandshakeRttUs {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "handshake_rtt_us" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearHandshakeRttUs() {
      // As with ClearUserChoiceRelayId, only bit 2 is cleared, and the stored value is no longer
      // returned.
      _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "routed_prefix_len" field.</summary>
    public const int RoutedPrefixLenFieldNumber = 17;
    private uint routedPrefixLen_;
    /// <summary>
    /// The BGP prefix the destination was routed into, and the one a region
    /// solve that actually reached any coverage keyed on — so its presence
    /// on an extrapolated answer is what makes that answer's grouping
    /// traceable rather than a guess.
    ///
    /// 0 WITH `CLIENT_UNMEASURED` means the solve independently found the
    /// measurement this flow came in looking for: the probe times the real
    /// destination directly, so the prefix is no longer what bought the e2e,
    /// it is what ATTRIBUTES it.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint RoutedPrefixLen {
      get { return routedPrefixLen_; }
      set {
        routedPrefixLen_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // Anything that is not a NetAccelFlow, including null, becomes null through the as cast, and
      // the typed overload returns false for it.
      return Equals(other as NetAccelFlow);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(NetAccelFlow other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (RemoteIp != other.RemoteIp) return false;
      if (RemotePort != other.RemotePort) return false;
      if (RouteActive != other.RouteActive) return false;
      if (DirectRttUs != other.DirectRttUs) return false;
      if (RelayRttUs != other.RelayRttUs) return false;
      if (DirectLossPermille != other.DirectLossPermille) return false;
      if (RelayLossPermille != other.RelayLossPermille) return false;
      if (SampleCount != other.SampleCount) return false;
      if (LastSeenUnixMs != other.LastSeenUnixMs) return false;
      if (RelayId != other.RelayId) return false;
      if(!legs_.Equals(other.legs_)) return false;
      if (BestMeasuredRelayId != other.BestMeasuredRelayId) return false;
      // This comparison goes through the getter, so an unset field and one explicitly set to 0
      // compare equal here. Presence is not part of equality. The hash stays consistent with this,
      // because XOR with the hash of uint 0 leaves the value unchanged.
      if (UserChoiceRelayId != other.UserChoiceRelayId) return false;
      if (Evidence != other.Evidence) return false;
      if (EvidenceRegion != other.EvidenceRegion) return false;
      if (HandshakeRttUs != other.HandshakeRttUs) return false;
      if (RoutedPrefixLen != other.RoutedPrefixLen) return false;
      // Unknown fields take part in equality. Two flows with identical known fields but different
      // unrecognized data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (RemoteIp.Length != 0) hash ^= RemoteIp.GetHashCode();
      if (RemotePort != 0) hash ^= RemotePort.GetHashCode();
      if (RouteActive != false) hash ^= RouteActive.GetHashCode();
      if (DirectRttUs != 0) hash ^= DirectRttUs.GetHashCode();
      if (RelayRttUs != 0) hash ^= RelayRttUs.GetHashCode();
      if (DirectLossPermille != 0) hash ^= DirectLossPermille.GetHashCode();
      if (RelayLossPermille != 0) hash ^= RelayLossPermille.GetHashCode();
      if (SampleCount != 0) hash ^= SampleCount.GetHashCode();
      if (LastSeenUnixMs != 0L) hash ^= LastSeenUnixMs.GetHashCode();
      if (RelayId != 0) hash ^= RelayId.GetHashCode();
      // The legs always contribute to the hash. An empty list still hashes to a fixed value, so
      // two messages with no legs agree.
      hash ^= legs_.GetHashCode();
      if (BestMeasuredRelayId != 0) hash ^= BestMeasuredRelayId.GetHashCode();
      // This uses presence rather than non-zero, which matches the serialization rule for this
      // field.
      if (HasUserChoiceRelayId) hash ^= UserChoiceRelayId.GetHashCode();
      if (Evidence != global::SoldaZa.Contracts.V1.NetAccelEvidence.Unspecified) hash ^= Evidence.GetHashCode();
      if (EvidenceRegion.Length != 0) hash ^= EvidenceRegion.GetHashCode();
      if (HasHandshakeRttUs) hash ^= HandshakeRttUs.GetHashCode();
      if (RoutedPrefixLen != 0) hash ^= RoutedPrefixLen.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // The output goes through the JSON formatter, and the debugger display uses it too.
      // Inspecting a flow shows the full unmasked RemoteIp.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Proto3 scalars equal to their default (empty string, 0, false) are skipped entirely. A
      // reader therefore cannot tell "sent as 0" from "not sent", except for the two fields with
      // presence bits.
      if (RemoteIp.Length != 0) {
        // Tag 10 is field 1 with wire type 2: 1 << 3 | 2 = 10. The varint fields that follow use
        // field << 3, so field 2 gives 16, field 3 gives 24, and so on.
        output.WriteRawTag(10);
        output.WriteString(RemoteIp);
      }
      if (RemotePort != 0) {
        output.WriteRawTag(16);
        output.WriteUInt32(RemotePort);
      }
      if (RouteActive != false) {
        output.WriteRawTag(24);
        output.WriteBool(RouteActive);
      }
      if (DirectRttUs != 0) {
        output.WriteRawTag(32);
        output.WriteUInt32(DirectRttUs);
      }
      if (RelayRttUs != 0) {
        output.WriteRawTag(40);
        output.WriteUInt32(RelayRttUs);
      }
      if (DirectLossPermille != 0) {
        output.WriteRawTag(48);
        output.WriteUInt32(DirectLossPermille);
      }
      if (RelayLossPermille != 0) {
        output.WriteRawTag(56);
        output.WriteUInt32(RelayLossPermille);
      }
      if (SampleCount != 0) {
        output.WriteRawTag(64);
        output.WriteUInt32(SampleCount);
      }
      if (LastSeenUnixMs != 0L) {
        output.WriteRawTag(72);
        // This field is an int64 varint, so a negative LastSeenUnixMs is written as 10 bytes.
        // CalculateSize accounts for this through ComputeInt64Size.
        output.WriteInt64(LastSeenUnixMs);
      }
      if (RelayId != 0) {
        output.WriteRawTag(80);
        output.WriteUInt32(RelayId);
      }
      // Fields are written in ascending field-number order. The repeated legs sit between field 10
      // and field 12, and an empty list writes nothing.
      legs_.WriteTo(ref output, _repeated_legs_codec);
      if (BestMeasuredRelayId != 0) {
        output.WriteRawTag(96);
        output.WriteUInt32(BestMeasuredRelayId);
      }
      if (HasUserChoiceRelayId) {
        output.WriteRawTag(104);
        output.WriteUInt32(UserChoiceRelayId);
      }
      if (Evidence != global::SoldaZa.Contracts.V1.NetAccelEvidence.Unspecified) {
        output.WriteRawTag(112);
        output.WriteEnum((int) Evidence);
      }
      if (EvidenceRegion.Length != 0) {
        output.WriteRawTag(122);
        output.WriteString(EvidenceRegion);
      }
      if (HasHandshakeRttUs) {
        // Field 16 as a varint takes two tag bytes: 128 is written as 0x80 0x01. This is why
        // CalculateSize counts 2 rather than 1 for this field and for field 17.
        output.WriteRawTag(128, 1);
        output.WriteUInt32(HandshakeRttUs);
      }
      if (RoutedPrefixLen != 0) {
        // Field 17 gives 17 << 3 = 136, which is also encoded as two bytes, 0x88 0x01.
        output.WriteRawTag(136, 1);
        output.WriteUInt32(RoutedPrefixLen);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Every branch here must mirror a branch in InternalWriteTo, with the same conditions and
      // the same tag widths. WriteRawMessage relies on this size being exact.
      int size = 0;
      if (RemoteIp.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RemoteIp);
      }
      if (RemotePort != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(RemotePort);
      }
      if (RouteActive != false) {
        // A bool is only written when true, and then takes one tag byte plus one value byte.
        size += 1 + 1;
      }
      if (DirectRttUs != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(DirectRttUs);
      }
      if (RelayRttUs != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(RelayRttUs);
      }
      if (DirectLossPermille != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(DirectLossPermille);
      }
      if (RelayLossPermille != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(RelayLossPermille);
      }
      if (SampleCount != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(SampleCount);
      }
      if (LastSeenUnixMs != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(LastSeenUnixMs);
      }
      if (RelayId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(RelayId);
      }
      size += legs_.CalculateSize(_repeated_legs_codec);
      if (BestMeasuredRelayId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(BestMeasuredRelayId);
      }
      if (HasUserChoiceRelayId) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(UserChoiceRelayId);
      }
      if (Evidence != global::SoldaZa.Contracts.V1.NetAccelEvidence.Unspecified) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Evidence);
      }
      if (EvidenceRegion.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(EvidenceRegion);
      }
      if (HasHandshakeRttUs) {
        // The 2 here must stay in step with the two-byte tag written by WriteRawTag(128, 1). If it
        // falls out of step, the size declared for this message no longer matches the bytes
        // written.
        size += 2 + pb::CodedOutputStream.ComputeUInt32Size(HandshakeRttUs);
      }
      if (RoutedPrefixLen != 0) {
        size += 2 + pb::CodedOutputStream.ComputeUInt32Size(RoutedPrefixLen);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(NetAccelFlow other) {
      // A null source is accepted and ignored.
      if (other == null) {
        return;
      }
      // For the plain scalar fields, a zero, false or empty value in other never overwrites this
      // one. A merge therefore cannot reset RemotePort, RouteActive, the RTT and loss figures, or
      // RelayId back to zero or false. Only the two presence-tracked fields can carry an explicit
      // 0 across.
      if (other.RemoteIp.Length != 0) {
        RemoteIp = other.RemoteIp;
      }
      if (other.RemotePort != 0) {
        RemotePort = other.RemotePort;
      }
      if (other.RouteActive != false) {
        RouteActive = other.RouteActive;
      }
      if (other.DirectRttUs != 0) {
        DirectRttUs = other.DirectRttUs;
      }
      if (other.RelayRttUs != 0) {
        RelayRttUs = other.RelayRttUs;
      }
      if (other.DirectLossPermille != 0) {
        DirectLossPermille = other.DirectLossPermille;
      }
      if (other.RelayLossPermille != 0) {
        RelayLossPermille = other.RelayLossPermille;
      }
      if (other.SampleCount != 0) {
        SampleCount = other.SampleCount;
      }
      if (other.LastSeenUnixMs != 0L) {
        LastSeenUnixMs = other.LastSeenUnixMs;
      }
      if (other.RelayId != 0) {
        RelayId = other.RelayId;
      }
      // Legs are appended, not replaced. Merging the same flow twice leaves every leg in the list
      // twice, so replacing a flow's legs needs Legs.Clear() first.
      legs_.Add(other.legs_);
      if (other.BestMeasuredRelayId != 0) {
        BestMeasuredRelayId = other.BestMeasuredRelayId;
      }
      if (other.HasUserChoiceRelayId) {
        UserChoiceRelayId = other.UserChoiceRelayId;
      }
      // NAEV_NONE counts as "not set", so a merge can never move Evidence back to NAEV_NONE.
      if (other.Evidence != global::SoldaZa.Contracts.V1.NetAccelEvidence.Unspecified) {
        Evidence = other.Evidence;
      }
      if (other.EvidenceRegion.Length != 0) {
        EvidenceRegion = other.EvidenceRegion;
      }
      if (other.HasHandshakeRttUs) {
        HandshakeRttUs = other.HandshakeRttUs;
      }
      if (other.RoutedPrefixLen != 0) {
        RoutedPrefixLen = other.RoutedPrefixLen;
      }
      // Unknown fields from other are added to this message's set. Neither set is replaced.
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
      // A tag whose low three bits are 4 is an end-group marker. Returning here hands control back
      // to whatever group or outer message was being read, instead of treating the marker as a
      // field of this message.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag not listed below, including fields added later to the schema, is kept in
            // _unknownFields. It is written back out at the end of InternalWriteTo rather than
            // being dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            RemoteIp = input.ReadString();
            break;
          }
          case 16: {
            RemotePort = input.ReadUInt32();
            break;
          }
          case 24: {
            RouteActive = input.ReadBool();
            break;
          }
          case 32: {
            DirectRttUs = input.ReadUInt32();
            break;
          }
          case 40: {
            RelayRttUs = input.ReadUInt32();
            break;
          }
          case 48: {
            DirectLossPermille = input.ReadUInt32();
            break;
          }
          case 56: {
            RelayLossPermille = input.ReadUInt32();
            break;
          }
          case 64: {
            SampleCount = input.ReadUInt32();
            break;
          }
          case 72: {
            LastSeenUnixMs = input.ReadInt64();
            break;
          }
          case 80: {
            RelayId = input.ReadUInt32();
            break;
          }
          // Tag 90 is field 11 with wire type 2 (length-delimited): 11 << 3 | 2 = 90. Each
          // occurrence of the tag adds one more leg, and the codec below uses the same tag.
          case 90: {
            legs_.AddEntriesFrom(ref input, _repeated_legs_codec);
            break;
          }
          case 96: {
            BestMeasuredRelayId = input.ReadUInt32();
            break;
          }
          case 104: {
            UserChoiceRelayId = input.ReadUInt32();
            break;
          }
          case 112: {
            // The enum is cast without a range check. A number not defined in NetAccelEvidence is
            // stored as-is and written back unchanged.
            Evidence = (global::SoldaZa.Contracts.V1.NetAccelEvidence) input.ReadEnum();
            break;
          }
          case 122: {
            EvidenceRegion = input.ReadString();
            break;
          }
          // Field 16 is the first field whose tag, 16 << 3 = 128, no longer fits in one varint
          // byte. ReadTag returns the decoded value, so the case is written as 128 even though the
          // wire holds the two bytes 0x80 0x01.
          case 128: {
            HandshakeRttUs = input.ReadUInt32();
            break;
          }
          case 136: {
            RoutedPrefixLen = input.ReadUInt32();
            break;
          }
        }
      }
    }

  }

}

#endregion Designer generated code
