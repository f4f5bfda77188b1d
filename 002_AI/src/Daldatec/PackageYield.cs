/*
 * Describes one yield entry as a FlatBuffers table with three reference fields: Kind and Pkey
 * point to Daldatec.String tables, and Quantity points to a Daldatec.Int64 table. None of them is
 * stored inline. Each getter follows an offset, and each builder argument must be an offset to a
 * table already finished in the same builder. A field that was never added reads as null.
 */
namespace Daldatec
{

using global::System;
using global::System.Collections.Generic;
using global::FlatBuffers;

public struct PackageYield : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static PackageYield GetRootAsPackageYield(ByteBuffer _bb) { return GetRootAsPackageYield(_bb, new PackageYield()); }
  public static PackageYield GetRootAsPackageYield(ByteBuffer _bb, PackageYield obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public PackageYield __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Field ids 0, 1 and 2 map to vtable offsets 4, 6 and 8, that is 4 + 2 × id. __indirect then
  /// adds the stored relative offset to the position where that offset sits.
  /// </summary>
  public Daldatec.String? Kind { get { int o = __p.__offset(4); return o != 0 ? (Daldatec.String?)(new Daldatec.String()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public Daldatec.String? Pkey { get { int o = __p.__offset(6); return o != 0 ? (Daldatec.String?)(new Daldatec.String()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public Daldatec.Int64? Quantity { get { int o = __p.__offset(8); return o != 0 ? (Daldatec.Int64?)(new Daldatec.Int64()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public static Offset<PackageYield> CreatePackageYield(FlatBufferBuilder builder,
      Offset<Daldatec.String> kindOffset = default(Offset<Daldatec.String>),
      Offset<Daldatec.String> pkeyOffset = default(Offset<Daldatec.String>),
      Offset<Daldatec.Int64> quantityOffset = default(Offset<Daldatec.Int64>)) {
    // All three values are 4-byte offsets, so adding them in reverse id order does not change
    // which slot each one lands in.
    builder.StartObject(3);
    PackageYield.AddQuantity(builder, quantityOffset);
    PackageYield.AddPkey(builder, pkeyOffset);
    PackageYield.AddKind(builder, kindOffset);
    return PackageYield.EndPackageYield(builder);
  }

  public static void StartPackageYield(FlatBufferBuilder builder) { builder.StartObject(3); }
  public static void AddKind(FlatBufferBuilder builder, Offset<Daldatec.String> kindOffset) { builder.AddOffset(0, kindOffset.Value, 0); }
  public static void AddPkey(FlatBufferBuilder builder, Offset<Daldatec.String> pkeyOffset) { builder.AddOffset(1, pkeyOffset.Value, 0); }
  public static void AddQuantity(FlatBufferBuilder builder, Offset<Daldatec.Int64> quantityOffset) { builder.AddOffset(2, quantityOffset.Value, 0); }
  /// <summary>
  /// EndObject writes the vtable and returns the table's offset. That offset is the kind of value
  /// PackageYields.CreateRecordsVector takes.
  /// </summary>
  public static Offset<PackageYield> EndPackageYield(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<PackageYield>(o);
  }
}


}
