/*
 * Defines three protobuf wire messages: a diagnostics result holding a string id, two unsigned
 * 64-bit counters and a list of nested event messages; a status request holding a revision, a wait
 * value and three flags; and a request with no declared fields. Each class serializes through the
 * IBufferMessage path. WriteTo hands the stream to InternalWriteTo, and
 * MergeFrom(CodedInputStream) hands it to InternalMergeFrom. CalculateSize must count exactly the
 * bytes InternalWriteTo emits. Proto3 default values (empty string, zero, false) are left out of
 * writing, sizing, hashing and merging. Tags the code does not know are kept in _unknownFields, so
 * they are written back out unchanged.
 */
using SoldaZa.Contracts.V1;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;
using System;
using scg = global::System.Collections.Generic;

namespace SoldaZa.Contracts.V1
{
    /// <summary>
    /// Message carrying a string id, two unsigned 64-bit counters and a repeated list of
    /// FeedbackDiagnosticEvent messages; its schema entry is message type 12 of
    /// ProcessOptimizerReflection.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Tag-compatible daemon contract message name.")]
    public sealed class FeedbackDiagnosticsResult : IMessage<FeedbackDiagnosticsResult>, IDeepCloneable<FeedbackDiagnosticsResult>, IBufferMessage
    {
        /// <summary>
        /// The factory builds an empty instance that the parser then fills through MergeFrom, so
        /// parsed messages start from the same defaults as new ones.
        /// </summary>
        private static readonly MessageParser<FeedbackDiagnosticsResult> _parser =
            new MessageParser<FeedbackDiagnosticsResult>(() => new FeedbackDiagnosticsResult());
        /// <summary>Field number 1.</summary>
        public const int ServiceInstanceIdFieldNumber = 1;

        /// <summary>Field number 2.</summary>
        public const int LastSequenceFieldNumber = 2;

        /// <summary>Field number 3.</summary>
        public const int DroppedCountFieldNumber = 3;

        /// <summary>Field number 4.</summary>
        public const int EventsFieldNumber = 4;

