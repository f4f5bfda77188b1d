/*
 * Reads and builds the server's reply envelope: a short tag, a one-byte Response type and a union
 * body that is one of several tables. To build one, finish the body table first, then pass its
 * offset and type to CreateServerResponse. Readers check BodyType before calling Body with the
 * matching table struct.
 */
namespace Daldatec
{

using global::System;
using global::FlatBuffers;

/// <summary>
/// A context socket reply: tag 0 is a pushed message, otherwise it answers the ClientRequest with that tag.
/// </summary>
public struct ServerResponse : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static ServerResponse GetRootAsServerResponse(ByteBuffer _bb) { return GetRootAsServerResponse(_bb, new ServerResponse()); }
  public static ServerResponse GetRootAsServerResponse(ByteBuffer _bb, ServerResponse obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public ServerResponse __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public short Tag { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
  public Response BodyType { get { int o = __p.__offset(6); return o != 0 ? (Response)__p.bb.Get(o + __p.bb_pos) : (Response)0; } }
  /// <summary>
  /// Body only follows the stored offset and does not look at BodyType, so the caller must choose
  /// the table type that BodyType names; a missing body returns null.
  /// </summary>
  public TTable? Body<TTable>() where TTable : struct, IFlatbufferObject { int o = __p.__offset(8); return o != 0 ? (TTable?)__p.__union<TTable>(o + __p.bb_pos) : null; }

  public static Offset<ServerResponse> CreateServerResponse(FlatBufferBuilder builder,
      short tag = 0,
      Response body_type = (Response)0,
      int bodyOffset = 0) {
    builder.StartObject(3);
    // Fields go in by size: the 4-byte body offset, then the 2-byte tag, then the 1-byte type,
    // which keeps padding small. A tag of 0 equals the default, so it may be left out, and it
    // still reads back as 0.
    ServerResponse.AddBody(builder, bodyOffset);
    ServerResponse.AddTag(builder, tag);
    ServerResponse.AddBodyType(builder, body_type);
    return ServerResponse.EndServerResponse(builder);
  }

  public static void StartServerResponse(FlatBufferBuilder builder) { builder.StartObject(3); }
  public static void AddTag(FlatBufferBuilder builder, short tag) { builder.AddShort(0, tag, 0); }
  public static void AddBodyType(FlatBufferBuilder builder, Response bodyType) { builder.AddByte(1, (byte)bodyType, 0); }
  public static void AddBody(FlatBufferBuilder builder, int bodyOffset) { builder.AddOffset(2, bodyOffset, 0); }
  public static Offset<ServerResponse> EndServerResponse(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<ServerResponse>(o);
  }
};


}
