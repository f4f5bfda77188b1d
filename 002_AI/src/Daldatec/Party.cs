/*
 * Read-only view of a party table holding a string Id, a leader id and a vector of member ids,
 * each read straight from the buffer on every access.
 */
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
  /// <summary>
  /// Members are 8-byte values, so element j is j*8 bytes past the vector start; j is not checked,
  /// and an absent vector yields 0.
  /// </summary>
  public ulong Members(int j) { int o = __p.__offset(8); return o != 0 ? __p.bb.GetUlong(__p.__vector(o) + j * 8) : (ulong)0; }
};


}
