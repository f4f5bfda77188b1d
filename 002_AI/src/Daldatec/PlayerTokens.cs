namespace Daldatec
{

using global::System;
using global::FlatBuffers;

public struct PlayerToken : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static PlayerToken GetRootAsPlayerToken(ByteBuffer _bb) { return GetRootAsPlayerToken(_bb, new PlayerToken()); }
  public static PlayerToken GetRootAsPlayerToken(ByteBuffer _bb, PlayerToken obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public PlayerToken __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public long Token { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
  public long Quantity { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
  public long Fragments { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }

  public static Offset<PlayerToken> CreatePlayerToken(FlatBufferBuilder builder,
      long token = 0,
      long quantity = 0,
      long fragments = 0) {
    builder.StartObject(3);
    PlayerToken.AddFragments(builder, fragments);
    PlayerToken.AddQuantity(builder, quantity);
    PlayerToken.AddToken(builder, token);
    return PlayerToken.EndPlayerToken(builder);
  }

  public static void StartPlayerToken(FlatBufferBuilder builder) { builder.StartObject(3); }
  public static void AddToken(FlatBufferBuilder builder, long token) { builder.AddLong(0, token, 0); }
  public static void AddQuantity(FlatBufferBuilder builder, long quantity) { builder.AddLong(1, quantity, 0); }
  public static void AddFragments(FlatBufferBuilder builder, long fragments) { builder.AddLong(2, fragments, 0); }
  public static Offset<PlayerToken> EndPlayerToken(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<PlayerToken>(o);
  }
};

public struct PlayerTokens : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static PlayerTokens GetRootAsPlayerTokens(ByteBuffer _bb) { return GetRootAsPlayerTokens(_bb, new PlayerTokens()); }
  public static PlayerTokens GetRootAsPlayerTokens(ByteBuffer _bb, PlayerTokens obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public PlayerTokens __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public PlayerToken? Records(int j) { int o = __p.__offset(4); return o != 0 ? (PlayerToken?)(new PlayerToken()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<PlayerTokens> CreatePlayerTokens(FlatBufferBuilder builder,
      VectorOffset recordsOffset = default(VectorOffset)) {
    builder.StartObject(1);
    PlayerTokens.AddRecords(builder, recordsOffset);
    return PlayerTokens.EndPlayerTokens(builder);
  }

  public static void StartPlayerTokens(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddRecords(FlatBufferBuilder builder, VectorOffset recordsOffset) { builder.AddOffset(0, recordsOffset.Value, 0); }
  public static VectorOffset CreateRecordsVector(FlatBufferBuilder builder, Offset<PlayerToken>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartRecordsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<PlayerTokens> EndPlayerTokens(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<PlayerTokens>(o);
  }
};


}
