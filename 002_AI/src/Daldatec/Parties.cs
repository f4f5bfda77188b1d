/*
 * A FlatBuffers table that lists Party tables through one vector in slot 0. It reads with
 * GetRootAsParties, Records and RecordsLength. It builds with CreateRecordsVector, then either
 * CreateParties or StartParties, AddRecords and EndParties, in that order.
 */
namespace Daldatec
{

using global::System;
using global::System.Collections.Generic;
using global::FlatBuffers;

public struct Parties : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  /// <summary>
  /// Reads the root reference at the buffer's current Position, so Position must point at that
  /// offset when this is called.
  /// </summary>
  public static Parties GetRootAsParties(ByteBuffer _bb) { return GetRootAsParties(_bb, new Parties()); }
  public static Parties GetRootAsParties(ByteBuffer _bb, Parties obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Parties __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public Daldatec.Party? Records(int j) { int o = __p.__offset(4); return o != 0 ? (Daldatec.Party?)(new Daldatec.Party()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
  public static Offset<Parties> CreateParties(FlatBufferBuilder builder,
      VectorOffset recordsOffset = default(VectorOffset)) {
    // StartObject(1) reserves a vtable with one slot, matching the single records field.
    builder.StartObject(1);
    Parties.AddRecords(builder, recordsOffset);
    return Parties.EndParties(builder);
  }

  public static void StartParties(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddRecords(FlatBufferBuilder builder, VectorOffset recordsOffset) { builder.AddOffset(0, recordsOffset.Value, 0); }
  /// <summary>
  /// Iterating from the end suits the back-to-front builder, so data[0] ends up as Records(0).
  /// </summary>
  public static VectorOffset CreateRecordsVector(FlatBufferBuilder builder, Offset<Daldatec.Party>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartRecordsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<Parties> EndParties(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Parties>(o);
  }
}


}
