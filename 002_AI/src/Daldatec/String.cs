/*
 * Small FlatBuffers tables that each box one value, so a message can carry an optional string,
 * string list, int, long or bool as a table reference whose absence is distinct from a stored
 * default. Each type pairs root and reader accessors with Create, Start, Add and End builder
 * calls. Strings and vectors must be created before their table's StartObject, since the builder
 * cannot begin another object while a table is open.
 */
namespace Daldatec
{

using global::System;
using global::FlatBuffers;

/// <summary>
/// A string boxed in a table, so an absent field reads as null and not as "".
/// </summary>
public struct String : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static String GetRootAsString(ByteBuffer _bb) { return GetRootAsString(_bb, new String()); }
  public static String GetRootAsString(ByteBuffer _bb, String obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public String __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// __string follows the 4-byte offset stored in the field to a length-prefixed UTF-8 string and
  /// decodes it; with no field it returns null, not an empty string.
  /// </summary>
  public string Value { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  /// <summary>
  /// Gives the value's raw UTF-8 bytes as a segment over the buffer's array, without decoding a
  /// string; it is null when the field is absent.
  /// </summary>
  public ArraySegment<byte>? GetValueBytes() { return __p.__vector_as_arraysegment(4); }

  public static Offset<String> CreateString(FlatBufferBuilder builder,
      StringOffset valueOffset = default(StringOffset)) {
    // One slot is enough, since this table holds only the value field.
    builder.StartObject(1);
    String.AddValue(builder, valueOffset);
    return String.EndString(builder);
  }

  public static void StartString(FlatBufferBuilder builder) { builder.StartObject(1); }
  /// <summary>
  /// Passing default(StringOffset) gives offset 0, which equals the default argument, so the
  /// builder leaves the field out and Value then reads null.
  /// </summary>
  public static void AddValue(FlatBufferBuilder builder, StringOffset valueOffset) { builder.AddOffset(0, valueOffset.Value, 0); }
  public static Offset<String> EndString(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<String>(o);
  }
};

public struct Strings : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Strings GetRootAsStrings(ByteBuffer _bb) { return GetRootAsStrings(_bb, new Strings()); }
  public static Strings GetRootAsStrings(ByteBuffer _bb, Strings obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Strings __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Element j is the string whose offset sits at vector start + j*4; valid j runs from 0 to
  /// RecordsLength - 1, and an absent vector gives null for any j.
  /// </summary>
  public string Records(int j) { int o = __p.__offset(4); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<Strings> CreateStrings(FlatBufferBuilder builder,
      VectorOffset recordsOffset = default(VectorOffset)) {
    builder.StartObject(1);
    Strings.AddRecords(builder, recordsOffset);
    return Strings.EndStrings(builder);
  }

  public static void StartStrings(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddRecords(FlatBufferBuilder builder, VectorOffset recordsOffset) { builder.AddOffset(0, recordsOffset.Value, 0); }
  /// <summary>
  /// Offsets are added from the last element down because the builder fills the buffer back to
  /// front, so Records(0) returns data[0].
  /// </summary>
  public static VectorOffset CreateRecordsVector(FlatBufferBuilder builder, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartRecordsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<Strings> EndStrings(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Strings>(o);
  }
};

/// <summary>
/// Boxed int: a present zero is told apart from an absent field.
/// </summary>
public struct Int : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Int GetRootAsInt(ByteBuffer _bb) { return GetRootAsInt(_bb, new Int()); }
  public static Int GetRootAsInt(ByteBuffer _bb, Int obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Int __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Reads 4 bytes at the field position; an absent field falls back to 0.
  /// </summary>
  public int Value { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }

  public static Offset<Int> CreateInt(FlatBufferBuilder builder,
      int value = 0) {
    builder.StartObject(1);
    Int.AddValue(builder, value);
    return Int.EndInt(builder);
  }

  public static void StartInt(FlatBufferBuilder builder) { builder.StartObject(1); }
  /// <summary>
  /// A value of 0 matches the default given to AddInt, so the builder may omit the slot, and Value
  /// still reads 0 through its fallback.
  /// </summary>
  public static void AddValue(FlatBufferBuilder builder, int value) { builder.AddInt(0, value, 0); }
  public static Offset<Int> EndInt(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Int>(o);
  }
};

public struct Int64 : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Int64 GetRootAsInt64(ByteBuffer _bb) { return GetRootAsInt64(_bb, new Int64()); }
  public static Int64 GetRootAsInt64(ByteBuffer _bb, Int64 obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Int64 __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Reads 8 little-endian bytes at the field position; an absent field gives 0.
  /// </summary>
  public long Value { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }

  public static Offset<Int64> CreateInt64(FlatBufferBuilder builder,
      long value = 0) {
    builder.StartObject(1);
    Int64.AddValue(builder, value);
    return Int64.EndInt64(builder);
  }

  public static void StartInt64(FlatBufferBuilder builder) { builder.StartObject(1); }
  /// <summary>
  /// As with Int, a value of 0 equals the default, so it may be left out and still reads back as 0.
  /// </summary>
  public static void AddValue(FlatBufferBuilder builder, long value) { builder.AddLong(0, value, 0); }
  public static Offset<Int64> EndInt64(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Int64>(o);
  }
};

public struct Boolean : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Boolean GetRootAsBoolean(ByteBuffer _bb) { return GetRootAsBoolean(_bb, new Boolean()); }
  public static Boolean GetRootAsBoolean(ByteBuffer _bb, Boolean obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Boolean __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// The bool is stored as one byte: any nonzero byte reads as true, and an absent field reads as
  /// false.
  /// </summary>
  public bool Value { get { int o = __p.__offset(4); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

  public static Offset<Boolean> CreateBoolean(FlatBufferBuilder builder,
      bool value = false) {
    builder.StartObject(1);
    Boolean.AddValue(builder, value);
    return Boolean.EndBoolean(builder);
  }

  public static void StartBoolean(FlatBufferBuilder builder) { builder.StartObject(1); }
  /// <summary>
  /// false matches the default, so only true is sure to be written; a missing field reads as false
  /// anyway.
  /// </summary>
  public static void AddValue(FlatBufferBuilder builder, bool value) { builder.AddBool(0, value, false); }
  public static Offset<Boolean> EndBoolean(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Boolean>(o);
  }
};


}
