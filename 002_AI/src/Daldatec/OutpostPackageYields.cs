/*
 * Wraps a FlatBuffers table that holds one vector, in slot 0, of references to PackageYields
 * tables. Reading one quantity therefore passes through Records here, then PackageYields.Records,
 * then PackageYield.Quantity. Reading starts at GetRootAsOutpostPackageYields. Building ends with
 * EndOutpostPackageYields, after the records vector already exists in the same builder.
 */
namespace Daldatec
{

using global::System;
using global::System.Collections.Generic;
using global::FlatBuffers;

public struct OutpostPackageYields : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static OutpostPackageYields GetRootAsOutpostPackageYields(ByteBuffer _bb) { return GetRootAsOutpostPackageYields(_bb, new OutpostPackageYields()); }
  /// <summary>
  /// The four bytes at Position hold the root offset relative to Position. For example, with
  /// Position 0 and a stored value of 12, the table starts at byte 12.
  /// </summary>
  public static OutpostPackageYields GetRootAsOutpostPackageYields(ByteBuffer _bb, OutpostPackageYields obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public OutpostPackageYields __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public Daldatec.PackageYields? Records(int j) { int o = __p.__offset(4); return o != 0 ? (Daldatec.PackageYields?)(new Daldatec.PackageYields()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  /// <summary>
  /// Returns 0 both when the field is absent and when the vector is empty, so callers can loop to
  /// this count without first testing Records for null.
  /// </summary>
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
  public static Offset<OutpostPackageYields> CreateOutpostPackageYields(FlatBufferBuilder builder,
      VectorOffset recordsOffset = default(VectorOffset)) {
    builder.StartObject(1);
    OutpostPackageYields.AddRecords(builder, recordsOffset);
    return OutpostPackageYields.EndOutpostPackageYields(builder);
  }

  public static void StartOutpostPackageYields(FlatBufferBuilder builder) { builder.StartObject(1); }
  /// <summary>
  /// If the offset equals the default 0, AddOffset leaves the slot unwritten unless the builder
  /// forces defaults. A CreateOutpostPackageYields call with no records offset therefore yields a
  /// table whose Records returns null.
  /// </summary>
  public static void AddRecords(FlatBufferBuilder builder, VectorOffset recordsOffset) { builder.AddOffset(0, recordsOffset.Value, 0); }
  public static VectorOffset CreateRecordsVector(FlatBufferBuilder builder, Offset<Daldatec.PackageYields>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartRecordsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<OutpostPackageYields> EndOutpostPackageYields(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<OutpostPackageYields>(o);
  }
}


}
