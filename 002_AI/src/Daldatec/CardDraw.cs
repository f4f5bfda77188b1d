/*
 * Read-only view of a card draw record in a FlatBuffers buffer. GetRootAsCardDraw locates the
 * table, and the properties read fields on demand, returning null or false for absent ones.
 */
namespace Daldatec
{

using global::System;
using global::FlatBuffers;

public struct CardDraw : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static CardDraw GetRootAsCardDraw(ByteBuffer _bb) { return GetRootAsCardDraw(_bb, new CardDraw()); }
  public static CardDraw GetRootAsCardDraw(ByteBuffer _bb, CardDraw obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public CardDraw __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public string Gadget { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public string Kind { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public string FriendlyId { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  /// <summary>
  /// Vtable offset 14 is field slot 5, so slots 3 and 4 are not read here; any nonzero byte means
  /// true.
  /// </summary>
  public bool Complete { get { int o = __p.__offset(14); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
};


}
