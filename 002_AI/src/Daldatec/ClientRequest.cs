/*
 * Wraps a request as a tag plus a union body: BodyType says which table Body holds.
 * CreateClientRequest writes the body offset, tag and type byte into one table. The body table
 * must be finished before the request is started.
 */
namespace Daldatec
{

using global::System;
using global::FlatBuffers;

/// <summary>
/// A context socket request; a nonzero tag asks for a reply carrying the same tag.
/// </summary>
public struct ClientRequest : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static ClientRequest GetRootAsClientRequest(ByteBuffer _bb) { return GetRootAsClientRequest(_bb, new ClientRequest()); }
  public static ClientRequest GetRootAsClientRequest(ByteBuffer _bb, ClientRequest obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public ClientRequest __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public short Tag { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  public Request BodyType { get { int o = __p.__offset(6); return o != 0 ? (Request)__p.bb.Get(o + __p.bb_pos) : (Request)0; } }
  /// <summary>
  /// The caller must pick TTable to match BodyType; the union read itself does not check the type
  /// byte.
  /// </summary>
  public TTable? Body<TTable>() where TTable : struct, IFlatbufferObject { int o = __p.__offset(8); return o != 0 ? (TTable?)__p.__union<TTable>(o + __p.bb_pos) : null; }

  public static Offset<ClientRequest> CreateClientRequest(FlatBufferBuilder builder,
      short tag = 0,
      Request body_type = (Request)0,
      int bodyOffset = 0) {
    builder.StartObject(3);
    // The 4-byte offset goes before the 2-byte tag and the 1-byte type; slots still come from the
    // index arguments, not this order.
    ClientRequest.AddBody(builder, bodyOffset);
    ClientRequest.AddTag(builder, tag);
    ClientRequest.AddBodyType(builder, body_type);
    return ClientRequest.EndClientRequest(builder);
  }

  public static void StartClientRequest(FlatBufferBuilder builder) { builder.StartObject(3); }
  /// <summary>
  /// A tag of 0 equals the default and is not written, which reads back the same as having no tag.
  /// </summary>
  public static void AddTag(FlatBufferBuilder builder, short tag) { builder.AddShort(0, tag, 0); }
  /// <summary>
  /// Stored as a single byte, so only Request values from 0 to 255 survive the cast.
  /// </summary>
  public static void AddBodyType(FlatBufferBuilder builder, Request bodyType) { builder.AddByte(1, (byte)bodyType, 0); }
  public static void AddBody(FlatBufferBuilder builder, int bodyOffset) { builder.AddOffset(2, bodyOffset, 0); }
  public static Offset<ClientRequest> EndClientRequest(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<ClientRequest>(o);
  }
};


}
