namespace Daldatec
{

using global::System;
using global::FlatBuffers;

public struct Party : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Party GetRootAsParty(ByteBuffer _bb) { return GetRootAsParty(_bb, new Party()); }
  public static Party GetRootAsParty(ByteBuffer _bb, Party obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Party __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public string Id { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public ulong Leader { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetUlong(o + __p.bb_pos) : (ulong)0; } }
  public ulong Members(int j) { int o = __p.__offset(8); return o != 0 ? __p.bb.GetUlong(__p.__vector(o) + j * 8) : (ulong)0; }
  public int MembersLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<Party> CreateParty(FlatBufferBuilder builder,
      StringOffset idOffset = default(StringOffset),
      ulong leader = 0,
      VectorOffset membersOffset = default(VectorOffset)) {
    builder.StartObject(3);
    Party.AddLeader(builder, leader);
    Party.AddMembers(builder, membersOffset);
    Party.AddId(builder, idOffset);
    return Party.EndParty(builder);
  }

  public static void StartParty(FlatBufferBuilder builder) { builder.StartObject(3); }
  public static void AddId(FlatBufferBuilder builder, StringOffset idOffset) { builder.AddOffset(0, idOffset.Value, 0); }
  public static void AddLeader(FlatBufferBuilder builder, ulong leader) { builder.AddUlong(1, leader, 0); }
  public static void AddMembers(FlatBufferBuilder builder, VectorOffset membersOffset) { builder.AddOffset(2, membersOffset.Value, 0); }
  public static VectorOffset CreateMembersVector(FlatBufferBuilder builder, ulong[] data) { builder.StartVector(8, data.Length, 8); for (int i = data.Length - 1; i >= 0; i--) builder.AddUlong(data[i]); return builder.EndVector(); }
  public static void StartMembersVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(8, numElems, 8); }
  public static Offset<Party> EndParty(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Party>(o);
  }
};


}