        /// <summary>
        /// Tag 34 is (field 4 &lt;&lt; 3) | wire type 2, a length-delimited entry. Each event is
        /// written and read as its own tagged, length-prefixed record through this codec.
        /// </summary>
        private static readonly FieldCodec<FeedbackDiagnosticEvent> _repeated_events_codec =
            FieldCodec.ForMessage(34, FeedbackDiagnosticEvent.Parser);

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static MessageParser<FeedbackDiagnosticsResult> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
            // Index 12 must match this message's position in the generated file descriptor; if the
            // two disagree, reflection and JSON formatting use the wrong schema.
            get { return ProcessOptimizerReflection.Descriptor.MessageTypes[12]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        Google.Protobuf.Reflection.MessageDescriptor IMessage.Descriptor {
            get { return Descriptor; }
        }
        /// <summary>
        /// Stays null until a tag with no case in InternalMergeFrom is read. It is then re-emitted
        /// by InternalWriteTo and counted by CalculateSize, so fields from a newer schema survive a
        /// parse and write round trip.
        /// </summary>
        private Google.Protobuf.UnknownFieldSet _unknownFields;
        /// <summary>
        /// Starts as the empty string, and the setter rejects null, so the Length checks in
        /// hashing, writing, sizing and merging never meet a null.
        /// </summary>
        private string serviceInstanceId_ = "";
        private ulong lastSequence_;
        private ulong droppedCount_;
        /// <summary>
        /// Readonly, so callers change the list through Events and cannot swap in a different one;
        /// the copy constructor is the one place that assigns it.
        /// </summary>
        private readonly RepeatedField<FeedbackDiagnosticEvent> events_ = new RepeatedField<FeedbackDiagnosticEvent>();


        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public FeedbackDiagnosticsResult() {
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public FeedbackDiagnosticsResult(FeedbackDiagnosticsResult other) : this() {
            serviceInstanceId_ = other.serviceInstanceId_;
            lastSequence_ = other.lastSequence_;
            droppedCount_ = other.droppedCount_;
            events_ = other.events_.Clone();
            _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public FeedbackDiagnosticsResult Clone() {
            return new FeedbackDiagnosticsResult(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string ServiceInstanceId {
            get { return serviceInstanceId_; }
            set {
                // ProtoPreconditions.CheckNotNull throws ArgumentNullException on null; this keeps
                // the non-null invariant that the rest of the class relies on.
                serviceInstanceId_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
            }
        }

        /// <summary>Field number 2.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public ulong LastSequence {
            get { return lastSequence_; }
            set {
                lastSequence_ = value;
            }
        }

        /// <summary>Field number 3.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public ulong DroppedCount {
            get { return droppedCount_; }
            set {
                droppedCount_ = value;
            }
        }

        /// <summary>Field number 4.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public RepeatedField<FeedbackDiagnosticEvent> Events {
            // There is no setter; callers fill or clear the returned RepeatedField in place.
            get { return events_; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
            return Equals(other as FeedbackDiagnosticsResult);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(FeedbackDiagnosticsResult other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            if (ServiceInstanceId != other.ServiceInstanceId) return false;
            if (LastSequence != other.LastSequence) return false;
            if (DroppedCount != other.DroppedCount) return false;
            // RepeatedField equality compares count and then each element with its own Equals, so
            // two lists holding the same events in a different order are not equal.
            if(!events_.Equals(other.events_)) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
            // Starts at 1 and XORs in only non-default fields. A default field adds nothing, the
            // same way it is skipped on the wire, so messages that Equals calls equal hash alike.
            int hash = 1;
            if (ServiceInstanceId.Length != 0) hash ^= ServiceInstanceId.GetHashCode();
            if (LastSequence != 0UL) hash ^= LastSequence.GetHashCode();
            if (DroppedCount != 0UL) hash ^= DroppedCount.GetHashCode();
            hash ^= events_.GetHashCode();
            if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() {
            // Formats the message as JSON for diagnostics; the DebuggerDisplay attribute on the
            // class shows this string in the debugger.
            return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(Google.Protobuf.CodedOutputStream output) {
            // WriteRawMessage routes to InternalWriteTo below, which writes the fields.
            output.WriteRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output) {
            // Fields are written in field-number order, then the unknown fields. Tag 10 is field 1
            // with wire type 2, so the string goes out as a length prefix followed by its UTF-8
            // bytes.
            if (ServiceInstanceId.Length != 0) {
              output.WriteRawTag(10);
              output.WriteString(ServiceInstanceId);
            }
            if (LastSequence != 0UL) {
              // Tag 16 is field 2 with wire type 0, a varint. A value of 0 is never written and
              // reads back as the default.
              output.WriteRawTag(16);
              output.WriteUInt64(LastSequence);
            }
            if (DroppedCount != 0UL) {
              // Tag 24 is field 3 as a varint; as with field 2, zero is left off the wire.
              output.WriteRawTag(24);
              output.WriteUInt64(DroppedCount);
            }
            // Writes one tag-34 record per event, in list order. An empty list writes nothing.
            events_.WriteTo(ref output, _repeated_events_codec);
            if (_unknownFields != null) {
              _unknownFields.WriteTo(ref output);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
            // Each tag below 128 takes one varint byte, hence each "1 +". For example,
            // LastSequence = 300 needs a 2-byte varint (seven bits per byte), so it adds 1 + 2 = 3
            // bytes.
            int size = 0;
            if (ServiceInstanceId.Length != 0) {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(ServiceInstanceId);
            }
            if (LastSequence != 0UL) {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeUInt64Size(LastSequence);
            }
            if (DroppedCount != 0UL) {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeUInt64Size(DroppedCount);
            }
            // Counts each event's tag, length prefix and body the same way the codec writes them.
            size += events_.CalculateSize(_repeated_events_codec);
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(FeedbackDiagnosticsResult other) {
            // Merging a null source is a no-op instead of an error.
            if (other == null) {
                return;
            }
            // Scalars are overwritten only when the source holds a non-default value. Merging
            // cannot reset a field to empty or zero: merging a source with DroppedCount 0 into a
            // target with 5 leaves 5.
            if (other.ServiceInstanceId.Length != 0) {
                ServiceInstanceId = other.ServiceInstanceId;
            }
            if (other.LastSequence != 0UL) {
                LastSequence = other.LastSequence;
            }
            if (other.DroppedCount != 0UL) {
                DroppedCount = other.DroppedCount;
            }
            // Events are appended, not replaced. Merging a source with 2 events into a target with
            // 3 leaves 5.
            events_.Add(other.events_);
            // Combines both sets of unknown fields, so nothing kept from either side is lost.
            _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(Google.Protobuf.CodedInputStream input) {
            input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input) {
            uint tag;
            // ReadTag returns 0 at the end of the input or the current length limit, which ends
            // the loop.
            while ((tag = input.ReadTag()) != 0) {
              // Wire type 4 marks the end of a group. Returning here hands control back to
              // whichever reader opened the group.
              if ((tag & 7) == 4) {
                // Abort on any end group tag.
                return;
              }
              switch(tag) {
                default:
                  // Any tag without a case, including a known field number sent with a different
                  // wire type, is stored as an unknown field instead of failing the parse.
                  _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                  break;
                case 10: {
                  // A repeated field 1 on the wire is not an error; the last string read wins.
                  ServiceInstanceId = input.ReadString();
                  break;
                }
                case 16: {
                  LastSequence = input.ReadUInt64();
                  break;
                }
                case 24: {
                  DroppedCount = input.ReadUInt64();
                  break;
                }
                case 34: {
                  // Each tag-34 record adds one event to the existing list, so repeated parses or
                  // merges keep growing it.
                  events_.AddEntriesFrom(ref input, _repeated_events_codec);
                  break;
                }
              }
            }
        }
    }

    #region Messages
    /// <summary>
    /// Request message with a revision, a wait value and three flags, all proto3 scalars; its
    /// schema entry is message type 13.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Tag-compatible daemon contract message name.")]
    public sealed class GetAppUpdateStatusRequest : IMessage<GetAppUpdateStatusRequest>, IDeepCloneable<GetAppUpdateStatusRequest>, IBufferMessage
    {
        /// <summary>
        /// A static lambda, so the factory captures nothing; it yields a request with every field
        /// at its default.
        /// </summary>
        private static readonly MessageParser<GetAppUpdateStatusRequest> _parser =
            new MessageParser<GetAppUpdateStatusRequest>(static () => new GetAppUpdateStatusRequest());
        /// <summary>Field number 1.</summary>
        public const int AfterRevisionFieldNumber = 1;
        /// <summary>
        /// Field 1, sent as a varint with tag 8; zero means absent on the wire.
        /// </summary>
        private ulong afterRevision_;

        /// <summary>Field number 2.</summary>
        public const int WaitMsFieldNumber = 2;
        /// <summary>
        /// Field 2, a uint32 with no range check; any value from 0 to uint.MaxValue passes, and 0
        /// is not written.
        /// </summary>
        private uint waitMs_;

        /// <summary>Field number 3.</summary>
        public const int RegisterUiFieldNumber = 3;
        /// <summary>
        /// Fields 3 to 5 are booleans; false is the default, and a false value is never written, so
        /// it cannot be told apart from an unset one.
        /// </summary>
        private bool registerUi_;

        /// <summary>Field number 4.</summary>
        public const int UiVisibleFieldNumber = 4;
        private bool uiVisible_;

        /// <summary>Field number 5.</summary>
        public const int CheckInstallerMaintenanceFieldNumber = 5;
        private bool checkInstallerMaintenance_;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static MessageParser<GetAppUpdateStatusRequest> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
            // Index 13 must match this message's position in the generated file descriptor.
            get { return ProcessOptimizerReflection.Descriptor.MessageTypes[13]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        Google.Protobuf.Reflection.MessageDescriptor IMessage.Descriptor {
            get { return Descriptor; }
        }
        /// <summary>
        /// Keeps tags this class does not know, so they pass through merge and re-serialization.
        /// </summary>
        private Google.Protobuf.UnknownFieldSet _unknownFields;


        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public GetAppUpdateStatusRequest() {
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public GetAppUpdateStatusRequest(GetAppUpdateStatusRequest other) : this() {
            afterRevision_ = other.afterRevision_;
            waitMs_ = other.waitMs_;
            registerUi_ = other.registerUi_;
            uiVisible_ = other.uiVisible_;
            checkInstallerMaintenance_ = other.checkInstallerMaintenance_;
            _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public GetAppUpdateStatusRequest Clone() {
            return new GetAppUpdateStatusRequest(this);
        }

        /// <summary>Field number 1.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public ulong AfterRevision {
            get { return afterRevision_; }
            set {
                afterRevision_ = value;
            }
        }

        /// <summary>Field number 2.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public uint WaitMs {
            get { return waitMs_; }
            set {
                waitMs_ = value;
            }
        }

        /// <summary>Field number 3.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool RegisterUi {
            get { return registerUi_; }
            set {
                registerUi_ = value;
            }
        }

        /// <summary>Field number 4.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool UiVisible {
            get { return uiVisible_; }
            set {
                uiVisible_ = value;
            }
        }

        /// <summary>Field number 5.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool CheckInstallerMaintenance {
            get { return checkInstallerMaintenance_; }
            set {
                checkInstallerMaintenance_ = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
            return Equals(other as GetAppUpdateStatusRequest);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(GetAppUpdateStatusRequest other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            if (AfterRevision != other.AfterRevision) return false;
            if (WaitMs != other.WaitMs) return false;
            if (RegisterUi != other.RegisterUi) return false;
            if (UiVisible != other.UiVisible) return false;
            if (CheckInstallerMaintenance != other.CheckInstallerMaintenance) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
            // Only non-default fields change the hash, so a request with every field at its
            // default hashes to 1, or to 1 XOR the unknown-field hash.
            int hash = 1;
            if (AfterRevision != 0UL) hash ^= AfterRevision.GetHashCode();
            if (WaitMs != 0) hash ^= WaitMs.GetHashCode();
            if (RegisterUi != false) hash ^= RegisterUi.GetHashCode();
            if (UiVisible != false) hash ^= UiVisible.GetHashCode();
            if (CheckInstallerMaintenance != false) hash ^= CheckInstallerMaintenance.GetHashCode();
            if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() {
            return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(Google.Protobuf.CodedOutputStream output) {
            output.WriteRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output) {
            // Tags are (field << 3) | 0 for varints: 8, 16, 24, 32 and 40 for fields 1 to 5, all
            // written in field-number order.
            if (AfterRevision != 0UL) {
              output.WriteRawTag(8);
              output.WriteUInt64(AfterRevision);
            }
            // A WaitMs of 0 is omitted, so a receiver sees 0 both when it was sent as 0 and when
            // it was never set.
            if (WaitMs != 0) {
              output.WriteRawTag(16);
              output.WriteUInt32(WaitMs);
            }
            if (RegisterUi != false) {
              // Each true flag is written as tag byte 24, 32 or 40 followed by the varint 1.
              output.WriteRawTag(24);
              output.WriteBool(RegisterUi);
            }
            if (UiVisible != false) {
              output.WriteRawTag(32);
              output.WriteBool(UiVisible);
            }
            if (CheckInstallerMaintenance != false) {
              output.WriteRawTag(40);
              output.WriteBool(CheckInstallerMaintenance);
            }
            if (_unknownFields != null) {
              _unknownFields.WriteTo(ref output);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
            // The size must match InternalWriteTo byte for byte. For example, AfterRevision = 1,
            // WaitMs = 0 and only RegisterUi true gives 1 + 1 + 1 + 1 = 4 bytes.
            int size = 0;
            if (AfterRevision != 0UL) {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeUInt64Size(AfterRevision);
            }
            if (WaitMs != 0) {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeUInt32Size(WaitMs);
            }
            if (RegisterUi != false) {
                // A bool costs one tag byte plus one value byte, since true is encoded as the
                // single-byte varint 1.
                size += 1 + 1;
            }
            if (UiVisible != false) {
                size += 1 + 1;
            }
            if (CheckInstallerMaintenance != false) {
                size += 1 + 1;
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(GetAppUpdateStatusRequest other) {
            // A null source leaves this request unchanged.
            if (other == null) {
                return;
            }
            // Only non-default source values overwrite, so a merge can switch a flag on but never
            // off, and cannot set AfterRevision or WaitMs back to 0.
            if (other.AfterRevision != 0UL) {
                AfterRevision = other.AfterRevision;
            }
            if (other.WaitMs != 0) {
                WaitMs = other.WaitMs;
            }
            if (other.RegisterUi != false) {
                RegisterUi = other.RegisterUi;
            }
            if (other.UiVisible != false) {
                UiVisible = other.UiVisible;
            }
            if (other.CheckInstallerMaintenance != false) {
                CheckInstallerMaintenance = other.CheckInstallerMaintenance;
            }
            _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(Google.Protobuf.CodedInputStream input) {
            input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input) {
            uint tag;
            // Reads tags until the input or the current length limit runs out.
            while ((tag = input.ReadTag()) != 0) {
              // Stops at an end-group tag so an enclosing reader can carry on from there.
              if ((tag & 7) == 4) {
                // Abort on any end group tag.
                return;
              }
              switch(tag) {
                default:
                  // Unknown tags, including a known field number sent with an unexpected wire
                  // type, go to _unknownFields.
                  _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                  break;
                case 8: {
                  AfterRevision = input.ReadUInt64();
                  break;
                }
                case 16: {
                  WaitMs = input.ReadUInt32();
                  break;
                }
                case 24: {
                  // ReadBool treats any non-zero varint as true.
                  RegisterUi = input.ReadBool();
                  break;
                }
                case 32: {
                  UiVisible = input.ReadBool();
                  break;
                }
                case 40: {
                  CheckInstallerMaintenance = input.ReadBool();
                  break;
                }
              }
            }
        }
    }

    /// <summary>
    /// Request message with no declared fields; its schema entry is message type 14. Its content,
    /// if any, is unknown fields carried through unchanged.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Tag-compatible daemon contract message name.")]
    public sealed class CheckForAppUpdateRequest : IMessage<CheckForAppUpdateRequest>, IDeepCloneable<CheckForAppUpdateRequest>, IBufferMessage
    {
        /// <summary>
        /// The parser yields an empty request; parsing adds nothing but unknown fields.
        /// </summary>
        private static readonly MessageParser<CheckForAppUpdateRequest> _parser =
            new MessageParser<CheckForAppUpdateRequest>(static () => new CheckForAppUpdateRequest());
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static MessageParser<CheckForAppUpdateRequest> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
            get { return ProcessOptimizerReflection.Descriptor.MessageTypes[14]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        Google.Protobuf.Reflection.MessageDescriptor IMessage.Descriptor {
            get { return Descriptor; }
        }
        /// <summary>
        /// The only state this class holds; equality, hashing, size and serialization depend on it
        /// alone.
        /// </summary>
        private Google.Protobuf.UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public CheckForAppUpdateRequest() {
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public CheckForAppUpdateRequest(CheckForAppUpdateRequest other) : this() {
            // With no declared fields, copying means cloning the unknown fields.
            _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public CheckForAppUpdateRequest Clone() {
            return new CheckForAppUpdateRequest(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
            return Equals(other as CheckForAppUpdateRequest);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(CheckForAppUpdateRequest other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
            // A request with no unknown fields hashes to 1.
            int hash = 1;
            if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() {
            return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(Google.Protobuf.CodedOutputStream output) {
            output.WriteRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output) {
            // An instance with no unknown fields writes zero bytes, which is a valid encoding of
            // this message.
            if (_unknownFields != null) {
              _unknownFields.WriteTo(ref output);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
            // Size is 0 unless unknown fields were kept, matching the zero bytes InternalWriteTo
            // writes in that case.
            int size = 0;
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(CheckForAppUpdateRequest other) {
            // Ignores a null source, otherwise folds in the source's unknown fields.
            if (other == null) {
                return;
            }
            _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(Google.Protobuf.CodedInputStream input) {
            input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input) {
            uint tag;
            // Reads until the input ends, stopping early at an end-group tag.
            while ((tag = input.ReadTag()) != 0) {
              if ((tag & 7) == 4) {
                // Abort on any end group tag.
                return;
              }
              switch(tag) {
                default:
                  // Every tag falls to this default branch, so all incoming fields are kept as
                  // unknown fields and written back out unchanged.
                  _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                  break;
              }
            }
        }
    }
    #endregion
}
