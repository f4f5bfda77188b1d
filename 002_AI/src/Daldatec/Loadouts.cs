/*
 * Encodes loadouts as FlatBuffers tables: a Loadouts root holds a vector of Loadout tables, each
 * with an integer Index and a vector of strings. Readers index Records(j) and Objects(j) below
 * their Length properties, which report 0 when a vector is absent. Builders create the strings
 * first, then the Objects vector, then each Loadout, then the Records vector, and only then the
 * Loadouts table. This order is needed because each parent stores offsets to children already in
 * the buffer.
 */
namespace Daldatec
{

using global::System;
using global::FlatBuffers;

public struct Loadout : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Loadout GetRootAsLoadout(ByteBuffer _bb) { return GetRootAsLoadout(_bb, new Loadout()); }
  public static Loadout GetRootAsLoadout(ByteBuffer _bb, Loadout obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Loadout __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// An Index of 0 cannot be told apart from an absent field, since both read as 0.
  /// </summary>
  public int Index { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  /// <summary>
  /// Vector elements are 4-byte offsets to strings, so element j is j*4 bytes past the start, and
  /// __string follows that offset; j is not checked against ObjectsLength.
  /// </summary>
  public string Objects(int j) { int o = __p.__offset(6); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
  public int ObjectsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<Loadout> CreateLoadout(FlatBufferBuilder builder,
      int index = 0,
      VectorOffset objectsOffset = default(VectorOffset)) {
    // The table has two slots: Index in slot 0 and Objects in slot 1.
    builder.StartObject(2);
    Loadout.AddObjects(builder, objectsOffset);
    Loadout.AddIndex(builder, index);
    return Loadout.EndLoadout(builder);
  }

  public static void StartLoadout(FlatBufferBuilder builder) { builder.StartObject(2); }
  /// <summary>
  /// AddInt with default 0 omits the field when index is 0, and the reader turns that back into 0.
  /// </summary>
  public static void AddIndex(FlatBufferBuilder builder, int index) { builder.AddInt(0, index, 0); }
  public static void AddObjects(FlatBufferBuilder builder, VectorOffset objectsOffset) { builder.AddOffset(1, objectsOffset.Value, 0); }
  /// <summary>
  /// StringOffsets are added from last to first so that the finished vector keeps data[0] at
  /// position 0; each string must already have been created on this builder.
  /// </summary>
  public static VectorOffset CreateObjectsVector(FlatBufferBuilder builder, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  /// <summary>
  /// Only reserves the vector; the caller adds numElems string offsets in reverse order and closes
  /// it with builder.EndVector.
  /// </summary>
  public static void StartObjectsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<Loadout> EndLoadout(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Loadout>(o);
  }
};

public struct Loadouts : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Loadouts GetRootAsLoadouts(ByteBuffer _bb) { return GetRootAsLoadouts(_bb, new Loadouts()); }
  public static Loadouts GetRootAsLoadouts(ByteBuffer _bb, Loadouts obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Loadouts __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Follows the j-th offset to a Loadout table; j is not checked against RecordsLength.
  /// </summary>
  public Loadout? Records(int j) { int o = __p.__offset(4); return o != 0 ? (Loadout?)(new Loadout()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<Loadouts> CreateLoadouts(FlatBufferBuilder builder,
      VectorOffset recordsOffset = default(VectorOffset)) {
    builder.StartObject(1);
    Loadouts.AddRecords(builder, recordsOffset);
    return Loadouts.EndLoadouts(builder);
  }

  public static void StartLoadouts(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddRecords(FlatBufferBuilder builder, VectorOffset recordsOffset) { builder.AddOffset(0, recordsOffset.Value, 0); }
  /// <summary>
  /// Uses the same reverse loop as CreateObjectsVector; a null array throws on data.Length.
  /// </summary>
  public static VectorOffset CreateRecordsVector(FlatBufferBuilder builder, Offset<Loadout>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartRecordsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<Loadouts> EndLoadouts(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Loadouts>(o);
  }
};


}
