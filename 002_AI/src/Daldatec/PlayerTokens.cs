/*
 * Read-only FlatBuffers accessors for a list of player token records. PlayerTokens is the root
 * table, and its vector holds PlayerToken tables, each with three 64-bit counts. A reader calls
 * GetRootAsPlayerTokens on a received buffer and walks Records(0) to Records(RecordsLength - 1).
 */
namespace Daldatec
{

using global::System;
using global::FlatBuffers;

public struct PlayerToken : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static PlayerToken GetRootAsPlayerToken(ByteBuffer _bb) { return GetRootAsPlayerToken(_bb, new PlayerToken()); }
  /// <summary>
  /// The four bytes at Position hold the root table's offset relative to Position, so adding
  /// Position gives the table's absolute index in the buffer.
  /// </summary>
  public static PlayerToken GetRootAsPlayerToken(ByteBuffer _bb, PlayerToken obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public PlayerToken __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// A field missing from the vtable has offset 0 and reads as 0, so a stored zero and an absent
  /// field look the same.
  /// </summary>
  public long Token { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
  public long Quantity { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
  public long Fragments { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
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
};


}
