/*
 * Groups PackageYield tables in a FlatBuffers table whose slot 0 is a vector of references to
 * them. Readers call GetRootAsPackageYields, then Records(j) for j from 0 to RecordsLength − 1.
 * Writers build each PackageYield, pack the offsets with CreateRecordsVector, and pass the result
 * to CreatePackageYields.
 */
namespace Daldatec
{

using global::System;
using global::System.Collections.Generic;
using global::FlatBuffers;

public struct PackageYields : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static PackageYields GetRootAsPackageYields(ByteBuffer _bb) { return GetRootAsPackageYields(_bb, new PackageYields()); }
  public static PackageYields GetRootAsPackageYields(ByteBuffer _bb, PackageYields obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public PackageYields __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Element j sits at vector start + 4 × j. __indirect turns the relative offset stored there into
  /// the absolute position of the PackageYield.
  /// </summary>
  public Daldatec.PackageYield? Records(int j) { int o = __p.__offset(4); return o != 0 ? (Daldatec.PackageYield?)(new Daldatec.PackageYield()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
  /// <summary>
  /// recordsOffset defaults to 0, which leaves the field out, so RecordsLength reports 0.
  /// </summary>
  public static Offset<PackageYields> CreatePackageYields(FlatBufferBuilder builder,
      VectorOffset recordsOffset = default(VectorOffset)) {
    builder.StartObject(1);
    PackageYields.AddRecords(builder, recordsOffset);
    return PackageYields.EndPackageYields(builder);
  }

  public static void StartPackageYields(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddRecords(FlatBufferBuilder builder, VectorOffset recordsOffset) { builder.AddOffset(0, recordsOffset.Value, 0); }
  /// <summary>
  /// Elements are 4 bytes with 4-byte alignment. An empty array still produces a zero-length vector
  /// that sets the field, unlike omitting the field.
  /// </summary>
  public static VectorOffset CreateRecordsVector(FlatBufferBuilder builder, Offset<Daldatec.PackageYield>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartRecordsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<PackageYields> EndPackageYields(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<PackageYields>(o);
  }
}


}
