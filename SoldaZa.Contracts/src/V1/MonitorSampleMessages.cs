/*
 * Defines three protocol buffer messages: a read position made of two unsigned counters, a page of
 * monitor samples that can carry the next such position, and a request holding three inclusion
 * flags. Each class writes itself through InternalWriteTo, sizes itself with CalculateSize, and
 * reads itself through InternalMergeFrom. The public WriteTo and MergeFrom(CodedInputStream) hand
 * off to those buffer-based routines through IBufferMessage. Fields left at zero, false or null
 * are skipped both on the wire and by message-to-message merges, so they read back as defaults.
 * Tags that no switch recognises are kept in an unknown-field set and written back out, so extra
 * fields survive a read and re-write. MonitorSampleListResult embeds MonitorReadCursor as its
 * fifth field.
 */
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace SoldaZa.Contracts.V1;

/// <summary>
/// Position made of two unsigned counters. Both zero is the default state and encodes to zero
/// bytes, so on the wire an all-zero cursor looks the same as an empty message.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class MonitorReadCursor : global::Google.Protobuf.IMessage<MonitorReadCursor>, global::Google.Protobuf.IBufferMessage
{
    /// <summary>
    /// Shared parser whose factory makes a fresh instance before merging input into it, so each
    /// parse returns a new object rather than reusing an earlier one.
    /// </summary>
    private static readonly global::Google.Protobuf.MessageParser<MonitorReadCursor> _parser = new global::Google.Protobuf.MessageParser<MonitorReadCursor>(() => new MonitorReadCursor());
    /// <summary>
    /// Holds fields that arrived with tags this class does not handle. It stays null until one
    /// appears, and every use below checks for null first.
    /// </summary>
    private global::Google.Protobuf.UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.MessageParser<MonitorReadCursor> Parser { get { return _parser; } }

    /// <summary>
    /// Looks up this type by position in the reflection descriptor's message list, so the index
    /// must stay in step with the order of messages in that descriptor.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor => ProcessOptimizerReflection.Descriptor.MessageTypes[208];

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor => Descriptor;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MonitorReadCursor()
    {
    }

    /// <summary>
    /// Copies both counters by value and clones the unknown-field set, so later edits to either
    /// instance do not show in the other.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MonitorReadCursor(MonitorReadCursor other) : this()
    {
        segmentIndex_ = other.segmentIndex_;
        recordIndex_ = other.recordIndex_;
        _unknownFields = global::Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MonitorReadCursor Clone()
    {
        return new MonitorReadCursor(this);
    }

    /// <summary>
    /// Field numbers here are tied to the tags in the read and write code: tag 8 is field 1 shifted
    /// left three bits with varint wire type 0, and tag 16 is field 2.
    /// </summary>
    public const int SegmentIndexFieldNumber = 1;
    private uint segmentIndex_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint SegmentIndex { get { return segmentIndex_; } set { segmentIndex_ = value; } }

    public const int RecordIndexFieldNumber = 2;
    private uint recordIndex_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint RecordIndex { get { return recordIndex_; } set { recordIndex_ = value; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as MonitorReadCursor);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(MonitorReadCursor other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        // Both counters and the unknown fields must match, so a cursor that carries an extra
        // unrecognised field is not equal to one without it.
        if (SegmentIndex != other.SegmentIndex) return false;
        if (RecordIndex != other.RecordIndex) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        // Starts at 1 and XORs in only non-zero counters, so a default cursor hashes to 1. With
        // SegmentIndex 3 and RecordIndex 5 the hash is 1^3^5 = 7, and swapping the two values also
        // gives 7; Equals still tells such cursors apart.
        int hash = 1;
        if (SegmentIndex != 0U) hash ^= SegmentIndex.GetHashCode();
        if (RecordIndex != 0U) hash ^= RecordIndex.GetHashCode();
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    /// <summary>
    /// Renders the message as diagnostic JSON through JsonFormatter, which is also what the
    /// DebuggerDisplay attribute on the class shows.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return global::Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(global::Google.Protobuf.CodedOutputStream output)
    {
        // WriteRawMessage reaches InternalWriteTo below through the IBufferMessage interface, so
        // that method holds the real encoding.
        output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void global::Google.Protobuf.IBufferMessage.InternalWriteTo(ref global::Google.Protobuf.WriteContext output)
    {
        // Zero counters are left out entirely, following the proto3 rule that a missing scalar
        // reads back as its default.
        if (SegmentIndex != 0U)
        {
            output.WriteRawTag(8);
            output.WriteUInt32(SegmentIndex);
        }
        if (RecordIndex != 0U)
        {
            output.WriteRawTag(16);
            output.WriteUInt32(RecordIndex);
        }
        // Unknown fields are written after the known ones, whatever position they held in the
        // input.
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        // Mirrors InternalWriteTo condition by condition, so the two must change together. Each
        // counter costs one tag byte plus its varint: SegmentIndex 300 needs two varint bytes and
        // adds 3, while any value below 128 adds 2.
        int size = 0;
        if (SegmentIndex != 0U)
        {
            size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeUInt32Size(SegmentIndex);
        }
        if (RecordIndex != 0U)
        {
            size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeUInt32Size(RecordIndex);
        }
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(MonitorReadCursor other)
    {
        // A null source is a no-op. Only non-zero counters are copied, so a merge can change a
        // counter but never reset it to zero; assign the property directly to clear one.
        if (other == null)
        {
            return;
        }
        if (other.SegmentIndex != 0U)
        {
            SegmentIndex = other.SegmentIndex;
        }
        if (other.RecordIndex != 0U)
        {
            RecordIndex = other.RecordIndex;
        }
        _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(global::Google.Protobuf.CodedInputStream input)
    {
        // Reads into this instance and overlays what is already set, rather than starting again
        // from defaults.
        input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void global::Google.Protobuf.IBufferMessage.InternalMergeFrom(ref global::Google.Protobuf.ParseContext input)
    {
        uint tag;
        // ReadTag yields 0 at the end of the input or of the current length limit, which ends the
        // loop.
        while ((tag = input.ReadTag()) != 0)
        {
            // Wire type 4 marks the end of a group; returning here stops parsing when this message
            // is read as a group inside another.
            if ((tag & 7) == 4)
            {
                return;
            }
            // Only the exact tags 8 and 16 fill the counters. The same field numbers sent with
            // another wire type fall to default and are kept as unknown fields. A repeated tag
            // overwrites the earlier value, so the last one wins.
            switch (tag)
            {
                default:
                    _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8:
                    {
                        SegmentIndex = input.ReadUInt32();
                        break;
                    }
                case 16:
                    {
                        RecordIndex = input.ReadUInt32();
                        break;
                    }
            }
        }
    }

}

/// <summary>
/// A page of results: a list of samples, four scalars and an optional nested cursor. Unlike the
/// plain counters, NextCursor tracks presence: null means absent, and a non-null cursor is written
/// even when both of its counters are zero.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class MonitorSampleListResult : global::Google.Protobuf.IMessage<MonitorSampleListResult>, global::Google.Protobuf.IBufferMessage
{
    /// <summary>
    /// Shared parser; each parse builds a new result through this factory and then merges the input
    /// into it.
    /// </summary>
    private static readonly global::Google.Protobuf.MessageParser<MonitorSampleListResult> _parser = new global::Google.Protobuf.MessageParser<MonitorSampleListResult>(() => new MonitorSampleListResult());
    private global::Google.Protobuf.UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.MessageParser<MonitorSampleListResult> Parser { get { return _parser; } }

    /// <summary>
    /// Position lookup in the reflection descriptor's message list, kept in step with that list's
    /// order like the cursor's.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor => ProcessOptimizerReflection.Descriptor.MessageTypes[209];

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor => Descriptor;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MonitorSampleListResult()
    {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MonitorSampleListResult(MonitorSampleListResult other) : this()
    {
        // The copy gets its own sample list from samples_.Clone() and its own cursor from Clone()
        // when one is present, so adding to one list or editing one cursor does not touch the
        // other instance.
        samples_ = other.samples_.Clone();
        nextFromUnixMs_ = other.nextFromUnixMs_;
        truncated_ = other.truncated_;
        corruptRecords_ = other.corruptRecords_;
        nextCursor_ = other.nextCursor_ != null ? other.nextCursor_.Clone() : null;
        cursorRebased_ = other.cursorRebased_;
        _unknownFields = global::Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MonitorSampleListResult Clone()
    {
        return new MonitorSampleListResult(this);
    }

    public const int SamplesFieldNumber = 1;
    /// <summary>
    /// Codec for field 1 with tag 10 (field 1, length-delimited wire type 2), used to write each
    /// sample and to read entries back.
    /// </summary>
    private static readonly global::Google.Protobuf.FieldCodec<MonitorSample> _repeated_samples_codec
        = global::Google.Protobuf.FieldCodec.ForMessage(10, MonitorSample.Parser);
    /// <summary>
    /// Created once and never replaced. Samples has no setter, so callers add to or clear this
    /// list, and it is never null.
    /// </summary>
    private readonly global::Google.Protobuf.Collections.RepeatedField<MonitorSample> samples_ = [];
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.Collections.RepeatedField<MonitorSample> Samples
    {
        get { return samples_; }
    }

    public const int NextFromUnixMsFieldNumber = 2;
    /// <summary>
    /// Signed 64-bit value encoded as a plain varint, so any negative number takes ten bytes on the
    /// wire.
    /// </summary>
    private long nextFromUnixMs_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long NextFromUnixMs { get { return nextFromUnixMs_; } set { nextFromUnixMs_ = value; } }

    public const int TruncatedFieldNumber = 3;
    private bool truncated_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Truncated { get { return truncated_; } set { truncated_ = value; } }

    public const int CorruptRecordsFieldNumber = 4;
    private uint corruptRecords_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint CorruptRecords { get { return corruptRecords_; } set { corruptRecords_ = value; } }

    public const int NextCursorFieldNumber = 5;
    /// <summary>
    /// Null means no cursor is sent; assigning any MonitorReadCursor, even an all-zero one, makes
    /// it present.
    /// </summary>
    private MonitorReadCursor nextCursor_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MonitorReadCursor NextCursor { get { return nextCursor_; } set { nextCursor_ = value; } }

    public const int CursorRebasedFieldNumber = 6;
    private bool cursorRebased_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool CursorRebased { get { return cursorRebased_; } set { cursorRebased_ = value; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as MonitorSampleListResult);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(MonitorSampleListResult other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        // samples_.Equals compares the lists element by element in order. object.Equals treats two
        // null cursors as equal, but a null cursor and an empty one as different, matching how
        // presence is written.
        if (!samples_.Equals(other.samples_)) return false;
        if (NextFromUnixMs != other.NextFromUnixMs) return false;
        if (Truncated != other.Truncated) return false;
        if (CorruptRecords != other.CorruptRecords) return false;
        if (!object.Equals(NextCursor, other.NextCursor)) return false;
        if (CursorRebased != other.CursorRebased) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        // The sample list's hash is always mixed in, even when the list is empty; the scalars only
        // when non-default, and the cursor only when present.
        hash ^= samples_.GetHashCode();
        if (NextFromUnixMs != 0L) hash ^= NextFromUnixMs.GetHashCode();
        if (Truncated != false) hash ^= Truncated.GetHashCode();
        if (CorruptRecords != 0U) hash ^= CorruptRecords.GetHashCode();
        if (nextCursor_ != null) hash ^= NextCursor.GetHashCode();
        if (CursorRebased != false) hash ^= CursorRebased.GetHashCode();
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return global::Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(global::Google.Protobuf.CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void global::Google.Protobuf.IBufferMessage.InternalWriteTo(ref global::Google.Protobuf.WriteContext output)
    {
        // Each sample is written as its own tag-10 entry before the scalar fields; an empty list
        // writes nothing at all.
        samples_.WriteTo(ref output, _repeated_samples_codec);
        if (NextFromUnixMs != 0L)
        {
            output.WriteRawTag(16);
            output.WriteInt64(NextFromUnixMs);
        }
        if (Truncated != false)
        {
            output.WriteRawTag(24);
            output.WriteBool(Truncated);
        }
        if (CorruptRecords != 0U)
        {
            output.WriteRawTag(32);
            output.WriteUInt32(CorruptRecords);
        }
        // Presence rather than value decides this write: an all-zero cursor still emits tag 42
        // followed by a length of 0.
        if (nextCursor_ != null)
        {
            output.WriteRawTag(42);
            output.WriteMessage(NextCursor);
        }
        if (CursorRebased != false)
        {
            output.WriteRawTag(48);
            output.WriteBool(CursorRebased);
        }
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        // Conditions and order match InternalWriteTo. Each bool costs a tag byte plus one value
        // byte. A NextFromUnixMs of -1 adds 1 + 10 = 11. A present but empty cursor adds 1 tag
        // byte plus ComputeMessageSize, which is 1 length byte and 0 body bytes, giving 2.
        size += samples_.CalculateSize(_repeated_samples_codec);
        if (NextFromUnixMs != 0L)
        {
            size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeInt64Size(NextFromUnixMs);
        }
        if (Truncated != false)
        {
            size += 1 + 1;
        }
        if (CorruptRecords != 0U)
        {
            size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeUInt32Size(CorruptRecords);
        }
        if (nextCursor_ != null)
        {
            size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeMessageSize(NextCursor);
        }
        if (CursorRebased != false)
        {
            size += 1 + 1;
        }
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(MonitorSampleListResult other)
    {
        if (other == null)
        {
            return;
        }
        // Samples from the other message are appended after this one's and never replace them, so
        // merging two pages joins their lists.
        samples_.Add(other.samples_);
        if (other.NextFromUnixMs != 0L)
        {
            NextFromUnixMs = other.NextFromUnixMs;
        }
        if (other.Truncated != false)
        {
            Truncated = other.Truncated;
        }
        if (other.CorruptRecords != 0U)
        {
            CorruptRecords = other.CorruptRecords;
        }
        // A present source cursor is merged field by field into this cursor, which is created
        // first if absent. A non-zero counter in the source overwrites; a zero one leaves the
        // current counter as it was.
        if (other.nextCursor_ != null)
        {
            if (nextCursor_ == null)
            {
                NextCursor = new global::SoldaZa.Contracts.V1.MonitorReadCursor();
            }
            NextCursor.MergeFrom(other.NextCursor);
        }
        // As with the other bools, a merge can set CursorRebased or Truncated to true but never
        // back to false.
        if (other.CursorRebased != false)
        {
            CursorRebased = other.CursorRebased;
        }
        _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(global::Google.Protobuf.CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void global::Google.Protobuf.IBufferMessage.InternalMergeFrom(ref global::Google.Protobuf.ParseContext input)
    {
        uint tag;
        // Same loop as the cursor's: a zero tag ends the input and an end-group tag ends this
        // message.
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
            {
                return;
            }
            switch (tag)
            {
                default:
                    _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                // Each tag-10 entry adds one sample, so samples spread through the input are
                // gathered in the order they are read.
                case 10:
                    {
                        samples_.AddEntriesFrom(ref input, _repeated_samples_codec);
                        break;
                    }
                case 16:
                    {
                        NextFromUnixMs = input.ReadInt64();
                        break;
                    }
                case 24:
                    {
                        Truncated = input.ReadBool();
                        break;
                    }
                case 32:
                    {
                        CorruptRecords = input.ReadUInt32();
                        break;
                    }
                // When a cursor already exists, ReadMessage merges into it instead of replacing
                // it, so two tag-42 entries in one input combine under the same rule as MergeFrom.
                case 42:
                    {
                        if (nextCursor_ == null)
                        {
                            NextCursor = new global::SoldaZa.Contracts.V1.MonitorReadCursor();
                        }
                        input.ReadMessage(NextCursor);
                        break;
                    }
                case 48:
                    {
                        CursorRebased = input.ReadBool();
                        break;
                    }
            }
        }
    }

}

/// <summary>
/// Three independent on/off flags; with all of them false the message encodes to zero bytes.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class GetDesktopTelemetryRequest : global::Google.Protobuf.IMessage<GetDesktopTelemetryRequest>, global::Google.Protobuf.IBufferMessage
{
    /// <summary>
    /// Shared parser; each parse creates a fresh request through this factory.
    /// </summary>
    private static readonly global::Google.Protobuf.MessageParser<GetDesktopTelemetryRequest> _parser = new global::Google.Protobuf.MessageParser<GetDesktopTelemetryRequest>(() => new GetDesktopTelemetryRequest());
    private global::Google.Protobuf.UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.MessageParser<GetDesktopTelemetryRequest> Parser { get { return _parser; } }

    /// <summary>
    /// Position lookup in the reflection descriptor's message list, like the two classes above.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor => ProcessOptimizerReflection.Descriptor.MessageTypes[210];

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor => Descriptor;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GetDesktopTelemetryRequest()
    {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GetDesktopTelemetryRequest(GetDesktopTelemetryRequest other) : this()
    {
        // Copies the three flags by value and clones the unknown-field set, so the two instances
        // stay independent.
        includeCpuThermal_ = other.includeCpuThermal_;
        includeFrames_ = other.includeFrames_;
        includeMemory_ = other.includeMemory_;
        _unknownFields = global::Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GetDesktopTelemetryRequest Clone()
    {
        return new GetDesktopTelemetryRequest(this);
    }

    /// <summary>
    /// Tags below follow from these numbers with varint wire type 0: 8 for field 1, 16 for field 2,
    /// 24 for field 3.
    /// </summary>
    public const int IncludeCpuThermalFieldNumber = 1;
    private bool includeCpuThermal_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IncludeCpuThermal { get { return includeCpuThermal_; } set { includeCpuThermal_ = value; } }

    public const int IncludeFramesFieldNumber = 2;
    private bool includeFrames_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IncludeFrames { get { return includeFrames_; } set { includeFrames_ = value; } }

    public const int IncludeMemoryFieldNumber = 3;
    private bool includeMemory_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IncludeMemory { get { return includeMemory_; } set { includeMemory_ = value; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as GetDesktopTelemetryRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(GetDesktopTelemetryRequest other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        // All three flags and the unknown fields must match for two requests to be equal.
        if (IncludeCpuThermal != other.IncludeCpuThermal) return false;
        if (IncludeFrames != other.IncludeFrames) return false;
        if (IncludeMemory != other.IncludeMemory) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        // A true bool hashes as 1, so one true flag gives 1^1 = 0, two give 1, and three give 0.
        // The all-false request also hashes to 1; Equals separates such cases.
        if (IncludeCpuThermal != false) hash ^= IncludeCpuThermal.GetHashCode();
        if (IncludeFrames != false) hash ^= IncludeFrames.GetHashCode();
        if (IncludeMemory != false) hash ^= IncludeMemory.GetHashCode();
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return global::Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(global::Google.Protobuf.CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void global::Google.Protobuf.IBufferMessage.InternalWriteTo(ref global::Google.Protobuf.WriteContext output)
    {
        // Only true flags are written; with all three true the output is the six bytes 08 01 10 01
        // 18 01.
        if (IncludeCpuThermal != false)
        {
            output.WriteRawTag(8);
            output.WriteBool(IncludeCpuThermal);
        }
        if (IncludeFrames != false)
        {
            output.WriteRawTag(16);
            output.WriteBool(IncludeFrames);
        }
        if (IncludeMemory != false)
        {
            output.WriteRawTag(24);
            output.WriteBool(IncludeMemory);
        }
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        // Each true flag costs exactly two bytes, a one-byte tag and a one-byte value, so the
        // known part is 0, 2, 4 or 6 bytes.
        int size = 0;
        if (IncludeCpuThermal != false)
        {
            size += 1 + 1;
        }
        if (IncludeFrames != false)
        {
            size += 1 + 1;
        }
        if (IncludeMemory != false)
        {
            size += 1 + 1;
        }
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(GetDesktopTelemetryRequest other)
    {
        // A null source is a no-op. A merge can turn a flag on but never off, since false in the
        // source is skipped; assign the property to clear one.
        if (other == null)
        {
            return;
        }
        if (other.IncludeCpuThermal != false)
        {
            IncludeCpuThermal = other.IncludeCpuThermal;
        }
        if (other.IncludeFrames != false)
        {
            IncludeFrames = other.IncludeFrames;
        }
        if (other.IncludeMemory != false)
        {
            IncludeMemory = other.IncludeMemory;
        }
        _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(global::Google.Protobuf.CodedInputStream input)
    {
        // Reads into this instance on top of any flags already set.
        input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void global::Google.Protobuf.IBufferMessage.InternalMergeFrom(ref global::Google.Protobuf.ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
            {
                return;
            }
            // Only the exact tags 8, 16 and 24 set the flags. Other wire types for these field
            // numbers are kept as unknown fields, and a repeated tag lets the last value win.
            switch (tag)
            {
                default:
                    _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8:
                    {
                        IncludeCpuThermal = input.ReadBool();
                        break;
                    }
                case 16:
                    {
                        IncludeFrames = input.ReadBool();
                        break;
                    }
                case 24:
                    {
                        IncludeMemory = input.ReadBool();
                        break;
                    }
            }
        }
    }

}
