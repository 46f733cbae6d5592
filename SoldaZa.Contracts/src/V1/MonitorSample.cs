/*
 * Defines three protocol buffer message types: a session context, a monitor sample and a per-core
 * temperature reading. Each type keeps its values in private fields behind plain properties and
 * encodes and decodes them with Google.Protobuf streams. On write, a field is emitted only when it
 * differs from zero or null, and CalculateSize predicts exactly those bytes. On read, tags are
 * dispatched to fields and any tag not recognised is kept in an unknown-field set so it survives a
 * later write. MonitorSample nests a MonitorSessionContext, and both merge nested messages in
 * place rather than replacing them.
 */
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace SoldaZa.Contracts.V1;

// ── Sessions ───────────────────────────────────────────────────────────────

[DebuggerDisplay("{ToString(),nq}")]
public sealed class MonitorSessionContext : IMessage<MonitorSessionContext>, IMessage, global::System.IEquatable<MonitorSessionContext>, IDeepCloneable<MonitorSessionContext>, IBufferMessage
{
    /// <summary>
    /// The factory hands the parser a fresh empty instance, which the parse loop then fills through
    /// InternalMergeFrom.
    /// </summary>
    private static readonly MessageParser<MonitorSessionContext> _parser = new MessageParser<MonitorSessionContext>(() => new MonitorSessionContext());
    /// <summary>
    /// Stays null until a tag outside fields 1 to 3 is parsed or merged in, and is written back out
    /// after the known fields.
    /// </summary>
    private UnknownFieldSet? _unknownFields;

    /// <summary>
    /// Each field number combines with its wire type to form the tag the switch matches, computed
    /// as number shifted left by 3, OR wire type; field 1 as varint gives 8, field 2 as
    /// length-delimited gives 18, field 3 as varint gives 24.
    /// </summary>
    public const int SessionIdFieldNumber = 1;
    private long sessionId_;
    public const int GameFieldNumber = 2;
    private MonitorGameTarget? game_;
    public const int SegmentIndexFieldNumber = 3;
    private uint segmentIndex_;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageParser<MonitorSessionContext> Parser => _parser;

    /// <summary>
    /// Looks the descriptor up by position in the shared reflection file's message list, so the
    /// index has to stay in step with that list.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => ProcessOptimizerReflection.Descriptor.MessageTypes[204];

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public MonitorSessionContext()
    {
    }

