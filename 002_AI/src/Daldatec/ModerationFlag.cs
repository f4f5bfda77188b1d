using System;
using FlatBuffers;

namespace Daldatec
{

using global::System;
using global::System.Collections.Generic;
using global::FlatBuffers;

public struct ModerationFlag : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static ModerationFlag GetRootAsModerationFlag(ByteBuffer _bb) { return GetRootAsModerationFlag(_bb, new ModerationFlag()); }
  public static ModerationFlag GetRootAsModerationFlag(ByteBuffer _bb, ModerationFlag obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public ModerationFlag __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public ulong Id { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUlong(o + __p.bb_pos) : (ulong)0; } }
  public String? Resolution { get { int o = __p.__offset(6); return o != 0 ? (String?)(new String()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public ulong User { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetUlong(o + __p.bb_pos) : (ulong)0; } }
  public string Type { get { int o = __p.__offset(10); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetTypeBytes() { return __p.__vector_as_span(10); }
#else
  public ArraySegment<byte>? GetTypeBytes() { return __p.__vector_as_arraysegment(10); }
#endif
  public string Comment { get { int o = __p.__offset(12); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetCommentBytes() { return __p.__vector_as_span(12); }
#else
  public ArraySegment<byte>? GetCommentBytes() { return __p.__vector_as_arraysegment(12); }
#endif
  public ModerationFlagTarget? Target { get { int o = __p.__offset(14); return o != 0 ? (ModerationFlagTarget?)(new ModerationFlagTarget()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

  public static Offset<ModerationFlag> CreateModerationFlag(FlatBufferBuilder builder,
      ulong id = 0,
      Offset<String> resolutionOffset = default(Offset<String>),
      ulong user = 0,
      StringOffset typeOffset = default(StringOffset),
      StringOffset commentOffset = default(StringOffset),
      Offset<ModerationFlagTarget> targetOffset = default(Offset<ModerationFlagTarget>)) {
    builder.StartObject(6);
    ModerationFlag.AddUser(builder, user);
    ModerationFlag.AddId(builder, id);
    ModerationFlag.AddTarget(builder, targetOffset);
    ModerationFlag.AddComment(builder, commentOffset);
    ModerationFlag.AddType(builder, typeOffset);
    ModerationFlag.AddResolution(builder, resolutionOffset);
    return ModerationFlag.EndModerationFlag(builder);
  }

  public static void StartModerationFlag(FlatBufferBuilder builder) { builder.StartObject(6); }
  public static void AddId(FlatBufferBuilder builder, ulong id) { builder.AddUlong(0, id, 0); }
  public static void AddResolution(FlatBufferBuilder builder, Offset<String> resolutionOffset) { builder.AddOffset(1, resolutionOffset.Value, 0); }
  public static void AddUser(FlatBufferBuilder builder, ulong user) { builder.AddUlong(2, user, 0); }
  public static void AddType(FlatBufferBuilder builder, StringOffset typeOffset) { builder.AddOffset(3, typeOffset.Value, 0); }
  public static void AddComment(FlatBufferBuilder builder, StringOffset commentOffset) { builder.AddOffset(4, commentOffset.Value, 0); }
  public static void AddTarget(FlatBufferBuilder builder, Offset<ModerationFlagTarget> targetOffset) { builder.AddOffset(5, targetOffset.Value, 0); }
  public static Offset<ModerationFlag> EndModerationFlag(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<ModerationFlag>(o);
  }
};

public struct ModerationFlags : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static ModerationFlags GetRootAsModerationFlags(ByteBuffer _bb) { return GetRootAsModerationFlags(_bb, new ModerationFlags()); }
  public static ModerationFlags GetRootAsModerationFlags(ByteBuffer _bb, ModerationFlags obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public ModerationFlags __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public ModerationFlag? Records(int j) { int o = __p.__offset(4); return o != 0 ? (ModerationFlag?)(new ModerationFlag()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<ModerationFlags> CreateModerationFlags(FlatBufferBuilder builder,
      VectorOffset recordsOffset = default(VectorOffset)) {
    builder.StartObject(1);
    ModerationFlags.AddRecords(builder, recordsOffset);
    return ModerationFlags.EndModerationFlags(builder);
  }

  public static void StartModerationFlags(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddRecords(FlatBufferBuilder builder, VectorOffset recordsOffset) { builder.AddOffset(0, recordsOffset.Value, 0); }
  public static VectorOffset CreateRecordsVector(FlatBufferBuilder builder, Offset<ModerationFlag>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartRecordsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<ModerationFlags> EndModerationFlags(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<ModerationFlags>(o);
  }
};


}
