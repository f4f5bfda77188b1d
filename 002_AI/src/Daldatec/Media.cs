/*
 * Reads and builds a FlatBuffers table whose one field is a vector of Asset tables. Readers wrap a
 * finished buffer with GetRootAsMedia, then use RecordsLength and Records. Writers must build
 * every Asset first, make the vector from their offsets, then call CreateMedia, or StartMedia,
 * AddRecords and EndMedia, in that order.
 */
using FlatBuffers;

namespace Daldatec
{
using global::System;
using global::System.Collections.Generic;
using global::FlatBuffers;

public struct Media : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Media GetRootAsMedia(ByteBuffer _bb) { return GetRootAsMedia(_bb, new Media()); }
  /// <summary>
  /// The int at Position is relative to Position: a value of 12 read at Position 0 puts the table
  /// at byte 12.
  /// </summary>
  public static Media GetRootAsMedia(ByteBuffer _bb, Media obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Media __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Each slot holds a 4-byte relative offset, so j is scaled by 4 and then followed by __indirect;
  /// a missing field gives null.
  /// </summary>
  public Asset? Records(int j) { int o = __p.__offset(4); return o != 0 ? (Asset?)(new Asset()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<Media> CreateMedia(FlatBufferBuilder builder,
      VectorOffset recordsOffset = default(VectorOffset)) {
    builder.StartObject(1);
    Media.AddRecords(builder, recordsOffset);
    return Media.EndMedia(builder);
  }

  public static void StartMedia(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddRecords(FlatBufferBuilder builder, VectorOffset recordsOffset) { builder.AddOffset(0, recordsOffset.Value, 0); }
  /// <summary>
  /// Offsets are added in reverse because the builder writes back to front, which leaves data[0]
  /// first in the finished vector.
  /// </summary>
  public static VectorOffset CreateRecordsVector(FlatBufferBuilder builder, Offset<Asset>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartRecordsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<Media> EndMedia(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Media>(o);
  }
};


}