    /// <summary>
    /// Scalars are copied by value, while Game is cloned, so editing the copy's nested target
    /// leaves the source untouched.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public MonitorSessionContext(MonitorSessionContext other) : this()
    {
        sessionId_ = other.sessionId_;
        game_ = other.game_?.Clone();
        segmentIndex_ = other.segmentIndex_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public MonitorSessionContext Clone() => new MonitorSessionContext(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public long SessionId
    {
        get => sessionId_;
        set => sessionId_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public MonitorGameTarget? Game
    {
        get => game_;
        set => game_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public uint SegmentIndex
    {
        get => segmentIndex_;
        set => segmentIndex_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override bool Equals(object? other) => Equals(other as MonitorSessionContext);

    /// <summary>
    /// Compares field by field; Game uses its own Equals through object.Equals, so two null targets
    /// match and a null against a non-null does not.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public bool Equals(MonitorSessionContext? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(other, this)) return true;
        if (SessionId != other.SessionId) return false;
        if (!object.Equals(Game, other.Game)) return false;
        if (SegmentIndex != other.SegmentIndex) return false;
        return object.Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Each field at its default is skipped, so an all-default message hashes to 1; equal messages
    /// pick the same branches and so get the same hash.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (SessionId != 0L) hash ^= SessionId.GetHashCode();
        if (game_ != null) hash ^= Game!.GetHashCode();
        if (SegmentIndex != 0u) hash ^= SegmentIndex.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    /// <summary>
    /// Fields are written in number order and skipped at zero or null, so a default message writes
    /// no bytes; for example SessionId 5 alone encodes as tag byte 8 followed by the varint 5, two
    /// bytes in all.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (SessionId != 0L)
        {
            output.WriteRawTag(8);
            output.WriteInt64(SessionId);
        }
        if (game_ != null)
        {
            output.WriteRawTag(18);
            output.WriteMessage(Game);
        }
        if (SegmentIndex != 0u)
        {
            output.WriteRawTag(24);
            output.WriteUInt32(SegmentIndex);
        }
        _unknownFields?.WriteTo(ref output);
    }

    /// <summary>
    /// Mirrors InternalWriteTo branch for branch: one byte of tag plus the value's varint length,
    /// or the length prefix plus body for Game; SessionId 300 adds 1 + 2 = 3 bytes.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (SessionId != 0L) size += 1 + CodedOutputStream.ComputeInt64Size(SessionId);
        if (game_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(Game);
        if (SegmentIndex != 0u) size += 1 + CodedOutputStream.ComputeUInt32Size(SegmentIndex);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    /// <summary>
    /// Only non-zero scalars overwrite, so a zero in other never clears a value here; Game is
    /// merged into the existing target, or into a new one when none exists yet.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(MonitorSessionContext? other)
    {
        if (other is null) return;
        if (other.SessionId != 0L) SessionId = other.SessionId;
        if (other.game_ != null)
        {
            if (game_ == null) Game = new MonitorGameTarget();
            Game!.MergeFrom(other.Game);
        }
        if (other.SegmentIndex != 0u) SegmentIndex = other.SegmentIndex;
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    /// <summary>
    /// Reads tags until ReadTag returns 0 at the end of the input or of the current length limit.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0u)
        {
            // Wire type 4 marks the end of a group, so parsing stops here and control returns to
            // the caller that opened the group.
            if ((tag & 7u) == 4u) return;
            switch (tag)
            {
                case 8:
                    SessionId = input.ReadInt64();
                    break;
                case 18:
                    // A repeated field-2 entry merges into the same target instead of replacing
                    // it, matching MergeFrom.
                    if (game_ == null) Game = new MonitorGameTarget();
                    input.ReadMessage(Game);
                    break;
                case 24:
                    SegmentIndex = input.ReadUInt32();
                    break;
                // Unrecognised tags are skipped over but kept, so fields from a newer schema
                // survive a read and write round trip.
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}

// ── Sample Set ─────────────────────────────────────────────────────────────

[DebuggerDisplay("{ToString(),nq}")]
public sealed class MonitorSample : IMessage<MonitorSample>, IMessage, global::System.IEquatable<MonitorSample>, IDeepCloneable<MonitorSample>, IBufferMessage
{
    private static readonly MessageParser<MonitorSample> _parser = new MessageParser<MonitorSample>(() => new MonitorSample());
    /// <summary>
    /// Tag 26 is field 3 with the length-delimited wire type; one codec both writes and reads every
    /// process entry.
    /// </summary>
    private static readonly FieldCodec<MonitorProcessSample> _repeated_processes_codec = FieldCodec.ForMessage(26u, MonitorProcessSample.Parser);
    /// <summary>
    /// Null until an unrecognised tag is parsed or merged in.
    /// </summary>
    private UnknownFieldSet? _unknownFields;

    public const int SourceFieldNumber = 1;
    private MonitorSampleSource source_;
    public const int SystemFieldNumber = 2;
    private MonitorSystemSample? system_;
    public const int ProcessesFieldNumber = 3;
    /// <summary>
    /// Readonly and created with the object, so Processes is never null and callers edit this same
    /// list directly rather than assigning a new one.
    /// </summary>
    private readonly RepeatedField<MonitorProcessSample> processes_ = new RepeatedField<MonitorProcessSample>();
    public const int ContextFieldNumber = 4;
    private MonitorSessionContext? context_;
    public const int FramesFieldNumber = 5;
    private FrameStats? frames_;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageParser<MonitorSample> Parser => _parser;

    /// <summary>
    /// Resolved by position in the same reflection file as MonitorSessionContext, one entry before
    /// it.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => ProcessOptimizerReflection.Descriptor.MessageTypes[203];

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public MonitorSample()
    {
    }

    /// <summary>
    /// The process list is cloned rather than shared, and the nested system, context and frame
    /// messages are cloned when present.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public MonitorSample(MonitorSample other) : this()
    {
        source_ = other.source_;
        system_ = other.system_?.Clone();
        processes_ = other.processes_.Clone();
        context_ = other.context_?.Clone();
        frames_ = other.frames_?.Clone();
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public MonitorSample Clone() => new MonitorSample(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public MonitorSampleSource Source
    {
        get => source_;
        set => source_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public MonitorSystemSample? System
    {
        get => system_;
        set => system_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public RepeatedField<MonitorProcessSample> Processes => processes_;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public MonitorSessionContext? Context
    {
        get => context_;
        set => context_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public FrameStats? Frames
    {
        get => frames_;
        set => frames_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override bool Equals(object? other) => Equals(other as MonitorSample);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public bool Equals(MonitorSample? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(other, this)) return true;
        if (Source != other.Source) return false;
        if (!object.Equals(this.System, other.System)) return false;
        if (!processes_.Equals(other.processes_)) return false;
        if (!object.Equals(Context, other.Context)) return false;
        if (!object.Equals(Frames, other.Frames)) return false;
        return object.Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        // The enum's zero value counts as unset and leaves the hash unchanged, just as it is
        // skipped on write.
        if (Source != default) hash ^= Source.GetHashCode();
        if (system_ != null) hash ^= this.System!.GetHashCode();
        // The list's hash is always mixed in, even when empty, since the list itself is never
        // null.
        hash ^= processes_.GetHashCode();
        if (context_ != null) hash ^= Context!.GetHashCode();
        if (frames_ != null) hash ^= Frames!.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    /// <summary>
    /// Writes fields in number order; the repeated field emits one tag-26 entry per process and
    /// nothing at all when the list is empty.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (Source != default)
        {
            output.WriteRawTag(8);
            output.WriteEnum((int)Source);
        }
        if (system_ != null)
        {
            output.WriteRawTag(18);
            output.WriteMessage(this.System);
        }
        // Each element is written with its own tag and length prefix by the shared codec.
        processes_.WriteTo(ref output, _repeated_processes_codec);
        if (context_ != null)
        {
            output.WriteRawTag(34);
            output.WriteMessage(Context);
        }
        if (frames_ != null)
        {
            output.WriteRawTag(42);
            output.WriteMessage(Frames);
        }
        _unknownFields?.WriteTo(ref output);
    }

    /// <summary>
    /// Follows the same branches as InternalWriteTo so the declared size equals the bytes written.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (Source != default) size += 1 + CodedOutputStream.ComputeEnumSize((int)Source);
        if (system_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(this.System);
        // Covers every element's tag, length prefix and body, and is 0 for an empty list.
        size += processes_.CalculateSize(_repeated_processes_codec);
        if (context_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(Context);
        if (frames_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(Frames);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    /// <summary>
    /// Scalars overwrite only when non-default, nested messages merge into existing ones, and the
    /// process list is appended to, so merging the same sample twice doubles its processes.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(MonitorSample? other)
    {
        if (other is null) return;
        if (other.Source != default) Source = other.Source;
        if (other.system_ != null)
        {
            if (system_ == null) this.System = new MonitorSystemSample();
            this.System!.MergeFrom(other.System);
        }
        // Appends rather than replaces, keeping existing entries ahead of the incoming ones.
        processes_.Add(other.processes_);
        if (other.context_ != null)
        {
            if (context_ == null) Context = new MonitorSessionContext();
            Context!.MergeFrom(other.Context);
        }
        if (other.frames_ != null)
        {
            if (frames_ == null) Frames = new FrameStats();
            Frames!.MergeFrom(other.Frames);
        }
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0u)
        {
            // Wire type 4 ends a group, so parsing returns without reading further.
            if ((tag & 7u) == 4u) return;
            switch (tag)
            {
                // The raw integer is cast directly, so a number with no named member is still
                // stored as that value.
                case 8:
                    Source = (MonitorSampleSource)input.ReadEnum();
                    break;
                case 18:
                    if (system_ == null) this.System = new MonitorSystemSample();
                    input.ReadMessage(this.System);
                    break;
                // Each tag-26 occurrence adds another process, so entries spread through the input
                // accumulate in the order read.
                case 26:
                    processes_.AddEntriesFrom(ref input, _repeated_processes_codec);
                    break;
                case 34:
                    // Repeated context entries merge into one instance, the same rule MergeFrom
                    // follows.
                    if (context_ == null) Context = new MonitorSessionContext();
                    input.ReadMessage(Context);
                    break;
                case 42:
                    if (frames_ == null) Frames = new FrameStats();
                    input.ReadMessage(Frames);
                    break;
                // Any other tag is preserved so it can be written out again.
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}

// ── Events ─────────────────────────────────────────────────────────────────

[DebuggerDisplay("{ToString(),nq}")]
public sealed class MonitorCoreTemperature : IMessage<MonitorCoreTemperature>, IMessage, global::System.IEquatable<MonitorCoreTemperature>, IDeepCloneable<MonitorCoreTemperature>, IBufferMessage
{
    /// <summary>
    /// Used by the reflection layer to produce instances before they are filled from input.
    /// </summary>
    private static readonly MessageParser<MonitorCoreTemperature> _parser = new MessageParser<MonitorCoreTemperature>(() => new MonitorCoreTemperature());
    private UnknownFieldSet? _unknownFields;

    /// <summary>
    /// All three fields are unsigned varints, so their tags are 8, 16 and 24 for fields 1, 2 and 3.
    /// </summary>
    public const int LogicalIndexFieldNumber = 1;
    private uint logicalIndex_;
    public const int CelsiusFieldNumber = 2;
    private uint celsius_;
    public const int EfficiencyClassFieldNumber = 3;
    private uint efficiencyClass_;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageParser<MonitorCoreTemperature> Parser => _parser;

    /// <summary>
    /// Taken by position from the shared reflection file, one entry before MonitorSample.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => ProcessOptimizerReflection.Descriptor.MessageTypes[202];

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public MonitorCoreTemperature()
    {
    }

    /// <summary>
    /// Every field is a scalar, so the copy only needs the unknown-field set cloned separately.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public MonitorCoreTemperature(MonitorCoreTemperature other) : this()
    {
        logicalIndex_ = other.logicalIndex_;
        celsius_ = other.celsius_;
        efficiencyClass_ = other.efficiencyClass_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public MonitorCoreTemperature Clone() => new MonitorCoreTemperature(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public uint LogicalIndex
    {
        get => logicalIndex_;
        set => logicalIndex_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public uint Celsius
    {
        get => celsius_;
        set => celsius_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public uint EfficiencyClass
    {
        get => efficiencyClass_;
        set => efficiencyClass_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override bool Equals(object? other) => Equals(other as MonitorCoreTemperature);

    /// <summary>
    /// Equal only when all three values and the unknown fields match.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public bool Equals(MonitorCoreTemperature? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(other, this)) return true;
        if (LogicalIndex != other.LogicalIndex) return false;
        if (Celsius != other.Celsius) return false;
        if (EfficiencyClass != other.EfficiencyClass) return false;
        return object.Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Zero values are skipped, so a reading with every field at zero hashes to 1.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (LogicalIndex != 0u) hash ^= LogicalIndex.GetHashCode();
        if (Celsius != 0u) hash ^= Celsius.GetHashCode();
        if (EfficiencyClass != 0u) hash ^= EfficiencyClass.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    /// <summary>
    /// A zero in any field writes nothing; LogicalIndex 0 is sent as absence and read back as 0.
    /// Celsius 70 alone encodes as tag byte 16 plus one varint byte, two bytes in total.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (LogicalIndex != 0u)
        {
            output.WriteRawTag(8);
            output.WriteUInt32(LogicalIndex);
        }
        if (Celsius != 0u)
        {
            output.WriteRawTag(16);
            output.WriteUInt32(Celsius);
        }
        if (EfficiencyClass != 0u)
        {
            output.WriteRawTag(24);
            output.WriteUInt32(EfficiencyClass);
        }
        _unknownFields?.WriteTo(ref output);
    }

    /// <summary>
    /// Each present field costs one tag byte plus its varint length; Celsius 70 adds 2, and a value
    /// of 128 or more adds 3.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (LogicalIndex != 0u) size += 1 + CodedOutputStream.ComputeUInt32Size(LogicalIndex);
        if (Celsius != 0u) size += 1 + CodedOutputStream.ComputeUInt32Size(Celsius);
        if (EfficiencyClass != 0u) size += 1 + CodedOutputStream.ComputeUInt32Size(EfficiencyClass);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    /// <summary>
    /// A zero in other never overwrites, so merging a reading whose Celsius is 0 keeps the current
    /// Celsius.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(MonitorCoreTemperature? other)
    {
        if (other is null) return;
        if (other.LogicalIndex != 0u) LogicalIndex = other.LogicalIndex;
        if (other.Celsius != 0u) Celsius = other.Celsius;
        if (other.EfficiencyClass != 0u) EfficiencyClass = other.EfficiencyClass;
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    /// <summary>
    /// Fields are assigned in the order they appear, so if a tag repeats, the last value wins.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0u)
        {
            // An end-group tag returns control to the enclosing reader.
            if ((tag & 7u) == 4u) return;
            switch (tag)
            {
                case 8:
                    LogicalIndex = input.ReadUInt32();
                    break;
                case 16:
                    Celsius = input.ReadUInt32();
                    break;
                case 24:
                    EfficiencyClass = input.ReadUInt32();
                    break;
                // Unmatched tags, including known numbers sent with a different wire type, go into
                // the unknown-field set.
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}
