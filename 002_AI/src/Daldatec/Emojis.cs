/*
 * Defines two parallel pairs of FlatBuffers tables: Emojis holds a vector of EmojiRecord and
 * Emotes holds a vector of EmoteRecord, and each record carries one string Id. Reading starts at
 * GetRootAs and walks Records(j) for j below RecordsLength. Writing goes bottom-up on one
 * FlatBufferBuilder: create each Id string, build each record, gather the record offsets into a
 * vector with CreateRecordsVector, then build the root table and finish the buffer. Strings and
 * vectors have to be completed before StartObject, because the builder rejects nesting them inside
 * an open table.
 */
namespace Daldatec
{

using global::System;
using global::FlatBuffers;

public struct EmojiRecord : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static EmojiRecord GetRootAsEmojiRecord(ByteBuffer _bb) { return GetRootAsEmojiRecord(_bb, new EmojiRecord()); }
  public static EmojiRecord GetRootAsEmojiRecord(ByteBuffer _bb, EmojiRecord obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public EmojiRecord __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Id sits in slot 0 (vtable offset 4) and is null when the record was built without it.
  /// </summary>
  public string Id { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }

  /// <summary>
  /// Shorthand for StartEmojiRecord, AddId and EndEmojiRecord in that order; idOffset must come
  /// from CreateString on the same builder, made before this call.
  /// </summary>
  public static Offset<EmojiRecord> CreateEmojiRecord(FlatBufferBuilder builder,
      StringOffset idOffset = default(StringOffset)) {
    builder.StartObject(1);
    EmojiRecord.AddId(builder, idOffset);
    return EmojiRecord.EndEmojiRecord(builder);
  }

  public static void StartEmojiRecord(FlatBufferBuilder builder) { builder.StartObject(1); }
  /// <summary>
  /// A default StringOffset has value 0, which equals the default passed here, so the field is
  /// skipped and Id reads back as null.
  /// </summary>
  public static void AddId(FlatBufferBuilder builder, StringOffset idOffset) { builder.AddOffset(0, idOffset.Value, 0); }
  /// <summary>
  /// EndObject writes the vtable and returns the table's position, which means something only
  /// within this builder's buffer.
  /// </summary>
  public static Offset<EmojiRecord> EndEmojiRecord(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<EmojiRecord>(o);
  }
};

public struct Emojis : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Emojis GetRootAsEmojis(ByteBuffer _bb) { return GetRootAsEmojis(_bb, new Emojis()); }
  public static Emojis GetRootAsEmojis(ByteBuffer _bb, Emojis obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Emojis __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Reads the j-th 4-byte offset in the vector and follows it to the record table; j is not
  /// range-checked.
  /// </summary>
  public EmojiRecord? Records(int j) { int o = __p.__offset(4); return o != 0 ? (EmojiRecord?)(new EmojiRecord()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<Emojis> CreateEmojis(FlatBufferBuilder builder,
      VectorOffset recordsOffset = default(VectorOffset)) {
    builder.StartObject(1);
    Emojis.AddRecords(builder, recordsOffset);
    return Emojis.EndEmojis(builder);
  }

  public static void StartEmojis(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddRecords(FlatBufferBuilder builder, VectorOffset recordsOffset) { builder.AddOffset(0, recordsOffset.Value, 0); }
  /// <summary>
  /// The builder writes back to front, so offsets are added from last to first, which leaves
  /// data[0] as element 0; e.g. three records are added as data[2], data[1], data[0]. An empty
  /// array yields an empty vector, and a null array throws on data.Length.
  /// </summary>
  public static VectorOffset CreateRecordsVector(FlatBufferBuilder builder, Offset<EmojiRecord>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  /// <summary>
  /// Only opens the vector; the caller then adds numElems offsets in reverse order and calls
  /// builder.EndVector to get the VectorOffset.
  /// </summary>
  public static void StartRecordsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<Emojis> EndEmojis(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Emojis>(o);
  }
};

/// <summary>
/// Same layout as EmojiRecord, with one string Id in slot 0, read and built the same way.
/// </summary>
public struct EmoteRecord : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static EmoteRecord GetRootAsEmoteRecord(ByteBuffer _bb) { return GetRootAsEmoteRecord(_bb, new EmoteRecord()); }
  public static EmoteRecord GetRootAsEmoteRecord(ByteBuffer _bb, EmoteRecord obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public EmoteRecord __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public string Id { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }

  public static Offset<EmoteRecord> CreateEmoteRecord(FlatBufferBuilder builder,
      StringOffset idOffset = default(StringOffset)) {
    builder.StartObject(1);
    EmoteRecord.AddId(builder, idOffset);
    return EmoteRecord.EndEmoteRecord(builder);
  }

  public static void StartEmoteRecord(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddId(FlatBufferBuilder builder, StringOffset idOffset) { builder.AddOffset(0, idOffset.Value, 0); }
  public static Offset<EmoteRecord> EndEmoteRecord(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<EmoteRecord>(o);
  }
};

public struct Emotes : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Emotes GetRootAsEmotes(ByteBuffer _bb) { return GetRootAsEmotes(_bb, new Emotes()); }
  public static Emotes GetRootAsEmotes(ByteBuffer _bb, Emotes obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Emotes __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Returns null only when the vector field itself is absent; a present but empty vector gives
  /// RecordsLength 0 and must not be indexed.
  /// </summary>
  public EmoteRecord? Records(int j) { int o = __p.__offset(4); return o != 0 ? (EmoteRecord?)(new EmoteRecord()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<Emotes> CreateEmotes(FlatBufferBuilder builder,
      VectorOffset recordsOffset = default(VectorOffset)) {
    builder.StartObject(1);
    Emotes.AddRecords(builder, recordsOffset);
    return Emotes.EndEmotes(builder);
  }

  public static void StartEmotes(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddRecords(FlatBufferBuilder builder, VectorOffset recordsOffset) { builder.AddOffset(0, recordsOffset.Value, 0); }
  /// <summary>
  /// Reverse insertion, as in Emojis.CreateRecordsVector, keeps data[0] first in the finished
  /// vector.
  /// </summary>
  public static VectorOffset CreateRecordsVector(FlatBufferBuilder builder, Offset<EmoteRecord>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartRecordsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<Emotes> EndEmotes(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Emotes>(o);
  }
};


}
