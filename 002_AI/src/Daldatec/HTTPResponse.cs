/*
 * Describes a response table whose Body is a vector of HTTPData entries. Each entry pairs an
 * optional string Key with a union: a Model byte tag in BodyType, plus an offset to a table of the
 * matching type. Readers check BodyType first and then call Body<TTable>() with the struct type
 * that tag names, because the union accessor does not check the type. Writers build each union
 * member table and key string, then each HTTPData, then the Body vector, and last the
 * HTTPResponse.
 */
namespace Daldatec
{

using global::System;
using global::FlatBuffers;

/// <summary>
/// The game server's reply: a list of bodies, each a Model union member, optionally named by key (ServerFBHelpers.Get/GetN).
/// </summary>
public struct HTTPResponse : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static HTTPResponse GetRootAsHTTPResponse(ByteBuffer _bb) { return GetRootAsHTTPResponse(_bb, new HTTPResponse()); }
  public static HTTPResponse GetRootAsHTTPResponse(ByteBuffer _bb, HTTPResponse obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public HTTPResponse __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Each element is a 4-byte offset followed via __indirect; j must be below BodyLength.
  /// </summary>
  public HTTPData? Body(int j) { int o = __p.__offset(4); return o != 0 ? (HTTPData?)(new HTTPData()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int BodyLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<HTTPResponse> CreateHTTPResponse(FlatBufferBuilder builder,
      VectorOffset bodyOffset = default(VectorOffset)) {
    builder.StartObject(1);
    HTTPResponse.AddBody(builder, bodyOffset);
    return HTTPResponse.EndHTTPResponse(builder);
  }

  public static void StartHTTPResponse(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddBody(FlatBufferBuilder builder, VectorOffset bodyOffset) { builder.AddOffset(0, bodyOffset.Value, 0); }
  public static VectorOffset CreateBodyVector(FlatBufferBuilder builder, Offset<HTTPData>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartBodyVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<HTTPResponse> EndHTTPResponse(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<HTTPResponse>(o);
  }
};

public struct HTTPData : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static HTTPData GetRootAsHTTPData(ByteBuffer _bb) { return GetRootAsHTTPData(_bb, new HTTPData()); }
  public static HTTPData GetRootAsHTTPData(ByteBuffer _bb, HTTPData obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public HTTPData __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public string Key { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  /// <summary>
  /// The tag is one byte in slot 1 (vtable offset 6); a missing tag reads as (Model)0.
  /// </summary>
  public Model BodyType { get { int o = __p.__offset(6); return o != 0 ? (Model)__p.bb.Get(o + __p.bb_pos) : (Model)0; } }
  /// <summary>
  /// __union follows the stored offset and wraps it as TTable without looking at BodyType, so the
  /// caller must pick TTable from the tag; the result is null only when the union value field is
  /// absent.
  /// </summary>
  public TTable? Body<TTable>() where TTable : struct, IFlatbufferObject { int o = __p.__offset(8); return o != 0 ? (TTable?)__p.__union<TTable>(o + __p.bb_pos) : null; }

  /// <summary>
  /// bodyOffset is a plain int because the union member can be any table type; pass the Value of
  /// that table's Offset.
  /// </summary>
  public static Offset<HTTPData> CreateHTTPData(FlatBufferBuilder builder,
      StringOffset keyOffset = default(StringOffset),
      Model body_type = (Model)0,
      int bodyOffset = 0) {
    // The two 4-byte offsets are added before the 1-byte tag, which orders the fields by size and
    // avoids padding inside the table.
    builder.StartObject(3);
    HTTPData.AddBody(builder, bodyOffset);
    HTTPData.AddKey(builder, keyOffset);
    HTTPData.AddBodyType(builder, body_type);
    return HTTPData.EndHTTPData(builder);
  }

  public static void StartHTTPData(FlatBufferBuilder builder) { builder.StartObject(3); }
  public static void AddKey(FlatBufferBuilder builder, StringOffset keyOffset) { builder.AddOffset(0, keyOffset.Value, 0); }
  /// <summary>
  /// A tag equal to the default 0 is not written and reads back as (Model)0.
  /// </summary>
  public static void AddBodyType(FlatBufferBuilder builder, Model bodyType) { builder.AddByte(1, (byte)bodyType, 0); }
  public static void AddBody(FlatBufferBuilder builder, int bodyOffset) { builder.AddOffset(2, bodyOffset, 0); }
  public static Offset<HTTPData> EndHTTPData(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<HTTPData>(o);
  }
};


}
