/*
 * A FlatBuffers table whose sole field is a vector of PackageYields references. It is read through
 * GetRootAsOutpostPlayerRewards, Records and RecordsLength, and written with
 * CreateOutpostPlayerRewards or the Start/Add/End calls. Each referenced PackageYields must be
 * finished before this table is built, because its offset goes into the vector.
 */
namespace Daldatec
{

using global::System;
using global::System.Collections.Generic;
using global::FlatBuffers;

public struct OutpostPlayerRewards : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static OutpostPlayerRewards GetRootAsOutpostPlayerRewards(ByteBuffer _bb) { return GetRootAsOutpostPlayerRewards(_bb, new OutpostPlayerRewards()); }
  public static OutpostPlayerRewards GetRootAsOutpostPlayerRewards(ByteBuffer _bb, OutpostPlayerRewards obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public OutpostPlayerRewards __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public Daldatec.PackageYields? Records(int j) { int o = __p.__offset(4); return o != 0 ? (Daldatec.PackageYields?)(new Daldatec.PackageYields()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
  public static Offset<OutpostPlayerRewards> CreateOutpostPlayerRewards(FlatBufferBuilder builder,
      VectorOffset recordsOffset = default(VectorOffset)) {
    // Finish vectors and child tables before StartObject, because the builder rejects starting
    // them while this table is open.
    builder.StartObject(1);
    OutpostPlayerRewards.AddRecords(builder, recordsOffset);
    return OutpostPlayerRewards.EndOutpostPlayerRewards(builder);
  }

  public static void StartOutpostPlayerRewards(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddRecords(FlatBufferBuilder builder, VectorOffset recordsOffset) { builder.AddOffset(0, recordsOffset.Value, 0); }
  public static VectorOffset CreateRecordsVector(FlatBufferBuilder builder, Offset<Daldatec.PackageYields>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  /// <summary>
  /// For manual building, push exactly numElems offsets with AddOffset, starting with the last
  /// element. Then call the builder's EndVector and pass the result to AddRecords.
  /// </summary>
  public static void StartRecordsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<OutpostPlayerRewards> EndOutpostPlayerRewards(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<OutpostPlayerRewards>(o);
  }
}


}
