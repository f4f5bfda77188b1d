/*
 * Reads an asset record from a FlatBuffers buffer. GetRootAsAsset follows the root offset stored
 * at the buffer's position, and each property looks up its vtable slot, giving 0 or null when the
 * field was never written.
 */
namespace Daldatec
{

using global::System;
using global::FlatBuffers;

public struct Asset : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Asset GetRootAsAsset(ByteBuffer _bb) { return GetRootAsAsset(_bb, new Asset()); }
  public static Asset GetRootAsAsset(ByteBuffer _bb, Asset obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Asset __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Id is in slot 0 as an 8-byte value.
  /// </summary>
  public ulong Id { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUlong(o + __p.bb_pos) : (ulong)0; } }
  public string Kind { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public string Url { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
};


}
