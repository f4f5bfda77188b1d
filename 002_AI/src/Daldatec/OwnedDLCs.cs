namespace Daldatec
{

using global::System;
using global::System.Collections.Generic;
using global::FlatBuffers;

public struct OwnedDLCs : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static OwnedDLCs GetRootAsOwnedDLCs(ByteBuffer _bb) { return GetRootAsOwnedDLCs(_bb, new OwnedDLCs()); }
  public static OwnedDLCs GetRootAsOwnedDLCs(ByteBuffer _bb, OwnedDLCs obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public OwnedDLCs __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public ulong List(int j) { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUlong(__p.__vector(o) + j * 8) : (ulong)0; }
  public int ListLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
#if ENABLE_SPAN_T
  public Span<ulong> GetListBytes() { return global::System.Runtime.InteropServices.MemoryMarshal.Cast<byte, ulong>(__p.__vector_as_span(4)); }
#else
  public ArraySegment<byte>? GetListBytes() { return __p.__vector_as_arraysegment(4); }
#endif
  public static Offset<OwnedDLCs> CreateOwnedDLCs(FlatBufferBuilder builder,
      VectorOffset listOffset = default(VectorOffset)) {
    builder.StartObject(1);
    OwnedDLCs.AddList(builder, listOffset);
    return OwnedDLCs.EndOwnedDLCs(builder);
  }

  public static void StartOwnedDLCs(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddList(FlatBufferBuilder builder, VectorOffset listOffset) { builder.AddOffset(0, listOffset.Value, 0); }
  public static VectorOffset CreateListVector(FlatBufferBuilder builder, ulong[] data) { builder.StartVector(8, data.Length, 8); for (int i = data.Length - 1; i >= 0; i--) builder.AddUlong(data[i]); return builder.EndVector(); }
  public static void StartListVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(8, numElems, 8); }
  public static Offset<OwnedDLCs> EndOwnedDLCs(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<OwnedDLCs>(o);
  }
}


}
