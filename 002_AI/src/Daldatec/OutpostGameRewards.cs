/*
 * Reads and writes a FlatBuffers table whose only field, slot 0, is a vector of references to
 * OutpostGameReward tables. Readers wrap a buffer with GetRootAsOutpostGameRewards and index
 * Records below RecordsLength. Writers first finish each OutpostGameReward, then gather their
 * offsets with CreateRecordsVector, and only then build this table.
 */
namespace Daldatec
{

using global::System;
using global::System.Collections.Generic;
using global::FlatBuffers;

public struct OutpostGameRewards : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static OutpostGameRewards GetRootAsOutpostGameRewards(ByteBuffer _bb) { return GetRootAsOutpostGameRewards(_bb, new OutpostGameRewards()); }
  public static OutpostGameRewards GetRootAsOutpostGameRewards(ByteBuffer _bb, OutpostGameRewards obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public OutpostGameRewards __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// A zero from __offset(4) means slot 0 was never written, which gives null. Otherwise each
  /// element is a 4-byte relative offset, so j = 2 reads the reference at vector start + 8 and
  /// follows it with __indirect.
  /// </summary>
  public Daldatec.OutpostGameReward? Records(int j) { int o = __p.__offset(4); return o != 0 ? (Daldatec.OutpostGameReward?)(new Daldatec.OutpostGameReward()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
  public static Offset<OutpostGameRewards> CreateOutpostGameRewards(FlatBufferBuilder builder,
      VectorOffset recordsOffset = default(VectorOffset)) {
    builder.StartObject(1);
    OutpostGameRewards.AddRecords(builder, recordsOffset);
    return OutpostGameRewards.EndOutpostGameRewards(builder);
  }

  public static void StartOutpostGameRewards(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddRecords(FlatBufferBuilder builder, VectorOffset recordsOffset) { builder.AddOffset(0, recordsOffset.Value, 0); }
  /// <summary>
  /// The builder fills its buffer from the back to the front, so pushing from the last element down
  /// leaves data[0] first in the finished vector.
  /// </summary>
  public static VectorOffset CreateRecordsVector(FlatBufferBuilder builder, Offset<Daldatec.OutpostGameReward>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartRecordsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<OutpostGameRewards> EndOutpostGameRewards(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<OutpostGameRewards>(o);
  }
}


}
